/*
 * Builds a scrollable grid of equipment slots from DataManager.instance.UdEquipInfo, filtered by
 * EquipListType, and reports the chosen item through onClickEquipIcon. InitData loads the slot
 * prefab once and wires the sort button, then Init runs three steps in order: DeleteUnitSlot moves
 * the current slots into a reuse pool, CreateEquipSlot fills the grid again, and Reposition sorts
 * it. The grid sorts by GameObject name, so GetObjName decides the display order. After each sort
 * the first child is selected without a click sound. _list holds the slots on show and _listTemp
 * holds hidden slots waiting for reuse.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaPanelEquipList : EvriViaUI
{
	/// <summary>
	/// Receives the userItemId of the slot just selected.
	/// </summary>
	public delegate void delegateEquipIcon(long equipSeq);
	public delegateEquipIcon onClickEquipIcon;
	
	public Sortbutton _sortbutton;
	public UIGrid _gridHeroSlot;
	public UIScrollView _scrollViewHeroslot;
	public UILabel _labelNotice;

	/// <summary>
	/// Read by IsOk while the grid is built, so set it before InitData runs.
	/// </summary>
	private ListType _equipListType = ListType.Normal;
	public ListType EquipListType
	{
		get { return _equipListType; }
		set { _equipListType = value; }
	}
	public enum ListType
	{
		Normal, //<! All: 제작과 대행, UI/UIFrame/DragonsNest/PlayUIPanel/PanelByCoreDesign 
		Upgrade,//<! Equip: 각인, UI/UIFrame/DragonsNest/GuildBreedingWindow/BreedingDesignUpgradeWindow/PageEquipUpgrade/UpgradeEquip/PanelDesginEquip
		Temper,//<! Equip: 제작, UI/UIFrame/DragonsNest/GuildBreedingWindow/BreedingDesignNewMakeWindow/PanelDesginEquipMake/PanelEquip
		EquipUpgrade,//기본장비업그레이드
	}

	/// <summary>
	/// Copied into _labelNotice only by InitData, so a later change appears only after the next
	/// InitData.
	/// </summary>
	private string _textNoEquip = string.Empty;
	public string TextNoEquip
	{
		get { return _textNoEquip; }
		set { _textNoEquip = value; }
	}

	private bool _isSortBtnActive = true;
	public bool IsSortBtnActive
	{
		get { return _isSortBtnActive; }
		set { _isSortBtnActive = value; }
	}

	/// <summary>
	/// Slots now in the grid; DeleteUnitSlot moves them all into _listTemp, the pool that
	/// CreateEquip draws from.
	/// </summary>
	private List<InventoryItemSlot> _list = new List<InventoryItemSlot>();
	private List<InventoryItemSlot> _listTemp = new List<InventoryItemSlot>();

	/// <summary>
	/// create and cache
	/// </summary>
	InventoryItemSlot CreateEquip(GameObject goParent)
	{
		// The pool is used as a stack: the last slot hidden is the first one reused, and a new
		// instance is made only when the pool is empty.
		InventoryItemSlot slot = null;
		
		if (_listTemp.Count != 0)
		{
			int index = _listTemp.Count - 1;
			slot = _listTemp[index];
			_listTemp.Remove(slot);
		}
		else
		{
			// Depends on the prefab that InitData caches in _goHeroSlotResource.
			GameObject go = NGUITools.AddChild(goParent, _goHeroSlotResource);
			slot = go.GetComponent<InventoryItemSlot>();
		}

		if (!slot.gameObject.activeSelf)
		{
			slot.gameObject.SetActive(true);
		}

		_list.Add(slot);
		
		return slot;
	}
	/// <summary>
	/// current 상태를 이전 상태로 바꾸기 위해 사용
	/// </summary>
	void DeleteUnitSlot()
	{
		// Slots are hidden and kept under the grid rather than destroyed, so the next rebuild can
		// reuse them.
		for (int i = 0; i < _list.Count; ++i)
		{
			_list[i].gameObject.SetActive(false);
			_listTemp.Add(_list[i]);
		}
		
		_list.Clear();
	}

	/// <summary>
	/// OpenPanel Event
	/// </summary>
	public override void InitData()
	{
		base.InitData();

		// The prefab is loaded on the first call only and cached for later rebuilds.
		if (_goHeroSlotResource == null)
		{
			_goHeroSlotResource = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
		}

		_sortbutton.SetActive(_isSortBtnActive);
		_sortbutton.onClick = OnClickSortButton;

		_labelNotice.text = _textNoEquip;
		
		Init();
	}
	/// <summary>
	/// 소팅 관련
	/// </summary>
	private void Reposition()
	{
		// Alphabetic sorting compares the names set by GetObjName.
		_gridHeroSlot.sorting = UIGrid.Sorting.Alphabetic;
		_gridHeroSlot.onReposition = delegate ()
		{
			_scrollViewHeroslot.ResetPosition();
			// GetChild(0) is null when no slot passed the filter, and then nothing is selected.
			if (_gridHeroSlot.GetChild(0) != null)
			{
				OnClickEquipSlot(_gridHeroSlot.GetChild(0).gameObject, false);
			}
		};
		_gridHeroSlot.Reposition();
		// Besides the immediate pass, this flags the grid to lay itself out again on its next
		// update.
		_gridHeroSlot.repositionNow = true;
	}

	/// <summary>
	/// UIEventTrigger, OpenPanel
	/// </summary>
	private void Init()
	{
		// Order matters: old slots must go to the pool before new ones are taken, and sorting
		// needs the new names.
		DeleteUnitSlot();
		CreateEquipSlot();
		Reposition();
	}

	private GameObject _goHeroSlotResource;

	/// <summary>
	/// equip slot 바인딩
	/// </summary>
	void CreateEquipSlot()
	{
		InventoryItemSlot slot = null;
		int count = 0;

		// Dictionary order does not matter here because Reposition orders the slots by name.
		foreach (KeyValuePair<long, UdEquip> kv in DataManager.instance.UdEquipInfo)
		{
			UdEquip udEquip = kv.Value;
			if (!IsOk(udEquip))
				continue;

			slot = CreateEquip(_gridHeroSlot.gameObject);
			slot.gameObject.name = GetObjName(kv.Value);

			InventoryItemSlot iconSlot = slot.GetComponent<InventoryItemSlot>();
			iconSlot.isSelected = false;
			iconSlot.SetItem(udEquip, false, true, false);
			// iconSlot is declared inside the loop, so each handler captures its own slot.
			iconSlot.onClick = delegate ()
			{
				OnClickEquipSlot(iconSlot.gameObject);
			};
			++count;
		}

		// The notice shows only when no equipment passed IsOk.
		_labelNotice.gameObject.SetActive(count == 0);
	}

	private string GetObjName(UdEquip item)
	{
		// Subtracting from int.MaxValue makes higher grades and values give smaller numbers, so
		// they sort first; e.g. check false, grade 5, value 100 gives
		// "Item_Equip0_2147483642_<type>_2147483547". Items with check set get 2, so they sort
		// after the others.
		string name = string.Format("Item_Equip{0}_{1}_{2}_{3}", item.check ? 2 : 0, int.MaxValue - item.CallItemEquipData.equipGrade,
			item.equipType, int.MaxValue - item.itemValue);
		return name;
	}

	private bool IsOk(UdEquip udEquip)
	{
		// Normal keeps everything; EquipUpgrade keeps only items with unitSeq 0; Upgrade keeps
		// grade below 5 and Temper grade exactly 5, and both also need equipForce equal to
		// Global.MAX_EQUIP_ENCHANT.
		switch (_equipListType)
		{
			case ListType.Normal:
				{
					return true;
				}
			case ListType.EquipUpgrade:
				{
					return (0 == udEquip.unitSeq);
				}
			case ListType.Upgrade:
				{
					return (udEquip.grade < 5 && udEquip.equipForce == Global.MAX_EQUIP_ENCHANT);
				}
			case ListType.Temper:
				{
					return (udEquip.grade == 5 && udEquip.equipForce == Global.MAX_EQUIP_ENCHANT);
				}
			default:
				{
					// An unknown type is logged and then falls through to the final return, so the
					// item is still shown.
					Debug.LogError(_equipListType);
					break;
				}
		}

		return true;
	}

	/// <summary>
	/// Sort Button
	/// </summary>
	private void OnClickSortButton()
	{
		// Slots without an EvriViaHeroSlot component keep their names; the others are renamed from
		// their unit data, then the grid sorts again.
		bool isActivity = false;
		UdUnit udUnit = default(UdUnit);
		GdUnit gdUnit = default(GdUnit);
		EvriViaHeroSlot go = null;

		for (int i = 0; i < _list.Count; ++i)
		{
			go = _list[i].GetComponent<EvriViaHeroSlot>();
			if (go == null)
				continue;
			DataManager.instance.UdUnitInfo.TryGetValue(go.unitSeq, out udUnit);
			gdUnit = DataManager.instance.GdUnitInfo[udUnit.unitId];
			isActivity = (udUnit.unitId == 0 ? false : true);

			_list[i].name = _sortbutton.GetObjName(udUnit, gdUnit, isActivity);
		}

		Reposition();
	}

	/// <summary>
	/// EquipSlot 누르기
	/// </summary>
	private void OnClickEquipSlot(GameObject go, bool isPlaySfx = true)
	{
		// Automatic selection after a sort passes false, so it makes no sound.
		if (isPlaySfx)
		{
			SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
		}

		InventoryItemSlot ctrl = go.GetComponent<InventoryItemSlot>();
		// The old highlight is cleared only when it is on a different slot; clicking the same slot
		// again still fires the callback.
		if (_selectedSlot != null && _selectedSlot != ctrl)
		{
			_selectedSlot.isSelected = false;
			_selectedSlot.Refresh();
		}
		_selectedSlot = ctrl;
		_selectedSlot.isSelected = true;
		_selectedSlot.Refresh();

		if (onClickEquipIcon != null)
		{
			onClickEquipIcon(ctrl.userItemId);
		}
	}

	private InventoryItemSlot _selectedSlot;
}
