/*
 * Drives the world-map button bar: it wires the town, world/back and difficulty buttons, shows
 * rank-based lock overlays on content buttons, and opens content screens after a rank check. View
 * mode, zone id and difficulty are read from and written to EvriViaWorldMapController rather than
 * stored here. InitData must run first: it registers listeners once, fills the lock labels and
 * requests event-dungeon content from the server. The reply, handled by _ContentEventDungeon,
 * toggles content buttons, merges event-dungeon data into DataManager and refreshes the new mark.
 * The world button swaps its own click handler between OnClickToWorld and OnClickBack, so one
 * button toggles between the 2D and 3D views.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaCtrlBtn : EvriViaUI
{
    /// <summary>
    /// ChangeCamera treats every value other than Cam2D, End included, as the 3D view.
    /// </summary>
    public enum CAM
    {
        Cam2D,
        Cam3D,
        End
    }

    /// <summary>
    /// Bundles a title and body text with the OpenContents value they describe.
    /// </summary>
    public struct tagOpenContentInfo
    {
        public string title;
        public string text;

        public OpenContents openContent;
        public tagOpenContentInfo(string title, string text, OpenContents content)
        {
            this.title = title;
            this.text = text;
            this.openContent = content;
        }
    }

    /// <summary>
    /// Backing field for World2D, filled lazily on first successful lookup.
    /// </summary>
    Transform _tWorld2D;
    public GameObject buttonTown;
    public GameObject buttonWorld;
    public GameObject buttonDifficulty;
    public GameObject buttonSpecial;
    public GameObject buttonDimension;
    public GameObject buttonArena;
    public GameObject buttonBoss;
    public GameObject buttonRaid;

    public GameObject popupListDifficulty;
    /// <summary>
    /// Index i stands for difficulty i + 1, and each toggle's GameObject name must parse as that
    /// difficulty byte for OnToggleDifficulty to act on it.
    /// </summary>
    public UIToggle[] toggleDifficulty;

    public EvriViaUIIntrusionButton intrusion;
    public GameObject buttonEventDungeon;
    public GameObject eventDungeonNew;

    /// <summary>
    /// Lock overlays, shown by SetOpenContents while the content's rank requirement is above the
    /// user's rank.
    /// </summary>
    public GameObject goDimensionLock;
    public GameObject goRaidLock;
    public GameObject goBossDungeonLock;
    public GameObject goSpDungeonLock;
    public GameObject goIntrusionLock;
    public GameObject goArenasLock;

    /// <summary>
    /// Each label shows the localized "rank" text followed by the required rank, set in InitData.
    /// </summary>
    public UILabel lblDimensionLock;
    public UILabel lblRaidLock;
    public UILabel lblBossDungeonLock;
    public UILabel lblSpDungeonLock;
    public UILabel lblIntrusionLock;
    public UILabel lblArenaLock;

    public EvriViaUIAlignmentHelper alignment;

    public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Common; } }

    /// <summary>
    /// Searches the scene for "World2D/NormalStageObj" on every get until it is found, and returns
    /// null while it is absent.
    /// </summary>
    public Transform World2D
    {
        get
        {
            if (_tWorld2D == null)
            {
                GameObject goQuad = GameObject.Find("World2D/NormalStageObj");
                if (goQuad != null)
                    _tWorld2D = goQuad.transform;
            }
            return _tWorld2D;
        }
        private set
        {
            _tWorld2D = value;
        }
    }

    public EvriViaWorldMap2D EvriViaWorld
    {
        get
        {
            return EvriViaWorldMapController.sharedInstance.worldMap2D;
        }
    }

    /// <summary>
    /// Any view mode other than World2D is reported as Cam3D.
    /// </summary>
    public CAM nowCam
    {
        get
        {
            EvriViaWorldMapController.ViewMode viewMode = EvriViaWorldMapController.sharedInstance.viewMode;
            if (viewMode == EvriViaWorldMapController.ViewMode.World2D)
                return CAM.Cam2D;
            return CAM.Cam3D;
        }
    }

    /// <summary>
    /// Reads and writes the controller's static zone id, so every instance of this class shares the
    /// same value.
    /// </summary>
    public int zoneId
    {
        get
        {
            return EvriViaWorldMapController.zoneId;
        }
        set
        {
            EvriViaWorldMapController.zoneId = value;
        }
    }

    /// <summary>
    /// Values 1 to 4 have display names in _GetDifficultyString.
    /// </summary>
    public byte difficultyType
    {
        get
        {
            return EvriViaWorldMapController.difficultyType;
        }
    }

    public float _duration = 0.5f;

    private static Action<bool> ahh;

    /// <summary>
    /// Set by InitAddEventLocalization so that a later InitData does not reset the world button,
    /// whose handler is swapped to OnClickBack at runtime, back to OnClickToWorld.
    /// </summary>
    bool _isInit;

    /// <summary>
    /// Order matters: listeners are wired first, then the difficulty label, the lock overlays, and
    /// finally the server request whose reply fills in the content buttons.
    /// </summary>
    public override void InitData()
    {
        base.InitData();

        InitAddEventLocalization();

        _UpdateDifficultyLabel();
        if (popupListDifficulty != null)
            popupListDifficulty.SetActive(false);

        #region Content Tutorial
        // Each threshold is paired with one overlay below: table id 2 with Dimension, 5 with Raid,
        // 3 with BossDungeon, 6 with Intrusion and 7 with Arena, while the special dungeon uses
        // the schedule's minimum level. The click handlers use the same ids, so the two places
        // must be changed together.
        int rank = DataManager.instance.UdUserInfo.userRank;
        int lockRank0 = GdDungeonLimitedRank.GetData(2).limitedRank;
        int lockRank1 = GdDungeonLimitedRank.GetData(5).limitedRank;
        int lockRank2 = GdDungeonLimitedRank.GetData(3).limitedRank;
        int lockRank3 = GdSpecialDungeonSchedule.GetMinLv();
        int lockRank4 = GdDungeonLimitedRank.GetData(6).limitedRank;
        int lockRank5 = GdDungeonLimitedRank.GetData(7).limitedRank;

        // This path also consults the Global.openContents bits, which the public SetOpenContents
        // skips.
        SetOpenContents(goDimensionLock, lockRank0, OpenContents.Dimension);
        SetOpenContents(goRaidLock, lockRank1, OpenContents.Raid);
        SetOpenContents(goBossDungeonLock, lockRank2, OpenContents.BossDungeon);
        SetOpenContents(goSpDungeonLock, lockRank3, OpenContents.SpDungeon);
        SetOpenContents(goIntrusionLock, lockRank4, OpenContents.Intrusion);
        SetOpenContents(goArenasLock, lockRank5, OpenContents.Arena);

        // For example, with a required rank of 15 the label reads the localized rank text followed
        // by 15.
        lblDimensionLock.text = $"{LocalizationManager.GT_Etc("rank")}{lockRank0}";
        lblRaidLock.text = $"{LocalizationManager.GT_Etc("rank")}{lockRank1}";
        lblBossDungeonLock.text = $"{LocalizationManager.GT_Etc("rank")}{lockRank2}";
        lblSpDungeonLock.text = $"{LocalizationManager.GT_Etc("rank")}{lockRank3}";
        lblIntrusionLock.text = $"{LocalizationManager.GT_Etc("rank")}{lockRank4}";
        lblArenaLock.text = $"{LocalizationManager.GT_Etc("rank")}{lockRank5}";

        // Asynchronous; the buttons and event-dungeon data are updated only when
        // _ContentEventDungeon receives the reply.
        NetworkManager.ContentEventDungeon(DataManager.instance.UdUserInfo.sNo, _ContentEventDungeon);
        #endregion Content Tutorial

    }

    /// <summary>
    /// Recomputes every lock overlay from the user's rank alone, passing false so the
    /// Global.openContents bits are ignored.
    /// </summary>
    public void SetOpenContents()
    {
        #region Content Tutorial
        int lockRank0 = GdDungeonLimitedRank.GetData(2).limitedRank;
        int lockRank1 = GdDungeonLimitedRank.GetData(5).limitedRank;
        int lockRank2 = GdDungeonLimitedRank.GetData(3).limitedRank;
        int lockRank3 = GdSpecialDungeonSchedule.GetMinLv();
        int lockRank4 = GdDungeonLimitedRank.GetData(6).limitedRank;
        int lockRank5 = GdDungeonLimitedRank.GetData(7).limitedRank;

        SetOpenContents(goDimensionLock, lockRank0, OpenContents.Dimension, false);
        SetOpenContents(goRaidLock, lockRank1, OpenContents.Raid, false);
        SetOpenContents(goBossDungeonLock, lockRank2, OpenContents.BossDungeon, false);
        SetOpenContents(goSpDungeonLock, lockRank3, OpenContents.SpDungeon, false);
        SetOpenContents(goIntrusionLock, lockRank4, OpenContents.Intrusion, false);
        SetOpenContents(goArenasLock, lockRank5, OpenContents.Arena, false);
        #endregion Content Tutorial
    }

    /// <summary>
    /// The overlay is active when openLv is above the user's rank or the flag test passes. For
    /// example, openLv 10 with rank 8 shows it, while rank 12 with the flag off hides it. goObj
    /// must be non-null.
    /// </summary>
    private void SetOpenContents(GameObject goObj, int openLv, OpenContents contents, bool isOpenContentCheck = true)
    {
        bool isUnLock = false;
        if(isOpenContentCheck)
            isUnLock = (Global.openContents & (int)contents) == (int)contents;
        goObj.SetActive(openLv > DataManager.instance.UdUserInfo.userRank || isUnLock);
    }

    /// <summary>
    /// Hides the overlay for the given content, then plays the "Obj_OpenLock_Ani" Animation found
    /// under the overlay's parent. Intrusion and any other unlisted value return without changing
    /// anything.
    /// </summary>
    public void SetOpenLockAni(OpenContents content)
    {
        Transform goP = null;
        switch (content)
        {
            case OpenContents.SpDungeon:
                goP = goSpDungeonLock.transform.parent;
                goSpDungeonLock.gameObject.SetActive(false);
                break;
            case OpenContents.Dimension:
                goP = goDimensionLock.transform.parent;
                goDimensionLock.gameObject.SetActive(false);
                break;
            case OpenContents.Raid:
                goP = goRaidLock.transform.parent;
                goRaidLock.gameObject.SetActive(false);
                break;
            case OpenContents.BossDungeon:
                goP = goBossDungeonLock.transform.parent;
                goBossDungeonLock.gameObject.SetActive(false);
                break;
            case OpenContents.Arena:
                goP = goArenasLock.transform.parent;
                goArenasLock.gameObject.SetActive(false);
                break;
            default:
                return;
        }

        // Each later step returns quietly when the parent, the animation child or its Animation
        // component is missing.
        if (goP == null) return;
        goP = goP.FindChild("Obj_OpenLock_Ani");
        if (goP == null) return;

        Animation anim = goP.GetComponent<Animation>();
        if (anim == null) return;

        // With autoplay off, the clip does not start on its own when the object is enabled; Play
        // starts it here.
        anim.playAutomatically = false;
        anim.Play();
    }

    /// <summary>
    /// Assigns onClick rather than adding to it, so each button has exactly one handler after this
    /// runs.
    /// </summary>
    void InitAddEventLocalization()
    {
        if (_isInit)
            return;

        _isInit = true;

        if (buttonTown != null)
            UIEventListener.Get(buttonTown).onClick = OnClickTown;

        if (buttonWorld != null)
            UIEventListener.Get(buttonWorld).onClick = OnClickToWorld;

        if (buttonDifficulty != null)
            UIEventListener.Get(buttonDifficulty).onClick = OnClickDifficulty;

        if (toggleDifficulty != null)
            foreach (UIToggle toggle in toggleDifficulty)
                UIEventListener.Get(toggle.gameObject).onClick = OnToggleDifficulty;

        // The path must exist, because tr is used without a null check. Clicking this background
        // collider closes the difficulty popup.
        Transform tr = gameObject.transform.FindChild("Obj_SelectDifficulty/Ob_AlignPopUp/SpriteBgCollider");
        UIEventListener.Get(tr.gameObject).onClick = (go) =>
        {
            if (popupListDifficulty != null)
                popupListDifficulty.SetActive(false);
            SoundManager.PlaySFX("WindowClose");
        };
    }

    /// <summary>
    /// newZoneId defaults to 0 when no zone is given.
    /// </summary>
    public void ChangeCamera(CAM cam, int newZoneId = 0)
    {
        if (cam == CAM.Cam2D)
        {
            EvriViaWorldMapController.sharedInstance.ChangeView(EvriViaWorldMapController.ViewMode.World2D, newZoneId);
        }
        else
        {
            EvriViaWorldMapController.sharedInstance.ChangeView(EvriViaWorldMapController.ViewMode.World3D, newZoneId);
        }
    }

    /// <summary>
    /// Gate for user input: it returns false while the 2D world map is tweening, so most handlers
    /// ignore clicks during the transition.
    /// </summary>
    private bool IsEvent()
    {
        if (EvriViaWorld.IsTween)
            return false;

       return true;
    }

    /// <summary>
    /// Groups event dungeons by scheduleId and keeps the entry with the earliest createDate. For
    /// example, two entries with scheduleId 4 and createDates 200 and 100 leave the one with 100.
    /// The new mark is shown if any kept entry has clearCount 0.
    /// </summary>
    public void RefreshNewMark()
    {
        Dictionary<int, UdEventDungeon> dngList = new Dictionary<int, UdEventDungeon>();
        Dictionary<int, UdEventDungeon> oldDngList = DataManager.instance.UdEventDungeonInfo;

        foreach (var item in oldDngList)
        {
            if (!dngList.ContainsKey(item.Value.scheduleId))
            {
                dngList.Add(item.Value.scheduleId, item.Value);
            } else
            {
                if (dngList[item.Value.scheduleId].createDate > item.Value.createDate)
                    dngList[item.Value.scheduleId] = item.Value;
            }
        }

        // Cleared before the scan, so the mark disappears when the list is empty or every kept
        // entry has been cleared.
        eventDungeonNew.SetActive(false);

        foreach (var item in dngList)
        {
            if (item.Value.clearCount == 0)
            {
                eventDungeonNew.SetActive(true);
                break;
            }
        }

        dngList.Clear();
    }

    /// <summary>
    /// Has no IsEvent gate, and the cast requires the Obj_PopupTip screen to be an
    /// EvriViaTutorialTownTip.
    /// </summary>
    public void OnClickIntrusion()
    {
        EvriViaUI popup = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_PopupTip, true);
        EvriViaTutorialTownTip town = (EvriViaTutorialTownTip)popup;
        town.Set(EvriViaTutorialTownTip.TutorialType.Intrusion);
    }

    /// <summary>
    /// Switches to the 2D view, then turns the same button into a back button by changing its
    /// handler, its label key and its sprite.
    /// </summary>
    void OnClickToWorld(GameObject go)
    {
        if (!IsEvent())
            return;

        SoundManager.PlaySFX("Click");
        ChangeCamera(CAM.Cam2D);
        // Replacing the handler makes the button a toggle; SetBtnToWorld reverses this.
        UIEventListener.Get(go).onClick = OnClickBack;
        EvriViaLocalizationLabel ggg = go.GetComponentInChildren<EvriViaLocalizationLabel>();
        if (ggg != null)
            ggg.Key = "back";
        UISprite sprite = null;
        sprite = go.transform.FindChild("Sprite_Image").GetComponent<UISprite>();
        sprite.spriteName = "UI_B_NextBattle";
        UISpriteData data = sprite.GetAtlasSprite();
        // Resizes the sprite to its native atlas size, because the new image may have different
        // dimensions.
        if (data != null)
        {
            sprite.width = data.width;
            sprite.height = data.height;
        }
    }

    void OnClickBack(GameObject go)
    {
        if (!IsEvent())
            return;

        SoundManager.PlaySFX("Click");
        // Passes the current zoneId so the 3D view returns to the same zone instead of the default
        // 0.
        ChangeCamera(CAM.Cam3D, zoneId);
        SetBtnToWorld(go);
    }

    public void OnClickArena()
    {
        if (!IsEvent())
            return;
        SoundManager.PlaySFX("Click");

        // Table id 7 is the same threshold used for the Arena lock overlay.
        GdDungeonLimitedRank info = GdDungeonLimitedRank.GetData(7);
        if (info.limitedRank > DataManager.instance.UdUserInfo.userRank)
        {
            EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("raid_warning_limit_rank"), info.limitedRank), null, null);
            return;
        }

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Arena_Lobby);
    }

    void OnClickDifficulty(GameObject go)
    {
        if (!IsEvent())
            return;

        SoundManager.PlaySFX("Click");
        // Toggles the popup and checks the toggle for the current difficulty. For example,
        // difficultyType 3 checks toggleDifficulty[2].
        popupListDifficulty.SetActive(!popupListDifficulty.activeSelf);
        for (int i = 0; i < toggleDifficulty.Length; ++i)
            toggleDifficulty[i].Set(difficultyType - 1 == i, false);
    }

    void OnToggleDifficulty(GameObject go)
    {
        if (!IsEvent())
            return;

        // Ignores toggle clicks while the popup is hidden.
        if (!popupListDifficulty.activeSelf)
            return;

        SoundManager.PlaySFX("Click");
        byte num = 0;
        if (go != null && byte.TryParse(go.name, out num))
        {
            popupListDifficulty.SetActive(false);

            // Refuses a difficulty above the highest one the user has played. For example, with a
            // maximum of 2, choosing 3 shows a message naming hell and normal, while choosing 2
            // applies the change and updates the label.
            if (DataManager.instance.UdMaxPlayedInfo.difficultyType < num)
            {
                string msg = string.Format(LocalizationManager.GT_Etc("stage_level_change_message"), _GetDifficultyString(num), _GetDifficultyString((byte)(num - 1)));
                EvriViaUIManager.Inst.ShowPopup(msg, null, null);
            }
            else
            {
                go.GetComponent<UIToggle>().Set(true, false);
                EvriViaWorldMapController.sharedInstance.Set(num);
                _UpdateDifficultyLabel();
            }
        }
    }

    void _UpdateDifficultyLabel()
    {
        if (buttonDifficulty != null)
        {
            UILabel label = buttonDifficulty.GetComponentInChildren<UILabel>();
            if (label != null)
            {
                string diffString = _GetDifficultyString(difficultyType);
                label.text = diffString;
            }
        }
    }

    /// <summary>
    /// Values outside 1 to 4 return an empty string.
    /// </summary>
    string _GetDifficultyString(byte difficultyType)
    {
        string str = string.Empty;

        switch (difficultyType)
        {
            case 1:
                str = LocalizationManager.GT_Etc("stage_level_easy");
                break;
            case 2:
                str = LocalizationManager.GT_Etc("stage_level_normal");
                break;
            case 3:
                str = LocalizationManager.GT_Etc("stage_level_hell");
                break;
            case 4:
                str = LocalizationManager.GT_Etc("stage_level_shard");
                break;
        }
        return str;
    }

    /// <summary>
    /// Repeats the IsEvent check, so it does nothing while the 2D map is tweening.
    /// </summary>
    public void SetBtnToWorld(GameObject go)
    {
        if (!IsEvent())
            return;

        UIEventListener.Get(go).onClick = OnClickToWorld;
        EvriViaLocalizationLabel ggg = go.GetComponentInChildren<EvriViaLocalizationLabel>();
        if (ggg != null)
            ggg.Key = "world";
        UISprite sprite = null;
        sprite = go.transform.FindChild("Sprite_Image").GetComponent<UISprite>();
        sprite.spriteName = "UI_B_World";
        UISpriteData data = sprite.GetAtlasSprite();
        if (data != null)
        {
            sprite.width = data.width;
            sprite.height = data.height;
        }
    }

    void OnClickTown(GameObject go)
    {
        if (!IsEvent())
            return;

        SoundManager.PlaySFX("Click");
        if (EvriViaMain.instance != null)
            EvriViaMain.instance.GoTown();
    }

    /// <summary>
    /// Has no rank check here, unlike the other content handlers.
    /// </summary>
    public void OnClickRaid()
    {
        if (!IsEvent())
            return;
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Raid);
    }

    /// <summary>
    /// Has no IsEvent gate or click sound; the screen opens only when GetContents reports true to
    /// the callback.
    /// </summary>
    public void OnClickDimension()
    {
        EvriViaDimensionUI.GetContents((flag) =>
        {
            if (flag)
            {
                EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Dimension);
            }
        });
    }

    /// <summary>
    /// Uses table id 3, the same threshold as the BossDungeon lock overlay, and opens the boss
    /// dungeon screen.
    /// </summary>
    public void OnClickSuppress()
    {
        if (!IsEvent())
            return;

        SoundManager.PlaySFX("Click");

        if (GdDungeonLimitedRank.GetData(3).limitedRank > DataManager.instance.UdUserInfo.userRank)
        {
            EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("raid_warning_limit_rank"), GdDungeonLimitedRank.GetData(3).limitedRank), null, null);
            return;
        }

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SpecialStage_BossDungeon);
    }

    public void OnClickSpecialDungeon()
    {
        if (!IsEvent())
            return;

        SoundManager.PlaySFX("Click");

        // Reset before the rank check, so it is cleared even when entry is refused.
        Global.dailyDungeonType = 0;

        int tLimitedRank = GdSpecialDungeonSchedule.GetMinLv();

        if (tLimitedRank > DataManager.instance.UdUserInfo.userRank)
        {
            EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("raid_warning_limit_rank"), tLimitedRank), null, null);
            return;
        }

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SPDungeon);
    }

    public void OnClickEvnetDungeon()
    {
        if (!IsEvent())
            return;

        SoundManager.PlaySFX("Click");

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.EventDungeonCategory);
    }

    /// <summary>
    /// A code of "0" is treated as success; any other code goes to APIError and leaves the buttons
    /// and data unchanged.
    /// </summary>
    void _ContentEventDungeon(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ContentEventDungeonResult result = res.GetData<NetworkManager.ContentEventDungeonResult>();

        if (result.Code.Equals("0"))
        {
            EvriViaUserPointManager.Init(result.CurrentDate);

            // The event-dungeon button is shown only when the reply contains at least one event
            // dungeon.
            buttonEventDungeon.SetActive(result.UdEventDungeon.Length > 0);
            DataManager.instance.openContentButton = result.ToggleButtonList;

            if (DataManager.instance.openContentButton != null)
            {
                foreach (var item in DataManager.instance.openContentButton)
                {
                    SetButtonInfo(item);
                }
            }

            // Runs after all visibility changes, so the layout accounts for the buttons that are
            // now hidden or shown.
            alignment.Refresh();

            //이벤트 던전 정보 셋
            for (int index = 0; index < result.UdEventDungeon.Length; index++)
            {
                DataManager.instance.UdEventDungeonInfo[result.UdEventDungeon[index].dungeonId] = result.UdEventDungeon[index];
            }

            for (int index = 0; index < result.UdDungeonSchedule.Length; index++)
            {
                DataManager.instance.udEventDungeonSchedule[result.UdDungeonSchedule[index].scheduleId] = result.UdDungeonSchedule[index];
            }
            // Must follow the merge, because RefreshNewMark reads
            // DataManager.instance.UdEventDungeonInfo.
            RefreshNewMark();
        }
        else
        {
            NetworkManager.APIError(result.Code);
        }
    }


    /// <summary>
    /// Compares content names case-insensitively, so "Arena" matches "arena". Names that match none
    /// of the branches are ignored.
    /// </summary>
    public void SetButtonInfo(ContentButtonInfo info)
    {
        if (info.contentName.ToLower().Equals("arena"))
        {  
            buttonArena.SetActive(info.IsOpen());
        }else if (info.contentName.ToLower().Equals("boss"))
        {  
            buttonBoss.SetActive(info.IsOpen());
        } else if (info.contentName.ToLower().Equals("dailydungeon"))
        {  
            buttonSpecial.SetActive(info.IsOpen());
        } else if (info.contentName.ToLower().Equals("dimension"))
        {  
            buttonDimension.SetActive(info.IsOpen());
        } else if (info.contentName.ToLower().Equals("raid"))
        {  
            buttonRaid.SetActive(info.IsOpen());
        }   
        
    }
}
