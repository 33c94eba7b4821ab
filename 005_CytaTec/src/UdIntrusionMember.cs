using System;

/// <summary>
/// 侵攻パーティーメンバー・user_intrusion_member
/// </summary>
public struct UdIntrusionMember
{
    //ユーザー識別子
    public string uuid;

    //プレイヤーUNo.
    public string sNo;

    //侵攻ポイント
    public int score;

    //戦闘マスタID
    public string battleUuid;

    //変更日時
    public System.DateTime startDate;
}

/// <summary>
/// Same first five fields as UdIntrusionMember plus display data; each field comment names its
/// source column. Here uuid holds the player id, while battleUuid holds the battle.
/// </summary>
public struct UdIntrusionMemberDomain
{
    //ユーザー識別子 player.id
    public string uuid;

    //プレイヤーUNo. player.sno
    public string sNo;

    //侵攻ポイント int
    public int score;

    //戦闘マスタID 
    public string battleUuid;

    //変更日時 
    public System.DateTime startDate;

    // ユニットid = (unit_id) unit.id
    public int unitId;

    // 所持ユーザユニットID = (unm_userno) user_unit.iD
    public long userDelegateUnit;

    // 表示レベル = (unm_unit_lv) unit_eqa.unit_level
    public int unitLevel;

    // 表示グレード = (unm_unit_grade) user_unit.unit_grade_up_count
    public int unitGrade;

    // 現在の熟練度ランク = （player_rank） player.user_rank
    public int userRank;

    // 現在のユーザー名 player.unit_name
    public string nickname;

    // フレンド状態 = (rltUI_attention_id) user_attention.attention_id
    public int friendType;

}
