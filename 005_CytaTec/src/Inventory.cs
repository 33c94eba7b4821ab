/*
 * Builds and drives the inventory window. InitData turns each equipment record not on a unit, and
 * each held item with a positive count, from DataManager into a slot, then filters the slots by
 * tab and lays them out in a grid sorted by object name. Slots come from _ReuseItemSlot, which
 * pops the _unusedItemSlots pool or creates a new icon under the grid. They go back to that pool
 * through _UnuseItemSlot or ClearInventory, so slot objects are recycled rather than destroyed.
 * Clicking a slot marks it selected, records it in active_Item and opens an info sub-panel on the
 * center panel. _nowState records whether the sell sub-UI is open, and Back uses it to decide
 * between closing only that view and closing the whole window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;	
public class Inventory : EvriViaUI
{
	/// <summary>
	/// NORMAL is plain browsing and SELL means the sell sub-UI opened through ShowSubUI is showing.
	/// </summary>
	public enum KIND {
		NORMAL = 0,
		SELL,
		END,
	}
	/// <summary>
	/// Filters applied by InvenTabSort. RUNE, GEM and ETC match a GdItem.itemType of 1, 2 and any
	/// other nonzero value.
	/// </summary>
	public enum TAB {
		ALL	= 0,
		EQUIP,
		RUNE,
		GEM,
		ETC,
	}
	public UILabel[] _labelTab;
	public UILabel _labelNull;
	public EvriViaUI _uiSell;
	/// <summary>
	/// Slots built for the current contents, including those hidden by the tab filter, until they
	/// are handed to _unusedItemSlots.
	/// </summary>
	public List<InventoryItemSlot> slots;
	public GameObject obj_EquipInfo;
	public UIScrollView obj_ScrollView;
	/// <summary>
	/// Pool of deactivated slots. _ReuseItemSlot takes from the end, so the most recently released
	/// slot is reused first.
	/// </summary>
	List<InventoryItemSlot> _unusedItemSlots = new List<InventoryItemSlot>();

	/// <summary>
	/// Slot last opened in an info panel. ClearSelectItem deselects it, and RemoveItem falls back
	/// to it when given null.
	/// </summary>
	public GameObject active_Item;
	public GameObject obj_ItemGrid;
	public GameObject[] obj_Tabs;

	public TAB _activeTab  = TAB.ALL;
	KIND _nowState;
	int _nowClickUnionItemIdx;


	public override EvriViaUI.ShowEffect showEff
	{
		get
		{
			return ShowEffect.FadeScale;
		}
	}

	/// <summary>
	/// The bulk-sales button must exist at this fixed child path, because the lookup result is used
	/// without a null check.
	/// </summary>
	void Awake()
	{
		foreach( var go in obj_Tabs )
		{
			if( null != go )
				UIEventListener.Get(go).onClick = InvenTabEvent;
		}
					Transform t_button = null;
					t_button = gameObject.transform.FindChild("Obj_Inventory/Obj_RightSide/Obj_EquipInfo/Obj_ButtonBulkSales");
					UIEventListener.Get(t_button.gameObject).onClick = OnClickSell;

		gameObject.SetActive( false );
	}

	/// <summary>
	/// Slots are added without clearing the existing ones, so ClearInventory (run by Hide) has to
	/// come before a second call, or every entry would appear twice.
	/// </summary>
	public override void InitData()
	{
		base.InitData();
		
		InitCreateItem();
		Transform t_tr = null;
		t_tr = gameObject.transform.FindChild("Obj_Inventory/Sprite_BG");
	}
	
	public override void Show()
	{
		base.Show();

		transform.localPosition = Vector3.zero;
		
		// Turns the ALL toggle on so the toggle group matches the ALL filter that InitCreateItem
		// applies.
		obj_Tabs[0].GetComponent<UIToggle>().value = true;
	}

	public override void Back()
	{
		base.Back();
		
		// In SELL, Back only closes the sell view and lays out the grid again, which also
		// auto-selects the first visible slot. In NORMAL it closes the window.
		switch( _nowState )
		{
			case KIND.NORMAL:
				Hide();
				break;
			
			case KIND.SELL:
				_nowState = KIND.NORMAL;
				_uiSell.Hide();
				Reposition();
				break;
			
			default:
				Debug.LogError("Error!!");
				break;
		}
	}

	public override void Hide()
	{
		base.Hide();
		
		SoundManager.PlaySFX("WindowClose");
		
		ClearInventory();
		
		EvriViaUI center_panel = EvriViaUIManager.Inst.GetUI( EvriViaUIManager.Kind.Panel_Center );
		if( null != center_panel )
		{
			EvriViaPanelCenter cPanel = (EvriViaPanelCenter)center_panel;
			cPanel.AllHide();
			center_panel.Hide();
		}
		
		EvriViaUIInvenMenu invenSide_ui = EvriViaUIManager.Inst.GetUI<EvriViaUIInvenMenu>( EvriViaUIManager.Kind.Inventory_InvenSide );
		if( null != invenSide_ui && invenSide_ui.gameObject.activeSelf )
		{
			invenSide_ui.ActiveBlackLayer(true);
		}
		
		_nowState = KIND.NORMAL;
		_uiSell.Hide();
	}	

	#region Sub UI
	/////---- Option ----/////
	public EvriViaUI ShowSubUI( KIND kind )
	{
		// The kind is recorded before the switch so that Back can later leave the sell view. The
		// sell UI is shown before its data is initialised.
		_nowState = kind;
		
		switch( kind )
		{
		case KIND.SELL:
			_uiSell.Show();
			_uiSell.InitData();
			return _uiSell;
			
		default:
			Debug.LogError( string.Format("Error!!! {0}", kind) );
			break;
		}
		
		return null;
	}
	
	#endregion	Sub UI

	#region Functions

	/// <summary>
	/// The grid sorts slots by this name, so the name encodes the order. A check of false gives
	/// prefix 0, which sorts ahead of 2. Subtracting from Int32.MaxValue reverses the order: grade
	/// 5 gives 2147483642 and grade 4 gives 2147483643, so the higher grade comes first. Small
	/// values keep both numbers at ten digits, so string order matches numeric order. All these
	/// names begin with Item_E, which sorts before Item_U, so equipment comes before items.
	/// </summary>
	string GetObjName( UdEquip item )
	{
		string name = string.Format("Item_Equip{0}_{1}_{2}_{3}",
		                            item.check ? 2 : 0,
		                            Int32.MaxValue - item.CallItemEquipData.equipGrade,
		                            item.equipType,
		                            Int32.MaxValue - item.itemValue);
		
		return name;
	}

	void InitCreateItem()
	{
		_nowState = KIND.NORMAL;
		
		DataManager instance = DataManager.instance;
		
		List<long> _keyList = new List<long>( instance.UdEquipInfo.Keys );
		
		// Ascending keys fix only the creation order. The on-screen order comes from the names.
		_keyList.Sort( (a, b) => a.CompareTo(b) );
		for( int i = 0, _count = _keyList.Count; i < _count; ++i )
		{
			UdEquip item = instance.GetUdEquip( _keyList[i] );
			
			// Only equipment with no unit assigned (unitSeq 0) and a nonzero equipId gets a slot.
			if( item.unitSeq == 0 && item.equipId != 0 )
			{
				InventoryItemSlot equip_slot;
					equip_slot = _ReuseItemSlot();
				// The name is built before check is set below, so new equipment gets the 0 prefix
				// and sorts first on this build only.
				equip_slot.name = GetObjName(item);
				equip_slot.SetItem( item, false, true );

				// equip_slot is declared inside the loop, so each lambda captures its own slot.
				equip_slot.onClick = () => OnClickEquip( equip_slot );
				
				slots.Add( equip_slot );
				equip_slot.isSelected = false;
				
				// Marks the record as seen and stores it back under the same key, so the next
				// build gives it the 2 prefix.
				if (item.check == false) {
					item.check = true;
					DataManager.instance.UdEquipInfo[_keyList[i]] = item;
				}
			}
		}
		
		foreach( var keyvalue in instance.UdItemInfo )
		{
			UdItem item = keyvalue.Value;
			
			if( item.itemCount <= 0 )
				Debug.Log( string.Format( "보유 갯수가 0인 아이템 : {0}", keyvalue.Value.itemCount ) );
			else if( item.itemId != 0 )
			{
				InventoryItemSlot item_slot = _ReuseItemSlot();
				// The id is padded to six digits, for example 42 becomes Item_Union(000042), so
				// items sort by id.
				item_slot.name = string.Format( "Item_Union({0:000000})", item.itemId );
				item_slot.SetItem( item );
				item_slot.onClick = () => OnClickItem( item_slot );
				
				slots.Add( item_slot );
				item_slot.isSelected = false;
			}
		}
		
		obj_EquipInfo.SetActive( false );
		InvenTabSort( TAB.ALL, true );
	}
	
	/// <summary>
	/// An unknown toggle name logs an error and is treated as ALL. Choosing the tab that is already
	/// active does nothing.
	/// </summary>
	void InvenTabEvent( GameObject button )
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");
		
		TAB value = TAB.ALL;
		switch( button.name ) {
		case "Toggle_01": value = TAB.ALL;		break;
		case "Toggle_02": value = TAB.EQUIP;	break;
		case "Toggle_03": value = TAB.RUNE;	break;
		case "Toggle_04": value = TAB.GEM;		break;
		case "Toggle_05": value = TAB.ETC;		break;
		default:			Debug.LogError("Error!");	break;
		}

		if( value.Equals(_activeTab) )
			return;

		ClearSelectItem();
		
		EvriViaPanelCenter center_panel = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI( EvriViaUIManager.Kind.Panel_Center );
		if( null != center_panel )
		{
			center_panel.AllHide();
			center_panel.Hide();
		}
		
		InvenTabSort( value, true );
	}

	public void ChangeTab( TAB tab )
	{
		// The toggles are set only when exactly five are wired, one for each TAB value in
		// declaration order. The filter below is applied either way.
		if( null != obj_Tabs && 5 == obj_Tabs.Length )
		{
			if( null != obj_Tabs[0] )
				obj_Tabs[0].GetComponent<UIToggle>().value = TAB.ALL == tab;
			
			if( null != obj_Tabs[1] )
				obj_Tabs[1].GetComponent<UIToggle>().value = TAB.EQUIP == tab;
			
			if( null != obj_Tabs[2] )
				obj_Tabs[2].GetComponent<UIToggle>().value = TAB.RUNE == tab;
			
			if( null != obj_Tabs[3] )
				obj_Tabs[3].GetComponent<UIToggle>().value = TAB.GEM == tab;
			
			if( null != obj_Tabs[4] )
				obj_Tabs[4].GetComponent<UIToggle>().value = TAB.ETC == tab;
		}
		
		ClearSelectItem();
		InvenTabSort( tab, true );
	}
		
	/// <summary>
	/// Shows the matching slots and counts them. The equipment info area appears only on EQUIP. The
	/// layout runs only while the grid object is active, and the empty label appears when no slot
	/// matches.
	/// </summary>
	void InvenTabSort( TAB value, bool isSelect = true)
	{
		int cnt = 0;
		DataManager instance = DataManager.instance;
		
		_activeTab = value;
		
		obj_EquipInfo.SetActive( TAB.EQUIP == value );
		
		if( value == TAB.EQUIP )
		{
			OutputAmount();
		}
        for (int i = 0; i < slots.Count; ++i)
        {
            InventoryItemSlot item = slots[i];
			bool swit = true;
			if( TAB.ALL != value )
			{
				if( InventoryItemSlot.ItemType.Equip == item.itemType )
				{
					swit = ( TAB.EQUIP == value );
				}
				else
				{
					// An item whose itemType is 0 is shown only on the ALL tab.
					GdItem gd = instance.GdItemInfo[item.itemId];
					
					if( 1 == gd.itemType )
						swit = ( TAB.RUNE == value );
					else if( 2 == gd.itemType )
						swit = ( TAB.GEM == value );
					else if( 0 != gd.itemType )
						swit = ( TAB.ETC == value );
					else
						swit = false;
				}
			}
			
			item.gameObject.SetActive( swit );
			
			if( swit == true ) cnt++;
		}

		if( NGUITools.GetActive(obj_ItemGrid) )
			Reposition( isSelect );
		
		_labelNull.gameObject.SetActive( cnt == 0 );
	}

	/// <summary>
	/// Shows owned equipment over capacity, for example 37/100.
	/// </summary>
	public void OutputAmount()
	{
		Transform t_tr = null;
		UILabel t_label = null;
		t_tr = (obj_EquipInfo.transform.FindChild( "Obj_Amount/Label_Amount" ));
		t_label = t_tr.GetComponent<UILabel>();
		t_label.text = string.Format("{0}/{1}", GlobalFunc.GetInstance().GetEquipCount(), UdTownStructure.GetInvenCount());
	}

	/// <summary>
	/// Sorts the visible slots by name and leaves inactive ones out of the layout. After the grid
	/// settles, it can auto-select the first slot, and it resets the scroll view.
	/// </summary>
	void Reposition( bool isSelect = true )
	{
		UIGrid grid = obj_ItemGrid.GetComponent<UIGrid>();
		
		grid.sorting = UIGrid.Sorting.Alphabetic;
		grid.hideInactive = true;
		// A local copy is captured so the callback uses the isSelect value of this call.
		var isselected = isSelect;
		grid.onReposition = () =>
		{
			grid = obj_ItemGrid.GetComponent<UIGrid>();
			
			// With hideInactive set, the child list holds only visible slots in sorted order, so
			// index 0 is the first slot shown.
			if( grid.GetChildList().Count > 0 && isselected )
			{
				var item = grid.GetChildList()[0].GetComponent<InventoryItemSlot>();
				 
				switch(item.itemType)
				{
				case InventoryItemSlot.ItemType.Equip:
					// Auto-selection opens the panel without the click sound.
					OnClickEquip(item,EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_03, true,false); 
					break;
				case InventoryItemSlot.ItemType.Item:
					OnClickItem(item, false); 
					break;
				default: Debug.LogError("Error!"); break;
				 }
			}
			
			obj_ScrollView.ResetPosition();
		};
		
		grid.Reposition();
		grid.repositionNow = true;
		
		int cnt = 0;
		for( int i = 0 ; i < slots.Count ; ++i )
		{
			if( slots[i].gameObject.activeSelf ) cnt++;
		}
		// With 20 or fewer visible slots scrolling is off. At 21 or more it is on.
		if( 20 >= cnt )
			obj_ScrollView.enabled = false;
		else
			obj_ScrollView.enabled = true;
	}
	
	/// <summary>
	/// Redraws the one equipment slot for equipIdx from its current record. It does nothing for -1
	/// or while the window is hidden. The fourth SetItem argument is passed only when unitSeq is
	/// nonzero.
	/// </summary>
	public void RefreshSelectEquip( long equipIdx )
	{
		if( -1 == equipIdx )
			return;
		
		if( false == gameObject.activeSelf )
			return;
		
		DataManager instance = DataManager.instance;
		
		for( int i = 0; i < slots.Count; ++i )
		{
			InventoryItemSlot slot = slots[i];
			
			if( slot.itemType == InventoryItemSlot.ItemType.Equip && slot.userItemId == equipIdx )
			{
				UdEquip item = instance.UdEquipInfo[ equipIdx ];
				if( item.unitSeq == 0 ) //not equipped
					slot.SetItem( item, false, true );
				else
					slot.SetItem( item, false, true, true);
				
				break;
			}
		}
	}
	
	/// <summary>
	/// While the window is hidden this returns before UdEquipInfo is touched. Otherwise the record
	/// is removed even if no slot matches. The slot is then pooled and the tab refiltered without
	/// auto-selection.
	/// </summary>
	public void RefreshRemoveEquip( long equipIdx )
	{
		if( -1 == equipIdx )
			return;
		
		if( false == gameObject.activeSelf )
			return;
		
		DataManager instance = DataManager.instance;
		
		instance.UdEquipInfo.Remove( equipIdx );
		
		for( int i = 0; i < slots.Count; ++i )
		{
			InventoryItemSlot slot = slots[i];

			if( slot.itemType == InventoryItemSlot.ItemType.Equip && slot.userItemId == equipIdx )
			{
				RemoveItem( slot.gameObject );
				
				break;
			}
		}
	}
	
	/// <summary>
	/// A count of exactly 0 removes the slot, and any other count redraws it.
	/// </summary>
	public void RefreshSelectItem( int itemIdx = -1 )
	{
		if( itemIdx == -1 )
			return;
		
		if( false == gameObject.activeSelf )
			return;
		
		UdItem item = DataManager.instance.GetUdItem( itemIdx );
		
		for( int i = 0; i < slots.Count; ++i )
		{
			InventoryItemSlot slot = slots[i];
			
			if( slot.itemType == InventoryItemSlot.ItemType.Item && slot.userItemId == itemIdx )
			{
				if( 0 == item.itemCount )
				{
					RemoveItem( slot.gameObject );
				}
				else
				{
					slot.SetItem( item );		
				}
				
				break;
			}
		}
	}

	/// <summary>
	/// An object without an InventoryItemSlot is not pooled, but the tab is still refiltered when
	/// isTabSort is true, with auto-selection off.
	/// </summary>
	public void RemoveItem( GameObject equipObj = null, bool isTabSort = true)
	{
		GameObject removeObj = null;
		
		removeObj = equipObj;
		
		if( null == removeObj )
			removeObj = active_Item;
		
		if( null == removeObj )
			return;
		
		InventoryItemSlot item = removeObj.GetComponent<InventoryItemSlot>();
		
		if( null != item )
			_UnuseItemSlot( item );
		
		if( true == isTabSort )
			InvenTabSort( _activeTab, false );
	}
	
	/// <summary>
	/// Pools every slot in one pass, then resets the tab to ALL and drops the active selection.
	/// </summary>
	public void ClearInventory()
	{
		for( int i = 0; i < slots.Count; ++i )
		{
			InventoryItemSlot item = slots[i];
			
			_unusedItemSlots.Add( item );
			
			item.gameObject.SetActive( false );
		}
		
		slots.Clear();
		
		_activeTab = TAB.ALL;
		
		active_Item = null;
	}

	/// <summary>
	/// For each sold id, pools the first equipment slot that matches. Ids with no slot are skipped.
	/// The tab is refiltered once and the count label refreshed at the end.
	/// </summary>
	public void ClearSellListIcon( List<long> listSell, bool isSelect  )
	{
		for( int i = 0; i < listSell.Count; ++i )
		{
			for( int j = 0; j < slots.Count; ++j )
			{
				if( listSell[i] == slots[j].userItemId && (slots[j].itemType == InventoryItemSlot.ItemType.Equip))
				{
					_UnuseItemSlot(slots[j]);
					// The break is required because _UnuseItemSlot has just removed an entry from
					// slots, which shifts the later indices.
					break;
				}
			}
		}
		InvenTabSort(_activeTab,isSelect);
		OutputAmount();
	}

	void _UnuseItemSlot(InventoryItemSlot item)
	{
		if( null == item )
			return;
		
		slots.Remove(item);
		
		item.gameObject.SetActive( false );

		_unusedItemSlots.Add( item );
	}

	/// <summary>
	/// Callers set the name, item and onClick each time. A newly created slot gets a back reference
	/// to this inventory.
	/// </summary>
	InventoryItemSlot _ReuseItemSlot()
	{
		InventoryItemSlot result = null;
		
		if( 0 < _unusedItemSlots.Count )
		{
			result  = _unusedItemSlots[_unusedItemSlots.Count-1];
			_unusedItemSlots.RemoveAt(_unusedItemSlots.Count-1);
		}
		else
		{
			result = NGUITools.AddChild( obj_ItemGrid, EvriViaResourceManager.Load<InventoryItemSlot>("UI/Icon/Obj_AllIcon").gameObject).GetComponent<InventoryItemSlot>();
			result.inventory = this;
		}
		
		return result;
	}



/////////////////////////////////////////
/////////////////////////////////////////
/////		Slot Equip Click Event and Detail Btn.
	public void OnClickEquip( InventoryItemSlot item, EvriViaPanelHeroEquipInfo.BTN_TYPE btn = EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_03, bool isShowPanel = true ,bool isPlaySfx = true)
	{
		//.----- Play Sound -----.//
		if (isPlaySfx) SoundManager.PlaySFX("Snd_UI_Select_Item");

		// While the sell UI is open the earlier selection is kept, so earlier slots stay marked as
		// selected.
		if ( !_uiSell.isShowing && null !=  active_Item && item.gameObject != active_Item )
		{
			ClearSelectItem();
		}
		
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Panel_Center);
		EvriViaPanelCenter center = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI( EvriViaUIManager.Kind.Panel_Center );
		center.AllHide();
		
		if( isShowPanel )
		{
			EvriViaPanelHeroEquipInfo equipInfo = (EvriViaPanelHeroEquipInfo)center.ShowSubPanel( EvriViaPanelCenter.KIND.HERO_EQUIP_INFO, true );
			equipInfo.NowBtnType = btn;
			// The last argument is "601" for equipment with no unit and "604" otherwise.
			equipInfo.InitVariables(item.itemId, item.userItemId, 0, false, false, false, 0, 0, true, DataManager.instance.UdEquipInfo[item.userItemId].unitSeq == 0 ? "601" : "604" );
			
			// active_Item changes only when the panel is shown. With isShowPanel false, the slot
			// is marked selected but active_Item stays as it was.
			active_Item = item.gameObject;
			
			equipInfo.InitData();
			
			GlobalFunc.GetInstance().LeftToCenterShowUI( equipInfo.gameObject );
		}
		
		item.isSelected = true;
	}

	public void ClearSelectItem()
	{
		if( null == active_Item ) return;

		InventoryItemSlot item = active_Item.GetComponent<InventoryItemSlot>();
		
		if( null != item )
			item.isSelected = false;
	}
	
	public void OnClickItem( InventoryItemSlot item, bool isPlaySfx = true )
	{
		//.----- Play Sound -----.//
		if (isPlaySfx) SoundManager.PlaySFX("Snd_UI_Select_Item");
		
		// Records the item id of the clicked slot.
		_nowClickUnionItemIdx = item.itemId;
		
		if( false == _uiSell.isShowing && null !=  active_Item && item.gameObject != active_Item  )
		{
			ClearSelectItem();
		}

		// Unlike OnClickEquip, this always opens the item info panel and always updates
		// active_Item.
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Panel_Center);
		EvriViaPanelCenter center = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI( EvriViaUIManager.Kind.Panel_Center );
		center.AllHide();
		EvriViaPanelItemInfo item_Info = (EvriViaPanelItemInfo)center.ShowSubPanel( EvriViaPanelCenter.KIND.ITEM_INFO, true );
		item_Info.InitVariables( item.itemId, 0, true, false, false );
		item_Info.InitData();
		
		GlobalFunc.GetInstance().LeftToCenterShowUI( item_Info.gameObject );
		
		active_Item = item.gameObject;
		
		item.isSelected = true;
	}
	
	#endregion Functions

	#region OnClickSelling
	/// <summary>
	/// Enters SELL, deselects the current slot and closes the center panel, so the grid and the
	/// sell sub-UI remain.
	/// </summary>
	void OnClickSell(GameObject go)
	{
		//.----- Play Sound -----.//
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		ShowSubUI(KIND.SELL);
		
		ClearSelectItem();
		
		EvriViaPanelCenter center_panel = (EvriViaPanelCenter)EvriViaUIManager.Inst.GetUI( EvriViaUIManager.Kind.Panel_Center );
		if( null != center_panel )
		{
			center_panel.AllHide();
			center_panel.Hide();
		}		
	}
	#endregion OnClickSelling
}
