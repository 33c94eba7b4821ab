/*
 * Runs the equipment crafting screen: a grid of equipment-type tabs, a list of designs, and a
 * detail panel. Init wires the buttons, returns pooled items, and builds the type tabs for the
 * current page. It selects the lowest-numbered tab, which fills the design list. After each design
 * relayout, the first design is selected and its id is sent to the detail panel. Designs the
 * player owns (keys of UdScrollInfo) are drawn normally and others in grey, and the sort button
 * can hide unowned ones. OnClickMake checks ownership, materials, gold and inventory space before
 * sending the craft request, then copies the response into DataManager.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaMake : EvriViaUI
{
	public EvriViaMake_EquipInfo _equipInfo;

	public Transform _leftSide;

	public GameObject _goTabResource;

	public GameObject _goTabParent;

	public UIGrid _gridTab;

	public GameObject _goDesignResource;

	public GameObject _goDesignParent;

	public UIScrollView _scrollViewDesign;

	public UIGrid _gridDesign;

	public UILabel _labelNoDesign;

	public EvriViaSortButton _sortButton;

	/// <summary>
	/// Each item type uses a pair of lists as a pool: the first holds visible instances and the
	/// Temp list holds hidden ones waiting for reuse. Create takes from Temp, and Delete returns
	/// items to it.
	/// </summary>
	private List<GameObject> _listDesign = new List<GameObject>();

	private List<GameObject> _listDesignTemp = new List<GameObject>();

	private List<GameObject> _listSubTab = new List<GameObject>();

	private List<GameObject> _listSubTabTemp = new List<GameObject>();

	/// <summary>
	/// The numeric value of the page is compared with equipType / 100 when tabs are built.
	/// </summary>
	private Tab _nowTab = Tab.Main;

	/// <summary>
	/// OnClickSorting compares against this to ignore a repeat choice. InitDesign reads it to
	/// decide whether new items start hidden.
	/// </summary>
	private EvriViaSortButton.SortOption _sortTab;

	/// <summary>
	/// The tab currently selected. CreateDesign uses it when called with no argument.
	/// </summary>
	private GameObject _goNowSubTab = null;

	/// <summary>
	/// The production id of the selected design, read by OnClickMake and IsMake.
	/// </summary>
	private int _productionId = 0;

	private GameObject _goNowDesign = null;

	private Color _colorDesignLv = new Color(1, 245f / 255f, 178f / 255f);

	/// <summary>
	/// The page is taken from the hundreds of an equip type: type 105 gives 105 / 100 = 1, so Main;
	/// type 203 gives 2, so Sub.
	/// </summary>
	public enum Tab
	{
		Main = 1,
		Sub, 
		End, 
	}

	public override void InitData()
	{
		base.InitData();

		Init();
	}

	public override void Back()
	{
		base.Back();

		Hide();
	}

	/// <summary>
	/// Hide also turns the black layer back on for the inventory side menu, but only while that
	/// menu is active.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		SoundManager.PlaySFX("WindowClose");

		EvriViaUIInvenMenu ui = EvriViaUIManager.Inst.GetUI<EvriViaUIInvenMenu>(EvriViaUIManager.Kind.Inventory_InvenSide);
		if (ui != null && ui.gameObject.activeSelf == true)
			ui.ActiveBlackLayer(true);
	}

	private void Init()
	{
		// The templates stay hidden; Create clones them and activates each clone.
		_goTabResource.SetActive(false);
		_goDesignResource.SetActive(false);
		Transform trans = null;
		trans = gameObject.transform.FindChild("Obj_Button_Back");
		UIEventListener.Get(trans.gameObject).onClick = delegate(GameObject go)
		{
			Hide();
		};

		_sortButton.onClick = OnClickSorting;

		// Both page tabs share one handler, which tells them apart by object name.
		trans = gameObject.transform.FindChild("Obj_RightSide/Obj_Tab/Obj_Tab_01");
		UIEventListener.Get(trans.gameObject).onClick = OnClickChangeValue;
		trans = gameObject.transform.FindChild("Obj_RightSide/Obj_Tab/Obj_Tab_02");
		UIEventListener.Get(trans.gameObject).onClick = OnClickChangeValue;

		trans = gameObject.transform.FindChild("Obj_LeftSide/Obj_ButtonCraft");
		UIEventListener.Get(trans.gameObject).onClick = OnClickMake;
		// Init runs again on every page change, through OnClickChangeValue and InitData. Assigning
		// onClick replaces the handler rather than adding one. DeleteAll returns the previous
		// page's items to the pools before new tabs are built.
		DeleteAll();
		CreateTab();
	}

	private void Reposition()
	{
		RepositionTab();
		RepositionDesign();
	}

	private void RepositionTab()
	{
		_gridTab.sorting = UIGrid.Sorting.Alphabetic;
		_gridTab.Reposition();
		// repositionNow requests another layout pass on top of the immediate one.
		_gridTab.repositionNow = true;
	}

	private void RepositionDesign()
	{
		_gridDesign.sorting = UIGrid.Sorting.Alphabetic;
		_gridDesign.Reposition();
		// The callback is replaced on every call. It auto-selects the first child design, shows or
		// hides the empty label and left panel, and sets scrolling.
		_gridDesign.onReposition = delegate()
		{
			int count = _gridDesign.GetChildList().Count;
			if (count > 0)
			{
				_labelNoDesign.gameObject.SetActive(false);
				_leftSide.gameObject.SetActive(true);
				GameObject goFirstDesign = _gridDesign.GetChildList()[0].gameObject;
				// Design objects are named with their production id in InitDesign, so parsing the
				// name gives the id. The first child is selected without a sound.
				int id = int.Parse(goFirstDesign.name);
				OnClickDesign(goFirstDesign, id, false);
			}
			else
			{
				_labelNoDesign.gameObject.SetActive(true);
				_leftSide.gameObject.SetActive(false);
			}

			int repositionCount = 0;
			for (int i = 0; i < _listDesign.Count; i++)
			{
				if (_listDesign[i].gameObject.activeSelf == true)
					repositionCount++;
			}
			_scrollViewDesign.enabled = true;
			_scrollViewDesign.ResetPosition();
			// Scrolling is enabled briefly so ResetPosition takes effect, then kept only when more
			// than six designs are active: 6 disables it, 7 enables it.
			_scrollViewDesign.enabled = (repositionCount > 6);
		};
		_gridDesign.repositionNow = true;
	}

	private void CreateTab()
	{
		GdEquipProduction gdEquipProduction = default(GdEquipProduction);
		GdEquip gdEquip = default(GdEquip);
		int equipType = 0;
		int pageKind = (int)_nowTab;
		GameObject goMainTab = null;
		Dictionary<int, GameObject> dicMainTab = new Dictionary<int, GameObject>();
		for (int i = 0; i < DataManager.instance.GdEquipProductionInfo.Count; i++)
		{
			gdEquipProduction = DataManager.instance.GdEquipProductionInfo.list[i];
			gdEquip = DataManager.instance.GdEquipInfo[gdEquipProduction.equipId];
			// Integer division gives the page. For example, type 112 on the Main page (1) passes,
			// while 212 is skipped.
			equipType = gdEquip.equipType / 100;
			if (equipType != pageKind)
				continue;
			// Several productions can share an equip type; the dictionary keeps one tab per
			// distinct type.
			if (dicMainTab.TryGetValue(gdEquip.equipType, out goMainTab) == false)
			{
				goMainTab = Create(_goTabParent, _goTabResource, ref _listSubTab, ref _listSubTabTemp);
				InitMainTab(goMainTab, gdEquip.equipType);
				dicMainTab.Add(gdEquip.equipType, goMainTab);
				UIEventListener.Get(goMainTab).onClick = delegate(GameObject goValue)
				{
					OnClickTab(goValue);
				};
			}
		}

		GameObject goMinMainTab = null;
		foreach (KeyValuePair<int, GameObject> iter in dicMainTab)
		{
			iter.Value.GetComponent<UIToggle>().Set(false, true);
			if (goMinMainTab == null)
			{
				goMinMainTab = iter.Value;
			}
			else
			{
				// Tab names hold the equip type, so the smallest number wins. This needs at least
				// one production for the current page, because goMinMainTab is used right after
				// the loop.
				if (int.Parse(goMinMainTab.name) > int.Parse(iter.Value.name))
				{
					goMinMainTab = iter.Value;
				}
			}
		}

		// Every tab is switched off first, then the chosen one is opened silently and switched on.
		OnClickTab(goMinMainTab, false);
		goMinMainTab.GetComponent<UIToggle>().Set(true, true);
		RepositionTab();
	}

	private void CreateDesign(GameObject subTab = null)
	{
		if (subTab == null)
			subTab = _goNowSubTab;
		// The tab name is the equip type set by InitMainTab. Only productions of exactly that type
		// become designs.
		int subTabKind = int.Parse(subTab.name);
		GdEquipProduction gdEquipProduction = default(GdEquipProduction);
		GdEquip gdEquip = default(GdEquip);
		GameObject go = null;
		for (int i = 0; i < DataManager.instance.GdEquipProductionInfo.Count; i++)
		{
			gdEquipProduction = DataManager.instance.GdEquipProductionInfo.list[i];
			gdEquip = DataManager.instance.GdEquipInfo[gdEquipProduction.equipId];
			if (subTabKind != gdEquip.equipType)
				continue;
			go = InitDesign(_goDesignParent, gdEquip, gdEquipProduction);

		}
		// This toggles _goNowSubTab, not the subTab argument. OnClickTab sets the two to the same
		// object before calling.
		_goNowSubTab.GetComponent<UIToggle>().Set(true, true);
		RepositionDesign();
	}

	private GameObject InitDesign(GameObject goParent, GdEquip gdEquip, GdEquipProduction gdEquipProduction)
	{
		GameObject go = Create(goParent, _goDesignResource, ref _listDesign, ref _listDesignTemp);
		Transform trans = null;
		UILabel label = null;
		UISprite sprite = null;
		UI2DSprite sprite2d = null;
		trans = go.transform.FindChild("Sprite_Selected");
		trans.gameObject.SetActive(false);
		trans = go.transform.FindChild("Sprite_New");
		trans.gameObject.SetActive(false);

		trans = go.transform.FindChild("Label_Name");
		label = trans.GetComponent<UILabel>();
		label.text = gdEquipProduction.itemName;
		// The grid sorts alphabetically by this name, as strings, so "1000" comes before "200".
		go.name = gdEquipProduction.id.ToString();

		trans = go.transform.FindChild("Sprite_IconFrame/Sprite_DesignGrade");
		sprite = trans.GetComponent<UISprite>();
		sprite.enabled = false;

		// An owned design gets its grade colour and normal frames. An unowned one gets grey text
		// and the disabled sprites.
		if (DataManager.instance.UdScrollInfo.ContainsKey(gdEquipProduction.id) == true)
		{
			label.color = SceneManager.EquipGradeLabelColor(gdEquip.equipGrade.ToString());

			trans = go.transform.FindChild("Sprite_Frame");
			sprite = trans.GetComponent<UISprite>();
			sprite.spriteName = "Bg_shop_list";

			trans = go.transform.FindChild("Sprite_IconFrame");
			sprite = trans.GetComponent<UISprite>();
			sprite.spriteName = "Bg_shop_list_item_name";
			trans = go.transform.FindChild("Sprite_IconFrame/Sprite_DesignIcon");
			sprite2d = trans.GetComponent<UI2DSprite>();
		}
		else
		{
			label.color = Color.gray;

			trans = go.transform.FindChild("Sprite_Frame");
			sprite = trans.GetComponent<UISprite>();
			sprite.spriteName = "Bg_shop_list_disable";

			trans = go.transform.FindChild("Sprite_IconFrame");
			sprite = trans.GetComponent<UISprite>();
			sprite.spriteName = "Bg_shop_list_item_name_disable";
			trans = go.transform.FindChild("Sprite_IconFrame/Sprite_DesignIcon");
			sprite2d = trans.GetComponent<UI2DSprite>();
		}
		// Each click handler keeps the production of its own call, so reused pool objects pick up
		// a fresh handler each time.
		UIEventListener.Get(go).onClick = delegate(GameObject goValue)
		{
			OnClickDesign(goValue, gdEquipProduction.id);
		};

		// Under MyDesign, unowned designs are created already hidden. Under All they stay visible.
		switch (_sortTab)
		{
			case EvriViaSortButton.SortOption.All:
				break;
			case EvriViaSortButton.SortOption.MyDesign:
				{
					go.SetActive(DataManager.instance.UdScrollInfo.ContainsKey(gdEquipProduction.id));
					break;
				}
		}

		return go;
	}

	private void InitMainTab(GameObject go, int equipType)
	{
		UILabel label = null;
		Transform trans = null;
		string str = string.Empty;
		// An equip type with no case is logged, and the label is set to an empty string.
		switch ((EQUIPTYPE)equipType)
		{
			case EQUIPTYPE.Sword:
				str = LocalizationManager.GT_Etc("equiptype_sword");
				break;
			case EQUIPTYPE.Axe:
				str = LocalizationManager.GT_Etc("equiptype_axe");
				break;
			case EQUIPTYPE.Blade:
				str = LocalizationManager.GT_Etc("equiptype_blade");
				break;
			case EQUIPTYPE.Dagger:
				str = LocalizationManager.GT_Etc("equiptype_dagger");
				break;
			case EQUIPTYPE.DaggerSub:
				str = LocalizationManager.GT_Etc("equiptype_daggersub");
				break;
			case EQUIPTYPE.Staff:
				str = LocalizationManager.GT_Etc("equiptype_staff");
				break;
			case EQUIPTYPE.Bow:
				str = LocalizationManager.GT_Etc("equiptype_bow");
				break;
			case EQUIPTYPE.Shield:
				str = LocalizationManager.GT_Etc("equiptype_shield");
				break;
			case EQUIPTYPE.Gauntlet:
				str = LocalizationManager.GT_Etc("equiptype_gauntlet");
				break;
			case EQUIPTYPE.Orb:
				str = LocalizationManager.GT_Etc("equiptype_orb");
				break;
			case EQUIPTYPE.Head:
				str = LocalizationManager.GT_Etc("equiptype_head");
				break;
			case EQUIPTYPE.Armor:
				str = LocalizationManager.GT_Etc("equiptype_armor");
				break;
			case EQUIPTYPE.Gloves:
				str = LocalizationManager.GT_Etc("equiptype_gloves");
				break;
			case EQUIPTYPE.Boots:
				str = LocalizationManager.GT_Etc("equiptype_boots");
				break;
			default:
				Debug.LogError((EQUIPTYPE)equipType);
				break;
		}
		// Named with the number so that OnClickTab, CreateDesign and CreateTab can parse it back.
		go.name = equipType.ToString();
		trans = go.transform.FindChild("Label_Text");
		label = trans.GetComponent<UILabel>();
		label.text = str;

		trans = go.transform.FindChild("Sprite_ImgNew");
		trans.gameObject.SetActive(false);
	}

	/// <summary>
	/// The last hidden instance is reused, with its position and scale reset; if there is none, a
	/// new clone is made. Either way the item is activated and added to the visible list.
	/// </summary>
	private GameObject Create(GameObject goParent, GameObject resource, ref List<GameObject> list, ref List<GameObject> listTemp)
	{
		GameObject go = null;
		if (listTemp.Count == 0)
		{
			go = NGUITools.AddChild(goParent, resource);
		}
		else
		{
			go = listTemp[listTemp.Count - 1];
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			listTemp.RemoveAt(listTemp.Count - 1);
		}

		go.SetActive(true);
		list.Add(go);
		return go;
	}

	/// <summary>
	/// Items are only deactivated and moved to the Temp list, never destroyed.
	/// </summary>
	private void Delete(ref List<GameObject> list, ref List<GameObject> listTemp)
	{
		for (int i = 0; i < list.Count; i++)
		{
			list[i].SetActive(false);
			listTemp.Add(list[i]);
		}
		list.Clear();
	}

	private void DeleteAll()
	{
		Delete(ref _listDesign, ref _listDesignTemp);
		Delete(ref _listSubTab, ref _listSubTabTemp);
	}

	private void OnClickTab(GameObject go, bool isPlaySfx = true)
	{
		int type = -1;
		int tabType = int.Parse(go.name);

		if (isPlaySfx == true)
			SoundManager.PlaySFX("Snd_UI_Button_Click");

		// Only one tab stays toggled on. Its designs are returned to the pool and rebuilt for the
		// new type.
		if (_goNowSubTab != null)
		{
			_goNowSubTab.GetComponent<UIToggle>().Set(false, true);
		}
		_goNowSubTab = go;
		Delete(ref _listDesign, ref _listDesignTemp);
		CreateDesign(_goNowSubTab);
	}

	private void OnClickDesign(GameObject go, int productionId, bool isPlaySfx = true)
	{
		if (isPlaySfx == true)
			SoundManager.PlaySFX("Snd_UI_Select_Item");

		_productionId = productionId;
		// The selection highlight moves from the previous design to this one. The detail panel is
		// then reinitialized with the chosen id.
		if (_goNowDesign != null)
		{
			_goNowDesign.transform.FindChild("Sprite_Selected").gameObject.SetActive(false);
		}

		_goNowDesign = go;
		_goNowDesign.transform.FindChild("Sprite_Selected").gameObject.SetActive(true);

		_equipInfo.ProductionId = productionId;
		_equipInfo.InitData();
	}

	private void OnClickSorting()
	{
		EvriViaSortButton.SortOption sortType = EvriViaSortButton.SortOption.All;
		switch (_sortButton.NowSort)
		{
			case EvriViaSortButton.SortOption.All:
				sortType = EvriViaSortButton.SortOption.All;
				break;
			case EvriViaSortButton.SortOption.MyDesign:
				sortType = EvriViaSortButton.SortOption.MyDesign;
				break;
			default:
				Debug.LogError(_sortButton.NowSort);
				return;
		}
		// Choosing the current option again does nothing, so no relayout happens.
		if (sortType == _sortTab)
			return;

		Debug.LogError("dddddddddddd");
		_sortTab = sortType;
		switch (sortType)
		{
			case EvriViaSortButton.SortOption.All:
				{
					int count = 0;
					for (int i = 0; i < _listDesign.Count; i++)
					{
						_listDesign[i].SetActive(true);
						count++;
					}
					RepositionDesign();
				}
				break;
			case EvriViaSortButton.SortOption.MyDesign:
				{
					int productionId = 0;
					bool isSetActive = false;
					for (int i = 0; i < _listDesign.Count; i++)
					{
						// A name that is not a number is logged, and that item keeps its current
						// visibility.
						if (int.TryParse(_listDesign[i].name, out productionId) == false)
						{
							Debug.LogError(_listDesign[i].name);
							continue;
						}
						isSetActive = DataManager.instance.UdScrollInfo.ContainsKey(productionId);
						_listDesign[i].SetActive(isSetActive);
					}
					RepositionDesign();
				}
				break;
		}
	}

	private void OnClickChangeValue(GameObject go)
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");

		Tab changeTab;
		switch (go.name)
		{
			case "Obj_Tab_01":
				changeTab = Tab.Main;
				break;
			case "Obj_Tab_02":
				changeTab = Tab.Sub;
				break;
			default:
				Debug.LogError(go.name);
				return;
		}
		// A new page clears both pools and rebuilds everything through InitData.
		if (changeTab == _nowTab)
			return;
		_nowTab = changeTab;
		DeleteAll();
		InitData();
	}

	private void OnClickMake(GameObject go)
	{
		GdEquipProduction production = DataManager.instance.GdEquipProductionInfo[_productionId];
		// IsMake with popups on, so the first failing check tells the player why.
		if (IsMake(production, true) == false)
			return;

		int maxMaterialCnt = UdTownStructure.GetInvenCount();
		int userEquipCount = GlobalFunc.GetInstance().GetEquipCount();

		// Crafting is blocked when equipment count reaches the capacity. For example, capacity 100
		// with 100 items shows the error with 100.
		if (userEquipCount >= UdTownStructure.GetInvenCount())
		{
			EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("error_code_1031"), maxMaterialCnt));
			return;
		}

		NetworkManager.ProductEquip(DataManager.instance.UdUserInfo.sNo, production.equipId, _productionId, (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
		{
			NetworkManager.ProductEquipResult result = res.GetData<NetworkManager.ProductEquipResult>();
			// A Code of "0" means success; any other code goes to NetworkManager.APIError.
			if (result.Code.Equals("0") == true)
			{
				SoundManager.PlaySFX("Snd_SE_Get_Gold");

				// Gold is replaced, each returned item overwrites its entry by id, and the new
				// equipment is added. Dictionary.Add requires that its equipSeq is not already a
				// key.
				DataManager.instance.UdUserInfo.userGold = result.userGold;
				EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
				((EvriViaCommonTopUI)ui).RefreshGold();

				for (int i = 0; i < result.UdItem.Length; i++)
				{
					DataManager.instance.UdItemInfo[result.UdItem[i].itemId] = result.UdItem[i];
				}

				DataManager.instance.UdEquipInfo.Add(result.UdEquip.equipSeq, result.UdEquip);

				// When the success popup is dismissed, the centre panel opens the equipment info
				// for the newly made item.
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("production_success"), null, delegate(EvriViaUIPopup.Result action)
				{
					UdEquip sendUdEquip = result.UdEquip;
					GdEquip gdEquip = sendUdEquip.CallItemEquipData;

					EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Panel_Center, true);
					ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
					ui = ((EvriViaPanelCenter)ui).ShowSubPanel(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO);
					EvriViaPanelHeroEquipInfo panelHeroInfo = (EvriViaPanelHeroEquipInfo)ui;
					panelHeroInfo.NowBtnType = EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_04;
					panelHeroInfo.InitVariables(gdEquip.id, sendUdEquip.equipSeq, sendUdEquip.unitSeq, true, false, true, 0, 0, true, "601");
					panelHeroInfo.InitData();
				});

				// Selecting the current design again reinitializes the detail panel after gold and
				// material counts have changed.
				OnClickDesign(_goNowDesign, _productionId);

				// New 아이콘 표시를 위한 Mission Clear List 보내기
				EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList);
			}
			else
			{
				NetworkManager.APIError(result.Code);
			}
		});
	}

	public void OnClickGuide()
	{
		GlobalFunc.ShowRENRELIAWebView("http://guide.example/bravery/wv/info/detail?docid=10069292", LocalizationManager.GT_Etc("menu_notification_webview"));
	}

	/// <summary>
	/// Checks run in order: design owned, then each material, then gold, and the first failure
	/// returns false. Ownership is looked up by _productionId rather than production.id.
	/// </summary>
	private bool IsMake(GdEquipProduction production, bool isShowPopup = false)
	{
		int[] materialCount = production.GetMaterialCount();
		int[] materialIdx = production.GetMaterialIdx();

		if (DataManager.instance.UdScrollInfo.ContainsKey(_productionId) == false)
		{
			if (isShowPopup == true)
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("production_designempty"));
			return false;
		}

		UdItem udItem = default(UdItem);
		for (int i = 0; i < materialIdx.Length; i++)
		{
			// A material id of 0 marks an empty slot and is skipped.
			if (materialIdx[i] == 0)
				continue;

			if (DataManager.instance.UdItemInfo.TryGetValue(materialIdx[i], out udItem) == false)
			{
				if (isShowPopup == true)
					EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1011"));
				return false;
			}

			// For example, needing 5 of a material while holding 3 fails here.
			if (materialCount[i] > udItem.itemCount)
			{
				if (isShowPopup == true)
					EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1011"));
				return false;
			}
		}

		if (production.costGold > DataManager.instance.UdUserInfo.userGold)
		{
			if (isShowPopup == true)
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1006"));
			return false;
		}
		return true;
	}
}
