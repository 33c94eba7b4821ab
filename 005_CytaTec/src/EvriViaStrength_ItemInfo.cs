/*
 * Fills an equipment item's panel with its grade-coloured name and enhancement level, its main
 * stat name and value, and the bonus that enhancement adds now and at a previewed level. InitData
 * looks the item up in DataManager by EquipSeq, so EquipSeq must be set before it runs.
 * SetStengthStatus later recomputes only the after-upgrade bonus.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaStrength_ItemInfo : EvriViaUI {

	public UILabel _labelItemName;
	public UILabel _labelPowerName;
	public UILabel _labelPowerName2;
	public UILabel _labelBeforePower;
	public UILabel _labelBeforeUpgrade;
	public UILabel _labelAfterPower;
	public UILabel _labelAfterUpgrade;
	public UILabel _labelUpgradeLevelText;

	/// <summary>
	/// 스텟
	/// </summary>
	public GameObject _goStatus;


	private long	_equipSeq;
	public long EquipSeq
	{
		get{
			return _equipSeq;
		}
		
		set{
			_equipSeq = value;
		}
	}


	public override void InitData()
	{
		base.InitData();

		_labelUpgradeLevelText.text = string.Format("{0}{1}", LocalizationManager.GT_Etc("86"), LocalizationManager.GT_Etc("st_level"));
		_labelBeforeUpgrade.text = string.Empty;
		_labelAfterUpgrade.text = string.Empty;

		UdEquip udEquipData;
		

		// An unknown sequence logs an error and leaves the labels as they were just reset.
		if(!DataManager.instance.UdEquipInfo.TryGetValue(_equipSeq, out udEquipData)) {
			Debug.LogError("Keyvalue Error!!");
			return ;
		}

		GdEquip gdEquip = udEquipData.CallItemEquipData;
		
		string equipName = string.Empty;

		// 아이템 이름.
		_labelItemName.color = Color.white;
		string equpGradeColor = SceneManager.GetEquipGradeColor(udEquipData.grade.ToString());
		if(udEquipData.equipForce > 0)
		{
			// NGUI colour tags: the grade colour opens the name, [-] closes it, and a positive
			// force is appended in cyan, e.g. the name followed by +3.
			equipName = string.Format("{0}{1}[-][00ffff]+{2}[-]", equpGradeColor, udEquipData.equipName, udEquipData.equipForce);
		}
		else
		{
			equipName = string.Format("{0}{1}[-]", equpGradeColor, udEquipData.equipName);
		}

		_labelItemName.text = equipName;
		

		CytaTec.StatBuffer buffer = new CytaTec.StatBuffer();
		// 장비 보유 스탯 설정.
		udEquipData.AppendStats(buffer);
		List<DataManager.StatInfo> ownStat = new List<DataManager.StatInfo>();
		DataManager.instance.GetStatus(buffer, ref ownStat);

		// 장비 기본 능력 칸.		
		SetEquipMainStat(udEquipData, gdEquip);
	}

	void SetEquipMainStat(UdEquip udEquip, GdEquip gdEquip)
	{
		string equipPowerName = string.Empty;
		// Only the four weapon and armour types get a stat name; any other type leaves both name
		// labels empty.
		switch(udEquip.valueType)
		{
			case (int)ItemEquip.ItemType.Sword :equipPowerName = LocalizationManager.GT_Etc("st_atk"); break; // 무기는 물리공격력
			case (int)ItemEquip.ItemType.Magic :equipPowerName = LocalizationManager.GT_Etc("st_magic"); break;// 마법무기는 마법공격력
			case (int)ItemEquip.ItemType.Armor :equipPowerName = LocalizationManager.GT_Etc("st_armor"); break; //  방어구는 방어력
			case (int)ItemEquip.ItemType.MagicArmor :equipPowerName = LocalizationManager.GT_Etc("st_resist"); break; // 방어구는 (마법방어력) 마법에 대한 방어력
		}


		_labelBeforePower.text = udEquip.itemValue.ToString("N0");
		_labelAfterPower.text = udEquip.itemValue.ToString("N0");
		_labelPowerName.text = equipPowerName;
		_labelPowerName2.text = equipPowerName;
		
		if(udEquip.equipForce == 0)
		{
			_labelBeforeUpgrade.text = string.Empty;
		}
		else
		{
			GdEquipGrade grade = DataManager.instance.GdEquipGradeInfo[(int)gdEquip.equipGrade];
		 	// The bonus is itemValue times forceValueRate/10000 times force: value 1000, rate 500
		 	// and force 3 give 1000 × 0.05 × 3 = 150, shown as +150 with thousands separators and
		 	// at most two decimals.
		 	_labelBeforeUpgrade.text = string.Format("+{0:#,##0.##}", 
					(float)udEquip.itemValue * (((float)grade.forceValueRate / 10000) * (float)udEquip.equipForce));
		}


		// Until a preview level is set, the after-upgrade bonus equals the current one.
		_labelAfterUpgrade.text = _labelBeforeUpgrade.text;
	}

	public void SetStengthStatus(int normalForce, int forceLv)
	{
		int lenth = forceLv - normalForce;
		Transform tempTr = null;
		Transform tempBeforTr = null;
		UILabel tempUILable = null;

		// A preview level that is not above the current force shows no gain, so the after-upgrade
		// bonus copies the before bonus.
		if (lenth <= 0)
		{
			_labelAfterUpgrade.text = _labelBeforeUpgrade.text;
			return;
		}

		UdEquip udEquipData;
		
		if(!DataManager.instance.UdEquipInfo.TryGetValue(_equipSeq, out udEquipData)) {
			Debug.LogError("Keyvalue Error!!");
			return ;
		}

		GdEquip gdEquip = udEquipData.CallItemEquipData;
		GdEquipGrade grade = DataManager.instance.GdEquipGradeInfo[(int)gdEquip.equipGrade];

		// Same formula as the current bonus, but the previewed level forceLv is the multiplier.
		float percent = (((float)grade.forceValueRate / 10000) * (float)forceLv);

		_labelAfterUpgrade.text = string.Format("+{0:#,##0.##}", 
		                                        (float)udEquipData.itemValue * percent);
	}

}
