/*
 * Drives a mission screen with two panels: a general panel whose five tabs list missions grouped
 * by tab type 1 to 5, and a period panel whose three tabs list missions grouped by tab type 1 to
 * 3. Show hides a set of other UIs, clears the tabs and starts a chain of two server requests. The
 * general list response stores its data and builds cells if the general panel is current, then
 * requests the period list. The period list response builds the period cells if that panel is
 * current, sets _loaded and opens the remembered or default tab. Tab badges come from the shared
 * Global.newPeriodMission and Global.newGenerlaMission lists, which the responses rebuild and
 * CheckNew reads.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Screen state lives in the fields below and survives Hide; Show resets the tabs, _loaded and
/// _fromMenu but not _state.
/// </summary>
public class EvriViaUIMission : EvriViaUI
{
    /// <summary>
    /// Selects which panel ChangeState shows and which of the two responses builds cells.
    /// </summary>
    public enum State
    {
        General = 0, 
        Period
    }

    /// <summary>
    /// Daily, Weekly and Monthly match server tabType 1, 2 and 3 in _ListMissionPeriodResponse and
    /// CheckNew; None shows no tab.
    /// </summary>
    public enum PeriodTab
    {
        None = 0,
        Daily,
        Weekly,
        Monthly
    }

    /// <summary>
    /// Battle to Event match data tabType 1 to 5 in _ListMissionGeneralResponse and CheckNew; None
    /// shows no tab.
    /// </summary>
    public enum GeneralTab
    {
        None = 0,
        Battle,
        Unit,
        Equipment,
        Build,
        Event
    }

	/// <summary>
	/// Optional header; Refresh calls its Refresh(false) only when it is assigned.
	/// </summary>
	public EvriViaBossRanking_CommonTop commonTop;

    /// <summary>
    /// Prefab cloned once per mission cell into a grid; Awake loads it from resources when the
    /// inspector leaves it empty.
    /// </summary>
    public GameObject cell;

    public GameObject panelGeneral;
    public GameObject panelPeriod;

    /// <summary>
    /// Period tab toggles; Awake reads each one's Sprite_New child as its badge, so they must be
    /// assigned before Awake runs.
    /// </summary>
    public UIToggle toggleDaily;
    public UIToggle toggleWeekly;
    public UIToggle toggleMonthly;

    /// <summary>
    /// Countdown for the daily and weekly tabs; ChangeTab hides it only for Monthly and switches
    /// its type, and Show hides it while the lists load.
    /// </summary>
    public EvriViaUserTimer timer;

    /// <summary>
    /// Header views of the period tabs; a period mission of type 999 is shown here instead of as a
    /// grid cell.
    /// </summary>
    private EvriViaUIMissionTab _tabDaily;
    private EvriViaUIMissionTab _tabWeekly;
    private EvriViaUIMissionTab _tabMonthly;

    private UIScrollView _scrollViewDaily;
    private UIScrollView _scrollViewWeekly;
    private UIScrollView _scrollViewMonthly;

    private UIGrid _gridDaily;
    private UIGrid _gridWeekly;
    private UIGrid _gridMonthly;

    /// <summary>
    /// Badges on the period toggles, switched on and off by CheckNew.
    /// </summary>
    private GameObject _newDaily;
    private GameObject _newWeekly;
    private GameObject _newMonthly;

    /// <summary>
    /// General tab toggles; like the period toggles, each must be assigned because Awake reads its
    /// Sprite_New child.
    /// </summary>
    public UIToggle toggleBattle;
    public UIToggle toggleUnit;
    public UIToggle toggleEquipment;
    public UIToggle toggleBuild;
    public UIToggle toggleEvent;

    /// <summary>
    /// Roots of the general tabs; unlike the period tabs they carry no header component, so every
    /// general mission becomes a cell.
    /// </summary>
    private GameObject _tabBattle;
    private GameObject _tabUnit;
    private GameObject _tabEquipment;
    private GameObject _tabBuild;
    private GameObject _tabEvent;

    private UIScrollView _scrollViewBattle;
    private UIScrollView _scrollViewUnit;
    private UIScrollView _scrollViewEquipment;
    private UIScrollView _scrollViewBuild;
    private UIScrollView _scrollViewEvent;

    private UIGrid _gridBattle;
    private UIGrid _gridUnit;
    private UIGrid _gridEquipment;
    private UIGrid _gridBuild;
    private UIGrid _gridEvent;

    private GameObject _newBattle;
    private GameObject _newUnit;
    private GameObject _newEquipment;
    private GameObject _newBuild;
    private GameObject _newEvent;

    /// <summary>
    /// Last requested tabs, kept even while _loaded is false so the period response can open them
    /// once the data has arrived.
    /// </summary>
    private PeriodTab _periodTab = PeriodTab.None;
    private GeneralTab _generalTab = GeneralTab.None;

    private State _state = State.General;

    /// <summary>
    /// False from Show until a period response succeeds; while it is false, ChangeTab shows no tab.
    /// </summary>
    private bool _loaded = false;

    /// <summary>
    /// When true, Hide reopens the mission menu instead of the start UI; ChangeState sets it and
    /// Show clears it.
    /// </summary>
    private bool _fromMenu = false;

    /// <summary>
    /// Missions per tab; each response replaces these lists with new ones, so a list read before a
    /// reload is not updated by it.
    /// </summary>
    public List<MissionData> _dailyList = new List<MissionData>();
    public List<MissionData> _weeklyList = new List<MissionData>();
    public List<MissionData> _monthlyList = new List<MissionData>();
    public List<MissionData> _battleList = new List<MissionData>();
    public List<MissionData> _unitList = new List<MissionData>();
    public List<MissionData> _equipmentList = new List<MissionData>();
    public List<MissionData> _buildList = new List<MissionData>();
    public List<MissionData> _eventList = new List<MissionData>();

    /// <summary>
    /// Resolves fields left empty by finding children by fixed names, hides every tab and badge,
    /// and loads the cell prefab. Fields that are already set keep their value.
    /// </summary>
    private void Awake()
    {
        if (panelGeneral == null)
        {
            panelGeneral = transform.FindChild("Panel_General").gameObject;
        }

        if (panelGeneral != null)
        {
            if (_tabBattle == null)
            {
                _tabBattle = panelGeneral.transform.FindChild("Tab_Battle").gameObject;
            }

            if (_tabUnit == null)
            {
                _tabUnit = panelGeneral.transform.FindChild("Tab_Unit").gameObject;
            }

            if (_tabEquipment == null)
            {
                _tabEquipment = panelGeneral.transform.FindChild("Tab_Equipment").gameObject;
            }

            if (_tabBuild == null)
            {
                _tabBuild = panelGeneral.transform.FindChild("Tab_Build").gameObject;
            }

            if (_tabEvent == null)
            {
                _tabEvent = panelGeneral.transform.FindChild("Tab_Event").gameObject;
            }

            // Tabs start hidden; only a ChangeTab after loading shows one.
            if (_tabBattle != null) _tabBattle.gameObject.SetActive(false);
            if (_tabUnit != null) _tabUnit.gameObject.SetActive(false);
            if (_tabEquipment != null) _tabEquipment.gameObject.SetActive(false);
            if (_tabBuild != null) _tabBuild.gameObject.SetActive(false);
            if (_tabEvent != null) _tabEvent.gameObject.SetActive(false);

            // Each tab holds Obj_ItemList with a UIScrollView, whose Obj_ItemGrid child holds the
            // UIGrid that receives cells.
            if (_scrollViewBattle == null)
            {
                _scrollViewBattle = _tabBattle.transform.FindChild("Obj_ItemList").GetComponent<UIScrollView>();
            }

            if (_scrollViewUnit == null)
            {
                _scrollViewUnit = _tabUnit.transform.FindChild("Obj_ItemList").GetComponent<UIScrollView>();
            }

            if (_scrollViewEquipment == null)
            {
                _scrollViewEquipment = _tabEquipment.transform.FindChild("Obj_ItemList").GetComponent<UIScrollView>();
            }

            if (_scrollViewBuild == null)
            {
                _scrollViewBuild = _tabBuild.transform.FindChild("Obj_ItemList").GetComponent<UIScrollView>();
            }

            if (_scrollViewEvent == null)
            {
                _scrollViewEvent = _tabEvent.transform.FindChild("Obj_ItemList").GetComponent<UIScrollView>();
            }

            if (_gridBattle == null)
            {
                _gridBattle = _scrollViewBattle.transform.FindChild("Obj_ItemGrid").GetComponent<UIGrid>();
            }

            if (_gridUnit == null)
            {
                _gridUnit = _scrollViewUnit.transform.FindChild("Obj_ItemGrid").GetComponent<UIGrid>();
            }

            if (_gridEquipment == null)
            {
                _gridEquipment = _scrollViewEquipment.transform.FindChild("Obj_ItemGrid").GetComponent<UIGrid>();
            }

            if (_gridBuild == null)
            {
                _gridBuild = _scrollViewBuild.transform.FindChild("Obj_ItemGrid").GetComponent<UIGrid>();
            }

            if (_gridEvent == null)
            {
                _gridEvent = _scrollViewEvent.transform.FindChild("Obj_ItemGrid").GetComponent<UIGrid>();
            }

            // The badge is a child of the toggle, not of the tab, so this path depends on the
            // inspector toggles rather than on panelGeneral.
            if (_newBattle == null)
            {
                _newBattle = toggleBattle.transform.FindChild("Sprite_New").gameObject;
            }

            if (_newUnit == null)
            {
                _newUnit = toggleUnit.transform.FindChild("Sprite_New").gameObject;
            }

            if (_newEquipment == null)
            {
                _newEquipment = toggleEquipment.transform.FindChild("Sprite_New").gameObject;
            }

            if (_newBuild == null)
            {
                _newBuild = toggleBuild.transform.FindChild("Sprite_New").gameObject;
            }

            if (_newEvent == null)
            {
                _newEvent = toggleEvent.transform.FindChild("Sprite_New").gameObject;
            }

            // Badges stay off until CheckNew reads the shared lists.
            _newBattle.SetActive(false);
            _newUnit.SetActive(false);
            _newEquipment.SetActive(false);
            _newBuild.SetActive(false);
            _newEvent.SetActive(false);
        }

        if (panelPeriod == null)
        {
            panelPeriod = transform.FindChild("Panel_Period").gameObject;
        }

        if (panelPeriod != null)
        {
            if (_tabDaily == null)
            {
                _tabDaily = panelPeriod.transform.FindChild("Tab_Daily").GetComponent<EvriViaUIMissionTab>();
            }

            if (_tabWeekly == null)
            {
                _tabWeekly = panelPeriod.transform.FindChild("Tab_Weekly").GetComponent<EvriViaUIMissionTab>();
            }

            if (_tabMonthly == null)
            {
                _tabMonthly = panelPeriod.transform.FindChild("Tab_Monthly").GetComponent<EvriViaUIMissionTab>();
            }

            // Period tabs start hidden, as the general ones do.
            if (_tabDaily != null) _tabDaily.gameObject.SetActive(false);
            if (_tabWeekly != null) _tabWeekly.gameObject.SetActive(false);
            if (_tabMonthly != null) _tabMonthly.gameObject.SetActive(false);

            if (_scrollViewDaily == null)
            {
                _scrollViewDaily = _tabDaily.transform.FindChild("Obj_ItemList").GetComponent<UIScrollView>();
            }

            if (_scrollViewWeekly == null)
            {
                _scrollViewWeekly = _tabWeekly.transform.FindChild("Obj_ItemList").GetComponent<UIScrollView>();
            }

            if (_scrollViewMonthly == null)
            {
                _scrollViewMonthly = _tabMonthly.transform.FindChild("Obj_ItemList").GetComponent<UIScrollView>();
            }

            if (_gridDaily == null)
            {
                _gridDaily = _scrollViewDaily.transform.FindChild("Obj_ItemGrid").GetComponent<UIGrid>();
            }

            if (_gridWeekly == null)
            {
                _gridWeekly = _scrollViewWeekly.transform.FindChild("Obj_ItemGrid").GetComponent<UIGrid>();
            }

            if (_gridMonthly == null)
            {
                _gridMonthly = _scrollViewMonthly.transform.FindChild("Obj_ItemGrid").GetComponent<UIGrid>();
            }

            if (_newDaily == null)
            {
                _newDaily = toggleDaily.transform.FindChild("Sprite_New").gameObject;
            }

            if (_newWeekly == null)
            {
                _newWeekly = toggleWeekly.transform.FindChild("Sprite_New").gameObject;
            }

            if (_newMonthly == null)
            {
                _newMonthly = toggleMonthly.transform.FindChild("Sprite_New").gameObject;
            }

            _newDaily.SetActive(false);
            _newWeekly.SetActive(false);
            _newMonthly.SetActive(false);
        }

        // The prefab must exist before the first response, because SetList clones it for every
        // grid cell.
        if (cell == null)
        {
            cell = EvriViaResourceManager.Load("UI/Mission/Obj_MissionCell") as GameObject;
        }


        // With _loaded false, both calls hide every tab whatever their argument. None also leaves
        // the timer active, because None is not Monthly.
        ChangeTab(PeriodTab.None);
        ChangeTab(GeneralTab.None);
    }

    /// <summary>
    /// Each button handler plays the click sound and opens its tab; before loading finishes, the
    /// choice is only remembered.
    /// </summary>
    public void ShowDailyTab()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        ChangeTab(PeriodTab.Daily);
    }

    public void ShowWeeklyTab()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        ChangeTab(PeriodTab.Weekly);
    }

    public void ShowMonthlyTab()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        ChangeTab(PeriodTab.Monthly);
    }

    public void ShowBattleTab()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        ChangeTab(GeneralTab.Battle);
    }

    public void ShowUnitTab()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        ChangeTab(GeneralTab.Unit);
    }

    public void ShowEquipmentTab()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        ChangeTab(GeneralTab.Equipment);
    }

    public void ShowBuildTab()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        ChangeTab(GeneralTab.Build);
    }

    public void ShowEventTab()
    {
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        ChangeTab(GeneralTab.Event);
    }

    /// <summary>
    /// Hides each UI kind listed below that is currently active, then shows this one and starts
    /// loading its data.
    /// </summary>
    public override void Show()
    {
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }
        
        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSide);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSkill);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgrade);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroManagementList);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_CraftItem);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Inventory_InvenSide);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroUpgrade);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroInfo);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroEnhanced);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSell);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_EquipItem);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemRefinement);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_ItemUpgradeSelect);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.FriendsManagement);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.SpecialStage_BossDungeon);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop_Item);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Post);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Menu);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }

        ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.TownInfo);
        if (ui != null && ui.gameObject.activeSelf == true)
        {
            ui.Hide();
        }
        // base.Show runs only after the other UIs are hidden.
        base.Show();

        // Only z changes; x and y keep their values.
        Vector3 pos = this.transform.localPosition;
        pos.z = -2000.0f;
        this.transform.localPosition = pos;

        // Storing None means the end of loading opens Daily or Battle instead of the tab from the
        // previous visit.
        ChangeTab(PeriodTab.None);
        ChangeTab(GeneralTab.None);

        _loaded = false;
        _fromMenu = false;

		// Runs after ChangeTab, which would otherwise leave the timer active. The ChangeTab at the
		// end of loading shows the timer again.
		if (timer != null)
        {
            timer.gameObject.SetActive(false);
        }

        // Starts the request chain: the general response then requests the period list.
        NetworkManager.ListMissionGeneral(DataManager.instance.UdUserInfo.sNo, _ListMissionGeneralResponse);

        EvriViaUIMissionCleared.Reset();
    }

    /// <summary>
    /// Destroys all cells after hiding. When opened from the mission menu it shows that menu again.
    /// Otherwise it shows the open content and falls back to the start UI when ShowOpenContent
    /// returns false.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        _RemoveItems();

        if (_fromMenu == true)
        {
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionMenu, true);
        }
        else
        {
            if (GlobalFunc.GetInstance().ShowOpenContent() == false)
            {
                GlobalFunc.GetInstance().ShowStartUI();
            }

            // Only the non-menu path resets the main UI state.
            Global.mainUIState = MainUIState.None;
        }
    }

    /// <summary>
    /// Plays the click after base.Back, then runs this class's Hide with its cleanup and return
    /// logic.
    /// </summary>
    public override void Back()
    {
        base.Back();
        SoundManager.PlaySFX("Click", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0.0f, 1.0f);
        Hide();
    }

    /// <summary>
    /// Stores the tab first, then swaps in None while data is not loaded, so nothing is shown while
    /// the request is pending. The period response can still reopen the stored tab. Example:
    /// clicking Weekly during loading keeps all tabs hidden, and the final ChangeTab(_periodTab)
    /// opens Weekly.
    /// </summary>
    public void ChangeTab(PeriodTab tab)
    {
		_periodTab = tab;

        if (_loaded == false)
        {
            tab = PeriodTab.None;
        }

        toggleDaily.Set(tab == PeriodTab.Daily, true);
        toggleWeekly.Set(tab == PeriodTab.Weekly, true);
        toggleMonthly.Set(tab == PeriodTab.Monthly, true);

        if (_tabDaily != null) _tabDaily.gameObject.SetActive(tab == PeriodTab.Daily);
        if (_tabWeekly != null) _tabWeekly.gameObject.SetActive(tab == PeriodTab.Weekly);
        if (_tabMonthly != null) _tabMonthly.gameObject.SetActive(tab == PeriodTab.Monthly);

        // The timer is active for every tab but Monthly, including None. Its type changes only for
        // Daily and Weekly, so None keeps the last type.
        if (timer != null)
        {
            timer.gameObject.SetActive(tab != PeriodTab.Monthly);

            if (tab == PeriodTab.Daily)
            {
                timer.type = EvriViaUserTimer.TimerType.Today;
            }
            else if (tab == PeriodTab.Weekly)
            {
                timer.type = EvriViaUserTimer.TimerType.Weekend;
            }
        }

        // Refresh repositions every grid, resets every scroll view and rechecks badges, not only
        // those of the selected tab.
        Refresh();
    }

	/// <summary>
	/// Same scheme for the general panel: the tab is stored even when not loaded, and None is shown
	/// until the data arrives. This overload leaves the timer alone.
	/// </summary>
	public void ChangeTab(GeneralTab tab)
    {
		_generalTab = tab;

        if (_loaded == false)
        {
            tab = GeneralTab.None;
        }

        toggleBattle.Set(tab == GeneralTab.Battle, true);
        toggleUnit.Set(tab == GeneralTab.Unit, true);
        toggleEquipment.Set(tab == GeneralTab.Equipment, true);
        toggleBuild.Set(tab == GeneralTab.Build, true);
        toggleEvent.Set(tab == GeneralTab.Event, true);

        if (_tabBattle != null) _tabBattle.SetActive(tab == GeneralTab.Battle);
        if (_tabUnit != null) _tabUnit.SetActive(tab == GeneralTab.Unit);
        if (_tabEquipment != null) _tabEquipment.SetActive(tab == GeneralTab.Equipment);
        if (_tabBuild != null) _tabBuild.SetActive(tab == GeneralTab.Build);
        if (_tabEvent != null) _tabEvent.SetActive(tab == GeneralTab.Event);

        Refresh();
    }

    /// <summary>
    /// Sets the active panel and chooses which response builds cells. Show resets _fromMenu, so a
    /// true fromMenu survives only if this is called after Show; _state is not reset by Show.
    /// </summary>
    public void ChangeState(State state, bool fromMenu = false)
    {
        _fromMenu = fromMenu;
        _state = state;
        panelGeneral.SetActive(_state == State.General);
        panelPeriod.SetActive(_state == State.Period);
    }

    /// <summary>
    /// On code "0" it stores the user's general missions in DataManager and replaces the five
    /// general lists. If the general panel is current, it rebuilds that panel's cells and badges,
    /// and in either state it then requests the period list. On any other code it reports the error
    /// and the chain stops, leaving _loaded false.
    /// </summary>
    private void _ListMissionGeneralResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ListMissionGeneralResult result 
            = res.GetData<NetworkManager.ListMissionGeneralResult>();

        if (result.Code.Equals("0") == true)
        {
            UdMissionGeneral[] infos = result.UdMissionGeneral;
            DataManager.instance.UdMissionGeneralInfo = infos;
            DataManager.GdDataCollection<GdMissionGeneral> missions = DataManager.instance.GdMissionGeneralInfo;

            // Lists are replaced even in the Period state, where they stay empty because the loop
            // below is skipped.
            _battleList = new List<MissionData>();
            _unitList = new List<MissionData>();
            _equipmentList = new List<MissionData>();
            _buildList = new List<MissionData>();
            _eventList = new List<MissionData>();

            if (_state == State.General)
            {
                // Clears the cells of all eight grids and the general badge set before rebuilding.
                _RemoveItems();
                Global.newGenerlaMission.Clear();
                foreach (UdMissionGeneral info in infos)
                {
                    GdMissionGeneral data = missions[info.missionId];

                    // Entries whose data type differs from the server's type are skipped, as are
                    // entries below whose data missionCount is zero or less.
                    if (data.missionType == info.missionType)
                    {
                        // getReward is always false here, so any cleared general mission marks its
                        // tab as new.
                        MissionData missionData = new MissionData(data, info.missionCount, data.tabType, info.isClear == 1, false);

                        if (data.missionCount > 0)
                        {
                            // tabType picks the tab; any value outside 1 to 5 adds no cell.
                            if (data.tabType == 1)
                            {
                                // Passes no header, so the mission becomes a grid cell. The grid
                                // is repositioned per cell only for the tab already stored in
                                // _generalTab.
                                SetList(_battleList, missionData, _gridBattle, null, _generalTab == GeneralTab.Battle);
                            }
                            else if (data.tabType == 2)
                            {
                                SetList(_unitList, missionData, _gridUnit, null, _generalTab == GeneralTab.Unit);
                            }
                            else if (data.tabType == 3)
                            {
                                SetList(_equipmentList, missionData, _gridEquipment, null, _generalTab == GeneralTab.Equipment);
                            }
                            else if (data.tabType == 4)
                            {
                                SetList(_buildList, missionData, _gridBuild, null, _generalTab == GeneralTab.Build);
                            }
                            else if (data.tabType == 5)
                            {
                                SetList(_eventList, missionData, _gridEvent, null, _generalTab == GeneralTab.Event);
                            }

                            // The Contains check keeps each tab type once in the shared list.
                            if (missionData.getReward == false && missionData.isCleared == true && Global.newGenerlaMission.Contains(data.tabType) == false)
                            {
                                Global.newGenerlaMission.Add(data.tabType);
                            }
                        }
                    }
                }
                CheckNew();
                // The event toggle is hidden when no event mission got past the filters above.
                if (toggleEvent != null)
                {
                    toggleEvent.gameObject.SetActive(_eventList.Count > 0);
                }

                // Scrolling is enabled only when a grid has more than three cells: three cells
                // leave it off, four turn it on.
                _scrollViewBattle.enabled = _gridBattle.transform.childCount > 3;
                _scrollViewUnit.enabled = _gridUnit.transform.childCount > 3;
                _scrollViewEquipment.enabled = _gridEquipment.transform.childCount > 3;
                _scrollViewBuild.enabled = _gridBuild.transform.childCount > 3;
                _scrollViewEvent.enabled = _gridEvent.transform.childCount > 3;
            }

            // Sent in either state, because only the period response sets _loaded and opens a tab.
            NetworkManager.ListMissionPeriod(DataManager.instance.UdUserInfo.sNo, _ListMissionPeriodResponse);
        }
        else
        {
            NetworkManager.APIError(result.Code, string.Empty);
        }
    }

    /// <summary>
    /// On code "0" it stores the user's period missions and replaces the three period lists. If the
    /// period panel is current, it rebuilds the period cells, headers and badges. It then sets
    /// _loaded and opens the stored tab for the current state, falling back to Daily or Battle when
    /// that tab is None.
    /// </summary>
    private void _ListMissionPeriodResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ListMissionPeriodResult result 
            = res.GetData<NetworkManager.ListMissionPeriodResult>();

        if (result.Code.Equals("0") == true)
        {
            UdMissionPeriod[] infos = result.UdMissionPeriod;
            DataManager.instance.UdMissionPeriodInfo = infos;
            DataManager.GdDataCollection<GdMissionPeriod> missions = DataManager.instance.GdMissionPeriodInfo;

            _dailyList = new List<MissionData>();
            _weeklyList = new List<MissionData>();
            _monthlyList = new List<MissionData>();

            // In the general state the period badge set is left as it was, so CheckNew keeps
            // showing the earlier period badges.
            if (_state == State.Period)
            {
                _RemoveItems();
                Global.newPeriodMission.Clear();

                foreach (UdMissionPeriod info in infos)
                {
                    // A period record groups several missions; only those whose type equals the
                    // server's missionType are used, so one record can yield more than one cell.
                    GdMissionPeriod data = missions[info.missionId];
					List<GdMissionData> missionGroup = data.missionList;
                    foreach (GdMissionData mission in missionGroup)
                    {
                        if (mission.type == info.missionType)
                        {
                            // Here the claim state comes from isReward being "Y", and tabType
                            // comes from the server record rather than from the data.
                            MissionData missionData = new MissionData(mission, info.missionCount, info.tabType, info.isClear == 1, info.isReward.Equals("Y"));

                            // Missions with a target count of zero or less get neither a cell nor
                            // a badge.
                            if (mission.targetCount > 0)
                            {
                                // Passing the tab's header sends a type 999 mission to the header;
                                // every other mission becomes a grid cell.
                                if (info.tabType == 1)
                                {
                                    SetList(_dailyList, missionData, _gridDaily, _tabDaily, _periodTab == PeriodTab.Daily);
                                }
                                else if (info.tabType == 2)
                                {
                                    SetList(_weeklyList, missionData, _gridWeekly, _tabWeekly, _periodTab == PeriodTab.Weekly);
                                }
                                else if (info.tabType == 3)
                                {
                                    SetList(_monthlyList, missionData, _gridMonthly, _tabMonthly, _periodTab == PeriodTab.Monthly);
                                }

                                if (missionData.getReward == false && missionData.isCleared == true)
                                {
									// A cleared, unclaimed monthly mission of type 999 marks no
									// badge; the same type on the daily or weekly tab still does.
									if (info.tabType == 3 && mission.type == 999)
										continue;

                                    if (Global.newPeriodMission.Contains(info.tabType) == false)
                                    {
                                        Global.newPeriodMission.Add(info.tabType);
                                    }
                                }
                            }
                        }
                    }
                }

                // CheckNew runs here and again inside Refresh after the grids are laid out.
                CheckNew();

                Refresh();

                // Type 999 missions sit in headers, not grids, so they don't count toward the
                // more-than-three threshold.
                _scrollViewDaily.enabled = _gridDaily.transform.childCount > 3;
                _scrollViewWeekly.enabled = _gridWeekly.transform.childCount > 3;
                _scrollViewMonthly.enabled = _gridMonthly.transform.childCount > 3;
            }

            // Set only after a successful period response; the ChangeTab calls below are the first
            // to show a tab for this visit.
            _loaded = true;

            if (_state == State.Period)
            {
				// Example: with _periodTab None after Show, Daily opens; if Monthly was clicked
				// during loading, Monthly opens.
				ChangeTab(_periodTab == PeriodTab.None ? PeriodTab.Daily : _periodTab);
            }
            else
            {
				ChangeTab(_generalTab == GeneralTab.None ? GeneralTab.Battle : _generalTab);
            }
        }
        else
        {
            NetworkManager.APIError(result.Code, string.Empty);
        }
    }
    
    /// <summary>
    /// Adds the mission to list. Unless it is a type 999 mission given a header, it clones the cell
    /// prefab into grid, fills the cell and gives it a back-reference to this UI. reposition lays
    /// the grid out after each added cell, and callers pass true only for the tab stored as
    /// current. Returns the same list it was given.
    /// </summary>
    public List<MissionData> SetList(List<MissionData> list, MissionData missionData, UIGrid grid, EvriViaUIMissionTab tab, bool reposition = false)
    {
        GameObject newObject = null;
        list.Add(missionData);

        int index = _dailyList.Count;

		// General missions always pass a null tab, so this branch is only taken for period
		// missions.
		if (tab != null && missionData.type.Equals(999))
        {
            tab.Set(missionData);
        }
        else
        {
            newObject = NGUITools.AddChild(grid.gameObject, cell);
        }

        // newObject stays null when the mission went to the header, so no cell is set up.
        if (newObject != null)
        {
            EvriViaUIMissionCell missionCell = newObject.GetComponent<EvriViaUIMissionCell>();
            missionCell.Set(missionData, index);
            missionCell.uiMission = this;

            if (reposition == true)
            {
                grid.Reposition();
            }
        }
        return list;
    }

    /// <summary>
    /// Lays out all eight grids, scrolls their views back to the start, refreshes the optional
    /// header and rechecks the badges.
    /// </summary>
    public void Refresh()
    {
        if (_gridDaily != null) _gridDaily.Reposition();
        if (_gridWeekly != null) _gridWeekly.Reposition();
        if (_gridMonthly != null) _gridMonthly.Reposition();

        if (_gridBattle != null) _gridBattle.Reposition();
        if (_gridUnit != null) _gridUnit.Reposition();
        if (_gridEquipment != null) _gridEquipment.Reposition();
        if (_gridBuild != null) _gridBuild.Reposition();
        if (_gridEvent != null) _gridEvent.Reposition();

        if (_scrollViewDaily != null) _scrollViewDaily.ResetPosition();
        if (_scrollViewWeekly != null) _scrollViewWeekly.ResetPosition();
        if (_scrollViewMonthly != null) _scrollViewMonthly.ResetPosition();

        if (_scrollViewBattle != null) _scrollViewBattle.ResetPosition();
        if (_scrollViewUnit != null) _scrollViewUnit.ResetPosition();
        if (_scrollViewEquipment != null) _scrollViewEquipment.ResetPosition();
        if (_scrollViewBuild != null) _scrollViewBuild.ResetPosition();
        if (_scrollViewEvent != null) _scrollViewEvent.ResetPosition();

		// commonTop is optional.
		if (commonTop != null) commonTop.Refresh (false);

        CheckNew();
    }

    /// <summary>
    /// Re-applies the header's own data so its view updates, then clears all cells and reloads only
    /// the period list. The response rebuilds the cells and reopens _periodTab, which this method
    /// leaves unchanged.
    /// </summary>
    public void GetReward(PeriodTab tab)
    {
        if (tab.Equals(PeriodTab.Daily) == true)
        {
            MissionData data = _tabDaily.data;
            _tabDaily.Set(data);
        }
        else if (tab.Equals(PeriodTab.Weekly) == true)
        {
            MissionData data = _tabWeekly.data;
            _tabWeekly.Set(data);
        }
        else if (tab.Equals(PeriodTab.Monthly) == true)
        {
            MissionData data = _tabMonthly.data;
            _tabMonthly.Set(data);
        }

        _RemoveItems();

        NetworkManager.ListMissionPeriod(DataManager.instance.UdUserInfo.sNo, _ListMissionPeriodResponse);
    }

    /// <summary>
    /// Stores the tab so the reload reopens it, then reloads starting from the general list, which
    /// chains into the period list as Show does. Unlike the period overload, it clears the cells
    /// after the request call rather than before it.
    /// </summary>
    public void GetReward(GeneralTab tab)
    {
        _generalTab = tab;
        NetworkManager.ListMissionGeneral(DataManager.instance.UdUserInfo.sNo, _ListMissionGeneralResponse);
        _RemoveItems();
    }

    /// <summary>
    /// Destroys the cells in all eight grids; headers keep their data and the mission lists are
    /// left as they are.
    /// </summary>
    private void _RemoveItems()
    {
        NGUITools.DestroyChildren(_gridDaily.transform);
        NGUITools.DestroyChildren(_gridWeekly.transform);
        NGUITools.DestroyChildren(_gridMonthly.transform);

        NGUITools.DestroyChildren(_gridBattle.transform);
        NGUITools.DestroyChildren(_gridUnit.transform);
        NGUITools.DestroyChildren(_gridEquipment.transform);
        NGUITools.DestroyChildren(_gridBuild.transform);
        NGUITools.DestroyChildren(_gridEvent.transform);
    }

    /// <summary>
    /// Shows each badge when its tab type is in the shared Global lists: period types 1 to 3 for
    /// Daily, Weekly and Monthly, and general types 1 to 5 for Battle to Event. It then asks the
    /// town main button, if present, to recheck its own mission mark.
    /// </summary>
    public void CheckNew()
    {
        List<int> periodMissions = Global.newPeriodMission;
        List<int> generalMissions = Global.newGenerlaMission;

        _newDaily.SetActive(periodMissions.Contains(1));
        _newWeekly.SetActive(periodMissions.Contains(2));
        _newMonthly.SetActive(periodMissions.Contains(3));

        _newBattle.SetActive(generalMissions.Contains(1));
        _newUnit.SetActive(generalMissions.Contains(2));
        _newEquipment.SetActive(generalMissions.Contains(3));
        _newBuild.SetActive(generalMissions.Contains(4));
        _newEvent.SetActive(generalMissions.Contains(5));

        EvriViaTownMainBtn ui = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn);
        if (ui != null)
        {
            ui.CheckNewMission();
        }
    }

    /// <summary>
    /// Value type, so each list entry and each cell holds its own copy; changing one copy changes
    /// no other.
    /// </summary>
    public struct MissionData
    {
        public int id;
        public int type;
        public int targetCount;
		public int rewardType;
		public int rewardId;
		public int rewardCount;
		public int currentCount;
        public int tabType;
        public int missionKey;
        public int missionKey2;

        /// <summary>
        /// isCleared comes from the server's isClear being 1; getReward marks a claimed reward.
        /// </summary>
        public bool isCleared;
        public bool getReward;
        /// <summary>
        /// True for period missions and false for general ones; missionKey and missionKey2 are only
        /// filled for general missions.
        /// </summary>
        public bool isPeriod;

        /// <summary>
        /// Period constructor: copies the data record and takes the count, tab type and flags from
        /// the server entry; both keys are zero.
        /// </summary>
        public MissionData(GdMissionData data, int currentCount, int tabType, bool isCleared = false, bool getReward = false)
        {
            this.id = data.id;
            this.type = data.type;
            this.targetCount = data.targetCount;
            this.rewardType = data.rewardType;
            this.rewardId = data.rewardId;
            this.rewardCount = data.rewardCount;
            this.currentCount = currentCount;
            this.tabType = tabType;
            this.isCleared = isCleared;
            this.getReward = getReward;
            this.isPeriod = true;
            this.missionKey = 0;
            this.missionKey2 = 0;
        }

        /// <summary>
        /// General constructor: the data record's missionType and missionCount become type and
        /// targetCount, and its two keys are copied.
        /// </summary>
        public MissionData(GdMissionGeneral data, int currentCount, int tabType, bool isCleared = false, bool getReward = false)
        {
            this.id = data.id;
            this.type = data.missionType;
            this.targetCount = data.missionCount;
            this.rewardType = data.rewardType;
            this.rewardId = data.rewardId;
            this.rewardCount = data.rewardCount;
            this.currentCount = currentCount;
            this.tabType = tabType;
            this.isCleared = isCleared;
            this.getReward = getReward;
            this.isPeriod = false;
            this.missionKey = data.missionKey;
            this.missionKey2 = data.missionKey2;
        }
    }
}
