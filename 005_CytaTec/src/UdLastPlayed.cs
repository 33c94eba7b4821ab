using System;

/// <summary>
/// 最終プレイ情報
/// </summary>
public struct UdLastPlayed
{
    // 難易度タイプ
    public byte difficultyType;

    // 現在クリアしている最大エリア
    public int zoneId;

    // 現在クリアしている最大ステージ
    public int stageId;

    // クリアしているクエストの中で最大のクエストを持っている
    public int questId;

    // 最終プレイ時刻
    public DateTime lastPlayTime;
};
