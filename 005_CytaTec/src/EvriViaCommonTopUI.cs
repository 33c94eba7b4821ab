/*
 * Drives the shared top bar. It shows stamina or explore points, gold, the userDia value on the
 * loco label, friendship points and arena points with their countdown timers, and sends taps on
 * the bar to the shop, menu, mail and chat screens. InitData sets the Normal layout, fixes the
 * bar's z position, fills every counter through Refresh and subscribes to new-chat events, which
 * Hide removes; mail events are tied to Start and OnDestroy instead. SetType and showsExplore
 * decide which groups are visible, and the stamina, arena and friendship refreshers skip work
 * while explore is shown. Counters read as zero while UdUserInfo.sNo is empty.
 */
using UnityEngine;

public class EvriViaCommonTopUI : EvriViaUI
{
    public enum MenuType
    {
        Normal,
        Arena,
        End
    }

    /// <summary>
    /// Number of arena points drawn as separate icons. Counts above it appear as a "+N" label, and
    /// reaching it blanks the arena timer.
    /// </summary>
    private const int MaxArenaPoint = 5;

    public UILabel staminaLabel;
    public UILabel staminaSlashLabel;
    public UILabel staminaMaxLabel;
    public UILabel staminaTimer;
    public UILabel goldLabel;
    public UILabel locoLabel;
    public UILabel exploreLabel;
    public UILabel exploreSlashLabel;
    public UILabel exploreMaxLabel;

    public GameObject stamina;
    public GameObject explore;
    public GameObject gold;
    public GameObject locoPoint;
    public GameObject friendPoint;

    public UILabel arenaLabel;
    public UILabel arenaTimeLabel;
    public GameObject arenaObj;
    public GameObject[] goArenaPoint;

    public UILabel friendshipPointLabel;

    public GameObject newChat;
    public GameObject goChat;
    public GameObject goChatLock;
    public UILabel labelChatLockMsg;
    public GameObject newMail;

