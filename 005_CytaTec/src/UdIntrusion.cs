using System;

/// <summary>
/// 侵攻・user_intrusion
/// </summary>
public struct UdIntrusion
{
    //ユーザー識別子 = (ply_sno)
    public string sNo;

    //戦闘マスタID
    public string uuid;

    //ダンジョンID
    public int dungeonId;

    //ボスID
    public int bossId;

    //侵攻スケジュールid = (smon_intrud_sd_id)
    public int intrusionId;

    //侵攻終了日[YYYYMMDD]
    public System.DateTime endDate;

    //報酬受け取り日[YYYYMMDD]
    public System.DateTime rewardDate;

    //侵攻最大HP
    public int totalHp;

    //侵攻現在HP
    public int currentHp;

    // クリアフラグ[0:ボス未撃破 ,1:ボス撃破済み]
    public string isClear;
}
