using System;

/// <summary>
/// デイリー開催中ダンジョン・user_daily_dungeon
/// </summary>
public struct UdDailyDungeon
{
    //ユーザー識別子
    public string sNo;

    //戦闘マスタID
    public string uuid;

    //日時
    public System.DateTime startDate;

    // ダンジョンID
    public int dungeonId;
}
