/*
 * Moves an agent along a Seeker path by feeding velocities to an RVOController. SetTarget turns
 * off the navmesh cut and starts a path search one frame later. OnPathComplete claims the path,
 * copies its points and skips waypoints the agent has already passed. Update steers toward the
 * current waypoint each frame. ClearPath stops and locks the controller, turns the cut back on and
 * cancels any pending search, so a result that arrives afterwards is dropped. Update also detects
 * when the agent is stuck and retargets a little past the goal, up to three times, before giving
 * up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.RVO;

public class RVOAgent : MonoBehaviour
{
    public RVOController controller;
    public NavmeshCut navCut;
    public Seeker seeker;
    List<Vector3> vectorPath = new List<Vector3>();
    /// <summary>
    /// Index into vectorPath of the waypoint currently being steered toward.
    /// </summary>
    int wp;

    public Vector3 target;
    public bool TargetReached = false;
    public bool canSearchAgain = true;
    public float moveTime = 0;
    public float moveNextDist = 1.5f;
    Path path;
    Vector3 _prevPos = Vector3.zero;
    float checkTime = 0f;
    /// <summary>
    /// Holds the small per-frame displacements seen while the agent may be stuck; it has ten slots,
    /// and offsetBufferIdx counts how many are filled.
    /// </summary>
    Vector3[] offsetBuffer = new Vector3[10];
    int offsetBufferIdx = 0;
    /// <summary>
    /// Counts stuck retargets in a row; a SetTarget call with repath false resets it.
    /// </summary>
    int repathCount = 0;

    Coroutine _SetTargetMoveCoroutine;

    public void Awake()
    {
        seeker = GetComponent<Seeker>();
        controller = GetComponent<RVOController>();
        navCut = GetComponent<NavmeshCut>();
    }

    public void ClearPath(bool useNavmesh = true)
    {
        TargetReached = true;
        controller.locked = true;
        controller.Move(Vector3.zero);
        vectorPath.Clear();
        path = null;
        wp = 0;
        if (navCut != null)
        {
            // With the default true, the cut is turned back on once the agent stops, while
            // SetTarget turns it off during movement.
            navCut.enabled = useNavmesh;
        }
        offsetBufferIdx = 0;
        checkTime = 0f;
        // 코루틴 멈추기
        if (_SetTargetMoveCoroutine != null)
        {
            // Clearing the handle is what makes OnPathComplete ignore a search that was already
            // running.
            StopCoroutine(_SetTargetMoveCoroutine);
            _SetTargetMoveCoroutine = null;
        }
    }

    public void SetTarget(Vector3 target, bool repath = false)
    {
        TargetReached = false;
        canSearchAgain = false;
        if (navCut != null)
        {
            navCut.enabled = false;
        }
        if (repath == false)
        {
            repathCount = 0;
        }
        _SetTargetMoveCoroutine = StartCoroutine(SetTagetMove(target));
    }

    IEnumerator SetTagetMove(Vector3 target)
    {
        // The search starts one frame after SetTarget, so a ClearPath in that frame cancels it
        // before it begins.
        yield return null;
        this.target = target;
        seeker.StartPath(transform.position, target, OnPathComplete);
    }

    public void OnPathComplete(Path _p)
    {
        // SetTarget부터 길찾기 도착 사이에 다른 명령이 들어왔다면.
        if (_SetTargetMoveCoroutine == null)
        {
            return;
        }
        // 정상적 코루틴 종료
        _SetTargetMoveCoroutine = null;

        ABPath p = _p as ABPath;
        canSearchAgain = true;

        if (path != null)
        {
            // Claim and Release keep the path pool's reference count balanced: the old path is
            // released before the new one is claimed.
            path.Release(this);
        }

        path = p;
        p.Claim(this);
        // An errored path leaves vectorPath empty and the lock unchanged; Update then stops the
        // agent once it is unlocked.
        if (p.error)
        {
            // pathfinding error
            wp = 0;
            vectorPath.Clear();
            return;
        }

        TargetReached = false;
        controller.locked = false;

        Vector3 origin = p.originalStartPoint;
        Vector3 pos = transform.position;
        origin.y = pos.y;
        // How far the agent has moved since the search began, measured from the start point
        // leveled to the agent's current height.
        float range = (pos - origin).magnitude;

        wp = 0;

        moveTime = 0f;
        _prevPos = transform.position;
        vectorPath.Clear();
        vectorPath.AddRange(p.vectorPath);
        if (vectorPath.Count > 1)
        {
            // The first point is replaced by the agent's own position, and steering starts at the
            // second point.
            vectorPath[0] = transform.position;
            wp = 1;
        }

        offsetBufferIdx = 0;
        checkTime = 0f;

        // moveNextDist 보다 짧은 길이를 생략한다.
        Vector3 v;
        float iter = 0f;
        // Samples the line from the search start to the current position every 0.8 × moveNextDist
        // and moves wp past any point within moveNextDist of a sample. With moveNextDist 1.5 and
        // range 3, the samples fall at 0, 1.2 and 2.4. The wp-- before each do-loop makes each
        // sample check the current point again, and the last point is never skipped.
        while (iter <= range)
        {
            wp--;
            Vector3 a = origin + (pos - origin).normalized * iter;
            do
            {
                wp++;
                v = vectorPath[wp];
                v.y = a.y;
            }
            while ((a - v).sqrMagnitude < moveNextDist * moveNextDist && wp != vectorPath.Count - 1);
            iter += moveNextDist * 0.8f;
        }
    }

    public void Update()
    {
        if (TargetReached)
        {
            // After arriving, the controller is locked once if it is still moving.
            if (!controller.locked && controller.velocity.sqrMagnitude > 0)
            {
                controller.locked = true;
                controller.Move(Vector3.zero);
            }
            return;
        }

        if (controller.locked)
        {
            return;
        }

        Vector3 dir = Vector3.zero;
        Vector3 pos = transform.position;

        moveTime += Time.deltaTime;
        if (vectorPath != null)
        {
            if (vectorPath.Count == 0)
            {
                if (canSearchAgain)
                {
                    ClearPath();
                }
                return;
            }

            Vector3 v = vectorPath[wp];
            v.y = pos.y;
            // Distances are compared on the agent's height, so waypoints within moveNextDist are
            // passed, except the last one.
            while ((pos - v).sqrMagnitude < moveNextDist * moveNextDist && wp != vectorPath.Count - 1)
            {
                wp++;
                v = vectorPath[wp];
                v.y = pos.y;
            }

            // Clamping to length 1 means the agent slows down only within one unit of the
            // waypoint, and moves at maxSpeed otherwise.
            dir = Vector3.ClampMagnitude(v - pos, 1f) * controller.maxSpeed;
            controller.Move(dir);

            if (wp >= vectorPath.Count - 1)
            {
                // The agent arrives when it is on the last waypoint and within moveNextDist of it
                // in the XZ plane.
                if (Vector2.Distance(new Vector2(v.x, v.z), new Vector2(transform.position.x, transform.position.z)) < moveNextDist)
                {
                    ClearPath();
                }
            }
        }

        Vector3 dd = (pos - _prevPos);
        //움직인 offset check
        if (dd.magnitude > controller.maxSpeed * Time.deltaTime * 0.333f)
        {
            offsetBufferIdx = 0;
            checkTime = 0f;
        }
        else
        {
            offsetBuffer[offsetBufferIdx++] = dd;
            checkTime += Time.deltaTime;

            // The agent counts as stuck after 0.5 s of small steps, or after ten such frames,
            // whichever comes first.
            if (checkTime > 0.5f || offsetBufferIdx == offsetBuffer.Length)
            {
                checkTime = 0f;
                if (offsetBufferIdx == offsetBuffer.Length)
                {
                    offsetBufferIdx = 0;
                }
                // 도착지점 근처에 있는데, 갈수 없는 지점일 경우, 목표 도착처리.
                if (vectorPath.Count > 0 && (pos - target).magnitude < moveNextDist * 2f)
                {
                    ClearPath();
                }
                else
                {
                    // 움직이는 목표... 방향으로 옆으로 다시 잡아보자.
                    if (repathCount < 3)
                    {
                        // Retargets moveNextDist beyond the goal, on the side away from the agent.
                        // SetTagetMove stores the new point in target, so each retry pushes the
                        // goal further out. repath=true keeps the count, so after three tries the
                        // agent stops.
                        SetTarget(target + (target - pos).normalized * moveNextDist, true);
                        repathCount++;
                    }
                    else
                    {
                        repathCount = 0;
                        ClearPath();
                    }
                }
            }
            else
            {
                Vector3 ii = Vector3.zero;
                // Several small steps that add up to more than the threshold also count as
                // progress.
                for (int i = 0; i < offsetBufferIdx; i++)
                {
                    ii += offsetBuffer[i];
                }
                if (ii.magnitude > controller.maxSpeed * Time.deltaTime * 0.333f)
                {
                    offsetBufferIdx = 0;
                    checkTime = 0f;
                }
            }
        }
        // _prevPos is updated only when the agent is moving on a path, since the locked and
        // arrived cases return earlier.
        _prevPos = pos;
    }
}
