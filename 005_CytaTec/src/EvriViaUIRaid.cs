/*
 * Controls the raid screen and its three sub-panels. Show checks the player's rank, hides the
 * common top bar, switches to raid music and asks the server for raid content. The response builds
 * a difficulty-to-dungeon table, opens the select panel and turns off the main camera while the
 * screen is visible. Hide restores the camera, top bar and music. CheckAllowedDungeon decides
 * whether a dungeon is currently inside one of its daily time windows and arms a countdown that
 * re-runs the check when it ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaUIRaid : EvriViaUI
{
    /// <summary>
    /// The numeric values are used as indexes into _uiSubPanel, so the order must match the list
    /// built in InitData. None means all sub-panels are hidden.
    /// </summary>
    public enum State
    {
        Select = 0,
        Info,
        BossInfo,
        None,
    }

    /// <summary>
    /// Static, so the chosen difficulty survives closing and reopening the screen. Show raises
    /// values of 0 or less to 1.
    /// </summary>
    public static int selectedDifficulty = 0;
    public EvriViaUI panelSelect;
    public EvriViaUI panelInfo;
    public EvriViaUI panelBossInfo;

    public UILabel labelRemainTime;

    /// <summary>
    /// Holds panelSelect, panelInfo and panelBossInfo in the State order. It is built once by
    /// InitData.
    /// </summary>
    List<EvriViaUI> _uiSubPanel;
    Camera _mainCamera;
    /// <summary>
    /// The main camera's enabled flag as it was before the response disabled it, restored by Hide.
    /// </summary>
    bool _mainCamEnabled = false;
    /// <summary>
    /// Changed only by ShowSubPanel when the requested panel exists.
    /// </summary>
    State _state;
    int _dungeonId;
    EvriViaUI _commonTop;

    SoundConnection _prevBGM;

    public State state { 
        get
        {
            return _state;
        }
        set { } 
    }

    public bool open { get; private set; }

    public int raidId { get; private set; }
    /// <summary>
    /// Id of the dungeon list entry for the selected difficulty. It falls back to 1 before the
    /// server response has built raidDungeonData or when that difficulty is absent.
    /// </summary>
    public int raidDungeonId { get {
        if (raidDungeonData != null && raidDungeonData.ContainsKey(selectedDifficulty))
            return raidDungeonData[selectedDifficulty].id;
        else
            return 1;
    } }
	public System.DateTime date;

    public EvriViaUserTimer remainTimer;
	/// <summary>
	/// Maps difficultyType to the dungeon list entry for the current raid's dungeon. It is rebuilt
	/// on every successful response.
	/// </summary>
	public Dictionary<int, GdRaidDungeonList> raidDungeonData;

    public override void Show()
    {
        if (selectedDifficulty <= 0)
            selectedDifficulty = 1;

        // A player below the required rank sees a popup and the screen closes before base.Show
        // runs.
        if (!CheckAllowedRaid(0))
        {
            Hide();
            return;
        }
        base.Show();

        SoundManager.PlaySFX("Snd_SE_Raid_Enter");
        
        _mainCamera = null;
        _mainCamEnabled = false;
        open = false;

        if (labelRemainTime != null)
            labelRemainTime.text = LocalizationManager.GT_Etc("raid_open_time");

        // The top bar may be registered under either of two kinds, so the second is tried when the
        // first is not found.
        _commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop) as EvriViaUI;
        if (_commonTop == null)
            _commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure) as EvriViaUI;
        if (_commonTop != null)
            _commonTop.Hide();

        // The music playing now is saved so that Hide can resume it after the raid music.
        _prevBGM = SoundManager.GetCurrentSoundConnection();
        SoundManager.PlayConnection("Raid", false );

        InitData();
        // All sub-panels stay hidden until the server response selects one.
        ShowSubPanel(State.None);

        NetworkManager.ContentRaid(DataManager.instance.UdUserInfo.sNo, _ContentRaidResponse);
    }

    public override void Hide()
    {
        base.Hide();
        // During UI teardown, camera, top bar and music are not restored.
        if (EvriViaUIManager.Inst.isDestroying)
            return;

        if (_mainCamera != null)
        {
            _mainCamera.enabled = _mainCamEnabled;
            _mainCamera = null;
            _mainCamEnabled = false;
        }
        if (_commonTop != null)
        {
            _commonTop.Show();
            _commonTop = null;
        }

        // The saved music resumes only if the sound manager still has a connection for its level.
        if (_prevBGM != null && SoundManager.GetSoundConnectionForThisLevel(_prevBGM.level) != null)
        {
            SoundManager.PlayConnection(_prevBGM, false);
            _prevBGM = null;
        }
    }

    public override void InitData()
    {
        base.InitData();
        // The sub-panel list must exist before ShowSubPanel indexes into it, and Show calls
        // InitData first.
        if (_uiSubPanel == null)
        {
            _uiSubPanel = new List<EvriViaUI>();
            _uiSubPanel.Add(panelSelect);
            _uiSubPanel.Add(panelInfo);
            _uiSubPanel.Add(panelBossInfo);
        }
    }

    public override void Back()
    {
        base.Back();

        SoundManager.PlaySFX("Click");

        // Info returns to Select only when the select panel reports that its list is shown;
        // otherwise the whole screen closes. BossInfo also closes the PartyManager that the boss
        // panel opened.
        switch (_state)
        {
            case State.Select:
                Hide();
                break;
            case State.Info:
                if (((EvriViaUIRaidSelect)panelSelect).showSelectList)
                    ShowSubPanel(State.Select);
                else
                    Hide();
                break;
            case State.BossInfo:
                EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.PartyManager);
                ShowSubPanel(State.Info);
                break;
            default:
                Hide();
                break;
        }
    }

    public EvriViaUI ShowSubPanel(State state)
    {
        // Every sub-panel is hidden first, so at most one is visible afterwards.
        for (int i = 0; i < _uiSubPanel.Count; i++)
        {
            _uiSubPanel[i].Hide();
        }

        if (state == State.None)
            return null;

        // Uses the enum value as the list index: Select 0, Info 1, BossInfo 2.
        EvriViaUI ui = _uiSubPanel[(int)state];
        if (ui != null)
        {
            ui.InitData();
            ui.Show();
            _state = state;
        }

        return ui;
    }

    void _ContentRaidResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ContentRaidResult result = res.GetData<NetworkManager.ContentRaidResult>();

        // Code "0" means success; any other code goes to the shared API error handling.
        if (result.Code.Equals("0"))
        {
            raidId = result.UdRaidInfo.raidId;
            DataManager.instance.UdStaminaInfo = result.UdStamina;
			date = result.CurrentDate;
            // The raid id from the server selects the raid entry whose dungeonId is used to filter
            // the dungeon list.
            _dungeonId = DataManager.instance.GdRaidDungeonInfo[raidId].dungeonId;

			raidDungeonData = new Dictionary<int, GdRaidDungeonList>();
			foreach (var tData in DataManager.instance.GdRaidDungeonListInfo.list)
			{
				if (tData.dungeonId == _dungeonId)
					raidDungeonData.Add(tData.difficultyType, tData);
            }// foreach

            ShowSubPanel(State.Select);

			GdRaidDungeon raidDungeonInfo = DataManager.instance.GdRaidDungeonInfo[_dungeonId];
            
            // The camera is turned off only if the screen is still open when the response arrives.
            if (isShowing)
            {
                _mainCamera = Camera.main;
                if (_mainCamera != null)
                {
                    _mainCamEnabled = _mainCamera.enabled;
                    _mainCamera.enabled = false;
                }
            }
        }
        else
        {
            NetworkManager.APIError(result.Code);
        }
    }

    /// <summary>
    /// Compares the player's rank with the limit stored under entry 5 of the rank-limit table. A
    /// lower rank shows a one-button popup and returns false.
    /// </summary>
    public static bool CheckAllowedRaid(int raidId)
    {
        // 레이드 시작 제한 레벨 체크
        int allowedLevel = GdDungeonLimitedRank.GetData(5).limitedRank;
        if (allowedLevel > DataManager.instance.UdUserInfo.userRank)
        {
            EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
            info.message = string.Format(LocalizationManager.GT_Etc("raid_warning_limit_rank"), allowedLevel);
            EvriViaUIManager.Inst.ShowPopup(info);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true and sets open when the current time falls inside one of up to three daily
    /// windows. In every matched case it arms remainTimer to count down to the next change and
    /// points the label at the closing or opening time. Non-positive ids return false.
    /// </summary>
    public bool CheckAllowedDungeon(int currentRaidId, int id)
    {
        if (id <= 0 || currentRaidId <= 0)
            return false;

        GdRaidDungeon data = DataManager.instance.GdRaidDungeonInfo[id];
        double today = EvriViaUserPointManager.currentDate;
        if (data.id == id || (data.raidType == 2 && EvriViaUserPointManager.GetTimestamp(data.eventStart) <= today && EvriViaUserPointManager.GetTimestamp(data.eventEnd) >= today))
        {
            // 일반 레이드에서는 이벤트 기간은 사용하지 않고, 일반 레이드 시간으로 체크함!
            long startTime01 = EvriViaUserPointManager.GetTimestamp(data.startTime01);
            long endTime01 = EvriViaUserPointManager.GetTimestamp(data.endTime01);
            long startTime02 = EvriViaUserPointManager.GetTimestamp(data.startTime02);
            long endTime02 = EvriViaUserPointManager.GetTimestamp(data.endTime02);
            long startTime03 = EvriViaUserPointManager.GetTimestamp(data.startTime03);
            long endTime03 = EvriViaUserPointManager.GetTimestamp(data.endTime03);

            List<long> start = new List<long>();
            List<long> end = new List<long>();

            // A window is kept only when its start is before its end, so unset pairs drop out of
            // both lists together.
            if (startTime01 < endTime01)
            {
                start.Add(startTime01);
                end.Add(endTime01);
            }
            if (startTime02 < endTime02)
            {
                start.Add(startTime02);
                end.Add(endTime02);
            }
            if (startTime03 < endTime03)
            {
                start.Add(startTime03);
                end.Add(endTime03);
            }

			// 던젼 가능 제한 레벨 체크
			int	dungeonLimitedLevel = GdDungeonLimitedRank.GetData(5).limitedRank;
			
            open = false;
            for (int i = 0, limit = start.Count; i < limit; i++)
            {
                // Inside window i, the countdown runs to that window's end and its callback
                // re-evaluates the dungeon.
                if (end[i] >= today && start[i] <= today)
                {
                    if (remainTimer != null)
                        remainTimer.Set(EvriViaUserTimer.TimerType.CustomDungeon, true, start[i], end[i], null, dungeonLimitedLevel, () =>
                                {
                                    CheckAllowedDungeon(currentRaidId, id);
                                });

                    if (labelRemainTime != null)
                        labelRemainTime.text = LocalizationManager.GT_Etc("raid_close_time");

                    open = true;
                    return true;
                }
                // Between windows, the next window starts the countdown. After the last window,
                // the first one is used shifted by 86400 seconds. Example: windows 100 to 200 and
                // 500 to 600. At 300 the countdown runs to 500. At 700 it runs to 86500.
                long add = (i + 1 == limit) ? 86400 : 0;
                if (end[i] < today && start[(i + 1) % limit] + add > today)
                {
                    if (remainTimer != null)
                        remainTimer.Set(EvriViaUserTimer.TimerType.CustomDungeon, true, end[i], start[(i + 1) % limit] + add, null, dungeonLimitedLevel, () =>
                        {
                            CheckAllowedDungeon(currentRaidId, id);
                        });

                    if (labelRemainTime != null)
                        labelRemainTime.text = LocalizationManager.GT_Etc("raid_open_time");

                    return false;
                }
            }

            // Before the first window of the day, the countdown runs from now to its start.
            if (start[0] > today)
            {
                if (remainTimer != null)
                    remainTimer.Set(EvriViaUserTimer.TimerType.CustomDungeon, true, today, start[0], null, dungeonLimitedLevel, () =>
                    {
                        CheckAllowedDungeon(currentRaidId, id);
                    });

                if (labelRemainTime != null)
                    labelRemainTime.text = LocalizationManager.GT_Etc("raid_open_time");

                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Opens the raid guide page in the in-app web view, titled with the localized notification
    /// string.
    /// </summary>
    public void OnClickGuide()
    {
        GlobalFunc.ShowRENRELIAWebView(
            "http://guide.example/bravery/_renrelia/wv/info/detail?docid=10069286&page=1",
            LocalizationManager.GT_Etc("menu_notification_webview")
        );
    }
}
