// Stand-in for NGUI's NGUIMath: pivot offsets, widget bounds relative to a transform, and the child ordering the
// grid and table share.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NGUIMath
{
	/// <summary>Where the pivot sits in its rectangle, 0..1 on each axis (left/bottom = 0).</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		var v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content) { return CalculateRelativeWidgetBounds(relativeTo, content, false); }

	/// <summary>The box around content's enabled widgets (also inactive ones when asked), in relativeTo's space;
	/// empty (zero size) without widgets.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		foreach (var w in content.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			if (!considerInactive && !w.enabled) continue;
			foreach (var c in w.worldCorners)
			{
				var p = relativeTo.InverseTransformPoint(c);
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
				any = true;
			}
		}
		if (!any) return new Bounds(Vector3.zero, Vector3.zero);
		var b = new Bounds(min, Vector3.zero);
		b.Encapsulate(max);
		return b;
	}

	/// <summary>Children in the order asked; a stable sort, so equal keys keep their order.</summary>
	internal static List<Transform> SortChildren(List<Transform> list, UIGrid.Sorting sorting, System.Comparison<Transform> custom)
	{
		switch (sorting)
		{
			case UIGrid.Sorting.Alphabetic: return list.OrderBy(t => t.name, System.StringComparer.Ordinal).ToList();
			case UIGrid.Sorting.Horizontal: return list.OrderBy(t => t.localPosition.x).ToList();
			case UIGrid.Sorting.Vertical: return list.OrderByDescending(t => t.localPosition.y).ToList();
			case UIGrid.Sorting.Custom:
				if (custom == null) return list;
				var idx = list.Select((t, i) => new KeyValuePair<Transform, int>(t, i)).ToList();
				idx.Sort((a, b) => { int r = custom(a.Key, b.Key); return r != 0 ? r : a.Value.CompareTo(b.Value); });
				return idx.Select(p => p.Key).ToList();
			default: return list;
		}
	}

	/// <summary>Moves `current` toward `target` by an exponential spring of that strength over deltaTime.</summary>
	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		float f = 1f - Mathf.Exp(-strength * deltaTime);
		return Vector3.Lerp(from, to, f);
	}
}
