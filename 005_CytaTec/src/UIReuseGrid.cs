using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A list of any length shown with the few cells one screen needs. The cells are made from
/// m_ScrollViewPrefab under this object; the data is kept here. As m_ReuseScrollView scrolls, the
/// cells that leave the view are moved to the positions coming in and given their data
/// (UIReuseScrollViewCell.UpdateData), so each data index is shown by cell (index % cell count).
/// Positions run like a UIGrid's from this object's origin: for a vertical scroll view
/// m_MaxPerLine cells a row and rows downward, for a horizontal one m_MaxPerLine cells a column and
/// columns to the right.
/// </summary>
public class UIReuseGrid : MonoBehaviour
{
	public GameObject m_ScrollViewPrefab;
	public UIReuseScrollView m_ReuseScrollView;
	public float m_CellWidth = 0f;		// 0: the prefab's widget size
	public float m_CellHeight = 0f;
	public int m_MaxPerLine = 1;

	const float DEFAULT_CELL_SIZE = 100f;

	List<IReuseCellData> _datas = new List<IReuseCellData>();
	UIReuseScrollViewCell[] _cells = new UIReuseScrollViewCell[0];
	int[] _cellDataIndex = new int[0];
	int _lineCount;
	bool _isInit;

	// What the cells were last laid out for; LateUpdate lays them out again when it changes.
	int _shownFirstLine = -1;
	int _shownDataCount = -1;

	#region Properties

	/// <summary>The cells (one screen's worth); those showing no data are inactive.</summary>
	public UIReuseScrollViewCell[] CellListData { get { return _cells; } }

	public int MaxCellList { get { return _cells.Length; } }

	public int MaxCellData { get { return _datas.Count; } }

	public int NumItems { get { return _datas.Count; } }

	bool IsVertical
	{
		get { return m_ReuseScrollView == null || m_ReuseScrollView.movement != UIScrollView.Movement.Horizontal; }
	}

	int PerLine { get { return Mathf.Max(1, m_MaxPerLine); } }

	int TotalLines { get { return (_datas.Count + PerLine - 1) / PerLine; } }

	#endregion

	public bool IsInit()
	{
		return _isInit;
	}

	/// <summary>
	/// Makes the cells for the view's size (the first time) and starts the list over with the given
	/// data, or empty.
	/// </summary>
	public void InitData(IEnumerable<IReuseCellData> datas = null)
	{
		if (m_ReuseScrollView == null)
		{
			m_ReuseScrollView = NGUITools.FindInParents<UIReuseScrollView>(gameObject);
		}
		if (m_ReuseScrollView != null)
		{
			m_ReuseScrollView.reuseGrid = this;
		}

		if (!_isInit)
		{
			_isInit = true;
			MeasureCell();
			CreateCells();
		}

		_datas.Clear();
		if (datas != null)
		{
			_datas.AddRange(datas);
		}

		UpdateAllCellData();
	}

	public void AddItem(IReuseCellData data, bool reposition = true)
	{
		_datas.Add(data);

		if (reposition)
		{
			UpdateAllCellData();
		}
	}

	/// <summary>
	/// Takes the data out; the items after it move up one position.
	/// </summary>
	public void RemoveItem(IReuseCellData data, bool reposition = true)
	{
		if (!_datas.Remove(data))
		{
			return;
		}

		if (reposition)
		{
			UpdateAllCellData();
		}
	}

	public void ClearItem(bool reposition = true)
	{
		_datas.Clear();

		if (reposition)
		{
			UpdateAllCellData();
		}
	}

	public IReuseCellData GetCellData(int index)
	{
		return (index >= 0 && index < _datas.Count) ? _datas[index] : null;
	}

	/// <summary>
	/// Lays the cells out for where the view is and gives every shown cell its data again.
	/// </summary>
	public void UpdateAllCellData()
	{
		Layout(true);
	}

	/// <summary>
	/// Gives the cell showing data index its data again (nothing when that index is out of view).
	/// </summary>
	public void UpdateCellData(int index)
	{
		for (int i = 0; i < _cells.Length; ++i)
		{
			if (_cellDataIndex[i] == index && index < _datas.Count)
			{
				_cells[i].Bind(index, _datas[index]);
				return;
			}
		}
	}

	/// <summary>
	/// The box the whole list takes, in relativeTo's space.
	/// </summary>
	public Bounds GetContentBounds(Transform relativeTo)
	{
		Vector2 size = CellSize;
		int lines = TotalLines;
		int across = Mathf.Min(PerLine, _datas.Count);
		Vector3 min, max;

		if (_datas.Count == 0)
		{
			min = max = Vector3.zero;
		}
		else if (IsVertical)
		{
			min = new Vector3(-size.x * 0.5f, -size.y * (lines - 0.5f), 0f);
			max = new Vector3(size.x * (across - 0.5f), size.y * 0.5f, 0f);
		}
		else
		{
			min = new Vector3(-size.x * 0.5f, -size.y * (across - 0.5f), 0f);
			max = new Vector3(size.x * (lines - 0.5f), size.y * 0.5f, 0f);
		}

		Vector3 a = relativeTo.InverseTransformPoint(transform.TransformPoint(min));
		Vector3 b = relativeTo.InverseTransformPoint(transform.TransformPoint(max));
		Bounds bounds = new Bounds(a, Vector3.zero);
		bounds.Encapsulate(b);
		return bounds;
	}

