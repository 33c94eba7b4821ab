/// <summary>
/// ランダムボックス情報
/// </summary>
public struct RandomBox
{
    public int RandomBoxType;

    public int RandomBoxId;

    public int RandomBoxCount;

    /// <summary>
    /// Equipment record of type UdEquip stored with the box's ids.
    /// </summary>
    public UdEquip RandomBoxFixEquip;
}