    private bool _showsExplore;
    public bool showsExplore
    {
        get { return _showsExplore; }
        set
        {
            // Only a real change does anything. Turning explore on is refused with a logged error
            // while UdUserInfo.sNo is non-empty, and the stamina view stays. Otherwise the two
            // groups swap and the group now visible is refreshed, because its refresher skipped
            // work while it was hidden.
            if (_showsExplore != value)
            {
                if (value && !string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
                {
                    Debug.LogError("GALDATRA doesn't support explore point.");
                    return;
                }

                _showsExplore = value;
                stamina.SetActive(!_showsExplore);
                explore.SetActive(_showsExplore);
                if (_showsExplore)
                    RefreshExplorePoint();
                else
                    RefreshStamina();
            }
        }
    }

    public override Layer layer
    {
        get { return EvriViaUI.Layer.Common; }
    }

    private TownMgr _townMgr = null;
    public TownMgr TownMgr
    {
        get
        {
            // Looked up by name once and then cached. If no object named TownMgr exists,
            // GetComponent on the null result throws, the catch returns null, and the lookup runs
            // again on the next access.
            if (_townMgr == null)
            {
                try
                {
                    _townMgr = GameObject.Find("TownMgr").GetComponent<TownMgr>();
                }
                catch { return null; }
            }

            return _townMgr;
        }
        set
        {
            _townMgr = value;
        }
    }

    /// <summary>
    /// Holds the running tween for each counter, so _RefreshLabel can remove it before starting
    /// another on the same label.
    /// </summary>
    AbstractGoTween _tweenStamina;
    AbstractGoTween _tweenGold;
    AbstractGoTween _tweenLocopoint;
    AbstractGoTween _tweenExplorePoint;
    AbstractGoTween _tweenFriendShipPoint;
    AbstractGoTween _tweenArenaPoint;

    MenuType currentMenuType;

    /// <summary>
    /// Normal shows stamina or explore (chosen by _showsExplore), chat, gold, loco and friend
    /// points. Arena shows only the loco points and the arena group. End hides all of them.
    /// </summary>
    public void SetType(MenuType type)
    {
        currentMenuType = type;

        if (stamina != null)
        {
            stamina.SetActive(type == MenuType.Normal && !_showsExplore);
        }
        if (explore != null)
        {
            explore.SetActive(type == MenuType.Normal && _showsExplore);
        }
        if (goChat != null)
        {
            goChat.SetActive(type == MenuType.Normal);
        }
        if (gold != null)
        {
            gold.SetActive(type == MenuType.Normal);
        }
        if (locoPoint != null)
        {
            locoPoint.SetActive(type == MenuType.Normal ||
                                type == MenuType.Arena);
        }
        if (friendPoint != null)
        {
            friendPoint.SetActive(type == MenuType.Normal);
        }
        if (arenaObj != null)
        {
            arenaObj.SetActive(type == MenuType.Arena);
        }
    }

    public override void InitData()
    {
        base.InitData();

        SetType(MenuType.Normal);

        // fix z position
        Vector3 pos = transform.localPosition;
        // Only z is overwritten; x and y keep their current local values.
        pos.z = -1250;

        transform.localPosition = pos;

        // Set again with no null checks, so stamina and explore must be assigned for this panel,
        // unlike in SetType.
        stamina.SetActive(!_showsExplore);
        explore.SetActive(_showsExplore);

        Refresh();
        ActiveMail(true);

        // Pairs with the removal in Hide; calling InitData twice without Hide in between adds the
        // handler twice. The current flag is applied at once so the dot is correct before any
        // event arrives.
        Global.onNewChat += OnNewChat;
        OnNewChat(Global.NewChat);

        // The lock overlay uses the same rank test as OpenChat and OnNewChat: it shows while
        // userRank is below MIN_CHAT_RANK.
        if (goChatLock != null)
        {
            goChatLock.SetActive(Global.MIN_CHAT_RANK > DataManager.instance.UdUserInfo.userRank);
        }

        if (labelChatLockMsg != null)
        {
            // Localization
            labelChatLockMsg.text = string.Format("{0}{1}", LocalizationManager.GT_Etc("rank"), Global.MIN_CHAT_RANK);
        }

        // Only the current mail state is applied here. The subscription lives in Start and
        // OnDestroy, so it outlasts Hide.
        OnNewMail(Global.NewMail);
    }

    public void Start()
    {
        Global.onNewMail += OnNewMail;
    }
    public void OnDestroy()
    {
        Global.onNewMail -= OnNewMail;
    }

    public void OnNewMail(bool flag)
    {
        NGUITools.SetActive(newMail, flag);
    }

    public override void Hide()
    {
        base.Hide();
        Global.onNewChat -= OnNewChat;
    }

    public void ActiveMail(bool isActive)
    {
    }

    public void AddGold()
    {
        // Each tap handler ignores the tap while a TownMgr is found and its playTween is false.
        // With no TownMgr in the scene, the tap goes ahead.
        if (TownMgr != null && TownMgr.playTween == false)
            return;

        SoundManager.PlaySFX("Click");
        EvriViaShop shop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item);
        shop.ShowStore(EvriViaShopItem.ItemShopTab.BOOSTER);
    }

