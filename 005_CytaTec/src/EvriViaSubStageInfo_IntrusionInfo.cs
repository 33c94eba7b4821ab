/*
 * Shows the status of the current intrusion boss: its name, remaining health as text and bar, and
 * the members in the player and friend cells, out of five. Set reads this from DataManager and
 * returns false when the boss is already beaten. Two invite actions send requests to friends or to
 * everyone, each held back by a ten-second cooldown. Back closes the reward and notify popups,
 * whose state isShowingPopup reports.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaSubStageInfo_IntrusionInfo : EvriViaUI
{
    public UILabel labelName;
    public UILabel labelPercent;
    public UILabel labelMemberCount;
    public UISprite spriteProgress;

    public EvriViaFriendCell playerCell;
    public EvriViaFriendCell[] friendsCell;

    public GameObject rewardPopup;
    public GameObject notifyPopup;

    public UIButton buttonNotify;

    /// <summary>
    /// Static, so the cooldowns survive the panel being rebuilt; kept in the same units as
    /// EvriViaUserPointManager.currentDate.
    /// </summary>
    private static double _lastSendTimeFriend = 0;
    private static double _lastSendTimeChanel = 0;
    public string _notifySendError;
    /// <summary>
    /// Cooldown between invites of each kind, also shown in the error message built in Init.
    /// </summary>
    private float _notifyDelay = 10f;

    public bool isShowingPopup
    {
        get { return (gameObject.activeSelf && (rewardPopup.activeSelf || notifyPopup.activeSelf)); }
    }

    public override void Back()
    {
        base.Back();

        if (null != rewardPopup)
            rewardPopup.SetActive(false);

        if (null != notifyPopup)
            notifyPopup.SetActive(false);
    }

    /// <summary>
    /// Resets every element to its empty state, with the count at one of five members.
    /// </summary>
    public void Init()
    {
        if (null != labelName)
            labelName.text = string.Empty;

        if (null != labelPercent)
            labelPercent.text = "0%";

        if (null != labelMemberCount)
            labelMemberCount.text = string.Format(LocalizationManager.GT_Etc("intrusion_member_count"), 1, 5);

        if (null != spriteProgress)
            spriteProgress.fillAmount = 0f;

        if (null != rewardPopup)
            rewardPopup.SetActive(false);

        if (null != notifyPopup)
            notifyPopup.SetActive(false);

        if (null != buttonNotify)
            buttonNotify.gameObject.SetActive(false);

        _notifySendError = string.Format(LocalizationManager.GT_Etc("intrusion_notify_send_error"), _notifyDelay);
    }

    public bool Set()
    {
        Init();

        UdIntrusion currentInfo = DataManager.instance.UdIntrusionInfo;
        Dictionary<string, UdIntrusionMemberDomain> currentMember = DataManager.instance.UdIntrusionMemberDomainList;

        GdNpc gdNpc = DataManager.instance.GdNpcInfo[currentInfo.bossId];

        // For a beaten boss, the empty state from Init stays on screen and false is returned.
        if (currentInfo.currentHp == 0 || currentInfo.isClear.Equals("Y"))
            return false;

        // 현재체력 전체체력
        float progress = (float)currentInfo.currentHp / (float)currentInfo.totalHp;
        // Example: 2500 of 10000 gives 0.25, shown as "2500/10000 (25%)"; a current value above
        // the total is clamped to a full bar.
        progress = Mathf.Clamp(progress, 0, 1f);

        if (null != labelName)
            labelName.text = gdNpc.name;

        if (null != labelPercent)
            labelPercent.text = string.Format("{1}/{2} ({0}%)", (int)(progress * 100), currentInfo.currentHp, currentInfo.totalHp);

        if (null != labelMemberCount)
            labelMemberCount.text = string.Format(LocalizationManager.GT_Etc("intrusion_member_count"), currentMember.Count, 5);

        if (null != spriteProgress)
            spriteProgress.fillAmount = progress;

        if (null != friendsCell)
        {
            // All friend cells are hidden first. Members are then placed in dictionary order: the
            // local user goes to playerCell without using a friend slot, and members past the last
            // cell are not shown.
            foreach (EvriViaFriendCell cell in friendsCell)
                cell.gameObject.SetActive(false);

            if (null != currentMember && currentMember.Count > 0)
            {
                int j = 0;
                foreach (KeyValuePair<string, UdIntrusionMemberDomain> pair in currentMember)
                {
                    if (pair.Value.sNo == DataManager.instance.UdUserInfo.sNo)
                    {
                        if (null != playerCell)
                            playerCell.SetData(pair.Value);
                    }
                    else if (friendsCell.Length > j && null != friendsCell[j])
                    {
                        friendsCell[j].gameObject.SetActive(true);
                        friendsCell[j].SetData(pair.Value);
                        j++;
                    }
                }
            }
        }

        if (null != buttonNotify)
            buttonNotify.gameObject.SetActive((currentInfo.sNo.Equals(DataManager.instance.UdUserInfo.sNo) && currentMember.Count < 5));

        return true;
    }

    public void OnReward()
    {
        if (null != rewardPopup)
            rewardPopup.SetActive(true);
    }

    public void OnNotify()
    {
        if (null != notifyPopup)
            notifyPopup.SetActive(true);
    }

    public void OnNotifyFriends()
    {
        if (EvriViaUserPointManager.currentDate - _lastSendTimeFriend >= _notifyDelay)
        {
            // The timestamp is taken before the boss check, so the cooldown starts even when no
            // request is sent.
            _lastSendTimeFriend = EvriViaUserPointManager.currentDate;
            UdIntrusion currentInfo = DataManager.instance.UdIntrusionInfo;

            if (currentInfo.bossId > 0)
                NetworkManager.InviteIntrusion(DataManager.instance.UdUserInfo.sNo, DataManager.instance.UdIntrusionInfo.uuid, 1, _InviteIntrusionResponse);
        }
        else
        {
            EvriViaUIManager.Inst.ShowPopup(_notifySendError, null, null);
        }
    }

    public void OnNotifyAll()
    {
        if (EvriViaUserPointManager.currentDate - _lastSendTimeChanel >= _notifyDelay)
        {
            _lastSendTimeChanel = EvriViaUserPointManager.currentDate;
            UdIntrusion currentInfo = DataManager.instance.UdIntrusionInfo;

            if (currentInfo.bossId > 0)
                NetworkManager.InviteIntrusion(DataManager.instance.UdUserInfo.sNo, DataManager.instance.UdIntrusionInfo.uuid, 2, _InviteIntrusionResponse);
        }
        else
        {
            EvriViaUIManager.Inst.ShowPopup(_notifySendError, null, null);
        }
    }

    void _InviteIntrusionResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.InviteIntrusionResult result = res.GetData<NetworkManager.InviteIntrusionResult>();
        // Code "0" means success; any other code is passed to APIError.
        if (result.Code.Equals("0"))
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("intrusion_invite_success"), null, null);
        }
        else
        {
            NetworkManager.APIError(result.Code);
        }
    }
}
