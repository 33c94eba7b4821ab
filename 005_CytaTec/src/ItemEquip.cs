/// <summary>
/// Equipment definitions.
/// </summary>
public static class ItemEquip
{
    /// <summary>
    /// UdEquip.valueType, the main stat of a piece: 1 attack, 2 magic, 3 armor, 4 resist.
    /// </summary>
    public enum ItemType
    {
        Sword = 1,
        Magic = 2,
        Armor = 3,
        MagicArmor = 4,
    }
}
