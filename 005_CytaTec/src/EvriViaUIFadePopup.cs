/*
 * Shows a short toast message. The panel fades in over 0.05 s, waits 1 s plus a 0.45 s empty
 * tween, and then calls Hide, which fades it out over 1 s before the base hide runs. Show and Hide
 * both remove any tween still held in _tween before starting their own. Setting message widens the
 * background to fit the label.
 */
using UnityEngine;

public class EvriViaUIFadePopup : EvriViaUI
{
	public UIPanel panel;
	public UISprite backgroundSprite;
	public UILabel messageLabel;

	private GoTween _tween;

	/////////////////////////////////////////////////////////////////////////////
	public override Layer layer { get { return Layer.Common; } }

	public string message {
		get {
			return messageLabel.text;
		}
		set {
			messageLabel.text = value;

			// Width is the label width plus 32, but never below 300; e.g. a 200-wide label gives
			// 300 and a 400-wide one gives 432.
			backgroundSprite.width = Mathf.Max(300, messageLabel.width + 32);
		}
	}

	/////////////////////////////////////////////////////////////////////////////
	public void Awake()
	{
		// Starting transparent keeps the panel invisible until Show's fade-in.
		panel.alpha = 0.0f;
	}

	/////////////////////////////////////////////////////////////////////////////
	public override void Show()
	{
		base.Show ();

		if(_tween != null){
			Go.removeTween(_tween);
			_tween = null;
		}

		_tween = Go.to(panel, 0.05f, new GoTweenConfig()
			.floatProp("alpha", 1, false)
			.onComplete(delegate(AbstractGoTween tween) {
				_tween = Go.to(panel, 0.45f, new GoTweenConfig()
					.setDelay(1f)
					.onComplete(delegate(AbstractGoTween tween2) {
						_tween = null;

						Hide();
                    }));
                    }));
	}

	public override void Hide()
	{
		if(_tween != null){
			Go.removeTween(_tween);
			_tween = null;
		}
		// Hiding is a fade, so the base Hide only runs once alpha reaches 0, one second later.
		_tween = Go.to(panel, 1f, new GoTweenConfig()
			.floatProp("alpha", 0, false)
			.onComplete(delegate(AbstractGoTween tween) {
				base.Hide ();
				_tween = null;
			}));
	}
}
