/// <summary>
/// Shop rows in the Store localization table.
/// </summary>
public class StoreItem
{
    /// <summary>
    /// Column indexes for LocalizationManager.GT_Store(key, index): name first, then description.
    /// </summary>
    public static class INDEX
    {
        public const int SALE_NAME = 0;
        public const int DESCRIPTION = 1;
    }
}
