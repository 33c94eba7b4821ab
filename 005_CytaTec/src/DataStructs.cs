/*
 * Defines value-type data records, most of which implement GdBase with an int id and are read from
 * tables reached through DataManager.instance. Many of the text properties ask LocalizationManager
 * first, then fall back to a stored field, then to an empty string. Several records build derived
 * data lazily from other tables. Monster groups resolve their NPC records, NPCs turn level-scaled
 * table values into a CytaTec.StatInfo, mission periods flatten numbered slots into a list, and
 * quests map wave ids to rounds. Because these caches sit in struct fields, each one is filled on
 * whichever copy runs the getter.
 */
using System;
using System.Collections.Generic;

#region GD Data struct

public struct GdFriendUnit : GdBase
{
	#region inherited

	public int id { get; set; }

	#endregion

	public string name;
	public int unitId;
	public int evolutionId;
	public string unitName;
	public int unitGrade;
	public int unitLevel;
	public int unitEnchant;
	public byte elementType;
	public int unitStr;
	public int unitDex;
	public int unitInt;
	public int unitCon;
	public int skill01Lv;
	public int skill02Lv;
	public int skill03Lv;
	public int skill04Lv;
	public int unitExp;
	public int unitEnchantGauge;

	/// <summary>
	/// Copies the unit fields one for one into a new UdUnit, but stores the record id negated as
	/// unitSeq, so id 25 becomes unitSeq -25. The name field is not carried over.
	/// </summary>
	public static implicit operator UdUnit(GdFriendUnit unit)
	{
		return new UdUnit()
		{
			unitSeq = -unit.id,
			unitId = unit.unitId,
			evolutionId = unit.evolutionId,
			unitName = unit.unitName,
			unitGrade = unit.unitGrade,
			unitLevel = unit.unitLevel,
			unitEnchant = unit.unitEnchant,
			unitEnchantGauge = unit.unitEnchantGauge,
			unitStr = unit.unitStr,
			unitDex = unit.unitDex,
			unitInt = unit.unitInt,
			unitCon = unit.unitCon,
			skill01Lv = unit.skill01Lv,
			skill02Lv = unit.skill02Lv,
			skill03Lv = unit.skill03Lv,
			skill04Lv = unit.skill04Lv,
			unitExp = unit.unitExp,
			elementType = unit.elementType,
		};
	}
}
public struct GdIntrusion : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion
    public int intrusionPoint;
    public int dungeonId;
    public int itemDropSet;

}

public struct GdIntrusionRewardRate : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion
    public int damageRateMin;
    public int damageRateMax;
    public int rewardRate;
}
public struct GdItem : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion

    #region cached fields

    /// <summary>
    /// Raw fallback text. The name getter returns it only when localization yields null or an empty
    /// string.
    /// </summary>
    string _name;
    public string iconName;
    public byte itemType;
    public byte itemGrade;
    public byte runeType;
    public byte forceMaterialType;
    public int personalValue01;
    public int personalValue02;
    public int personalValue03;
    public int sellCost;
    string _description;
    string _getPlace;

    #endregion

    #region cached values

    /// <summary>
    /// Static cache shared by every GdItem value. Null means it has not been built yet, so the
    /// UpgradeMaterials getter will scan the item table on its next read.
    /// </summary>
    static string upgradeMaterials = null;
    #endregion

    #region Properties
    /// <summary>
    /// Looks up the localized item text at index 0 for this id. If that is null or empty it falls
    /// back to _name, and then to an empty string, so the getter never returns null.
    /// </summary>
    public string name
    {
        get
        {
            string result = LocalizationManager.GT_Item(id, 0);
            if (string.IsNullOrEmpty(result))
                result = (_name != null) ? _name : String.Empty;

            return result;
        }
        set { _name = value; }
    }

    public string description
    {
        get
        {
            // Same fallback chain as name, but reads the DESCRIPTION index and falls back to
            // _description.
            string result = LocalizationManager.GT_Item(id, Item.INDEX.DESCRIPTION);
            if (string.IsNullOrEmpty(result))
                result = (_description != null) ? _description : String.Empty;

            return result;
        }
        set { _description = value; }
    }

    public string getPlace
    {
        get
        {
            // Same fallback chain, reading the GET_PLACE index and falling back to _getPlace.
            string result = LocalizationManager.GT_Item(id, Item.INDEX.GET_PLACE);
            if (string.IsNullOrEmpty(result))
                result = (_getPlace != null) ? _getPlace : String.Empty;

            return result;
        }
        set { _getPlace = value; }
    }
    #endregion

    /// <summary>
    /// Lazily builds a comma-separated list of the ids of every item in GdItemInfo whose itemType
    /// equals Item.TYPE.UNIT_COLLECT. For example, matching ids 10 and 12 give "10,12". The result
    /// is cached in the static field.
    /// </summary>
    public static string UpgradeMaterials
    {
        get
        {
            if (upgradeMaterials == null)
            {
                GdItem item = new GdItem();
                string materials = string.Empty;
                for (int i = 0; i < DataManager.instance.GdItemInfo.list.Length; ++i)
                {
                    item = DataManager.instance.GdItemInfo.list[i];
                    if (item.itemType == (byte)Item.TYPE.UNIT_COLLECT)
                    {
                        materials += string.Format("{0},", item.id);
                    }
                }
                // Strips the trailing comma. When nothing matches, the empty string is cached; it
                // is non-null, so the table is not scanned again.
                if (materials.Length > 0)
                    materials = materials.Remove(materials.Length - 1, 1);
                upgradeMaterials = materials;
            }

            return upgradeMaterials;
        }
        // Replaces the cached string directly. Assigning null makes the next read rebuild it from
        // the item table.
        set
        {
            upgradeMaterials = value;
        }
    }
}
public struct GdItemStore : GdBase, GdStoreBase
{
    #region inherited

