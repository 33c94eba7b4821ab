using System;

/// <summary>
/// 戦闘中ステータス情報・user_quest_temporary
/// </summary>
public struct UdQuestTemporary
{
    //戦闘識別子
    public string uuid;

    //クエストID = (quest_id)
    public int questId;

    //特殊状態の種類[ストーリー選択肢回答時:QUEST_STORY_CHOICE,クエスト中の戦闘フェーズ:QUEST_BATTLE_STATE, 専用ユニットスキル使用：EXPLICIT_USED_SKILL]
    public string tempType;
    
    //ユニット識別子
    public int tempKey;
    
    //特殊値
    public int tempValue;
    
    //日時
    public System.DateTime startDate;
}
