/*
 * Fades a loading overlay in and out with NGUI alpha tweens around the base EvriViaUI show and
 * hide. Show waits 0.2 s and then fades to full opacity over 0.1 s. Hide snaps shut when the panel
 * is nearly invisible; otherwise it fades out and hides only when the tween ends.
 */
using UnityEngine;

public class EvriViaUILoadingIndicator : EvriViaUI
{
    UIPanel _panel;

    public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Loading; } }
    public UIPanel panel {
        get {
            if (_panel == null)
            {
                _panel = GetComponent<UIPanel>();
            }
            return _panel;
        }
    }
    public EvriViaUILoadingIndicator()
    {
    }
    public void Awake()
    {
        if (panel != null)
            panel.alpha = 0.05f;
    }
    public override void Show()
    {
        base.Show();

        // Raising alpha to 0.01 keeps Hide's check on the tween's start value true when the
        // overlay is hidden before its delayed fade begins.
        if (panel != null && panel.alpha < 0.01f)
            panel.alpha = 0.01f;

        TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 0.1f, 1);
        tweenAlpha.SetStartToCurrentValue();
        tweenAlpha.delay = 0.2f;
        // TweenAlpha.Begin reuses the object's tween, so this clears a finish callback that Hide
        // may have set, which would otherwise hide the overlay after the fade-in.
        tweenAlpha.SetOnFinished((EventDelegate)null);
        tweenAlpha.ResetToBeginning();
        tweenAlpha.PlayForward();

        transform.localPosition = new Vector3(0, 0, -1875);
    }
    public override void Hide()
    {
        TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, 0.1f, 0);
        tweenAlpha.SetStartToCurrentValue();

        if (tweenAlpha.from <= 0.01f && panel != null)
        {
            tweenAlpha.enabled = false;
            panel.alpha = 0;
            base.Hide();
        }
        else
        {
            tweenAlpha.delay = 0;
            tweenAlpha.SetOnFinished(()=>{
				base.Hide();
			});
            tweenAlpha.ResetToBeginning();
            tweenAlpha.PlayForward();
        }
    }
}
