/*
 * Runs the unit-selling screen. A unit list panel that leaves out party members reports each slot
 * click to OnClickUnitSlot, which toggles the unit in the shared _dic. It also adds the unit to or
 * removes it from _selectList, which keeps the running sale price. OnSellUnit opens _confirm, and
 * the confirm's sell button calls back into SellUnit. SellUnit sends the server request, applies
 * gold, user and unit changes, and calls InitData to reset both lists. InitData must run before
 * any click, because it builds the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaUnitSell : EvriViaUI
{
    public EvriViaUnitSell_SelectList _selectList;
    public EvriViaUnitSell_Confirm _confirm;

    private EvriViaPanelUnitList _unitList;

    /// <summary>
    /// Selected units, keyed by unitSeq (the value repeats the key). The select list's AddUnitList
    /// adds an entry only once a unit is really added, OnClickUnitSlot removes it, and InitData
    /// clears it.
    /// </summary>
    private Dictionary<long,long> _dic = new Dictionary<long,long>();

    public Dictionary<long,long> Dic
    {
        get
        {
            return _dic;
        }

        set
        {
            _dic = value;
        }
    }

    /// <summary>
    /// Clears the selection and builds the unit list panel on the first call only. Later calls,
    /// including the one after a successful sale, reuse the panel and just re-run its InitData and
    /// the select list's.
    /// </summary>
    public override void InitData()
    {
        base.InitData();

        _dic.Clear();

        if (_unitList == null)
        {
            _unitList = GlobalFunc.CreatePanelUnitList( gameObject, new Vector3(320f, -5f ));

            _unitList.FrameType = EvriViaPanelUnitList.FRAME_TYPE.L;
            _unitList.LeftTopType = EvriViaPanelUnitList.LEFTTOP_TYPE.SellUnitList;
            _unitList.CreateType = EvriViaPanelUnitList.CREATE_TYPE.PartyExcept;
            _unitList.IsFirstSelect = false;
            _unitList.onClickGuide = OnClickGuide;
            _unitList.IsSingleCheck = false;
            // Every slot toggle on the panel is routed to OnClickUnitSlot below.
            _unitList.onClickUnitSlot = OnClickUnitSlot;
        }

        _unitList.InitData();
        _selectList.InitData();

        Transform closeButton = null;

        // Expects a child named Obj_CloseBtn; if it is absent, closeButton is null and the next
        // line throws. The handler is assigned with '=', so repeated InitData calls replace it
        // rather than stacking handlers.
        closeButton = gameObject.transform.FindChild("Obj_CloseBtn");
        UIEventListener.Get(closeButton.gameObject).onClick = delegate (GameObject go)
        {
            Hide();
        };

        Init();
    }

    /// <summary>
    /// Besides closing, it turns the hero menu's black layer back on if that menu is present.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        SoundManager.PlaySFX("WindowClose");

        EvriViaHeroMgr_UIMenu menu = EvriViaUIManager.Inst.GetUI<EvriViaHeroMgr_UIMenu>(EvriViaUIManager.Kind.HeroSide);
        if( menu != null )
        {
            menu.ActiveBlackLayer( true );
        }
    }

    #region base
    /// <summary>
    /// Back closes an open confirm popup first and keeps the current selection; only when no
    /// confirm is showing does it hide the whole screen.
    /// </summary>
    public override void Back()
    {
        base.Back();

        if( _confirm.gameObject.activeSelf )
        {
            _confirm.gameObject.SetActive( false );
        }
        else
        {
            Hide();
        }
    }

    #endregion base

    private void Init()
    {
    }

    /// <summary>
    /// A second click on a selected unit deselects it. For a new unit the limit is 15: with 15
    /// already in _dic, Count &gt; 14 is true, so the 16th click is undone on the panel and a popup
    /// shows. Otherwise the select list decides whether to add it, and it writes _dic itself.
    /// </summary>
    private void OnClickUnitSlot(long unitSeq)
    {
        if (_dic.ContainsKey(unitSeq))
        {
            _dic.Remove(unitSeq);
            _selectList.DeleteUnit(unitSeq);
        }
        else
        {
            if (_dic.Count > 14)
            {
                OnCliciUnitListSlot(unitSeq, false); 
                EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_sell_limit_message", false));
                return;
            }

            _selectList.AddUnit(unitSeq);
        }
    }

    /// <summary>
    /// Public so the select list and its popup callbacks can unselect a slot on the panel;
    /// isCallFunction is passed through unchanged and defaults to true.
    /// </summary>
    public void OnCliciUnitListSlot(long unitSeq, bool isCallFunction = true)
    {
        _unitList.OnUnSelect(unitSeq, isCallFunction);
    }

    private void OnClickGuide()
    {
        Debug.Log("Global.URL_EQUIP_UPGRADE_GUIDE");

        GlobalFunc.ShowRENRELIAWebView("http://guide.example/wv/info/detail?docid=10154329", LocalizationManager.GT_Etc("menu_notification_webview", false));
    }

    /// <summary>
    /// Reads the selection from the select list, not from _dic, and makes no server call. An empty
    /// list shows a prompt; otherwise the confirm popup opens with the units and the select list's
    /// running total.
    /// </summary>
    public void OnSellUnit()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        long[] unitSeqs = _selectList.GetSellUnitList();

        if (unitSeqs.Length == 0)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_pleaseselect", false));
            return;
        }

        string strBuyIDs = string.Empty;

        for (int i = 0; i < unitSeqs.Length; i++)
        {
            strBuyIDs += string.Format("{0}_", unitSeqs[i].ToString());
        }

        strBuyIDs = strBuyIDs.Remove(strBuyIDs.Length - 1, 1);

        // 캐릭터 판매시에 한번 더 확인하는 창이 뜨도록
        _confirm.Set(unitSeqs, _selectList.NowPrice);

    }

    /// <summary>
    /// Joins the sequence numbers with '_' and strips the trailing one, so {12, 34, 56} becomes
    /// "12_34_56". An empty array leaves an empty string, which shows the selection prompt instead
    /// of sending a request.
    /// </summary>
    public void SellUnit(long[] unitSeq)
    {
        string unitSeqs = string.Empty;

        for (int i = 0; i < unitSeq.Length; i++)
        {
            unitSeqs += string.Format("{0}_", unitSeq[i].ToString());
        }

        if (unitSeqs.Length > 0)
            unitSeqs = unitSeqs.Remove(unitSeqs.Length - 1, 1);

        if(unitSeqs == string.Empty)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("unit_pleaseselect", false));
            return;
        }
        NetworkManager.SellUnit(DataManager.instance.UdUserInfo.sNo, unitSeqs, (req, res) =>
        {
            NetworkManager.SellUnitResult result = res.GetData<NetworkManager.SellUnitResult>();
            // Code "0" means success; any other code goes to NetworkManager.APIError and leaves
            // local data untouched.
            if (result.Code.Equals("0") == true)
            {
                SoundManager.PlaySFX("Snd_SE_Get_Gold");

                DataManager.instance.UdUserInfo.userGold = result.remainUserGold;
                DataManager.instance.UdUserInfo = result.UdUser;

                EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Common_CommonTop);
                if (ui != null)
                    (ui as EvriViaCommonTopUI).RefreshGold();

                // Each sold unit is dropped from the local unit table before InitData resets the
                // selection and reinitialises both lists.
                for (int i = 0; i< unitSeq.Length; i++)
                {
                    DataManager.instance.RemoveUdUnit(unitSeq[i]);
                }

                // 미션
                EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);

                InitData();
            }
            else
            {
                NetworkManager.APIError(result.Code);
            }
        });
    }
}
