/*
 * Builds the hero shop grid from unit store entries, with one EvriViaShopHeroCell per unitGroupId,
 * filtered by whether this is the event tab. SetData shows the Default cell only when no Normal
 * cell is active, and returns whether any cell ends up active. Refresh marks the scroll bar for a
 * reset the next time the tab is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaShopHero : EvriViaUI
{
	private int	_totalPage;

	public UIGrid 			grid;
	public GameObject			cell;
	public UIScrollView 	scrollView;
	public UIScrollBar 		scrollBar;
	public UILabel			title;
	public GameObject 		eventButton;
	public bool				isEventTab;
	
	private UnitStoreList[] 	_unitStoreList;
	
	private bool _init = false;
	private bool _refresh;
	private Dictionary<int, EvriViaShopHeroCell> _cells = new Dictionary<int, EvriViaShopHeroCell>();

	private void Awake()
	{
		_init = false;
		_cells = new Dictionary<int, EvriViaShopHeroCell>();
		if (cell == null)
		{
			cell = EvriViaResourceManager.Load("UI/Shop/Obj_HeroCell") as GameObject;
		}
	}
	
	private void OnEnable()
	{
		grid.Reposition();
		// _refresh is cleared either way, so one Refresh causes at most one scroll reset.
		if (_refresh)
			scrollBar.value = 0f;
		_refresh = false;
	}

	public void Refresh()
	{
		if (_init)
			_refresh = true;
	}
	
	public bool SetData(UnitStoreList[] list)
	{
		_unitStoreList = list;
		
		_cells.Clear();
		
		NGUITools.DestroyChildren(grid.transform);
		
		EvriViaShopHeroCell defCell = null;
		
		for (int i = 0, j = _unitStoreList.Length; i < j; i++)
		{
			UnitStoreList item = _unitStoreList[i];
			EvriViaShopHeroCell cellComponent = null;

			int unitId = item.unitGroupId;
			// On the event tab only Event entries pass, and on other tabs Event entries are
			// dropped.
			if( isEventTab.Equals(item.saleType == (int)EvriViaShop.SaleType.Event) == false )
				continue;

			if(item.saleType == (int)EvriViaShop.SaleType.StepUp)
			{
				continue;
			}
			
			if(item.saleType == (int)EvriViaShop.SaleType.SixStar)
			{
				continue;
			}

			// Entries with the same unitGroupId feed into one cell through repeated SetData calls.
			if (_cells.TryGetValue(unitId, out cellComponent))
			{
				cellComponent.SetData(item);
			}
			else
			{
				GameObject newCell = NGUITools.AddChild(grid.gameObject, cell);
				cellComponent = newCell.GetComponent<EvriViaShopHeroCell>();
				cellComponent.SetData(item);
				cellComponent.heroScrollView = this.scrollView;
				cellComponent.title = this.title;
				_cells.Add(unitId, cellComponent);

				if(cellComponent.saleType == EvriViaShop.SaleType.Default)
				{
					// Only the last Default cell created is remembered; any earlier Default cells
					// stay hidden.
					defCell = cellComponent;
					defCell.gameObject.SetActive(false);
				}
			}
		}
		
		int c = 0;

		foreach (KeyValuePair<int, EvriViaShopHeroCell> kv in _cells)
		{
			EvriViaShopHeroCell cb = kv.Value;
			if (cb.saleType == EvriViaShop.SaleType.Normal && cb.gameObject.activeSelf)
			{
				c++;
			}
		}

		if(c == 0 && defCell != null )
		{
			defCell.gameObject.SetActive(true);
		}
		
		c = 0;

		foreach (KeyValuePair<int, EvriViaShopHeroCell> kv in _cells)
		{
			if(kv.Value.gameObject.activeSelf)
			{
				c++;
			}
		}
		
		grid.Reposition();
		
		_totalPage = c;
		
		scrollBar.value = 0f;
		// Only the scroll bar value is zeroed here, not the scroll view position, and scrolling is
		// disabled with zero or one visible cell.
		scrollView.enabled = c > 1;
		
		_init = true;

		// False when nothing is visible, for example when the list was empty or every entry was
		// filtered out.
		return c > 0;
	}
}
