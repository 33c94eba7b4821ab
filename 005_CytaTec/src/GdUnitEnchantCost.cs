/// <summary>
/// Enchant costs for enchant levels 0 to 4, plus stat bonuses, keyed by unitGrade. The first
/// GetGdUnitenchantCost overload scans the list for the first matching unitGrade. It returns the
/// last row when none match, or a default row when the list is empty. The second overload takes
/// that row and picks the cost field for unitEnchant, giving 0 for any level outside 0 to 4.
/// Example: unitEnchant 2 returns enchant2Cost, and unitEnchant 5 returns 0.
/// </summary>
public struct GdUnitEnchantCost : GdBase
{
    public int id { get; set; }
    public int unitGrade;
    public int enchant0Cost;
    public int enchant1Cost;
    public int enchant2Cost;
    public int enchant3Cost;
    public int enchant4Cost;
    public int addStr;
    public int addDex;
    public int addInt;
    public int addCon;

    public static GdUnitEnchantCost GetGdUnitenchantCost(int mainUnitGrade)
    {
        GdUnitEnchantCost aGdUnitenchantCost = new GdUnitEnchantCost();
        for (int i = 0; i < DataManager.instance.GdUnitEnchantCostInfo.Count; ++i)
        {
            aGdUnitenchantCost = DataManager.instance.GdUnitEnchantCostInfo.list[i];
            if (aGdUnitenchantCost.unitGrade == mainUnitGrade)
            {
                break;
            }
        }
        return aGdUnitenchantCost;
    }

    public static int GetGdUnitenchantCost(int mainUnitGrade, int unitEnchant)
    {
        GdUnitEnchantCost aGdUnitenchantCost = GetGdUnitenchantCost(mainUnitGrade);
        int needCost = 0;
        switch (unitEnchant)
        {
            case 0:
                needCost = aGdUnitenchantCost.enchant0Cost;
                break;
            case 1:
                needCost = aGdUnitenchantCost.enchant1Cost;
                break;
            case 2:
                needCost = aGdUnitenchantCost.enchant2Cost;
                break;
            case 3:
                needCost = aGdUnitenchantCost.enchant3Cost;
                break;
            case 4:
                needCost = aGdUnitenchantCost.enchant4Cost;
                break;
        }
        return needCost;
    }
}
