/// <summary>
/// Boss dungeon difficulty, 1 to 3 (the difficulty tabs are index + 1).
/// </summary>
public enum Difficulty
{
    EASY = 1,
    NORMAL = 2,
    HARD = 3,
}
