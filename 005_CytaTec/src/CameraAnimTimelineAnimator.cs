using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Timeline animator for camera.
/// 
/// </summary>
public class CameraAnimTimelineAnimator : MonoBehaviour
{
    #region Inner class animation properties.


    /// <summary>
    /// Per animation properties.
    /// </summary>
    public struct AnimationProperties
    {
        /// <summary>
        /// Limits for the speed multiplier. A requested 10 is stored as 5.
        /// </summary>
        public const float SPEED_MIN = 0.1f;
        public const float SPEED_MAX = 5f;

        /// <summary>
        /// Animation graph type.
        /// </summary>
        public CameraAnimGraphType graphType;


        /// <summary>
        /// Speed up or slow down animation by multiplying a scale.
        /// 1.0 is a normal animation speed.
        /// Default is 1.0.
        /// </summary>
        private float _speed;


        /// <summary>
        /// Animation interpolation delays in seconds.
        /// Default is 0s.
        /// </summary>
        private float _delay;


        /// <summary>
        /// Wheter to animate if TimeScale is 0.
        /// </summary>
        public bool ignoresTimeScale;


        /// <summary>
        /// Parent transform. 
        /// </summary>
        public Transform parent;


        /// <summary>
        /// Offset position to animate camera position with.
        /// </summary>
        public Vector3 offset;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="newSpeed">Speed (range : 0.1 ~ 5.0)</param>
        /// <param name="newGraphType">Animation graph type</param>
        public AnimationProperties(float newSpeed, CameraAnimGraphType newGraphType)
        {
            // Only this constructor sets defaults. A default(AnimationProperties) leaves speed at
            // 0, which never advances time, and leaves ignoresTimeScale false.
            _speed = Mathf.Clamp(newSpeed, SPEED_MIN, SPEED_MAX);
            graphType = newGraphType;
            _delay = 0f;
            ignoresTimeScale = true;
            parent = null;            
            offset = Vector3.zero;
        }


        /// <summary>
        /// Speed up or slow down animation by multiplying a scale.
        /// 1.0 is a normal animation speed.
        /// Default is 1.0.
        /// </summary>
        public float speed
		{
            get { return _speed; }
            set { _speed = Mathf.Clamp(value, SPEED_MIN, SPEED_MAX); }
		}


        /// <summary>
        /// Animation interpolation delays in seconds.
        /// Default is 0s.
        /// </summary>
        public float delay
		{
            get { return _delay; }
            // Negative delays become 0. The delay is added to the total duration, and during it
            // the camera holds the first node.
            set { _delay = Mathf.Clamp(value, 0f, float.MaxValue); }
		}
	}
    #endregion


    #region Inner class Animation Info.

    /// <summary>
    /// Container for animation properties and information for a timeline animation.
    /// </summary>
    private class AnimationInfo
    {
        /// <summary>
        /// Snapshot to keep the very first state of the target camera.
        /// </summary>
        private CameraAnimSnapshot _firstStateSnapshot = new CameraAnimSnapshot(CameraAnimSnapshot.kSnapshotIDFirst, "first");


        /// <summary>
        /// Snapshot to animate from timeline. 
        /// Calculated by the interpolation.
        /// </summary>
        private CameraAnimSnapshot _animatedSnapshot = new CameraAnimSnapshot(CameraAnimSnapshot.kSnapshotIDAnimated, "animated");
        
    
        /// <summary>
        /// Target to animate.
        /// </summary>
        private Camera _target;


        /// <summary>
        /// A collection of camera keyframes with different kinds of information.
        /// </summary>
        private CameraAnimTimeline _timeline;


        /// <summary>
        /// Animation properties like speed, offset position, etc.
        /// </summary> 
        private CameraAnimTimelineAnimator.AnimationProperties _properties;


        /// <summary>
        /// Active state of this animation info.
        /// Simply using to pause/resume an animation.
        /// </summary>
        public bool active = true;

        
        /// <summary>
        /// Whether the animation is completed.
        /// </summary>
        private bool _isCompleted;

        
        /// <summary>
        /// Total duration of the timeline.
        /// </summary>
        private float _duration;
        
        
        /// <summary>
        /// Index of the node.(time)
        /// </summary>        
        private int _currentNodeIdx;


        /// <summary>
        /// Elapsed time in seconds.
        /// </summary>
        private float _currentTime;


