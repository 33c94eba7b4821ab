// Stand-in for the A* Pathfinding Project (its delegates and enums are in 005_CytaTec/src/PathfindingTypes.cs).
// No graphs are scanned: a path is the straight line from start to end, handed to the callback at the end of the
// frame (before the next frame's scripts, as AstarPath's early update hands it on); the world counts as one-unit
// nodes (a path inside one node has a single node). Agents (AIPath, RVOController) move along paths at their
// speed; the rest keeps the settings it is given.
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public NavGraph[] graphs = new NavGraph[0];
    public PathLog logPathResults = PathLog.Normal;

    void Awake() { active = this; }

    void OnDestroy() { if (active == this) active = null; }

    /// <summary>Every point is walkable here, so the nearest walkable point is the point itself.</summary>
    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        return new NNInfo { clampedPosition = position };
    }
}

namespace Pathfinding
{
    public class GraphNode
    {
        public Vector3 position;
    }

    public class NavGraph
    {
    }

    public class RecastGraph : NavGraph
    {
        public Bounds forcedBounds;
    }

    public class Progress
    {
    }

    public class NNConstraint
    {
        public bool constrainDistance = true;
        public bool distanceXZ;

        public static NNConstraint Default { get { return new NNConstraint(); } }
    }

    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 clampedPosition;
    }

    public class Path
    {
        readonly List<object> _claims = new List<object>();
        public List<GraphNode> path = new List<GraphNode>();
        public List<Vector3> vectorPath = new List<Vector3>();
        public PathCompleteState CompleteState = PathCompleteState.NotCalculated;
        public OnPathDelegate callback;

        public bool error { get { return CompleteState == PathCompleteState.Error; } }

        /// <summary>Keeps the path for the claimer (paths are pooled in the library).</summary>
        public void Claim(object claimer) { _claims.Add(claimer); }

        public void Release(object claimer) { _claims.Remove(claimer); }
    }

    public class ABPath : Path
    {
        public Vector3 originalStartPoint, originalEndPoint, startPoint, endPoint;

        public const float NodeSize = 1f;

        /// <summary>The straight line start to end; one node when both lie within one node's size on the ground plane.</summary>
        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            var p = new ABPath { originalStartPoint = start, originalEndPoint = end, startPoint = start, endPoint = end, callback = callback };
            p.path.Add(new GraphNode { position = start });
            p.vectorPath.Add(start);
            var flat = end - start;
            flat.y = 0f;
            if (flat.magnitude > NodeSize)
            {
                p.path.Add(new GraphNode { position = end });
                p.vectorPath.Add(end);
            }
            p.CompleteState = PathCompleteState.Complete;
            return p;
        }
    }

    public class StartEndModifier
    {
        public enum Exactness { SnapToNode, Original, Interpolate, ClosestOnNode }

        public Exactness exactStartPoint = Exactness.ClosestOnNode;
        public Exactness exactEndPoint = Exactness.ClosestOnNode;
    }

    public class Seeker : MonoBehaviour
    {
        public bool drawGizmos = true;
        public int traversableTags = -1;
        public StartEndModifier startEndModifier = new StartEndModifier();
        Path _pending;

        /// <summary>Starts a path; callback gets it at the end of the frame. A newer request replaces one not yet delivered.</summary>
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            var p = ABPath.Construct(start, end, callback);
            _pending = p;
            StartCoroutine(deliver(p));
            return p;
        }

        IEnumerator deliver(Path p)
        {
            yield return new WaitForEndOfFrame();
            if (_pending != p) yield break;
            _pending = null;
            if (p.callback != null) p.callback(p);
        }
    }

    /// <summary>Smooths paths in the library; a straight line needs no smoothing.</summary>
    public class FunnelModifier : MonoBehaviour
    {
    }

    /// <summary>Smooths paths in the library; a straight line needs no smoothing.</summary>
    public class SimpleSmoothModifier : MonoBehaviour
    {
    }

    /// <summary>Cuts a hole in the navmesh in the library; there is no navmesh here.</summary>
    public class NavmeshCut : MonoBehaviour
    {
        public enum MeshType { Rectangle, Circle, CustomMesh }

        public MeshType type;
        public float circleRadius = 1f;
        public int circleResolution = 6;
        public float height = 1f;
    }

    public class TileHandlerHelper : MonoBehaviour
    {
        public float updateInterval;
    }

    /// <summary>An area of the graph, given by its corner points.</summary>
    public class GraphUpdateScene : MonoBehaviour
    {
        public Vector3[] points = new Vector3[0];
    }

    /// <summary>The movement an agent made in its last frame.</summary>
    public class AgentMotion
    {
        public Vector3 velocity;
    }

    /// <summary>Follows a path to target, searching again every repathRate seconds while canSearch; moves at speed while canMove.</summary>
    public class AIPath : MonoBehaviour
    {
        public Transform target;
        public bool canSearch = true;
        public bool canMove = true;
        public float speed = 3f;
        public float repathRate = 0.5f;
        public float endReachedDistance = 0.2f;
        protected Seeker seeker;
        protected AgentMotion controller;
        protected Path path;
        int _waypoint;
        bool _searching;

        protected virtual void Start()
        {
            seeker = GetComponent<Seeker>();
            if (seeker == null) seeker = gameObject.AddComponent<Seeker>();
            controller = new AgentMotion();
            StartCoroutine(repeatSearch());
        }

        IEnumerator repeatSearch()
        {
            while (true)
            {
                if (canSearch && target != null && !_searching)
                {
                    _searching = true;
                    seeker.StartPath(transform.position, target.position, OnPathComplete);
                }
                yield return new WaitForSeconds(repathRate);
            }
        }

        public virtual void OnPathComplete(Path p)
        {
            _searching = false;
            if (p.error) return;
            path = p;
            _waypoint = p.vectorPath.Count > 1 ? 1 : 0;
        }

        public virtual void Update()
        {
            if (controller == null) return;
            controller.velocity = Vector3.zero;
            if (!canMove || path == null || Time.deltaTime <= 0f) return;
            var points = path.vectorPath;
            var position = transform.position;
            var goal = points[_waypoint];
            goal.y = position.y;
            if ((goal - position).magnitude <= endReachedDistance)
            {
                if (_waypoint >= points.Count - 1) { path = null; return; }
                _waypoint++;
                goal = points[_waypoint];
                goal.y = position.y;
            }
            var next = Vector3.MoveTowards(position, goal, speed * Time.deltaTime);
            controller.velocity = (next - position) / Time.deltaTime;
            if (controller.velocity.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(controller.velocity);
            transform.position = next;
        }
    }
}

namespace Pathfinding.RVO
{
    /// <summary>Moves its object at the velocity asked by Move, up to maxSpeed, unless locked; no avoidance between agents.</summary>
    public class RVOController : MonoBehaviour
    {
        public float radius = 0.5f;
        public float height = 2f;
        public float maxSpeed = 2f;
        public float agentTimeHorizon = 2f;
        public float neighbourDist = 10f;
        public int maxNeighbours = 10;
        public float rotationSpeed = 30f;
        public bool enableRotation = true;
        public bool locked;
        public bool lockWhenNotMoving = true;
        public int mask = -1;
        Vector3 _desired;

        public Vector3 velocity { get; private set; }

        public void Move(Vector3 desiredVelocity) { _desired = desiredVelocity; }

        void Update()
        {
            float dt = Time.deltaTime;
            if (locked || dt <= 0f || (lockWhenNotMoving && _desired.sqrMagnitude < 0.0001f))
            {
                velocity = Vector3.zero;
                return;
            }
            var v = Vector3.ClampMagnitude(new Vector3(_desired.x, 0f, _desired.z), maxSpeed);
            velocity = v;
            transform.position += v * dt;
            if (enableRotation && v.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(v), rotationSpeed * dt);
        }
    }
}
