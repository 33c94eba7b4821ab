/// <summary>
/// GdItem.itemType.
/// </summary>
public enum ITEM_TYPE : byte
{
    /// <summary>Hero soul stones (their pickup sound is Snd_SE_Get_Stone).</summary>
    CHAR_SOUL_STONE = 5,
}
