// Stand-in for NGUI's UIGrid and UITable: Reposition lays the (active) children out in rows and columns, in the
// order asked (by name, by position, by a custom comparison or as they are), then calls onReposition.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Arrangement { Horizontal, Vertical }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool animateSmoothly = false;
	public bool hideInactive = true;
	[System.NonSerialized] public OnReposition onReposition;
	[System.NonSerialized] public System.Comparison<Transform> onCustomSort;

	[System.NonSerialized] bool mReposition;

	/// <summary>Set to lay the children out again on the next Update.</summary>
	public bool repositionNow { get { return mReposition; } set { if (value) { mReposition = true; enabled = true; } } }

	/// <summary>The children that take part, in the grid's order.</summary>
	public List<Transform> GetChildList()
	{
		var list = new List<Transform>();
		foreach (Transform t in transform)
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		return NGUIMath.SortChildren(list, sorting, onCustomSort);
	}

	public Transform GetChild(int index)
	{
		var list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	public int GetIndex(Transform trans) { return GetChildList().IndexOf(trans); }

	void Start()
	{
		bool smooth = animateSmoothly;
		animateSmoothly = false;
		Reposition();
		animateSmoothly = smooth;
	}

	void Update()
	{
		// The grid stays enabled here and checks the flag each frame, whereas NGUI's grid lays out
		// once and then disables itself until repositionNow enables it again. Either way, a layout
		// runs only when one has been requested.
		if (!mReposition) return;
		Reposition();
	}

	public virtual void Reposition()
	{
		mReposition = false;
		var list = GetChildList();
		int n = list.Count;
		int lines = maxPerLine > 0 ? Mathf.Min(maxPerLine, n) : n;
		int cols = arrangement == Arrangement.Vertical ? (maxPerLine > 0 ? (n + maxPerLine - 1) / maxPerLine : 1) : Mathf.Max(lines, 1);
		int rows = arrangement == Arrangement.Vertical ? Mathf.Max(lines, 1) : (maxPerLine > 0 ? (n + maxPerLine - 1) / maxPerLine : 1);
		var po = NGUIMath.GetPivotOffset(pivot);
		float dx = Mathf.Lerp(0f, (cols - 1) * cellWidth, po.x);
		float dy = Mathf.Lerp(-(rows - 1) * cellHeight, 0f, po.y);
		for (int i = 0; i < n; ++i)
		{
			int a = maxPerLine > 0 ? i % maxPerLine : i, b = maxPerLine > 0 ? i / maxPerLine : 0;
			int col = arrangement == Arrangement.Vertical ? b : a;
			int row = arrangement == Arrangement.Vertical ? a : b;
			var t = list[i];
			var pos = new Vector3(col * cellWidth - dx, -row * cellHeight - dy, t.localPosition.z);
			if (animateSmoothly) SpringPosition.Begin(t.gameObject, pos, 15f);
			else t.localPosition = pos;
		}
		if (onReposition != null) onReposition();
	}
}

public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Direction { Down, Up }
	public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;
	[System.NonSerialized] public OnReposition onReposition;
	[System.NonSerialized] public System.Comparison<Transform> onCustomSort;

	[System.NonSerialized] bool mReposition;

	public bool repositionNow { get { return mReposition; } set { if (value) { mReposition = true; enabled = true; } } }

	public List<Transform> GetChildList()
	{
		var list = new List<Transform>();
		foreach (Transform t in transform)
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		return NGUIMath.SortChildren(list, (UIGrid.Sorting)(int)sorting, onCustomSort);
	}

	void Start() { Reposition(); }

	void LateUpdate()
	{
		if (!mReposition) return;
		Reposition();
	}

	/// <summary>Rows of `columns` children (one row when 0), each cell as wide as its column's widest child
	/// and as tall as its row's tallest, padded; rows go down (or up).</summary>
	public virtual void Reposition()
	{
		mReposition = false;
		// This stub has no table pivot or cell alignment: every child is placed from the top-left
		// corner of its cell. NGUI's table also offers pivot and cellAlignment settings that shift
		// the whole layout and each child within its cell.
		var list = GetChildList();
		int n = list.Count;
		int cols = columns > 0 ? columns : Mathf.Max(n, 1);
		var bounds = new Bounds[n];
		var colW = new float[cols];
		int rows = (n + cols - 1) / cols;
		var rowH = new float[Mathf.Max(rows, 1)];
		for (int i = 0; i < n; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], list[i]);
			var s = Vector3.Scale(bounds[i].size, list[i].localScale);
			colW[i % cols] = Mathf.Max(colW[i % cols], s.x);
			rowH[i / cols] = Mathf.Max(rowH[i / cols], s.y);
		}
		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < n; ++c)
			{
				int i = r * cols + c;
				var t = list[i];
				var sc = t.localScale;
				var b = bounds[i];
				float px = x + padding.x - b.min.x * sc.x;
				float py = direction == Direction.Down ? y - padding.y - b.max.y * sc.y : y + padding.y - b.min.y * sc.y;
				t.localPosition = new Vector3(px, py, t.localPosition.z);
				x += colW[c] + padding.x * 2f;
			}
			y += direction == Direction.Down ? -(rowH[r] + padding.y * 2f) : rowH[r] + padding.y * 2f;
		}
		if (onReposition != null) onReposition();
	}
}
