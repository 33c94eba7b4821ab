/// <summary>
/// Dungeon kinds the stamina/reset timers look for. RAID is compared with
/// GdDungeonLimitedRank.dungeonType (Raid = 5 there); CLASS and GOLD with
/// GdSpecialDungeonSchedule.dungeonType, numbered as SPDungeonType (Class = 1, Gold = 4).
/// </summary>
public enum eDungeonType
{
    CLASS = 1,
    GOLD = 4,
    RAID = 5,
}
