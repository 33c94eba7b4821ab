/*
 * A full-screen fade overlay. Show turns the collider on to block input and tweens panel alpha to
 * 1 after the delay; Hide turns the collider off and tweens alpha to 0, calling base.Hide only
 * when the tween ends. onShow and onHide each run once and are then cleared.
 */
using UnityEngine;
using System;


public class EvriViaUIFade : EvriViaUI {
	
	
    public UIPanel panel;
    public UIWidget background;
    public Collider backgroundCollider;
	
    private TweenAlpha _tween;
    /// <summary>
    /// Defaults for new tweens; the setters also update a tween that already exists.
    /// </summary>
    private float _duration = 0.25f;
    private float _delay = 0.1f;


    public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Common; } }

    public float alpha
    {
        get { return panel.alpha; }
        set { panel.alpha = value; }
    }
    public Color color
    {
        get { return background.color; }
        set { background.color = value; }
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
    public float delay
    {
        get
        {
            return _delay;
        }
        set
        {
            _delay = value;
            if (_tween != null)
            {
                _tween.delay = value;
            }
        }
    }
    public Action onShow { get; set; }
    public Action onHide { get; set; }
	
	
    void Awake()
    {
        // Starts transparent so that the first Show fades in.
        panel.alpha = 0.0f;
    }
	
    public override void Show()
    {
        backgroundCollider.enabled = true;
        base.Show();
        _tween = TweenAlpha.Begin(gameObject, _duration, 1.0f);
        _tween.delay = _delay;
        // Starting from the current alpha lets a fade that is interrupted continue smoothly
        // instead of jumping.
        _tween.SetStartToCurrentValue();
        _tween.ignoreTimeScale = true;
        // NGUI's SetOnFinished replaces earlier handlers, so this also drops a base.Hide left
        // pending by an unfinished Hide.
        _tween.SetOnFinished(delegate
        {
            if (onShow != null)
            {
                onShow();
                // Cleared after the call, so a callback set once runs only once.
                onShow = null;
            }
        });
        _tween.ResetToBeginning();
        _tween.PlayForward();
        transform.localPosition = new Vector3(0.0f, 0.0f, -1850.0f);
    }
	
    public override void Hide()
    {
        backgroundCollider.enabled = false;
        // When the overlay is not showing, only the collider is turned off.
        if (isShowing)
        {
            _tween = TweenAlpha.Begin(gameObject, _duration, 0.0f);
            _tween.delay = _delay;
            _tween.SetStartToCurrentValue();
            _tween.ignoreTimeScale = true;
            _tween.SetOnFinished(delegate
            {
                // base.Hide waits for the tween so the overlay stays visible while it fades out.
                base.Hide();
                if (onHide != null)
                {
                    onHide();
                    onHide = null;
                }
            });
            _tween.ResetToBeginning();
            _tween.PlayForward();
        }
    }

}
