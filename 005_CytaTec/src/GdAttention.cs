/// <summary>
/// Table row pairing an item type, name and count with nextId.
/// </summary>
public struct GdAttention : GdBase
{
    public int id { get; set; }
    public int nextId;
    public int itemType;
    public string itemName;
    public int count;
}
