using System;

/// <summary>
/// ダンジョンチケット・user_ticket_dungeon
/// </summary>
public struct UdTicketDungeon
{
    //ユーザー識別子
    public string sNo;

    //ダンジョンスケジュールID
    public int scheduleId;

    //チケットを利用した日時
    public System.DateTime startDate;

    //チケットの使用期限
    public System.DateTime endDate;
}
