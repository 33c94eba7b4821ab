/// <summary>
/// Tutorial identifiers; None is -1 so 0 names a real tutorial, and values jump from 8 to 15, 21 to
/// 25, and 26 to 31.
/// </summary>
public enum TutorialFlags
{
    None = -1,
    EquipEnchant = 0,
    EquipTemper = 1,
    TownClassBuild = 2,
    UnitEnchant = 3,
    UnitSkill = 4,
    UnitUpgrade = 5,
    EquipMake = 6,
    TownArmory = 7,
    TownMaterial = 8,
    SPDungeon = 15,
    Dimension = 16,
    Intrusion1 = 17,
    Intrusion2 = 18,
    BossDungeon = 19,
    Raid = 20,
    Chat = 21,
    Potion = 25,
    EXPBooster = 26,
    Quest1_6 = 31,
    TownEquip = 32,
}
