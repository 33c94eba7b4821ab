/*
 * Row types for store and town game data and for the player's town records, with helpers that add
 * up town structure bonuses. Town helpers walk the DataManager structure dictionary and count only
 * structures whose sequence also appears in the player's town. Each looks up the ability row by
 * structure id, and an ability id of 0 means there is none. Store rows build their StoreCost
 * lazily on first read.
 */
using System;

public struct GdEquipStore : GdBase, GdStoreBase
{
	public int id { get; set; }
	public int diaCost { get; set; }
	public int chargedDiaCost { get; set; }
	public int goldCost { get; set; }
	public int fsPointCost { get; set; }
	public int itemCostId { get; set; }
	public int itemCost { get; set; }
	public int saleId;
	public int equipGroupId;
	public int nextId;
	public int bonusGroupId;
	public int saleType;
	public int useType;
	public int weaponCount;
	public int bonusCount;
	public int limitedSellCount;
	public float commonRate;
	public float highRate;
	public float heroRate;
	public float legendRate;
	public DateTime startTime;
	public DateTime endTime;
	StoreCost _storeCost;
	/// <summary>
	/// StoreCostType.None marks a StoreCost that has not been built yet, so the first read builds
	/// it from this row.
	/// </summary>
	public StoreCost storeCost {
		get {
			if (_storeCost.costType == StoreCostType.None)
				_storeCost = new StoreCost(this);
			return _storeCost;
		}
	}
}
public class UdTown
{
	public string position;
	public long structureSeq;
	public string endBuildUpTime;
	public string lastGainTime;
	public string sno;

	/// <summary>
	/// Resolved on each read in two steps: structureSeq finds the user structure record, whose
	/// structureId then finds the game-table row.
	/// </summary>
	public int structureId {
		get { return udTownStructure.structureId; }
	}
	public UdTownStructure udTownStructure {
		get { return DataManager.instance.udTownStructureInfo[structureSeq]; }
	}
	public GdTownStructure gdTownStructure {
		get { return DataManager.instance.GdTownStructureInfo[structureId]; }
	}

