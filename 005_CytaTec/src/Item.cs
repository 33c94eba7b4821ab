/// <summary>
/// Item rows in the Item localization table and GdItem.itemType values.
/// </summary>
public class Item
{
    /// <summary>
    /// Column indexes for LocalizationManager.GT_Item(key, index); column 0 is the name.
    /// </summary>
    public static class INDEX
    {
        public const int NAME = 0;
        public const int DESCRIPTION = 1;
        public const int GET_PLACE = 2;
    }

    /// <summary>
    /// GdItem.itemType. UNIT_COLLECT (5) are the stones collected as upgrade materials.
    /// </summary>
    public enum TYPE
    {
        UNIT_COLLECT = 5,
    }
}
