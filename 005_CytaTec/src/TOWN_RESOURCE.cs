/// <summary>
/// GdTownStructureAbility.productionResourceType values that are not an item id: gold and the
/// diamond points (reward kinds 4 and 3, as in SystemRewardInfo.RewardType).
/// </summary>
public enum TOWN_RESOURCE
{
    POINT = 3,
    GOLD = 4,
}
