/*
 * Runs the item shop's tab panel. Each tab is an EvriViaShopItemTab paired with a UIToggle in
 * tabList, and at most one tab object is active at a time. Awake stamps each tab with its numeric
 * type and hides the unit toggle. SetData then passes the store data to every tab and shows the
 * unit toggle only when that tab reports content. The toggle handlers play a click sound and call
 * ShowTab, which records the current tab and then syncs the tab objects with their toggles;
 * RefreshTabSelect re-applies the recorded tab with forced toggle updates.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaShopItem : EvriViaUI
{
	//==============================
	public enum ItemShopTab
	{
		NONE = 0,
		BOOSTER,
		ETC,
		STAMINA,
		DIA,
		PACKAGE,
		UNIT,
	}

	/// <summary>
	/// The list is indexed by position, not by enum value: 0 DIA, 1 STAMINA, 2 BOOSTER, 3 ETC, 4
	/// PACKAGE, 5 UNIT. Awake reads index 5, so the list needs at least six entries.
	/// </summary>
	public List<UIToggle> tabList = new List<UIToggle>();

	//==============================
	private ItemShopTab _currentTab;
	
	public GameObject cell;
	public UIGrid grid;
	
	private GdItemStore[] _itemStoreList;

	public EvriViaShopItemTab tabDia;
	public EvriViaShopItemTab tabStamina;
	public EvriViaShopItemTab tabBooster;
	public EvriViaShopItemTab tabEtc;
	public EvriViaShopItemTab tabPackage;
	public EvriViaShopItemTab tabUnit;

	public GameObject eventButton;

	private bool _init;
	private bool _refresh;

	void Awake()
	{
		_init = false;
		
		// Without a cell assigned in the inspector, the prefab is loaded from resources.
		if (this.cell == null)
			this.cell = EvriViaResourceManager.Load("UI/Shop/Obj_ShopItemCell") as GameObject;

		// Each tab gets the number of its matching ItemShopTab value, e.g. the diamond tab gets 4.
		if (this.tabDia != null)
			this.tabDia.tabType = 4;

		if (this.tabStamina != null)
			this.tabStamina.tabType = 3;

		if (this.tabBooster != null)
			this.tabBooster.tabType = 1;

		if (this.tabEtc != null)
			this.tabEtc.tabType = 2;

		if (this.tabPackage != null)
			this.tabPackage.tabType = 5;

		if(this.tabUnit != null)
			this.tabUnit.tabType = 6;

		// The unit toggle stays hidden until SetData finds unit data.
		if(this.tabList[5] != null)
			this.tabList[5].gameObject.SetActive(false);

		if (this.grid != null)
			this.grid.Reposition();
		
		this.ShowTab(ItemShopTab.NONE);
	}

	//==============================
	public void ShowTab(ItemShopTab tabType)
	{
		// Selecting the tab that is already current does nothing.
		if (tabType == _currentTab)
			return ;
		
		// The tab is recorded before any toggle is set. A toggle handler that fires from a Set
		// call below and asks for this same tab then stops at the check above.
		_currentTab = tabType;

		tabList [0].value = false;

		if (this.tabBooster != null)
		{
			this.tabBooster.gameObject.SetActive(tabType == ItemShopTab.BOOSTER);

			// Set is called only when the toggle's state differs from the wanted one.
			if (tabList [2].value != (tabType == ItemShopTab.BOOSTER))
				tabList [2].Set (tabType == ItemShopTab.BOOSTER);
		}

		if (this.tabDia != null)
		{
			this.tabDia.gameObject.SetActive(tabType == ItemShopTab.DIA);

			if (tabList [0].value != (tabType == ItemShopTab.DIA))
				tabList [0].Set (tabType == ItemShopTab.DIA);
		}

		if (this.tabStamina != null)
		{
			this.tabStamina.gameObject.SetActive(tabType == ItemShopTab.STAMINA);
			
			if (tabList [1].value != (tabType == ItemShopTab.STAMINA))
				tabList [1].Set (tabType == ItemShopTab.STAMINA);
		}

		if (this.tabEtc != null)
		{
			this.tabEtc.gameObject.SetActive(tabType == ItemShopTab.ETC);
			
			if (tabList [3].value != (tabType == ItemShopTab.ETC))
				tabList [3].Set (tabType == ItemShopTab.ETC);
		}

		if (this.tabPackage != null)
		{
			this.tabPackage.gameObject.SetActive(tabType == ItemShopTab.PACKAGE);
			
			if (tabList [4].value != (tabType == ItemShopTab.PACKAGE))
				tabList [4].Set (tabType == ItemShopTab.PACKAGE);
		}

		if(this.tabUnit != null)
		{
			this.tabUnit.gameObject.SetActive(tabType == ItemShopTab.UNIT);
			
			if (tabList [5].value != (tabType == ItemShopTab.UNIT))
				tabList [5].Set (tabType == ItemShopTab.UNIT);
		}
	}

	/// <summary>
	/// Unlike ShowTab, this re-applies the stored tab even when it has not changed. It sets every
	/// present tab's toggle without first comparing its current value.
	/// </summary>
	public void RefreshTabSelect()
	{
		if (this.tabBooster != null)
		{
			this.tabBooster.gameObject.SetActive(_currentTab == ItemShopTab.BOOSTER);
			tabList [2].Set (_currentTab == ItemShopTab.BOOSTER, true);
		}
		
		if (this.tabStamina != null)
		{
			this.tabStamina.gameObject.SetActive(_currentTab == ItemShopTab.STAMINA);

			tabList [1].Set (_currentTab == ItemShopTab.STAMINA, true);
		}

		if (this.tabDia != null)
		{
			this.tabDia.gameObject.SetActive(_currentTab == ItemShopTab.DIA);

			tabList [0].Set (_currentTab == ItemShopTab.DIA, true);
		}
		
		if (this.tabEtc != null)
		{
			this.tabEtc.gameObject.SetActive(_currentTab == ItemShopTab.ETC);

			tabList [3].Set (_currentTab == ItemShopTab.ETC, true);
		}

		if (this.tabPackage != null)
		{
			this.tabPackage.gameObject.SetActive(_currentTab == ItemShopTab.PACKAGE);
			
			tabList [4].Set (_currentTab == ItemShopTab.PACKAGE, true);
		}

		if(this.tabUnit != null)
		{
			this.tabUnit.gameObject.SetActive(_currentTab == ItemShopTab.UNIT);
			
			tabList [5].Set (_currentTab == ItemShopTab.UNIT, true);
		}
	}

	/// <summary>
	/// Only sets the flag once SetData has run at least once; before that, the call has no effect.
	/// </summary>
	public void Refresh()
	{
		if (_init)
			_refresh = true;
	}

	/// <summary>
	/// The diamond tab takes its list from DataManager instead of the given array. The stamina,
	/// booster, etc, unit and package tabs all receive the same array.
	/// </summary>
	public void SetData(GdItemStore[] list)
	{
		_itemStoreList = list;

		if (this.tabDia != null)
		{
			this.tabDia.SetData (DataManager.instance.GdStoreDiaInfo.diaList);
		}

		if (this.tabStamina != null)
			this.tabStamina.SetData (_itemStoreList);

		if (this.tabBooster != null)
			this.tabBooster.SetData (_itemStoreList);

		if (this.tabEtc != null)
			this.tabEtc.SetData (_itemStoreList);

		if (this.tabUnit != null)
		{
			// The unit toggle's visibility follows the bool the unit tab returns, which undoes the
			// hide from Awake when it is true.
			bool isUnitData = this.tabUnit.SetData(_itemStoreList);

			this.tabList[5].gameObject.SetActive(isUnitData);
		}

		if (this.tabPackage != null)
		{
			bool isPackageData= this.tabPackage.SetData(_itemStoreList);
		}

		// The grid is laid out again because the unit toggle may have just been shown or hidden.
		if (this.grid != null)
			this.grid.Reposition();

		// From here on, Refresh starts setting its flag.
		_init = true;
	}

	//==============================
	public void ShowTabDia(UIToggle toggle)
	{
		// 사운드
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue,float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);

		// This handler also runs when its toggle turns off. The click sound above plays either
		// way, but only a toggle that is now on switches the tab.
		if( toggle.value == false )
		{
			return;
		}
		
		this.ShowTab(ItemShopTab.DIA);		
	}

	public void ShowTabStamina(UIToggle toggle)
	{
		// 사운드
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue,float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);

		if( toggle.value == false )
		{
			return;
		}
		
		this.ShowTab(ItemShopTab.STAMINA);
	}

	public void ShowTabBooster(UIToggle toggle)
	{
		// 사운드
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue,float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);

		if( toggle.value == false )
		{
			return;
		}
		
		this.ShowTab(ItemShopTab.BOOSTER);
	}

	public void ShowTabETC(UIToggle toggle)
	{
		// 사운드
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue,float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);

		if( toggle.value == false )
		{
			return;
		}
		
		this.ShowTab(ItemShopTab.ETC);
	}

	public void ShowTabPackage(UIToggle toggle)
	{
		// 사운드
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue,float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);
		
		if( toggle.value == false )
		{
			return;
		}
		
		this.ShowTab(ItemShopTab.PACKAGE);
	}
	
	public void ShowTabUnit(UIToggle toggle)
	{
		// 사운드
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue,float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);
		
		if( toggle.value == false )
		{
			return;
		}
		
		this.ShowTab(ItemShopTab.UNIT);
	}
}