    public int id { get ; set; }

    public int diaCost { get; set; }

	public int chargedDiaCost { get; set; }

    public int goldCost { get; set; }

    public int fsPointCost { get; set; }

    public int itemCostId { get; set; }

    public int itemCost { get; set; }

    
    #endregion

    #region cached values
    public int tabType;
    public int itemId;
    public int sellCount;
    public int bonusCount;
    public string imageFile;
    public string popupImageFile;
    string _saleName;
    string _description;
    /// <summary>
    /// Cached localization key built by GetKey.
    /// </summary>
    string _key;
    StoreCost _storeCost;
    #endregion

    #region Properties
    public string saleName
    {
        get
        {
            // Localized sale name keyed by GetKey(). If that is empty it falls back to _saleName,
            // then to an empty string.
            string result = LocalizationManager.GT_Store(GetKey(), StoreItem.INDEX.SALE_NAME);
            if (string.IsNullOrEmpty(result))
                result = (_saleName != null) ? _saleName : String.Empty;

            return result;
        }
        set
        {
            _saleName = value;
        }
    }
    public string description
    {
        get
        {
            // Localized description keyed by GetKey(). If that is empty it falls back to
            // _description, then to an empty string.
            string result = LocalizationManager.GT_Store(GetKey(), StoreItem.INDEX.DESCRIPTION);
            if (string.IsNullOrEmpty(result))
                result = (_description != null) ? _description : String.Empty;

            return result;
        }
        set
        {
            _description = value;
        }
    }

    /// <summary>
    /// Builds the key "store_" plus the id, for example "store_42" for id 42, and caches it in
    /// _key. Once set, the key is not rebuilt if id changes later.
    /// </summary>
    public string GetKey()
    {
        if (string.IsNullOrEmpty(_key))
            _key = string.Format("store_{0}", id);
        return _key;
    }

    #endregion

    /// <summary>
    /// Builds a StoreCost from this record whenever the cached value reports StoreCostType.None.
    /// Otherwise it returns the cached cost.
    /// </summary>
    public StoreCost storeCost
    {
        get
        {
            if (_storeCost.costType == StoreCostType.None)
                _storeCost = new StoreCost(this);
            return _storeCost;
        }
    }
}
public struct GdMessage : GdBase
{
    #region inherited

    /// <summary>
    /// Alias for messageSeq; reading or writing id reads or writes that same field.
    /// </summary>
    public int id
    {
        get { return messageSeq; }
        set { messageSeq = value; }
    }

    #endregion

    public int messageSeq;
    public string systemMessage;
    public int repeatCycle;
    public DateTime startDate;
    public DateTime endDate;
    public DateTime createDate;
}
public struct GdMessageFilter : GdBase
{
    #region inherited

    /// <summary>
    /// Alias for idx; both names share one field.
    /// </summary>
    public int id
    {
        get { return idx; }
        set { idx = value; }
    }

    #endregion

    public int idx;
    public string message;
}
public struct GdMissionGeneral : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion

    public int startType;
    public string name;
    public int limitedRank;
    public int nextMissionId01;
    public int nextMissionId02;
    public int tabType;
    public int missionType;
    public int missionKey;
    public int missionKey2;
    public int missionCount;
    public int rewardType;
    public int rewardId;
    public int rewardCount;
    public string missionImage;
    public string description;
}
public struct GdMissionPeriod : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion

    public int startType;
    public int tabType;
    public int nextMissionId;
    public string missionName01;
    public int missionType01;
    public int missionCount01;
    public int rewardType01;
    public int rewardId01;
    public int rewardCount01;
    public string missionDescription01;
    public string missionName02;
    public int missionType02;
    public int missionCount02;
    public int rewardType02;
    public int rewardId02;
    public int rewardCount02;
    public string missionDescription02;
    public string missionName03;
    public int missionType03;
    public int missionCount03;
    public int rewardType03;
    public int rewardId03;
    public int rewardCount03;
    public string missionDescription03;
    public string missionName04;
    public int missionType04;
    public int missionCount04;
    public int rewardType04;
    public int rewardId04;
    public int rewardCount04;
    public string missionDescription04;
    public string missionName05;
    public int missionType05;
    public int missionCount05;
    public int rewardType05;
    public int rewardId05;
    public int rewardCount05;
    public string missionDescription05;
    public int missionType06;
    public int rewardType06;
    public int rewardId06;
    public int rewardCount06;

    /// <summary>
    /// Guards the lazy build of _missionList. It is false on a default value, so the first read of
    /// missionList builds the list.
    /// </summary>
    bool init;
    List<GdMissionData> _missionList;

    #region Properties
    /// <summary>
    /// Flattens the five numbered mission slots, plus a final sixth entry, into GdMissionData items
    /// tagged with this record's id. The list is built once and the same list is returned
    /// afterwards.
    /// </summary>
    public List<GdMissionData> missionList
    {
        get
        {
            if (init == false)
            {
                _missionList = new List<GdMissionData>();

                // A slot is added only when both its type and its count are above zero. Empty
                // slots are skipped, so list positions do not match slot numbers.
                if (missionType01 > 0 && missionCount01 > 0)
                    _missionList.Add(new GdMissionData(id, missionType01, missionCount01, rewardType01, rewardId01, rewardCount01));
                if (missionType02 > 0 && missionCount02 > 0)
                    _missionList.Add(new GdMissionData(id, missionType02, missionCount02, rewardType02, rewardId02, rewardCount02));
                if (missionType03 > 0 && missionCount03 > 0)
                    _missionList.Add(new GdMissionData(id, missionType03, missionCount03, rewardType03, rewardId03, rewardCount03));
                if (missionType04 > 0 && missionCount04 > 0)
                    _missionList.Add(new GdMissionData(id, missionType04, missionCount04, rewardType04, rewardId04, rewardCount04));
                if (missionType05 > 0 && missionCount05 > 0)
                    _missionList.Add(new GdMissionData(id, missionType05, missionCount05, rewardType05, rewardId05, rewardCount05));

                // The sixth entry is always appended, even when missionType06 is zero. Its
                // targetCount is the number of slot missions before it. If slots 1, 2 and 4
                // qualify, index is 3 and the list ends with four entries.
                int index = _missionList.Count;
                _missionList.Add(new GdMissionData(id, missionType06, index, rewardType06, rewardId06, rewardCount06));

                init = true;
            }
            return _missionList;
        }
    }
    #endregion
}
/// <summary>
/// A single flattened mission entry. The id holds the owning period record's id, not a per-mission
/// id.
/// </summary>
public struct GdMissionData
{
    public int id;
    public int type;
    public int targetCount;
    public int rewardType;
    public int rewardId;
    public int rewardCount;

