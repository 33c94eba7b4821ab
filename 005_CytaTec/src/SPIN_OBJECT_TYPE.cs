/// <summary>
/// Spin object kinds; END equals 2, the number of kinds before it.
/// </summary>
public enum SPIN_OBJECT_TYPE
{
    NORMAL = 0,
    HERO_TOEHOLD = 1,
    END = 2,
}
