/*
 * Shows a unit's detail screen for the sequence in UnitSeq: derived stats, a hero portrait, and
 * four equipment slots whose selected item appears in the embedded EvriViaEquipItem_EquipInfo.
 * InitData reads the unit, fills stats, portrait and slots in that order, then reselects the last
 * chosen slot or the first one without switching tabs. Clicking a slot later also tells the
 * EvriViaEquipItem UI to open its main tab at index 1 with the slot's index, and locked accessory
 * slots answer with a message popup.
 */
using UnityEngine;
using System;

public class EvriViaEquipItem_Info : EvriViaUI
{
	public EvriViaEquipItem_EquipInfo _equipInfo;
	public EvriViaHeroSlot _heroSlot;
	public UILabel[] _labelValue;
	public InventoryItemSlot[] _equipSlot;
	public GameObject[] _goEquipLock;
	public UILabel _labelAtkText;
	public UILabel _labelPenetration;

	private long _unitSeq;
	public long UnitSeq
	{
		get { return _unitSeq; }
		set { _unitSeq = value; }
	}


	private InventoryItemSlot _nowEquipSlot;

	public override void InitData()
	{
		base.InitData();

		Init();
	}

	void Init()
	{
		UdUnit	udUnit = DataManager.instance.UdUnitInfo[_unitSeq];
		GdUnit	gdUnit = udUnit.gdUnit;

		InitStat(udUnit, gdUnit);
		InitHeroSlot(udUnit);
		InitEquipInfo(udUnit, gdUnit);

		// Passing false keeps the owning UI on its current tab during a refresh; _nowEquipSlot
		// survives between InitData calls, so the previous selection is kept.
		OnClickItemslot((_nowEquipSlot == null) ? _equipSlot[0] : _nowEquipSlot, false);
	}

	private void InitEquipInfo(UdUnit udUnit, GdUnit gdUnit)
	{
		int[] defaultWeapon = gdUnit.GetDefaultWepon();
		Transform tfParent = null;

		// Slot types 1 to 4 map to array indexes 0 to 3. A filled slot handles its own click and
		// disables its parent's collider; an empty one is hidden and its parent's collider takes
		// the click instead, so both cases select the same slot.
		for (int i = 1; i <= 4; i++)
		{
			int index = i - 1;
			UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit(udUnit.unitSeq, (UdEquipDummyType)((byte)i));

			// The lookup rebinds udEquip to the stored record; a failed lookup makes the slot
			// count as empty.
			if (DataManager.instance.UdEquipInfo.TryGetValue(udEquip.equipSeq, out udEquip))
			{
				InventoryItemSlot slot = _equipSlot[index];
				slot.gameObject.SetActive(true);
				slot.SetItem(udEquip);
				slot.onClick = () =>
				{
					OnClickItemslot(slot);
				};
				tfParent = slot.transform.parent;
				tfParent.GetComponent<BoxCollider>().enabled = false;
				UIEventListener.Get(tfParent.gameObject).onClick = null;
			}
			else
			{
				InventoryItemSlot slot = _equipSlot[index];
				slot.gameObject.SetActive(false);
				slot.onClick = null;
				tfParent = slot.transform.parent;
				tfParent.GetComponent<BoxCollider>().enabled = true;
				UIEventListener.Get(tfParent.gameObject).onClick = (GameObject go) =>
				{
					OnClickItemslot(slot);
				};
			}
		}

		// Grade gates hide locked accessory slots; unlocked ones keep the visibility set above.
		// The higher threshold unlocks both accessory slots, the lower only slot index 2.
		bool hasAcc1 = _equipSlot[2].gameObject.activeSelf;
		bool hasAcc2 = _equipSlot[3].gameObject.activeSelf;
		if (udUnit.unitGrade >= Global.UNIT_ACC_OPEN_GRADE[1]){
			_equipSlot[2].gameObject.SetActive(hasAcc1);
			_equipSlot[3].gameObject.SetActive(hasAcc2);
			_goEquipLock[0].SetActive(false);
			_goEquipLock[1].SetActive(false);
		}else if (udUnit.unitGrade >= Global.UNIT_ACC_OPEN_GRADE[0]){
			_equipSlot[2].gameObject.SetActive(hasAcc1);
			_equipSlot[3].gameObject.SetActive(false);
			_goEquipLock[0].SetActive(false);
			_goEquipLock[1].SetActive(true);
		}else{
			_equipSlot[2].gameObject.SetActive(false);
			_equipSlot[3].gameObject.SetActive(false);
			_goEquipLock[0].SetActive(true);
			_goEquipLock[1].SetActive(true);
		}

		// Lock buttons pass 1 or 2 so each shows its own accessory slot message.
		if ( _goEquipLock[0] != null )
			UIEventListener.Get( _goEquipLock[0] ).onClick = (GameObject go) =>{ _OnClickLockButton( 1 ); };

		if ( _goEquipLock[1] != null )
			UIEventListener.Get( _goEquipLock[1] ).onClick = (GameObject go) =>{ _OnClickLockButton( 2 ); };
	}

