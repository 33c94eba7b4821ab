/// <summary>
/// Enchant rates and gauges for six grades, keyed by unitGrade. GetGdUnitEnchant scans
/// DataManager's list in order and returns the first row whose unitGrade matches. With no match it
/// returns the last row scanned, or a default row when the list is empty.
/// </summary>
public struct GdUnitEnchant : GdBase
{
    public int id { get; set; }
    public int unitGrade;
    public int grade1Rate;
    public int grade1Gauge;
    public int grade2Rate;
    public int grade2Gauge;
    public int grade3Rate;
    public int grade3Gauge;
    public int grade4Rate;
    public int grade4Gauge;
    public int grade5Rate;
    public int grade5Gauge;
    public int grade6Rate;
    public int grade6Gauge;

    public static GdUnitEnchant GetGdUnitEnchant(int materialGrade)
    {
        GdUnitEnchant gdUnitenchantInfo = new GdUnitEnchant();
        for (int i = 0; i < DataManager.instance.GdUnitEnchantInfo.Count; ++i)
        {
            gdUnitenchantInfo = DataManager.instance.GdUnitEnchantInfo.list[i];
            if (gdUnitenchantInfo.unitGrade == materialGrade)
            {
                break;
            }
        }
        return gdUnitenchantInfo;
    }
}
