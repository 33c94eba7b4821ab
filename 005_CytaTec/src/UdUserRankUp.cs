/// <summary>
/// プレイヤー熟練度ランクアップ情報・user_user_rank_up
/// </summary>
public struct UdUserRankUp
{
    // 熟練度ランク player.user_rank
    public int userRank;

    // 熟練度経験値 player.user_exp
    public int userExp;

    //　直前の熟練度経験値
    public int userPrevExp;

    // 上昇ランク
    public int rankUp;

    // 直前の熟練度経験値
    public int prevExp;

    // 次の熟練度ランクまでの経験値 player.user_next_exp
    public int nextExp;
}
