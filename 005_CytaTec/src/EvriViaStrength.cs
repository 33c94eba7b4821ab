/*
 * Equipment strengthening screen: shows the equipment chosen through EquipSeq, lets the player
 * pick materials in sub-panels and sends the upgrade request. InitData looks the equipment up,
 * hands the sequence and shared panel references to the sub-panels held in _uiPanel by KIND index,
 * and initializes each one. RequestForceEquip turns the selected materials into request strings.
 * On success, an effect UI plays and its callback stores the returned equipment, items and gold;
 * AniEnd then refreshes other open UIs and reruns InitData. _isProgress blocks upgrade and close
 * while a request is pending, and _isEffect blocks Hide while the effect plays.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaStrength : EvriViaUI
{
	public enum KIND
	{
		ITEM_LIST = 0,
		GAUGE,
		ITEM_SELECT_INFO,
		ITEM_INFO,
		ANIMATION,
		END,
	}
	
	public enum TAB
	{
		ALL = 0,
		EQUIP,
		MATERIAL,
		END,
	}
	
	public enum TABEQUIP
	{
		ALL = 0,
		MAIN,
		SUB,
		END,
	}

	#region Variables				//Public Variables

	public Transform _parentMainIcon;
	public GameObject _goResourceIcon;
	/// <summary>
	/// Sub-panels are indexed by KIND, so their order must match the enum: item list, gauge, select
	/// info, item info, animation.
	/// </summary>
	public EvriViaUI[] _uiPanel;
	public UIToggle _toggleMainTab;

	/// <summary>
	/// Sequence key into DataManager.instance.UdEquipInfo. It must be set before InitData, which
	/// otherwise logs an error and stops before the sub-panels are initialized.
	/// </summary>
	private long _equipSeq;
	public long EquipSeq
	{
		get { return _equipSeq; }
		set { _equipSeq = value; }
	}
	/// <summary>
	/// Set when the upgrade request is sent. It is cleared on failure, or on success through
	/// AniEnd, InitData and InitVariables.
	/// </summary>
	private bool _isProgress;
	public bool IsProgress
	{
		get { return _isProgress; }
		set { _isProgress = value; }
	}
	private TAB _nowTab = TAB.ALL;
	public TAB NowTab
	{
		get { return _nowTab; }
	}
	private TABEQUIP _nowEquipTab = TABEQUIP.ALL;
	public TABEQUIP NowEquipTab
	{
		get { return _nowEquipTab; }
		set { _nowEquipTab = value; }
	}
	#endregion					//Public Variables

	#region Variables				//Private Variables

	private bool _isInit;
	private InventoryItemSlot _itemSlot;
	public UILabel _labelGold;
	/// <summary>
	/// True from a successful response until the effect callback runs; Hide returns early in the
	/// meantime.
	/// </summary>
	private bool _isEffect;

	#endregion						//Private Variables

	#region Functions				//Public Functions

	public override void InitData ()
	{
		base.InitData ();
		_isEffect = false;
		_labelGold.text = "0";
		gameObject.transform.localPosition = Vector3.back * 1000;

		Transform trans = gameObject.transform.FindChild ("Obj_CloseBtn");
		// On the first call, InitAddEvnet below replaces this handler with OnClickClose. On later
		// calls _isInit stops that, so the close button then calls Back directly.
		UIEventListener.Get (trans.gameObject).onClick = (GameObject go) => 
		{
			Back();
		};

		// The icon prefab is loaded, and the slot instantiated under _parentMainIcon, only once;
		// later calls reuse them.
		if(_goResourceIcon == null)
			_goResourceIcon = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;

		if(_itemSlot == null)
		{
			GameObject itemObject = NGUITools.AddChild(_parentMainIcon.gameObject, _goResourceIcon);
			_itemSlot = itemObject.GetComponent<InventoryItemSlot>();
		}

		InitAddEvnet();
		InitMainIcon();
		InitVariables();

		UdEquip data;
		if (!DataManager.instance.UdEquipInfo.TryGetValue(_equipSeq, out data))
		{
			Debug.LogError("KeyValue Error!");
			return;
		}

		EvriViaStrength_ItemList itemList = null;
		itemList = (EvriViaStrength_ItemList)_uiPanel[(int)KIND.ITEM_LIST];
		itemList.EquipSeq = _equipSeq;
		// The item list gets direct references to the gauge and selection panels so it can drive
		// them.
		itemList.Gauge = (EvriViaStrength_Gauge)_uiPanel[(int)KIND.GAUGE];
		itemList.ItemSelectList = (EvriViaStrength_ItemSelectList)_uiPanel[(int)KIND.ITEM_SELECT_INFO];

		EvriViaStrength_ItemInfo itemInfo = null;
		itemInfo = (EvriViaStrength_ItemInfo)_uiPanel[(int)KIND.ITEM_INFO];
		itemInfo.EquipSeq = _equipSeq;

		EvriViaStrength_Gauge gauge = null;
		gauge = (EvriViaStrength_Gauge)_uiPanel[(int)KIND.GAUGE];
		// Gauge values are set before the loop below so they are in place when the gauge
		// initializes.
		gauge.NowItemGrade = data.CallItemEquipData.equipGrade;
		gauge.SaveGauge = new stGaugeInfo(data.equipForce, data.exp);
		

		for(int i = 0; i < _uiPanel.Length; ++i)
		{
			_uiPanel[i].InitData();
		}
	}

	public override void Back ()
	{
		base.Back ();
		Hide();
	}
	
	public override void Hide()
	{
		// Closing is refused while the upgrade effect plays.
		if (_isEffect)
		{
			return;
		}

		SoundManager.PlaySFX("WindowClose", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));

		base.Hide();
	}

	#endregion						//Public Functions
	
	#region Functions				//Private Functions

	void InitVariables()
	{
		_isProgress = false;
		_nowTab = TAB.ALL;
		_nowEquipTab = TABEQUIP.ALL;
		_toggleMainTab.Set(true, true);
	}

	void InitMainIcon()
	{
		// Activates the source icon object if it is inactive before the slot shows the equipment.
		if(!_goResourceIcon.activeSelf)
			_goResourceIcon.SetActive(true);

		UdEquip data;
		if (!DataManager.instance.UdEquipInfo.TryGetValue(_equipSeq, out data))
		{
			Debug.LogError("KeyValue Error!");
			return;
		}

		GdEquip gdEquip = data.CallItemEquipData;

		_itemSlot.SetItem(data, false, false, false);
	}

	void InitAddEvnet()
	{
		// Handlers are attached only once per instance.
		if(_isInit)
			return;

		_isInit = true;

		Transform trans = null;
		trans = gameObject.transform.FindChild ("Obj_LeftSide/Obj_ButtonUpgrade");
		UIEventListener.Get (trans.gameObject).onClick = OnClickUpgrade;

		trans = gameObject.transform.FindChild ("Obj_CloseBtn");
		UIEventListener.Get(trans.gameObject).onClick = OnClickClose;

		trans = gameObject.transform.FindChild ("Obj_ItemList/Obj_Tab/Toggle_01");
		UIEventListener.Get(trans.gameObject).onClick = OnClickTab;

		trans = gameObject.transform.FindChild ("Obj_ItemList/Obj_Tab/Toggle_02");
		UIEventListener.Get(trans.gameObject).onClick = OnClickTab;

		trans = gameObject.transform.FindChild ("Obj_ItemList/Obj_Tab/Toggle_03");
		UIEventListener.Get(trans.gameObject).onClick = OnClickTab;
	}

	public void SetAniEffect(EvriViaStrength_Ani.ANI_TYPE type, bool isActive, System.Action action = null)
	{
		EvriViaStrength_Ani animation = (EvriViaStrength_Ani)_uiPanel[(int)KIND.ANIMATION];
		animation.InitActiveEffect(type, isActive, action);
	}

	/// <summary>
	/// Runs after the upgrade effect. listItem holds the consumed item ids and listEquip the
	/// consumed equipment sequences, both built by RequestForceEquip.
	/// </summary>
	void AniEnd(List<int> listItem, List<long> listEquip)
	{
		Inventory UIInventory = null;
		EvriViaUI tempUIInventory = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory);
		if(tempUIInventory != null)
		{
			UIInventory = (Inventory)tempUIInventory;
			// If the inventory UI exists, it refreshes each consumed item, the upgraded equipment
			// and each consumed equipment before its amounts are redrawn.
			for (int i = 0; i < listItem.Count; ++i)
			{
				UIInventory.RefreshSelectItem(listItem[i]);
			}
			UIInventory.RefreshSelectEquip(System.Convert.ToInt32(_equipSeq));

			for (int i = 0; i < listEquip.Count; ++i)
			{
				UIInventory.RefreshRemoveEquip(listEquip[i]);
			}
			UIInventory.OutputAmount();
		}

		// Consumed equipment leaves the local equipment table even when no inventory UI exists.
		for (int i = 0; i < listEquip.Count; ++i)
		{
			DataManager.instance.UdEquipInfo.Remove(listEquip[i]);
		}

		EvriViaUI tempUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
		if(tempUI != null)
		{
			// 양쪽다 레벨업 표시되야 한다면 서브포인터로 Hero_EquipInfo와 Hero_CompareEquip을 양쪽다 갱신 시켜야 한다.
			tempUIInventory = ((EvriViaPanelCenter)tempUI).GetSubPanel(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO);
			if(tempUIInventory != null && tempUIInventory.gameObject.activeSelf)
			{
				((EvriViaPanelHeroEquipInfo)tempUIInventory).IsRefreshPosPass = true;
				tempUIInventory.InitData();
			}

			// 우측 정보창으로 상세 보기중인 장비가 레벨업을 한 장비인경우 성능치 갱신.
			tempUIInventory = ((EvriViaPanelCenter)tempUI).GetSubPanel(EvriViaPanelCenter.KIND.HERO_COMPARE_EQUIP);
			if(tempUIInventory != null && tempUIInventory.gameObject.activeSelf)
			{
				((EvriViaPanelHeroEquipInfo)tempUIInventory).IsRefreshPosPass = true;
				tempUIInventory.InitData();
			}
		}

		tempUIInventory = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgradeSelect);
		if(tempUIInventory != null && tempUIInventory.gameObject.activeSelf)
		{
			tempUIInventory.InitData();
		}

		// A running scenario whose name contains "tutorial", in any letter case, is advanced one
		// step.
		if (EvriViaScenarioUI.current != null && 
			EvriViaScenarioUI.current.isPlaying &&
			EvriViaScenarioUI.current.scenarioName.ToLower().Contains("tutorial"))
		{
			EvriViaScenarioUI.current.Next();
		}

		// Rebuilding the screen also resets _isProgress through InitVariables, which ends the
		// pending state of a successful upgrade.
		InitData();
	}

	#endregion						//Private Functions
	
	#region Functions				//OnClick Functions

	public EvriViaUI GetSubPanel(KIND kind)
	{
		return _uiPanel[(int)kind];
	}

	public void SetForceStatusInfo(int normalForce, int destForce)
	{
		EvriViaStrength_ItemInfo iteminfo = (EvriViaStrength_ItemInfo)_uiPanel[(int)KIND.ITEM_INFO];
		iteminfo.SetStengthStatus(normalForce, destForce);
	}

	void SetMainTab(TAB tab)
	{
		// Choosing the tab already shown does nothing.
		if(tab == _nowTab)
			return;

		_nowTab = tab;
		EvriViaStrength_ItemList itemList = (EvriViaStrength_ItemList)_uiPanel[(int)KIND.ITEM_LIST];
		itemList.SetTab(_nowTab);
	}

	void OnClickUpgrade(GameObject go)
	{
		// Ignored while a request is pending.
		if(_isProgress)
			return;

		SoundManager.PlaySFX("WindowClose", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));

		RequestForceEquip();
	}

	public void OnClickClose(GameObject go)
	{
		if(_isProgress)
			return;

		// Closing goes through the Obj_ItemUpgrade UI's Back, not this panel's own Back.
		EvriViaUI tempUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade);
		tempUI.Back();
	}
	
	void OnClickTab(GameObject go)
	{
        SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));

		TAB tab = TAB.ALL;
		// Maps the toggle object name to a tab; an unknown name is logged and falls back to ALL.
		switch(go.name)
		{
		case "Toggle_01":
			tab = TAB.ALL;
			break;
		case "Toggle_02":
			tab = TAB.EQUIP;
			break;
		case "Toggle_03":
			tab = TAB.MATERIAL;
			break;

		default:
			Debug.LogError(go.name);
			break;
		}

		SetMainTab(tab);
	}

	void OnClickSortTab(GameObject go)
	{
		TABEQUIP tab = TABEQUIP.ALL;
		// Button names map to equip filters; any other name selects ALL without logging.
		switch(go.name)
		{
		case "Obj_Button_00":
			tab = TABEQUIP.ALL;
			break;
		case "Obj_Button_01":
			tab = TABEQUIP.MAIN;
			break;
		case "Obj_Button_02":
			tab = TABEQUIP.SUB;
			break;
			
		default:
			tab = TABEQUIP.ALL;
			break;
		}

		_nowEquipTab = tab;
		EvriViaStrength_ItemList itemList = (EvriViaStrength_ItemList)_uiPanel[(int)KIND.ITEM_LIST];
		itemList.SetEquipTab(_nowEquipTab);
	}

	void RequestForceEquip()
	{
		string strItem = string.Empty;
		string strEquip = string.Empty;

		EvriViaStrength_ItemList itemList = (EvriViaStrength_ItemList)_uiPanel[(int)KIND.ITEM_LIST];
		// Nothing is sent when no material is selected.
		if(itemList.DicMaterial.Count == 0)
			return;

		List<int> listItem = new List<int>(); // For sfx
		List<long> listEquip = new List<long>(); // For sfx

		int searchResult = 0;
		string converter = string.Empty;
		// Each key is split at its last underscore, and the part after it is the id. A key
		// containing ItemName, with id 1203 and count 5, adds "1203:5_" to the item string. Any
		// other key adds only its sequence, e.g. "90001_". Entries with a count of 0 are skipped.
		foreach (KeyValuePair<string, int> data in itemList.DicMaterial)
		{
			if(data.Value == 0)
				continue;

			searchResult = data.Key.IndexOf(itemList.ItemName);
			if(searchResult != -1)			//Case Item
			{
				searchResult = data.Key.LastIndexOf('_');
				converter = data.Key.Remove(0, searchResult + 1);
				strItem += string.Format("{0}:{1}", converter, data.Value);
				strItem += "_";
				listItem.Add(System.Convert.ToInt32(converter));
			}
			else							//Case Equip
			{
				searchResult = data.Key.LastIndexOf('_');
				converter = data.Key.Remove(0, searchResult + 1);
				strEquip += string.Format("{0}", converter, data.Value);
				strEquip += "_";
				listEquip.Add(System.Convert.ToInt64(converter));
			}
		}

		// Drops the trailing underscore, e.g. "1203:5_1204:2_" becomes "1203:5_1204:2". If every
		// count was 0, both strings stay empty and the request is still sent.
		if(strItem.Length != 0)
			strItem = strItem.Remove(strItem.Length-1);
		if(strEquip.Length != 0)
			strEquip = strEquip.Remove(strEquip.Length-1);

		// Set before the call, so further upgrade and close clicks are ignored until the response
		// arrives.
		_isProgress = true;
		NetworkManager.ForceEquip(DataManager.instance.UdUserInfo.sNo, _equipSeq, strItem, strEquip,
		                          (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
		                          {
			NetworkManager.ForceEquipResult result = res.GetData<NetworkManager.ForceEquipResult>();
			if (result.Code.Equals("0"))		// send success
			{
				// Blocks Hide until the effect UI calls back.
				_isEffect = true;

				EvriViaUI tempUI = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_UpgradeDirection, true);
				EvriViaUpGradeEffect script = (EvriViaUpGradeEffect)tempUI;
				script.SetEquip(EvriViaUpGradeEffect.EffectType.Equip, _equipSeq, listEquip.ToArray(), listItem.ToArray(), () => 
				                {
					_isEffect = false;

					//add equip
					DataManager.instance.UpdateUdEquipInfo(result.ud_equip, true);

					//add item
					for (int i = 0; i < result.ud_item.Length; ++i)
					{
						// Returned items overwrite local entries keyed by item id.
						DataManager.instance.UdItemInfo[(long)result.ud_item[i].itemId] = result.ud_item[i];
					}

					SoundManager.PlaySFX("Snd_SE_Get_Gold", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3));

					DataManager.instance.UdUserInfo.userGold = result.userGold;

					EvriViaUI temUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
					((EvriViaCommonTopUI)temUI).RefreshGold(true);

					// Materials are cleared before AniEnd rebuilds the screen.
					itemList.DicMaterial.Clear();
					AniEnd(listItem, listEquip);

					EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList);
				});

			}
			else		// send fail
			{
				// Failure unlocks the buttons at once. Code 1006 gets its own localized popup;
				// other codes go to APIError.
				_isProgress = false;

				if (result.Code.Equals("1006"))
				{
					EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1006"));
				}
				else
				{
					NetworkManager.APIError(result.Code);
				}
			}
		});
	}

	public void SetGold(int cost)
	{
		// "N0" adds group separators and no decimals, e.g. 12500 gives "12,500" in cultures that
		// use commas.
		_labelGold.text = cost.ToString("N0");
	}

	public GameObject GetMaterial()
	{
		EvriViaStrength_ItemList itemList = (EvriViaStrength_ItemList)_uiPanel[(int)KIND.ITEM_LIST];
		return itemList.GetMaterial();
	}
	#endregion						//OnClick Functions
}
