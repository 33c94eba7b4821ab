/// <summary>
/// Holder of the unlock flags the battle result adds to Global.openContents on a rank up.
/// </summary>
public static class EvriViaPopupOpenContents
{
    /// <summary>
    /// Each flag is the OpenContents bit that GlobalFunc.ShowOpenContent announces with the same
    /// required rank (GdSpecialDungeonSchedule or the same GdDungeonLimitedRank row; intrude and
    /// chatting both at rank 5).
    /// </summary>
    public static class OpenContentsFlags
    {
        public const int Friends = (int)OpenContents.SpDungeon;
        public const int Trial = (int)OpenContents.Dimension;
        public const int Dimension = (int)OpenContents.BossDungeon;
        public const int Raid = (int)OpenContents.Raid;
        public const int Intrude = (int)OpenContents.Chatting;
        public const int BeatLeague = (int)OpenContents.Intrusion;
        public const int EventDungeon = (int)OpenContents.Arena;
    }
}
