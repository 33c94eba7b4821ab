using System;

/// <summary>
/// スタミナと日常消費活動ポイント・user_stamina
/// </summary>
public struct UdStamina
{
    // スタミナ
    public int staminaPoint;

    // スタミナ最終確認時刻
    public System.DateTime staminaTime;

    // 闘技場・アリーナ
    public int arenaPoint;

    // 闘技場・アリーナ　最終確認時刻
    public System.DateTime arenaTime;
}