    #region Constructor
    public GdMissionData(
        int id, 
        int type, 
        int targetCount, 
        int rewardType, 
        int rewardId, 
        int rewardCount
    )
    {
        this.id = id;
        this.type = type;
        this.targetCount = targetCount;
        this.rewardType = rewardType;
        this.rewardId = rewardId;
        this.rewardCount = rewardCount;
    }
    #endregion
}
public struct GdMonsterGroup : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion

    /// <summary>
    /// Level passed to each NPC's GetStatInfo for this group, in both GetStatInfo and
    /// GetCombatForce.
    /// </summary>
    public int level;
    public int npcId_00;
    public int npcId_01;
    public int npcId_02;
    public int npcId_03;
    public int npcId_04;
    /// <summary>
    /// Used as an index into gdNpcList, which is the filtered list, not into the five npcId slots.
    /// </summary>
    public int npcHead;
    public int npcFormation;
    public int gimmickId01;
    public int formation01;
    public int gimmickId02;
    public int formation02;
    public int gimmickId03;
    public int formation03;
    public int gimmickId04;
    public int formation04;

    List<GdNpc> _gdNpcList;
    List<GdNpc> _gimmickList;

    #region Properties
    /// <summary>
    /// Builds, on first read, the NPC records for slots 0 to 4. Slots with id 0 are skipped, and so
    /// are lookups whose record id is 0. For example, if npcId_00 is 0 and npcId_01 is 7, then
    /// gdNpcList[0] is NPC 7. All index-based getters below use these list positions.
    /// </summary>
    public List<GdNpc> gdNpcList
    {
        get
        {
            if (_gdNpcList == null)
            {
                _gdNpcList = new List<GdNpc>();
                for (int i = 0; i < 5; ++i)
                {
                    int npcId = GetNpcId(i);
                    if (npcId != 0)
                    {
                        GdNpc gdNpc = DataManager.instance.GdNpcInfo[npcId];
                        if (gdNpc.id != 0)
                            _gdNpcList.Add(gdNpc);
                    }
                }
            }
            return _gdNpcList;
        }
    }
    /// <summary>
    /// Builds, on first read, the records for gimmick slots 0 to 3 whose id is nonzero. Unlike
    /// gdNpcList, the looked-up record is added without checking its id.
    /// </summary>
    public List<GdNpc> gimmickList
    {
        get
        {
            if (_gimmickList == null)
            {
                _gimmickList = new List<GdNpc>(4);
                for (int i = 0; i < 4; ++i)
                {
                    int npcId = GetGimmickId(i);
                    if (npcId != 0)
                        _gimmickList.Add(DataManager.instance.GdNpcInfo[npcId]);
                }
            }
            return _gimmickList;
        }
    }
    #endregion

    #region Public GetValue Method

    /// <summary>
    /// Returns the list entry at npcHead when the list is long enough; otherwise it returns a
    /// default GdNpc whose id is 0.
    /// </summary>
    public GdNpc GetHeadNpc()
    {
        return gdNpcList.Count > npcHead ? gdNpcList[npcHead] : new GdNpc() { };
    }
    /// <summary>
    /// Maps positions 0 to 4 onto npcId_00 to npcId_04. Any other position returns 0, which
    /// gdNpcList treats as an empty slot.
    /// </summary>
    public int GetNpcId(int idx)
    {
        if (idx == 0) return npcId_00;
        else if (idx == 1) return npcId_01;
        else if (idx == 2) return npcId_02;
        else if (idx == 3) return npcId_03;
        else if (idx == 4) return npcId_04;
        return 0;
    }
    public int GetGimmickId(int idx)
    {
        if (idx == 0) return gimmickId01;
        else if (idx == 1) return gimmickId02;
        else if (idx == 2) return gimmickId03;
        else if (idx == 3) return gimmickId04;
        return 0;
    }
    /// <summary>
    /// Indexed by slot, so formationN pairs with gimmickIdN. It lines up with gimmickList positions
    /// only when no earlier gimmick slot is 0.
    /// </summary>
    public int GetGimmickFormationId(int idx)
    {
        if (idx == 0) return formation01;
        else if (idx == 1) return formation02;
        else if (idx == 2) return formation03;
        else if (idx == 3) return formation04;
        return 0;
    }
    /// <summary>
    /// These per-index getters read gdNpcList and return a default when idx is past the end. The
    /// defaults are an empty name, 0 for class and element, 1.0 for scale and radius, and 0 for
    /// attack range.
    /// </summary>
    public string GetObjName(int idx)
    {
        if (gdNpcList.Count > idx)
            return gdNpcList[idx].objName;
        return string.Empty;
    }
    public byte GetClassType(int idx)
    {
        if (gdNpcList.Count > idx)
            return gdNpcList[idx].classType;
        return 0;
    }
    public byte GetElementType(int idx)
    {
        if (gdNpcList.Count > idx)
            return gdNpcList[idx].elementType;
        return 0;
    }
    public int GetGrade(int idx)
    {
        return 0;
    }
    public float GetObjScale(int idx)
    {
        if (gdNpcList.Count > idx)
            return gdNpcList[idx].objScale;
        return 1.0f;
    }
    public float GetObjRadius(int idx)
    {
        if (gdNpcList.Count > idx)
            return gdNpcList[idx].objRadius;
        return 1.0f;
    }
    public float GetAttackRange(int idx)
    {
        if (gdNpcList.Count > idx)
            return gdNpcList[idx].npcRange;
        return 0;
    }
    /// <summary>
    /// No bounds check here: idx must be below gdNpcList.Count, or the List indexer throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public CytaTec.StatInfo GetStatInfo(int idx)
    {
        return gdNpcList[idx].GetStatInfo(level);
    }

    #endregion

    #region Static Method

    /// <summary>
    /// Sums StatCalculator.GetCombatForce over every resolved NPC, each computed at this group's
    /// level. An empty group gives 0.
    /// </summary>
    public int GetCombatForce()
    {
        int combatForce = 0;
        for (int i = 0; i < gdNpcList.Count; i++)
        {
            combatForce += CytaTec.StatCalculator.GetCombatForce(gdNpcList[i].GetStatInfo(level));
        }
        return combatForce;
    }
    #endregion
}
public struct GdMonsterWave : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion

    /// <summary>
    /// True only when clearCondition is exactly 1.
    /// </summary>
    public bool isClearCondition { get { return clearCondition == 1; } }

    /// <summary>
    /// In GdQuest's single-id parsing, values 4 to 7 are expanded to several rounds. Values 1 to 3
    /// are used as they are.
    /// </summary>
    public int stageId;
    public int appearRound;
    public int appearMonsterId;
    public int appearMonsterLevel;
    public int appearCondition;
    public int waitingTime;
    public int appearCount;
    public int totalAppearCount;
    public int clearCondition;
}
public struct GdNpc : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion

    #region cached fields
    string _name;
    public int unitId;
    public byte classType;
    public byte elementType;
    public byte attackType;
    public float attackSpeed;
    public float moveSpeed;
    public int attackDmg;
    public float attackDmgPerLv;
    public int magicDmg;
    public float magicDmgPerLv;
    public int armor;
    public float armorPerLv;
    public int magicResist;
    public float magicResistPerLv;
    public int healthPoint;
    public float healthPointPerLv;
    public int armorPene;
    public int magicPene;
    public int accuracyRate;
    public int dodge;
    public int critRate;
    public int critDmg;
    public string skillId;
    public int bossPhase01;
    public int bossPhase02;
    public float objScale;
    public float npcRange;
    public float objRadius;
    public string objName;
    public string iconName;
    public string effectLancher;
    public string effectAttack;
    public string effectHeal;
    public string effectHealBurst;
    public string npcPos;
    public int mainWeaponId;
    public int subWeaponId;
    public int npcType;
    public int npcResistType;

    /// <summary>
    /// Each value packs four one-byte resist values, highest byte first. The properties below read
    /// and rewrite single bytes and store the whole int back as a new SecureValue.
    /// </summary>
    CytaTec.SecureValue _resistValue1;
    CytaTec.SecureValue _resistValue2;
    CytaTec.SecureValue _resistValue3;
    public string mainWeapon;
    public string subWeapon;
    public float _animationSpeed;
    #endregion

    #region Properties
    /// <summary>
    /// Localized NPC name. If it is null or empty it falls back to _name, then to an empty string.
    /// </summary>
    public string name
    {
        get
        {
            string result = string.Empty;
            result = LocalizationManager.GT_Npc(id, Npc.INDEX.NAME);
            if (string.IsNullOrEmpty(result))
                result = (_name != null) ? _name : String.Empty;

            return result;
        }
        set { _name = value; }
    }

    /// <summary>
    /// Top byte of _resistValue1. The setter clears bits 24 to 31 and ORs in the new byte, leaving
    /// the other three bytes untouched. unchecked keeps the uint-to-int cast from throwing when the
    /// top bit is set.
    /// </summary>
    public byte knockbackResist
    {
        get
        {
            return (byte)((_resistValue1.intValue >> 24) & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue1.intValue;
                val = (val & 0x00FFFFFF) | ((uint)value << 24);
                _resistValue1 = new CytaTec.SecureValue((int)val);
            }
        }
    }
    /// <summary>
    /// Bits 16 to 23 of _resistValue1. For example, with 0x11223344 the getter returns 0x22.
    /// </summary>
    public byte tornadoResist
    {
        get
        {
            return (byte)((_resistValue1.intValue >> 16) & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue1.intValue;
                val = (val & 0xFF00FFFF) | ((uint)value << 16);
                _resistValue1 = new CytaTec.SecureValue((int)val);
            }
        }
    }
    /// <summary>
    /// Bits 8 to 15 of _resistValue1. Setting 0x20 on 0x11223344 masks it to 0x11220044, then ORs
    /// in 0x2000, giving 0x11222044.
    /// </summary>
    public byte stunnedResist
    {
        get
        {
            return (byte)((_resistValue1.intValue >> 8) & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue1.intValue;
                val = (val & 0xFFFF00FF) | ((uint)value << 8);
                _resistValue1 = new CytaTec.SecureValue((int)val);
            }
        }
    }
    /// <summary>
    /// Low byte of _resistValue1; the setter replaces only bits 0 to 7.
    /// </summary>
    public byte snaredResist
    {
        get
        {
            return (byte)(_resistValue1.intValue & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue1.intValue;
                val = (val & 0xFFFFFF00) | value;
                _resistValue1 = new CytaTec.SecureValue((int)val);
            }
        }
    }

    /// <summary>
    /// _resistValue2 uses the same byte layout: charmed, polymorph, frozen, silenced, from high to
    /// low.
    /// </summary>
    public byte charmedResist
    {
        get
        {
            return (byte)((_resistValue2.intValue >> 24) & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue2.intValue;
                val = (val & 0x00FFFFFF) | ((uint)value << 24);
                _resistValue2 = new CytaTec.SecureValue((int)val);
            }
        }
    }
    public byte polymorphResist
    {
        get
        {
            return (byte)((_resistValue2.intValue >> 16) & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue2.intValue;
                val = (val & 0xFF00FFFF) | ((uint)value << 16);
                _resistValue2 = new CytaTec.SecureValue((int)val);
            }
        }
    }
    public byte frozenResist
    {
        get
        {
            return (byte)((_resistValue2.intValue >> 8) & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue2.intValue;
                val = (val & 0xFFFF00FF) | ((uint)value << 8);
                _resistValue2 = new CytaTec.SecureValue((int)val);
            }
        }
    }
    public byte silencedResist
    {
        get
        {
            return (byte)(_resistValue2.intValue & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue2.intValue;
                val = (val & 0xFFFFFF00) | value;
                _resistValue2 = new CytaTec.SecureValue((int)val);
            }
        }
    }

    /// <summary>
    /// _resistValue3 uses only its two low bytes, for sleep and fear. No property here reads or
    /// writes its upper two bytes.
    /// </summary>
    public byte sleepResist
    {
        get
        {
            return (byte)((_resistValue3.intValue >> 8) & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue3.intValue;
                val = (val & 0xFFFF00FF) | ((uint)value << 8);
                _resistValue3 = new CytaTec.SecureValue((int)val);
            }
        }
    }
    public byte fearResist
    {
        get
        {
            return (byte)(_resistValue3.intValue & 0xFF);
        }
        set
        {
            unchecked
            {
                uint val = (uint)_resistValue3.intValue;
                val = (val & 0xFFFFFF00) | value;
                _resistValue3 = new CytaTec.SecureValue((int)val);
            }
        }
    }

    /// <summary>
    /// The setter divides by 100, so assigning 150 stores 1.5 and the getter returns 1.5. Writing a
    /// value that was read back would divide it again.
    /// </summary>
    public float animationSpeed
    {
        get
        {
            return _animationSpeed;
        }
        set
        {
            _animationSpeed = value / 100.0f;
        }
    }

    /// <summary>
    /// Parses skillId as ids separated by commas or pipes. Empty entries are dropped. An empty
    /// string or "0" gives an empty array.
    /// </summary>
    public int[] GetSkillIDs()
    {
        if (string.IsNullOrEmpty(skillId) || skillId.Equals("0"))
            return new int[0];

        string[] skillIDs = skillId.Split(new string[]{",", "|"}, StringSplitOptions.RemoveEmptyEntries);
        int[] result = new int[skillIDs.Length];
        for(int i = 0; i< skillIDs.Length; i++)
        {
            // TryParse sets the element to 0 when an entry is not a number, so "101|102,abc"
            // yields [101, 102, 0].
            int.TryParse(skillIDs[i], out result[i]);
        }
        return result;
    }
    #endregion

    #region GetStatInfo

    /// <summary>
    /// Builds a StatInfo for this NPC at the given level. The descriptor comes from this record's
    /// class and element plus the class equipment table. The stat buffer holds level-scaled base
    /// stats, rates scaled down from integer table values, and the packed resist bytes as
    /// fractions.
    /// </summary>
    public CytaTec.StatInfo GetStatInfo(int level)
    {
        DataManager Dm = DataManager.instance;
        var descriptor = new CytaTec.StatInfoDescriptor();

        descriptor.id = this.id;
        descriptor.job = (CytaTec.JobType)this.classType;
        descriptor.element = (CytaTec.ElementType)this.elementType;
        // Weapon and armor element both copy the NPC's own element.
        descriptor.weaponElement = descriptor.armorElement = descriptor.element;

        // The class equipment row is looked up by the class byte. It supplies the attack type and
        // the fallback attack range.
        GdClassEquip classEquip = Dm.GdClassEquipInfo[(byte)descriptor.job];
        // A class attack type of 0 is treated as physical; any other value is cast directly to
        // AttackType.
        if (classEquip.attackType == 0)
        {
            descriptor.attack = CytaTec.AttackType.Physical;
        }
        else
        {
            descriptor.attack = (CytaTec.AttackType)classEquip.attackType;
        }

        // Applied after the class table, so Archer is physical whatever the table says.
        if (descriptor.job == CytaTec.JobType.Archer)
            descriptor.attack = CytaTec.AttackType.Physical;

        descriptor.tableType = CytaTec.TableType.Npc;
        double attackRange = this.npcRange;
        double statMovementSpeedRate = 0;

        // An npcRange that is effectively zero (below 0.000001) means "use the class range" from
        // the equipment row.
        if (attackRange < 0.000001)
            attackRange = classEquip.attackRange;

        statMovementSpeedRate = this.moveSpeed;
        double attackSpeedUpItemStat = this.attackSpeed;
        double hitPoint = 0;
        double attackPower = 0;
        double spellPower = 0;
        double armor = 0;
        double resist = 0;
        double criticalDamage = 0;
        double criticalRate = 0;
        double hitRating = 0;
        double dodge = 0;
        double armorPen = 0;
        double magicPen = 0;

        // Each base stat grows linearly with level, as base × (1 + (level − 1) × perLevel). For
        // example, healthPoint 1000, healthPointPerLv 0.1 and level 5 give 1000 × 1.4 = 1400;
        // level 1 always returns the base.
        hitPoint += this.healthPoint * (1.0f + ((float)level - 1.0f) * this.healthPointPerLv);
        attackPower += this.attackDmg * (1.0f + ((float)level - 1.0f) * this.attackDmgPerLv);
        spellPower += this.magicDmg * (1.0f + ((float)level - 1.0f) * this.magicDmgPerLv);
        armor += this.armor * (1.0f + ((float)level - 1.0f) * this.armorPerLv);
        resist += this.magicResist * (1.0f + ((float)level - 1.0f) * this.magicResistPerLv);

        criticalDamage += (double)this.critDmg;
        criticalRate += (double)this.critRate;

        hitRating += (double)this.accuracyRate;
        dodge += (double)this.dodge;
        armorPen += (double)this.armorPene;
        magicPen += (double)this.magicPene;

        // Rate stats are stored as integers in ten-thousandths, so critRate 500 becomes 0.05.
        criticalDamage = (criticalDamage * 0.0001);
        criticalRate = (criticalRate * 0.0001);
        hitRating = hitRating * 0.0001;
        dodge = (dodge * 0.0001);
        armorPen = (armorPen * 0.0001);
        magicPen = (magicPen * 0.0001);

        CytaTec.StatBuffer statBuffer = new CytaTec.StatBuffer();
        // NPCs carry no primary attributes; only Level is set among these.
        statBuffer[CytaTec.StatType.Strength] = (double)0;
        statBuffer[CytaTec.StatType.Dexterity] = (double)0;
        statBuffer[CytaTec.StatType.Intelligence] = (double)0;
        statBuffer[CytaTec.StatType.Constitution] = (double)0;
        statBuffer[CytaTec.StatType.Level] = (double)level;

        statBuffer[CytaTec.StatType.HP] = hitPoint;
        statBuffer[CytaTec.StatType.AttackPower] = attackPower;
        statBuffer[CytaTec.StatType.SpellPower] = spellPower;
        statBuffer[CytaTec.StatType.Armor] = armor;
        statBuffer[CytaTec.StatType.Resist] = resist;

        // Both correction bounds are fixed at 1.0 for NPCs.
        statBuffer[CytaTec.StatType.CorrectionMin] = 1.0;
        statBuffer[CytaTec.StatType.CorrectionMax] = 1.0;

        statBuffer[CytaTec.StatType.CriticalDamage] = criticalDamage;
        statBuffer[CytaTec.StatType.CriticalRate] = criticalRate;
        statBuffer[CytaTec.StatType.HitRating] = hitRating;
        statBuffer[CytaTec.StatType.Dodge] = dodge;
        statBuffer[CytaTec.StatType.ArmorPenetration] = armorPen;
        statBuffer[CytaTec.StatType.SpellPenetration] = magicPen;

        statBuffer[CytaTec.StatType.AttackSpeed] = attackSpeedUpItemStat;
        statBuffer[CytaTec.StatType.MovementSpeed] = statMovementSpeedRate;
        statBuffer[CytaTec.StatType.AttackRange] = attackRange;
        statBuffer[CytaTec.StatType.Scale] = objScale;

        // Resist bytes are percentages, so a byte of 50 becomes 0.5.
        statBuffer[CytaTec.StatType.KnockbackResist] = knockbackResist * 0.01;
        statBuffer[CytaTec.StatType.TornadoResist] = tornadoResist * 0.01;
        statBuffer[CytaTec.StatType.StunnedResist] = stunnedResist * 0.01;
        statBuffer[CytaTec.StatType.SnaredResist] = snaredResist * 0.01;

        statBuffer[CytaTec.StatType.CharmedResist] = charmedResist * 0.01;
        statBuffer[CytaTec.StatType.PolymorphResist] = polymorphResist * 0.01;
        statBuffer[CytaTec.StatType.FrozenResist] = frozenResist * 0.01;
        statBuffer[CytaTec.StatType.SilencedResist] = silencedResist * 0.01;

        statBuffer[CytaTec.StatType.SleepResist] = sleepResist * 0.01;
        statBuffer[CytaTec.StatType.FearResist] = fearResist * 0.01;

        CytaTec.StatInfo statInfo = new CytaTec.StatInfo(descriptor, statBuffer);

        return statInfo;
    }

    #endregion
}
public struct GdQuest : GdBase, GdQuestBase
{
    #region inherited
    public int id { get; set; }
    #endregion

