/*
 * Builds the quest list for the stage that the parent SubStageInfo UI points at. Show reads the
 * stage id and the requested quest id from that UI, loads the stage's quests and counts them per
 * difficulty type. It then shows one tab per type that has quests and picks a starting tab; tab
 * index i stands for difficulty type i + 1. Init fills pooled slots with the quests of the
 * selected tab. Each slot reports its selection back through SelectQuestSlot, which pushes the
 * quest id into questInfo. Init and OnClickTab read _gdQuests and _gdStage, so Show must run
 * first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaSubStageInfo_Quest : EvriViaUI
{
	public UIGrid questTypeTabGrid = null;
	public UIToggle[] questTypeTabs;
	public UIGrid _gridQuestSlot;
	public UIScrollView _scrollview;
	public EvriViaSubStageInfo_QuestInfo questInfo = null;
	public GameObject[] _goCloseCollider = null;
    public GameObject _objQuestslot;
    int _selectedTab = 0;
    GdStage _gdStage = default(GdStage);
    GdQuest[] _gdQuests = null;
    List<GdQuest> _filteredGdQuests = new List<GdQuest>(8);
    /// <summary>
    /// Maps each difficulty type to the number of quests with a nonzero id of that type; a tab is
    /// shown only when its type is a key here.
    /// </summary>
    Dictionary<int, int> _questCountOfTypeDict = new Dictionary<int, int>();
	/// <summary>
	/// Pooled slot objects that Init reuses by index; slots beyond the current quest count are
	/// hidden, not destroyed.
	/// </summary>
	List<EvriViaSubStageInfo_QuestSlot> _list = new List<EvriViaSubStageInfo_QuestSlot>();
    
    public EvriViaSubStageInfo subStageInfo
    {
        get
        {
            EvriViaSubStageInfo ui = EvriViaUIManager.Inst.GetUI<EvriViaSubStageInfo>(EvriViaUIManager.Kind.SubStageInfo);
            return ui;
        }
    }
    public int openQuestId
    {
		get;
		private set;
	}
	
	public int lastUnclearedQuestId
	{
		get;
		private set;
	}
	
	public void Awake()
	{
		InitAddEvent();
	}
	
	public override void Show()
	{
		base.Show();
		
		// chapter(stage) 읽기
		int stageId = 0;
		// An unparsable StageID leaves after base.Show, so the stage data and slots from the
		// previous call stay in place.
		if (!int.TryParse(subStageInfo.StageID, out stageId)) {
			return;
		}
		
		_gdStage = DataManager.instance.GdStageInfo[stageId];
		_gdQuests = DataManager.instance.GetGdQuests(stageId);
		
		// go quest id 읽기
		int selectedTab = 0;
		int openTab = 0;
		// SubStageIdx carries a quest id; a match gives the tab to open, and reaching the last
		// quest without a match resets the id to 0.
		int.TryParse(subStageInfo.SubStageIdx, out selectedTab);
		for (int i = 0, count = _gdQuests.Length; i < count; i++) {
			if (_gdQuests[i].id == selectedTab) {
                openTab = _gdQuests[i].difficultyType;
				break;
			} else if (i + 1 == count) {
				selectedTab = 0;
			}
		}
		
		openQuestId = selectedTab;
		
		// 탭 읽기
		_questCountOfTypeDict.Clear();
		
		for (int i = 0; i < _gdQuests.Length; i++) {
			// Entries with id 0 are skipped here and in Init, so they never produce a tab or a
			// slot.
			if (_gdQuests[i].id == 0) {
				continue;
			}
			int questType = _gdQuests[i].difficultyType;
			if (_questCountOfTypeDict.ContainsKey(questType)) {
				_questCountOfTypeDict[questType]++;
			} else {
				_questCountOfTypeDict[questType] = 1;
			}
		}
		
		bool tweenBackup = false;
        int lastUnclearedTab = -1;
		lastUnclearedQuestId = 0;
		
		// type 세팅
		for (int i = 0, count = questTypeTabs.Length; i < count; i++) {
			UIToggle t = questTypeTabs[i];
			
			if (t == null) {
				continue;
			}
			
			int type = i + 1;
			
			// instantTween is forced on so that resetting the toggle skips its transition; the old
			// value is restored afterwards.
			tweenBackup = t.instantTween;
			t.instantTween = true;
			t.Set(false, true);
			NGUITools.SetActive(t.gameObject, _questCountOfTypeDict.ContainsKey(type));
			t.instantTween = tweenBackup;
			
			// The scan stops once a tab yields a nonzero uncleared id. With no requested quest,
			// the chosen tab is the first active tab whose type has an uncleared quest, or else
			// the last active tab. With a requested quest, the tab stays at openTab - 1, while
			// lastUnclearedQuestId comes from the type of tab i.
			if (lastUnclearedQuestId == 0 && t.gameObject.activeSelf) {
                if (openQuestId == 0) lastUnclearedTab = i;
                else if (lastUnclearedTab == -1) lastUnclearedTab = openTab - 1;
				lastUnclearedQuestId = _GetLastUnclearedQuestId(_gdStage.id, i + 1);
			}
		}
        
        // No active tab leaves the index at -1, so it falls back to the first tab.
        if (lastUnclearedTab == -1)
        {
            lastUnclearedTab = 0;
        }
        _selectedTab = lastUnclearedTab;
        
		UIToggle selectedToggle = questTypeTabs[lastUnclearedTab];
		
		tweenBackup = selectedToggle.instantTween;
		selectedToggle.instantTween = true;
		selectedToggle.Set(true, true);
		selectedToggle.instantTween = tweenBackup;
		
		// 선택 잡아주기
		Init();
	}

	void InitAddEvent()
    {
		var closeBtn = gameObject.transform.FindChild("Obj_CloseBtn");
		
		if (closeBtn != null) {
			UIEventListener.Get(closeBtn.gameObject).onClick = OnClickClose;
		}
		
		for (int i = 0; i < questTypeTabs.Length; i++) {
			if (questTypeTabs[i] != null) {
				UIEventListener.Get(questTypeTabs[i].gameObject).onClick = OnClickTab;
			}
		}
		
		for (int i = 0; i < _goCloseCollider.Length; i++)
        {
            UIEventListener.Get(_goCloseCollider[i]).onClick = OnClickClose;
		}
	}
	
	void Init()
    {
		// With no quest game data loaded, the list is left as it is.
		if (DataManager.instance.GdQuestInfo.Count == 0) {
			return;
		}
		
		int questType = _selectedTab + 1;
		
		_filteredGdQuests.Clear();
		
		for (int i = 0; i < _gdQuests.Length; i++) {
			if (_gdQuests[i].id == 0) {
				continue;
			}
			
			if (questType == _gdQuests[i].difficultyType) {
				_filteredGdQuests.Add(_gdQuests[i]);
			}
		}
		
        // Walks over the larger of the filtered quests and the pool: 3 quests and 5 pooled slots
        // fill slots 0 to 2 and hide 3 and 4.
        for (int i = 0, count = Mathf.Max(_filteredGdQuests.Count, _list.Count); i < count; i++)
        {
            if (i < _filteredGdQuests.Count)
            {
                EvriViaSubStageInfo_QuestSlot slot = null;
                
                if (_list.Count > i)
                {
                    slot = _list[i];
                }
                else
                {
                    slot = NGUITools.AddChild(_gridQuestSlot.gameObject, _objQuestslot).GetComponent<EvriViaSubStageInfo_QuestSlot>();
                    _list.Add(slot);
                }

                slot.gameObject.SetActive(true);
                slot.questId = _filteredGdQuests[i].id;
                // The nine-digit padding makes alphabetical name order match numeric id order,
                // e.g. id 1203 gives item(#000001203).
                slot.name = string.Format("item(#{0:000000000})", slot.questId);
                // The owner must be set before Refresh, which reads lastUnclearedQuestId through
                // it.
                slot.subStageInfoQuest = this;
                slot.SetSelect(false);
                slot.Refresh();
                
                // A slot is auto-selected if it is marked new, if it is enabled and its questNext
                // is 0, or if it is the only quest. When several match, each later one replaces
                // the earlier in the info panel.
                if (slot._spriteNew.cachedGameObject.activeSelf ||
                    (!slot._goDisabled.activeSelf && _filteredGdQuests[i].questNext == 0) ||
                    (_filteredGdQuests.Count == 1 && i == 0))
                {
                    slot.SetSelect(true);
                }
            }
            else
            {
                _list[i].gameObject.SetActive(false);
            }
        }
        
        _gridQuestSlot.Reposition();
        _gridQuestSlot.repositionNow = true;
        
        // Runs after the grid lays out its children, so the scroll view resets against the new
        // content size.
        _gridQuestSlot.onReposition = () =>
        {
            _scrollview.ResetPosition();
		};
	}
	
	public void SelectQuestSlot(int questId)
	{
		// Selecting the quest already shown does nothing, so the info panel is not refreshed
		// again. Otherwise every slot's marker is cleared, and the calling slot then sets its own.
		if (questInfo.Questid != questId) {
			for (var i = 0; i < _list.Count; i++) {
				_list[i].SetSelect(false);
			}
			
			if (!questInfo.gameObject.activeSelf) {
				questInfo.gameObject.SetActive(true);
			}
			
			questInfo.Questid = questId;
			questInfo.Refresh();
		}
	}
	
	void OnClickClose(GameObject go)
	{
		SoundManager.PlaySFX("WindowClose");
		EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SubStageInfo).Back();
	}
	
	void OnClickTab(GameObject go)
	{
		SoundManager.PlaySFX("Click");
		
		// Ends up holding the index of the clicked toggle, or the current tab if no toggle
		// matches.
		int prevTab = _selectedTab;
		
		for (int i = 0; i < questTypeTabs.Length; i++) {
			if (questTypeTabs[i] != null && questTypeTabs[i].gameObject == go) {
				prevTab = i;
				break;
			}
		}
		
		if (_selectedTab != prevTab) {
			// 스위치
			_selectedTab = prevTab;
			lastUnclearedQuestId = _GetLastUnclearedQuestId(_gdStage.id, _selectedTab + 1);
			Init();
		}
	}
	
	/// <summary>
	/// Scans the user's quest records for this stage and type and returns the highest quest id with
	/// a clearCount of 0, or 0 if there is none. Uncleared ids 1003 and 1005 return 1005.
	/// </summary>
	int _GetLastUnclearedQuestId(int stageId, int questType)
	{
		var lastUnclearedId = 0;
		
		foreach (var pair in DataManager.instance.UdQuestInfo) {
			var udQuest = pair.Value;
			
			if (udQuest.stageId == stageId) {
				if (DataManager.instance.GdQuestInfo[udQuest.questId].difficultyType == questType) {
					if (lastUnclearedId < udQuest.questId && udQuest.clearCount == 0) {
						lastUnclearedId = udQuest.questId;
					}
				}
			}
		}
		
		return lastUnclearedId;
	}
}
