// Stand-in for GoKit (tween library): the timing shared by tweens, chains and flows: delay,
// iterations (-1 = forever), loop type, begin and complete handlers, play/pause/rewind/complete/destroy.
using System;
using UnityEngine;

public abstract class AbstractGoTween
{
    public GoTweenState state = GoTweenState.Paused;
    public float duration;
    public float delay;
    public int iterations = 1;
    public GoLoopType loopType;
    public GoUpdateType updateType;
    public float timeScale = 1f;
    public bool autoRemoveOnComplete = true;

    protected Action<AbstractGoTween> _onComplete;
    protected Action<AbstractGoTween> _onBegin;
    protected Action<AbstractGoTween> _onIterationStart;

    float _elapsed;          // seconds since start, delay included
    int _lastIteration = -1;
    bool _begun, _completed;
    internal bool ownedByCollection;

    /// <summary>Delay plus every iteration; infinite when iterations is negative.</summary>
    public float totalDuration
    {
        get { return iterations < 0 ? float.PositiveInfinity : delay + duration * iterations; }
    }

    public float totalElapsedTime { get { return _elapsed; } }

    public void setOnCompleteHandler(Action<AbstractGoTween> handler) { _onComplete = handler; }

    public void setOnBeginHandler(Action<AbstractGoTween> handler) { _onBegin = handler; }

    public virtual bool isValid() { return true; }

    /// <summary>Starts (or resumes) the tween on the frame loop.</summary>
    public void play()
    {
        if (ownedByCollection) { state = GoTweenState.Running; return; }
        Go.addTween(this);
    }

    public void pause() { state = GoTweenState.Paused; }

    public void destroy() { Go.removeTween(this); }

    /// <summary>Back to the start; with skipDelay the delay is skipped.</summary>
    public void rewind(bool skipDelay = true)
    {
        _completed = false;
        _lastIteration = -1;
        _elapsed = skipDelay ? delay : 0f;
        if (_begun) apply(0f);
        if (state == GoTweenState.Complete) state = GoTweenState.Paused;
    }

    /// <summary>Jumps to the end, calling the complete handler.</summary>
    public void complete()
    {
        if (iterations < 0) return;
        goTo(totalDuration);
    }

    internal void update(float deltaTime)
    {
        goTo(_elapsed + deltaTime);
    }

    internal void resetFlags()
    {
        _begun = _completed = false;
        _lastIteration = -1;
    }

    /// <summary>Puts the tween at the given time (delay included), firing begin/complete as they are crossed.</summary>
    internal void goTo(float time)
    {
        _elapsed = Math.Max(0f, time);
        if (_elapsed < delay && !_begun) return;
        if (!_begun)
        {
            _begun = true;
            onBegin();
            if (_onBegin != null) _onBegin(this);
        }
        float t = _elapsed - delay;
        int iteration;
        float local;
        bool finished = iterations >= 0 && t >= duration * iterations;
        if (finished) { iteration = Math.Max(iterations - 1, 0); local = duration; }
        else if (duration <= 0f) { iteration = 0; local = 0f; }
        else { iteration = (int)(t / duration); local = t - iteration * duration; }
        bool newIteration = iteration != _lastIteration;
        if (_lastIteration >= 0 && newIteration) onNewIteration();
        _lastIteration = iteration;
        if (newIteration && _onIterationStart != null) _onIterationStart(this);
        if (loopType == GoLoopType.PingPong && iteration % 2 == 1) local = duration - local;
        apply(local);
        if (finished && !_completed)
        {
            _completed = true;
            state = GoTweenState.Complete;
            if (_onComplete != null) _onComplete(this);
        }
    }

    /// <summary>Called once when the delay has passed.</summary>
    protected virtual void onBegin() { }

    protected virtual void onNewIteration() { }

    /// <summary>Shows the state at local seconds into one iteration (0..duration).</summary>
    protected abstract void apply(float local);
}