        /// <summary>
        /// 리셋시 노드 idx 계산에 필요함. 
        /// </summary>
        private float _elapsedTimeUntilCurrentNode;
        private float _currentNormalizedTimeFromCurrentNode;


        private GoSplineCatmullRomSolver _positionCurve;
        private GoSplineCatmullRomSolver _localPositionCurve;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="newTarget">An object to animate.</param>
        /// <param name="newTimeline">An timeline that contains a collection of transform keyframes to interpolate into.</param>
        /// <param name="newProperties">Animation properties.</param>/// 
        public AnimationInfo(Camera newTarget, CameraAnimTimeline newTimeline, CameraAnimTimelineAnimator.AnimationProperties newProperties)
        {
            if ((newTarget != null) && (newTimeline != null))
            {
                _target = newTarget;
                _properties = newProperties;
                
                // [Note] Deep copy timeline to safely Property changes while playing.             
                _timeline = new CameraAnimTimeline(newTimeline.id, newTimeline.name);

                // Node order, graph type and duration are copied. The snapshot objects are shared
                // with the source timeline, not duplicated, except that first-state snapshots use
                // this animation's own first-state snapshot.
                for (int i = 0, iend = newTimeline.nodeCount; i < iend; ++i)
                {
                    CameraAnimTimeline.Node node = newTimeline.GetNode(i);
                    CameraAnimTimeline.Node newNode = _timeline.AddNode(node.snapshot.id == CameraAnimSnapshot.kSnapshotIDFirst ? _firstStateSnapshot : node.snapshot);
                    newNode.graphType = node.graphType;
                    newNode.duration = node.duration;
                }

                // Total play time is the source timeline's duration plus the delay. For example, 3
                // s of transitions with a 0.5 s delay gives 3.5 s.
                _duration = newTimeline.duration + _properties.delay;
                // Captured before _InitCurves, which copies this state into any node whose
                // snapshot id is kSnapshotIDFirst.
                _firstStateSnapshot.Capture(newTarget);

                _InitCurves();
                _RecalculateTransitionInfos(true);
            } else
            {
                // Play never reaches this, because it returns early on a null target or timeline.
                throw new System.NullReferenceException("Target camera or timeline is null.");
            }
        }


        /// <summary>
        /// Gets the target object to animate.
        /// </summary>
        public Camera target
        {
            get { return _target; } 
        }


        /// <summary>
        /// Gets a timeline that contains a collection of keyframes to animate.
        /// </summary>
        public CameraAnimTimeline timeline
        {
            get { return _timeline; } 
        }


        /// <summary>
        /// Gets animation properties.
        /// </summary>
        public CameraAnimTimelineAnimator.AnimationProperties properties
        {
            get {return _properties; }
        }


        /// <summary>
        /// 마지막으로 애니매이트된 스냅샷.
        /// </summary>
        public CameraAnimSnapshot animatedSnapshot
        {
            get { return _animatedSnapshot; } 
        }


        /// <summary>
        /// Gets a normalized animation time of the timeline from 0 to 1. 
        /// Read-only property.
        /// </summary>
        public float progress
        {            
            // The denominator includes the delay. The value can slightly exceed 1 on the
            // completing frame, e.g. 2.03 / 2 = 1.015.
            get { return _currentTime / _duration; }
        }


        /// <summary>
        /// Gets whether if animation is completed or not.
        /// Read-only property.
        /// </summary>
        public bool isCompleted
        {
            get { return _isCompleted; }
        }


        /// <summary>
        /// Initializes internal splines with CameraAnimSnapshot for each time.
        /// </summary>
        private void _InitCurves()
        {
            List<Vector3> params_position = new List<Vector3>();
            List<Vector3> params_local_position = new List<Vector3>();

            // [Note] Retrieve all the points from the timeline.
            for (int i = 0; i < timeline.nodeCount; ++i)
            {
                CameraAnimTimeline.Node node = timeline.GetNode(i);
                CameraAnimSnapshot snapshot = node.snapshot;

                // [Note] -1이면 첫 상태주입.
                if (snapshot.id == -1)
                {
                    // An id of -1 equals kSnapshotIDFirst and stands for the camera's pose when
                    // play began. Such nodes already hold this animation's own first-state
                    // snapshot.
                    snapshot.CopyFrom(_firstStateSnapshot);                   
                }
                
                params_position.Add(snapshot.position);
                params_local_position.Add(snapshot.localPosition);
            }

            // With fewer than two nodes the curves stay null. Play only creates an AnimationInfo
            // for two or more nodes.
            if (timeline.nodeCount > 1)
            {                
                // [Note] Spline configuration (numControlPoints = numNodes + 2)                
                params_position.Insert(0, params_position[0]);
                params_position.Add(params_position[params_position.Count - 1]);
                params_local_position.Insert(0, params_local_position[0]);
                params_local_position.Add(params_local_position[params_local_position.Count - 1]);

                // [Note] 타임라인의 2 개 이상의 글로벌/로컬 포커스 말고도 처음 상태에서 정의된 
                //        포커스도 계산함. 그래서 index+1 포인트부터 계산함.
                _positionCurve = new GoSplineCatmullRomSolver(params_position);
                _localPositionCurve = new GoSplineCatmullRomSolver(params_local_position);
            }
        }


