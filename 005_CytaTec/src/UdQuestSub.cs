/// <summary>
/// サブクエスト終了時の情報等・user_quest_sub
/// </summary>
public struct UdQuestSub
{
    //ゾーンID
    public int zoneId;

    //ステージID
    public int stageId;

    //クエストID
    public int questId;

    //回収サブクエストID
    public int questSubId;
}
