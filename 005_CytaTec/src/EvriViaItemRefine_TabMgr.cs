/*
 * Runs the three tabs of the refinement screen: index 0 lists units, 1 lists equipment for
 * upgrading and 2 lists equipment for tempering. Each list is created on first use, and switching
 * tabs shows only the matching list and rewires it. Picking an equipment icon opens one shared
 * detail panel whose button forwards either to the upgrade confirm (type 1) or to the temper
 * choice, while unit picks forward to the unit view. HideEquipPanel lets the screen's Back close
 * that panel as a single step.
 */
using UnityEngine;

/// <summary>
/// 아이템 각성 UI - 승급/담금질 탭
/// </summary>
public class EvriViaItemRefine_TabMgr : EvriViaUI 
{
    /// <summary>
    /// Needs at least three toggles: Start writes labels on entries 1 and 2, and tab indices match
    /// toggle positions.
    /// </summary>
    public UIToggle[] _toggle;  

    EvriViaPanelUnitList _panelUnitList;
    EvriViaPanelEquipList _panelEquipList;
    EvriViaPanelEquipList _panelEquipTemper;
    /// <summary>
    /// One detail panel serves both equipment tabs, so whichever icon handler ran last decides its
    /// button type and click target.
    /// </summary>
    EvriViaEquipPanel _panelEquip;

    /// <summary>
    /// Kept across InitData calls, so a refresh reopens the tab that was showing; it starts at 0,
    /// the unit tab.
    /// </summary>
    int _nowTabIdx;


    /// <summary>
    /// Returns true only when the panel existed and was visible, which tells the caller this Back
    /// press was used up.
    /// </summary>
    public bool HideEquipPanel()
    {
        if (_panelEquip != null && _panelEquip.gameObject.activeSelf)
        {
            _panelEquip.Hide();
            return true;
        }

        return false;
    }

    void Start()
    {
        Transform trans = null;
        UILabel label = null;

        trans = _toggle[1].transform.FindChild("Label_Text");
        label = trans.GetComponent<UILabel>();
        label.text = string.Format(LocalizationManager.GT_Etc("awake_equip_possible"), LocalizationManager.GT_Etc("awake_equip_upgrade_temper"));

        trans = _toggle[2].transform.FindChild("Label_Text");
        label = trans.GetComponent<UILabel>();
        label.text = string.Format(LocalizationManager.GT_Etc("awake_equip_possible"), LocalizationManager.GT_Etc("awake_equip_upgrade"));
    }

    /// <summary>
    /// 초기화
    /// </summary>
    public override void InitData()
    {
        base.InitData();

        for (int i = 0; i < _toggle.Length; ++i)
        {
            // Copying i gives each closure its own index; capturing the loop variable directly
            // would leave every toggle calling OnClickTab with the value i holds after the loop.
            int idx = i;
            UIEventListener.Get(_toggle[i].gameObject).onClick = (GameObject go) =>
            {
                OnClickTab(idx);
            };
        }

        // Rebuilds the current tab from fresh data, then closes the detail panel so it does not
        // show a stale item.
        OnClickTab(_nowTabIdx);

        if (_panelEquip != null)
        {
            _panelEquip.SetActive(false);
        }

        Init();
    }

    /// <summary>
    /// 초기화
    /// </summary>
    void Init()
    {
        
    }

