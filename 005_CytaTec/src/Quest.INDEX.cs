/// <summary>
/// Quest rows in the Stage localization table.
/// </summary>
public partial class Quest
{
    /// <summary>
    /// Column indexes for LocalizationManager.GT_Stage(key, index); column 0 is the name.
    /// </summary>
    public static class INDEX
    {
        public const int QUEST_NAME = 0;
    }
}
