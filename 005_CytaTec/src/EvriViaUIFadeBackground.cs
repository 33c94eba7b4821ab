/*
 * The dimming layer behind popups, which fades panel alpha over 0.333 seconds. Its collider
 * catches taps while it is shown, and OnTap cancels the front popup when that popup allows it.
 */
using UnityEngine;

public class EvriViaUIFadeBackground : EvriViaUI {
	
	
    public UIPanel panel;
    public Collider backgroundCollider;
	
    private TweenAlpha _tween;
    private float _duration = 0.333f;


    public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Common; } }

    public float alpha
    {
        get { return panel.alpha; }
        set { panel.alpha = value; }
    }
    public float duration
    {
        get
        {
            return _duration;
        }
        set
        {
            _duration = value;
            if (_tween != null)
            {
                _tween.duration = value;
            }
        }
    }
	
	
    void Awake()
    {
        panel.alpha = 0.0f;
    }
	
    /// <summary>
    /// Same fade as EvriViaUIFade but without a delay or callbacks, and placed deeper in z.
    /// </summary>
    public override void Show()
    {
        // The collider is turned on before the fade so taps are caught at once.
        backgroundCollider.enabled = true;
        base.Show();
        _tween = TweenAlpha.Begin(gameObject, _duration, 1.0f);
        _tween.SetStartToCurrentValue();
        _tween.ignoreTimeScale = true;
        // The empty handler replaces, on the tween this reuses, a base.Hide left by an unfinished
        // Hide.
        _tween.SetOnFinished(delegate
        {
            return;
        });
        _tween.PlayForward();
        transform.localPosition = new Vector3(0.0f, 0.0f, -2450.0f);
    }
	
    public override void Hide()
    {
        backgroundCollider.enabled = false;
        // When the layer is not showing, only the collider is turned off.
        if (isShowing)
        {
            _tween = TweenAlpha.Begin(gameObject, _duration, 0.0f);
            _tween.SetStartToCurrentValue();
            _tween.ignoreTimeScale = true;
            _tween.SetOnFinished(delegate
            {
                // base.Hide waits until alpha reaches 0.
                base.Hide();
            });
            _tween.PlayForward();
        }
    }
	
    public void OnTap()
    {
        // When there is no front popup nothing happens; otherwise it is cancelled only if its
        // cancelWhenTapOuter flag is set.
        EvriViaUIPopup ui = (EvriViaUIPopup)(EvriViaUIManager.Inst.GetFrontUI(EvriViaUI.Layer.Popup));
        if (ui != null)
        {
            if (ui.info.cancelWhenTapOuter)
            {
                ui.Cancel();
            }
        }
    }
}
