/*
 * Shows the detail screen for one owned unit, with a scrollable grid of every owned unit beside
 * it. Set wires the close, leader and look buttons, hides a fixed set of other panels while noting
 * which were visible, hides the "ObjResource" object and then calls Init. Init fills the grid
 * sorted by name and focuses the requested unit. Hide shows again only the panels that Set found
 * visible. _currentCellData holds the focused unit and is shared by slot clicks, the sort button
 * and the item-use button. RefreshUnit is the hook other screens call after a unit changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaUnitInfo : EvriViaUI
{
    public EvriViaUnitInfo_Info _unitInfo;
    public UIReuseGrid _gridUnit;
    public UIReuseScrollView _scrollView;
    public Sortbutton _sortButton;
    public EvriViaUnitInfo_Leader _infoLeader;
    public EvriViaUnitInfo_Status _unitStatus;
    public UILabel _labelUnitCnt;

    /// <summary>
    /// Each flag is true only if that panel was active when Set ran, so Hide re-enables just the
    /// panels this screen hid.
    /// </summary>
    private bool isCommonTop;
    private bool isUserInfo;
    private bool isTownMainBtn;
    private bool isHeroSide;
    private bool isHeroManagementList;
    private bool isArenaLobby;
    private bool isArenaPartyEdit;

    /// <summary>
    /// Found by name during Set; stays null if no such object exists, and both Set and Hide then
    /// skip it.
    /// </summary>
    private GameObject goObjResourceTemp;

    /// <summary>
    /// Cell data of the unit now focused; null until the first OnClickHeroSlot finds a match.
    /// OnClickSortButton and OnClickItemUse read its unitSeq, so they need a unit to be selected.
    /// </summary>
    private UnitCellData _currentCellData;

    /// <summary>
    /// InitData and the grid reset run before Init refills the grid. The panels are hidden before
    /// the list is built, so the flags reflect what was visible before this screen opened.
    /// </summary>
    public void Set(long unitSeq)
    {
        InitData();

        _gridUnit.InitData(null);

        Transform trans = null;

        trans = gameObject.transform.FindChild("Obj_CloseBtn");
        UIEventListener.Get(trans.gameObject).onClick = (go) =>
        {
            Hide();
        };

        trans = gameObject.transform.FindChild("Obj_HeroInfo/Btn_Leader");
        UIEventListener.Get(trans.gameObject).onClick = OnClickLeader;

        trans = gameObject.transform.FindChild("Obj_HeroInfo/Obj_EmInfo/Sprite_Look");
        UIEventListener.Get(trans.gameObject).onClick = OnClickLook;

        // Each call both records the panel's active state and turns the panel off. A panel the
        // manager does not return records false.
        isCommonTop = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Common_CommonTop);
        isUserInfo = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Common_UserInfo);
        isTownMainBtn = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.TownMainBtn);
        isHeroSide = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.HeroSide);
        isHeroManagementList = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.HeroManagementList);
        isArenaLobby = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Arena_Lobby);
        isArenaPartyEdit = _CheckUIActiveAndDisable(EvriViaUIManager.Kind.Arena_PartyEdit);

        goObjResourceTemp = GameObject.Find("ObjResource");
        if (goObjResourceTemp != null) { goObjResourceTemp.SetActive(false); }

        // Re-sorting rebuilds the whole list through Init and keeps the current unit focused.
        _sortButton.onClick = OnClickSortButton;

        Init(unitSeq);
    }

    /// <summary>
    /// Plays the close sound, then restores the recorded panels and the resource object.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        SoundManager.PlaySFX("WindowClose", false, 0.0F,
        float.MaxValue,
        float.MaxValue,
        Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0.0F, 1);

        if (isCommonTop) { EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop).gameObject.SetActive(true); }
        if (isUserInfo) { EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_UserInfo).gameObject.SetActive(true); }
        if (isTownMainBtn) { EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.TownMainBtn).gameObject.SetActive(true); }
        if (isHeroSide) { EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroSide).gameObject.SetActive(true); }
        if (isHeroManagementList) { EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroManagementList).gameObject.SetActive(true); }
        if (isArenaLobby) { EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Arena_Lobby).gameObject.SetActive(true); }
        if (isArenaPartyEdit) { EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Arena_PartyEdit).gameObject.SetActive(true); }

        if (goObjResourceTemp != null) { goObjResourceTemp.SetActive(true); }
    }

    public override void Back()
    {
        // Closes the innermost open layer first: the leader panel, then the status panel, and only
        // then this screen.
        base.Back();

        if (_infoLeader.gameObject.activeSelf)
        {
            _infoLeader.Hide();
        }
        else if (_unitStatus.gameObject.activeSelf)
        {
            _unitStatus.Hide();
        }
        else
        {
            Hide();
        }
    }
    private bool _CheckUIActiveAndDisable(EvriViaUIManager.Kind kind)
    {
        // Returns the state from before the panel was disabled. For example, a visible panel
        // returns true and is now hidden.
        bool active = false;

        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(kind);
        if (ui != null)
        {
            active = ui.gameObject.activeSelf;
            ui.gameObject.SetActive(false);
        }

        return active;
    }

    private void Init(long unitSeq)
    {
        // Clears the grid so that a re-sort does not append to the old cells.
        _gridUnit.ClearItem(false);
        long[] partymember = EvriViaUserSettings.GetPartyMembers();
        // Shows owned count over capacity, such as "37/50", with the capacity taken from the
        // inventory entry keyed by the user's unitInvenId.
        _labelUnitCnt.text = string.Format("{0}/{1}", DataManager.instance.UdUnitInfo.Count, DataManager.instance.GdUnitInvenInfo[DataManager.instance.UdUserInfo.unitInvenId].maxCount);

        // 정렬
        List<stInfo> sortList = new List<stInfo>();
        foreach (KeyValuePair<long, UdUnit> data in DataManager.instance.UdUnitInfo)
        {
            stInfo stVal = new stInfo();
            stVal.cellData = new UnitCellData();
            stVal.cellData.unitSeq = data.Key;
            stVal.cellData.Index = (int)data.Key;
            // A per-iteration copy, so each cell's action focuses its own unit rather than the
            // last one in the loop.
            long key = data.Key;
            stVal.cellData.action = () =>
            {
                OnClickHeroSlot(key, true);
            };

            // The name built by the sort button is the only sort key.
            stVal.name = _sortButton.GetObjName(data.Value, data.Value.gdUnit, true);

            sortList.Add(stVal);
        }
        // 정렬
        sortList.Sort((a, b) => {
            return a.name.CompareTo(b.name);
        });

        for (int i = 0; i < sortList.Count; i++)
        {
            _gridUnit.AddItem(sortList[i].cellData, false);
        }

        Reposition();

        // Focuses the requested unit without the click sound, because this runs on open and on
        // re-sort rather than on a tap.
        OnClickHeroSlot(unitSeq, false);
    }

    private void Reposition()
    {
        // Refreshes the visible cells from their data, then scrolls the view back to its start.
        _gridUnit.UpdateAllCellData();

        // The scroll view comes from the grid's parent transform, not from the _scrollView field.
        UIReuseScrollView scrollView = _gridUnit.transform.parent.GetComponent<UIReuseScrollView>();

        scrollView.ResetPosition();

        // Unity's bool conversion skips a scrollbar that is unassigned.
        if (scrollView.verticalScrollBar)
        {
            scrollView.verticalScrollBar.Set(0.0f, true);
        }

        if (scrollView.horizontalScrollBar)
        {
            scrollView.horizontalScrollBar.Set(0.0f, true);
        }
    }

    private void OnClickHeroSlot(long unitSeq, bool isPlaySfx)
    {
        // Only taps pass true. Calls from code stay silent.
        if (isPlaySfx)
        {
            SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0.0F,
            float.MaxValue,
            float.MaxValue,
            Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0.0F, 1);
        }

        // First pass over the visible reused cells: it focuses the new unit and unfocuses the old
        // one. It stops once it has seen as many as expected, which is 1 with no previous
        // selection and 2 otherwise. For example, switching from unit 5 to unit 9 stops after both
        // cells are found.
        int focusCount = 0;
        int targetCount = _currentCellData == null ? 1 : 2;
        for (int i = 0; i < _gridUnit.MaxCellList; i++)
        {
            EvriViaUnitList_CellReuse cell = (_gridUnit.CellListData[i] as EvriViaUnitList_CellReuse);
            if (cell.cellData == null)
            {
                continue;
            }

            long seqTemp = cell.cellData.unitSeq;
            if (seqTemp == unitSeq)
            {
                cell.SetFocus(true);
                focusCount++;
            }
            else if (_currentCellData != null && _currentCellData.unitSeq == seqTemp)
            {
                cell.SetFocus(false);
                focusCount++;
            }

            if (focusCount >= targetCount)
            {
                break;
            }
        }

        // Clears the old data flag so that a cell scrolled back into view later does not show
        // stale focus.
        if (_currentCellData != null)
        {
            _currentCellData.isFocus = false;
            _currentCellData = null;
        }

        // Second pass over all cell data, including off-screen rows. If unitSeq is not found,
        // _currentCellData stays null and the info panel keeps its previous unit.
        for (int i = 0; i < _gridUnit.MaxCellData; i++)
        {
            UnitCellData data = _gridUnit.GetCellData(i) as UnitCellData;
            if (data.unitSeq == unitSeq)
            {
                data.isFocus = true;
                _currentCellData = data;
                _unitInfo.UnitSeq = unitSeq;
                _unitInfo.InitData();
                break;
            }
        }
    }
    private void OnClickLeader(GameObject go)
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0.0F,
        float.MaxValue,
        float.MaxValue,
        Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0.0F, 1);

        // 선장을 설정하려는 동료가 이미 선장일 경우
        if (_unitInfo.UnitSeq == DataManager.instance.UdUserInfo.userLeaderUnit)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_leadersame"));
            return;
        }

        ShowLeaderPopup(DataManager.instance.UdUserInfo.userLeaderUnit, _unitInfo.UnitSeq);
    }

    private void OnClickSortButton()
    {
        // Needs _currentCellData; Init then re-focuses the same unit.
        Init(_currentCellData.unitSeq);
    }

    private void OnClickLook(GameObject go)
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click", false, 0.0F,
        float.MaxValue,
        float.MaxValue,
        Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0.0F, 1);

        // The status panel reads the unit the info panel shows, then initialises before Show.
        _unitStatus.UnitSeq = _unitInfo.UnitSeq;
        _unitStatus.InitData();
        _unitStatus.Show();
    }

    public void OnClickItemUse()
    {
        // Opens the item-use popup for the focused unit. The popup's Set calls its own Show.
        EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroInfo_ConsumPopUp, true);
        EvriViaUnitInfo_ConsumePopup popup = ui as EvriViaUnitInfo_ConsumePopup;
        popup.Set(_currentCellData.unitSeq);
    }

    public void OnClickSkillUpgrade()
    {
        Debug.Log("OnClickSkillUpgrade");
        EvriViaUI ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroSkill, false);
        EvriViaUnitSkill skill = ui as EvriViaUnitSkill;
        // The setup runs only when the opened UI really is the skill screen. Its two flags are
        // cleared before InitData, and the unit is selected afterwards.
        if (skill != null)
        {
            skill.IsBlackLayerOff = false;
            skill.IsFirstSelect = false;
            skill.InitData();
            skill.SetClickUnitSlot(_unitInfo.UnitSeq);
        }
    }

    public void ShowLeaderPopup(long unitBefore, long unitAfter)
    {
        // Both values must be set before InitData, which runs before Show.
        _infoLeader.BeforeUnitId = unitBefore;
        _infoLeader.AfterUnitSeq = unitAfter;
        _infoLeader.InitData();
        _infoLeader.Show();
    }

    /// <summary>
    /// Marks unitSeq1 focused and unitSeq2 unfocused in the data and the visible cells, then
    /// reloads the info panel. With the default 0, the second check matches only a unit whose seq
    /// is 0. If both arguments are equal, the later check wins and the unit ends unfocused.
    /// </summary>
    public void RefreshUnit(long unitSeq1, long unitSeq2 = 0)
    {
        // 하이라이트
        for (int i = 0; i < _gridUnit.MaxCellData; i++)
        {
            UnitCellData data = _gridUnit.GetCellData(i) as UnitCellData;
            if (data.unitSeq == unitSeq1)
            {
                data.isFocus = true;
            }
            if (data.unitSeq == unitSeq2)
            {
                data.isFocus = false;
            }
        }

        for (int i = 0; i < _gridUnit.MaxCellList; i++)
        {
            EvriViaUnitList_CellReuse cell = (_gridUnit.CellListData[i] as EvriViaUnitList_CellReuse);

            if (cell == null || cell.cellData == null)
            {
                continue;
            }

            if (cell.cellData.unitSeq == unitSeq1)
            {
                cell.SetFocus(true);
                cell.Refresh();
            }

            if (cell.cellData.unitSeq == unitSeq2)
            {
                cell.SetFocus(false);
                cell.Refresh();
            }
        }

        // Reloads for the unit the info panel already holds, which is not necessarily unitSeq1.
        _unitInfo.InitData();
    }

    /// <summary>
    /// Pairs each cell's data with its sort name so both move together during the sort.
    /// </summary>
    private struct stInfo
    {
        public UnitCellData cellData;
        public string name;
    }
}
