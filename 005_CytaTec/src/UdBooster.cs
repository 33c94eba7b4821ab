using System;

/// <summary>
/// ブースターの経験値の残り時間
/// </summary>
public struct UdBooster
{
    // 経験値
    public Int32 expBooster;

    // 経験値最終確認時刻
    public DateTime expBoosterTime;

    // ゴールド
    public Int32 goldBooster;

    // ゴールド　最終確認時刻
    public DateTime goldBoosterTime;
}
