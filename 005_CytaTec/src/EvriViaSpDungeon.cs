/*
 * Drives the special dungeon window, where the player picks a dungeon type tab, a difficulty and a
 * dungeon cell, and sees that choice's drop items. InitData picks the starting tab from
 * Global.dailyDungeonType and rebuilds the schedule dictionaries from the static table. Each tab
 * change sends a ContentDailyDungeon request, and its response rebuilds the cell list through Set.
 * Set creates one cell per scheduled dungeon of the current type and marks it open with
 * _CheckSchedule. After every reposition the first cell in the grid is selected, which refreshes
 * the name, info text and drop list. Dungeon cells and item slots are pooled in active/spare list
 * pairs.
 */
using System.Collections.Generic;
using UnityEngine; 

public class EvriViaSpDungeon : EvriViaUI
{ 
    public EvriViaBossRanking_CommonTop commonTop;
    public UIToggle[] _toggleTab;
	public UIToggle[] toggleDiffculty;
    public GameObject cell;
    public UIGrid grid;
    public UIScrollView scrollView;

    public UIGrid gridItemList;
    public UIScrollView scollViewItemList;

    public UILabel labelBtnText;
    public UILabel labelDungeonName;
    public UIToggle toggleOpenDungeon;

	public UILabel[] labelDifficulty;
	public UILabel[] labelDifficultySelect;
	public UILabel labelInfo;

    private EvriViaSpDungeon_Cell currentCell;
    private InventoryItemSlot itemSlotResource;

    /// <summary>
    /// Scheduled dungeons grouped by type, then keyed by dungeonInfo; a later table row with the
    /// same dungeonInfo replaces the earlier one.
    /// </summary>
    private Dictionary<SPDungeonType, Dictionary<int, GdDailyDungeonSchedule>> _dicDungeonList = new Dictionary<SPDungeonType, Dictionary<int, GdDailyDungeonSchedule>>();
    /// <summary>
    /// Per type, the play days that have at least one scheduled dungeon (the value is always true).
    /// _CheckSchedule and _GetOpenDays read these.
    /// </summary>
    private Dictionary<int, bool> _classOpenSchedule = new Dictionary<int, bool>(); 
    private Dictionary<int, bool> _jewelOpenSchedule = new Dictionary<int, bool>(); 
    private Dictionary<int, bool> _goldOpenSchedule = new Dictionary<int, bool>(); 

    /// <summary>
    /// list holds the cells now in use; listTemp holds hidden cells kept for reuse. The two item
    /// slot lists work the same way.
    /// </summary>
    private List<EvriViaSpDungeon_Cell> list = new List<EvriViaSpDungeon_Cell>();
    private List<EvriViaSpDungeon_Cell> listTemp = new List<EvriViaSpDungeon_Cell>();
    private List<InventoryItemSlot> listItem = new List<InventoryItemSlot>();
    private List<InventoryItemSlot> listItemTemp = new List<InventoryItemSlot>();
    /// <summary>
    /// 1-based difficulty, matched against GdDailyDungeon.difficultyType; toggle index 0 gives 1.
    /// </summary>
    int difficulty = 1;
    /// <summary>
    /// True while a ContentDailyDungeon request is waiting for its reply; OnClickTab ignores clicks
    /// while it is set.
    /// </summary>
    private bool _isSended = false;

    public bool IsSender {
        get { return _isSended; }
        private set { _isSended = value; }
    }

    SPDungeonType currentDungeonType = SPDungeonType.Class;
    public SPDungeonType CurrentDungeonType
    {
        get { return currentDungeonType; }
        private set { currentDungeonType = value; }
    }

    /// <summary>
    /// Day of week reported by the server in the last successful ContentDailyDungeon reply; 0 until
    /// then.
    /// </summary>
    int _currentDay = 0;

