/// <summary>
/// Item definitions.
/// </summary>
public static class NKCDefine
{
    /// <summary>GdItem.itemType of usable items.</summary>
    public enum NKM_ITEMUSETYPE
    {
        /// <summary>EXP potions (the type the item info panel offers to consume).</summary>
        NIUT_EXPUP = 8,
    }
}
