/// <summary>
/// One structure ability row covering production rate and limits, inventory settings and four stat
/// type/value slots. Instance helpers copy the four stat slots into fresh arrays, and GetStatName
/// turns a stat type into a localized name and a unit suffix. The static GetMax helpers find a
/// structure's last level by walking GdTownLevelUpInfo in steps of 10 while parentStructureId stays
/// the same. They then read that id's row from GdTownStructureAbilityInfo.
/// </summary>
public struct GdTownStructureAbility : GdBase
{
    public int id { get; set; }

    public byte structureLevel;
    public byte structureAbilityType;
    public byte townUnitCount;
    public byte townunitExpansionLocation;
    public int productionResourceType;
    public float secPerCount;
    public int sturctureAbilityType;
    public int townUnitRefresh;
    public int maxResourceCount;
    public int startCollectResource;
    public byte inventoryType;
    public short inventoryCount;
    public byte applyType;
    public byte applyTarget;
    public byte targetValue;
    public short statType001;
    public short statType002;
    public short statType003;
    public short statType004;
    public float statValue001;
    public float statValue002;
    public float statValue003;
    public float statValue004;

    public float hourPerCount
    {
        get
        {
            // Multiplies by 3600, e.g. secPerCount 0.5 gives 1800.
            return secPerCount * 3600;
        }
    }

    public short[] GetStatType()
    {
        // Returns a new four-element array on each call, so callers may change it without touching
        // the row.
        short[] statValue = new short[4];
        statValue[0] = statType001;
        statValue[1] = statType002;
        statValue[2] = statType003;
        statValue[3] = statType004;
        return statValue;
    }

    public float[] GetStatValue()
    {
        float[] statValue = new float[4];
        statValue[0] = statValue001;
        statValue[1] = statValue002;
        statValue[2] = statValue003;
        statValue[3] = statValue004;
        return statValue;
    }

    public float[] GetStatRatio()
    {
        // Copies the same four statValue fields as GetStatValue.
        float[] statValue = new float[4];
        statValue[0] = statValue001;
        statValue[1] = statValue002;
        statValue[2] = statValue003;
        statValue[3] = statValue004;
        return statValue;
    }

    public static string GetStatName(short type, ref string statValue)
    {
        // The short is cast straight to Status, so any number is accepted, and values without a
        // case reach default.
        Status status = (Status)type;
        string statName = string.Empty;
        // Cleared first, so flat stats such as atk or hp leave it empty, and percentage stats set
        // it to "%".
        statValue = string.Empty;

        switch (status)
        {
            case Status.criticalRate:
                statName = LocalizationManager.GT_Etc("st_cri_rate");
                statValue = "%";
                break;
            case Status.criticalDmg:
                statName = LocalizationManager.GT_Etc("st_cri_damage");
                statValue = "%";
                break;
            case Status.hitRate:
                statName = LocalizationManager.GT_Etc("st_accuracy_rate");
                statValue = "%";
                break;
            case Status.atk:
                statName = LocalizationManager.GT_Etc("st_atk");
                break;
            case Status.armorPenetration:
                statName = LocalizationManager.GT_Etc("st_armor_penetration");
                statValue = "%";
                break;
            case Status.spell:
                statName = LocalizationManager.GT_Etc("st_magic");
                break;
            case Status.spellPenetration:
                statName = LocalizationManager.GT_Etc("st_magic_penetration");
                statValue = "%";
                break;
            case Status.hp:
                statName = LocalizationManager.GT_Etc("st_hp");
                break;
            case Status.dodge:
                statName = LocalizationManager.GT_Etc("st_dodge");
                statValue = "%";
                break;
            case Status.armor:
                statName = LocalizationManager.GT_Etc("st_armor");
                break;
            case Status.resist:
                statName = LocalizationManager.GT_Etc("st_resist");
                break;
            case Status.str:
                statName = LocalizationManager.GT_Etc("st_str");
                break;
            case Status.dex:
                statName = LocalizationManager.GT_Etc("st_dex");
                break;
            case Status.integer:
                statName = LocalizationManager.GT_Etc("st_int");
                break;
            case Status.con:
                statName = LocalizationManager.GT_Etc("st_con");
                break;
			// Status.none gives an empty name; a type with no matching case returns its number as
			// text, e.g. "999".
			case Status.none:
				return string.Empty;
            default:
                return type.ToString();
        }
        return statName;
    }

    static public float[] GetMaxStatValue(int structureId)
    {
        GdTownStructureAbility statInfo;
        // The values come from the top-level row that GetMaxAbility finds, not from the row this
        // is called on.
        statInfo = GetMaxAbility(structureId);

        float[] statValue = new float[4];
        statValue[0] = statInfo.statValue001;
        statValue[1] = statInfo.statValue002;
        statValue[2] = statInfo.statValue003;
        statValue[3] = statInfo.statValue004;
        return statValue;
    }

    static public float GetMaxsecPerCount(int structureId)
    {
        return GetMaxAbility(structureId).secPerCount;
    }

    static public float GetMaxHourPerCount(int structureId)
    {
        // Applies the same 3600 factor as hourPerCount, but to the top-level row's secPerCount.
        return GetMaxsecPerCount(structureId) * 3600;
    }

    static public int GetMaxResourceCount(int structureId)
    {
        return GetMaxAbility(structureId).maxResourceCount;
    }

    static public short GetMaxInventoryCount(int structureId)
    {
        return GetMaxAbility(structureId).inventoryCount;
    }

    static public byte GetTownUnitCount(int structureId)
    {
        return GetMaxAbility(structureId).townUnitCount;
    }
    
    /** 
    * @brief structureAbility 의 마지막 인덱스를 가져온다.
    * @param structureId : structureInfo의 아이디
    * @return
    **/
    static GdTownStructureAbility GetMaxAbility(int structureId)
    {
        // Example: structureId 1001 has parent 100, row 1011 has parent 100, and row 1021 has
        // parent 200. The loop stops at 1021 and returns ability row 1011. Level rows must sit 10
        // ids apart, and the ability table must use the same ids.
        int baseId = DataManager.instance.GdTownLevelUpInfo[structureId].parentStructureId;
        // The loop has no step limit; it ends only when the row 10 ids further on reports a
        // different parentStructureId.
        while (true)
        {
            const int increaseAmount= 10;
            structureId += increaseAmount;
            if (baseId != DataManager.instance.GdTownLevelUpInfo[structureId].parentStructureId)
            {
                return DataManager.instance.GdTownStructureAbilityInfo[structureId - increaseAmount];
            }
        }
    }
}
