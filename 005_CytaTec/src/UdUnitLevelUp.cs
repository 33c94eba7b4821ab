/// <summary>
/// ユニットレベルアップ作戦・user_unit_level_up
/// </summary>
public struct UdUnitLevelUp
{
    //ユニット識別子
    public long unitSeq;

    //ユニット表示レベル
    public int unitLevel;

    //上昇レベル
    public int levelUp;

    //（表示用）unit_eqa.unit_exp
    public long unitExp;

    //直前の表示用経験値
    public long unitPrevExp;

    //現在の熟練度経験値 = player.user_exp
    public long prevExp;

    //次の熟練度ランクまでの経験値 = player.user_next_exp
    public long nextExp;
}
