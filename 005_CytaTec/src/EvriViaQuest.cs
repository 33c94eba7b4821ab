/// <summary>
/// Quest definitions.
/// </summary>
public static class EvriViaQuest
{
    /// <summary>
    /// Content whose entry is limited by rank; the key of its GdDungeonLimitedRank row
    /// (the dungeon type, GdDungeonLimitedRank.DungeonType).
    /// </summary>
    public enum MAIN_LIMIT_TYPE
    {
        RAID = 5,
    }
}
