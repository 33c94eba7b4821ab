using System;

/// <summary>
/// サブシステム・レイド・レイド情報・user_raid_info
/// </summary>
public struct UdRaidInfo
{
    // ID
    public int id;

    // レイドID
    public int raidId;

    // ボスID01
    public int bossId;

    // ダンジョンID01
    public int dungeonId01;

    // ダンジョンID02
    public int dungeonId02;

    // ダンジョンID03
    public int dungeonId03;

    // 現在の週明けの日付
    public String currentWeek;
}