    #region cached fields 
    public int stageId;
    public string questName;
    string _questNameKey;
    public int questNext;
    public int stageNext;
    public byte difficultyType;
    public byte retry;
    public byte continueType;
    public byte questMode;
    public int subQuestId01;
    public int subQuestId02;
    public int subQuestId03;
    string _key;
    /// <summary>
    /// Filled only by the monsterWaveId setter. It stays null until that setter runs, which
    /// GetMonsterWave checks for.
    /// </summary>
    Dictionary<int, GdMonsterWave> _monsterWaveData;
    string _monsterWaveId;
    bool _init;
    #endregion

    #region Properties
    public string questNameKey
    {
        get
        {
            // Localized quest name keyed by GetKey(). If that is empty it falls back to
            // _questNameKey, then to an empty string.
            string result = LocalizationManager.GT_Stage(GetKey(), Quest.INDEX.QUEST_NAME);
            if (string.IsNullOrEmpty(result))
                result = (_questNameKey != null) ? _questNameKey : String.Empty;

            return result;
        }
        set
        {
            _questNameKey = value;
        }
    }

    public int round { get; set; }
    public string battleStage1 { get; set; }
    public string battleStage2 { get; set; }
    public string battleStage3 { get; set; }
    public int npcGroup1 { get; set; }
    public int npcGroup2 { get; set; }
    public int npcGroup3 { get; set; }
    public int monsterGroup1 { get; set; }
    public int monsterGroup2 { get; set; }
    public int monsterGroup3 { get; set; }
    public int needStamina { get; set; }
    public int rewardGold { get; set; }
    /// <summary>
    /// questGold, questRankExp and questUnitExp are aliases that read and write rewardGold,
    /// rewardRankExp and rewardUnitExp.
    /// </summary>
    public int questGold { get { return rewardGold; } set { rewardGold = value; } }
    public int itemDropSet { get; set; }
    public int hardDropSet { get; set; }
    public int randomDropSet { get; set; }
    public int rewardRankExp { get; set; }
    public int questRankExp { get { return rewardRankExp; } set { rewardRankExp = value; } }
    public int rewardUnitExp { get; set; }
    public int questUnitExp { get { return rewardUnitExp; } set { rewardUnitExp = value; } }
    public int questCompleteReward { get; set; }
    #endregion

