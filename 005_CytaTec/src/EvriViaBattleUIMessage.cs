/*
 * Shows a short battle message. Show turns on the container, fades it in over a clamped duration
 * and adds a scale pulse. When the fade-in finishes, a half-second fade-out starts. Each hide path
 * ends in _OnHide, which turns off the container, fires onHide and clears isShowing.
 */
using UnityEngine;
using System;

public class EvriViaBattleUIMessage : MonoBehaviour {

    public UIWidget container;
    public UILabel label;

    public AnimationCurve labelScaleCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public AnimationCurve labelAlphaCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public AnimationCurve labelHideCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

    public System.Action onHide;

    public bool isShowing { get; private set; }

    public void Show(string text, float fontSize = 32, float duration = 3f) {
        container.cachedGameObject.SetActive(true);

        label.text = text;
        isShowing = true;

        // 시간은 최소 3초에서 최대 10초.
        duration = Mathf.Clamp(duration, 3f, 10f);

        // The fade-in lasts the whole clamped duration, so the message stays on screen that long
        // before it fades out. For example, a request for 15 seconds becomes 10.
        TweenAlpha tweenAlpha = TweenAlpha.Begin(container.cachedGameObject, duration, 1f);
        tweenAlpha.from = 0f;
        tweenAlpha.delay = 0f;
        tweenAlpha.ignoreTimeScale = true;
        tweenAlpha.animationCurve = labelAlphaCurve;
        tweenAlpha.ResetToBeginning();
        tweenAlpha.SetOnFinished(delegate {
            Hide(true, false);
        }); 
        tweenAlpha.PlayForward();

        // Scales the container from 1 to 1.5 over half a second, after a 0.1 second delay, while
        // the fade-in runs.
        _Emphasis(1.5f);
    }

    /// <summary>
    /// With animate false the duration is 0, so _Hide calls _OnHide at once with no tween. Dequeue
    /// also runs the scale tween from zero over the same duration.
    /// </summary>
    public void Hide(bool animate = true, bool dequeue = false) {
        float duration = (animate ? 0.5f : 0f);

        _Hide(duration, 0f);

        if (dequeue) {
            _HideScale(duration);
        }
    }

    private void _Emphasis(float newScale) {
        TweenScale tweenScale = TweenScale.Begin(container.cachedGameObject, 0.5f, Vector3.one * newScale);
        tweenScale.from = Vector3.one;
        tweenScale.delay = 0.1f;
        tweenScale.ignoreTimeScale = true;
        tweenScale.animationCurve = labelScaleCurve;
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
    }

    private void _HideScale(float duration) {
        TweenScale tweenScale = TweenScale.Begin(container.cachedGameObject, duration, Vector3.one);
        tweenScale.from = Vector3.zero;
        tweenScale.delay = 0f;
        tweenScale.ignoreTimeScale = true;
        tweenScale.animationCurve = labelHideCurve;
        tweenScale.ResetToBeginning();
        tweenScale.PlayForward();
    }

    private void _Hide(float duration, float delay) {
        if (duration <= 0) {
            _OnHide();
            return;
        }

        TweenAlpha tweenAlpha = TweenAlpha.Begin(container.cachedGameObject, duration, 0f);
        // Starting from the current alpha lets a hide that interrupts the fade-in continue from
        // where it is, rather than jumping to full opacity first.
        tweenAlpha.SetStartToCurrentValue();
        tweenAlpha.delay = delay;
        tweenAlpha.ResetToBeginning();
        tweenAlpha.SetOnFinished(_OnHide);
        tweenAlpha.PlayForward();
    }

    private void _OnHide() {
        container.cachedGameObject.SetActive(false);

        // onHide runs before isShowing is cleared, so a handler still sees isShowing as true.
        if (onHide != null) {
            onHide();
        }

        isShowing = false;
    }
}
