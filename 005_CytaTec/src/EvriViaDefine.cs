/// <summary>
/// Shared definitions of the out-of-battle screens.
/// </summary>
public static class EvriViaDefine
{
    /// <summary>
    /// GdDropSet.dropType. Item, Equip and Unit are CommonDefine's DropType numbers; Point (3) and
    /// NPCFriendship (4) are the kinds InventoryItemSlot.SetEtc draws as diamond and gold.
    /// </summary>
    public enum eDropType
    {
        Item = 1,
        Equip = 2,
        Point = 3,
        NPCFriendship = 4,
        Unit = 5,
        PickMaterial = 6,
        Structure = 7,
    }
}
