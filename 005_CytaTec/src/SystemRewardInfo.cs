/// <summary>
/// Reward definitions.
/// </summary>
public static class SystemRewardInfo
{
    /// <summary>Reward kinds (as the mission rewards number them: 3 gem, 4 gold).</summary>
    public enum RewardType
    {
        GEM = 3,
        GOLD = 4,
    }
}