    // Use this for initialization
    void Start ()
	{
        // The three tabs map to Class, Jewel and Gold in this order; OnClickTab and InitData rely
        // on the same index order.
        UIEventListener.Get(_toggleTab[0].gameObject).onClick = delegate(GameObject go) { OnClickTab(SPDungeonType.Class); };
		UIEventListener.Get(_toggleTab[1].gameObject).onClick = delegate(GameObject go) { OnClickTab(SPDungeonType.Jewel); };
		UIEventListener.Get(_toggleTab[2].gameObject).onClick = delegate(GameObject go) { OnClickTab(SPDungeonType.Gold); };

		for (int i = 0; i < toggleDiffculty.Length; ++i) {
			// The loop variable is copied so that each delegate keeps its own index; a C# for
			// variable is shared by all iterations.
			int idx = i;
			UIEventListener.Get(toggleDiffculty[i].gameObject).onClick = delegate(GameObject go) { OnClickDifficulty(idx); };
		}

		UIEventListener.Get(toggleOpenDungeon.gameObject).onClick = OnClickOpenDungeon;

		// Only the first min(length) labels of the two arrays are filled, with keys difficulty_1,
		// difficulty_2 and so on.
		for (int i = 0; i < Mathf.Min(labelDifficulty.Length, labelDifficultySelect.Length); ++i) {
			labelDifficulty [i].text = LocalizationManager.GT_Stage (string.Format ("difficulty_{0}", i + 1));
			labelDifficultySelect [i].text = LocalizationManager.GT_Stage (string.Format ("difficulty_{0}", i + 1));
		}
	}

    void Reposition()
    {
        grid.sorting = UIGrid.Sorting.Alphabetic;
        // After the grid lays out, the scroll view is reset and the first child cell is selected
        // without sound, which refreshes the info label, name and drop list.
        grid.onReposition = delegate() {
            scrollView.ResetPosition();

            var list = grid.GetChildList();
            if (list == null || list.Count == 0)
                return;

            var cell = list[0].GetComponent<EvriViaSpDungeon_Cell>();
            if (cell != null)
            {
                OnClickDungeonCell(cell.GetComponent<EvriViaSpDungeon_Cell>(), false);
            }
        };

        grid.Reposition();
        grid.repositionNow = true;
    }
     
    /// <summary>
    /// Finds the table row of the selected cell's group whose difficultyType equals difficulty.
    /// Example: toggle 2 gives difficulty 3, which picks the row with difficultyType 3. With no
    /// selected cell or no matching row, it returns a new default instance.
    /// </summary>
    GdDailyDungeon GetGdDailyDungeon()
    {
        GdDailyDungeon info = new GdDailyDungeon();

        if (currentCell == null)
            return info;

        var info2 = GdDailyDungeon.GetData(currentCell.groupId);
        for (int i=0;i<info2.Length;++i)
        {
            if (difficulty == info2[i].difficultyType)
            {
                info = info2[i];
                break;
            }
        }

        return info;
    }



    /// <summary>
    /// Reuses the last spare cell if there is one, else instantiates the cell template under the
    /// grid. Either way the cell joins list and is activated.
    /// </summary>
    EvriViaSpDungeon_Cell CreateCell()
    {
        EvriViaSpDungeon_Cell instance = null;
        
        if(listTemp.Count > 0)
        {
            int index = listTemp.Count - 1;
            instance = listTemp[index];
            listTemp.RemoveAt(index);
        }
        else
        {
            instance = NGUITools.AddChild(grid.gameObject, cell.gameObject).GetComponent<EvriViaSpDungeon_Cell>();
        }

        list.Add(instance);
        instance.gameObject.SetActive(true);
        return instance;
    }

    /// <summary>
    /// Hides every active cell and moves it to the spare pool, so CreateCell can reuse it later.
    /// </summary>
    void Delete()
    { 
        for (int i = 0; i < list.Count; ++i)
        {
            list[i].gameObject.SetActive(false);
            listTemp.Add(list[i]);
        }

        list.Clear();
    }
     
