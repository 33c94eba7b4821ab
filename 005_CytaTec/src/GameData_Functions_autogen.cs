/*
 * Row types for unit and zone game-data tables, some with static lookups that scan the matching
 * DataManager table. The lookups do a linear search over the loaded rows, and instance helpers
 * present numbered columns as arrays or choose one by index. Store and zone rows build some
 * derived values lazily and keep them in private fields.
 */
using System;
using UnityEngine;

public struct GdUnitEvolution : GdBase
{
	public int id { get; set; }
	public int unitId;
	public string evolutionName;
	public int evolutionType;
	public int needGold;
	public int needItem01Id;
	public int needItem01Num;
	public int needItem02Id;
	public int needItem02Num;
	public int needItem03Id;
	public int needItem03Num;
	public int needItem04Id;
	public int needItem04Num;
	public int needItem05Id;
	public int needItem05Num;
	public byte elementType;
	public float evolutionStr;
	public float evolutionDex;
	public float evolutionInt;
	public float evolutionCon;
	public int skill01Id;
	public int skill02Id;
	public int skill03Id;
	public int skill04Id;
	public string objName;
	public float objScale;
	public float objRadius;
	public string effectLancher;
	public string effecAttack;
	public string description;
}
public struct GdUnitGradeCost : GdBase
{
	public int id { get; set; }
	public int classType;
	public int unitGrade;
	public byte nextUnitGrade;
	public int costGold;
	public int allRuneCount;
	public int materialId01;
	public int materialCount01;
	public int materialId02;
	public int materialCount02;
	public int materialId03;
	public int materialCount03;
	public int materialId04;
	public int materialCount04;
	public int materialId05;
	public int materialCount05;
	/// <summary>
	/// Returns the first row that matches both classType and unitGrade. If none matches, the loop
	/// ends on the last row, which is returned. The table needs at least one row, because row 0 is
	/// read first.
	/// </summary>
	public static GdUnitGradeCost GetGdUnitGradeCost(int classType, int unitGrade)
	{
		var gdData = DataManager.instance.GdUnitGradeCostInfo.list[0];
		for (int i = 0; i < DataManager.instance.GdUnitGradeCostInfo.list.Length; i++) {
			gdData = DataManager.instance.GdUnitGradeCostInfo.list[i];
			if (gdData.classType != classType)
				continue;
			if (gdData.unitGrade != unitGrade)
				continue;
			break;
		}
		return gdData;
	}
	/// <summary>
	/// Index i of this array pairs with index i of GetMaterialCount; both always hold five slots,
	/// in column order 01 to 05.
	/// </summary>
	public int[] GetMaterialId()
	{
		int[] retList = { materialId01, materialId02, materialId03, materialId04, materialId05 };
		return retList;
	}
	public int[] GetMaterialCount()
	{
		int[] retList = { materialCount01, materialCount02, materialCount03, materialCount04, materialCount05 };
		return retList;
	}
}
public struct GdUnitGroup : GdBase
{
	public int id { get; set; }
	public int groupId;
	public int unitId;
	public int unitProb;
	public int showType;
}
public struct GdUnitInven : GdBase
{
	public int id { get; set; }
	public int maxCount;
	public int nextId;
	public int diaCost;
	/// <summary>
	/// Highest maxCount across all inventory rows; 0 when the table is empty.
	/// </summary>
	public static int GetMaxCount()
	{
		int _maxCount = 0;
		foreach (var _data in DataManager.instance.GdUnitInvenInfo.list) {
			if (_maxCount < _data.maxCount)
				_maxCount = _data.maxCount;
		}
		return _maxCount;
	}
}
public struct GdUnitLevelExp : GdBase
{
	public int id { get; set; }
	public int nextLevel;
	public long needExp;
	public long needExpSum;
}
public struct GdUnitRune : GdBase
{
	public int id { get; set; }
	public int classType;
	public int gradType;
	public int runeId;
	public int runeCount;
}
public struct GdUnitSell : GdBase
{
	public int id { get; set; }
	public int unitGrade;
	public int sellCost;
	/// <summary>
	/// Returns the sell cost of the first row with this grade, or 0 when no row has it.
	/// </summary>
	public static int GetSellCost(int unitGrade)
	{
		GdUnitSell data = new GdUnitSell();
		for (int i = 0; i < DataManager.instance.GdUnitSellInfo.Count; i++) {
			data = DataManager.instance.GdUnitSellInfo[i];
			if (data.unitGrade == unitGrade)
				return data.sellCost;
		}
		return 0;
	}
}
public struct GdUnitSkillCost : GdBase
{
	public int id { get; set; }
	public int skillLv;
	public int skill01NeedGold;
	public int skill02NeedGold;
	public int skill03NeedGold;
	public int skill04NeedGold;
	public int needSkillBook;
	public int limitLevel;
	static GdUnitSkillCost _maxData = new GdUnitSkillCost();
	/// <summary>
	/// Slot numbers start at 1: idx 1 to 4 select skill01 to skill04 gold, and any other value
	/// gives 0.
	/// </summary>
	public int GetNeedGold(int idx)
	{
		switch (idx) {
			case 1:
				return skill01NeedGold;
			case 2:
				return skill02NeedGold;
			case 3:
				return skill03NeedGold;
			case 4:
				return skill04NeedGold;
			default:
				return 0;
		}
	}
	/// <summary>
	/// When no row qualifies, the empty result has limitLevel 0, and the skill cap is 1.
	/// </summary>
	public static int MaxSkillLevel(int unitLevel)
	{
		var data = MaxGdUnitSkillCost(unitLevel);
		if (data.limitLevel == 0)
			return 1;
		return data.skillLv;
	}
	/// <summary>
	/// Walks rows in table order and stops at the first whose limitLevel is above unitLevel,
	/// returning the row before it. For example, limits 1, 10, 20 and unitLevel 15 give the row
	/// with limit 10. The result is also kept in the shared static `_maxData`.
	/// </summary>
	public static GdUnitSkillCost MaxGdUnitSkillCost(int unitLevel)
	{
		_maxData = new GdUnitSkillCost();
		for (int i = 0; i < DataManager.instance.GdUnitSkillCostInfo.list.Length; i++) {
			if (DataManager.instance.GdUnitSkillCostInfo.list[i].limitLevel > unitLevel)
				break;
			_maxData = DataManager.instance.GdUnitSkillCostInfo.list[i];
		}
		return _maxData;
	}
}
public struct GdUnitStatusValue : GdBase
{
	public int id { get; set; }
	public byte classType;
	public byte statusType;
	public float attackDmg;
	public float armor;
	public float armorPene;
	public float magicDmg;
	public float magicRes;
	public float magicPene;
	public float accuracyRate;
	public float dodge;
	public float critRate;
	public float hp;
}
public struct GdUnitStore : GdBase, GdStoreBase
{
	public int id { get; set; }
	public int diaCost { get; set; }
	public int chargedDiaCost { get; set; }
	public int goldCost { get; set; }
	public int fsPointCost { get; set; }
	public int itemCostId { get; set; }
	public int itemCost { get; set; }
	public int usedType;
	public int unitGroupId;
	public int saleType;
	public int nextId;
	public int gradeRateId;
	public int limitedSellCount;
	public DateTime startTime;
	public DateTime endTime;
	public int unitCount;
	public int bonusCount;
	public int bonusGrade;
	public int bonusGroupId;
	UnitStoreList _unitStoreList;
	/// <summary>
	/// Rebuilds the cached UnitStoreList whenever its id differs from this row's id.
	/// </summary>
	public UnitStoreList GetUnitStoreList()
	{
		if (_unitStoreList.id != id) {
			_unitStoreList = new UnitStoreList();
			_unitStoreList.Set(this, this);
		}
		return _unitStoreList;
	}
	StoreCost _storeCost;
	public StoreCost storeCost {
		get {
			// Built lazily; StoreCostType.None is the value of an unset StoreCost.
			if (_storeCost.costType == StoreCostType.None)
				_storeCost = new StoreCost(this);
			return _storeCost;
		}
	}
}
public struct GdUserRankExp : GdBase
{
	public int id { get; set; }
	public int nextLevel;
	public long needExp;
	public long needExpSum;
}
public struct GdZone : GdBase
{
	public int id { get; set; }
	string _zoneName;
	/// <summary>
	/// The localized name comes first, looked up by the "zone_{id}" key. If that is empty, the name
	/// set from data is used, then an empty string.
	/// </summary>
	public string zoneName {
		get {
			string getname = LocalizationManager.GT_Stage(GetKey(), 0);
			if (String.IsNullOrEmpty(getname))
				getname = _zoneName ?? String.Empty;
			return getname;
		}
		set { _zoneName = value; }
	}
	public int worldSerial;
	public string zoneSerial;
	public int zoneNext;
	public int easyStageId;
	public int normalStageId;
	public int hardStageId;
	public int sHardStageId;
	public string cameraPos;
	public string cameraRot;
	string _key;
	/// <summary>
	/// Camera pose values are stored as strings and parsed into vectors on each call.
	/// </summary>
	public Vector3 GetCameraPos()
	{
		return GlobalFunc.GetInstance().StringToVector3(cameraPos);
	}
	public Vector3 GetCameraRot()
	{
		return GlobalFunc.GetInstance().StringToVector3(cameraRot);
	}
	/// <summary>
	/// The key is built once and cached. For example, id 12 gives "zone_12".
	/// </summary>
	public string GetKey()
	{
		if (String.IsNullOrEmpty(_key))
			_key = String.Format("zone_{0}", id);
		return _key;
	}
}
