// Stand-in for NGUI's scrolling: UIScrollView (moves its panel's content against the clip region: SetDragAmount,
// ResetPosition, MoveRelative, RestrictWithinBounds; follows and drives its scroll bars; drags from UIDragScrollView),
// UIProgressBar / UISlider / UIScrollBar (a value 0..1 with onChange), SpringPanel / SpringPosition (ease toward a
// target on the frame loop) and UICenterOnChild.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	[SerializeField] protected UIWidget mFG;
	[SerializeField] protected float mValue = 1f;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value { get { return mValue; } set { Set(value, true); } }

	/// <summary>Sets the value (clamped to 0..1) and shows it on a filled foreground sprite; when it changed and
	/// notify, runs onChange with current set.</summary>
	public void Set(float val, bool notify = true)
	{
		val = Mathf.Clamp01(val);
		if (mValue == val) return;
		mValue = val;
		var sp = mFG as UIBasicSprite;
		if (sp != null && sp.type == UIBasicSprite.Type.Filled) sp.fillAmount = val;
		if (notify && current == null && EventDelegate.IsValid(onChange))
		{
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = null; }
		}
	}
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UIProgressBar { }

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

	public Movement movement = Movement.Horizontal;
	public bool disableDragIfFits = false;
	public UIProgressBar horizontalScrollBar;
	public UIProgressBar verticalScrollBar;
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	[System.NonSerialized] bool mPressed;
	[System.NonSerialized] bool mDragStarted;
	[System.NonSerialized] bool mIgnoreCallbacks;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }
	public bool isDragging { get { return mPressed && mDragStarted; } }

	/// <summary>The box around the content's widgets, in the scroll view's space.</summary>
	public virtual Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }
	bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	void Start()
	{
		if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
		if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
		UpdateScrollbars();
	}

	/// <summary>The range of view centres (left, right, top, bottom); a pair passes each other when the content is
	/// smaller than the view.</summary>
	Vector4 CenterRange(out Vector4 clip)
	{
		clip = panel != null ? panel.finalClipRegion : Vector4.zero;
		var b = bounds;
		float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
		return new Vector4(b.min.x + hx, b.max.x - hx, b.max.y - hy, b.min.y + hy);
	}

	/// <summary>Scrolls so the view sits at fraction (x, y) of the content: 0,0 top-left, 1,1 bottom-right.</summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (panel == null) return;
		DisableSpring();
		Vector4 clip;
		var r = CenterRange(out clip);
		float cx = canMoveHorizontally ? Mathf.Lerp(r.x, r.y, x) : clip.x;
		float cy = canMoveVertically ? Mathf.Lerp(r.z, r.w, y) : clip.y;
		MoveRelative(new Vector3(clip.x - cx, clip.y - cy, 0f));
		if (updateScrollbars) UpdateScrollbars();
	}

	/// <summary>Back to the content's start, as contentPivot says (top-left by default).</summary>
	public void ResetPosition()
	{
		var po = NGUIMath.GetPivotOffset(contentPivot);
		SetDragAmount(po.x, 1f - po.y, true);
	}

	/// <summary>Moves the content by a local offset while the clip region stays where it is on screen.</summary>
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		var p = panel;
		if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
	}

	public void MoveAbsolute(Vector3 absolute)
	{
		MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));
	}

	/// <summary>Pulls the content back inside the view (at once, or springing); returns whether it had to move.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		if (panel == null) return false;
		Vector4 clip;
		var r = CenterRange(out clip);
		var po = NGUIMath.GetPivotOffset(contentPivot);
		float cx = clip.x, cy = clip.y;
		if (canMoveHorizontally) cx = r.x > r.y ? Mathf.Lerp(r.x, r.y, po.x) : Mathf.Clamp(clip.x, r.x, r.y);
		if (canMoveVertically) cy = r.w > r.z ? Mathf.Lerp(r.z, r.w, 1f - po.y) : Mathf.Clamp(clip.y, r.w, r.z);
		var d = new Vector3(clip.x - cx, clip.y - cy, 0f);
		if (d.sqrMagnitude < 0.0001f) return false;
		if (instant) MoveRelative(d);
		else SpringPanel.Begin(gameObject, transform.localPosition + d, 13f);
		return true;
	}

	public void DisableSpring()
	{
		var sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	/// <summary>Sets the scroll bars to where the view is.</summary>
	public void UpdateScrollbars()
	{
		if (panel == null || (horizontalScrollBar == null && verticalScrollBar == null)) return;
		Vector4 clip;
		var r = CenterRange(out clip);
		mIgnoreCallbacks = true;
		try
		{
			if (horizontalScrollBar != null) horizontalScrollBar.value = r.y != r.x ? Mathf.Clamp01((clip.x - r.x) / (r.y - r.x)) : 0f;
			if (verticalScrollBar != null) verticalScrollBar.value = r.w != r.z ? Mathf.Clamp01((r.z - clip.y) / (r.z - r.w)) : 0f;
		}
		finally { mIgnoreCallbacks = false; }
	}

	/// <summary>A scroll bar moved: the view follows.</summary>
	public void OnScrollBar()
	{
		if (mIgnoreCallbacks) return;
		mIgnoreCallbacks = true;
		try
		{
			SetDragAmount(horizontalScrollBar != null ? horizontalScrollBar.value : 0f, verticalScrollBar != null ? verticalScrollBar.value : 0f, false);
		}
		finally { mIgnoreCallbacks = false; }
	}

	/// <summary>A press on the content (from UIDragScrollView); its release pulls the content back inside.</summary>
	public void Press(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		if (pressed)
		{
			if (disableDragIfFits && !Overflows()) return;
			mPressed = true;
			mDragStarted = false;
			DisableSpring();
		}
		else
		{
			mPressed = false;
			mDragStarted = false;
			RestrictWithinBounds(false);
		}
	}

	bool Overflows()
	{
		var clip = panel != null ? panel.finalClipRegion : Vector4.zero;
		var b = bounds;
		return (canMoveHorizontally && b.size.x > clip.z) || (canMoveVertically && b.size.y > clip.w);
	}

	/// <summary>A drag on the content: moves it by the current touch's delta along the allowed directions.</summary>
	public void Drag()
	{
		if (!mPressed || !enabled || UICamera.currentTouch == null) return;
		mDragStarted = true;
		var d = UICamera.currentTouch.delta;
		float k = UIRoot.list.Count > 0 ? UIRoot.list[0].pixelSizeAdjustment : 1f;
		MoveRelative(new Vector3(canMoveHorizontally ? d.x * k : 0f, canMoveVertically ? d.y * k : 0f, 0f));
		UpdateScrollbars();
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start() { if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject); }
	void OnPress(bool pressed) { if (scrollView != null && enabled) scrollView.Press(pressed); }
	void OnDrag(Vector2 delta) { if (scrollView != null && enabled) scrollView.Drag(); }
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	/// <summary>Eases the panel (with its scroll view's clip region) toward a local position.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		var before = transform.localPosition;
		var after = NGUIMath.SpringLerp(before, target, strength, Time.unscaledDeltaTime);
		if ((after - target).sqrMagnitude < 0.01f) { after = target; enabled = false; }
		var sv = GetComponent<UIScrollView>();
		if (sv != null) { sv.MoveRelative(after - before); sv.UpdateScrollbars(); }
		else
		{
			transform.localPosition = after;
			var p = GetComponent<UIPanel>();
			if (p != null) p.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
		}
	}
}

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	/// <summary>Eases the object toward a local position.</summary>
	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		var to = NGUIMath.SpringLerp(transform.localPosition, target, strength, Time.deltaTime);
		if ((to - target).sqrMagnitude < 0.01f) { to = target; enabled = false; }
		transform.localPosition = to;
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public float nextPageThreshold = 0f;

	void Start() { Recenter(); }

	static Vector3 PanelCenter(UIPanel p)
	{
		var c = p.worldCorners;
		return (c[0] + c[2]) * 0.5f;
	}

	/// <summary>Centres the active child nearest the middle of the view.</summary>
	public void Recenter()
	{
		var sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (sv == null || sv.panel == null) return;
		var center = PanelCenter(sv.panel);
		Transform best = null;
		float min = float.MaxValue;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeInHierarchy) continue;
			float d = (t.position - center).sqrMagnitude;
			if (d < min) { min = d; best = t; }
		}
		if (best != null) CenterOn(best);
	}

	/// <summary>Springs the scroll view so the target sits in the middle of the view.</summary>
	public void CenterOn(Transform target)
	{
		var sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (sv == null || sv.panel == null || target == null) return;
		var pt = sv.panel.cachedTransform;
		var offset = pt.InverseTransformPoint(target.position) - pt.InverseTransformPoint(PanelCenter(sv.panel));
		if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
		if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
		offset.z = 0f;
		SpringPanel.Begin(sv.panel.cachedGameObject, pt.localPosition - offset, springStrength);
	}
}
