/// <summary>
/// ステージ情報・user_stage
/// </summary>
public struct UdStage
{
    //ゾーンID
    public int zoneId;

    //ステージID
    public int stageId;

    //クリア回数
    public int clearCount;

    //クリア状態
    public int clearType;
}
