/// <summary>
/// Npc rows in the Npc localization table.
/// </summary>
public class Npc
{
    /// <summary>
    /// Column indexes for LocalizationManager.GT_Npc(key, index); column 0 is the name.
    /// </summary>
    public static class INDEX
    {
        public const int NAME = 0;
    }
}