	/// <summary>
	/// True when any placed structure's id divided by 1000 (integer division) equals 1030. For
	/// example, 1030005 qualifies. Returns false when there is no town data.
	/// </summary>
	public static bool IsGoldMine()
	{
		if (DataManager.instance.UdTownInfo == null)
			return false; 
		foreach (var pair in DataManager.instance.UdTownInfo) {
			if ((pair.Value.structureId / 1000) == 1030)
				return true;
		}
		return false;
	}
}
public struct stTownResource
{
	public int id;
	public float value;
	public stTownResource(int id, float value)
	{
		this.id = id;
		this.value = value;
	}
}
public struct UdTownStructure
{
	public long structureSeq;
	public int structureId;
	public int nextStructureId;
	public string isConstruct;
	public string sno;
	/// <summary>
	/// Inventory size is Global.MAX_USER_EQUIP plus inventoryCount from every placed structure
	/// whose inventoryType is 1. Other non-zero types are logged and add nothing.
	/// </summary>
	public static int GetInvenCount()
	{
		int maxCount = 0;
		foreach (var data in DataManager.instance.udTownStructureInfo) {
			if (!DataManager.instance.UdTownInfo.ContainsKey(data.Key))
				continue;
			GdTownStructureAbility townAbilityData = DataManager.instance.GdTownStructureAbilityInfo[data.Value.structureId];
			if (townAbilityData.id == 0)
				continue;
			if (townAbilityData.inventoryType == 0)
				continue;
			switch (townAbilityData.inventoryType) {
				case 1:
					maxCount += townAbilityData.inventoryCount;
					break;
				default:
					UnityEngine.Debug.LogError(townAbilityData.inventoryType);
					break;
			}
		}
		return Global.MAX_USER_EQUIP + maxCount;
	}
	/// <summary>
	/// Adds up hourPerCount for each production resource type over placed structures that have no
	/// next structure id. For example, two type-2 producers with 5 and 3 give one entry (2, 8).
	/// Entries come back sorted by resource id.
	/// </summary>
	public static System.Collections.Generic.List<stTownResource> GetTownAbility()
	{
		var resList = new System.Collections.Generic.List<stTownResource>();
		var townResList = new System.Collections.Generic.Dictionary<int, float>();
		foreach (var data in DataManager.instance.udTownStructureInfo) {
			if (!DataManager.instance.UdTownInfo.ContainsKey(data.Key))
				continue;
			GdTownStructureAbility townAbilityData = DataManager.instance.GdTownStructureAbilityInfo[data.Value.structureId];
			if (townAbilityData.id == 0)
				continue;
			if (townAbilityData.productionResourceType == 0)
				continue;
			if (data.Value.nextStructureId != 0)
				continue;
			if (!townResList.ContainsKey(townAbilityData.productionResourceType))
				townResList.Add(townAbilityData.productionResourceType, townAbilityData.hourPerCount);
			else
				townResList[townAbilityData.productionResourceType] += townAbilityData.hourPerCount;
		}
		foreach (var data in townResList)
			resList.Add(new stTownResource(data.Key, data.Value));
		resList.Sort((stTownResource a,stTownResource b)=>a.id.CompareTo(b.id));
		return resList;
	}
	/// <summary>
	/// The ref array is always replaced by a new zeroed array of 55 elements, so the caller's
	/// previous values are discarded. Null dictionaries default to the DataManager's current town
	/// data.
	/// </summary>
	public static void GetStatus(int classType, ref double[] ratioStatValue,
		System.Collections.Generic.Dictionary<long, UdTown> udTown = null,
		System.Collections.Generic.Dictionary<long, UdTownStructure> udTownStructure = null)
	{
		ratioStatValue = new double[55];
		if (udTown == null)
			udTown = DataManager.instance.UdTownInfo;
		if (udTownStructure == null)
			udTownStructure = DataManager.instance.udTownStructureInfo;
		foreach (var data in udTownStructure) {
			// check use town
			if (!udTown.ContainsKey(data.Key))
				continue;
			// check status ability
			GdTownStructureAbility townAbilityData = DataManager.instance.GdTownStructureAbilityInfo[data.Value.structureId.ToString()];
			// Structures without an ability row, or whose applyType is not 1, give no stat bonus.
			if (townAbilityData.id == 0)
				continue;
			// A structure with a non-zero nextStructureId is skipped, as the production sum skips
			// it too.
			if (townAbilityData.applyType != 1)
				continue;
			// check next structure
			if (data.Value.nextStructureId != 0)
				continue;
			// && binds tighter than ||, so the bonus applies when the target is this class
			// (applyTarget 1) or all classes (applyTarget 3 with value 99).
			if (townAbilityData.applyTarget == 1 && townAbilityData.targetValue == classType || // class type
				townAbilityData.applyTarget == 3 && townAbilityData.targetValue == 99) { // all
				short[] type = townAbilityData.GetStatType();
				float[] value = townAbilityData.GetStatValue();
				// Stat types and values are read as parallel arrays, indexed together.
				for (int i = 0; i < type.Length; ++i) {
					ratioStatValue = SetStatus(type[i], value[i], ratioStatValue);
				}
			}
		}
	}
	/// <summary>
	/// Adds the value to the slot for the matching stat and returns the same array; unknown types
	/// leave it unchanged.
	/// </summary>
	private static double[] SetStatus(int type, float value, double[] stat)
	{
		switch ((Status)type) {
		case Status.criticalRate:
			stat[(int)CytaTec.StatType.CriticalRate] += value;
			break;
		case Status.criticalDmg:
			stat[(int)CytaTec.StatType.CriticalDamage] += value;
			break;
		case Status.hitRate:
			stat[(int)CytaTec.StatType.HitRating] += value;
			break;
		case Status.atk:
			stat[(int)CytaTec.StatType.AttackPower] += value;
			break;
		case Status.armorPenetration:
			stat[(int)CytaTec.StatType.ArmorPenetration] += value;
			break;
		case Status.spell:
			stat[(int)CytaTec.StatType.SpellPower] += value;
			break;
		case Status.spellPenetration:
			stat[(int)CytaTec.StatType.SpellPenetration] += value;
			break;
		case Status.hp:
			stat[(int)CytaTec.StatType.HP] += value;
			break;
		case Status.dodge:
			stat[(int)CytaTec.StatType.Dodge] += value;
			break;
		case Status.armor:
			stat[(int)CytaTec.StatType.Armor] += value;
			break;
		case Status.resist:
			stat[(int)CytaTec.StatType.Resist] += value;
			break;
		case Status.str:
			stat[(int)CytaTec.StatType.Strength] += value;
			break;
		case Status.dex:
			stat[(int)CytaTec.StatType.Dexterity] += value;
			break;
		case Status.integer:
			stat[(int)CytaTec.StatType.Intelligence] += value;
			break;
		case Status.con:
			stat[(int)CytaTec.StatType.Constitution] += value;
			break;
		default:
			break;
		}
		return stat;
	}
}
public struct UnitStoreList : GdBase, GdStoreBase
{
	public int id { get; set; }
	public int diaCost { get; set; }
	public int chargedDiaCost { get; set; }
	public int goldCost { get; set; }
	public int fsPointCost { get; set; }
	public int itemCostId { get; set; }
	public int itemCost { get; set; }
	public int unitGroupId;
	public int saleType;
	public int unitCount;
	public int bonusCount;
	public DateTime startTime;
	public DateTime endTime;
	StoreCost _storeCost;
	public StoreCost storeCost {
		get {
			if (_storeCost.costType == StoreCostType.None)
				_storeCost = new StoreCost(this);
			return _storeCost;
		}
		private set { _storeCost = value; }
	}
	/// <summary>
	/// Sale fields come from unitData and cost fields from data, so the cost source may differ from
	/// the unit row.
	/// </summary>
	public void Set(GdStoreBase data, GdUnitStore unitData)
	{
		unitGroupId = unitData.unitGroupId;
		saleType = unitData.saleType;
		unitCount = unitData.unitCount;
		bonusCount = unitData.bonusCount;
		startTime = unitData.startTime;
		endTime = unitData.endTime;
		// StoreCost is built from the given cost source, not from this struct, before the cost
		// fields are copied.
		_storeCost = new StoreCost(data);
		id = unitData.id;
		diaCost = data.diaCost;
		chargedDiaCost = data.chargedDiaCost;
		goldCost = data.goldCost;
		fsPointCost = data.fsPointCost;
		itemCostId = data.itemCostId;
		itemCost = data.itemCost;
		storeCost = _storeCost;
	}
}
