/// <summary>
/// Ranking dungeon constants, as ints for switch labels on the table columns.
/// </summary>
public static class RaidInfo
{
    /// <summary>GdRankingReward.dungeonType (the arena's rewards are type 2).</summary>
    public static class types
    {
        public const int BOSS = 1;
    }

    /// <summary>GdRankingReward.rankType: a rank range, a percent range (stored times 100) or a score range.</summary>
    public static class RankType
    {
        public const int RANK = 1;
        public const int PER = 2;
        public const int SCORE = 3;
    }
}
