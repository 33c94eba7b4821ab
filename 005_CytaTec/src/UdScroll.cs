/// <summary>
/// 魔法陣・スクロール・user_scroll
/// </summary>
public struct UdScroll
{
    // スクロールID
    public int scrollId;
}
