/// <summary>
/// 次元の狭間のユニット情報・user_dimension_unit
/// </summary>
public struct UdDimensionUnit
{
    //ユニット情報識別子
    public long unitSeq;

    //生死状態[='1' 死亡]
    public string isAlive;

    //HP
    public int unitHp;

    //MP
    public int unitMp;
}