    /// <summary>
    /// Always returns three entries in slot order, including zero ids for unused slots.
    /// </summary>
    public int[] GetSubQuestId()
    {
        return new int[] {
        subQuestId01,
        subQuestId02,
        subQuestId03,
        };
    }
    #region QuestScenario

    /// <summary>
    /// The getter is private, so outside code reads the scenario through GetQuestScenario, which
    /// applies the fallback.
    /// </summary>
    public string questScenario { private get; set; }

    /// <summary>
    /// Returns this quest's own scenario when it is non-empty. Otherwise it returns the scenario of
    /// the stage looked up by stageId.
    /// </summary>
    public string GetQuestScenario()
    {
        if (questScenario != null && !questScenario.Equals(string.Empty))
            return questScenario;
        return DataManager.instance.GdStageInfo[stageId].stageScenario;
    }

    /// <summary>
    /// Follows questNext links from the starting id and collects each quest found. It stops when a
    /// lookup returns id 0 or a quest's questNext is 0. For example, 100 → 101 → 0 gives [100,
    /// 101], and an unknown starting id gives an empty array. The loop has no other exit, so a
    /// chain must end one of those two ways.
    /// </summary>
    public static GdQuest[] GetGdQuestList(int gdQuestId)
    {
        int currentQuestId = gdQuestId;
        List<GdQuest> list = new List<GdQuest>();
        while (true)
        {
            GdQuest gd = DataManager.instance.GdQuestInfo[currentQuestId];

            if (gd.id == 0)
                break;

            list.Add(gd);
            currentQuestId = gd.questNext;
            if (currentQuestId == 0)
                break;
        }
        return list.ToArray();
    }

