/// <summary>
/// Game definitions.
/// </summary>
public static class Defines
{
    /// <summary>GdItem.itemType.</summary>
    public enum ItemType
    {
        SCROLL = 6,
    }
}
