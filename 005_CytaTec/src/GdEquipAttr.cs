/// <summary>
/// Equipment attribute row with a per-level value and per-grade constant and rate pairs.
/// GetAttrTypeName turns a Status value into a localized label, and GetRate and GetCons pick the
/// pair fields for grades 2 to 5.
/// </summary>
public struct GdEquipAttr : GdBase
{
    public int id { get; set; }
	public string attrProp;
	public short attrType;
	public int valueMin;
	public int valueMax;
	public int valueMinRate;
	public float valuePerLv;
	/// <summary>
	/// Each gradeNNCons and gradeNNRate pair is read by GetCons and GetRate for grade NN.
	/// </summary>
	public float grade02Cons;
	public float grade02Rate;
	public float grade03Cons;
	public float grade03Rate;
	public float grade04Cons;
	public float grade04Rate;
	public float grade05Cons;
	public float grade05Rate;

	/// <summary>
	/// Also used by GdFormationSet for rare stat labels, so its attrType shares the Status
	/// numbering.
	/// </summary>
	public static string GetAttrTypeName( int attrType)
	{
        string attrTypeName = string.Empty;
        // The int is cast to Status without a range check; each listed stat maps to a fixed st_
        // localization key.
        switch ((Status)attrType)
        {
            case Status.criticalRate:
                attrTypeName = LocalizationManager.GT_Etc("st_cri_rate", false);
                break;
            case Status.criticalDmg:
                attrTypeName = LocalizationManager.GT_Etc("st_cri_damage", false);
                break;
            case Status.hitRate:
                attrTypeName = LocalizationManager.GT_Etc("st_accuracy_rate", false);
                break;
            case Status.atk:
                attrTypeName = LocalizationManager.GT_Etc("st_atk", false);
                break;
            case Status.armorPenetration:
                attrTypeName = LocalizationManager.GT_Etc("st_armor_penetration", false);
                break;
            case Status.spell:
                attrTypeName = LocalizationManager.GT_Etc("st_magic", false);
                break;
            case Status.spellPenetration:
                attrTypeName = LocalizationManager.GT_Etc("st_magic_penetration", false);
                break;
            case Status.hp:
                attrTypeName = LocalizationManager.GT_Etc("st_hp", false);
				break;
			case Status.dodge:
				attrTypeName = LocalizationManager.GT_Etc("st_dodge", false);
				break;
			case Status.armor:
				attrTypeName = LocalizationManager.GT_Etc("st_armor", false);
				break;
			case Status.resist:
				attrTypeName = LocalizationManager.GT_Etc("st_resist", false);
				break;
			case Status.str:
				attrTypeName = LocalizationManager.GT_Etc("st_str", false);
				break;
			case Status.dex:
				attrTypeName = LocalizationManager.GT_Etc("st_dex", false);
				break;
			case Status.integer:
				attrTypeName = LocalizationManager.GT_Etc("st_int", false);
				break;
			case Status.con:
				attrTypeName = LocalizationManager.GT_Etc("st_con", false);
				break;
			// Any value without a case returns its decimal text, so an unlisted code still shows
			// something readable.
			default:
                attrTypeName = attrType.ToString();
                break;
        }
        return attrTypeName;        
	}
	
	/// <summary>
	/// Grades 2 to 5 map to their own field; grade 1 or any other value returns 1.0f.
	/// </summary>
	public float GetRate( int grade)
	{
		switch( grade)
		{
            case 2: return grade02Rate;
            case 3: return grade03Rate;
            case 4: return grade04Rate;
            case 5: return grade05Rate;
        }
        
        return 1.0f;
	}

	/// <summary>
	/// Same grade mapping as GetRate, with 1.0f for grades outside 2 to 5.
	/// </summary>
	public float GetCons( int grade)
	{
		switch( grade)
		{
        case 2: return grade02Cons;
        case 3: return grade03Cons;
        case 4: return grade04Cons;
        case 5: return grade05Cons;
        }
        
        return 1.0f;
	}
}
