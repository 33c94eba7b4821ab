/// <summary>
/// Equipment table row whose name localizes through the raw name used as key. Its helpers split the
/// type code and gather attribute ids into arrays.
/// </summary>
public struct GdEquip : GdBase
{
    public int id { get; set; }
    private string _equipName;
    public string equipName
    {
        get
        {
            // The stored name doubles as the localization key; with no entry the key itself is
            // shown, or an empty string if unset.
            var ret = LocalizationManager.GT_Equip(_equipName);
            if (string.IsNullOrEmpty(ret))
                ret = _equipName ?? string.Empty;
            return ret;
        }
        set { _equipName = value; }
    }
    
    public string objName;
    public byte equipGrade;
    public byte equipSortType;
    public short equipType;
    public byte classType;
    public byte valueType;
    public int equipSetId;
    public int equipProductionId;
    public float attackSpeed;
    public int levelMin;
    public int levelMax;
    public int valueMin;
    public int valueMax;
    public float valueCons;
    public int fixedAttr01Id;
    public int fixedAttr02Id;
    public int fixedAttr03Id;
    public int fixedAttr04Id;
    public int specialAttr01Id;
    public int specialAttrRate01;
    public int specialAttr02Id;
    public int specialAttrRate02;
    public int showType;

    /// <summary>
    /// Integer division drops the last two digits, so equipType 305 gives 3.
    /// </summary>
    public int GetEquipType()
    {
        return equipType / 100;
    }

	public int[] GetFixedAttr()
	{
		// Array length follows Global.MAX_EQUIP_OPTION; the first two slots take the fixed
		// attribute ids.
		int[] ret = new int[Global.MAX_EQUIP_OPTION];
		ret[0] = fixedAttr01Id;
		ret[1] = fixedAttr02Id;

		return ret;
	}

	public int[] GetSpecialIdx()
	{
		int[] ret = new int[2];
		ret[0] = specialAttr01Id;
		ret[1] = specialAttr02Id;
		
		return ret;
	}
}
