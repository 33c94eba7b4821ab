/*
 * Countdown that ticks only while it is both activated and resumed. When it reaches zero it
 * restores its start value and clears activation. TimerInit sets or keeps the start value and
 * leaves the timer idle. Active and Resume must both be called before Update counts down, and Stop
 * pauses the count without resetting it.
 */
using UnityEngine;

public class EvriViaTimer : MonoBehaviour
{
    float fTime;
    bool isResume =false;

    float _originTime;
    float originTime
    {
        get { return _originTime; }
        set { _originTime = value; }
    }

    bool _isActivation;
    public bool isActivation
    {
        get { return _isActivation; }
        set { _isActivation = value; }
    }

    
    public void TimerInit( float value = 0)
    {
        // An argument of zero keeps the previous start value. If no start value was ever set, the
        // call returns without resetting any state.
        if (value != 0)
        {
            _originTime = value;
        }
        

        if (_originTime == 0)
            return;

        fTime = _originTime;
        _isActivation = false;
        isResume = false;
    }
    void Update()
    {
        if (_isActivation && isResume)
        {
            fTime -= Time.deltaTime;

            // With a start value of 3, the count ends on the first frame where the accumulated
            // deltaTime reaches 3.
            if (fTime <= 0)
            {
                fTime = _originTime;
                _isActivation = false;
            }
        }
        
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Active()
    {
        _isActivation = true;
     }

    public void Resume()
    {
       isResume = true;
    }
    
    public void Stop()
    {
        isResume = false;
    }
}
