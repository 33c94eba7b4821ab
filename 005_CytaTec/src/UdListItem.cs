/// <summary>
/// Pairs an item id with how many of that item.
/// </summary>
public struct UdListItem
{
    public int itemId;

    public int itemCount;
}