    #endregion

    /// <summary>
    /// Builds the key "quest_" plus the id, for example "quest_7", and caches it in _key for later
    /// calls.
    /// </summary>
    public string GetKey()
    {
        if (string.IsNullOrEmpty(_key))
            _key = string.Format("quest_{0}", id);
        return _key;
    }

    /// <summary>
    /// Returns the monster group for the final round, which round selects. A round outside 1 to 3
    /// gives 0; GetLastNpcGroup follows the same rule for NPC groups.
    /// </summary>
    public int GetLastMonsterGroup()
    {
        switch (round)
        {
            case 1:
                return monsterGroup1;
            case 2:
                return monsterGroup2;
            case 3:
                return monsterGroup3;
        }
        return 0;
    }

    public int GetLastNpcGroup()
    {
        switch (round)
        {
            case 1:
                return npcGroup1;
            case 2:
                return npcGroup2;
            case 3:
                return npcGroup3;
        }
        return 0;
    }


    /// <summary>
    /// Assigning a value stores the raw string and rebuilds _monsterWaveData from it. The getter
    /// returns the string exactly as assigned.
    /// </summary>
    public string monsterWaveId
    {
        get
        {
            return _monsterWaveId;
        }
        set
        {
            _SetMonsterWaveData(value);
        }
    }

