using UnityEngine;

/// <summary>
/// A row of a UIReuseGrid. The grid makes a few cells from its prefab and, as the list scrolls,
/// moves each one to another position and hands it that position's data through UpdateData, so a
/// subclass must redraw everything from the data it is given.
/// </summary>
public class UIReuseScrollViewCell : MonoBehaviour
{
	int _index = -1;

	/// <summary>
	/// The position in the grid's data this cell shows, -1 while it shows none. Subclasses may
	/// answer their data's own Index instead.
	/// </summary>
	public virtual int Index
	{
		get { return _index; }
	}

	/// <summary>
	/// Called by the grid when the cell is given data (again).
	/// </summary>
	public virtual void UpdateData(IReuseCellData data)
	{
	}

	internal void Bind(int index, IReuseCellData data)
	{
		_index = index;
		UpdateData(data);
	}

	internal void Unbind()
	{
		_index = -1;
	}
}
