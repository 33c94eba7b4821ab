namespace CytaTec
{
    /// <summary>
    /// Bounds of the stat loops a unit runs each time its buffs are summed: every stat type.
    /// </summary>
    public static class StatTypeRoutines
    {
        public const StatType SessionCount = StatType.Count;
    }
}
