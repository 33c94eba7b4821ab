/// <summary>
/// Tempering cost row for each target grade, with two gold and two diamond costs.
/// </summary>
public struct GdEquipTemperCost : GdBase
{
    public int id { get; set; }
    public int equipGrade;
    public int costGold1;
    public int costGold2;
    public int costDia1;
    public int costDia2;

	/// <summary>
	/// Linear scan that returns the first row whose equipGrade equals nextGrade.
	/// </summary>
	public static GdEquipTemperCost GetEquipTemperCost(int nextGrade)
	{
		GdEquipTemperCost ret = new GdEquipTemperCost();
		for(int i = 0; i < DataManager.instance.GdEquipTemperCostInfo.Count; ++i)
		{
			ret = DataManager.instance.GdEquipTemperCostInfo.list[i];
			if( ret.equipGrade == nextGrade)
				return ret;
		}
		
		return ret;
	}
}
