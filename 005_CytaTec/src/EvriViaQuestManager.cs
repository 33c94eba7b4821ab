/*
 * Builds the list of sub-quests still open for a sub-stage and reports which of them succeeded.
 * SetSubQuest compares the sub-quest table rows for the stage with the player's cleared records
 * and keeps only the uncleared rows. It uses event-dungeon records when the global game mode is
 * EventDungeon and regular records otherwise. GetSubStageResultString and GetSuccesQuestList then
 * read each kept sub-quest's success flag. Until SetSubQuest has run, subQuests is null and both
 * return empty results.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaQuestManager : MonoBehaviour {
    public EvriViaController gameController
    {
        // Resolves to the shared controller instance on every access instead of caching it.
        get { return EvriViaController.sharedInstance; }
    }

    private int _subStageIndex;

    /// <summary>
    /// Null until the first SetSubQuest call, and replaced by a new list on each later call.
    /// </summary>
    public List<EvriViaSubQuest> subQuests { get; private set; }

    #region MonoBehaviour override functions

    public void Awake()
    {
        
    }

    public void Update()
    {
        
    }

    #endregion

    #region 루미아 이벤트콜백

    public void SetSubQuest(int subStageIndex)
    {
        _subStageIndex = subStageIndex;

        if(Global.gameMode == GameMode.EventDungeon)
        {
            // 이미 클리어 했던 SubQuest 정보를 가져옴
            int[] clearQuestId = DataManager.instance.GetUdEventDungeon(_subStageIndex);

            var gdQuestSubList = DataManager.instance.GetGdQuestSubs(_subStageIndex);
            // The list is recreated before the early return, so a fully cleared stage leaves an
            // empty list rather than the previous stage's entries.
            subQuests = new List<EvriViaSubQuest>();

            // Counts alone decide the all-cleared case: 3 cleared ids against 3 table rows returns
            // at once without comparing any ids.
            if(clearQuestId.Length == gdQuestSubList.Length) {
                return;
            }

            foreach (var gdQuestSub in gdQuestSubList)
            {
                // Linear membership test for each row, so the work grows with table rows times
                // cleared entries.
                if (!CheckInList(gdQuestSub.id, clearQuestId))
                {
                	EvriViaSubQuest evriViaSubQuest = new EvriViaSubQuest ();
                    evriViaSubQuest.SetSubQuest(gdQuestSub);

                    subQuests.Add(evriViaSubQuest);
                }
            }
        }
        else
        {
            // 이미 클리어 했던 SubQuest 정보를 가져옴
            UdQuestSub[] clearQuestId = DataManager.instance.GetUdQuestSubs(_subStageIndex);

            var gdQuestSubList = DataManager.instance.GetGdQuestSubs(_subStageIndex);
            // Same rebuild as the event branch, but cleared entries are records whose questSubId
            // is matched.
            subQuests = new List<EvriViaSubQuest>();

            if (clearQuestId.Length == gdQuestSubList.Length) {
                return;
            }

            foreach (var gdQuestSub in gdQuestSubList)
            {
                if (!CheckInList(gdQuestSub.id, clearQuestId))
                {
                    EvriViaSubQuest evriViaSubQuest = new EvriViaSubQuest();
                    evriViaSubQuest.SetSubQuest(gdQuestSub);

                    subQuests.Add(evriViaSubQuest);
                }
            }
        }
    }

    /// <summary>
    /// Event-dungeon overload that matches against plain cleared ids.
    /// </summary>
    private bool CheckInList(int id, int[] clearQuestId)
    {
        foreach(int questSubId in clearQuestId)
        {
            if(questSubId == id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Regular overload that matches against each cleared record's questSubId.
    /// </summary>
    private bool CheckInList(int id, UdQuestSub[] list)
    {
        foreach(var quest in list)
        {
            if(quest.questSubId == id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Joins the ids of successful sub-quests with commas and no spaces: successes 101 and 103 give
    /// 101,103, and no successes give an empty string.
    /// </summary>
    public string GetSubStageResultString()
    {
        string result = string.Empty;
        if (subQuests != null)
        {
            foreach (var subquest in subQuests)
            {
                if (subquest.success)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += ",";
                    }
                    result += subquest.id.ToString();
                }
            }

            Debug.Log("SubQuestResult : " + result);
        }

        return result;
    }

    /// <summary>
    /// Returns a new array on each call. It is empty when nothing succeeded or when SetSubQuest has
    /// not run.
    /// </summary>
    public GdQuestSub[] GetSuccesQuestList()
    {
        List<GdQuestSub> list = new List<GdQuestSub>();

        if (subQuests != null)
        {
            foreach (var subquest in subQuests)
            {
                if (subquest.success)
                {
                    list.Add(subquest.gdQuestSub);
                }
            }
        }

        return list.ToArray();
    }

    #endregion

}