    /// <summary>
    /// Rebuilds the round-to-wave map from scratch on every assignment. A null or empty value
    /// leaves an empty map.
    /// </summary>
    void _SetMonsterWaveData(string value)
    {
        _monsterWaveId = value;
        _monsterWaveData = new Dictionary<int, GdMonsterWave>();
        int monsterWaveId = 0;
        if (!string.IsNullOrEmpty(value))
        {
            // With several comma-separated ids, each positive id is looked up and stored under its
            // own appearRound. No 4-to-7 expansion happens in this branch.
            if (value.Contains(","))
            {
                string[] vals = value.Split(',');
                foreach (string val in vals)
                {
                    if (int.TryParse(val, out monsterWaveId) && monsterWaveId > 0)
                    {
                        GdMonsterWave gd = DataManager.instance.GdMonsterWaveInfo[monsterWaveId];
                        // If two waves share an appearRound, the first one listed wins and later
                        // ones are ignored.
                        if (gd.id > 0 && _monsterWaveData.ContainsKey(gd.appearRound) == false)
                            _monsterWaveData.Add(gd.appearRound, gd);
                    }
                }
            }
            else if (int.TryParse(value, out monsterWaveId) && monsterWaveId > 0)
            {
                GdMonsterWave gd = DataManager.instance.GdMonsterWaveInfo[monsterWaveId];
                if (gd.id > 0)
                {
                    int[] appearRound = new[] { gd.appearRound };

                    // A single wave id whose appearRound is 4 to 7 is spread over several rounds:
                    // 4 gives rounds 1 and 2, 5 gives 2 and 3, 6 gives 1 and 3, and 7 gives 1, 2
                    // and 3.
                    if (gd.appearRound == 4)
                        appearRound = new int[] { 1, 2 };
                    else if (gd.appearRound == 5)
                        appearRound = new int[] { 2, 3 };
                    else if (gd.appearRound == 6)
                        appearRound = new int[] { 1, 3 };
                    else if (gd.appearRound == 7)
                        appearRound = new int[] { 1, 2, 3 };

                    for (int i = 0; i < appearRound.Length; ++i)
                    {
                        // gd is a struct, so each Add stores a separate copy carrying the round it
                        // was filed under. Wave id 12 with appearRound 5 becomes two entries, with
                        // appearRound 2 and 3.
                        gd.appearRound = appearRound[i];
                        if (_monsterWaveData.ContainsKey(appearRound[i]) == false)
                            _monsterWaveData.Add(appearRound[i], gd);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns a default wave with id 0 when no map has been built, when round is not positive, or
    /// when no wave is stored for that round.
    /// </summary>
    public GdMonsterWave GetMonsterWave(int round)
    {
        if (_monsterWaveData != null && round > 0 && _monsterWaveData.ContainsKey(round))
            return _monsterWaveData[round];
        return new GdMonsterWave();
    }
}
public struct GdQuestSub : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion

    public int subQuestType { get; set; }

    public int subQuestTypeValue { get; set; }

    public int hiddenType { get; set; }

    public int subQuestReward { get; set; }

    /// <summary>
    /// Formats the localized "quest_sub_NN" text, with the type padded to two digits (type 3 reads
    /// "quest_sub_03"). When subQuestTypeValue is nonzero, that value is inserted into the text's
    /// {0} placeholder.
    /// </summary>
    public string subQuestName
    {
        get
        {
            if (subQuestTypeValue != 0)
            {
                string typeValue = string.Empty;
                if (subQuestType == 7)
                {
                    // For type 7 the inserted value is itself localized, using the key 284 + value
                    // clamped to 285 to 290. Value 2 uses "286", and value 10 clamps to "290".
                    typeValue = LocalizationManager.GT_Etc((UnityEngine.Mathf.Clamp(284 + subQuestTypeValue, 285, 290)).ToString(), false);
                }
                else
                {
                    typeValue = subQuestTypeValue.ToString();
                }

                return string.Format(LocalizationManager.GT_Etc(string.Format("quest_sub_{0:00}", subQuestType), false), typeValue);
            }
            else
            {
                return LocalizationManager.GT_Etc(string.Format("quest_sub_{0:00}", subQuestType), false);
            }
        }
    }
}
public struct GdRaidDungeon : GdBase
{
    #region inherited

    public int id { get; set; }

    #endregion

    public int startRaid { get; set; }

    public int raidType { get; set; }

    public int dungeonId { get; set; }

    public int nextId { get; set; }

    public DateTime eventStart { get; set; }

    public DateTime eventEnd { get; set; }

    public DateTime startTime01 { get; set; }

    public DateTime endTime01 { get; set; }

    public DateTime startTime02 { get; set; }

    public DateTime endTime02 { get; set; }

    public DateTime startTime03 { get; set; }

    public DateTime endTime03 { get; set; }

    public string raidListImage { get; set; }
}
public struct GdRaidDungeonList : GdBase, GdQuestBase
{
    #region inherited

    public int id { get; set; }

    public int dungeonId { get; set; }

    public string name { get; set; }

    public int monsterGroupId { get; set; }

    public int difficultyType { get; set; }

    public int bossLevel { get; set; }

    public int needStamina { get; set; }

    public int rewardRankExp { get; set; }

    public int rewardUnitExp { get; set; }

    public int rewardGold { get; set; }

    /// <summary>
    /// Alias for randomDropSet; both names share one backing property.
    /// </summary>
    public int randomDropset { get { return randomDropSet; } set { randomDropSet = value; } }

    public int randomDropSet { get; set; }

    public int itemDropSet { get; set; }

    public string difficultyListImage { get; set; }

    /// <summary>
    /// Alias for name.
    /// </summary>
    public string questName { get { return name; } set { name = value; } }

    /// <summary>
    /// Always reports round 1; assignments are ignored.
    /// </summary>
    public int round { get { return 1; } set { } }

    public string battleStage1 { get; set; }

    public string battleStage2 { get; set; }

    public string battleStage3 { get; set; }

    public string questNameKey { get; set; }

    #endregion
}
public struct GdRankingReward : GdBase
{
    #region inherited
    public int id { get; set; }
    #endregion

    public int dungeonType;
    public int difficultyType;
    public int rankType;
    public int rankValue1;
    public int rankValue2;
    public int reward1Type;
    public int reward1Id;
    public int reward1count;
    public int reward2Type;
    public int reward2Id;
    public int reward2count;
    public int reward3Type;
    public int reward3Id;
    public int reward3count;

    /// <summary>
    /// Scans every ranking reward row and keeps those matching both dungeonType and difficultyType,
    /// in table order. difficultyType defaults to 0, and no match gives an empty array.
    /// </summary>
    public static GdRankingReward[] GetRewardList(int dungeonType, int difficultyType = 0)
    {
        GdRankingReward gd = new GdRankingReward();
        List<GdRankingReward> list = new List<GdRankingReward>();
        for (int i = 0; i < DataManager.instance.GdRankingRewardInfo.Count; ++i)
        {
            gd = DataManager.instance.GdRankingRewardInfo.list[i];
            if (gd.dungeonType == dungeonType && gd.difficultyType == difficultyType)
            {
                list.Add(gd);
            }
        }
        return list.ToArray();
    }
}
#endregion
