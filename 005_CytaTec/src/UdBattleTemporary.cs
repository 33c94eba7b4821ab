using System;

/// <summary>
/// 戦闘中情報・user_battle_temporary
/// </summary>
public struct UdBattleTemporary
{
    //戦闘識別子
    public string uuid;

    //クエストID
    public int questId;

    //特殊状態の種類[戦闘フェーズ:        BATTLE_STATE,ユニットSP最大値: BATTLE_MAX_SP,撤退カウント: BAIL_COUNT,連撃カウント:GRAND_COMBO_COUNT]
    public string tempType;
    
    //ユニット識別子
    public int tempKey;
    
    //特殊値
    public int tempValue;
    
    //日時
    public System.DateTime startDate;
}
