// Stand-in for NGUI's UIWidget: a rectangle (width, height, pivot) with colour, alpha and depth. Nothing is drawn;
// the values are kept and given back, and the rectangle follows its anchors.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public delegate bool HitCheck(Vector3 worldPos);
	public delegate void OnRenderCallback(Material mat);

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	[System.NonSerialized] public HitCheck hitCheck;
	[System.NonSerialized] public OnRenderCallback onRender;
	public bool autoResizeBoxCollider = false;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public virtual int depth { get { return mDepth; } set { mDepth = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	/// <summary>
	/// Only the enabled flag, the active state and the alpha count here; NGUI also treats widgets
	/// that their panel clips or culls as not visible.
	/// </summary>
	public bool isVisible { get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

	public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

	public virtual int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public virtual int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	/// <summary>
	/// Setting either of these is ignored here, while NGUI's base widget throws
	/// NotImplementedException.
	/// </summary>
	public virtual Texture mainTexture { get { return null; } set { } }
	public virtual Material material { get { return null; } set { } }

	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, 2); h = Mathf.Max(h, 2);
		if (w == mWidth && h == mHeight) return;
		mWidth = w; mHeight = h;
		if (autoResizeBoxCollider) ResizeCollider();
	}

	/// <summary>Places the rectangle so its bottom-left corner is at (x, y) in the parent's space, w by h in size.</summary>
	public void SetRect(float x, float y, float width, float height)
	{
		var po = pivotOffset;
		int w = Mathf.RoundToInt(width), h = Mathf.RoundToInt(height);
		SetDimensions(w, h);
		var lp = transform.localPosition;
		transform.localPosition = new Vector3(x + po.x * mWidth, y + po.y * mHeight, lp.z);
	}

	void ResizeCollider()
	{
		var box = GetComponent<BoxCollider>();
		if (box == null) return;
		var po = pivotOffset;
		box.size = new Vector3(mWidth, mHeight, box.size.z);
		box.center = new Vector3((0.5f - po.x) * mWidth, (0.5f - po.y) * mHeight, box.center.z);
	}

	public virtual void MakePixelPerfect()
	{
		var p = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
	}

	/// <summary>Corners bottom-left, top-left, top-right, bottom-right in the widget's own space.</summary>
	public Vector3[] localCorners
	{
		get
		{
			var po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
			return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public Vector3[] worldCorners
	{
		get
		{
			var c = localCorners;
			for (int i = 0; i < 4; ++i) c[i] = transform.TransformPoint(c[i]);
			return c;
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

	protected override void OnAnchor()
	{
		var par = transform.parent;
		var po = pivotOffset;
		var lp = transform.localPosition;
		float cl = lp.x - po.x * mWidth, cb = lp.y - po.y * mHeight;
		float lt = AnchorValue(leftAnchor, true, par, cl);
		float rt = AnchorValue(rightAnchor, true, par, cl + mWidth);
		float bt = AnchorValue(bottomAnchor, false, par, cb);
		float tp = AnchorValue(topAnchor, false, par, cb + mHeight);
		SetDimensions(Mathf.RoundToInt(rt - lt), Mathf.RoundToInt(tp - bt));
		transform.localPosition = new Vector3(lt + po.x * mWidth, bt + po.y * mHeight, lp.z);
	}
}

/// <summary>Stand-in for NGUI's UIBasicSprite: the sprite kinds' shared settings (type, flip, fill).</summary>
public abstract class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	[SerializeField] protected Type mType = Type.Simple;
	[SerializeField] protected float mFillAmount = 1f;
	[SerializeField] protected bool mInvert = false;
	[SerializeField] protected Flip mFlip = Flip.Nothing;

	public Type type { get { return mType; } set { mType = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
	public bool invert { get { return mInvert; } set { mInvert = value; } }
	public Flip flip { get { return mFlip; } set { mFlip = value; } }
}