    /// <summary>
    /// Same pooling as CreateCell. The icon prefab is loaded from Resources once and cached in
    /// itemSlotResource.
    /// </summary>
    InventoryItemSlot CreateItemSlot()
    {
        InventoryItemSlot instance = null;

        if (listItemTemp.Count > 0)
        {
            int index = listItemTemp.Count - 1;
            instance = listItemTemp[index];
            listItemTemp.RemoveAt(index);
        }
        else
        {
            // inits
            if (itemSlotResource == null)
            {
                GameObject prefab = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
                itemSlotResource = prefab.GetComponent<InventoryItemSlot>();
            }

            instance = NGUITools.AddChild(gridItemList.gameObject, itemSlotResource.gameObject).GetComponent<InventoryItemSlot>();
        }

        listItem.Add(instance);
        instance.gameObject.SetActive(true);
        return instance;
    }

    void DeleteItemSlot()
    {
        for (int i = 0; i < listItem.Count; ++i)
        {
            listItem[i].gameObject.SetActive(false);
            listItemTemp.Add(listItem[i]); 
        } 

        listItem.Clear();
    }

	/// <summary>
	/// Resets the window each time it opens: clears cells, turns the open-only filter off, selects
	/// a tab and difficulty, and rebuilds the schedule data.
	/// </summary>
	public override void InitData()
	{
		base.InitData(); 
		Delete(); 

		toggleOpenDungeon.Set(false);

        _isSended = false;

		int tabIdx = 0;
		SPDungeonType tabType = SPDungeonType.None;
        // Values 0 and 1 both open the Class tab, 2 opens Jewel and 4 opens Gold. Any other value
        // logs an error and passes None with tab index 0, so the first tab is highlighted while
        // the type stays None.
        switch (Global.dailyDungeonType)
        {
            case 0:
                {
                    tabIdx = 0;
                    tabType = SPDungeonType.Class;
                }
                break;
            case 1:
                {
                    tabIdx = 0;
                    tabType = SPDungeonType.Class;
                }
                break;
            case 2:
                {
                    tabIdx = 1;
                    tabType = SPDungeonType.Jewel;
                }
                break;
            case 4:
                {
                    tabIdx = 2;
                    tabType = SPDungeonType.Gold;
                }
                break;
            default:
                {
                    Debug.LogError("error!!!");
                }
                break;
        }

		// OnClickTab starts the network request. The reply's call to Set reads _dicDungeonList and
		// the open-day dictionaries, which are rebuilt below.
		OnClickTab(tabType, false);
		for (int i = 0; i < _toggleTab.Length; ++i) 
		{
			_toggleTab [i].Set (i == tabIdx);
		}

		OnClickDifficulty (0, false);
 
        // New instances are created so that no data from an earlier opening is kept.
        _dicDungeonList = new Dictionary<SPDungeonType, Dictionary<int, GdDailyDungeonSchedule>>();
        _classOpenSchedule = new Dictionary<int, bool>(); 
        _jewelOpenSchedule = new Dictionary<int, bool>(); 
        _goldOpenSchedule = new Dictionary<int, bool>();

        DataManager.GdDataCollection<GdDailyDungeonSchedule> info = DataManager.instance.GdDailyDungeonScheduleInfo;
        if (info != null && info.list != null)
        {
            foreach (GdDailyDungeonSchedule data in info.list)
            {
                {
                    SPDungeonType dungeonType = (SPDungeonType)data.dungeonType;
                    if (!_dicDungeonList.ContainsKey(dungeonType))
                    {
                        _dicDungeonList[dungeonType] = new Dictionary<int, GdDailyDungeonSchedule>();
                    }

                    var dict = _dicDungeonList[dungeonType];
                    dict[data.dungeonInfo] = data;
                    _dicDungeonList[dungeonType] = dict;

                    _AddScheduleData(dungeonType, data);
                }
            }
        } 

        CommonTopRefresh();
    }

