// Stand-in for NGUI's buttons and toggles: UIWidgetContainer, UIButtonColor (state colours), UIButton (OnClick runs
// its onClick EventDelegate list), UIButtonScale, UIToggle (checked state; a group keeps one checked), UIToggledObjects
// and UIPlayAnimation. They react to the event messages UICamera.Notify delivers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	[System.NonSerialized] protected Color mDefaultColor;
	[System.NonSerialized] protected bool mInitDone;
	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] protected UIWidget mWidget;

	public State state { get { return mState; } set { SetState(value, false); } }

	public Color defaultColor
	{
		get { if (!mInitDone) OnInit(); return mDefaultColor; }
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			if (mState == State.Normal) ApplyColor(value);
		}
	}

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		mDefaultColor = mWidget != null ? mWidget.color : Color.white;
	}

	protected virtual void Awake() { if (!mInitDone) OnInit(); }

	void ApplyColor(Color c) { if (mWidget != null) mWidget.color = c; }

	/// <summary>
	/// The instant argument is ignored here and colours change at once, while NGUI tweens them over
	/// its duration unless instant is set.
	/// </summary>
	public virtual void SetState(State s, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = s;
		switch (s)
		{
			case State.Hover: ApplyColor(hover); break;
			case State.Pressed: ApplyColor(pressed); break;
			case State.Disabled: ApplyColor(disabledColor); break;
			default: ApplyColor(mDefaultColor); break;
		}
	}

	protected virtual void OnHover(bool isOver) { if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false); }
	protected virtual void OnPress(bool isPressed) { if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false); }
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] string mNormalSprite;
	[System.NonSerialized] bool mDisabled;

	/// <summary>Off when the script is disabled, SetEnabled(false) was called, or its collider is off.</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled || mDisabled) return false;
			// A button with no Collider counts as enabled here, unlike NGUI, which also accepts an
			// enabled Collider2D and otherwise reports false.
			var col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			mDisabled = !value;
			var col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	/// <summary>The sprite the button shows normally; setting it shows it on the target sprite.</summary>
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			var target = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
			if (target != null && !string.IsNullOrEmpty(value)) target.spriteName = value;
		}
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}

public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;

	Vector3 mScale;
	bool mStarted;

	void Start()
	{
		if (mStarted) return;
		mStarted = true;
		if (tweenTarget == null) tweenTarget = transform;
		mScale = tweenTarget.localScale;
	}

	void OnPress(bool isPressed)
	{
		if (!enabled) return;
		Start();
		// Here and in OnHover the scale jumps at once and duration is unused, while NGUI tweens it
		// over duration.
		tweenTarget.localScale = isPressed ? Vector3.Scale(mScale, pressed) : mScale;
	}

	void OnHover(bool isOver)
	{
		if (!enabled) return;
		Start();
		tweenTarget.localScale = isOver ? Vector3.Scale(mScale, hover) : mScale;
	}
}

public class UIToggle : UIWidgetContainer
{
	static readonly BetterList<UIToggle> mList = new BetterList<UIToggle>();

	/// <summary>The enabled toggles (destroyed ones dropped).</summary>
	public static BetterList<UIToggle> list { get { for (int i = mList.size; i-- > 0; ) if (mList[i] == null) mList.RemoveAt(i); return mList; } }
	public static UIToggle current;

	public int group = 0;
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool instantTween = false;
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[System.NonSerialized] bool mIsActive;
	[System.NonSerialized] bool mStarted;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value, true);
		}
	}

	/// <summary>The checked toggle of that group, or null.</summary>
	public static UIToggle GetActiveToggle(int group)
	{
		for (int i = 0; i < list.size; ++i)
		{
			var t = list[i];
			if (t != null && t.group == group && t.value) return t;
		}
		return null;
	}

	void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	void OnDisable() { list.Remove(this); }

	void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive, true);
	}

	void OnClick()
	{
		var col = GetComponent<Collider>();
		if (enabled && (col == null || col.enabled)) value = !value;
	}

	/// <summary>Checks or unchecks; checking one of a group unchecks the others; notify runs onChange.</summary>
	public void Set(bool state, bool notify = true)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;
		if (group != 0 && state)
		{
			var all = list;
			foreach (var t in all.buffer.Take(all.size).ToArray())
				if (t != this && t != null && t.group == group) t.Set(false);
		}
		mIsActive = state;
		// The alpha changes at once here and instantTween is unused, while NGUI fades activeSprite
		// with a tween unless instantTween is set.
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		if (notify && current == null)
		{
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}
}

public class UIToggledObjects : MonoBehaviour
{
	public List<GameObject> activate = new List<GameObject>();
	public List<GameObject> deactivate = new List<GameObject>();

	void Awake()
	{
		var toggle = GetComponent<UIToggle>();
		if (toggle != null) EventDelegate.Add(toggle.onChange, Toggle);
	}

	public void Toggle()
	{
		if (!enabled || UIToggle.current == null) return;
		bool val = UIToggle.current.value;
		foreach (var go in activate) if (go != null) NGUITools.SetActive(go, val);
		foreach (var go in deactivate) if (go != null) NGUITools.SetActive(go, !val);
	}
}

public class UIPlayAnimation : MonoBehaviour
{
	public Animation target;
	public string clipName;
	public bool resetOnPlay = false;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	void OnClick()
	{
		if (!enabled) return;
		if (target == null) target = GetComponentInChildren<Animation>();
		if (target == null) return;
		// resetOnPlay and onFinished are unused here; NGUI plays through ActiveAnimation, can
		// rewind first and runs onFinished when the clip ends.
		if (string.IsNullOrEmpty(clipName)) target.Play(); else target.Play(clipName);
	}
}
