using System;

/// <summary>
/// 期間ミッション
/// </summary>
public struct UdMissionPeriod
{
    //ミッションID
    public int missionId;

    //通知ボタン種類[=0:通常タブ,1:バナータブ]
    public int tabType;

    //ミッションタイプ
    public int missionType;

    //ミッションカウント
    public int missionCount;

    //0:ミッション条件が未達成
    //1:達成条件を達成している
    //2:報酬を受け取り済み
    //3:常時達成とする
    public int isClear;

    //[報酬受取済み=1]　[報酬受取未=null]
    public string isReward;

    //作成日
    public DateTime createDate;

    //ユーザー識別子
    public string sno;
}
