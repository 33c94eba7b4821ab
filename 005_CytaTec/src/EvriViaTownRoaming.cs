/*
 * Makes a town NPC wander between the child nodes of NodeParent, using the AIPath movement it
 * extends. Start places the unit on a random free node and starts FindTarget, which waits a random
 * time and then sets another free node as the target. When a one-node path completes,
 * OnPathComplete schedules the next FindTarget. A static dictionary shared by all instances
 * records the node each id holds, so picks avoid nodes held by other units. Update switches
 * between idle and run animations by speed, and OnClickUnit pauses movement to play a voice and a
 * one-shot animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Pathfinding;

/// <summary>
/// NGame건물 배회 기능.
/// </summary>
public class EvriViaTownRoaming : AIPath
{
    #region Variables (Public)<<
    /// <summary>
    /// Key into the shared _dicPos; two units with the same id would overwrite each other's node
    /// entry.
    /// </summary>
    public int id = 0;      // 고유 Key
    public int unitId = 0;  // 유닛ID
    public GameObject NodeParent
    {
        get { return _nodeParent; }
        set { _nodeParent = value; }
    }

    /// <summary>
    /// Shared by every unit, so a click stops the previous unit's voice before another one plays.
    /// </summary>
    public static AudioSource townVoice = null;
    #endregion >>


    #region Methods (Protected)<<
    protected override void Start ()
    {
        base.Start();
        Transform t = null;

        // 최초 위치 지정은 Random
        int idx = GetRandomIdx();
        // NodeParent must be set before Start runs, since the spawn point is read from its
        // children.
        t = _nodeParent.transform.GetChild(idx);
        gameObject.transform.localPosition = t.transform.localPosition;
        gameObject.transform.localPosition += Vector3.up * 0.01f;//이거안하면 겹침
        // Fixed facing of 140 degrees about the vertical axis; SpeechBubble turns the unit back to
        // this same angle.
        gameObject.transform.localEulerAngles = Vector3.up * 140.0f;
        StartCoroutine(FindTarget());

        // The first child is used as the animated model, and Update and SpeechBubble expect it to
        // have idle_01 and run clips.
        _unit = gameObject.transform.GetChild(0).gameObject;
        _unit.GetComponent<Animation>()["idle_01"].wrapMode = WrapMode.Loop;
        _unit.GetComponent<Animation>().Play("idle_01");

        // Existing shadow and collider components are reused when present, so a prepared prefab
        // gets no duplicates.
        FS_ShadowSimple simpleShadow = gameObject.GetComponent<FS_ShadowSimple>();
        if (simpleShadow == null)
        {
            simpleShadow = gameObject.AddComponent<FS_ShadowSimple>();
        }
        simpleShadow.girth = 0.6f;
        simpleShadow.shadowHoverHeight = 0.001f;

        BoxCollider collider = gameObject.GetComponent<BoxCollider>();
        if (collider == null)
        {
            collider = gameObject.AddComponent<BoxCollider>();
        }
        // The collider is 1 by 1.5 by 1 and centred 0.75 up, so its bottom sits at the unit's
        // origin; as a trigger it does not physically block other bodies.
        collider.center = Vector3.up * 0.75f;
        collider.size = Vector3.one + Vector3.up * 0.5f;
        collider.isTrigger = true;
        gameObject.layer = 0;
        gameObject.tag = "NPC";
    }

    private int GetRandomIdx()
    {
        int idx = 0;
        while (true)
        {
            bool isFinded = false;
            // Random.Range with ints excludes the upper bound, so idx can be any child index. The
            // draw repeats until no unit, this one included, holds idx in _dicPos, so there must
            // be more nodes than units sharing the dictionary.
            idx = Random.Range(0, _nodeParent.transform.childCount);

            // 기존에 돌고 있는 정점에 다시 돌아가지 않도록 한다.
            foreach (var kvp in _dicPos)
            {
                if (idx == kvp.Value)
                {
                    isFinded = true;
                    break;
                }
            }

            if (isFinded == false)
            {
                break;
            }
        }

        // Records the pick under this unit's id and replaces its old node, which frees that node
        // for others.
        _dicPos[id] = idx;
        return idx;
    }

    public override void OnPathComplete(Path _p)
    {
        base.OnPathComplete(_p);
        // A one-node path means the unit already stands at its target; a new target is scheduled
        // only if no FindTarget stored in _routine is pending.
        if (_p.path.Count == 1 && _routine == null)
        {
            _routine = StartCoroutine(FindTarget());

            _unit.GetComponent<Animation>()["idle_01"].wrapMode = WrapMode.Loop;
            _unit.GetComponent<Animation>().Play("idle_01");
        }
    }

    // 아이들에 관련된 업데이트는 여기서 처리.
    public override void Update()
    {
        base.Update();
        if (controller == null)
        {
            return;
        }

        // A squared speed of 0.4 is about 0.63 units per second, and below it the unit counts as
        // standing. _isIdle restarts a clip only when the state changes, not every frame.
        if (controller.velocity.sqrMagnitude <= 0.4f)
        {
            if (_isIdle == false)
            {
                _isIdle = true;
                _unit.GetComponent<Animation>()["idle_01"].wrapMode = WrapMode.Loop;
                _unit.GetComponent<Animation>().Play("idle_01");
            }
        }
        else
        {
            if (_isIdle == true)
            {
                _isIdle = false;
                _unit.GetComponent<Animation>()["run"].wrapMode = WrapMode.Loop;
                _unit.GetComponent<Animation>().Play("run");
            }
        }
    }

    public void OnClickUnit()
    {
        // Clicks are ignored while a speech is running.
        if (_coroutine != null)
        {
            return;
        }
        _coroutine = StartCoroutine(SpeechBubble());
    }

    private IEnumerator SpeechBubble()
    {
        // Movement and path search stay off until the one-shot clip ends.
        canMove = false;
        canSearch = false;

        UIWidget widget = null;
        GameObject goSpeechBubble = null;

        // 음성 플레이
        SoundManager.StopSFXObject(townVoice);
        townVoice = GlobalFunc.PlayVoice(unitId, "Town_00", 0f, gameObject);

        // 플레이어가 다른 방향을 본 경우 해당 방향으로 보게한다.
        gameObject.transform.localEulerAngles = Vector3.up * 140.0f;

        // ani
        Animation anim = _unit.GetComponent<Animation>();
        float delay = 0.0f;
        if (anim != null)
        {
            // Remembers whichever loop was playing so it can be queued after the one-shot clip.
            if (anim.IsPlaying("idle_01") == true)
            {
                _tempAniName = "idle_01";
            }
            else
            {
                _tempAniName = "run";
            }

            // idle_02 is preferred and attack_03 is the fallback; with neither clip, delay stays 0
            // and movement resumes right after the yield.
            string clip = "idle_02";
            if (anim.GetClip(clip) == null)
            {
                clip = "attack_03";
            }
            if (anim.GetClip(clip) != null)
            {
                anim[clip].wrapMode = WrapMode.Once;
                anim.Play(clip);
                anim[_tempAniName].wrapMode = WrapMode.Loop;
                anim.PlayQueued(_tempAniName);
                delay = anim[clip].length;
            }
        }

        // 기다린다~
        yield return new WaitForSeconds(delay);

        canMove = true;
        canSearch = true;
        _coroutine = null;
    }

    // 도착점 타겟 찾기.
    private IEnumerator FindTarget()
    {
        // 해당 딜레이가 있으므로서 캐릭끼리 뭉쳐서 배회하지 않는다.
        int randomTime = Random.Range(1000, 3000);
        // An integer from 1000 to 2999 divided by 100 gives a wait of 10.00 to 29.99 seconds; for
        // 1500 the unit waits 15 seconds.
        yield return new WaitForSeconds(randomTime / 100.0f);

        int randomIdx = GetRandomIdx();
        Transform tTarget = _nodeParent.transform.GetChild(randomIdx);
        // Setting target makes AIPath plan a path toward the chosen node.
        target = tTarget;

        // Clearing _routine lets the next one-node path completion start another search.
        _routine = null;
    }
    #endregion >>


    #region Variables (Privates)<<
    private static Dictionary<int, int> _dicPos = new Dictionary<int, int>();
    private GameObject _nodeParent = null;
    private Coroutine _routine = null;
    private string _tempAniName = string.Empty;
    private GameObject _unit = null;
    private bool _isIdle = false;
    private GoTween _tween = null;
    private Coroutine _coroutine = null;
    #endregion >>
}
