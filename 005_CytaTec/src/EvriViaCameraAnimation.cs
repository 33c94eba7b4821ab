/*
 * Drives one scalar camera value from a start value over a set duration. Init sets the parameters
 * and resets elapsed time, Start arms the animation, and each Update call adds the caller's delta
 * and returns normalised progress. GetValue passes that progress through the curve picked by the
 * graph type and scales it by the variation, so the value moves from start to start plus
 * variation. Init also clears the running flag, so it must come before Start.
 */
using UnityEngine;

public class EvriViaCameraAnimation {

    private float _progress;
    private float _start;
    private float _variation;
    private float _duration;
    private float _time;
    private CameraAnimGraphType _graphType;
    private bool _isRun;
    private bool _ignoresTimeScale;

    public EvriViaCameraAnimation()
    {
        _start = 0f;
        _variation = 0f;
        _duration = 0f;
        _graphType = CameraAnimGraphType.Linear;
        _progress = 0f;
        _time = 0f;
        _isRun = false;
    }

    public bool ignoresTimeScale
    {
        get { return _ignoresTimeScale;  }
    }

    /// <summary>
    /// Also resets progress and elapsed time, so calling Init on a running animation stops it and
    /// restarts from zero; Start must be called again afterwards.
    /// </summary>
    public void Init(float start = 0, float variation = 0, float duration = 0, CameraAnimGraphType graphType = CameraAnimGraphType.Linear, bool ignoresTimeScale = false)
    {
        _start = start;
        _variation = variation;
        _duration = duration;
        _graphType = graphType;
        _progress = 0f;
        _time = 0f;
        _isRun = false;
        _ignoresTimeScale = ignoresTimeScale;
    }

    public void Start()
    {
        _isRun = true;
    }

    public void Stop()
    {
        _isRun = false;
    }

    /// <summary>
    /// Returns 0 while not running. Example: with duration 2 and dt 0.5 per call, the calls return
    /// 0.25, 0.5, 0.75, then 1 on the fourth call, which also stops the run.
    /// </summary>
    public float Update(float dt)
    {
        if (_isRun)
        {
            _time += dt;
            // A zero duration counts as complete, which ends the run on
            // the first step.
            _progress = _duration > 0f ? Mathf.Min(_time / _duration, 1f) : 1f;

            if (_progress >= 1f)
            {
                // Stops at the end so later calls return 0, while GetProgress keeps the last
                // value, clamped to 1.
                _isRun = false;
                return 1f;
            }
            else
            {
                return _progress;
            }
        }

        return 0f;
    }

    public bool IsRun()
    {
        return _isRun;
    }

    public float GetValue()
    {
        // Example: start 10, variation 5 and a curved progress of 0.5 give 12.5; the curve shape
        // comes from CameraAnimTimelineAnimator.
        return _start + GetCurvedProgress() * _variation;
    }

    public float GetProgress()
    {
        return _progress;
    }

    public float GetCurvedProgress()
    {
        return CameraAnimTimelineAnimator.GetTimeByAnimationType(_graphType, GetProgress());
    }
}