    private void _AddScheduleData(SPDungeonType type, GdDailyDungeonSchedule data)
    {
        // Records that this type has a dungeon on data.playDay. Types other than the three tabs
        // are not recorded.
        if (type.Equals(SPDungeonType.Class))
        {
            _classOpenSchedule[data.playDay] = true;
        }
        else if (type.Equals(SPDungeonType.Jewel))
        {
            _jewelOpenSchedule[data.playDay] = true;
        }
        else if (type.Equals(SPDungeonType.Gold))
        {
            _goldOpenSchedule[data.playDay] = true;
        }
    }

    /// <summary>
    /// A dungeon counts as open when its play day is today, or when its type has no dungeon
    /// scheduled today at all. Example: Class days {1,3}, today 5, so every Class dungeon is open.
    /// Today 3 means only the day-3 Class dungeon is open. Any other type returns false.
    /// </summary>
    private bool _CheckSchedule(SPDungeonType type, int playDay)
    {
        if (_currentDay.Equals(playDay))
        {
            return true;
        }

        if (type.Equals(SPDungeonType.Class))
        {
            return !_classOpenSchedule.ContainsKey(_currentDay);
        }
        else if (type.Equals(SPDungeonType.Jewel))
        {
            return !_jewelOpenSchedule.ContainsKey(_currentDay);
        }
        else if (type.Equals(SPDungeonType.Gold))
        {
            return !_goldOpenSchedule.ContainsKey(_currentDay);
        }

        return false;
    }

    /// <summary>
    /// Builds the open-days text: the dungeon's own day name, then, if playDay is below 7 and its
    /// type has more than one scheduled day, "/" plus every day with no schedule for that type.
    /// Days are checked in the order 1..6 then 0. Example: Class days {1,2}, playDay 1 gives
    /// day_1/day_3/day_4/day_5/day_6/day_0.
    /// </summary>
    private string _GetOpenDays(SPDungeonType type, int playDay)
    {
        var value = LocalizationManager.GT_Etc(string.Format("day_{0}", playDay));

        if (playDay < 7)
        {
            int tempDay = 0;
            if (type.Equals(SPDungeonType.Class) && _classOpenSchedule.Count > 1)
            {
                for (int i = 0; i < 7; i ++)
                {
                    tempDay = (i + 1) % 7;
                    if (!_classOpenSchedule.ContainsKey(tempDay) || !_classOpenSchedule[tempDay])
                        value += "/" + LocalizationManager.GT_Etc(string.Format("day_{0}", tempDay));
                }
            }
            else if (type.Equals(SPDungeonType.Jewel) && _jewelOpenSchedule.Count > 1)
            {
                for (int i = 0; i < 7; i++)
                {
                    tempDay = (i + 1) % 7;
                    if (!_jewelOpenSchedule.ContainsKey(tempDay) || !_jewelOpenSchedule[tempDay])
                        value += "/" + LocalizationManager.GT_Etc(string.Format("day_{0}", tempDay));
                }
            }
            else if (type.Equals(SPDungeonType.Gold) && _goldOpenSchedule.Count > 1)
            {
                for (int i = 0; i < 7; i++)
                {
                    tempDay = (i + 1) % 7;
                    if (!_goldOpenSchedule.ContainsKey(tempDay) || !_goldOpenSchedule[tempDay])
                        value += "/" + LocalizationManager.GT_Etc(string.Format("day_{0}", tempDay));
                }
            }
        }

        return value;
    }


    /// <summary>
    /// The back action goes through OnClose, so open sub-panels are closed before this window.
    /// </summary>
    public override void Back()
    {
        base.Back();
        OnClose();
    }

	/// <summary>
	/// After hiding, it plays the close sound and shows the mission clear UI.
	/// </summary>
	public override void Hide()
	{
		base.Hide();

		SoundManager.PlaySFX(
			"WindowClose",
			false,
			0.0f,
			float.MaxValue,
			float.MaxValue,
			Vector3.zero,
			null,
			SoundDuckingSetting.DoNotDuck,
			0.0f,
			1.0f
		);

		EvriViaUIManager.Inst.Show (EvriViaUIManager.Kind.Mission_MissionClear, true);
	}

    public void CommonTopRefresh()
    {
        commonTop.Refresh(false);
    }

