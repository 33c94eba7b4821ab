/*
 * Slides a notification panel into view, keeps it there for seven seconds of unscaled time, then
 * slides it back out. A private state moves through None, Show, Idle, Hide and back to None.
 * Tween-finish callbacks advance the state and Update counts idle time. A Show call during Idle
 * restarts the timer instead of replaying the slide.
 */
using UnityEngine;

public class EvriViaUIPushNotification : EvriViaUI
{
    public GameObject center;
    public UILabel messageLabel;

    State _state = State.None;
	const float kShowTime = 7f;
    float _time = 0;

    enum State {None, Show, Idle, Hide}

    public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Common; } }
    public override void Show()
    {
        SoundManager.PlaySFX("Snd_SE_Open_Popup");

        transform.localPosition = new Vector3(0, 0, -2000);
        // Only a fully hidden panel is reset to the off-screen y of 440. During Hide, the slide-in
        // starts from wherever the hide tween left it.
        if (_state == State.None)
            center.transform.localPosition = new Vector3(0, 440, 0);

        if (_state != State.Show && _state != State.Idle)
        {
            base.Show();
            _state = State.Show;

            TweenPosition show = TweenPosition.Begin(center, 0.25f, new Vector3(0, 300, 0));
            show.SetOnFinished(()=>{
                _state = State.Idle;
                _time = 0;
            });
        }
        else if (_state == State.Idle)
        {
            _time = 0;
        }
    }
    
    public void Set(string newMessage) {
        messageLabel.text = newMessage;
    }
    public void Update()
    {
        if (_state == State.Idle)
        {
			// Clamping to maximumDeltaTime stops one long frame from ending the display at once.
			// Unscaled time keeps counting when timeScale is 0.
			_time += Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
            if (_time >= kShowTime)
                Hide();
        }
    }
    public void Close() {
        SoundManager.PlaySFX("Click");
        Hide();
    }

    public override void Hide()
    {
        if (_state != State.None && _state != State.Hide)
        {
            _state = State.Hide;

            TweenPosition hide = TweenPosition.Begin(center, 0.25f, new Vector3(0, 440, 0));
            hide.SetOnFinished(()=>{
                _state = State.None;
                base.Hide();
            });
        }
    }
}
