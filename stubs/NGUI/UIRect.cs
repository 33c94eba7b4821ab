// Stand-in for NGUI's UIRect: the base of widgets and panels. Keeps alpha and the four anchors (target, relative,
// absolute) and, when anchored, fits the rectangle to its targets' sides (UpdateAnchors).
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint() { }
		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(float relative, float absolute) { this.relative = relative; this.absolute = Mathf.FloorToInt(absolute + 0.5f); }
		public void Set(Transform target, float relative, float absolute) { this.target = target; Set(relative, absolute); }
	}

	public enum AnchorUpdate { OnEnable, OnUpdate, OnStart }

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	public abstract float alpha { get; set; }

	/// <summary>Own alpha times that of the enclosing rect (panel), as drawn.</summary>
	public virtual float finalAlpha { get { var p = parent; return p != null ? alpha * p.finalAlpha : alpha; } }

	/// <summary>The nearest UIRect above this one.</summary>
	public UIRect parent
	{
		get
		{
			for (var t = transform.parent; t != null; t = t.parent)
			{
				var r = t.GetComponent<UIRect>();
				if (r != null) return r;
			}
			return null;
		}
	}

	public UIRoot root { get { return NGUITools.FindInParents<UIRoot>(gameObject); } }

	public bool isAnchored { get { return leftAnchor.target || rightAnchor.target || topAnchor.target || bottomAnchor.target; } }

	public virtual void Invalidate(bool includeChildren) { }

	public void SetAnchor(GameObject go) { SetAnchor(go != null ? go.transform : null); }

	public void SetAnchor(Transform t)
	{
		leftAnchor.Set(t, 0f, 0); rightAnchor.Set(t, 1f, 0);
		bottomAnchor.Set(t, 0f, 0); topAnchor.Set(t, 1f, 0);
		ResetAndUpdateAnchors();
	}

	public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
	{
		var t = go != null ? go.transform : null;
		leftAnchor.Set(t, 0f, left); rightAnchor.Set(t, 1f, right);
		bottomAnchor.Set(t, 0f, bottom); topAnchor.Set(t, 1f, top);
		ResetAndUpdateAnchors();
	}

	public void ResetAnchors() { }
	public void ResetAndUpdateAnchors() { ResetAnchors(); UpdateAnchors(); }
	public void UpdateAnchors() { if (isAnchored) OnAnchor(); }

	/// <summary>Fits this rect to its anchors; widgets resize, the base does nothing.</summary>
	protected virtual void OnAnchor() { }

	/// <summary>This rect as (xMin, yMin, xMax, yMax) in relativeTo's local space (world when null).</summary>
	public virtual Vector4 GetRectIn(Transform relativeTo)
	{
		var p = transform.position;
		if (relativeTo != null) p = relativeTo.InverseTransformPoint(p);
		return new Vector4(p.x, p.y, p.x, p.y);
	}

	/// <summary>The value an anchor gives along one axis, in relativeTo's local space; current when it has no target.</summary>
	protected float AnchorValue(AnchorPoint a, bool horizontal, Transform relativeTo, float current)
	{
		if (a.target == null) return current;
		var r = a.target.GetComponent<UIRect>();
		Vector4 rc;
		if (r != null) rc = r.GetRectIn(relativeTo);
		else
		{
			var p = a.target.position;
			if (relativeTo != null) p = relativeTo.InverseTransformPoint(p);
			rc = new Vector4(p.x, p.y, p.x, p.y);
		}
		return horizontal ? Mathf.Lerp(rc.x, rc.z, a.relative) + a.absolute : Mathf.Lerp(rc.y, rc.w, a.relative) + a.absolute;
	}

	protected virtual void OnEnable() { if (updateAnchors == AnchorUpdate.OnEnable) UpdateAnchors(); }
	protected virtual void Start() { UpdateAnchors(); }
	protected virtual void Update() { if (updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchors(); }
}