    public void AddStamina()
    {
        if (TownMgr != null && TownMgr.playTween == false)
            return;

        SoundManager.PlaySFX("Click");

        // Read before Show, so it records whether the item shop was already open when stamina was
        // tapped; the value is passed on to ShowStore.
        var buyInBattle = EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.Shop_Item);
        EvriViaShop shop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item);
        shop.ShowStore(EvriViaShopItem.ItemShopTab.STAMINA, buyInBattle);
    }

    public void AddLocoPoint()
    {
        if (TownMgr != null && TownMgr.playTween == false)
            return;

        SoundManager.PlaySFX("Click");
        EvriViaShop shop = (EvriViaShop)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Shop_Item);
        shop.ShowStore(EvriViaShopItem.ItemShopTab.BOOSTER);
    }

    public void OpenMenu()
    {
        if (TownMgr != null && TownMgr.playTween == false)
            return;

        SoundManager.PlaySFX("Click");
        // The indicator is hidden in the ShowAsync callback once the menu has loaded.
        EvriViaUIManager.Inst.ShowLoadingIndicator();
        EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Menu, (ui) => EvriViaUIManager.Inst.HideLoadingIndicator());
    }

    public void OpenMail(GameObject go)
    {
        if (TownMgr != null && TownMgr.playTween == false)
            return;

        SoundManager.PlaySFX("Click");
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Post);
    }

    public void OpenChat()
    {
        if (TownMgr != null && TownMgr.playTween == false)
            return;

        SoundManager.PlaySFX("Click");

        // Below the chat rank the chat screen is not opened. A popup shows localized text "1040"
        // formatted with the required rank instead.
        if (DataManager.instance.UdUserInfo.userRank < Global.MIN_CHAT_RANK)
        {
            string filterMsg = string.Format(LocalizationManager.GT_Etc("1040"), Global.MIN_CHAT_RANK);
            EvriViaUIManager.Inst.ShowPopup(filterMsg);
            return;
        }

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Chat);
    }

    public void OnNewChat(bool NewChat)
    {
        if(newChat != null)
        {
            // The new-chat dot shows only for unlocked users with a pending chat.
            bool chatLocked = DataManager.instance.UdUserInfo.userRank < Global.MIN_CHAT_RANK;
            newChat.SetActive(!chatLocked && NewChat);
        }
    }

    /// <summary>
    /// Refreshes every counter and both timers. Each refresher applies its own visibility
    /// early-outs, so this can be called in either explore or stamina mode.
    /// </summary>
    public void Refresh(bool tween = false)
    {
        RefreshStamina(tween);
        RefreshStaminaTimer();
        RefreshExplorePoint(tween);
        RefreshGold(tween);
        RefreshLocoPoint(tween);
        RefreshFriendShipPoint(tween);
        RefreshArenaPoint(tween);
        RefreshArenaTimer();
    }

    public void RefreshArenaPoint(bool tween)
    {
        if (arenaLabel == null)
            return;

        if (_showsExplore)
        {
            return;
        }

        int nArenaPoint = 0;

        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            nArenaPoint = DataManager.instance.UdStaminaInfo.arenaPoint;
        }

        if (goArenaPoint != null)
        {
            int nPoint = Mathf.Min(DataManager.instance.UdStaminaInfo.arenaPoint, MaxArenaPoint);

            // Icon i is active when i is less than arenaPoint: with arenaPoint 3, icons 0 to 2
            // show and the rest are hidden.
            for (int i = 0; i < goArenaPoint.Length; i++)
            {
                goArenaPoint[i].SetActive(i < DataManager.instance.UdStaminaInfo.arenaPoint);
            }
        }


        // Only the excess over MaxArenaPoint is printed: with 7 points the label reads "+2", and
        // with 5 or fewer it is empty.
        if (nArenaPoint > MaxArenaPoint)
        {
            arenaLabel.text = string.Format("+{0}", (nArenaPoint - MaxArenaPoint).ToString("N0"));
        }
        else
        {
            arenaLabel.text = string.Empty;
        }
    }

    public void RefreshFriendShipPoint(bool tween)
    {
        if (friendshipPointLabel == null)
            return;

        if (_showsExplore)
        {
            return;
        }

        int nFriendshipPoint = 0;

        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            nFriendshipPoint = DataManager.instance.UdUserInfo.friendshipPoint;
        }

        _RefreshLabel(friendshipPointLabel, nFriendshipPoint, ref _tweenFriendShipPoint, tween);
    }

    public void RefreshStamina(bool tween = false)
    {
        if (_showsExplore)
        {
            return;
        }

        int nLivePoint = 0;
        int nLivePoinMax = 0;

        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            nLivePoint = DataManager.instance.UdStaminaInfo.staminaPoint;
            nLivePoinMax = DataManager.instance.GetStaminaMax((int)LivePointType.Stamina);
        }

        // A maximum of zero, as when sNo is empty, leaves the max label blank.
        staminaMaxLabel.text = nLivePoinMax > 0 ? nLivePoinMax.ToString("N0") : string.Empty;

        // Lays the counter out right to left from the max label. With the max label at x = 100 and
        // 30 wide, the slash moves to x = 70, and a 10-wide slash puts the current value at x =
        // 60.
        Vector3 pos = staminaMaxLabel.cachedTransform.localPosition;
        pos.x -= staminaMaxLabel.width;
        staminaSlashLabel.cachedTransform.localPosition = pos;

        pos.x -= staminaSlashLabel.width;
        staminaLabel.cachedTransform.localPosition = pos;

        _RefreshLabel(staminaLabel, nLivePoint, ref _tweenStamina, tween);
    }

    public void RefreshArenaTimer()
    {
        if (_showsExplore)
        {
            return;
        }

        if (arenaTimeLabel != null)
        {
            // Blank once arenaPoint reaches MaxArenaPoint; otherwise the timer counts down from
            // 1800 minus currentArenaTime.
            if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo) && MaxArenaPoint <= DataManager.instance.UdStaminaInfo.arenaPoint)
            {
                arenaTimeLabel.text = string.Empty;
            }
            else
            {
                // Example: currentArenaTime 75.4 leaves 1724.6, which is 28 whole minutes and 44
                // seconds, shown as "28:44".
                float remainTime = 1800.0f - EvriViaUserPointManager.currentArenaTime;
                int nMin = (int)(remainTime / 60);
                int nSec = (int)(remainTime % 60);
                arenaTimeLabel.text = string.Format("{0:00}:{1:00}", nMin, nSec);
            }
        }
    }

    public void RefreshStaminaTimer()
    {
        if (_showsExplore)
        {
            return;
        }

        if (staminaTimer != null)
        {
            // Blank once stamina reaches its maximum. Otherwise it uses the same min:sec countdown
            // from 180: currentStaminaTime 50 leaves 130, shown as "02:10".
            if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo)
            && DataManager.instance.UdStaminaInfo.staminaPoint >= DataManager.instance.GetStaminaMax((int)LivePointType.Stamina))
            {
                staminaTimer.text = string.Empty;
            }
            else
            {
                float remainTime = 180.0f - EvriViaUserPointManager.currentStaminaTime;
                int nMin = (int)(remainTime / 60);
                int nSec = (int)(remainTime % 60);
                staminaTimer.text = string.Format("{0:00}:{1:00}", nMin, nSec);
            }
        }
    }

    public void RefreshExplorePoint(bool tween = false)
    {
        if (!_showsExplore)
        {
            return;
        }

        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            return;
        }

        int nLivePoint = 0;
        int nLivePoinMax = 0;

        exploreMaxLabel.text = nLivePoinMax > 0 ? nLivePoinMax.ToString("N0") : string.Empty;

        // Same right-to-left layout as the stamina counter.
        Vector3 pos = exploreMaxLabel.cachedTransform.localPosition;
        pos.x -= exploreMaxLabel.width;
        exploreSlashLabel.cachedTransform.localPosition = pos;

        pos.x -= exploreSlashLabel.width;
        exploreLabel.cachedTransform.localPosition = pos;

        _RefreshLabel(exploreLabel, nLivePoint, ref _tweenExplorePoint, tween);
    }

    public void RefreshGold(bool tween = false)
    {
        int nGold = 0;

        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            nGold = (int)DataManager.instance.UdUserInfo.userGold;
        }

        _RefreshLabel(goldLabel, nGold, ref _tweenGold, tween);
    }

    public void RefreshLocoPoint(bool tween = false)
    {
        int nLocoPoint = 0;
        if (!string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo))
        {
            nLocoPoint = (int)DataManager.instance.UdUserInfo.userDia;
        }

        _RefreshLabel(locoLabel, nLocoPoint, ref _tweenLocopoint, tween);
    }

    /// <summary>
    /// Any running tween on the label is removed first, so only the newest value animates. With
    /// tween set, a 0.5 s tween drives the label's text property as an integer, and its completion
    /// callback writes the final value. Otherwise the value is written at once. N0 adds group
    /// separators, so 12345 shows as "12,345" under an en-US culture.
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
                .stringIntProp("text", newPoint)
                .onComplete((t) => { label.text = newPoint.ToString("N0"); }));
        }
        else
        {
            label.text = newPoint.ToString("N0");
        }
    }
}
