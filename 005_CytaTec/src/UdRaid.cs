using System;

/// <summary>
/// サブシステム・レイド・user_raid
/// </summary>
public struct UdRaid
{
    // サブシステム識別子
    public string uuid;

    // サブシステム開始日時
    public System.DateTime startDate;

    // レイドID
    public int raidId;

    // レイドリストID
    public int raidListId;

    // ユニットIDリスト（3体までで','区切りで格納）
    public string listUnitId;

    // ユーザーNo.（ユーザーID）
    public string sno;
}