    /// <summary>
    /// 탭 선택시
    /// </summary>
    /// <param name="tabIdx"></param>
    void OnClickTab(int tabIdx)
    {
        // Any open detail panel belongs to the previous selection, so it is hidden before the tab
        // changes.
        if (_panelEquip != null)
        {
            _panelEquip.Hide();
        }

        _nowTabIdx = tabIdx;

        // 유닛 목록
        {
            if (_panelUnitList == null)
            {
                _panelUnitList = GlobalFunc.CreatePanelUnitList(gameObject);
            }
            // SetActive(tabIdx == 0) only sets visibility; the callbacks and data are refreshed
            // only when the list ends up active.
            _panelUnitList.SetActive(tabIdx == 0);
            if (_panelUnitList.gameObject.activeSelf)
            {
                _panelUnitList.onClickUnitSlot = OnClickUnitSlot;
                _panelUnitList.IsGuideButton = false;
                _panelUnitList.InitData();
            }
        }


        // 승급 장비 목록
        {
            if (_panelEquipList == null)
            {
                _panelEquipList = GlobalFunc.CreatePanelEquipList(gameObject);
            }
            _panelEquipList.SetActive(tabIdx == 1);
            if (_panelEquipList.gameObject.activeSelf)
            {
                // Both equipment tabs use the same list type, told apart by ListType, click
                // handler and empty-list text.
                _panelEquipList.EquipListType = EvriViaPanelEquipList.ListType.Upgrade;
                _panelEquipList.onClickEquipIcon = OnClickEquipIcon;
                _panelEquipList.TextNoEquip = LocalizationManager.GT_Etc("awake_equip_upgrade_temper_no_equip");
                _panelEquipList.IsSortBtnActive = false;
                _panelEquipList.InitData();
            }
            else
            {
                HideEquipPanel();
            }
        }

        // 담금질 장비 목록
        {
            if (_panelEquipTemper == null)
            {
                _panelEquipTemper = GlobalFunc.CreatePanelEquipList(gameObject);
            }
            _panelEquipTemper.SetActive(tabIdx == 2);
            if (_panelEquipTemper.gameObject.activeSelf)
            {
                _panelEquipTemper.EquipListType = EvriViaPanelEquipList.ListType.Temper;
                _panelEquipTemper.onClickEquipIcon = OnClickTemper;
                _panelEquipTemper.TextNoEquip = LocalizationManager.GT_Etc("awake_equip_upgrade_no_equip");
                _panelEquipTemper.IsSortBtnActive = false;
                _panelEquipTemper.InitData();
            }
        }
    }

    /// <summary>
    /// 유닛 선택시
    /// </summary>
    /// <param name="unitSeq"></param>
    void OnClickUnitSlot(long unitSeq)
    {
        EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).OnClickUnitSeq(unitSeq);
    }

    /// <summary>
    /// 승급 장비 선택시
    /// </summary>
    /// <param name="equipSeq"></param>
    void OnClickEquipIcon(long equipSeq)
    {
        if(_panelEquip == null)
        {
            // Created once for both tabs and parented to this object's parent rather than the tab
            // manager itself, at a fixed offset.
            _panelEquip = GlobalFunc.CreateEquipPanel(gameObject.transform.parent.gameObject, new Vector3(-316.0f, 60.5f, 0.0f));
        }
        // Its button runs OnClickUpgrade, which asks the refinement screen for the type 1 confirm
        // dialog.
        _panelEquip.onBtnClick = OnClickUpgrade;
        _panelEquip.BtnType = EvriViaEquipPanel.BTN_TYPE.RefinementBot;
        _panelEquip.FrameType = EvriViaEquipPanel.FRAME_TYPE.EquipList;
        _panelEquip.PanelDepth = 12;
        _panelEquip.EquipSeq = equipSeq;
        _panelEquip.InitData();
        _panelEquip.SetActive(true);

        // Only this path turns on the guide button of the panel.
        _panelEquip.onClickGuide = OnClickGuide;
        _panelEquip.SetActiveGuide( true);
    }

    /// <summary>
    /// 승급 눌렀을때
    /// </summary>
    /// <param name="equipSeq"></param>
    void OnClickUpgrade(long equipSeq)
    {
        EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).OnClickUpgrade(equipSeq, 1);
    }

    /// <summary>
    /// 담금질 장비 선택시
    /// </summary>
    /// <param name="equipSeq"></param>
    void OnClickTemper(long equipSeq)
    {
        if (_panelEquip == null)
        {
            _panelEquip = GlobalFunc.CreateEquipPanel(gameObject.transform.parent.gameObject, new Vector3(-316.0f, 60.5f, 0.0f));
        }
        // Here the button runs OnClickBtnTemper, which opens the refinement screen's temper choice
        // instead of a confirm.
        _panelEquip.onBtnClick = OnClickBtnTemper;
        _panelEquip.BtnType = EvriViaEquipPanel.BTN_TYPE.TemperBot;
        _panelEquip.FrameType = EvriViaEquipPanel.FRAME_TYPE.EquipList;
        _panelEquip.PanelDepth = 12;
        _panelEquip.EquipSeq = equipSeq;
        _panelEquip.InitData();
        _panelEquip.SetActive(true);
    }

    /// <summary>
    /// 담금질 눌렀을때
    /// </summary>
    /// <param name="equipSeq"></param>
    void OnClickBtnTemper(long equipSeq)
    {
        EvriViaUIManager.Inst.GetUI<EvriViaItemRefine>(EvriViaUIManager.Kind.Obj_ItemRefinement).OnClickTemper(equipSeq);
    }

    public void OnClickGuide()
    {
        GlobalFunc.ShowRENRELIAWebView("http://guide.example/bravery/wv/info/detail?docid=10069293", LocalizationManager.GT_Etc("menu_notification_webview"));
    }
}
