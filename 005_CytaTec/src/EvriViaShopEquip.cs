/*
 * Builds the equipment shop grid from store entries. SetData filters the entries for this tab,
 * creates one EvriViaShopEquipCell per saleId, shows the Default cell only when no Normal cell is
 * active, and resets scrolling. Refresh and OnEnable work together to reset the scroll bar the
 * next time the tab is enabled, but only once data has been set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaShopEquip : EvriViaUI 
{
	private int	_totalPage;

	public UIGrid 			grid;
	public GameObject			cell;
	public UIScrollView 	scrollView;
	public UIScrollBar 		scrollBar;
	public UILabel			title;
	public GameObject 		eventButton;
	public bool				isFriendTab;

	private GdEquipStore[] _equipStoreList;

	private bool _init;
	private bool _refresh;
	private Dictionary<int, EvriViaShopEquipCell> _cells = new Dictionary<int, EvriViaShopEquipCell>();
	private void Awake()
	{
		_init = false;
		_refresh = false;
		_cells = new Dictionary<int, EvriViaShopEquipCell>();
		if(cell == null)
		{
			cell = EvriViaResourceManager.Load("UI/Shop/Obj_EquipCell") as GameObject;
		}
	}

	private void OnEnable()
	{
		grid.Reposition();
		// _refresh is cleared either way, so one Refresh causes at most one scroll reset.
		if( _refresh )
			scrollBar.value = 0f;
		_refresh = false;
	}

	public void Refresh()
	{
		if( _init )
			_refresh = true;
	}

	public void SetData(GdEquipStore[] list)
	{
		_equipStoreList = list;
		
		_cells.Clear();
		
		NGUITools.DestroyChildren(grid.transform);
		
		EvriViaShopEquipCell defCell = null;
		
		for (int i = 0, j = _equipStoreList.Length; i < j; i++)
		{
			GdEquipStore item = _equipStoreList[i];
			EvriViaShopEquipCell cellComponent = null;

			int equipId = item.saleId;
			// On the friend tab only friendship-point entries pass; on other tabs only entries
			// with any other cost type pass.
			if( isFriendTab.Equals(item.storeCost.costType == StoreCostType.FriendShipPoint) == false )
				continue;
			
			if(item.saleType == (int)EvriViaShop.SaleType.StepUp)
				continue;
			
			if(item.saleType == 6) //6STAR
			{
				continue;
			}

			// Entries that share a saleId go to the same cell. The cell's second SetData call
			// fills its second purchase button.
			if (_cells.TryGetValue(equipId, out cellComponent))
			{
				cellComponent.SetData(item);;
			}
			else
			{
				if(cell == null)
				{
					cell = EvriViaResourceManager.Load("UI/Shop/Obj_EquipCell") as GameObject;
				}
				GameObject newCell = NGUITools.AddChild(grid.gameObject, cell);
				cellComponent = newCell.GetComponent<EvriViaShopEquipCell>();
				cellComponent.SetData(item);
				cellComponent.scrollView = this.scrollView;
				cellComponent.title = this.title;
				_cells.Add(equipId, cellComponent);
				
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
		
		foreach (KeyValuePair<int, EvriViaShopEquipCell> kv in _cells)
		{
			EvriViaShopEquipCell cb = kv.Value;
			// A cell deactivates itself in SetData when it is outside its sale period, so only
			// in-period Normal cells count here.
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
		
		foreach (KeyValuePair<int, EvriViaShopEquipCell> kv in _cells)
		{
			if(kv.Value.gameObject.activeSelf)
			{
				c++;
			}
		}
		
		grid.Reposition();
		
		_totalPage = c;
		
		scrollBar.value = 0f;
		scrollView.ResetPosition();
		// With zero or one visible cell the scroll view is disabled.
		scrollView.enabled = c > 1;
		
		_init = true;
	}
}
