/*
 * Holds dimension stage rows and their unit list rows. The stage name and the quest name key both
 * resolve through the dimension_{id} localization key, and each falls back to its own stored
 * string. Fixed getters make the stage a one-round, single-stage GdQuestBase.
 */
using UnityEngine;

public struct GdDimension : GdBase, GdQuestBase
{
    public int id { get; set; }
    private string _stageName;
    private string _questNameKey;
    private string _key;
    public int stageType;
    public int nextStageId;

    public string stageName
    {
        get
        {
            // e.g. id 12 looks up dimension_12; an empty result falls back to the stored name or
            // an empty string.
            var ret = LocalizationManager.GT_Stage(GetKey(), 0);
            if (string.IsNullOrEmpty(ret))
                ret = _stageName ?? string.Empty;
            return ret;
        }
        set
        {
            _stageName = value;
        }
    }

    public string objName { get; set; }
    public string battleStage1 { get; set; }
    public int needStamina { get; set; }
    public int itemDropSet { get; set; }

    public string questNameKey
    {
        get
        {
            // Same lookup as stageName, so both return the same text whenever the localized entry
            // exists.
            var ret = LocalizationManager.GT_Stage(GetKey(), 0);
            if (string.IsNullOrEmpty(ret))
                ret = _questNameKey ?? string.Empty;
            return ret;
        } 
        set
        {
            _questNameKey = value;
        }
    }

    public string GetKey()
    {
        // Built once and cached; a later id change keeps the first key.
        if (string.IsNullOrEmpty(_key))
        {
            _key = string.Format("dimension_{0}", this.id);
        }
        return _key;
    }

    public short unitLevel;
    public short unitGrade;
    public string unit1Pos;
    public string unit2Pos;
    public string unit3Pos;
    public string unit4Pos;
    public string unit5Pos;
    /// <summary>
    /// Setters on these fixed members discard the value.
    /// </summary>
    public string questName { get { return stageName; } set { } }
    public string battleStage2 { get { return battleStage1; } set { } }
    public string battleStage3 { get { return battleStage1; } set { } }
    public int round { get { return 1; } set { } }
    public int rewardGold { get; set; }
    public int randomDropSet { get; set; }
    public int rewardRankExp { get; set; }
    public int rewardUnitExp { get; set; }
}

/// <summary>
/// Row of five unit ids with a scenario string.
/// </summary>
public struct GdDimensionUnitList : GdBase
{
	public int id{ get; set; }
	public int unitId1{ get; set; }
	public int unitId2{ get; set; }
	public int unitId3{ get; set; }
	public int unitId4{ get; set; }
	public int unitId5{ get; set; }
	public string unitScenario{ get; set; }
}
