using UnityEngine;

/// <summary>
/// The scroll view of a UIReuseGrid. The grid holds cells for one screen only, so the content box
/// the view scrolls and restricts against is the grid's whole list, not the widgets present.
/// </summary>
public class UIReuseScrollView : UIScrollView
{
	/// <summary>
	/// Drag amount (0..1 on each axis) the lists go back to when they reset.
	/// </summary>
	public Vector2 relativePositionOnReset = Vector2.zero;

	UIReuseGrid _grid;

	public UIReuseGrid reuseGrid
	{
		get
		{
			if (_grid == null)
			{
				_grid = GetComponentInChildren<UIReuseGrid>(true);
			}
			return _grid;
		}
		set { _grid = value; }
	}

	public override Bounds bounds
	{
		get
		{
			UIReuseGrid grid = reuseGrid;
			if (grid == null || !grid.IsInit())
			{
				return base.bounds;
			}
			return grid.GetContentBounds(transform);
		}
	}
}
