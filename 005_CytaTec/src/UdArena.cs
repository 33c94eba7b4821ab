using System;

/// <summary>
/// アリーナ・user_arena
/// </summary>
public struct UdArena
{
    //作成日
    public string createWeek;

    //ユーザー識別子
    public string sNo;

    //勝ち回数
    public int winCount;

    //負け回数
    public int loseCount;
    
    //戦闘マスタID
    public string uuid;
    
    //対戦相手のユーザーNo
    public string targetSNo;

    //対戦相手のランキング
    public int targetRank;

    //開始日時
    public System.DateTime startDate;

    //プレイヤーのランキング
    public int playerRank;
    
    //プレイヤーの報酬ID
    public int rankingRewardId;
    
    //受け取ったかどうか[0:ない,1:ある]]
    public int isReward;
};
