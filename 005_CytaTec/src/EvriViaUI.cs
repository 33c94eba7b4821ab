/*
 * Base component for a UI screen that sends every show and hide through EvriViaUIManager.Inst and
 * may fade its UIPanel alpha on the way. Subclasses override layer, showEff, isFullscreen and
 * InitData to change behaviour. Show calls the manager first, then runs the effect, then raises
 * onShow. Hide raises onHide right away, but with Fade the manager call waits until the fade-out
 * ends. StartHideRoutine shows the screen and then hides it after a delay.
 */
using UnityEngine;
using System.Collections;

public class EvriViaUI : MonoBehaviour {

	public enum Layer {
		Background,
		Default,
		Common,
		Loading,
		Popup,
	}

	public enum ShowEffect {
		None,
		Fade,
		FadeScale,

		end,
	}

	public delegate void SimpleEventDelegate();
	public virtual event SimpleEventDelegate onHide;
	public virtual event SimpleEventDelegate onShow;

	public virtual Layer layer { get { return Layer.Default; } }
	public virtual ShowEffect showEff { get { return ShowEffect.None; } }
	/// <summary>
	/// Checks only this object's own active flag, so a screen under an inactive parent still counts
	/// as showing.
	/// </summary>
	public virtual bool isShowing { get { return gameObject.activeSelf; } }
	public virtual bool isFullscreen { get { return false; } }

	public EvriViaUIManager.Kind kind { get; set; }

	public virtual void InitData()
	{
	}

	public virtual IEnumerator InitDataAsync()
	{
		InitData();
		yield return null;
	}

	public virtual void Show()
	{
		// Captured before the manager call so Fade only runs when the screen was hidden or fading
		// out; a repeat Show on a visible screen does not restart the fade.
		var prevShowing = isShowing;
		EvriViaUIManager.Inst.Show(this);
		switch(showEff)
		{
			case ShowEffect.None:
			case ShowEffect.FadeScale:
				break;

			case ShowEffect.Fade:
				{
					var fadeTween = GetComponent<TweenAlpha>();
					// Also fades in when a TweenAlpha is still running toward an alpha below 1,
					// for example a Hide fade heading to 0, so the fade turns back toward 1.
					if(prevShowing == false || (fadeTween != null && fadeTween.enabled && fadeTween.to < 1f)) {
						FadeInOut(true, 0.166f);
					}
				}
				break;

			default:
				Debug.LogError(string.Format("Error1!!!! {0}", showEff));
				break;
		}
		if(onShow != null) {
			onShow();
		}
	}

	public virtual void Hide()
	{
		// While the manager is destroying, the effect is skipped and the manager hides the screen
		// at once.
		if(EvriViaUIManager.Inst.isDestroying) {
			EvriViaUIManager.Inst.Hide(this);
		}
		else {
			switch(showEff)
			{
				case ShowEffect.None:
				case ShowEffect.FadeScale:
					EvriViaUIManager.Inst.Hide(this);
					break;

				case ShowEffect.Fade:
					{
						// The manager Hide runs in the tween's finish callback, about 0.166
						// seconds later, while onHide below fires now.
						FadeInOut(false, 0.166f, () =>
						{
							EvriViaUIManager.Inst.Hide(this);
						});
					}
					break;

				default:
					Debug.LogError(string.Format("Error1!!!! {0}", showEff));
					EvriViaUIManager.Inst.Hide(this);
					break;
			}
		}
		if(onHide != null) {
			onHide();
		}
	}

	public virtual void Back()
	{
	}

	public virtual void SetActive(bool isActive)
	{
		gameObject.SetActive(isActive);
	}

	public virtual void SetOnHideEvent(SimpleEventDelegate func)
	{
		// Plain assignment replaces every handler added earlier with +=.
		onHide = func;
	}

	public virtual void SetOnShowEvent(SimpleEventDelegate func)
	{
		onShow = func;
	}

