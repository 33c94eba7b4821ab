/// <summary>
/// 装備スロットの種類
/// </summary>
public enum UdEquipDummyType : byte
{
    None = 0,

    MainWeapon = 1,

    SubWeapon = 2,

    Protective1 = 3,

    Protective2 = 4,

    /// <summary>
    /// Count holds 4, the number of slot values after None.
    /// </summary>
    Count = 4,
}
