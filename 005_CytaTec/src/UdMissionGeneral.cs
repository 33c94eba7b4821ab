/// <summary>
/// [allタイプ]を管理するミッション・user_mission_general 
/// </summary>
public struct UdMissionGeneral
{
    //ユーザー識別子
    public string sNo;

    //ミッションID
    public int missionId;

    //ミッション条件ID
    public int missionType;

    //ミッションカウント
    public int missionCount;

    //0:ミッション条件が未達成
	//1:達成条件を達成している
	//2:報酬を受け取り済み
	//3:常時達成とする
    public int isClear;

	/// <summary>
	/// UdMissionPeriod documents its tabType as 0 for the normal tab and 1 for the banner tab.
	/// </summary>
	public int tabType;
}
