/*
 * Fills an equipment detail view for the item whose sequence is set in EquipSeq before InitData.
 * InitData finds the status label pairs once, then looks the item up in the user equipment table
 * and hides the whole view if it is absent. Otherwise four steps run in order over the user and
 * table records: header labels and attack value, name and usable-class sprites, the item icon,
 * then stat rows and special attribute skills. OnUnmountEquip forwards the current sequence to the
 * EvriViaEquipItem UI.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class EvriViaEquipItem_EquipInfo : EvriViaUI
{
	/// <summary>
	/// One status row: a name label and a value label, either of which may be null and is then
	/// skipped.
	/// </summary>
	public struct StatusWidgetGroup
	{
		public UILabel nameLabel;
		public UILabel valueLabel;

		/// <summary>
		/// A value below 1 is shown as a percentage and anything else as a whole number, so 0.25
		/// shows as 25% and 12.6 as 13. Any change below 1, negatives included, is scaled by 100
		/// first; a nonzero change is appended in green, so 0.25 with change 0.5 gives
		/// 25%[00ff00]+50%, while a change of 0 adds nothing.
		/// </summary>
		public void Set(string name, float value, float change)
		{
			Show();

			if (nameLabel != null)
				nameLabel.text = name;

			if (valueLabel != null)
			{
				string valueText = string.Empty;

				if (value < 1.0f)
				{
					valueText = string.Format("{0}%", value * 100);
				}
				else
				{
					valueText = string.Format("{0:0}", value);
				}

				if (change < 1)
					change *= 100;

				if (change != 0)
				{
					if (value < 1.0f)
						valueText = string.Format("{0}[00ff00]+{1:#,##0.##}%", valueText, change);
					else
						valueText = string.Format("{0}[00ff00]+{1:#,##0.##}", valueText, change);
				}

				valueLabel.text = valueText;
			}
		}

		public void Set(string name, string value)
		{
			Show();

			if (nameLabel != null)
				nameLabel.text = name;

			if (valueLabel != null)
				valueLabel.text = value;
		}

		public void Show()
		{
			if (nameLabel != null)
				nameLabel.cachedGameObject.SetActive(true);

			if (valueLabel != null)
				valueLabel.cachedGameObject.SetActive(true);
		}

		public void Hide()
		{
			if (nameLabel != null)
				nameLabel.cachedGameObject.SetActive(false);

			if (valueLabel != null)
				valueLabel.cachedGameObject.SetActive(false);
		}
	}

	public UILabel _labelName;
	public UILabel _labelAtkType;
	public UILabel _labelAtkValue;
	public UILabel _labelAtkSpeed;
	public Transform _parentAtkSpeed;
	public UILabel _labelForceText;
	public UILabel _labelForceValue;
	public GameObject[] _equipSkill;


	private long _equipSeq;
	public long EquipSeq {
		get{ return _equipSeq; }
		set{ _equipSeq = value; }
	}

	private InventoryItemSlot	_iconSlot;
	private StatusWidgetGroup[] _statusGroups;

	private bool _foundWidgets = false;

	public override void InitData()
	{
		base.InitData();

		if (!_foundWidgets)
		{
			_FindWidgets();
		}

		Init();
	}


	/// <summary>
	/// Runs only on the first InitData. Each child of Obj_ItemSubStatus becomes one row in child
	/// order: the child's own label is the name and its Label_Value child is the value, and any
	/// other grandchild name is logged as an error. If Obj_ItemSubStatus is missing the row array
	/// stays empty and no stats are shown.
	/// </summary>
	private void _FindWidgets()
	{
		_foundWidgets = true;

		Transform child = null;
		List<StatusWidgetGroup> statusGroups = new List<StatusWidgetGroup>();

		child = this.transform.Find("Obj_ItemSubStatus");
		if (child != null)
		{
			for (int i = 0; i < child.childCount; ++i)
			{
				Transform statusGroup = child.GetChild(i);

				if (statusGroup != null)
				{
					StatusWidgetGroup statusWidgetGroup = new StatusWidgetGroup();
					statusWidgetGroup.nameLabel = statusGroup.GetComponent<UILabel>();

					foreach (Transform child01 in statusGroup)
					{
						switch (child01.name)
						{
						case "Label_Value":
							statusWidgetGroup.valueLabel = child01.GetComponent<UILabel>();
							break;
						default:
							Debug.LogError(string.Format("Error : {0}", child01.name));
							break;
						}
					}

					statusGroups.Add(statusWidgetGroup);
				}
			}
		}

		_statusGroups = statusGroups.ToArray();
	}

	void Init()
	{
		UdEquip equip = new UdEquip();

		// An unknown sequence hides the view and returns, so none of the steps below run and the
		// previous contents stay hidden.
		if (!DataManager.instance.UdEquipInfo.TryGetValue(_equipSeq, out equip))
		{
			this.Hide();
			return;
		}

		this.Show();
		// The steps run in this order; InitEquipView rewrites the name label that InitMain sets,
		// so its text and grade color are the ones left showing.
		GdEquip gdEquip = DataManager.instance.GdEquipInfo[equip.equipId];
		InitMain(gdEquip, equip);
		InitEquipView(gdEquip, equip);
		InitEquipIcon(equip);
		InitEquipStatus(gdEquip, equip);
	}


	private void InitEquipStatus(GdEquip gdEquip, UdEquip udEquip)
	{
		GdEquipGrade gdGrade = new GdEquipGrade();
		var buffer = new CytaTec.StatBuffer();

		// Only the item's attribute stats go into the buffer; GetStatus turns them into named
		// rows, which fill the status groups in order with no change suffix, and surplus groups
		// are hidden.
		udEquip.AppendAttributeStats(buffer);

		List<DataManager.StatInfo> infos = new List<DataManager.StatInfo>();
		DataManager.instance.GetStatus(buffer, ref infos);

		gdGrade = DataManager.instance.GdEquipGradeInfo[(int)gdEquip.equipGrade];

		//스텟표시
		for (int i = 0; i < _statusGroups.Length; i++)
		{
			if (i < infos.Count)
			{
				_statusGroups[i].Set(infos[i].name, infos[i].value, 0);
			}
			else
			{
				_statusGroups[i].Hide();
			}
		}

		// Two special attribute slots; an id of 0 or less hides the matching _equipSkill entry, so
		// _equipSkill must hold at least two objects.
		int[] equipSpecialAttriIdx = new int[]
		{
			udEquip.special01Id,
			udEquip.special02Id
		};

		UILabel labelSkillName = null;
		UISprite spriteAttributeIcon = null;
		for (int i = 0; i < equipSpecialAttriIdx.Length; ++i)
		{
			_equipSkill[i].transform.gameObject.SetActive((equipSpecialAttriIdx[i] > 0));

			Dictionary<int, EvriViaSkill>	gdSkillTriggerData = Global.skillTriggerData;

			if (equipSpecialAttriIdx[i] > 0)
			{
				EvriViaSkill				skill	= null;
				GdEquipSpecialAttrList	attri	= DataManager.instance.GdEquipSpecialAttrListInfo[equipSpecialAttriIdx[i]];

				if (gdSkillTriggerData != null) {
					// The attribute's skillId is resolved through the global skill trigger table;
					// when that table is null the slot stays active but its name and icon are left
					// as they were.
					if (!gdSkillTriggerData.TryGetValue(attri.skillId, out skill)) {
						Debug.LogError(string.Format("table idx Error! {0}", equipSpecialAttriIdx[i]));
					} else {
						labelSkillName = _equipSkill[i].transform.FindChild("Label_SkillName").GetComponent<UILabel>();
						labelSkillName.text = ((skill == null) ? string.Empty : string.Format("{0}", skill.GetName()));

						spriteAttributeIcon = _equipSkill[i].GetComponent<UISprite>();
						spriteAttributeIcon.spriteName = skill.GetAttributeIconName();

						EvriViaUISkillExplainPopUpHandler explainPopupHandler = _equipSkill[i].GetComponent<EvriViaUISkillExplainPopUpHandler>();
						if (explainPopupHandler != null) {
							explainPopupHandler.Set(attri.skillId, 1);
						}
					}
				}
			}
		}
	}

	private void InitEquipIcon(UdEquip udEquip)
	{
		// The icon is loaded and parented once, and later calls only replace its item.
		if (_iconSlot == null)
		{
			GameObject obj = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
			obj = NGUITools.AddChild(this.gameObject, obj);
			obj.transform.localPosition = new Vector3(-145, 93);
			_iconSlot = obj.GetComponent<InventoryItemSlot>();
			_iconSlot.SetSize(105);
		}

		_iconSlot.SetItem(udEquip);
	}


	private void InitEquipView(GdEquip gdEquip, UdEquip udEquip)
	{
		Transform objAtrri = null;
		Transform sprAtrri = null;
		string labelEquipName = string.Empty;

		// An equipId of 0 falls back to the table name; otherwise the user record's name is used,
		// with the enchant level appended when nonzero, such as name +3.
		if (udEquip.equipId == 0)
		{
			labelEquipName = gdEquip.equipName;
		}
		else
		{
			if (udEquip.equipForce == 0)
				labelEquipName = udEquip.equipName;
			else
				labelEquipName = string.Format("{0} +{1}", udEquip.equipName, udEquip.equipForce);
		}

		Color nameColor = SceneManager.EquipGradeLabelColor(udEquip.grade.ToString());

		_labelName.text = labelEquipName;
		_labelName.color = nameColor;

		objAtrri = base.gameObject.transform.FindChild("Obj_Atrri");
		// Each class entry has a sprite named Sprite_0 plus its id under Obj_Atrri, shown when
		// that class's main or sub weapon type equals this item's type; entries without a sprite
		// are skipped, and the grid is then repositioned around the new visibility.
		for (int i = 0; i < DataManager.instance.GdClassEquipInfo.list.Length; i++)
		{
			sprAtrri = objAtrri.FindChild(string.Format("Sprite_0{0}", DataManager.instance.GdClassEquipInfo.list[i].id));

			if (sprAtrri == null)
				continue;

			if (DataManager.instance.GdClassEquipInfo.list[i].mainWeaponType == gdEquip.equipType || DataManager.instance.GdClassEquipInfo.list[i].subWeaponType == gdEquip.equipType)
				sprAtrri.gameObject.SetActive(true);
			else
				sprAtrri.gameObject.SetActive(false);
		}

		UIGrid grid = objAtrri.GetComponent<UIGrid>();
		grid.Reposition();
		grid.repositionNow = true;
	}

	void InitMain(GdEquip gdEquip, UdEquip udEquip)
	{
		_labelName.text = udEquip.GetName();

		GdEquipGrade gdGrade = DataManager.instance.GdEquipGradeInfo[(int)gdEquip.equipGrade];

		// With no enchant level both force labels are cleared; at or above
		// Global.MAX_EQUIP_ENCHANT the value reads (Max), otherwise the current level over the
		// maximum.
		if (udEquip.equipForce == 0) {
			_labelForceText.text = string.Empty;
			_labelForceValue.text = string.Empty;
		} else {
			_labelForceText.text = LocalizationManager.GT_Etc("86", false);
			_labelForceValue.text = (udEquip.equipForce >= Global.MAX_EQUIP_ENCHANT) ? "(Max)" : string.Format ("({0}/{1})", udEquip.equipForce, Global.MAX_EQUIP_ENCHANT);
		}

		string atkType = string.Empty;
		string atkValue = string.Empty;
		int val = 0;

		// valueType 1 to 4 picks the stat name; any other value leaves the type label empty.
		switch (udEquip.valueType) {
		case 1:
			atkType = LocalizationManager.GT_Etc("st_atk", false);
			break;
		case 2:
			atkType = LocalizationManager.GT_Etc("st_magic", false);
			break;
		case 3:
			atkType = LocalizationManager.GT_Etc("st_armor", false);
			break;
		case 4:
			atkType = LocalizationManager.GT_Etc("st_resist", false);
			break;
		}

		if (_labelAtkType != null)
			_labelAtkType.text = atkType;
		
		if (_labelAtkValue != null) {

			val = udEquip.itemValue;
			atkValue = string.Format ("{0:0}", val);
			// The enchant bonus is itemValue times the grade's forceValueRate over 10000 times the
			// enchant level, so 100 with rate 500 at +3 shows 100[00ff00]+15.
			if(udEquip.equipForce != 0)
				atkValue =  string.Format("{0}[00ff00]+{1:#,##0.##}", val, val * gdGrade.forceValueRate/10000f * udEquip.equipForce);
			
			_labelAtkValue.text = string.Format("{0:0}", atkValue);
		}

		// An attack speed of 0 hides the whole speed row rather than showing zero.
		if (gdEquip.attackSpeed == 0) {
			_parentAtkSpeed.gameObject.SetActive(false);
		} else {

			this._parentAtkSpeed.gameObject.SetActive(true);
			this._labelAtkSpeed.text = (gdEquip.attackSpeed).ToString();
		}
	}

	public void OnUnmountEquip()
	{
		EvriViaUIManager.Inst.GetUI<EvriViaEquipItem>(EvriViaUIManager.Kind.Obj_EquipItem).OnUnmountEquip(_equipSeq);
	}
}
