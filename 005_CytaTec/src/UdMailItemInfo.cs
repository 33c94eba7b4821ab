/// <summary>
/// メール情報
/// </summary>
public struct UdMailItemInfo
{
    // アイテムID
    public int id;

    // 個数
    public int count;
}