        /// <summary>
        /// Calculate values for a new animation state and updates the values
        /// into the animation state.
        /// </summary>
        public void Update(float deltaTime)
        {
            // While paused, time does not advance and the camera is left as is, but LateUpdate
            // still reports progress to handlers each frame.
            if (active == false)
            {
                return;
            }

            if (_currentTime < _duration)
            {
                int numNodes = _timeline.nodeCount;

                // [Note] Calc. current node idx and nomalized time from the node.
                CameraAnimTimeline.Node curNode = _timeline.GetNode(_currentNodeIdx);
                // On the last node the next node is the same node, so that segment holds still.
                CameraAnimTimeline.Node nextNode = _timeline.GetNode(Mathf.Min(_currentNodeIdx + 1, numNodes - 1));
                // Easing works per segment: it reshapes the 0 to 1 time within the current node
                // only.
                float animatedTime = CameraAnimTimelineAnimator.GetTimeByAnimationType(curNode.graphType, _currentNormalizedTimeFromCurrentNode);
                // This is the global spline parameter, where each segment gets an equal share
                // regardless of its duration. For example, 5 nodes, node 1 and eased time 0.5 give
                // 1.5 / 4 = 0.375.
                float t = (float)((_currentNodeIdx + animatedTime) / Mathf.Max(1, numNodes - 1));

                // [Note] Animates all the points to get to the destination according to the time t.
                if (_positionCurve.nodes.Count > 3)
                {
                    // When both ends of a segment match, the position is held, because a
                    // Catmull-Rom curve can still swing away between equal points under the pull
                    // of neighbouring points.
                    if (curNode.snapshot.position == nextNode.snapshot.position)
                    {
                        _animatedSnapshot.position = curNode.snapshot.position + properties.offset;
                    }
                    else
                    {
                        _animatedSnapshot.position = _positionCurve.getPoint(t) + properties.offset;
                    }
                }

                if (_localPositionCurve.nodes.Count > 3)
                {
                    if (curNode.snapshot.localPosition == nextNode.snapshot.localPosition)
                    {
                        _animatedSnapshot.localPosition = curNode.snapshot.localPosition + properties.offset;
                    }
                    else
                    {
                        _animatedSnapshot.localPosition = _localPositionCurve.getPoint(t) + properties.offset;
                    }
                }

                // [Note] Interpolation rotation by Quaternion.Slerp.
                CameraAnimSnapshot beginTrans = curNode.snapshot;
                CameraAnimSnapshot endTrans = nextNode.snapshot;

                // Rotation and field of view use the eased segment time directly, not the spline
                // parameter t.
                _animatedSnapshot.angles = Quaternion.Slerp(Quaternion.Euler(beginTrans.angles), Quaternion.Euler(endTrans.angles), animatedTime).eulerAngles;
                _animatedSnapshot.localAngles = Quaternion.Slerp(Quaternion.Euler(beginTrans.localAngles), Quaternion.Euler(endTrans.localAngles), animatedTime).eulerAngles;
                _animatedSnapshot.FOV = Mathf.Lerp(beginTrans.FOV, endTrans.FOV, animatedTime);

                _animatedSnapshot.Apply(_target, properties.parent, Vector3.zero);


                //  [Note] Accumulate time elapsed.
                _currentTime += deltaTime * properties.speed;

                // [Note] Recalculate transitions infomation for next frame.
                _RecalculateTransitionInfos(false);
            }
            else
            {
                // [Note] 마지막 상태 주입으로 마무리.
                _isCompleted = true;

                // The completing frame snaps to the last node's values, and LateUpdate then stops
                // the animation.
                CameraAnimSnapshot curSnapshot = _timeline.GetNode(_timeline.nodeCount - 1).snapshot;

                _animatedSnapshot.position = curSnapshot.position + properties.offset;
                _animatedSnapshot.localPosition = curSnapshot.localPosition + properties.offset;
                _animatedSnapshot.angles = curSnapshot.angles;
                _animatedSnapshot.localAngles = curSnapshot.localAngles;
                _animatedSnapshot.FOV = curSnapshot.FOV;

                _animatedSnapshot.Apply(_target, properties.parent, Vector3.zero);
            }
        }


