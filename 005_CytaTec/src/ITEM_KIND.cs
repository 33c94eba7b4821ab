/// <summary>
/// アイテムの種類
/// </summary>
public enum ITEM_KIND
{
    NONE = 0,

    UNION_ITEM = 1,

    EQUIPMENT = 2,

    /// <summary>
    /// END (3) equals the number of members before it, including NONE.
    /// </summary>
    END = 3,
}