	void LateUpdate()
	{
		if (_isInit)
		{
			Layout(false);
		}
	}

	#region Layout

	Vector2 CellSize
	{
		get
		{
			return new Vector2(m_CellWidth > 0f ? m_CellWidth : DEFAULT_CELL_SIZE, m_CellHeight > 0f ? m_CellHeight : DEFAULT_CELL_SIZE);
		}
	}

	/// <summary>
	/// Position of data index in this object's space.
	/// </summary>
	Vector3 GetCellPosition(int index)
	{
		Vector2 size = CellSize;
		int line = index / PerLine;
		int inLine = index % PerLine;

		if (IsVertical)
		{
			return new Vector3(inLine * size.x, -line * size.y, 0f);
		}
		return new Vector3(line * size.x, -inLine * size.y, 0f);
	}

	/// <summary>
	/// The view (the panel's clip region) in this object's space: x, y min and max.
	/// </summary>
	Vector4 GetViewRect()
	{
		UIPanel panel = m_ReuseScrollView != null ? m_ReuseScrollView.panel : null;
		if (panel == null)
		{
			panel = NGUITools.FindInParents<UIPanel>(gameObject);
		}

		Vector4 clip;
		Transform space;
		if (panel != null)
		{
			clip = panel.finalClipRegion;
			space = panel.transform;
		}
		else
		{
			clip = new Vector4(0f, 0f, Screen.width, Screen.height);
			space = transform;
		}

		Vector3 a = transform.InverseTransformPoint(space.TransformPoint(new Vector3(clip.x - clip.z * 0.5f, clip.y - clip.w * 0.5f, 0f)));
		Vector3 b = transform.InverseTransformPoint(space.TransformPoint(new Vector3(clip.x + clip.z * 0.5f, clip.y + clip.w * 0.5f, 0f)));
		return new Vector4(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
	}

	/// <summary>
	/// Measures the prefab's widgets where no cell size is set.
	/// </summary>
	void MeasureCell()
	{
		if ((m_CellWidth > 0f && m_CellHeight > 0f) || m_ScrollViewPrefab == null)
		{
			return;
		}

		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(m_ScrollViewPrefab.transform, m_ScrollViewPrefab.transform, true);
		if (m_CellWidth <= 0f && b.size.x > 0f)
		{
			m_CellWidth = b.size.x;
		}
		if (m_CellHeight <= 0f && b.size.y > 0f)
		{
			m_CellHeight = b.size.y;
		}
	}

	/// <summary>
	/// As many lines as the view shows, plus one for the line half in at each end.
	/// </summary>
	void CreateCells()
	{
		Vector4 view = GetViewRect();
		Vector2 size = CellSize;
		float length = IsVertical ? (view.w - view.y) / size.y : (view.z - view.x) / size.x;
		_lineCount = Mathf.Max(1, Mathf.CeilToInt(length - 0.001f) + 1);

		int count = m_ScrollViewPrefab != null ? _lineCount * PerLine : 0;
		_cells = new UIReuseScrollViewCell[count];
		_cellDataIndex = new int[count];

		for (int i = 0; i < count; ++i)
		{
			GameObject go = NGUITools.AddChild(gameObject, m_ScrollViewPrefab);
			go.name = string.Format("{0}_{1:000}", m_ScrollViewPrefab.name, i);
			_cells[i] = go.GetComponent<UIReuseScrollViewCell>();
			_cellDataIndex[i] = -1;
			go.SetActive(false);
		}
	}

	/// <summary>
	/// The first line in view, kept so the cells still fill the view at the end of the list.
	/// </summary>
	int GetFirstLine()
	{
		Vector4 view = GetViewRect();
		Vector2 size = CellSize;
		int first = IsVertical
			? Mathf.FloorToInt(-view.w / size.y + 0.5f)
			: Mathf.FloorToInt(view.x / size.x + 0.5f);

		first = Mathf.Min(first, TotalLines - _lineCount);
		return Mathf.Max(0, first);
	}

	/// <summary>
	/// Each cell shows the data index in the window [first line, first line + line count) that it
	/// holds modulo the cell count; a cell is given data only when its index changes, or always
	/// with force.
	/// </summary>
	void Layout(bool force)
	{
		if (_cells.Length == 0)
		{
			return;
		}

		int firstLine = GetFirstLine();
		if (!force && firstLine == _shownFirstLine && _datas.Count == _shownDataCount)
		{
			return;
		}
		_shownFirstLine = firstLine;
		_shownDataCount = _datas.Count;

		int cellCount = _cells.Length;
		int start = firstLine * PerLine;

		for (int slot = 0; slot < cellCount; ++slot)
		{
			int index = start + ((slot - start) % cellCount + cellCount) % cellCount;
			UIReuseScrollViewCell cell = _cells[slot];

			if (index >= _datas.Count)
			{
				_cellDataIndex[slot] = -1;
				cell.Unbind();
				if (cell.gameObject.activeSelf)
				{
					cell.gameObject.SetActive(false);
				}
				continue;
			}

			cell.transform.localPosition = GetCellPosition(index);
			if (!cell.gameObject.activeSelf)
			{
				cell.gameObject.SetActive(true);
			}
			if (force || _cellDataIndex[slot] != index)
			{
				_cellDataIndex[slot] = index;
				cell.Bind(index, _datas[index]);
			}
		}
	}

	#endregion
}