        /// <summary>
        /// Recalculate all the time and event information for the transition.
        /// </summary>
        /// <param name="calculateFromBeginning">If true, just reset all elapsed time and recalculate information.</param>
        private void _RecalculateTransitionInfos(bool calculateFromBeginning)
        {
            if (calculateFromBeginning)
            {
                _currentNodeIdx = 0;
                _currentNormalizedTimeFromCurrentNode = 0f;
                // Node 0 starts after the delay. For example, with a 0.5 s delay and a 1 s node,
                // time 0.2 clamps to 0 and time 1.0 gives 0.5.
                _elapsedTimeUntilCurrentNode = properties.delay;
            }

            for (int i = _currentNodeIdx, iBegin = _timeline.nodeCount; i < iBegin; ++i)
            {
                float curDuration = _timeline.GetNode(i).duration;

                // [Note] If elapsed time in current node is over the node's duration,
                // Immediately update the node idx that is being animated and its 
                // corresponding normalized time from the node.
                if ((_elapsedTimeUntilCurrentNode + curDuration) > _currentTime)
                {
                    _currentNodeIdx = i;
                    _currentNormalizedTimeFromCurrentNode = Mathf.Clamp01((_currentTime - _elapsedTimeUntilCurrentNode) / curDuration);

                    if (_currentNormalizedTimeFromCurrentNode < 1.0f)
                    {
                        break;
                    }                    
                }
                else // [Note] Prepare to check for the next node.
                {
                    _elapsedTimeUntilCurrentNode += curDuration;
                    _currentNormalizedTimeFromCurrentNode = 0f;
                }
            }
        }


        /// <summary>
        /// Reverts the current animation timeline. Resets animation state to its initial starting point.
        /// </summary>
        public void Revert()
        {
            // The active state is kept, so a paused animation stays paused after a revert.
            _currentTime = 0f;
            _RecalculateTransitionInfos(true);
        }
    }
    #endregion


    /// <summary>
    /// Animator singleton instance.
    /// </summary>
    private static CameraAnimTimelineAnimator _sharedInstance;

    /// <summary>
    /// Constructor.
    /// </summary>
    public CameraAnimTimelineAnimator() { }

    /// <summary>
    /// A collection of all the animations currently running.
    /// </summary>
    private static Dictionary<Camera, AnimationInfo> _runningAnimationInfoDict = new Dictionary<Camera, AnimationInfo>();

    /// <summary>
    /// Temporal keys for fast iterating _runningAnimationInfoDict and changing its values inside.
    /// </summary>
    private static List<Camera> _runningAnimationInfoDictKeys = new List<Camera>();

    /// <summary>
    /// A collection of event handlers.
    /// </summary>
    private static HashSet<ICameraAnimTimelineAnimatorEventHandler> _eventHandlers = new HashSet<ICameraAnimTimelineAnimatorEventHandler>();


    #region Properties.

    /// <summary>
    /// Retrieves a singleton instance of the animator.
    /// </summary>
    public static CameraAnimTimelineAnimator sharedInstance
    {
        get
        {
            if (_sharedInstance == null)
            {
                // Reuses an animator already in the scene before creating one that survives scene
                // loads.
                _sharedInstance = FindObjectOfType<CameraAnimTimelineAnimator>();

                if (_sharedInstance == null)
                {
                    GameObject go = new GameObject("CameraAnimTimelineAnimator");
                    DontDestroyOnLoad(go);
                    _sharedInstance = go.AddComponent<CameraAnimTimelineAnimator>();
                }
            }

            return _sharedInstance;
        }
    }
    #endregion


