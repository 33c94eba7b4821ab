/*
 * Runs the unit skill screen. A unit list panel picks a unit, _skillInfo shows that unit's skills,
 * and _skillPopup shows one skill's level-up. SkillPopup fills in the popup and shows it.
 * OnClickSkillUp sends the level-up request and, on success, writes the new skill level, gold and
 * item data locally and refreshes the info view. On Hide it re-enables the hero menu's black layer
 * unless suppressed, and refreshes the unit info screen for the last focused slot. The two flags
 * isFirstSelect and _isBlackLayerOff each affect only the next InitData or Hide and are then reset
 * to true.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaUnitSkill : EvriViaUI
{
    public EvriViaUnitSkill_Popup _skillPopup;
    public EvriViaUnitSkill_Info _skillInfo;
    public EvriViaHeroSlot _goHeroSlotResource;

    static Dictionary<string, int> awo;
    static Dictionary<string, int> awp;
    /// <summary>
    /// Passed to the panel in Init and then reset to true, so setting it false affects only the
    /// next InitData.
    /// </summary>
    private bool isFirstSelect = true;

    public bool IsFirstSelect
    {
        get
        {
            return isFirstSelect;
        }

        set
        {
            isFirstSelect = value;
        }
    }

    private EvriViaHeroSlot _selectedSlot;
    private EvriViaPanelUnitList _panelUnitList;
    private List<EvriViaHeroSlot> _list = new List<EvriViaHeroSlot>();
    private List<EvriViaHeroSlot> _listTemp = new List<EvriViaHeroSlot>();

    /// <summary>
    /// Hide reads this and then resets it to true, so setting it false skips the black layer for a
    /// single Hide.
    /// </summary>
    private bool _isBlackLayerOff = true;

    public bool IsBlackLayerOff
    {
        get
        {
            return _isBlackLayerOff;
        }
        set
        {
            _isBlackLayerOff = value;
        }
    }

    /// <summary>
    /// Pushes the screen to z = -1500 before setting up the panel and popup.
    /// </summary>
    public override void InitData()
    {
        base.InitData();

        this.gameObject.transform.localPosition = new Vector3(0f, 0f, -1500f);
        Init();
    }

    #region base
    /// <summary>
    /// Back closes an open skill popup first and keeps the screen; otherwise it hides the screen.
    /// </summary>
    public override void Back()
    {
        base.Back();
        if (_skillPopup.gameObject.activeSelf == true)
        {
            _skillPopup.Hide();
        }
        else
        {
            Hide();
        }
    }

    public override void Hide()
    {
        base.Hide();
        if(_isBlackLayerOff)
        {
            EvriViaHeroMgr_UIMenu menu = EvriViaUIManager.Inst.GetUI<EvriViaHeroMgr_UIMenu>(EvriViaUIManager.Kind.HeroSide);
            if (menu != null)
            {
                menu.ActiveBlackLayer(true);
            }
        }
        _isBlackLayerOff = true;

        EvriViaUnitInfo info = EvriViaUIManager.Inst.GetUI<EvriViaUnitInfo>(EvriViaUIManager.Kind.HeroInfo);
        // Refreshes only when the unit info screen is active and a slot was focused through
        // OnClickUnitslot, the only place _selectedSlot is assigned.
        if (info != null && info.gameObject.activeSelf == true && _selectedSlot != null)
        {
            info.RefreshUnit(_selectedSlot.unitSeq);
        }

        SoundManager.PlaySFX("WindowClose");
    }
    #endregion base

    #region Event
    /// <summary>
    /// The popup's unit, skill type, id and current level are assigned before its InitData and
    /// Show.
    /// </summary>
    public void SkillPopup(long unitSeq, int skilltype, int skillId, int skillLv)
    {
        _skillPopup._unitSeq = unitSeq;
        _skillPopup._skillType = skilltype;
        _skillPopup._skillId = skillId;
        _skillPopup._skillNowLv = skillLv;
        _skillPopup.InitData();

        _skillPopup.Show();
    }

    /// <summary>
    /// Selects a unit from code, without the click sound. It does nothing if the panel has no slot
    /// for unitSeq, and it needs InitData to have created the panel.
    /// </summary>
    public void SetClickUnitSlot(long unitSeq)
    {
        EvriViaHeroSlot slot = null;

        slot = _panelUnitList.GetUnitSlot(unitSeq);
        if (slot != null)
        {
            OnClickUnitslot(slot.gameObject, false);
        }
        return;
    }
    #endregion Event

    #region Private

    /// <summary>
    /// Hides the popup and creates the panel once. The panel's settings are reapplied on every call
    /// so the one-shot isFirstSelect value reaches it before its InitData.
    /// </summary>
    private void Init()
    {
        _skillPopup.Hide();

        if (_panelUnitList == null)
        {
            _panelUnitList = GlobalFunc.CreatePanelUnitList(gameObject, new Vector3(320f, -6f, 0));
        }

        _panelUnitList.SetActive(true);
        _panelUnitList.ListPanelDepth = 21;
        _panelUnitList.onClickUnitSlot = OnClickUnitSlot;
        _panelUnitList.CreateType = EvriViaPanelUnitList.CREATE_TYPE.Normal;
        _panelUnitList.FrameType = EvriViaPanelUnitList.FRAME_TYPE.L;
        _panelUnitList.IsFirstSelect = isFirstSelect;
        _panelUnitList.onClickGuide = OnClickGuide;
        isFirstSelect = true; ;

        _panelUnitList.InitData();
    }

    /// <summary>
    /// Panel callback: it unfocuses the slot focused by OnClickUnitslot but leaves _selectedSlot
    /// pointing at it, then loads the clicked unit into the skill info.
    /// </summary>
    private void OnClickUnitSlot(long unitSeq)
    {
        SoundManager.PlaySFX("Click");

        if (_selectedSlot != null)
        {
            _selectedSlot.focus = false;
            _selectedSlot.Refresh();
        }

        _skillInfo.UnitSeq = unitSeq;
        _skillInfo.InitData();
    }

    /// <summary>
    /// Unfocuses the previous slot only when it differs; clicking the same slot again keeps it
    /// focused and refreshes it.
    /// </summary>
    private void OnClickUnitslot(GameObject go, bool isPlaySfx = true)
    {
        if (isPlaySfx)
            SoundManager.PlaySFX("Click");

        EvriViaHeroSlot unitSlot = go.GetComponent<EvriViaHeroSlot>();
        if (_selectedSlot != null && _selectedSlot != unitSlot)
        {
            _selectedSlot.focus = false;
            _selectedSlot.Refresh();
        }

        _selectedSlot = unitSlot;
        _selectedSlot.focus = true;
        _selectedSlot.Refresh();

        _skillInfo.UnitSeq = unitSlot.unitSeq;
        _skillInfo.InitData();
    }
    #endregion Private

    #region 이룬것:
	public void OnClickUpgrade( GameObject go )
	{
	}
    #endregion 이룬것:

    public void OnClickGuide()
    {
        GlobalFunc.ShowRENRELIAWebView("http://guide.example/wv/info/detail?docid=10086237", LocalizationManager.GT_Etc("menu_notification_webview", false));
    }

    /// <summary>
    /// The type is padded to two digits, so 3 becomes "03". "01" to "04" map to the four skill
    /// level fields. Any other value, such as 5 giving "05", logs an error and leaves the levels
    /// unchanged, but the gold, item and info updates still run.
    /// </summary>
    public void OnClickSkillUp(long unitSeq, int type)
    {
        string skillType = string.Format("{0:00}", type);

        NetworkManager.LevelUpUnitSkill(DataManager.instance.UdUserInfo.sNo, unitSeq, skillType, (req, res) =>
        {
            NetworkManager.LevelUpUnitSkillResult result = res.GetData<NetworkManager.LevelUpUnitSkillResult>();

            if (result.Code.Equals("0") == true)
            {

                _skillPopup.Hide();
                UdUnit unit = DataManager.instance.UdUnitInfo[unitSeq];

                switch (skillType)
                {
                    case "01":
                        unit.skill01Lv = result.skillLv;
                        break;
                    case "02":
                        unit.skill02Lv = result.skillLv;
                        break;
                    case "03":
                        unit.skill03Lv = result.skillLv;
                        break;
                    case "04":
                        unit.skill04Lv = result.skillLv;
                        break;
                    default:
                        Debug.LogError(string.Format("Error!! {0}", skillType));
                        break;
                }

                DataManager.instance.UdUnitInfo[unit.unitSeq] = unit;

                SoundManager.PlaySFX("Snd_SE_Get_Gold");

                DataManager.instance.UdUserInfo.userGold = result.userGold;

                EvriViaCommonTopUI ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
                // Falls back to the adventure top bar when the common top bar is not open.
                if (ui == null)
                    ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
                if (ui != null)
                    ui.RefreshGold();

                // Replaces an existing item entry only; an unknown itemId is logged and not added.
                if (DataManager.instance.UdItemInfo.ContainsKey(result.udItem.itemId))
                {
                    DataManager.instance.UdItemInfo[result.udItem.itemId] = result.udItem;
                }
                else
                {
                    Debug.LogError(string.Format("KeyValue Error! {0}", result.udItem.itemId));
                }

                // Reloads the info view after the unit, gold and item data are updated, so it
                // shows the new level.
                _skillInfo.InitData();

                // 미션
                EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);

                SoundManager.PlaySFX("WindowClose");
            }
            else
            {
                NetworkManager.APIError(result.Code);
            }
        });
    }
}
