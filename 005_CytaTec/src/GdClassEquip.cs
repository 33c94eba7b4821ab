/// <summary>
/// Per-class equipment rules: attack type, allowed main and sub weapon types, and attack range.
/// </summary>
public struct GdClassEquip : GdBase
{
    public int id { get; set; }
    public byte attackType;
    public short mainWeaponType;
    public short subWeaponType;
    public float attackRange;
}
