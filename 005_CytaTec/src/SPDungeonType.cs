/// <summary>
/// Special dungeon kinds, with values 1, 2 and 4 after None.
/// </summary>
public enum SPDungeonType
{
    None = 0,
    Class = 1,
    Jewel = 2,
    Gold = 4,
}