    /// <summary>
    /// Rebuilds the cell list for currentDungeonType from the pools. It clears the selection, then
    /// hands selection to Reposition, which picks the first cell.
    /// </summary>
    void Set()
    {
        Delete();
        if (cell != null)
        {
            cell.SetActive(false);
        }
         
        currentCell = null;

        if (_dicDungeonList.ContainsKey(currentDungeonType))
        {
            var dic = _dicDungeonList[currentDungeonType];
            if (dic != null)
            {
                foreach (var data in dic)
                {
                    var gdData = data.Value;
                    var dungeonCell = CreateCell();

                    // The open state is computed once per cell and stored by SetData.
                    // OnClickOpenDungeon later filters on the cell's isOpen.
                    bool isOpen = _CheckSchedule((SPDungeonType)data.Value.dungeonType, gdData.playDay);
                    dungeonCell.SetData(gdData, isOpen);
                    dungeonCell.dungeonInfo = _GetOpenDays((SPDungeonType)data.Value.dungeonType, gdData.playDay);
                    // The delegate captures this iteration's dungeonCell, since the variable is
                    // declared inside the loop.
                    UIEventListener.Get(dungeonCell.gameObject).onClick = delegate(GameObject go) { OnClickDungeonCell(dungeonCell); };

                    var open = toggleOpenDungeon.value;
                    // With the open-only toggle on, closed dungeons are hidden; with it off, all
                    // are shown.
                    dungeonCell.gameObject.SetActive(isOpen || !open);
                }
            }
        }

        if (currentCell != null)
        {
            currentCell.SetSelect(true); 
        }
         
        Reposition();
    }

