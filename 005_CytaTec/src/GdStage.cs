/*
 * Stage row whose display name is localized under a key built from its id, falling back to the
 * stored name; it also resolves its quest by questId and parses its UI position string into a
 * Vector3.
 */
using UnityEngine;

public struct GdStage : GdBase
{

    public int id { get; set; }

    public int zoneId;
    public int questId;
    public string stageName
    {
        get
        {
            string stageName = LocalizationManager.GT_Stage(GetKey(), 0);
            if (string.IsNullOrEmpty(stageName)) stageName = _stageName ?? string.Empty;
            return stageName;
        }
        set
        {
            _stageName = value;
        }
    }
    string _stageName;
    public byte difficultyType;
    public byte retry;
    public byte stageMode;

    public int completeDropSet;

    public string stageUi;
    public string stageUiPos;
    public string stageScenario;


    public Vector3 GetStageUiPos()
    {
        return GlobalFunc.GetInstance().StringToVector3(stageUiPos);
    }

    string _key;
    /// <summary>
    /// Built once as "stage_{id}" (id 42 gives "stage_42") and cached; because this is a struct,
    /// the cache stays only with the copy it was computed on.
    /// </summary>
    public string GetKey()
    {
        if (string.IsNullOrEmpty(_key))
        {
            _key = string.Format("stage_{0}", id);
        }
        return _key;
    }

    public GdQuest gdQuest
    {
        get
        {
            return DataManager.instance.GdQuestInfo[questId];
        }
    }
}
