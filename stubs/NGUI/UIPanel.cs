// Stand-in for NGUI's UIPanel and UIRoot. The panel keeps alpha, depth, render queue and its clip region
// (base region + offset); the root keeps its scaling settings and gives the virtual screen height.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public enum RenderQueue { Automatic, StartAt, Explicit }
	public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] int mSortingOrder = 0;
	[SerializeField] Clipping mClipping = Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public RenderQueue renderQueue = RenderQueue.Automatic;
	public int startingRenderQueue = 3000;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public int sortingOrder { get { return mSortingOrder; } set { mSortingOrder = value; } }
	public Clipping clipping { get { return mClipping; } set { mClipping = value; } }

	/// <summary>The clip region as set: (center x, center y, width, height) in the panel's space.</summary>
	public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

	/// <summary>The clip region now (moved by the offset); without clipping, the root's screen area.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping == Clipping.None)
			{
				var s = ScreenSize();
				return new Vector4(0f, 0f, s.x, s.y);
			}
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
		}
	}

	public float width { get { return finalClipRegion.z; } }

	Vector2 ScreenSize()
	{
		var r = root;
		float h = r != null ? r.activeHeight : Screen.height;
		float w = Screen.height > 0 ? h * Screen.width / Screen.height : h;
		return new Vector2(w, h);
	}

	/// <summary>The panel that holds this one, if any.</summary>
	public UIPanel parentPanel
	{
		get
		{
			for (var t = transform.parent; t != null; t = t.parent)
			{
				var p = t.GetComponent<UIPanel>();
				if (p != null) return p;
			}
			return null;
		}
	}

	/// <summary>Corners of the clip region in world space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			var c = finalClipRegion;
			float x0 = c.x - c.z * 0.5f, y0 = c.y - c.w * 0.5f, x1 = x0 + c.z, y1 = y0 + c.w;
			return new[] { transform.TransformPoint(x0, y0, 0f), transform.TransformPoint(x0, y1, 0f),
				transform.TransformPoint(x1, y1, 0f), transform.TransformPoint(x1, y0, 0f) };
		}
	}

	public override Vector4 GetRectIn(Transform relativeTo)
	{
		var c = worldCorners;
		float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
		foreach (var w in c)
		{
			var p = relativeTo != null ? relativeTo.InverseTransformPoint(w) : w;
			x0 = Mathf.Min(x0, p.x); y0 = Mathf.Min(y0, p.y); x1 = Mathf.Max(x1, p.x); y1 = Mathf.Max(y1, p.y);
		}
		return new Vector4(x0, y0, x1, y1);
	}

	/// <summary>Sets the clip region from its bottom-left corner and size.</summary>
	public void SetRect(float x, float y, float width, float height)
	{
		mClipRange = new Vector4(x + width * 0.5f, y + height * 0.5f, width, height);
	}

	/// <summary>Whether a world point lies inside the clip region (always, without clipping).</summary>
	public bool IsVisible(Vector3 worldPos)
	{
		if (mAlpha < 0.001f) return false;
		if (mClipping == Clipping.None) return true;
		var p = transform.InverseTransformPoint(worldPos);
		var c = finalClipRegion;
		return Mathf.Abs(p.x - c.x) <= c.z * 0.5f && Mathf.Abs(p.y - c.y) <= c.w * 0.5f;
	}

	public void Refresh() { }
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }

	static readonly List<UIRoot> mList = new List<UIRoot>();

	/// <summary>The enabled roots (destroyed ones dropped).</summary>
	public static List<UIRoot> list { get { mList.RemoveAll(r => r == null); return mList; } }

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public bool fitWidth = false;
	public bool fitHeight = true;

	/// <summary>The height of the virtual screen the UI is laid out in.</summary>
	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.Flexible)
				return Mathf.Clamp(Screen.height, minimumHeight, maximumHeight);
			if (fitWidth && Screen.width > 0 && Screen.height > 0)
			{
				float aspect = (float)Screen.width / Screen.height;
				float fromWidth = manualWidth / aspect;
				if (!fitHeight || fromWidth > manualHeight) return Mathf.RoundToInt(fromWidth);
			}
			return manualHeight;
		}
	}

	public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)activeHeight / Screen.height : 1f; } }

	/// <summary>Scales the root so one unit is one virtual pixel: 2 / activeHeight, as an orthographic UI camera of size 1 expects.</summary>
	public void UpdateScale()
	{
		float s = 2f / activeHeight;
		transform.localScale = new Vector3(s, s, s);
	}

	void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	void OnDisable() { list.Remove(this); }
	void Start() { UpdateScale(); }
}
