/// <summary>
/// Equipment set row: four member ids and two set attribute ids.
/// </summary>
public struct GdEquipSet : GdBase
{
    public int id { get; set; }
    public int set01Id;
    public int set02Id;
    public int set03Id;
    public int set04Id;
    public int setAttr01Id;
    public int setAttr02Id;
}