    /// <summary>
    /// Fills the drop list from a drop set and an optional random box set; 0 means none for either.
    /// Old slots go back to the pool first.
    /// </summary>
    void SetDropItem(int dropSetId, int randomDropSet)
    {
        DeleteItemSlot();
        var itemSlot = EvriViaResourceManager.Load<InventoryItemSlot>("UI/Icon/Obj_AllIcon");

        int idx = 0;
        if (dropSetId != 0)
        {
            var dataMgr = DataManager.instance;

			GdDropSet[] list = dataMgr.GetGdDropSets(dropSetId);
            for(int i=0;i<list.Length;++i)
            {
                string itemName = string.Empty;
                string itemDesc = string.Empty;
                string itemComment = string.Empty;

                var info = list[i]; 
                InventoryItemSlot slot = null;

				slot = CreateItemSlot(); 
				// Each new slot is placed 1000 units to the right until the grid repositions it,
				// and its size is set to 50.
				slot.transform.localPosition = Vector3.right * 1000f;
				slot.SetSize(50);
				bool active = true;

                // Types 1 and 6 show an item entry, 2 an equipment entry and 4 the item entry with
                // key 1. Any other type hides the slot.
                switch(info.dropType)
                {
				case 6:
				case 1:	// Item
                    {
                        GdItem itemInfo = dataMgr.GdItemInfo[info.dropId];
						active = itemInfo.id != 0;
						// An item of type 6 is hidden when DataManager's scroll record for that id
						// carries the same id.
						if (itemInfo.itemType == 6)
						{ // Scroll
							UdScroll scroll = DataManager.instance.GetUdScroll (itemInfo.id);

							if (scroll.scrollId == itemInfo.id)
							{
								active = false;
							}
						}
						if (active) {
							slot.SetItem (itemInfo);
							itemName = itemInfo.name;
							itemDesc = itemInfo.description;
							itemComment = EvriViaConfiguration.isTestBuild? "id : " + itemInfo.id : string.Empty;
						}
					}
                    break;
                case 2:	// Equip
                    {
                        GdEquip equipInfo = dataMgr.GdEquipInfo[info.dropId]; 
						active = equipInfo.id != 0;
						if (active) {
							slot.SetItem (equipInfo, 0, false, 0, false);
							itemName = equipInfo.equipName;
							itemComment = EvriViaConfiguration.isTestBuild? "id : " + equipInfo.id : string.Empty;
						}
                    }
                    break; 
                case 4:     // pet
                    {
                        GdItem itemInfo = dataMgr.GdItemInfo[1];
						active = itemInfo.id != 0;
                        slot.SetItem(itemInfo);

						active = itemInfo.id != 0;
						itemName = itemInfo.name;
						itemDesc = itemInfo.description;
						itemComment = EvriViaConfiguration.isTestBuild? "id : " + itemInfo.id : string.Empty;
                    }
					break;
				default:
					active = false;
					break;
                } 

				// The name is the key for the grid's alphabetic sort, for example idx 0 and drop
				// id 123 give "item(#000,123)".
				slot.name = string.Format("item(#{0:000},{1})", idx, info.dropId);
				NGUITools.SetActive(slot.gameObject, active);
				if (active) {
					
					// Holding a slot shows a popup with its name, description and comment;
					// releasing it hides the popup. The lambdas capture this iteration's own
					// variables.
					slot.onPress = () => 
					{
						EvriViaUIManager.Inst.ShowPressPopup(slot.gameObject, itemName, itemDesc, itemComment);
					};

					slot.onRelease = () =>
					{
						EvriViaUIManager.Inst.HidePressPopup();
					};
				}
            }
        }

        if (randomDropSet != 0)
        {
            string itemName = LocalizationManager.GT_Etc("randombox");
            string itemDesc = LocalizationManager.GT_Etc("randombox_desc");
            string itemComment = string.Empty;
            InventoryItemSlot slot = null;

            slot = CreateItemSlot();
            slot.SetSize(50);

            slot.name = string.Format("item(#{0:000},{1})", idx, randomDropSet);
            slot.SetRandomBox(randomDropSet); 
            NGUITools.SetActive(slot.gameObject, true);

			slot.onPress = () => 
            {
                EvriViaUIManager.Inst.ShowPressPopup(slot.gameObject, itemName, itemDesc, itemComment);
            };

            slot.onRelease = () =>
            {
                EvriViaUIManager.Inst.HidePressPopup();
            };
        }

        // The item grid is laid out only when some drop set was given. Inactive slots are skipped,
        // and the parent scroll view is reset after layout.
        if (dropSetId != 0 || randomDropSet != 0)
        {
            gridItemList.sorting = UIGrid.Sorting.Alphabetic;
            gridItemList.hideInactive = true;
            gridItemList.Reposition(); 
            gridItemList.repositionNow = true; 
            gridItemList.onReposition = delegate() {
                gridItemList.transform.parent.GetComponent<UIScrollView>().ResetPosition();
            };
        }
    }

    /// <summary>
    /// Plays the click sound and opens the guide page in a web view with a localized title.
    /// </summary>
    public void OnClickGuide()
    {
        SoundManager.PlaySFX(
            "Snd_UI_Button_Click",
            false,
            0.0f,
            float.MaxValue,
            float.MaxValue,
            Vector3.zero,
            null,
            SoundDuckingSetting.DoNotDuck,
            0.0f,
            1.0f
            );

        GlobalFunc.ShowRENRELIAWebView("http://guide.example/wv/info/detail?docid=10067788&page=2", LocalizationManager.GT_Etc("menu_notification_webview"));
    } 

    /// <summary>
    /// Highlights the tab for type and stores it as current, then asks the server for today's
    /// schedule. The reply rebuilds the cells. A type other than the three tabs leaves every tab
    /// off.
    /// </summary>
    public void OnClickTab(SPDungeonType type, bool isSfx = true)
    {
        if (_isSended)
        {
            return;
        }

        if (isSfx)
        {
            SoundManager.PlaySFX(
                "Snd_UI_Button_Click",
                false,
                0.0f,
                float.MaxValue,
                float.MaxValue,
                Vector3.zero,
                null,
                SoundDuckingSetting.DoNotDuck,
                0.0f,
                1.0f
            );
        }

		for (int i = 0; i < _toggleTab.Length; ++i)
		{
			_toggleTab[i].Set(false);
        }

        switch(type)
        {
            case SPDungeonType.Class:
                _toggleTab[0].Set(true);
                break;
            case SPDungeonType.Jewel:
                _toggleTab[1].Set(true);
                break;
            case SPDungeonType.Gold:
                _toggleTab[2].Set(true);
                break;
        }

        currentDungeonType = type;
        ContentDailyDungeon(); 
    }

