/*
 * Builds the boss dungeon slot list for the current boss once the content reply has arrived. Set
 * moves the visible slots into a reuse pool. It then decides from the server time of day whether
 * one of three daily windows is open, and creates one slot per dungeon of the boss named in
 * DataManager.instance.UdRaidInfo. The first slot is selected silently. Selecting a slot writes
 * the dungeon id, its 1-based index and the game mode into Global, where the enter button reads
 * them. Slots react to clicks only while a window is open.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EvriViaBossDungeon_BossList : EvriViaUI
{
	public UIGrid _gridDungeon;
	public GameObject _goDungeonSlot;
	
	public UIScrollView _scrollView;
    
    public UILabel _labelBossName;
    public UILabel _labelDiffculty;
	
	/// <summary>
	/// Stays null only when the boss has no dungeons, because CreateSlot always selects slot 0 when
	/// there is one.
	/// </summary>
	private EvriViaBossDungeon_Slot _currentSlot;
	public EvriViaBossDungeon_Slot CurrentSlot {
		get {
			return _currentSlot;
		}
		private set {
			_currentSlot = value;
		}
	}

    /// <summary>
    /// Filled by SetOpenTime; true only while the current time of day lies inside one of the three
    /// start/end windows.
    /// </summary>
    private bool _isOpen = false;
    public bool IsOpen
    {
        get
        {
            return _isOpen;
        }
        set
        {
            _isOpen = value;
        }
    }

    /// <summary>
    /// Both are times of day. When no window is open, the open time can exceed 24 hours because
    /// SetOpenTime moves a passed start to the next day. The close time is the end of the last
    /// window checked, which is the open window's end when one is open.
    /// </summary>
    private TimeSpan _dateCloseTime;
    private TimeSpan _dateOpenTime;
	
	/// <summary>
	/// _list holds the slots shown now; _listTemp holds hidden ones that Create reuses instead of
	/// instantiating again.
	/// </summary>
	private List<GameObject> _list= new List<GameObject>();
	private List<GameObject> _listTemp= new List<GameObject>();
	
	/// <summary>
	/// Handed to every slot by CreateSlot as its timer line; SetTimerText is what writes it.
	/// </summary>
	private string _timeText = string.Empty;
	
	//보스던전 세팅(컨탠츠 정보가 도착했을때)
	public void Set()
	{
        // Cleared because the slot it pointed to is about to be pooled. The rebuild order is
        // Delete, SetOpenTime, CreateSlot: SetOpenTime must come before CreateSlot, since each
        // slot's colors and clickability read _isOpen.
        _currentSlot = null;

        string front = "";
        // A difficulty other than 1, 2 or 3 leaves the label empty.
        switch (Global.bossDungeondiffculty)
        {
            case 1: { front = LocalizationManager.GT_Etc("stage_level_easy"); break; }
            case 2: { front = LocalizationManager.GT_Etc("stage_level_normal"); break; }
            case 3: { front = LocalizationManager.GT_Etc("stage_level_hell"); break; }
        }
        _labelDiffculty.text = front;

		//보스던전 슬롯 삭제
		Delete();
        //보스던전 오픈 시간 셋팅
        SetOpenTime();
		//보스던전 슬롯 생성
		CreateSlot();
        

	}
	
	/// <summary>
	/// ?정렬
	/// </summary>
	private void Reposition()
	{
		//정렬
		_gridDungeon.sorting = UIGrid.Sorting.Alphabetic; //정렬
		_gridDungeon.Reposition();
		_gridDungeon.repositionNow = true; //바로 실행하도록
        // After the grid lays the slots out, the scroll view is reset to its start position.
        _gridDungeon.onReposition = () => { _scrollView.ResetPosition(); };
	}
	
	/// <summary>
	/// 오브젝트 생성
	/// </summary>
	/// <returns>The create.</returns>
	private GameObject Create()
	{
		GameObject instance = null;
		
		// Reuses the most recently pooled slot, or else instantiates the prefab as a child of the
		// grid. Either way the object is activated and tracked in _list.
		if(_listTemp.Count != 0)
		{
			instance = _listTemp[_listTemp.Count - 1];
			_listTemp.Remove(_listTemp[_listTemp.Count - 1]);
		}
		else
		{
			instance = NGUITools.AddChild (_gridDungeon.gameObject, _goDungeonSlot);
		}
		
		instance.SetActive(true);
		
		_list.Add(instance);
		
		return instance;
	}
	
	/// <summary>
	/// 오브젝트 삭제
	/// </summary>
	private void Delete()
	{
		// Slots are hidden and pooled, never destroyed, so the grid can hold more children than
		// the current dungeon count.
		for(int i=0; i<_list.Count; ++i)
		{
			_list[i].SetActive(false);
			_listTemp.Add(_list[i]);
		}
		
		_list.Clear();
	}
	
	//슬롯생성
	private void CreateSlot()
	{
        GameObject instance = null; 
        // The dungeon list comes from the boss named in UdRaidInfo, which ContentBoss stores
        // before calling Set.
        GdBossDungeon bossDungeonInfo = DataManager.instance.GdBossDungeonInfo[DataManager.instance.UdRaidInfo.bossId];
        int[] dungeons = bossDungeonInfo.GetDungeonList();

        for (int i = 0; i < dungeons.Length; ++i)
        {
            GdBossDungeonList bossDungeonList = GdBossDungeonList.GetBossDungeonList(dungeons[i], RaidInfo.types.BOSS);
                      
            instance = Create();
            // Zero-padded names keep Alphabetic grid sorting in creation order: "002" sorts before
            // "010", while "2" would sort after "10".
            instance.name = string.Format("{0:000}", i);
            EvriViaBossDungeon_Slot slot = instance.GetComponent<EvriViaBossDungeon_Slot>();
            slot.gdBossDungeonList = bossDungeonList;
            
            // Per-iteration copies, so each click lambda captures its own id and 1-based index
            // rather than the shared loop variable.
            int dungeonId = dungeons[i];
            int slotIdx = i + 1;

            //보스이미지 로딩, 남은시간 표시
            slot.Refresh(i + 1, _isOpen, _timeText);

            //처음만 하이라이트 고정
            if (i == 0)
                OnClickDungeonSlot(slot, dungeonId, slotIdx, false);

            // Refresh clears the selection sprite, so the first slot is selected only after it.
            // Setting the handler to null when closed ensures a reused pooled object keeps no
            // handler from an earlier fill.
            if (_isOpen)
            {
                //클릭 이벤트 (선택안됬을때), 선택 되었을때,        
                UIEventListener.Get(instance).onClick = (goValue) => { OnClickDungeonSlot(slot, dungeonId, slotIdx); };
                
            }
            else
            {
                UIEventListener.Get(instance).onClick = null;
            }
        }
            
        
		//오브젝트 정렬
		Reposition();
	}

    private void SetOpenTime()
    {
        //시간 체크
        TimeSpan date;
        // Only hour, minute and second of the server date are used, so every comparison stays
        // within one day.
        TimeSpan dateNow = new TimeSpan(EvriViaUserPointManager.dateTime.Hour, EvriViaUserPointManager.dateTime.Minute, EvriViaUserPointManager.dateTime.Second);
        _dateOpenTime = new TimeSpan();
        _dateCloseTime = new TimeSpan();

        GdBossDungeon info = DataManager.instance.GdBossDungeonInfo[DataManager.instance.UdRaidInfo.bossId];
        // Checks windows 1 to 3 and stops at the first that contains now. With windows
        // 12:00–13:00, 18:00–19:00 and 21:00–22:00 at 15:00, none is open and the open time
        // becomes 18:00. At 23:00 it becomes 12:00, which the rollover below turns into 1.12:00.
        for (int i = 0; i < 3; ++i)
        {
            date = TimeSpan.Parse(info.GetDungeonStartTime(i + 1));
            _dateCloseTime = TimeSpan.Parse(info.GetDungeonEndTime(i + 1));

            if (i == 0)
                _dateOpenTime = date;
            else
            {
                // _dateOpenTime keeps the next upcoming start time seen, or the earliest one when all have passed today.
                if ((date > dateNow) != (_dateOpenTime > dateNow) ? date > dateNow : date < _dateOpenTime)
                    _dateOpenTime = date;
            }

           

            // Both ends of the window count as open.
            _isOpen = (date <= dateNow && dateNow <= _dateCloseTime);

            if (_isOpen)
                break;
        }

        // A start that already passed today moves to the same time tomorrow, so the open time
        // stays after now.
        if (!_isOpen && _dateOpenTime < dateNow)
        {
            _dateOpenTime = _dateOpenTime.Add(new TimeSpan(24, 0, 0));
        }
    }

    private void SetTimerText()
    {
        //던젼 타이머 작동
        TimeSpan date;
       
        string text = string.Empty;
        if (_isOpen)
        {
            date = _dateCloseTime;
            text = LocalizationManager.GT_Etc("bossdungeon_open_text");
        }
        else
        {
            date = _dateOpenTime;
            text = LocalizationManager.GT_Etc("bossdungeon_close_text");
        }

        TimeSpan dateNow = new TimeSpan(EvriViaUserPointManager.dateTime.Hour, EvriViaUserPointManager.dateTime.Minute, EvriViaUserPointManager.dateTime.Second);
        //check time
        if (date <= dateNow)
            SetOpenTime();

        date = date - dateNow;

        //문자열 출력
        string time = string.Empty;
        int cnt = 0;
        if (date.Hours != 0)
        {
            time += string.Format("{0}{1} ", date.Hours, LocalizationManager.GT_Etc("410"));
            cnt += 1;
        }
        if (date.Minutes != 0)
        {
            time += string.Format("{0}{1} ", date.Minutes, LocalizationManager.GT_Etc("411"));
            cnt += 1;
        }
        if (date.Seconds != 0 && cnt < 2)
        {
            time += string.Format("{0}{1}", date.Seconds, LocalizationManager.GT_Etc("412"));
        }
        _timeText = string.Format("{0} {1}", text, time);
    }
	
	/// <summary>
	/// Used both by CreateSlot's silent first selection and by slot clicks. It moves the highlight,
	/// records the choice in Global for OnClickEnter, and shows the boss name.
	/// </summary>
	private void OnClickDungeonSlot(EvriViaBossDungeon_Slot slot, int dungeonId, int slotIdx, bool isSfx = true)
    {
		//선택하고있던 슬롯있으면
		if(_currentSlot != null)
			_currentSlot.SetSpriteSelect(false);
		
		//현재 선택한 슬롯
		if(isSfx)
			SoundManager.PlaySFX("Snd_UI_Button_Click");
		
		_currentSlot = slot;
        
		_currentSlot.SetSpriteSelect(true);
		
		Global.SetGameMode(GameMode.Suppress);
		
		Global.bossDungeonId = dungeonId;
        Global.bossIdx = slotIdx;


        // The boss name shown is that of the head NPC of the dungeon's monster group.
        GdBossDungeonList bossDungeonList = GdBossDungeonList.GetBossDungeonList(Global.bossDungeonId);
        GdMonsterGroup monsterGroup = DataManager.instance.GdMonsterGroupInfo[bossDungeonList.monsterGroup];
        GdNpc bossData = monsterGroup.GetHeadNpc();

        _labelBossName.text = bossData.name;
	}
}
