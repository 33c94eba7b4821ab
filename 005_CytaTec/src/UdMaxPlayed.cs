/// <summary>
/// 最大クリア情報・user_max_played
/// </summary>
public struct UdMaxPlayed
{
    //難易度
    public byte difficultyType;
    //プレイしたゾーン
    public int zoneId;
    //プレイしたステージ
    public int stageId;
    //プレイしたクエスト
    public int questId;
};
