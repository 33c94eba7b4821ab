/*
 * Holds a formation's per-level bonus row and formats its front, back and rare stat bonuses as
 * localized text. Bonus values sit in CytaTec.SecureValue wrappers behind float and int
 * properties. GetRareStatValue reuses GdEquipAttr.GetAttrTypeName for the stat label, and
 * GetMaxLevel scans all rows of one formation.
 */
using UnityEngine;

public struct GdFormationSet : GdBase
{
    public int id { get; set; }
	public int formationId;
	public int formationLevel;
	public int typeEnd;
	public int goldCost;
	/// <summary>
	/// Each bonus setter wraps the value in a new SecureValue and each getter reads it back as
	/// floatValue or intValue; the formatting methods read only through these properties.
	/// </summary>
	CytaTec.SecureValue _meleeATK;
    public float meleeATK 
	{ 
		get { return _meleeATK.floatValue; } 
		set { _meleeATK = new CytaTec.SecureValue(value); } 
	}

	CytaTec.SecureValue _meleeDEF;
    public float meleeDEF 
	{ 
		get { return _meleeDEF.floatValue; } 
		set { _meleeDEF = new CytaTec.SecureValue(value); } 
	}

	CytaTec.SecureValue _rangeATK;
    public float rangeATK 
	{ 
		get { return _rangeATK.floatValue; } 
		set { _rangeATK = new CytaTec.SecureValue(value); } 
	}
	
	CytaTec.SecureValue _rangeDEF;
    public float rangeDEF 
	{ 
		get { return _rangeDEF.floatValue; } 
		set { _rangeDEF = new CytaTec.SecureValue(value); } 
	}
    
	CytaTec.SecureValue _rareStatType;
    public int rareStatType 
	{ 
		get { return _rareStatType.intValue; } 
		set { _rareStatType = new CytaTec.SecureValue(value); } 
	}

	CytaTec.SecureValue _rareStatValue;
    public float rareStatValue 
	{ 
		get { return _rareStatValue.floatValue; } 
		set { _rareStatValue = new CytaTec.SecureValue(value); } 
	}

	public string GetFrontValueToString()
	{
		string ret = string.Empty;
		// Front shows attack when meleeATK is non-zero, otherwise defense, even if meleeDEF is
		// also zero.
		if( meleeATK != 0.0f)
		{
			// Fractions print as whole percentages: meleeATK 0.15 formats as 15%.
			ret = string.Format("{0} {1:0}% {2}", 
			                    LocalizationManager.GT_Etc("party_formation_ap", false),
			                    meleeATK * 100,
			                    LocalizationManager.GT_Etc("party_formation_increase", false));
		}
		else
		{
			ret = string.Format("{0} {1:0}% {2}",
			                    LocalizationManager.GT_Etc("party_formation_df", false),
			                    meleeDEF * 100,
			                    LocalizationManager.GT_Etc("party_formation_increase", false));
		}

		return ret;
	}

	public string GetBackValueToString()
	{
		string ret = string.Empty;
		// Same rule as the front, using the range values.
		if( rangeATK != 0.0f)
		{
			ret = string.Format("{0} {1:0}% {2}", 
								LocalizationManager.GT_Etc("party_formation_ap", false),
								rangeATK * 100,
								LocalizationManager.GT_Etc("party_formation_increase", false));
		}
		else
		{
			ret = string.Format("{0} {1:0}% {2}",
								LocalizationManager.GT_Etc("party_formation_df", false),
								rangeDEF * 100,
								LocalizationManager.GT_Etc("party_formation_increase", false));
		}
		
		return ret;
	}

	public string GetRareStatValue()
	{
		// Three outcomes: null when no rare stat type is set, empty when its value is zero,
		// otherwise the label with the percentage.
		if( rareStatType == 0)
			return null;

		string rareStatTypeName = GdEquipAttr.GetAttrTypeName(rareStatType);
		if( rareStatValue != 0.0f)
		{
			rareStatTypeName = string.Format("{0} {1:0}% {2}", 
						 					rareStatTypeName,
						 					rareStatValue * 100,
				            				LocalizationManager.GT_Etc("party_formation_increase", false));
		}
		else
		{
			return string.Empty;
		}
		
		return rareStatTypeName;		
	}

	public static int GetMaxLevel( int formationId)
	{
		int ret = 0;
		GdFormationSet info = new GdFormationSet();
		for( int i = 0; i < DataManager.instance.GdFormationSetInfo.Count; ++i)
		{
			info = DataManager.instance.GdFormationSetInfo.list[i];
			if( info.formationId != formationId)
				continue;
			// Keeps the highest formationLevel among rows for this formationId; 0 when none exist.
			if( info.formationLevel > ret)
				ret = info.formationLevel;
		}
		
		return ret;
	}
}
