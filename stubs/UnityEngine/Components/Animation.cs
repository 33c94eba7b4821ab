// Stand-in for UnityEngine.Animation, AnimationState, AnimationClip and Animator (Unity engine animation). Nothing is
// posed: a clip "plays" for its length (scaled by speed), measured on Time.time; looping, ping-pong and clamp-forever
// clips play until stopped; queued clips start when the playing ones end. Clips are only those the project adds.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip() { name = ""; }
        // Unity computes the length from the clip's curves; the stand-in keeps the length it is given.
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        // Poses nothing.
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class TrackedReference
    {
        public static bool operator ==(TrackedReference x, TrackedReference y) { return ReferenceEquals(x, y); }
        public static bool operator !=(TrackedReference x, TrackedReference y) { return !ReferenceEquals(x, y); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public static implicit operator bool(TrackedReference exists) { return !ReferenceEquals(exists, null); }
    }

    public sealed class AnimationState : TrackedReference
    {
        internal Animation _owner;
        internal bool _playing;
        float m_Time, m_Stamp, m_Speed = 1f;

        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float speed { get { return m_Speed; } set { m_Time = time; m_Stamp = Time.time; m_Speed = value; } }
        public bool enabled { get { return _playing; } set { if (value && !_playing) m_Stamp = Time.time; else if (!value && _playing) m_Time = time; _playing = value; } }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float time
        {
            get { return _playing ? m_Time + (Time.time - m_Stamp) * m_Speed : m_Time; }
            set { m_Time = value; m_Stamp = Time.time; }
        }
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal AnimationState CopyFor(Animation owner)
        {
            var c = (AnimationState)MemberwiseClone();
            c._owner = owner;
            return c;
        }
        internal void Start() { m_Time = m_Speed < 0f ? length : 0f; m_Stamp = Time.time; _playing = true; }
        internal void Halt() { _playing = false; m_Time = 0f; }

        WrapMode EffectiveWrap
        {
            get
            {
                if (wrapMode != WrapMode.Default) return wrapMode;
                if (clip != null && clip.wrapMode != WrapMode.Default) return clip.wrapMode;
                return _owner != null ? _owner.wrapMode : WrapMode.Default;
            }
        }

        /// <summary>Still playing at the current time (a clip that neither loops nor clamps forever stops at its end).</summary>
        internal bool Running
        {
            get
            {
                if (!_playing) return false;
                WrapMode w = EffectiveWrap;
                if (w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever) return true;
                float t = time;
                if (m_Speed >= 0f ? t < length : t > 0f) return true;
                Halt();
                return false;
            }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> m_StateList = new List<AnimationState>();
        List<string> m_QueueList = new List<string>();
        int m_StatesOf;
        AnimationClip m_Clip;

        public Animation() { m_StatesOf = GetInstanceID(); }

        // Instantiate copies an engine component's fields as they are; a copy makes its own states on first use.
        List<AnimationState> m_States
        {
            get
            {
                if (m_StatesOf != GetInstanceID())
                {
                    m_StateList = m_StateList.Select(st => st.CopyFor(this)).ToList();
                    m_QueueList = new List<string>(m_QueueList);
                    m_StatesOf = GetInstanceID();
                }
                return m_StateList;
            }
        }
        List<string> m_Queue { get { return m_States == null ? null : m_QueueList; } }

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; if (value != null && GetState(value.name) == null) AddClip(value, value.name); } }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationCullingType cullingType { get; set; }

        public AnimationState this[string name] { get { return GetState(name); } }
        // The inspector's clip list (Unity's serialized m_Animations), as a view sets it: each clip under its name.
        AnimationClip[] m_Animations { set { foreach (var c in value) AddClip(c, c.name); } }
        AnimationState GetState(string name) { return m_States.FirstOrDefault(s => s.name == name); }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            var st = GetState(newName);
            if (st == null) { st = new AnimationState { _owner = this, name = newName }; m_States.Add(st); }
            st.clip = clip;
        }
        public AnimationClip GetClip(string name) { var s = GetState(name); return s == null ? null : s.clip; }
        public int GetClipCount() { return m_States.Count; }

        public bool isPlaying { get { UpdateQueue(); return m_States.Any(s => s.Running); } }
        public bool IsPlaying(string name) { UpdateQueue(); var s = GetState(name); return s != null && s.Running; }

        public bool Play() { return m_Clip != null && Play(m_Clip.name); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            var st = GetState(animation);
            if (st == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (var s in m_States)
                if (s != st && (mode == PlayMode.StopAll || s.layer == st.layer)) s.Halt();
            m_Queue.RemoveAll(q => mode == PlayMode.StopAll || GetState(q) == null || GetState(q).layer == st.layer);
            st.Start();
            return true;
        }
        /// <summary>
        /// This stub starts the clip at once with no blend, unlike Unity, where CrossFade fades the
        /// new clip in and the other clips out over a fade length (0.3 seconds by default).
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        /// <summary>
        /// fadeLength is ignored here; Unity blends over that many seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Play(animation); }

        public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }
        /// <summary>
        /// Unity plays a queued clip on a new duplicate state and returns that copy; this stub
        /// queues the named state itself and returns it, so changes made to the returned state also
        /// affect the original.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            var st = GetState(animation);
            if (st == null) return null;
            UpdateQueue();
            if (queue == QueueMode.PlayNow || !m_States.Any(s => s.Running)) { Play(animation); return st; }
            m_Queue.Add(st.name);
            return st;
        }
        /// <summary>
        /// As with CrossFade, the fade length is ignored here, so a queued clip starts with no
        /// blend when the clips before it end.
        /// </summary>
        public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return PlayQueued(animation, queue); }

        // Queued clips start once the ones before them have ended.
        void UpdateQueue()
        {
            while (m_Queue.Count > 0 && !m_States.Any(s => s.Running))
            {
                var next = GetState(m_Queue[0]);
                m_Queue.RemoveAt(0);
                if (next != null) next.Start();
            }
        }

        public void Stop() { foreach (var s in m_States) s.Halt(); m_Queue.Clear(); }
        /// <summary>
        /// Poses nothing, unlike Unity's Sample, which applies the current state of every enabled
        /// clip to the object at once.
        /// </summary>
        public void Sample() { }

        public IEnumerator GetEnumerator() { return m_States.ToList().GetEnumerator(); }
    }

    // Mecanim stand-in: keeps its speed and the triggers set on it (no state machine consumes them).
    public class Animator : Behaviour
    {
        List<string> m_TriggerList = new List<string>();
        int m_TriggersOf;
        public Animator() { m_TriggersOf = GetInstanceID(); }

        public float speed { get; set; } = 1f;
        public void SetTrigger(string name)
        {
            if (m_TriggersOf != GetInstanceID()) { m_TriggerList = new List<string>(m_TriggerList); m_TriggersOf = GetInstanceID(); }
            if (!m_TriggerList.Contains(name)) m_TriggerList.Add(name);
        }
    }
}
