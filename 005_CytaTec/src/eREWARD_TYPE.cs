/// <summary>
/// Reward kinds below 20 (larger values are item ids), numbered as the mission rewards:
/// 3 gem, 4 gold, 5 hero soul, 6 blueprint, 7 stamina, 8 friendship points, 9 unit.
/// </summary>
public enum eREWARD_TYPE
{
    TYPE_GEM = 3,
    TYPE_GOLD = 4,
    TYPE_HERO_SOUL = 5,
    TYPE_BLUEPRINT = 6,
    TYPE_STAMINA = 7,
    TYPE_FRIENDSHIP = 8,
    TYPE_UNIT = 9,
}
