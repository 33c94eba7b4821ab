/// <summary>
/// Allows one normal attribute id for an equipment type.
/// </summary>
public struct GdEquipNormalAttrList : GdBase
{
    public int id { get; set; }
    public short equipType;
    public short attrId;
}
