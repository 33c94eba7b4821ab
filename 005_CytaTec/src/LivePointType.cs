/// <summary>
/// Points that regenerate over time. Stamina is 0: DataManager.GetStaminaMax reads 0 as the
/// user's current rank.
/// </summary>
public enum LivePointType
{
    Stamina = 0,
}
