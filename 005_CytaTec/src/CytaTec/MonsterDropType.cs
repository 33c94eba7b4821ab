namespace CytaTec
{
    /// <summary>
    /// What a dying enemy leaves (EvriViaUnit.dropType): 1 shows the coin effect, 2 the treasure chest.
    /// </summary>
    public static class MonsterDropType
    {
        public const int ExpItem = 1;
        public const int Body = 2;
    }
}
