/*
 * One row of the quest list. Awake routes clicks to Toggle. Refresh reads the quest's game data
 * and the user record to set the name, grade stars, complete mark, new mark and disabled overlay.
 * SetSelect forwards a selection to the owning list, so subStageInfoQuest must be set before
 * Refresh or SetSelect(true).
 */
using UnityEngine;

public class EvriViaSubStageInfo_QuestSlot : MonoBehaviour
{
	public UILabel _labelQuestName;
	public UISprite _spriteNew;
	public UISprite _spriteComplete;
	public GameObject _goSelected;
	public GameObject _goDisabled;
	public GameObject _goObjGrade;
	public UIWidget[] _gradeStars;
	
	public int questId
	{
		get;
		set;
	}
	
	public bool selected
	{
		get;
		private set;
	}
	
	public EvriViaSubStageInfo_Quest subStageInfoQuest
	{
		get;
		set;
	}
	
	private void Awake()
	{
		selected = false;
		UIEventListener.Get(gameObject).onClick = Toggle;
	}
	
	public void Toggle(GameObject go)
	{
        // A row with its disabled overlay showing ignores clicks.
        if (_goDisabled.activeSelf) return;
		SetSelect(true);
	}
	
	public void Refresh()
	{
		DataManager mgr = DataManager.instance;
		
		if (mgr.GdQuestInfo.Count == 0) {
			return;
		}
		
		GdQuest quest = mgr.GdQuestInfo[questId];
        UdQuest udQuest = mgr.GetUdQuest(quest.id);
        GdQuestSub[] subs = mgr.GetGdQuestSubs(quest.id);
        int subCount = mgr.GetUdQuestSubsCount(quest.id);
		int subMaxCount = subs.Length;

		_labelQuestName.text = quest.questNameKey;
		
		// 부가미션 수행도 표시
		for(int i = 0; i < 3; i++)
		{
			// Shows one star per completed sub-mission, up to three: a count of 2 shows the first
			// two. _gradeStars needs at least three entries.
			NGUITools.SetActive(_gradeStars[i].cachedGameObject, i < subCount);
		}
		
		NGUITools.SetActive(_spriteComplete.cachedGameObject, udQuest.clearType == 3);

        NGUITools.SetActive(_spriteNew.cachedGameObject, subStageInfoQuest.lastUnclearedQuestId == quest.id);
        
        // A row is enabled when the user has a record for the quest or it is the new one, and its
        // clearType is not 3. The overlay is shown only when a row is neither enabled nor marked
        // complete, so completed rows stay clickable.
        bool isEnable = (udQuest.questId != 0 || _spriteNew.cachedGameObject.activeSelf) && udQuest.clearType != 3;
		_goDisabled.SetActive(!isEnable && !_spriteComplete.cachedGameObject.activeSelf);
	}
	
	public void SetSelect(bool isActive)
	{
		// The list clears every slot's marker when the quest changes, so it must be told before
		// this row shows its own.
		if (isActive)
			subStageInfoQuest.SelectQuestSlot(questId);
		_goSelected.SetActive(isActive);
	}
}