	public virtual void FadeInOut(bool isFadeIn, float duration = 0.3f, EventDelegate.Callback action = null)
	{
		var comp = gameObject.GetComponent<UIPanel>();
		if(comp == null) {
			Debug.LogWarning("null");
			return;
		}

		// A positive duration animates; zero or less sets alpha at once, disables any running
		// TweenAlpha so it cannot overwrite the value, and calls action synchronously.
		if(duration > 0f) {
			var tween = TweenAlpha.Begin(comp.gameObject, duration, isFadeIn ? 1 : 0);
			// Starts from the current alpha, so a panel at 0.5 fades in from 0.5 rather than
			// jumping.
			tween.SetStartToCurrentValue();
			tween.SetOnFinished(action);
			tween.ResetToBeginning();
			tween.PlayForward();
		}
		else {
			var tween = GetComponent<TweenAlpha>();
			if(tween != null) {
				tween.enabled = false;
			}
			comp.alpha = isFadeIn ? 1 : 0;
			if(action != null) {
				action();
			}
		}
	}

	public virtual void ShowEffectScale()
	{
		UIPanel uipanel = null;
		uipanel = GetComponent<UIPanel>();
		// Only Default-layer screens with a UIPanel animate; otherwise nothing happens.
		if(uipanel != null && layer == Layer.Default) {
			uipanel.alpha = 0;
			// Alpha 0 and 92.5% scale both tween to full over 0.2 seconds in parallel, since both
			// are inserted at time 0.
			this.transform.localScale = Vector3.one * 0.925f;
			_RemoveTweens();
			GoTweenFlow flow = new GoTweenFlow();
			flow.insert(0f, Go.to(uipanel, 0.2f, new GoTweenConfig().floatProp("alpha", 1, false).setEaseType(GoEaseType.ExpoOut)));
			flow.insert(0f, Go.to(this.transform, 0.2f, new GoTweenConfig().scale(1f, false).setEaseType(GoEaseType.ExpoOut)));
			flow.setOnCompleteHandler(
				(t) =>
				{
					_RemoveTweens();
				});
			flow.play();
			_uiTween1 = flow;
		}
	}

	public virtual void HideEffect()
	{
		UIPanel uipanel = null;
		uipanel = GetComponent<UIPanel>();
		// Screens that don't qualify skip the shrink and are hidden by the manager immediately.
		if(uipanel != null && layer == Layer.Default) {
			uipanel.alpha = 1f;
			this.transform.localScale = Vector3.one;
			_RemoveTweens();
			GoTweenFlow flow = new GoTweenFlow();
			flow.insert(0f, Go.to(uipanel, 0.2f, new GoTweenConfig().floatProp("alpha", 0, false).setEaseType(GoEaseType.ExpoOut)));
			flow.insert(0f, Go.to(this.transform, 0.2f, new GoTweenConfig().scale(0.02f, false).setEaseType(GoEaseType.ExpoOut)));
			flow.setOnCompleteHandler(
				(t) =>
				{
					_RemoveTweens();
					EvriViaUIManager.Inst.Hide(this);
				});
			flow.play();
			_uiTween1 = flow;
		}
		else {
			EvriViaUIManager.Inst.Hide(this);
		}
	}
	
	/// <summary>
	/// The current scale and fade flow, kept so it can be removed before a new one starts or once
	/// it completes.
	/// </summary>
	AbstractGoTween _uiTween1;
	void _RemoveTweens()
	{
		if(_uiTween1 != null) {
			Go.removeTween(_uiTween1);
			_uiTween1 = null;
		}
	}

	Coroutine _hideRoutine;
	
	public virtual void StartHideRoutine(float delay)
	{
		// If a hide was pending, this calls Hide just before Show runs again.
		StopHideRoutine();
		Show();
		_hideRoutine = StartCoroutine(_StartHideRoutine(delay));
	}
	
	public virtual void StopHideRoutine()
	{
		if(_hideRoutine != null) {
			StopCoroutine(_hideRoutine);
			_hideRoutine = null;
			Hide();
		}
	}
	
	IEnumerator _StartHideRoutine(float delay)
	{
		// With zero delay the coroutine reaches Hide without yielding, so Hide runs inside the
		// StartCoroutine call.
		if(delay != 0f) {
			yield return new WaitForSeconds(delay);
		}
		Hide();
	}
}
