/*
 * Drives the top bar: stamina with its regeneration timer, tickets, dia (shown in locoLabel),
 * gold, friendship points and the chat lock. Refresh updates all of them, and each counter goes
 * through _RefreshLabel. That method cancels any tween still running on the label, then either
 * sets the text or tweens it to the new value. Every value reads as 0 while the user's sNo is
 * empty. The button handlers do nothing when a TownMgr exists and its playTween is false.
 */
using UnityEngine;

public class EvriViaBossRanking_CommonTop : EvriViaUI 
{
    public UILabel staminaLabel;
    public UILabel staminaSlashLabel;
    public UILabel staminaMaxLabel;
    public UILabel staminaTimer;
    public UILabel labelTicket;
    public UILabel locoLabel;
    public UILabel labelGold;

    public GameObject goChatLock;
    public UILabel labelChatLockMsg;

    public GameObject friendPointObj;
    public UILabel friendPointLabel;

    TownMgr _townMgr = null;

    /// <summary>
    /// The lookup is lazy and searches for an object named "TownMgr". If none exists, Find returns
    /// null and GetComponent throws, and the catch returns null. Because _townMgr stays null, the
    /// search is retried on the next access.
    /// </summary>
    public TownMgr TownMgr
    {
        get
        {
            if (_townMgr == null)
            {
                try
                {
                    _townMgr = GameObject.Find("TownMgr").GetComponent<TownMgr>();
                }
                catch
                {
                    return null;
                }
            }

            return _townMgr;
        }
        set
        {
            _townMgr = value;
        }
    }
    AbstractGoTween _tweenStamina;
    AbstractGoTween _tweenLocopoint;
    AbstractGoTween _tweenTicket;
    AbstractGoTween _tweenGold;
    AbstractGoTween _tweenFriendPoint;

    public void AddTicket()
    {
        // Input is ignored only when a TownMgr is present and not playing its tween. Without a
        // TownMgr the handler always proceeds.
        if (TownMgr != null && !TownMgr.playTween)
            return;

        SoundManager.PlaySFX("Click");
        EvriViaShop storeUI = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
        storeUI.ShowStore(EvriViaShopItem.ItemShopTab.ETC);
    }

    public void AddStamina()
    {
        if (TownMgr != null && !TownMgr.playTween)
            return;

        SoundManager.PlaySFX("Click");
        // This is read before Show, so ShowStore learns whether the shop was already open when the
        // button was pressed.
        bool fromShop = EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.Shop_Item);

