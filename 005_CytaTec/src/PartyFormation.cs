/// <summary>
/// Party formation choices, with Default as the zero value.
/// </summary>
public enum PartyFormation
{
    Default = 0,
    Start = 1,
    Raid = 2,
    Phalanx = 3,
    Loose = 4,
}
