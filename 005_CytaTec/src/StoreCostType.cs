/// <summary>
/// Kinds of price a store item can carry, including Free.
/// </summary>
public enum StoreCostType
{
    None = 0,
    Gold = 1,
    Diamond = 2,
    ChargedDiamond = 3,
    FriendShipPoint = 4,
    Item = 5,
    Free = 6,
}
