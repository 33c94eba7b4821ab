/*
 * Shows the player's mailbox as a tabbed list and handles claiming mail. InitData resets the grid
 * and tabs, then asks the server for the mail list. _ListMailResponse keeps every mail in _mails,
 * counts mail per tab to light the "new" icons, and calls InitCreatePost. InitCreatePost filters
 * _mails by the current tab's mail types into _filteredMails and fills the reuse grid. Single-mail
 * requests store the clicked object in _goClickObj so that their responses can remove that mail
 * with ClearPost(GameObject). Claim responses push the rewards into DataManager, then refresh the
 * top bar and any open inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MsgPack.Serialization;
using UnityEngine;

/// <summary>
/// Public fields must be assigned before InitData runs, because InitData, ClearPost and Reposition
/// use _goParent, _toggleMails, _labelMail and _labelCnt without null checks.
/// </summary>
public class EvriViaPost_Post : EvriViaUI
{
    /// <summary>
    /// Deactivated at the start of every InitData.
    /// </summary>
    public GameObject _goResource = null;
    /// <summary>
    /// Holds the UIReuseGrid and UIReuseScrollView. ClearPost(GameObject) also searches this object
    /// and its parents for the scroll view.
    /// </summary>
    public GameObject _goParent = null;
    public UIScrollBar _scrollBar = null;
    public UILabel _labelMail = null;
    public UILabel _labelCnt = null;
    /// <summary>
    /// Toggle at index i is tab type i + 1, and its new icon follows _mailCnts[i + 1].
    /// </summary>
    public List<UIToggle> _toggleMails = null;
    /// <summary>
    /// Bulk-claim button, visible only on tabs 1 to 4.
    /// </summary>
    public UIButton _btnTotalReward = null;

    /// <summary>
    /// Cell object of the latest single-mail request, read by its response to decide which row to
    /// remove. Only the most recent one is kept.
    /// </summary>
    private GameObject _goClickObj = null;
    /// <summary>
    /// Set on the first InitAddEvent so click handlers are assigned once, however often InitData
    /// runs.
    /// </summary>
    private bool _isInit = false;
    /// <summary>
    /// Full mailbox from the last successful list response. _filteredMails is the subset for the
    /// current tab.
    /// </summary>
    private List<UdMail> _mails = new List<UdMail>();
    private UIReuseGrid _reuseGrid = null;
    private List<UdMail> _filteredMails = new List<UdMail>();
    /// <summary>
    /// Mail count per tab type, using slots 1 to 7. Slot 0 is never written by the counting in
    /// _ListMailResponse.
    /// </summary>
    private int[] _mailCnts = new int[8];
    /// <summary>
    /// Mail types shown by the current tab, rebuilt by InitCreatePost and read by
    /// RequestTotalRewardMailTab.
    /// </summary>
    private HashSet<int> _mailTypeFilters = new HashSet<int>();
    /// <summary>
    /// One-based tab index. It must stay within 1.._toggleMails.Count because it indexes
    /// _toggleMails[mailTabType - 1] and _mailCnts.
    /// </summary>
    public int mailTabType { get; set; }

    /// <summary>
    /// Payload bound to one grid row. Index is the mail's position in _filteredMails when the grid
    /// was built and is not renumbered after RemoveItem.
    /// </summary>
    public class PostCellData : IReuseCellData
    {
        public UdMail udMail;
        public int Index { get; set; }
    }

    /// <summary>
    /// Order matters: cache the grid, clear it, hook events once, select tab 1, then fetch. The
    /// list only appears after the asynchronous response.
    /// </summary>
    public override void InitData()
    {
        base.InitData();

        NGUITools.SetActive(_goResource, false);

        // The grid component is looked up and initialised only on the first call.
        if (null == _reuseGrid)
        {
            _reuseGrid = _goParent.GetComponent<UIReuseGrid>();
            _reuseGrid.InitData();
        }

        ClearPost();

        InitAddEvent();

        mailTabType = 1;
        for (int i = 0; i < _toggleMails.Count; i++)
        {
            // instantTween is forced on so the toggle snaps to its new state instead of animating,
            // then the previous setting is restored.
            bool instantTween = _toggleMails[i].instantTween;
            _toggleMails[i].instantTween = true; // 재설정 시 트윈 방지
            _toggleMails[i].Set((i == 0));
            _toggleMails[i].instantTween = instantTween;

            // New icons stay hidden until _ListMailResponse recounts the mail.
            Transform trNewIcon = _toggleMails[i].transform.Find("Sprite_IconNew");
            if (null != trNewIcon)
                trNewIcon.gameObject.SetActive(false);
        }
        // The empty label stays hidden while loading so it does not flash before the data arrives.
        NGUITools.SetActive(_labelMail.cachedGameObject, false);
        _labelCnt.text = "0/0";

        _RequestListMail();
    }

    /// <summary>
    /// Clearing the grid on hide means reopening starts from an empty list until the new fetch
    /// answers.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        ClearPost();
    }

    /// <summary>
    /// Every toggle click goes through its closure to InitCreatePost. The bulk button goes to
    /// OnClickTotalRewardTab.
    /// </summary>
    void InitAddEvent()
    {
        if (_isInit)
            return;
        _isInit = true;

        for (int i = 0; i < _toggleMails.Count; i++)
        {
            // Copied into a fresh local on each iteration so that every closure captures its own
            // tab number. For example, the third toggle gets 3, which InitCreatePost maps to mail
            // type 2.
            int nTabType = i + 1; // 1 ~
            UIEventListener.Get(_toggleMails[i].gameObject).onClick = (go) =>
            {
                // The list is rebuilt only when the clicked toggle ends up selected.
                if (_toggleMails[nTabType - 1].value)
                {
                    SoundManager.PlaySFX("Click");
                    mailTabType = nTabType;
                    InitCreatePost();
                }
            };
        }

        UIEventListener.Get(_btnTotalReward.gameObject).onClick = OnClickTotalRewardTab;
    }

    /// <summary>
    /// Refreshes every cell, scrolls back to the top and updates the labels. For example, 3 mails
    /// shown out of 10 gives "3/10", while an empty tab with 10 mails overall gives "0/10".
    /// </summary>
    void Reposition()
    {
        UIReuseGrid reuseGrid = _goParent.GetComponent<UIReuseGrid>();
        if (null != reuseGrid)
        {
            reuseGrid.UpdateAllCellData();
            UIReuseScrollView reuseScrollView = _goParent.GetComponent<UIReuseScrollView>();
            if(null != reuseScrollView)
                reuseScrollView.ResetPosition();
            
            if (null != _scrollBar)
                _scrollBar.value = 0f;

            // The grid's item count, not _filteredMails, decides whether the empty-mailbox label
            // shows.
            bool showEmptyLabel = reuseGrid.NumItems <= 0;
            NGUITools.SetActive(_labelMail.gameObject, showEmptyLabel);

            if (showEmptyLabel && _mails.Count <= 0)
            {
                _labelCnt.text = "0/0";
            }
            else
            {
                _labelCnt.text = string.Format("{0}/{1}", _filteredMails.Count, _mails.Count);
            }
        }
    }

    /// <summary>
    /// Scans the grid's cell list and returns the "Obj_GoButton" child of the first cell whose mail
    /// holds an item with id 41001. Returns null if there is no such cell or that child is missing.
    /// </summary>
    public GameObject GetListItemEXPBooster()
    {
        // Each cell needs an EvriViaPost_PostCell with data assigned, since postCell.data is read
        // without a check.
        UIReuseScrollViewCell[] cellArray = _reuseGrid.CellListData;
        for (int index = 0, size = cellArray.Length; index < size; index++)
        {
            UIReuseScrollViewCell cell = cellArray[index];
            EvriViaPost_PostCell postCell = cell.gameObject.GetComponent<EvriViaPost_PostCell>();
            UdMailItemInfo[] itemInfos = postCell.data.udMail.GetMailGdItemInfos();
            for (int i = 0; i < itemInfos.Length; i++)
            {
                if (itemInfos[i].id == 41001)
                {
                    Transform boosterTransform = cell.transform.Find("Obj_GoButton");
                    if (null != boosterTransform)
                        return boosterTransform.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same scan as GetListItemEXPBooster, but matches item id 80001.
    /// </summary>
    public GameObject GetListItemPotion()
    {
        UIReuseScrollViewCell[] cellArray = _reuseGrid.CellListData;
        for (int index = 0, size = cellArray.Length; index < size; index++)
        {
            UIReuseScrollViewCell cell = cellArray[index];
            EvriViaPost_PostCell postCell = cell.gameObject.GetComponent<EvriViaPost_PostCell>();
            UdMailItemInfo[] itemInfos = postCell.data.udMail.GetMailGdItemInfos();
            for (int i = 0; i < itemInfos.Length; i++)
            {
                if (itemInfos[i].id == 80001)
                {
                    Transform potionTransform = cell.transform.Find("Obj_GoButton");
                    if (null != potionTransform)
                        return potionTransform.gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Empties only the grid and resets the labels to the empty state. _mails and _filteredMails
    /// are left untouched.
    /// </summary>
    void ClearPost()
    {
        _reuseGrid.ClearItem();
        NGUITools.SetActive(_labelMail.gameObject, true);
        _labelCnt.text = "0/0";
    }

    /// <summary>
    /// Removes one claimed mail from both lists and from the grid. go must carry
    /// EvriViaPost_PostCell itself, since GetComponent does not search children.
    /// </summary>
    void ClearPost(GameObject go)
    {
        EvriViaPost_PostCell postCell = go.GetComponent<EvriViaPost_PostCell>();
        // 메일 삭제
        _mails.Remove(postCell.data.udMail);
        _filteredMails.Remove(postCell.data.udMail);
        _reuseGrid.RemoveItem(postCell.data);
        // Pulls the scroll view back inside its bounds so the removed row leaves no gap.
        _goParent.GetComponentInParent<UIReuseScrollView>().RestrictWithinBounds(true);

        bool showEmptyLabel = _reuseGrid.NumItems <= 0;

        NGUITools.SetActive(_labelMail.gameObject, showEmptyLabel);
        // Same label rule as Reposition, recomputed after the removal.
        if (showEmptyLabel && _mails.Count <= 0)
        {
            _labelCnt.text = "0/0";
        }
        else
        {
            _labelCnt.text = string.Format("{0}/{1}", _filteredMails.Count, _mails.Count);
        }

        // The global new-mail flag is cleared only once the whole mailbox, not just this tab, is
        // empty.
        if (_mails.Count == 0)
            Global.NewMail = false;

        // The current tab's icon ends up following whether the grid still has rows. This overrides
        // the count-based state set just before in _RewardMailResponse.
        UIToggle utab = _toggleMails[mailTabType - 1];
        Transform trNewIcon = utab.transform.Find("Sprite_IconNew");
        if (null != trNewIcon)
        {
            trNewIcon.gameObject.SetActive(!showEmptyLabel);
        }
    }

    /// <summary>
    /// Hides the "Obj_AllIcon" child of each entry under go's "GridReward" child. go must have a
    /// GridReward child, or childCount is read on null.
    /// </summary>
    void DeactiveAllIcon(GameObject go)
    {
        Transform trGridReward = go.transform.FindChild("GridReward");
        Transform trObjAllIcon = null;
        for (int i = 0, size = trGridReward.childCount; i < size; ++i)
        {
            trObjAllIcon = trGridReward.GetChild(i).FindChild("Obj_AllIcon");
            if (null == trObjAllIcon)
                continue;

            trObjAllIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Maps the tab to server mail types: 1→1, 2→8, 3→2, 4→3, 5→4, 6→5, and tab 7 or any other
    /// value → 0, 6 and 7. It then rebuilds the grid from _mails.
    /// </summary>
    void InitCreatePost()
    {
        // 탭 정보
        _mailTypeFilters.Clear();
        switch (mailTabType)
        {
            case 1:
                _mailTypeFilters.Add(1);
                break;
            case 2:
                _mailTypeFilters.Add(8);
                break;
            case 3:
                _mailTypeFilters.Add(2);
                break;
            case 4:
                _mailTypeFilters.Add(3);
                break;
            case 5:
                _mailTypeFilters.Add(4);
                break;
            case 6:
                _mailTypeFilters.Add(5);
                break;
            default:
                _mailTypeFilters.Add(0);
                _mailTypeFilters.Add(6);
                _mailTypeFilters.Add(7);
                break;
        }

        // Items are cleared and added with the flag false, and the grid is refreshed once by
        // UpdateAllCellData inside Reposition.
        _reuseGrid.ClearItem(false);

        // 필터
        _filteredMails = _mails.FindAll(mail => _mailTypeFilters.Contains(mail.mailType));

        // Row order follows the order the server returned the mail in, and Index is the position
        // in the filtered list.
        for (int i = 0, size = _filteredMails.Count; i < size; i++)
        {
            UdMail mail = _filteredMails[i];

            var data = new PostCellData();
            data.udMail = mail;
            data.Index = i;
            _reuseGrid.AddItem(data, false);
        }

        Reposition();

        // For example, tab 5 (mail type 4) hides the bulk-claim button.
        _btnTotalReward.gameObject.SetActive((mailTabType >= 1) && (mailTabType <= 4));
    }

    /// <summary>
    /// An empty tab shows a "no mail" popup. Otherwise a confirm popup precedes the bulk claim,
    /// except while a scenario whose lower-cased name contains "tutorial" is playing, which claims
    /// at once.
    /// </summary>
    private void OnClickTotalRewardTab(GameObject go)
    {
        SoundManager.PlaySFX("Click");
        int cntMail = _filteredMails.Count;

        if (cntMail > 0)
        {
            if (null != EvriViaScenarioUI.current && EvriViaScenarioUI.current.isPlaying && EvriViaScenarioUI.current.scenarioName.ToLower().Contains("tutorial"))
            {
                RequestTotalRewardMailTab();
            }
            else
            {
                EvriViaUIPopup.Info popInfo = EvriViaUIPopup.Info.TwoButtonDefault;
                popInfo.message = LocalizationManager.GT_Etc("mail_receive_total_popup");
                popInfo.okHandler = (resPopup) =>
                {
                    // 1. API 통신 - 우편 일괄수령
                    RequestTotalRewardMailTab();
                };
                EvriViaUIManager.Inst.ShowPopup(popInfo);
            }

        }
        else
        {
            EvriViaUIPopup.Info popInfo = EvriViaUIPopup.Info.OneButtonDefault;
            popInfo.message = LocalizationManager.GT_Etc("mail_receive_total_popup_nolist");
            EvriViaUIManager.Inst.ShowPopup(popInfo);
        }
    }

    #region API

    /// <summary>
    /// The response arrives later in _ListMailResponse. The empty label is hidden until then.
    /// </summary>
    private void _RequestListMail()
    {
        NGUITools.SetActive(_labelMail.gameObject, false);
        NetworkManager.ListMail(DataManager.instance.UdUserInfo.sNo, _ListMailResponse);
    }

    /// <summary>
    /// The clicked object is saved before the request so that _RewardMailResponse can find and
    /// remove its row.
    /// </summary>
    public void RequestRewardMail(GameObject goClickObj, string uuid)
    {
        _goClickObj = goClickObj;
        NetworkManager.RewardMail(DataManager.instance.UdUserInfo.sNo, uuid, _RewardMailResponse);
    }

    /// <summary>
    /// Sends a single mail type: the first value enumerated from _mailTypeFilters, or 0 if the set
    /// is empty. Tabs 1 to 6 hold exactly one type.
    /// </summary>
    public void RequestTotalRewardMailTab()
    {
        int mailType = 0;
        foreach (var typeFilter in _mailTypeFilters)
        {
            mailType = typeFilter;
            break;
        }
        NetworkManager.TotalRewardMailTab(DataManager.instance.UdUserInfo.sNo, mailType, _TotalRewardMailTabResponse);
    }

    /// <summary>
    /// Same pattern as RequestRewardMail, using the unit summon endpoint.
    /// </summary>
    public void RequestUseItemSummons(GameObject goClickObj, string uuid)
    {
        _goClickObj = goClickObj;
        NetworkManager.UseItemSummons(DataManager.instance.UdUserInfo.sNo, uuid, _UseItemSummonsResponse);
    }

    /// <summary>
    /// Same pattern as RequestRewardMail, using the equipment summon endpoint.
    /// </summary>
    public void RequestUseEquipSummons(GameObject goClickObj, string uuid)
    {
        _goClickObj = goClickObj;
        NetworkManager.UseEquipSummons(DataManager.instance.UdUserInfo.sNo, uuid, _UseEquipSummonsResponse);
    }

    /// <summary>
    /// Code "0" means success. It replaces the cached mailbox, recounts per tab and rebuilds the
    /// current tab. Any other code shows the API error, hides the Post UI from its callback, and
    /// hides a running tutorial scenario.
    /// </summary>
    private void _ListMailResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ListMailResult result = res.GetData<NetworkManager.ListMailResult>();
        if (result.Code.Equals("0"))
        {
            _mails.Clear();
            _mails.AddRange(result.UdMail);
            // The global new-mail flag is true whenever any mail exists.
            Global.NewMail = _mails.Count > 0;

            for (int i = 1; i < _mailCnts.Length; i++)
                _mailCnts[i] = 0;

            for (int i = 0; i < _mails.Count; i++)
            {
                // Negative types are clamped to 0 and so fall into the default slot.
                int mailType = Mathf.Max(0, _mails[i].mailType);
                // Mirrors the tab mapping in InitCreatePost. For example, type 8 counts toward
                // slot 2, the second tab, and type 6 toward slot 7.
                switch (mailType)
                {
                    case 1:
                        _mailCnts[1]++;
                        break;
                    case 2:
                        _mailCnts[3]++;
                        break;
                    case 3:
                        _mailCnts[4]++;
                        break;
                    case 4:
                        _mailCnts[5]++;
                        break;
                    case 5:
                        _mailCnts[6]++;
                        break;
                    case 8:
                        _mailCnts[2]++;
                        break;
                    default:
                        _mailCnts[7]++;
                        break;
                }
            }

            // Toggle i lights its icon from slot i + 1. For example, two type-2 mails put 2 into
            // slot 3, which lights the third toggle.
            for (int i = 0; i < _toggleMails.Count; i++)
            {
                Transform trNewIcon = _toggleMails[i].transform.Find("Sprite_IconNew");
                if (null != trNewIcon)
                    trNewIcon.gameObject.SetActive(_mailCnts[i + 1] > 0);
            }

            InitCreatePost();
        }
        else
        {
            NetworkManager.APIError(result.Code, string.Empty, () =>
            {
                EvriViaUI postUI = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Post);
                postUI.Hide();
            }, null);

            if (null != EvriViaScenarioUI.current && EvriViaScenarioUI.current.isPlaying && EvriViaScenarioUI.current.scenarioName.ToLower().Contains("tutorial"))
                EvriViaScenarioUI.current.Hide();
        }
    }

    /// <summary>
    /// Code "0" applies the rewards, refreshes the UI, shows the received mail and removes its row.
    /// Code 1012 shows its message and also removes the row. Code 1031 shows a message formatted
    /// with UdTownStructure.GetInvenCount() and keeps the row. Other codes go to APIError.
    /// </summary>
    private void _RewardMailResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.RewardMailResult result = res.GetData<NetworkManager.RewardMailResult>();
        if (result.Code.Equals("0"))
        {
            // Rewards are merged into DataManager before any UI refresh, so the refreshed views
            // read the new values.
            DataManager.instance.UpdateUdItemInfo(result.UdItem, false);
            DataManager.instance.UpdateUdEquipInfo(result.UdEquip, false);
            DataManager.instance.UpdateUdUnitInfo(result.UdUnit, false);
            DataManager.instance.UpdateUdTownStructureInfo(result.UdTownStructure);
            DataManager.instance.UpdateUdScrollInfo(result.UdScroll);
            DataManager.instance.UdUserInfo = result.UdUser;
            DataManager.instance.UdStaminaInfo = result.UdStamina;
            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);

            // Whichever of the two top bars exists is refreshed, preferring Common_CommonTop.
            EvriViaCommonTopUI commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
            if (null == commonTop)
                commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
            if (null != commonTop)
                commonTop.Refresh(true);

            EvriViaPost post = EvriViaUIManager.Inst.GetUI<EvriViaPost>(EvriViaUIManager.Kind.Post);
            if (null != post)
                post.CommonTopRefresh(true);

            // The inventory is rebuilt only if it is showing and the reward contained items or
            // equipment. Its active tab is saved and restored around InitData.
            Inventory inventory = EvriViaUIManager.Inst.GetUI<Inventory>(EvriViaUIManager.Kind.Inventory);
            if (null != inventory && inventory.isShowing)
            {
                bool hasItem = null != result.UdItem && result.UdItem.Length > 0;
                bool hasEquip = null != result.UdEquip && result.UdEquip.Length > 0;
                if (hasItem || hasEquip)
                {
                    Inventory.TAB activeTab = inventory._activeTab;
                    inventory.ClearInventory();
                    inventory.InitData();
                    inventory.ChangeTab(activeTab);
                }
            }

            // The popup shows the claimed mail's contents and has no OK handler.
            EvriViaPost_PostCell postCell = _goClickObj.GetComponentInChildren<EvriViaPost_PostCell>();
            if (null != postCell)
            {
                EvriViaUI popupUI = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Post_PopUp, true);
                if (null != popupUI)
                {
                    EvriViaPost_PopUp postPopup = popupUI.GetComponent<EvriViaPost_PopUp>();
                    if (null != postPopup)
                    {
                        postPopup.Set(postCell.data.udMail);
                        postPopup.okHandler = null;
                    }
                }
            }

            // Decrements the current tab's count without going below zero. For example, 2 becomes
            // 1 and keeps the icon on, while 1 becomes 0 and hides it.
            _mailCnts[mailTabType] = Mathf.Max(0, _mailCnts[mailTabType] - 1);
            Transform trNewIcon = _toggleMails[mailTabType - 1].transform.Find("Sprite_IconNew");
            if (null != trNewIcon)
                trNewIcon.gameObject.SetActive(_mailCnts[mailTabType] > 0);

            ClearPost(_goClickObj);
        }
        else if (result.Code.Equals("1012"))
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("error_code_1012"), null, null);
            ClearPost(_goClickObj);
        }
        else if (result.Code.Equals("1031"))
        {
            EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("error_code_1031"), UdTownStructure.GetInvenCount()), null, null);
        }
        else
        {
            NetworkManager.APIError(result.Code, string.Empty, null, null);
        }
    }

    /// <summary>
    /// A non-"0" code stops after the error popup. Otherwise successes and failures are handled
    /// separately, so a partial result can show both popups.
    /// </summary>
    private void _TotalRewardMailTabResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.TotalRewardMailTabResult result = res.GetData<NetworkManager.TotalRewardMailTabResult>();
        if (!result.Code.Equals("0"))
        {
            NetworkManager.APIError(result.Code, string.Empty, null, null);
            return;
        }

        // Rewards and refreshes are applied only when at least one mail succeeded. The mailbox is
        // reloaded from the reward popup's OK handler, not by removing rows locally.
        if (result.SuccessCount > 0)
        {
            DataManager.instance.UpdateUdItemInfo(result.UdItem, false);
            DataManager.instance.UpdateUdEquipInfo(result.UdEquip, false);
            DataManager.instance.UpdateUdUnitInfo(result.UdUnit, false);
            DataManager.instance.UpdateUdTownStructureInfo(result.UdTownStructure);
            DataManager.instance.UpdateUdScrollInfo(result.UdScroll);
            DataManager.instance.UdUserInfo = result.UdUser;
            DataManager.instance.UdStaminaInfo = result.UdStamina;
            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);

            EvriViaCommonTopUI commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
            if (null == commonTop)
                commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
            if (null != commonTop)
                commonTop.Refresh(true);

            EvriViaPost post = EvriViaUIManager.Inst.GetUI<EvriViaPost>(EvriViaUIManager.Kind.Post);
            if (null != post)
                post.CommonTopRefresh(true);

            Inventory inventory = EvriViaUIManager.Inst.GetUI<Inventory>(EvriViaUIManager.Kind.Inventory);
            if (null != inventory && inventory.isShowing)
            {
                bool hasItem = null != result.UdItem && result.UdItem.Length > 0;
                bool hasEquip = null != result.UdEquip && result.UdEquip.Length > 0;
                if (hasItem || hasEquip)
                {
                    Inventory.TAB activeTab = inventory._activeTab;
                    inventory.ClearInventory();
                    inventory.InitData();
                    inventory.ChangeTab(activeTab);
                }
            }

            // The popup is shown before the reward list is checked. It is filled only when
            // TotalRewardList is non-empty.
            EvriViaUI popupUI = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Post_PopUp, true);
            if (null != popupUI && result.TotalRewardList.Length > 0)
            {
                EvriViaPost_PopUp postPopup = popupUI.GetComponent<EvriViaPost_PopUp>();
                if (null != postPopup)
                {
                    // Passes the success count and the total attempted, which is FailedCount +
                    // SuccessCount.
                    postPopup.Set(result.TotalRewardList, result.SuccessCount, result.FailedCount + result.SuccessCount, false);
                    postPopup.okHandler = () =>
                    {
                        _RequestListMail();
                    };
                }
            }
        }

        // Builds a message from the total and success counts, plus one yellow line per distinct
        // known failure code. NGUI's [ffff00]…[-] tags colour the text. Empty, repeated and
        // unknown codes add nothing. For example, codes "1031", "1031", "9999" yield a single 1031
        // line.
        if (result.FailedCount > 0)
        {
            EvriViaUIPopup.Info popInfo = EvriViaUIPopup.Info.OneButtonDefault;
            StringBuilder message = new StringBuilder();
            message.AppendFormat(LocalizationManager.GT_Etc("mail_reward_total_success_part"), result.SuccessCount + result.FailedCount, result.SuccessCount);

            if (null != result.FailedCodelist)
            {
                StringBuilder errorText = new StringBuilder();
                HashSet<string> shownCodes = new HashSet<string>();
                for (int i = 0; i < result.FailedCodelist.Length; i++)
                {
                    string failedCode = result.FailedCodelist[i];
                    if (string.IsNullOrEmpty(failedCode) || !shownCodes.Add(failedCode))
                        continue;

                    switch (failedCode)
                    {
                        case "1031":
                            errorText.AppendLine(string.Format(LocalizationManager.GT_Etc("error_code_1031"), UdTownStructure.GetInvenCount()));
                            break;
                        case "1059":
                            errorText.AppendLine(LocalizationManager.GT_Etc("error_code_1059"));
                            break;
                        case "1060":
                            errorText.AppendLine(LocalizationManager.GT_Etc("error_code_1060"));
                            break;
                        case "1070":
                            errorText.AppendLine(LocalizationManager.GT_Etc("error_code_1070"));
                            break;
                    }
                }

                if (errorText.Length > 0)
                    message.AppendFormat("\n\n[ffff00]{0}[-]", errorText.ToString());
            }

            // The list is requested right away and again when the popup is dismissed.
            _RequestListMail();
            popInfo.message = message.ToString();
            popInfo.okHandler = (popupOkRes) =>
            {
                _RequestListMail();
            };
            EvriViaUIManager.Inst.ShowPopup(popInfo);
        }
    }

    /// <summary>
    /// On success it merges the units, shows them as 80-pixel slot thumbnails in a popup, removes
    /// the mail, then destroys the temporary slots and checks missions. On failure, codes 1012 and
    /// 1127 also remove the mail after the error popup.
    /// </summary>
    private void _UseItemSummonsResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.UseItemSummonsResult result = res.GetData<NetworkManager.UseItemSummonsResult>();
        if (result.Code.Equals("0"))
        {
            DataManager.instance.UpdateUdUnitInfo(result.UdUnit, false);

            List<GameObject> thumbnails = new List<GameObject>();
            EvriViaUnitSlot slotPrefab = EvriViaResourceManager.Load<EvriViaUnitSlot>("UI/Battle/Obj_EnemySlot");
            for (int i = 0; i < result.UdUnit.Length; i++)
            {
                // A missing prefab yields no thumbnails, and the popup then shows text only.
                if (null == slotPrefab)
                    continue;

                EvriViaUnitSlot unitSlot = NGUITools.AddChild(gameObject, slotPrefab.gameObject).GetComponent<EvriViaUnitSlot>();
                unitSlot.Set(result.UdUnit[i].gdUnit, result.UdUnit[i].unitLevel, result.UdUnit[i].unitGrade);
                unitSlot.SetSize(80);
                thumbnails.Add(unitSlot.gameObject);
            }

            EvriViaUIPopup.Info popInfo = EvriViaUIPopup.Info.OneButtonDefault;
            popInfo.title = LocalizationManager.GT_Etc("mail_receive_popup");
            popInfo.message = LocalizationManager.GT_Etc("mail_reward_success");
            if (thumbnails.Count > 0)
            {
                popInfo.thumbnailArray = thumbnails.ToArray();
                // Adds 80 to the popup's thumbnail height, matching the 80-pixel slot size set
                // above.
                popInfo.thumbnailHeight += 80f;
            }
            EvriViaUIManager.Inst.ShowPopup(popInfo);

            ClearPost(_goClickObj);

            // The temporary slots were parented to this UI. They are deactivated and destroyed
            // right after ShowPopup and ClearPost.
            for (int i = 0; i < thumbnails.Count; i++)
            {
                thumbnails[i].SetActive(false);
                DestroyImmediate(thumbnails[i]);
            }

            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);
        }
        else
        {
            NetworkManager.APIError(result.Code, string.Empty, null, null);
            if (result.Code.Equals("1012") || result.Code.Equals("1127"))
                ClearPost(_goClickObj);
        }
    }

    /// <summary>
    /// Same flow as _UseItemSummonsResponse, but for equipment in inventory icon slots. Code 1031
    /// shows the inventory-count message and keeps the mail in the list.
    /// </summary>
    private void _UseEquipSummonsResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.UseEquipSummonsResult result = res.GetData<NetworkManager.UseEquipSummonsResult>();
        if (result.Code.Equals("0"))
        {
            DataManager.instance.UpdateUdEquipInfo(result.UdEquip, false);

            List<GameObject> thumbnails = new List<GameObject>();
            InventoryItemSlot slotPrefab = EvriViaResourceManager.Load<InventoryItemSlot>("UI/Icon/Obj_AllIcon");
            for (int i = 0; i < result.UdEquip.Length; i++)
            {
                if (null == slotPrefab)
                    continue;

                InventoryItemSlot itemSlot = NGUITools.AddChild(gameObject, slotPrefab.gameObject).GetComponent<InventoryItemSlot>();
                itemSlot.SetItem(result.UdEquip[i], false, true, false);
                thumbnails.Add(itemSlot.gameObject);
            }

            EvriViaUIPopup.Info popInfo = EvriViaUIPopup.Info.OneButtonDefault;
            popInfo.message = LocalizationManager.GT_Etc("mail_reward_success");
            if (thumbnails.Count > 0)
            {
                popInfo.thumbnailArray = thumbnails.ToArray();
                popInfo.thumbnailHeight += 80f;
            }
            EvriViaUIManager.Inst.ShowPopup(popInfo);

            ClearPost(_goClickObj);

            for (int i = 0; i < thumbnails.Count; i++)
            {
                thumbnails[i].SetActive(false);
                DestroyImmediate(thumbnails[i]);
            }

            EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList, false);
        }
        else if (result.Code.Equals("1031"))
        {
            EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("error_code_1031"), UdTownStructure.GetInvenCount()), null, null);
        }
        else
        {
            NetworkManager.APIError(result.Code, string.Empty, null, null);
            if (result.Code.Equals("1012") || result.Code.Equals("1127"))
                ClearPost(_goClickObj);
        }
    }

    #endregion
}
