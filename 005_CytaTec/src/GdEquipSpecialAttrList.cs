/// <summary>
/// Allows one special attribute skill id for an equipment type.
/// </summary>
public struct GdEquipSpecialAttrList : GdBase
{
    public int id { get; set; }
    public short equipType;
    public int skillId;
}