        EvriViaShop storeUI = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item, true);
        storeUI.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, fromShop);
    }

    /// <summary>
    /// When this is true, the friendship point, stamina and stamina timer refreshes return early
    /// and leave their labels unchanged.
    /// </summary>
    bool _showsExplore = false;
    public void Refresh(bool tween = false)
    {
        RefreshStamina(tween);
        RefreshStaminaTimer();
        RefreshGold(tween);
        RefreshLocoPoint(tween);
        RefreshTicket(tween);

        RefreshFriendShipPoint(tween);

        if (goChatLock != null)
        {
            // The lock shows while the user's rank is below MIN_CHAT_RANK, which is the same rule
            // OpenChat enforces.
            goChatLock.SetActive(Global.MIN_CHAT_RANK > DataManager.instance.UdUserInfo.userRank);
        }

        if (labelChatLockMsg != null)
        {
            labelChatLockMsg.text = string.Format("{0}{1}", LocalizationManager.GT_Etc("rank"), Global.MIN_CHAT_RANK);
        }
    }

    public void RefreshFriendShipPoint(bool tween)
    {
        if (friendPointLabel == null)
            return;

        if(_showsExplore)
        {
            return;
        }

        int point = 0;
        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            point = DataManager.instance.UdUserInfo.friendshipPoint;
        }

        _RefreshLabel(friendPointLabel, point, ref _tweenFriendPoint, tween);
    }

    public void RefreshGold(bool tween = false)
    {
        int currentGold = 0;

        if (labelGold == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
                currentGold = (int)DataManager.instance.UdUserInfo.userGold;
        }

        _RefreshLabel(labelGold, currentGold, ref _tweenGold, tween);       
    }
    public void RefreshTicket(bool tween = false)
    {
        int currentTicket = 0;

        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            currentTicket = UdItem.GetSpecialDungeonTicket().itemCount;
        }

        _RefreshLabel(labelTicket, currentTicket, ref _tweenTicket, tween);
    }

    public void RefreshLocoPoint(bool tween = false)
    {
        int currentDia = 0;

        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            currentDia = (int)DataManager.instance.UdUserInfo.userDia;
        }

        _RefreshLabel(locoLabel, currentDia, ref _tweenLocopoint, tween);       
    }

    public void RefreshStamina(bool tween = false)
    {
        if (_showsExplore) return;

        int currentStamina = 0;
        int maxStamina = 0;

        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            currentStamina = DataManager.instance.UdStaminaInfo.staminaPoint;
            maxStamina = DataManager.instance.GetStaminaMax(0);
        }

        // The labels are laid out right-aligned from the max label. The slash sits one max-label
        // width to its left, and the current value one slash width further left. For example, a
        // max at x=100 with width 40 puts the slash at 60, and a slash width of 10 puts stamina at
        // 50. A max of 0 leaves the max label empty.
        staminaMaxLabel.text = (maxStamina > 0) ? maxStamina.ToString("N0") : string.Empty;
        Vector3 pos = staminaMaxLabel.cachedTransform.localPosition;
        pos.x -= staminaMaxLabel.width;
        staminaSlashLabel.cachedTransform.localPosition = pos;
        pos.x -= staminaSlashLabel.width;
        staminaLabel.cachedTransform.localPosition = pos;

        _RefreshLabel(staminaLabel, currentStamina, ref _tweenStamina, tween);
    }

    public void RefreshStaminaTimer()
    {
        if (_showsExplore) return;

        if (staminaTimer != null)
        {
            // The timer is blank only when stamina is at or above the maximum. Otherwise it counts
            // down from 180 seconds, so a currentStaminaTime of 45 leaves 135 seconds, shown as
            // "02:15".
            if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo) && DataManager.instance.UdStaminaInfo.staminaPoint >= DataManager.instance.GetStaminaMax(0))
            {
                staminaTimer.text = string.Empty;
            }
            else
            {
                float subTimer = 180f - EvriViaUserPointManager.currentStaminaTime;
                int subMinute = (int)subTimer / 60;
                int subSecond = (int)subTimer % 60;

                staminaTimer.text = string.Format("{0:00}:{1:00}", (int)subMinute, (int)subSecond);
            }
        }
    }

    /// <summary>
    /// The ref parameter lets each counter keep its own tween handle. Removing the old tween first
    /// means two tweens never drive the same label. When tweening, onComplete writes newPoint with
    /// thousands separators, so the label always ends on the exact value.
    /// </summary>
    void _RefreshLabel(UILabel label, int newPoint, ref AbstractGoTween tweener, bool tween)
    {
        if (tweener != null)
        {
            Go.removeTween(tweener);
            tweener = null;
        }

        if (tween)
        {
            tweener = Go.to(label, 0.5f, new GoTweenConfig()
                .setIsFrom()
                .stringIntProp("text", newPoint, true)
                .onComplete((t) =>
                {
                    label.text = newPoint.ToString("N0");
                }));
        }
        else
        {
            label.text = newPoint.ToString("N0");
        }
    }

    public void OpenChat()
    {
        if (TownMgr != null && !TownMgr.playTween)
            return;

        SoundManager.PlaySFX("Click");

        // Below the required rank, a popup shows the localized message with MIN_CHAT_RANK filled
        // in. Otherwise the chat window opens.
        if (DataManager.instance.UdUserInfo.userRank < Global.MIN_CHAT_RANK)
        {
            EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("1040"), Global.MIN_CHAT_RANK), null);
        }
        else
        {
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Chat, true);
        }
    }

    public void OpenMenu()
    {
        if (TownMgr != null && !TownMgr.playTween)
            return;

        SoundManager.PlaySFX("Click");

        // The loading indicator stays up until the async Show of the menu calls back.
        EvriViaUIManager.Inst.ShowLoadingIndicator();
        EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Menu, delegate(EvriViaUI ui) {
            EvriViaUIManager.Inst.HideLoadingIndicator();
        });
    }
}