	/// <summary>
	/// Highlights the chosen difficulty toggle and shows the drop set of the selected cell at the
	/// new difficulty. With no selected cell, the drop set is that of an empty default row.
	/// </summary>
	void OnClickDifficulty(int idx, bool isSfx = true)
	{
		if(isSfx)
		{
			SoundManager.PlaySFX(
				"Snd_UI_Button_Click",
				false,
				0.0f,
				float.MaxValue,
				float.MaxValue,
				Vector3.zero,
				null,
				SoundDuckingSetting.DoNotDuck,
				0.0f,
				1.0f
			);
		}

		for (int i = 0; i < toggleDiffculty.Length; ++i)
		{
			toggleDiffculty[i].Set (idx == i);
		}

		difficulty = idx + 1;

        GdDailyDungeon info = GetGdDailyDungeon();
        int dropSetid = info.itemDropSet;

        SetDropItem(dropSetid, 0);
	} 

    /// <summary>
    /// Closes the topmost panel first: the sub-stage info, with the party panel if it is open; else
    /// the party edit panel; and only when neither is visible, this window.
    /// </summary>
    public void OnClose()
    {
        var subStageInfo = EvriViaUIManager.Inst.GetUI<EvriViaSubStageInfo>(EvriViaUIManager.Kind.SubStageInfo);
        var ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager_PartyManagerEdit);