    /// <summary>
    /// Updated only once at first frame.
    /// </summary>
    public void Start()
    {
        if (_sharedInstance == null)
        {
            _sharedInstance = this;
        }
        else if (_sharedInstance != this)
        {
            // Only the component is removed from a second animator; its GameObject stays.
            Destroy(this);
        }
    }


    /// <summary>
    /// Destroyed once level load begins.
    /// </summary>
    public void OnDestroy()
    {
        if (_sharedInstance == this)
        {
            // Running animations live in static fields, so they are cleared along with the
            // instance. The next sharedInstance access finds or creates a new animator.
            _runningAnimationInfoDict.Clear();
            _sharedInstance = null;
        }
    }


    /// <summary>
    /// Animation processing. (Called after Update callbacks)
    /// </summary>
    public void LateUpdate()
    {
        if (_runningAnimationInfoDict.Count > 0)
        {
            // [Note] Put keys to temporal memory. 
            // (Otherwise iterable exception occurred when a value of _runningAnimationInfoDict is changed)
            _runningAnimationInfoDictKeys.AddRange(_runningAnimationInfoDict.Keys);

            for (int i = 0; i < _runningAnimationInfoDictKeys.Count; ++i)
            {
                Camera key = _runningAnimationInfoDictKeys[i];

                // A key may be missing because Stop already ran for it this frame, from a handler
                // or an earlier entry. A destroyed Camera compares equal to null under Unity's
                // overloaded operator.
                if ((key != null) && (_runningAnimationInfoDict.ContainsKey(key)))
                {
                    AnimationInfo animInfo = _runningAnimationInfoDict[key];

                    // [Note] Calculate new animation state for each objects in the dictionary.
                    float deltaTime = animInfo.properties.ignoresTimeScale ? Mathf.Min(Time.maximumDeltaTime, Time.unscaledDeltaTime) : Time.deltaTime;
                    animInfo.Update(deltaTime);

                    // [Note] Calls event handlers.
                    foreach (ICameraAnimTimelineAnimatorEventHandler handler in _eventHandlers)
                    {
                        // Handlers see the update before the stop events of the same frame.
                        handler.OnTimelineAnimationUpdate(animInfo.target, animInfo.timeline, animInfo.progress);
                    }

                    // [Note] Stop animatioon if the animation is completed.
                    if (animInfo.isCompleted)
                    {
                        Stop(animInfo.target);
                    }
                }
            }

            _runningAnimationInfoDictKeys.Clear();
        }
    }
    #region Public Members.


    /// <summary>
    /// Adds an event handler object.
    /// </summary>
    /// <param name="handler">Event handler object.</param>
    public static void AddEventHandler(ICameraAnimTimelineAnimatorEventHandler handler)
    {
        // Null and duplicate handlers are ignored. Handlers are static and survive the animator
        // being destroyed.
        if ((handler != null) && (!_eventHandlers.Contains(handler)))
        {
            _eventHandlers.Add(handler);
        }
    }
    

    /// <summary>
    /// Removes an event handler object.
    /// </summary>
    /// <param name="handler">Event handler object.</param>
    public static void RemoveEventHandler(ICameraAnimTimelineAnimatorEventHandler handler)
    {
        if ((handler != null) && (_eventHandlers.Contains(handler)))
        {
            _eventHandlers.Remove(handler);
        }
    }


    /// <summary>
    /// Plays the camera timeline animation with default properties.
    /// </summary>
    /// <param name="target">The target camera.</param>
    /// <param name="timeline">A timeline that contains a list of snapshots.</param>  
    public static void Play(Camera target, CameraAnimTimeline timeline)
    {
        Play(target, timeline, new AnimationProperties(1.0f, CameraAnimGraphType.Linear));
    }


