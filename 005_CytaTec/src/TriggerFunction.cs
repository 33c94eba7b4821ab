/*
 * Wraps one trigger delegate together with its parameters, owning skill, a timer and a step
 * counter, and is driven by repeated Run calls. Run calls the delegate with itself, so the
 * delegate can read and change step, count and the timer, and it keeps the returned done flag. The
 * timer advances step when its id matches step. Reset rearms the function, and Stop marks it done
 * unless canStop blocks it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerFunction
{
    protected DelegateFunction _function;
    protected object[] _param;

    protected TriggerTimer _timer;
    protected EvriViaSkillBase _skill;

    protected bool _isDone;
    protected bool _runOnce;

    /// <summary>
    /// step starts at 0 and rises by one each time the timer whose id matches finishes. After
    /// construction, count changes only through its setter, and neither Run nor Reset touches it.
    /// </summary>
    protected int _step;
    protected int _counter;
    protected bool _isRun;

    protected bool _canStop = true;

    public TriggerFunction(TriggerBase triggerBase, DelegateFunction function, object[] param = null)
    {
        this._Init((EvriViaSkillBase)triggerBase, function, param);
    }

    public TriggerFunction(TriggerBase triggerBase, DelegateFunction function, List<object> param = null)
    {
        this._Init((EvriViaSkillBase)triggerBase, function, param.ToArray());
    }

    public TriggerFunction(EvriViaSkillBase skillBase, DelegateFunction function, object[] param = null)
    {
        this._Init(skillBase, function, param);
    }

    public TriggerFunction(EvriViaSkillBase skillBase, DelegateFunction function, List<object> param = null)
    {
        this._Init(skillBase, function, param.ToArray());
    }

    public DelegateFunction fuction
    {
        get
        {
            return _function;
        }
    }

    public object[] param
    {
        get
        {
            return _param;
        }
    }

    public EvriViaSkillBase skill
    {
        get
        {
            return _skill;
        }
    }

    public bool isDone
    {
        get
        {
            return _isDone;
        }
        set
        {
            _isDone = value;
        }
    }

    public bool runOnce
    {
        get
        {
            return _runOnce;
        }
        set
        {
            _runOnce = value;
        }
    }

    public int step
    {
        get
        {
            return _step;
        }
        set
        {
            _step = value;
        }
    }

    public int count
    {
        get
        {
            return _counter;
        }
        set
        {
            _counter = value;
        }
    }

    public bool canStop
    {
        get
        {
            return _canStop;
        }
        set
        {
            _canStop = value;
        }
    }

    private void _Init(EvriViaSkillBase skillBase, DelegateFunction function, object[] param = null)
    {
        _skill = skillBase;
        _function = function;
        _param = param;
        _runOnce = false;
        _isDone = false;
        _isRun = false;
        _step = 0;
        _counter = 0;
        _timer = new TriggerTimer(0);
    }

    public virtual bool Run(float dt)
    {
        // In run-once mode the delegate is called on the first Run only. Later calls return that
        // first result until Reset.
        if (_runOnce)
        {
            if (!_isRun)
            {
                _isRun = true;
                _isDone = _function(this, _param);
            }
        }
        else
        {
            // Otherwise the delegate is called on every Run until it returns true. After that the
            // stored true is returned without calling it again.
            _isRun = true;
            if (!_isDone)
                _isDone = _function(this, _param);
        }

        // The timer counts only while its id equals step. SetTimer(duration, step) makes each Run
        // call Update, and when Update returns true step moves on, so the next SetTimer must use
        // the new step.
        if (_timer.GetID() == _step)
            if (_timer.Update(dt))
                _step = _step + 1;

        return _isDone;
    }

    public void Reset()
    {
        // count and runOnce are kept, and the timer is stopped with false.
        _isDone = false;
        _isRun = false;
        _step = 0;

        _timer.Stop(false);
    }

    //forced == true 라면강제로 중지시킴
    public void Stop(bool forced = false)
    {
        // Setting both flags makes Run skip the delegate in either mode. With canStop false, only
        // a forced stop does this.
        if (!_canStop && !forced)
            return;
        
        this._isDone = true;
        this._isRun = true;
    }

    public void SetTimer(float duration, int id, bool waiting = false, bool ignorePause = false)
    {
        _timer.SetDuration(duration, id, waiting, ignorePause);
    }

    public TriggerTimer GetTimer()
    {
        return _timer;
    }

    public void StopTimer(bool immediately = false)
    {
        _timer.Stop(immediately);
    }

    public void PauseTimer(bool pause = true)
    {
        if (pause)
            _timer.Pause();
        else
            _timer.Resume();
    }
}
