// Stand-in for Unity's coroutine types (Unity engine): Coroutine, YieldInstruction, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, WaitUntil, WaitWhile,
// AsyncOperation and ResourceRequest. A coroutine is a stack of IEnumerators (nested routines run inside their parent)
// that the frame loop resumes after Update, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Ready finds no isDone on this type, so yielding it resumes the coroutine one frame later
    /// after Update, like a null yield. Unity resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float _until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.unscaledTime + waitTime;
                if (Time.unscaledTime < _until) return true;
                _until = -1f;
                return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float _progress;
        internal bool _isDone;
        public bool isDone { get { return _isDone; } }
        public float progress { get { return _progress; } }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            _progress = 1f; _isDone = true;
            try { completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal string _path; internal Type _type;
        Object _asset; bool _loaded;
        /// <summary>
        /// The asset is loaded synchronously on the first read of asset, not in the background as
        /// Unity does before isDone turns true.
        /// </summary>
        public Object asset { get { if (!_loaded) { _loaded = true; _asset = Resources.Load(_path, _type); } return _asset; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        internal readonly string _methodName;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _wait;
        int _waitFrame;
        float _waitUntil;
        bool _waitEndOfFrame;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            _owner = owner; _root = root; _methodName = methodName;
            _stack.Push(root);
            EngineLoop._coroutines.Add(this);
        }

        internal void Stop()
        {
            if (_done) return;
            _done = true;
            _stack.Clear();
            _owner._coroutines.Remove(this);
            EngineLoop._coroutines.Remove(this);
        }

        /// <summary>Whether the current wait is over (endOfFrame: called in the end-of-frame phase).</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (_done) return false;
            if (_waitEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= _waitFrame) return false;
            var w = _wait;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= _waitUntil;
            if (w is Coroutine c) return c._done;
            if (w is AsyncOperation op) return op.isDone;
            var p = w.GetType().GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.PropertyType == typeof(bool)) return (bool)p.GetValue(w, null);
            return true;
        }

        /// <summary>Runs the routine until it yields something to wait for, or ends.</summary>
        internal void Step()
        {
            while (!_done)
            {
                if (_stack.Count == 0) { Stop(); return; }
                var top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (_done) return;
                if (!moved) { _stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                _wait = y;
                _waitFrame = Time.frameCount;
                _waitEndOfFrame = y is WaitForEndOfFrame;
                if (y is WaitForSeconds ws) _waitUntil = Time.time + ws._seconds;
                return;
            }
        }
    }
}
