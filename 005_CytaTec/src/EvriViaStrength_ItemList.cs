/*
 * Builds the scroll list of materials that can feed an equipment upgrade and tracks which ones the
 * player has picked. InitData fills the grid with owned upgrade items and with every unmounted
 * equipment other than the target, reusing pooled slots. Tabs and the sort button then only change
 * visibility, or rename slots so the grid's name sort reorders them. Clicks and holds go into
 * AddItem and AddEquip, which keep _dicMaterial, the gauge experience, the selected-icon list and
 * the gold display in step, sharing _listMaterial, _nowIcon and _maxCount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EvriViaStrength_ItemList : EvriViaUI 
{
	/// <summary>
	/// Limits how many distinct entries, item kinds plus equipment, _dicMaterial may hold. AddItem
	/// and AddEquip refuse a new key once five are present.
	/// </summary>
	private const int MAX_MATERIAL_COUNT = 5;
	public GameObject _goIcon;
	public Transform _tParent;
	public UIScrollView _scrollView;			// 스크롤뷰
	public GameObject _goSortBtn;
	public UISprite _spriteSprite;

	private long _equipSeq;
	private EvriViaStrength_Gauge _gauge;
	private EvriViaStrength_ItemSelectList _itemSelectList;

	private InventoryItemSlot _nowIcon;
	private int _maxCount;
	/// <summary>
	/// Holds the selected materials, keyed "Item_{id}" for items or "Equip_{seq}" for equipment,
	/// with the picked count. Equipment entries are added with a count of 1 and are only ever
	/// removed, never raised.
	/// </summary>
	private Dictionary<string, int> _dicMaterial = new Dictionary<string, int>();
	/// <summary>
	/// Holds the slots currently placed in the grid, in creation order. Every filter, sort and slot
	/// lookup walks this list.
	/// </summary>
	private List<InventoryItemSlot> _listMaterial = new List<InventoryItemSlot>();
	/// <summary>
	/// Holds hidden slots waiting to be reused by CreateIcon, so rebuilding the list does not
	/// instantiate new objects each time.
	/// </summary>
	private List<InventoryItemSlot> _listMaterialTemp = new List<InventoryItemSlot>();

    /// <summary>
    /// Holds the pointer position recorded when a hold starts. ItemPressRoutine cancels the hold
    /// once the pointer drifts more than one unit from it.
    /// </summary>
    private Vector3 _vPos = Vector3.zero;
	/// <summary>
	/// Holds the handle of the pending long-press tooltip coroutine, so a new press or a release
	/// can stop it.
	/// </summary>
	private Coroutine _routineTooltip = null;

	public string ItemName = "Item_";
	public string ItemText = "Item_{0}";
	public string EquipText = "Equip_{0}";
	/// <summary>
	/// Seconds between repeated AddItem calls while a material is held down.
	/// </summary>
	public float routineTime = 0.1f;

	private bool _isDescending = false;

	#region Function
	public void ClearIcon()
	{
		// Returns every grid slot to the pool by hiding it and moving it into _listMaterialTemp,
		// which leaves _listMaterial empty. The hidden objects stay children of _tParent.
		for (int i = 0; i < _listMaterial.Count; i++)
		{
			_listMaterial[i].gameObject.SetActive(false);
			_listMaterialTemp.Add(_listMaterial[i]);
		}

		_listMaterial.Clear();
	}
	#endregion

	#region Propertys
	public long EquipSeq { get { return _equipSeq; } set { _equipSeq = value; } }
	public EvriViaStrength_Gauge Gauge { get { return _gauge; } set { _gauge = value; } }
	public EvriViaStrength_ItemSelectList ItemSelectList { get { return _itemSelectList; } set { _itemSelectList = value; } }
	// 강화 재료들 (이름, 개수)
	public Dictionary<string, int> DicMaterial { get { return _dicMaterial; } set { _dicMaterial = value; } }
	//-------------------------------------
	public GameObject GetMaterial()
	{
		// Returns the first slot whose item definition is a GoldUpgrade material, or null when the
		// list has none.
		GdItem gdItem;
		GameObject goMaterial = null;
		
		for (int i = 0; i < _listMaterial.Count; i++)
		{
			gdItem = DataManager.instance.GdItemInfo[_listMaterial[i].itemId];
			if (gdItem.itemType == GdDefinesValue.ItemType.GoldUpgrade)
			{
				goMaterial = _listMaterial[i].gameObject;
				break;
			}
		}

		return goMaterial;
	}
	//-------------------------------------
	#endregion
	
	#region Public
	public override void InitData()
	{
		// Rebuilds the list for the equipment in EquipSeq, so that property must be set before
		// this call.
		base.InitData();

		ClearIcon();
		_isDescending = false;
		_spriteSprite.transform.localEulerAngles = Vector3.zero;

		// The handler is assigned rather than added, so repeated inits do not stack handlers. Each
		// click flips the direction and renames the equipment slots.
		UIEventListener.Get(_goSortBtn).onClick = (go) =>
		{
			SoundManager.PlaySFX ("Snd_UI_Button_Click");
			_isDescending = !_isDescending;
			SetEquipGradeSort(_isDescending);
		};

		_dicMaterial.Clear();
        _vPos = Vector3.zero;

        UdEquip udEquip;
		// If the target equipment is missing from the user data, this logs an error and returns
		// with the grid already emptied and nothing rebuilt.
		if (DataManager.instance.UdEquipInfo.TryGetValue(EquipSeq, out udEquip) == false)
		{
			Debug.LogError(string.Format("KeyValue Error! {0}", EquipSeq));
			return;
		}

		string materials = string.Empty;
		// The candidate item ids come from the comma-separated GdItem.UpgradeMaterials. Only ids
		// in that list can become item slots.
		materials = GdItem.UpgradeMaterials;
		SetItemList(materials);
		Reposition();
	}
	//-------------------------------------
	private void Reposition()
	{
		// The grid sorts its children alphabetically by GameObject name, which is why slot names
		// carry the sort key built by GetItemName.
		UIGrid grid = null;
		grid = _tParent.GetComponent<UIGrid>();

		grid.sorting = UIGrid.Sorting.Alphabetic;
		grid.Reposition();
		// Setting repositionNow queues another pass on the grid's next update. That later pass
		// runs the onReposition callback assigned below, which resets the scroll position and
		// allows dragging only when the grid lists more than 15 children.
		grid.repositionNow = true;

		grid.onReposition = () =>
		{
			_scrollView.ResetPosition();
			_scrollView.enabled = grid.GetChildList().Count > 15;
		};
	}
	//-------------------------------------
	public override void Hide()
	{
		base.Hide();
	}
	//-------------------------------------
	private void SetItemList(string materials)
	{
        // Fills the grid with item slots first, then equipment slots. The current tab only decides
        // which slots start visible, so switching tabs later is a visibility change instead of a
        // rebuild.
        string[] materialItems = materials.Split(',');
		bool isItem = false;
		bool isEquip = false;

		EvriViaStrength ui = EvriViaUIManager.Inst.GetUI<EvriViaStrength>(EvriViaUIManager.Kind.Obj_ItemUpgrade);
		switch (ui.NowTab)
		{
			case EvriViaStrength.TAB.ALL:
				isItem = true;
				isEquip = true;
				break;
			case EvriViaStrength.TAB.EQUIP:
				isEquip = true;
				isItem = false;
				break;
			case EvriViaStrength.TAB.MATERIAL:
				isEquip = false;
				isItem = true;
				break;
			// An unknown tab logs an error and leaves both flags false, so every slot starts
			// hidden.
			default:
				Debug.LogError("Error!");
				break;
		}

		for (int i = 0; i < materialItems.Length; i++)
        {
			// Each piece must parse as a long. Convert.ToInt64 throws on an empty or non-numeric
			// piece, such as the one a trailing comma would produce.
			SetMaterialItem(System.Convert.ToInt64(materialItems[i]), isItem);
        }

		GdEquip gdEquip;
		EvriViaStrength.TABEQUIP nowEquipTab = ui.NowEquipTab;
		foreach (var equip in DataManager.instance.UdEquipInfo)
		{
			// Equipment worn by a unit (unitSeq not 0) and the equipment being upgraded are
			// skipped as materials.
			if (equip.Value.unitSeq != 0)
				continue;
			
			if (equip.Value.equipSeq == _equipSeq)
				continue;

			InventoryItemSlot iconTemp = CreateIcon();
			gdEquip = DataManager.instance.GdEquipInfo[equip.Value.equipId];
			if (isEquip)
			{
				switch (nowEquipTab)
				{
					case EvriViaStrength.TABEQUIP.ALL:
						if (iconTemp.gameObject.activeSelf == false)
							iconTemp.gameObject.SetActive(true);
						break;
					case EvriViaStrength.TABEQUIP.MAIN:
						iconTemp.gameObject.SetActive(gdEquip.GetEquipType() == GdDefinesValue.EquipType.Main);
						break;
					case EvriViaStrength.TABEQUIP.SUB:
						iconTemp.gameObject.SetActive(gdEquip.GetEquipType() == GdDefinesValue.EquipType.Bonus);
						break;
					default:
						if (iconTemp.gameObject.activeSelf == false)
							iconTemp.gameObject.SetActive(true);
						break;
				}
			}
			else
				iconTemp.gameObject.SetActive(false);
	        iconTemp.SetItem(equip.Value, false, true);
			// Uses the default grade order at first. SetEquipGradeSort renames the slot later when
			// the direction changes.
			iconTemp.gameObject.name = GetItemName(gdEquip, equip.Value);
			iconTemp.isChecked = false;
	        // The key is copied into a local inside the loop so each closure below captures its
	        // own key. A tap toggles selection through AddEquip, and press or release starts or
	        // cancels the long-press tooltip.
	        long itemValue = equip.Key;
            iconTemp.onClick = () => 
	        {
                // 장비강화
                AddEquip(itemValue);
            };
            iconTemp.onPress = () =>
            {
                OnPressEquipIcon(itemValue, true);
            };

            iconTemp.onRelease = () =>
            {
                OnPressEquipIcon(itemValue, false);
            };
        }
    }

	/// <summary>
	/// Adds a slot only when the id's definition is a GoldUpgrade item and the user data shows a
	/// nonzero count of it. The slot name "Item_{id}" equals the _dicMaterial key AddItem uses. A
	/// tap adds one unit, and a hold repeats additions through ItemPressRoutine.
	/// </summary>
	private void SetMaterialItem(long material, bool isActive)
	{
        InventoryItemSlot iconTemp = null;
		GdItem gdItem = default(GdItem);
		UdItem udItem;
		Transform trnTemp = null;
		gdItem = DataManager.instance.GdItemInfo[material.ToString()];
		if (gdItem.itemType != GdDefinesValue.ItemType.GoldUpgrade)
		{
			return;
		}
		if (DataManager.instance.UdItemInfo.TryGetValue(material, out udItem) == false)
		{
			return;
		}
		
		if (udItem.itemCount != 0)
		{
            iconTemp = CreateIcon();
            if (iconTemp.gameObject.activeSelf == false)
                iconTemp.gameObject.SetActive(true);
            iconTemp.SetItem(gdItem, udItem.itemCount);
            iconTemp.gameObject.name = string.Format(ItemText, material);
            trnTemp = iconTemp.transform.Find("Obj_Icon"); 
            iconTemp.onPress = () =>
            {
                OnPressItemPlus(material, true);
            };

            iconTemp.onRelease = () =>
            {
                OnPressItemPlus(material, false);
            };

            iconTemp.onClick = () =>
            {
                AddItem(material, 1);
            };
			
			// Visibility is applied last, so an item slot is built the same way on any tab and
			// then hidden when the tab shows equipment only.
			iconTemp.gameObject.SetActive(isActive);
        }
	}
    //-------------------------------------
    private InventoryItemSlot CreateIcon()
	{
        // Takes the most recently pooled slot, or instantiates the Obj_AllIcon prefab under
        // _tParent when the pool is empty; the prefab is loaded on first need. Either way the slot
        // is unchecked and appended to _listMaterial.
        GameObject iconTemp = null;
		if (_goIcon == null)
		{
			_goIcon = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
		}

		if (_listMaterialTemp.Count == 0)
		{
            iconTemp = NGUITools.AddChild(_tParent.gameObject, _goIcon);
		}
		else
		{
            iconTemp = _listMaterialTemp[_listMaterialTemp.Count -1].gameObject;
			_listMaterialTemp.RemoveAt(_listMaterialTemp.Count -1);
		}
		
		InventoryItemSlot item = iconTemp.GetComponent<InventoryItemSlot>();
        item.isChecked = false;
        _listMaterial.Add(item);
		return item;
	}
	//-------------------------------------
	private string GetItemName(GdEquip gdEquip, UdEquip udEquip, bool isDescending = false)
	{
		// Builds a name for the alphabetic grid sort from equipType/100, grade, level, itemValue,
		// the full equipType and the Equip_ name. Subtracting from int.MaxValue turns small values
		// into 10-digit numbers that order in reverse: grade 5 gives 2147483642 and grade 3 gives
		// 2147483644, so grade 5 sorts first. With isDescending the raw grade is used, so lower
		// grades come first.
		string itemName = string.Format("{0}_{1}_{2}_{3}_{4}_{5}", gdEquip.equipType / 100
																 , isDescending ? udEquip.grade : (int.MaxValue - udEquip.grade)
																 , (int.MaxValue - udEquip.equipLevel)
																 , (int.MaxValue - udEquip.itemValue)
																 , gdEquip.equipType
																 , string.Format(EquipText, udEquip.equipSeq));

		return itemName;
	}
	//-------------------------------------
	private void SetGold()
	{
		// Pushes the total cost of the current selection to the upgrade window's gold display.
		int gold = GetCost();

		EvriViaStrength strenght = EvriViaUIManager.Inst.GetUI<EvriViaStrength>(EvriViaUIManager.Kind.Obj_ItemUpgrade);
		strenght.SetGold(gold);
	}
	//-------------------------------------
	private int GetCost()
	{
		// Multiplies the count summed over all entries by the rate of the target equipment's
		// current grade. Example: 3 units of one item plus one equipment gives 4, and a rate of
		// 100 makes 400.
		int totalCount = 0;
		foreach (var itemKey in _dicMaterial)
		{
			totalCount += itemKey.Value;
		}

		UdEquip equip = DataManager.instance.UdEquipInfo[_equipSeq];
		GdEquipGrade gdEquipGrade = DataManager.instance.GdEquipGradeInfo[equip.grade];

		int totalCost = gdEquipGrade.forceCostPer1Exp * totalCount;

		return totalCost;
	}
	//-------------------------------------
	private bool AddItem(long itemSeq, int count)
	{
		// Changes one material's selected count by count (+1 or -1). It returns the gauge's
		// result, or false when a check blocks the change, the limit is exceeded or the entry
		// drops to zero. A false result tells ItemPressRoutine to stop repeating.
		string itemName = string.Format(ItemText, itemSeq);
		if (EvriViaUIManager.Inst.GetUI<EvriViaStrength>(EvriViaUIManager.Kind.Obj_ItemUpgrade).IsProgress)
			return false;
		
		// A new kind is refused once five entries exist, but raising a kind that is already
		// selected is still allowed.
		if (count > 0 && _dicMaterial.Count >= MAX_MATERIAL_COUNT && _dicMaterial.ContainsKey(itemName) == false)
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1089"));
			return false;
		}
		
		UdEquip udEquip = DataManager.instance.UdEquipInfo[_equipSeq];
		GdEquipGrade gdEquipGrade = DataManager.instance.GdEquipGradeInfo[udEquip.grade];

		// This is the cost of the selection before this change. Only additions are blocked by
		// gold; removals are not.
		int cost = GetCost();
		if (cost > DataManager.instance.UdUserInfo.userGold && count > 0)
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1006"));
			return false;
		}

		// Refreshes _nowIcon to the grid slot for this id, and _maxCount to the limit used below.
		if (_nowIcon == null)
		{
            FindNowIcon(itemSeq);
        }
        else
        {
            if (itemSeq.ToString() != _nowIcon.name)
            {
                FindNowIcon(itemSeq);
            }
        }

		GdItem gdItem = DataManager.instance.GdItemInfo[itemSeq.ToString()];
		// Experience per unit of this material. The gauge receives itemValue * count, which is
		// negative for removals.
		int itemValue = gdItem.personalValue01;
		bool isCreate = false;
		// 리스트에 추가
		if (_dicMaterial.ContainsKey(itemName) == false)
		{
			// On a first selection, the entry starts at 0 and its selected-list icon is created
			// before the count is applied. isCreate lets a rejected gauge update undo both.
			_dicMaterial.Add(itemName, 0);
			isCreate = true;

			_itemSelectList.CreateIcon(itemName, itemSeq, 1);
		}
		_dicMaterial[itemName] += count;

		// Removing the last unit: the gauge takes back the experience, the slot shows zero in use,
		// and the entry and its icon are dropped. Returning false makes a held minus stop here.
		if (count < 0)
		{
			if (_dicMaterial[itemName] == 0)
			{
				_itemSelectList.AddItem(itemName, _dicMaterial[itemName]);
				bool isValid = _gauge.AddExp(itemValue * count);

				// 실패
				if (isValid == false)
					_dicMaterial[itemName] -= count;

				_nowIcon.SetUseCount(_dicMaterial[itemName], _maxCount);
				if (_nowIcon.Amount == 0)
				{
					_nowIcon.isChecked = true;
				}
				else
				{
					_nowIcon.isChecked = false;
				}
				_dicMaterial.Remove(itemName);
				_itemSelectList.RemoveIcon(itemName);
				_nowIcon.StartFrameEffect();

				SetAnimation();
				SetGold();
				return false;
			}
		}
		else if (_dicMaterial[itemName] > _maxCount)
		{
			// An addition beyond _maxCount is undone at once. Example: with _maxCount 3 and 3
			// selected, +1 gives 4, so the count goes back to 3 and false ends the hold.
			_dicMaterial[itemName] -= count;

			SetAnimation();
			SetGold();
			return false;
		}

		// The general path: additions, and removals that leave units selected, go through the
		// gauge here.
		bool successValue = _gauge.AddExp(itemValue * count);

		if (successValue == false)		// 실패했다면 원래 개수로
		{
			// Example: a first unit of a new kind that the gauge rejects goes 0 to 1 and back to
			// 0, so the entry and the icon created above are both removed.
			_dicMaterial[itemName] -= count;

			if (_dicMaterial[itemName] == 0)
			{
				_dicMaterial.Remove(itemName);
			}

			if (isCreate)
			{
				_itemSelectList.RemoveIcon(itemName);
			}
		}

		if (_dicMaterial.ContainsKey(itemName))
		{
			_itemSelectList.AddItem(itemName, _dicMaterial[itemName]);
			_itemSelectList.StartFrameEffect();
			
			// The grid slot shows the selected count against _maxCount, and it is marked checked
			// when its Amount reaches zero.
			_nowIcon.SetUseCount(_dicMaterial[itemName], _maxCount);
			if (_nowIcon.Amount == 0)
			{
				_nowIcon.isChecked = true;
			}
			else
			{
				_nowIcon.isChecked = false;
			}
		}

		_nowIcon.StartFrameEffect();
		SetAnimation();
		SetGold();

		return successValue;
	}
	//-------------------------------------
	private void AddEquip(long equipSeq, int value = 1)
	{
		// Toggles one equipment in or out of the selection. A selected one is removed and its
		// experience taken back. An unselected one is added only if gold covers the current
		// selection, fewer than five entries exist and its slot is not already checked. A value of
		// -1 comes only from the selected list's click, which skips the five-entry check.
		if (EvriViaUIManager.Inst.GetUI<EvriViaStrength>(EvriViaUIManager.Kind.Obj_ItemUpgrade).IsProgress)
			return;

		UdEquip udEquip = DataManager.instance.UdEquipInfo[equipSeq];
		GdEquip gdEquip = DataManager.instance.GdEquipInfo[udEquip.equipId];

		int cost = GetCost();
		string itemName = string.Format(EquipText, udEquip.equipSeq);
		int gradeIndex = gdEquip.equipGrade;
		GdEquipGrade gdEquipGrade = DataManager.instance.GdEquipGradeInfo[gradeIndex];
		// Experience comes from the grade row of the definition's equipGrade, while GetCost uses
		// the user equipment's own grade.
		int itemValue = gdEquipGrade.materialExp;

		FindNowIcon(equipSeq, false);
		if (_dicMaterial.ContainsKey(itemName))
		{
			bool success = _gauge.AddExp(itemValue * -1);
			_dicMaterial.Remove(itemName);
			_itemSelectList.RemoveIcon(itemName);
			if (_nowIcon != null)
			{
				_nowIcon.isChecked = false;
			}
		}
		else
		{
			if (cost > DataManager.instance.UdUserInfo.userGold)
			{
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1006"));
				return;
			}

			if (value == 1 && _dicMaterial.Count >= MAX_MATERIAL_COUNT)
			{
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1089"));
				return;
			}

			if (_nowIcon.isChecked)
			{
				return;
			}

			// The entry, the check mark and the selected-list icon are added only when the gauge
			// accepts the experience. On refusal, only the gold display refreshes.
			bool success = _gauge.AddExp(itemValue);
			if (success)
			{
				_itemSelectList.CreateEquipIcon(itemName, equipSeq, 1);
				_nowIcon.isChecked = true;
				_dicMaterial.Add(itemName, 1);
			}
		}

		SetGold();
		SetAnimation();
	}
	//-------------------------------------
    private void FindNowIcon(long itemSeq, bool isItem = true)
	{
        // Scans every slot and keeps the last match in _nowIcon: item slots match on itemId and
        // equipment slots on userItemId. If nothing matches, _nowIcon keeps its previous slot.
        // _maxCount is set from SceneManager.CheckItemOwnToInt in either case.
        Transform trnTemp = null;
        string itemJudge = string.Empty;
		long judgeValue = 0;
		if (isItem)
		{
			itemJudge = string.Format(ItemText, itemSeq);
			judgeValue = itemSeq;
		}
		else
		{
			UdEquip udEquip = DataManager.instance.UdEquipInfo[itemSeq];
			GdEquip gdEquip = DataManager.instance.GdEquipInfo[udEquip.equipId];
			itemJudge = string.Format("{0}_{1}", EquipText, udEquip.equipSeq);
			judgeValue = udEquip.equipSeq;
		}
        InventoryItemSlot invenItem = null;

		for (int i = 0; i < _listMaterial.Count; i++)
		{
            invenItem = _listMaterial[i];
            switch (invenItem.itemType)
            {
                case InventoryItemSlot.ItemType.Item:
                    if (invenItem.itemId == judgeValue)
                    {
						_nowIcon = invenItem;
						continue;
					}
					continue;
				case InventoryItemSlot.ItemType.Equip:
					break;
				default:
					continue;
            }
			if (invenItem.userItemId == judgeValue)
			{
				_nowIcon = invenItem;
			}
			else
			{
				continue;
			}
		}

		_maxCount = SceneManager.CheckItemOwnToInt(itemSeq);
    }
	//-------------------------------------
	private void SetAnimation()
	{
		Debug.Log("SetAnimation");
	}
	//-------------------------------------
	public void SetTab(EvriViaStrength.TAB tab)
	{
		// Shows all slots, only equipment or only items, then re-sorts. Slots are only shown or
		// hidden here, never rebuilt.
		switch(tab)
		{
			case EvriViaStrength.TAB.ALL:
				for (int i = 0; i < _listMaterial.Count; i++)
				{
					_listMaterial[i].gameObject.SetActive(true);
				}
				break;
			case EvriViaStrength.TAB.EQUIP:
				for (int i = 0; i < _listMaterial.Count; i++)
				{
					_listMaterial[i].gameObject.SetActive(_listMaterial[i].itemType == InventoryItemSlot.ItemType.Equip);
				}
				break;
			case EvriViaStrength.TAB.MATERIAL:
				for (int i = 0; i < _listMaterial.Count; i++)
				{
					_listMaterial[i].gameObject.SetActive(_listMaterial[i].itemType == InventoryItemSlot.ItemType.Item);
				}
				break;
		}

		Reposition();
	}
	//-------------------------------------
	public void SetEquipTab(EvriViaStrength.TABEQUIP tab)
	{
		// ALL shows equipment and hides item slots. MAIN and SUB only touch equipment slots and
		// leave item slots as they were.
		GdEquip gdEquip;
		switch (tab)
		{
			case EvriViaStrength.TABEQUIP.ALL:
				for (int i = 0; i < _listMaterial.Count; i++)
				{
					_listMaterial[i].gameObject.SetActive(_listMaterial[i].itemType == InventoryItemSlot.ItemType.Equip);
				}
				break;
			case EvriViaStrength.TABEQUIP.MAIN:
				for (int i = 0; i < _listMaterial.Count; i++)
				{
					if (_listMaterial[i].itemType != InventoryItemSlot.ItemType.Equip)
						continue;

					gdEquip = DataManager.instance.GdEquipInfo[_listMaterial[i].itemId];
					_listMaterial[i].gameObject.SetActive(gdEquip.GetEquipType() == GdDefinesValue.EquipType.Main);
				}
				break;
			case EvriViaStrength.TABEQUIP.SUB:
				for (int i = 0; i < _listMaterial.Count; i++)
				{
					if (_listMaterial[i].itemType != InventoryItemSlot.ItemType.Equip)
						continue;

					gdEquip = DataManager.instance.GdEquipInfo[_listMaterial[i].itemId];
					_listMaterial[i].gameObject.SetActive(gdEquip.GetEquipType() == GdDefinesValue.EquipType.Bonus);
				}
				break;
		}

		Reposition();
	}
	//-------------------------------------
	public void SetEquipGradeSort(bool isDescending)
	{
		// Turns the arrow sprite 180 degrees around z when descending. It then renames each
		// equipment slot with the matching grade order, so Reposition's name sort reorders them
		// while item slots keep their names.
		_spriteSprite.transform.localEulerAngles = isDescending ? Vector3.forward * 180.0f : Vector3.zero;

		GdEquip gdEquip;
		UdEquip udEquip;
		for (int i = 0; i < _listMaterial.Count; i++)
		{
			if (_listMaterial[i].itemType != InventoryItemSlot.ItemType.Equip)
				continue;

			gdEquip = DataManager.instance.GdEquipInfo[_listMaterial[i].itemId];
			udEquip = DataManager.instance.UdEquipInfo[_listMaterial[i].userItemId];

			_listMaterial[i].gameObject.name = GetItemName(gdEquip, udEquip, isDescending);
		}

		Reposition();
	}
	//-------------------------------------
	private void OnPressItemPlus(long seq, bool isPress)
    {
        // A press records the pointer and starts the +1 hold routine. A release stops every
        // coroutine on this component, which also cancels a pending tooltip.
        if (isPress)
        {
            _vPos = Input.mousePosition;
            StartCoroutine(ItemPressRoutine(seq, 1));
        }
        else
        {
            StopAllCoroutines();
            _vPos = Vector3.zero;
        }
    }
    //-------------------------------------
    private void OnPressEquipIcon(long equipSeq, bool isPress)
    {
        // Any press or release first cancels a pending tooltip, and only a press starts a new
        // wait, so releasing before the delay shows nothing.
        if (_routineTooltip != null)
        {
            StopCoroutine(_routineTooltip);
            _routineTooltip = null;
        }

        if (isPress)
        {
            _routineTooltip = StartCoroutine(OutputTooltip(equipSeq));
        }
    }
    //-------------------------------------
    IEnumerator OutputTooltip(long equipSeq)
    {
        // Opens the equipment info panel after a 0.5 second hold. While touching, the first touch
        // is used instead of the mouse. If the pointer moves more than one unit from where the
        // press began, the coroutine ends without showing anything.
        Vector3 vTemp = Input.mousePosition;
        Vector3 vPos = Vector3.zero;
        float ftime = 0; 
        while (true)
        {
			ftime += Time.deltaTime;
            vPos = Input.mousePosition;

            if (Input.touchCount > 0)
			{
				vPos = (Vector3)(Input.GetTouch (0)).position;
			}

			// The time check runs before the movement check, so the frame that reaches 0.5 seconds
			// opens the panel even if the pointer moved during that frame.
			if (ftime >= 0.5f)
				break;
			
			if (Vector3.Distance(vTemp, vPos) > 1.0f)
				yield break;

			yield return null;
        }

        UdEquip udEquip;
        if (DataManager.instance.UdEquipInfo.TryGetValue(equipSeq, out udEquip) == false)
        {
            Debug.LogError("KeyValue Error!");
            yield break;
        }

        GdEquip gdEquip = DataManager.instance.GdEquipInfo[udEquip.equipId];

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Panel_Center, true);
        EvriViaPanelCenter ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center) as EvriViaPanelCenter;
        // Hides the other center sub-panels before showing the equipment info panel. The last
        // InitVariables argument depends on whether the equipment is mounted on a unit.
        ui.AllHide();

        EvriViaPanelHeroEquipInfo equipInfo = ui.ShowSubPanel(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO, true) as EvriViaPanelHeroEquipInfo;
        equipInfo.NowBtnType = EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_03;
        equipInfo.InitVariables(gdEquip.id, udEquip.equipSeq, 0, true, false, false, 0, 0, true, 
            DataManager.instance.UdEquipInfo[udEquip.equipSeq].unitSeq == 0 ? "601" : "604");
        equipInfo.InitData();
    }
	//-------------------------------------
	public void OnPressItemMinus(long itemSeq)
    {
        // Called from the selected list; starts the same hold routine with -1.
        _vPos = Input.mousePosition;
        StartCoroutine(ItemPressRoutine(itemSeq, -1));
    }
	//-------------------------------------
    public void OnReleaseItemMinus(long key)
    {
        // Stops every coroutine on this component, including a pending tooltip.
        StopAllCoroutines();
    }
	//-------------------------------------
    public void OnClickItemMinus(long itemSeq)
    {
        // A single tap on a selected item removes one unit through AddItem.
        AddItem(itemSeq, -1);
    }
	//-------------------------------------
	public void OnClickEquipMinus(long itemSeq)
	{
		// With the equipment selected, -1 reaches AddEquip's removal branch.
		AddEquip(itemSeq, -1);
	}
	//-------------------------------------
	IEnumerator ItemPressRoutine(long itemSeq, int value)
    {
        // First requires a steady 0.5 second press, quitting if the mouse moves over one unit from
        // _vPos. It then calls AddItem every routineTime seconds until AddItem returns false.
        // Example: with routineTime 0.1, a 1 second hold gives a first step at about 0.5 seconds
        // and about five more before release.
        float fTime = 0f;
        float onTime = 0.5f;
        while (true)
        {
            fTime += Time.deltaTime;
            var dist = Vector3.Distance(Input.mousePosition, _vPos);

            if (dist > 1.0f)
            {
                yield break;
            }
            if (fTime >= onTime)
            {
                break;
            }
            yield return null;
        }

        bool isAdd = false;
		while (true)
		{
			isAdd = AddItem(itemSeq, value);

            if (isAdd == false)
            {
                _vPos = Vector3.zero;
                yield break;
            }
            else
            {
                yield return new WaitForSeconds(routineTime);
            }
        }
    }
	#endregion
}