	private void InitHeroSlot(UdUnit udUnit)
	{
		// The portrait is loaded once at a fixed position and 0.8 scale, then pointed at the unit
		// on each call.
		if (_heroSlot == null)
		{
			GameObject heroSlotResource = null;
			heroSlotResource = Resources.Load("UI/Icon/Obj_HeroSlot_L") as GameObject;
			heroSlotResource = NGUITools.AddChild(this.gameObject, heroSlotResource);
			heroSlotResource.transform.localPosition = new Vector3(-223, 252);
			heroSlotResource.transform.localScale = Vector3.one * 0.8f;
			heroSlotResource.name = "HeroSlot";
			_heroSlot = heroSlotResource.GetComponent<EvriViaHeroSlot>();
		}

		_heroSlot.Set(udUnit.unitSeq);
	}

	private void InitStat(UdUnit udUnit, GdUnit gdUnit)
	{
		CytaTec.StatBuffer outputs = null;

		// Percent stats arrive as fractions and are multiplied by 100, so a critical rate of 0.125
		// shows 12.5%.
		CytaTec.StatInfo status = udUnit.GetStatInfo(true, true);
		outputs = status.outputs;

		_labelValue[0].text = outputs[CytaTec.StatType.HP].ToString("N0");
		_labelValue[2].text = outputs[CytaTec.StatType.Armor].ToString("N0");
		_labelValue[3].text = outputs[CytaTec.StatType.Resist].ToString("N0");
		_labelValue[4].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.HitRating] * 100);
		_labelValue[5].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.Dodge] * 100);
		_labelValue[6].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.CriticalRate] * 100);
		_labelValue[7].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.CriticalDamage] * 100);
		_labelValue[8].text = outputs[CytaTec.StatType.Strength].ToString("N0");
		_labelValue[9].text = outputs[CytaTec.StatType.Dexterity].ToString("N0");
		_labelValue[10].text = outputs[CytaTec.StatType.Intelligence].ToString("N0");
		_labelValue[11].text = outputs[CytaTec.StatType.Constitution].ToString("N0");

		int classType = gdUnit.classType;

		// Class types 5 and 6 show spell power and spell penetration in labels 1 and 12; every
		// other class shows attack power and armor penetration there.
		if (classType == 5 || classType == 6)
		{
			_labelAtkText.text = LocalizationManager.GT_Etc("st_magic", false);
			_labelPenetration.text = LocalizationManager.GT_Etc("st_magic_penetration", false);
			_labelValue[1].text = outputs[CytaTec.StatType.SpellPower].ToString("N0");
			_labelValue[12].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.SpellPenetration] * 100);
		}
		else
		{
			_labelAtkText.text = LocalizationManager.GT_Etc("st_atk", false);
			_labelPenetration.text = LocalizationManager.GT_Etc("st_armor_penetration", false);
			_labelValue[1].text = outputs[CytaTec.StatType.AttackPower].ToString("N0");
			_labelValue[12].text = string.Format("{0:#,##0.##}%", outputs[CytaTec.StatType.ArmorPenetration] * 100);
		}
	}


	private void OnClickItemslot(InventoryItemSlot itemSlot, bool isMoveTab = true)
	{
		// The slot's parent carries the UIToggle, which is switched on with notification.
		UIToggle toggle = itemSlot.transform.parent.GetComponent<UIToggle>();
		toggle.Set(true, true);


		int rightTabIndex = 0;
		// A slot not found in _equipSlot leaves the tab index at 0.
		for (int i = 0; i < _equipSlot.Length; ++i)
		{
			if (_equipSlot[i] == itemSlot)
			{
				rightTabIndex = i;
				break;
			}
		}

		_nowEquipSlot = itemSlot;

		// An empty slot is inactive, so choosing it hides the item detail view instead of loading
		// an item.
		_equipInfo.gameObject.SetActive(itemSlot.gameObject.activeSelf);

		if (_equipInfo.gameObject.activeSelf)
		{
			_equipInfo.EquipSeq = itemSlot.userItemId;
			_equipInfo.InitData();
		}

		if (isMoveTab)
		{
			EvriViaEquipItem	ui		= EvriViaUIManager.Inst.GetUI<EvriViaEquipItem>(EvriViaUIManager.Kind.Obj_EquipItem);
			ui.OnClickMainTab(ui._toggleMainTab[1].gameObject, false, rightTabIndex);
		}
	}
	private void _OnClickLockButton(int lockIdx)
	{
		SoundManager.PlaySFX("Snd_UI_Select_Item");

		if ( lockIdx.Equals(1) )
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc( "unit_popup_accslot1_error", false ));
		else if ( lockIdx.Equals(2) )
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc( "unit_popup_accslot2_error", false ));
	}
}
