/// <summary>
/// Values from SpDungeon to Arena are distinct powers of two, 1 through 64.
/// </summary>
public enum OpenContents
{
    None = 0,
    SpDungeon = 1,
    BossDungeon = 2,
    Dimension = 4,
    Raid = 8,
    Intrusion = 16,
    Chatting = 32,
    Arena = 64,
    End = 65,
}