        if(subStageInfo != null && subStageInfo.gameObject.activeSelf)
        {
            subStageInfo.Hide();

            var partyPanel = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.PartyManager);
            if (partyPanel != null)
            {
                // If the party panel exists but is already inactive, the method returns without
                // further action.
                if (!partyPanel.gameObject.activeSelf)
                {
                    return;
                }
                partyPanel.Hide();
            }
        }
        else if(ui != null && ui.gameObject.activeSelf)
        {
            ui.Hide();
        }
        else
        {
		    Hide();
        }
    }

    /// <summary>
    /// Needs a selected cell. It sets Daily game mode and the stage for the selected difficulty
    /// row, then opens the sub-stage panel in its special stage state.
    /// </summary>
    public void OnEnter()
    {
        if (currentCell == null)
        {
            Debug.LogError("please select");
            return;
        }

        GdDailyDungeon info = GetGdDailyDungeon();

        EvriViaSubStageInfo subStage = (EvriViaSubStageInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SubStageInfo);
        if (null != subStage)
        {
            Global.SetGameMode(GameMode.Daily);
            Global.SetCurrentModeStageID(info.groupNo, info.id);
            subStage.ShowSubPanel(EvriViaSubStageInfo.STATE.SPECIAL_STAGE);
        }
    }
     
    /// <summary>
    /// Moves the highlight from the previous cell to this one. It updates the info text (the label
    /// is optional) and the dungeon name, then reloads drops for the current difficulty.
    /// </summary>
    void OnClickDungeonCell(EvriViaSpDungeon_Cell cell, bool isSfx = true)
    {
        if (currentCell != null)
        {
			currentCell.SetSelect(false);
        }

        if(isSfx)
        {
            SoundManager.PlaySFX(
                "Snd_UI_Button_Click",
                false,
                0.0f,
                float.MaxValue,
                float.MaxValue,
                Vector3.zero,
                null,
                SoundDuckingSetting.DoNotDuck,
                0.0f,
                1.0f
            );
        }

        currentCell = cell;
        cell.SetSelect(true);

		GdDailyDungeon info = GetGdDailyDungeon();
        int dropSetid = info.itemDropSet;

        if (labelInfo != null)
        {
            labelInfo.text = cell.dungeonInfo;
        }
        // The name is looked up by the cell's dungeonId in the dungeon table.
        labelDungeonName.text = DataManager.instance.GdDailyDungeonInfo[cell.dungeonId].name;
        SetDropItem(dropSetid, 0);
    }

    /// <summary>
    /// Applies the open-only filter to the current cells without a server request. Reposition then
    /// selects the first cell again.
    /// </summary>
    void OnClickOpenDungeon(GameObject go)
    {
        SoundManager.PlaySFX(
            "Snd_UI_Button_Click",
            false,
            0.0f,
            float.MaxValue,
            float.MaxValue,
            Vector3.zero,
            null,
            SoundDuckingSetting.DoNotDuck,
            0.0f,
            1.0f
        );

        var open = toggleOpenDungeon.value;

        for (int i = 0; i < list.Count; i++ )
        {
            list[i].gameObject.SetActive(list[i].isOpen || !open);
        }

        Reposition();
    }

    #region response
    /// <summary>
    /// On code "0", it stores the updated item and resets the selected cell with the returned start
    /// and end dates. It then refreshes the top bar and re-lays the grid. Known failure codes show
    /// localized popups; other codes go to the generic API error handler.
    /// </summary>
    void _UseDailyDungeonTicketResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        var result = res.GetData<NetworkManager.UseDailyDungeonTicketResult>();
 
        if (result.Code.Equals("0")) 
        {
            var tempUdItem = result.UdItem;
            DataManager.instance.UpdateUdItemInfo(new UdItem[] { tempUdItem }, false);
             
            var data = result.UdTicketDungeon;
            currentCell.Set(0,
                currentCell.scheduleId,
                currentCell.dungeonType,
                currentCell.groupId,
                true,
                data.startDate,
                data.endDate);
            var dungeon = EvriViaUIManager.Inst.GetUI<EvriViaSpDungeon>(EvriViaUIManager.Kind.SPDungeon);
            if(dungeon != null)
            {
                dungeon.CommonTopRefresh();
            }
            Reposition();
        }
        else if (result.Code.Equals("1094") || // 개수부족
           result.Code.Equals("1003")) // 해당 아이템이 없을 때
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("special_use_no_ticket"));
        }
        else if (result.Code.Equals("1100"))
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1100"));
        }
        else if (result.Code.Equals("1135"))
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("special_nonuse_dungeon"));
        }
        else if (result.Code.Equals("1134") ||
                result.Code.Equals("1135"))
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("special_already_open_dungeon"));
        }
        else
        {
            NetworkManager.APIError(result.Code);
        }
    }

    #endregion


    #region APIHandler 

    /// <summary>
    /// IsSender is set before sending and cleared when any reply arrives, success or not, so tab
    /// clicks are blocked only while the request is waiting.
    /// </summary>
    void ContentDailyDungeon()
    {
        IsSender = true;

        NetworkManager.ContentDailyDungeon(DataManager.instance.UdUserInfo.sNo, (req, res) => { 
            IsSender = false;
            var result = res.GetData<NetworkManager.ContentDailyDungeonResult>(); 

            if (result.Code.Equals("0"))
            {
                _currentDay = result.dayOfWeek;

                var list = result.UdDailyDungeonScheduleList; 
                // The user schedule store is emptied and refilled by type; entries of type None
                // are skipped, and a later entry of the same type replaces the earlier one.
                DataManager.instance.UdDailyDungeonScheduleList.Clear();
                 
                for (int i = 0; i < list.Length; i ++)
                {
                    var data = list[i];
                    SPDungeonType type = (SPDungeonType)data.dungeonType;
                    if (type == SPDungeonType.None)
                    {
                        continue;
                    }
                    DataManager.instance.UdDailyDungeonScheduleList[type] = data;
                }

                // Set runs only on success; on failure the old cells stay as they were.
                Set();
            }
            else
            {
                NetworkManager.APIError(result.Code);
            }
        });
    }
    #endregion
}
