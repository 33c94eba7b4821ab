using System;

/// <summary>
/// ダンジョンのスケジュール情報・user_dungeon_schedule
/// </summary>
public struct UdDungeonSchedule
{
    //ダンジョンの分類[1:デイリー特殊ダンジョン ,2:メタル ,3:ジュエル ,4:ゴールド ,5:ボスダンジョン ,6:デイリー通常ダンジョン ,7:イベントダンジョン]
    public int dungeonType;

    //ダンジョンスケジュールID
    public int scheduleId;

    //前回のスケジュール情報を取得日時
    public System.DateTime currentDate;
}
