/// <summary>
/// Fixed values of the game-data columns, as plain ints so they compare with the byte and int
/// columns without a cast.
/// </summary>
public static class GdDefinesValue
{
    /// <summary>GdItem.itemType.</summary>
    public static class ItemType
    {
        /// <summary>Material that strengthens equipment for gold (EvriViaStrength): the stones GdItem.UpgradeMaterials lists (Item.TYPE.UNIT_COLLECT).</summary>
        public const int GoldUpgrade = 5;
    }

    /// <summary>GdEquip.GetEquipType(): equipType / 100.</summary>
    public static class EquipType
    {
        public const int Main = 1;
        public const int Bonus = 2;
    }
}
