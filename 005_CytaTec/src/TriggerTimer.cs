/*
 * Counts elapsed time toward a duration from dt values supplied by the caller, and reports
 * completion from Update. A duration of zero or less completes at once. The waiting flag holds
 * completion back until Stop or Reset clears it. Pause and Resume freeze the count unless
 * ignorePause was set.
 */
using UnityEngine;

public class TriggerTimer
{
    float _duration = 0;
    float _time = 0;

    bool _ignorePause = false;
    bool _pause = false;

    bool _waiting = false;
    public bool waiting { get { return _waiting; } }

    float _deltaTime = 0f;
    int _id = -1;

    public TriggerTimer(float duration = 0)
    {
        _duration = duration;

        _waiting = false;

        _time = 0.0f;
        _deltaTime = 0f;

        _id = -1;

        _ignorePause = false;
        _pause = false;
    }

    public float duration { get { return _duration; } }
    public float time { get { return _time; } }

    public void SetDuration(float duration, int id = -1, bool waiting = false, bool ignorePause = false)
    {
        _duration = duration;
        _time = 0.0f;

        _id = id;

        _waiting = waiting;

        _ignorePause = ignorePause;

        _pause = false;
    }

    public int GetID()
    {
        return _id;
    }

    public bool Update(float dt)
    {
        if (_duration > 0f)
        {
            if (_pause == false)
            {
                _deltaTime = dt;
                _time += dt;
            }

            // Once time is reached Update keeps returning true each call until SetDuration or
            // Reset restarts the count.
            if (_time >= _duration && _waiting == false)
            {
                return true;
            }
        }
        else
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Example: 1.5 seconds elapsed of a 3 second duration gives 0.5; values above 1 are not
    /// clamped.
    /// </summary>
    public float GetProgress()
    {
        return _time/_duration;
    }

    public void Reset()
    {
        _time = 0.0f;

        _deltaTime = 0f;

        _waiting = false;


        _ignorePause = false;
        _pause = false;
    }

    /// <summary>
    /// Stop(true) zeroes the duration, so the next Update returns true, while Stop(false) only
    /// lifts the waiting hold.
    /// </summary>
    public void Stop(bool immediately = false)
    {
        if (immediately)
        {
            SetDuration(0f, -1, false, false);
        }
        else
        {
            _waiting = false;
        }
    }

    public void Pause()
    {
        if (_ignorePause)
            return;

        if (_pause == false)
        {
            _pause = true;
        }
    }

    public void Resume()
    {
        if (_ignorePause)
            return;

        if (_pause == true)
        {
            _pause = false;
        }
    }

    public float GetDeltaTime()
    {
        return _deltaTime;
    }
}
