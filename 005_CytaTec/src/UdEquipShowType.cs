/// <summary>
/// GdEquip.showType: 1 means the equipment is drawn on the unit's model.
/// </summary>
public enum UdEquipShowType
{
    Show = 1,
}