    /// <summary>
    /// Plays a camera timeline animation.
    /// </summary>
    /// <param name="target">The target camera.</param>
    /// <param name="timeline">A timeline that contains a list of snapshots.</param>
    /// <param name="properties">Animation properties</param>
    public static void Play(Camera target, CameraAnimTimeline timeline, AnimationProperties properties)
    {
        if ((target == null) || (timeline == null))
        {
            return;
        }

        // [Note] Stop prior animation if prior existed.
        Stop(target);

        if (timeline.nodeCount < 2)
        {
            // A single node is applied at once, without parent or offset, and no animation is
            // kept; handlers then get start and stop in one call. An empty timeline changes
            // nothing, and handlers receive the start event only.
            if (timeline.nodeCount == 1)
            {
                timeline.GetNode(0).snapshot.Apply(target);
            }
        }
        else
        {
            // [Note] Add new animation.
            AnimationInfo animInfo = new AnimationInfo(target, timeline, properties);
            _runningAnimationInfoDict[target] = animInfo;

            // Touching sharedInstance makes sure an animator exists whose LateUpdate drives the
            // dictionary.
            sharedInstance._Prepare();
        }

        // [Note] Call event handlers.
        foreach (ICameraAnimTimelineAnimatorEventHandler handler in _eventHandlers)
        {
            handler.OnTimelineStartPlaying(target, timeline);
        }

        // [Note] If timeline node count = 1, it is a rare case in normal use, but, can be happened.
        if (timeline.nodeCount == 1)
        {
            foreach (ICameraAnimTimelineAnimatorEventHandler handler in _eventHandlers)
            {
                handler.OnTimelineStopPlaying(target, timeline, true);
            }
        }
    }


    /// <summary>
    /// Pause an animation
    /// </summary>
    /// <param name="target">The target camera.</param>
    public static void Pause(Camera target)
    {
        // target must not be null, because Dictionary.ContainsKey throws ArgumentNullException on
        // a null key. The same applies to Resume, Revert and Stop.
        if (_runningAnimationInfoDict.ContainsKey(target))
        {
            AnimationInfo animInfo = _runningAnimationInfoDict[target];
            animInfo.active = false;
        }
    }


    /// <summary>
    /// Resume a camera animation
    /// </summary>
    /// <param name="target">The target camera</param>
    public static void Resume(Camera target)
    {
        if (_runningAnimationInfoDict.ContainsKey(target))
        {
            AnimationInfo animInfo = _runningAnimationInfoDict[target];
            animInfo.active = true;
        }
    }


    /// <summary>
    /// Revert a camera animation
    /// </summary>
    /// <param name="target">The target camera</param>
    public static void Revert(Camera target)
    {
        if (_runningAnimationInfoDict.ContainsKey(target))
        {
            AnimationInfo animInfo = _runningAnimationInfoDict[target];
            animInfo.Revert();
        }
    }


    /// <summary>
    /// Stops a camera animation
    /// </summary>
    /// <param name="target">The target camera</param>
    public static void Stop(Camera target)
    {
        if (_runningAnimationInfoDict.ContainsKey(target))
        {
            AnimationInfo animInfo = _runningAnimationInfoDict[target];

            // Call event handlers.
            foreach (ICameraAnimTimelineAnimatorEventHandler handler in _eventHandlers)
            {
                // Handlers run before the entry is removed, so IsPlaying still returns true inside
                // them.
                handler.OnTimelineStopPlaying(animInfo.target, animInfo.timeline, true);
            }

            _runningAnimationInfoDict.Remove(target);
        }
    }


    /// <summary>
    /// Checks whether or not the timeline animation is running
    /// </summary>
    /// <param name="target">The target camera</param>
    public static bool IsPlaying(Camera target)
    {
        return (target != null) && (_runningAnimationInfoDict.ContainsKey(target));
    }


    /// <summary>
    /// Gets a normalized, adjusted time by CameraAnimGraphType from normalized time. 
    /// </summary>
    /// <param name="graphType">Animation graph type</param>
    /// <param name="t">Normalized time</param>
    public static float GetTimeByAnimationType(CameraAnimGraphType graphType, float t)
    {        
        switch (graphType)
        {
            case CameraAnimGraphType.Linear:
                break;
            case CameraAnimGraphType.EaseIn:                
                // Example at t = 0.5: ease-in gives 1 - 0.707 = 0.293, ease-out gives 0.707, and
                // ease-in-out gives their average, 0.5. All give 0 at t = 0 and 1 at t = 1.
                t = 2 * t - Mathf.Sin(t * Mathf.PI * .5f);
                break;
            case CameraAnimGraphType.EaseOut:                
                t = Mathf.Sin(t * Mathf.PI * .5f);
                break;
            case CameraAnimGraphType.EaseInOut:                
                float s = Mathf.Sin(t * Mathf.PI * .5f);
                t = Mathf.Lerp(2 * t - s, s, t);
                break;
            default:
                // An unlisted graph type jumps straight to the end of the segment.
                t = 1.0f;
                break;
        }

        return Mathf.Clamp01(t);
    }
    #endregion


    #region Private Members.
    private void _Prepare()
    {

    }
    #endregion
}
