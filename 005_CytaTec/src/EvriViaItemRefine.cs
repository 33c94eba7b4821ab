/*
 * Drives the equipment refinement screen. A tab manager lists units or equipment, and picking an
 * item goes through a gold check into either a confirm dialog (upgrade, temperType 1) or a choice
 * dialog (temper types 2 and 3). That dialog's confirm calls back into EquipTemper or
 * RetryTemperEquip here, which send the request, copy the server's currency and equipment record
 * into DataManager, open the result dialog with before and after records, and rebuild the screen
 * through InitData. Back closes child dialogs one at a time, and selectUnitSeq lets a refresh
 * reopen the unit being viewed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 아이템 각성 UI
/// </summary>
public class EvriViaItemRefine : EvriViaUI
{
    /// <summary>
    /// The four child views; Back checks _choose, _confirm and _result in that order, so the one
    /// checked first wins if several are open at once.
    /// </summary>
    public EvriViaItemRefine_TabMgr _tabMgr;
    public EvriViaItemRefine_Confirm _confirm;
    public EvriViaItemRefine_Result _result;
    public EvriViaItemRefine_Choose _choose;

    /// <summary>
    /// Both are created on the first InitData and kept afterwards, so the repeated InitData calls
    /// after each successful request neither build a second equipment info view nor reload the icon
    /// prefab.
    /// </summary>
    GameObject _goIconResource;
    EvriViaUnitEquipInfo _unitEquipInfo;

    /// <summary>
    /// selectEquipSeq is reset by InitData but selectUnitSeq is not, which is what lets the success
    /// handlers restore the unit view after InitData has run.
    /// </summary>
    long selectEquipSeq;
    long selectUnitSeq;

    List<InventoryItemSlot> _list = new List<InventoryItemSlot>();
    List<InventoryItemSlot> _listTemp = new List<InventoryItemSlot>();

    /// <summary>
    /// 초기화
    /// </summary>
    public override void InitData()
    {
        base.InitData();

        if (_unitEquipInfo == null)
        {
            _unitEquipInfo = GlobalFunc.CreateEquipInfo(gameObject);
            // The equipment info view reports its button press through this callback, which starts
            // the gold check in OnBtnClickEquipPanel.
            _unitEquipInfo.onClickEquipPanelBtn = OnBtnClickEquipPanel;
        }

        if (_goIconResource == null)
        {
            _goIconResource = Resources.Load("UI/Icon/Obj_AllIcon") as GameObject;
        }

        selectEquipSeq = 0;

        _tabMgr.InitData();

        Transform target = null;
        // Assigning onClick rather than adding to it keeps a single handler, even though InitData
        // runs again after every successful refinement.
        target = gameObject.transform.FindChild("Obj_CloseBtn");
        UIEventListener.Get(target.gameObject).onClick = (GameObject go) =>
        {
            Back();
        };

        Init();
    }

    /// <summary>
    /// 숨기기
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        // Hiding this screen turns the side menu's dim layer back on, since the side menu turned
        // it off when it opened this screen.
        EvriViaUIInvenMenu ui = (EvriViaUIInvenMenu)EvriViaUIManager.Inst.GetUI<EvriViaUIInvenMenu>(EvriViaUIManager.Kind.Inventory_InvenSide);
        if (ui != null && ui.gameObject.activeSelf)
        {
            ui.ActiveBlackLayer();
        }
    }

    /// <summary>
    /// 뒤로가기
    /// </summary>
    public override void Back()
    {
        base.Back();

        // Each open child dialog absorbs one Back press; only when none is open, and the tab
        // manager had no equipment panel to hide, does the whole screen close.
        if (_choose.gameObject.activeSelf)
        {
            _choose.Hide();
            return;
        }
        if (_confirm.gameObject.activeSelf)
        {
            _confirm.Hide();
            return;
        }
        if (_result.gameObject.activeSelf)
        {
            _result.Hide();
            return;
        }

        if (_tabMgr.HideEquipPanel())
        {
            return;
        }

        Hide();
    }

    /// <summary>
    /// 초기화
    /// </summary>
    void Init()
    {
    }

    /// <summary>
    /// 유닛 선택시
    /// </summary>
    /// <param name="unitSeq"></param>
    public void OnClickUnitSeq(long unitSeq)
    {
        selectUnitSeq = unitSeq;

        // The guide callback is set again on every unit selection, and Set fills the view for that
        // unit with the top-style refinement buttons.
        _unitEquipInfo.onClickGuideBtn = OnClickGuide;
        _unitEquipInfo.Set(unitSeq, EvriViaEquipPanel.BTN_TYPE.RefinementTop);
    }

    public void OnClickGuide()
    {
        Debug.Log("Global.URL_EQUIP_UPGRADE_GUIDE");
      
        UdEquip udEquip = new UdEquip();
        // The guide choice depends on the equipment currently shown in the equipment info view; if
        // its id is not in the equipment table, an error is logged and no page opens.
        if (!DataManager.instance.UdEquipInfo.TryGetValue(_unitEquipInfo.NowEquipSlot.userItemId, out udEquip))
        {
            Debug.LogError(string.Format("Key Value Error!! {0}", _unitEquipInfo.NowEquipSlot.userItemId));
            return; 
        }

        // Grade 5 equipment gets the temper guide page, which OnClickTemperGuide also opens
        // directly; every other grade gets the upgrade guide page.
        if (udEquip.grade == 5)
        {
            Debug.Log("Temper");
            GlobalFunc.ShowRENRELIAWebView("http://guide.example/bravery/wv/info/detail?docid=10069294", LocalizationManager.GT_Etc("menu_notification_webview"));
            
        }
        else
        {
        Debug.Log("Upgrade");
            GlobalFunc.ShowRENRELIAWebView("http://guide.example/bravery/wv/info/detail?docid=10069293", LocalizationManager.GT_Etc("menu_notification_webview"));
        }
                        
    }

    public void OnClickTemperGuide()
    {
        GlobalFunc.ShowRENRELIAWebView("http://guide.example/bravery/wv/info/detail?docid=10069294", LocalizationManager.GT_Etc("menu_notification_webview"));
    }

    /// <summary>
    /// 승급 눌렀을때 확인 UI 표시, 이후 네트워크 동기화
    /// </summary>
    public void OnClickUpgrade(long equipSeq, int temperType)
    {
        // Only shows the confirm dialog in first-attempt mode; nothing is sent until the player
        // confirms there.
        _confirm.Set(equipSeq, temperType);
    }

    /// <summary>
    /// 재시도 눌렀을 때 확인 UI 표시, 이후 네트워크 동기화
    /// </summary>
    /// <param name="equipSeq"></param>
    /// <param name="temperType"></param>
    public void OnClickRetry(long equipSeq, int temperType)
    {
        // Same dialog in retry mode, whose confirm sends RetryTemperEquip and whose cost is shown
        // in diamonds.
        _confirm.Set(equipSeq, temperType, true);
    }

    /// <summary>
    /// 담금질 눌렀을때 담금질 선택 UI 표시
    /// </summary>
    public void OnClickTemper(long equipSeq)
    {
        // Opens the choice between the two temper kinds, which comes back through OnClickUpgrade
        // with type 2 or 3.
        _choose.Set(equipSeq);
    }

    void OnBtnClickEquipPanel(long equipSeq)
    {
        selectEquipSeq = equipSeq;

        // Indexing the table throws if equipSeq is missing. Cost rows are keyed by the next grade:
        // a grade 3 item reads the row for grade 4.
        UdEquip udEquip = DataManager.instance.UdEquipInfo[equipSeq];
        GdEquipTemperCost costTemper = GdEquipTemperCost.GetEquipTemperCost(udEquip.grade + 1);

        // Only costGold1 is compared here, for either path; the choice dialog then greys out each
        // temper option whose own gold cost exceeds the player's gold.
        bool isTemperable = costTemper.costGold1 <= DataManager.instance.UdUserInfo.userGold;
        if (!isTemperable)
        {
            // 재화 부족 팝업
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1006"));
            return;
        }

        // Grades below 5 go straight to the upgrade confirm (type 1); grade 5 and above go to the
        // temper choice.
        if (udEquip.grade < 5)
        {
            // 승급
            OnClickUpgrade(equipSeq, 1);
        }
        else
        {
            // 담금질
            OnClickTemper(equipSeq);
        }
    }

    /// <summary>
    /// 승급
    /// 네트워크 동기화
    /// </summary>
    public void EquipTemper(long equipSeq, int temperType)
    {
        // The callback runs when the response arrives. Only code "0" changes local state, "1006"
        // shows the same shortage message as the local gold check, and any other code goes to the
        // shared API error handler.
        NetworkManager.TemperEquip(DataManager.instance.UdUserInfo.sNo, equipSeq, temperType,
        (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
        {
            NetworkManager.TemperEquipResult result = res.GetData<NetworkManager.TemperEquipResult>();

            if (result.Code.Equals("0"))
            {
                SoundManager.PlaySFX("Snd_SE_Get_Gold");

                DataManager.instance.UdUserInfo.userGold = result.userGold;
                EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                if (ui != null)
                {
                    ((EvriViaCommonTopUI)ui).RefreshGold(true);
                }

                // The old record is read before it is replaced so the result dialog can show
                // before and after side by side. Result button set 0 (upgrade buttons) follows
                // type 1, and set 1 (temper buttons) follows types 2 and 3.
                UdEquip udEquipTemp = DataManager.instance.UdEquipInfo[equipSeq]; 
                DataManager.instance.UdEquipInfo[equipSeq] = result.udEquip;
                _result.Show();
                _result.Set(udEquipTemp, DataManager.instance.UdEquipInfo[equipSeq], temperType == 1 ? 0 : 1, temperType);
                DataManager.instance.UdEquipInfo[equipSeq] = result.udEquip;
                long backSeq = selectUnitSeq;
                // InitData rebuilds the tabs and equipment info from the updated data. The unit
                // view is reopened only when a unit was selected and the refined item belongs to
                // it: selectUnitSeq 42 with udEquip.unitSeq 42 reopens unit 42, while 0 never
                // does.
                InitData();

                if(backSeq == result.udEquip.unitSeq && backSeq != 0)
                    OnClickUnitSeq(selectUnitSeq);
                // Missions the server reports as cleared by this action are passed on for the
                // cleared-mission notice.
                EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList);
            }
            else if (result.Code.Equals("1006"))
            {
                EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
                info.message = LocalizationManager.GT_Etc("error_code_1006");
                EvriViaUIManager.Inst.ShowPopup(info);
            }
            else
            {
                NetworkManager.APIError(result.Code);
            }
        }
        );
    }

    /// <summary>
    /// 재시도
    /// 네트워크 동기화
    /// </summary>
    /// <param name="equipSeq"></param>
    public void RetryTemperEquip(long equipSeq, int temperType)
    {
        NetworkManager.RetryTemperEquip(DataManager.instance.UdUserInfo.sNo, equipSeq, temperType,
        (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
        {
            NetworkManager.RetryTemperEquipResult result = res.GetData<NetworkManager.RetryTemperEquipResult>();

            if (result.Code.Equals("0"))
            {
                SoundManager.PlaySFX("Snd_SE_Get_Gold");

                // Retry is paid from the two diamond balances rather than gold, so both are copied
                // from the response and the top bar refreshes its point display instead of its
                // gold.
                DataManager.instance.UdUserInfo.userDiaBonus = result.userDiaBonus;
                DataManager.instance.UdUserInfo.userDiaPay = result.userDiaPay;
                EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                if (ui != null)
                {
                    ((EvriViaCommonTopUI)ui).RefreshLocoPoint(true);
                }

                UdEquip udEquipTemp = DataManager.instance.UdEquipInfo[equipSeq];
                DataManager.instance.UdEquipInfo[equipSeq] = result.udEquip;
                _result.Show();
                _result.Set(udEquipTemp, DataManager.instance.UdEquipInfo[equipSeq], temperType == 1 ? 0 : 1, temperType);
                DataManager.instance.UdEquipInfo[equipSeq] = result.udEquip;

                long backSeq = selectUnitSeq;
                InitData();

                if(backSeq == result.udEquip.unitSeq && backSeq != 0)
                    OnClickUnitSeq(selectUnitSeq);
                EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList);
            }
            else if (result.Code.Equals("1016"))
            {
                EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
                info.message = LocalizationManager.GT_Etc("1015");
                EvriViaUIManager.Inst.ShowPopup(info);
            }
            else if (result.Code.Equals("1006"))
            {
                EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
                info.message = LocalizationManager.GT_Etc("error_code_1006");
                EvriViaUIManager.Inst.ShowPopup(info);
            }
            else
            {
                NetworkManager.APIError(result.Code);
            }
        }
        );
    }

    /// <summary>
    /// 담금질 종료
    /// </summary>
    /// <param name="equipSeq"></param>
    public void EndTemperEquip(long equipSeq)
    {
        // Sent from the result dialog's end button; success changes nothing locally, and failures
        // go to the shared API error handler.
        NetworkManager.EndTemperEquip(DataManager.instance.UdUserInfo.sNo, equipSeq,
        (NetworkManager.APIRequest req, NetworkManager.APIResponse res) =>
        {
            NetworkManager.EndTemperEquipResult result = res.GetData<NetworkManager.EndTemperEquipResult>();

            if (result.Code.Equals("0"))
            {
                
            }
            else
            {
                NetworkManager.APIError(result.Code);
            }
        }
        );
    }
}
