/*
 * Runs the arena lobby screen: on opening it blanks the player's labels, selects the top-ranking
 * toggle and requests the arena content from the server. The server reply fills the player's rank,
 * score, tier, win/loss record and reward button, stores arena, stamina and party data in shared
 * managers, and keeps three ranking maps that the tab buttons later swap into the reusable grid.
 * The reward button is enabled by that reply and disabled again after a successful claim. While
 * the lobby is open the shared top bar is in its arena mode, and hiding the lobby switches it back
 * to normal.
 */
using UnityEngine;
using System.Collections.Generic;


public class EvriViaArenaLobby : EvriViaUI
{
    /// <summary>
    /// Tab values match positions in toggleTab; End is not a real tab and marks that no tab has
    /// been shown yet.
    /// </summary>
    public enum TabKind
    {
        TopRanking = 0
        , FriendRanking
        , PastSeasonRanking
        , End
    }

    public UILabel lblUserRanking;
    public UILabel lblUserScore;
    public UILabel lblUserTier;
    public UISprite spriteTier;
    public UILabel lblWinCnt;
    public UILabel lblLoseCnt;
    public UILabel lblRate;
    public UIReuseGrid grid;
    public UIToggle[] toggleTab;
    public UILabel lblNoRanking;
    public UISprite rewardSprite;
    public UIButton rewardButton;

    /// <summary>
    /// Tab whose ranking is currently in the grid; OnClickTab skips all work when asked for this
    /// same tab again.
    /// </summary>
    TabKind currentTab;

    /// <summary>
    /// One ranking map per tab, taken from the last ContentArena reply; they stay null until that
    /// reply arrives, and OnClickTab shows null as the empty-ranking label.
    /// </summary>
    Dictionary<int, ArenaUserInfo> dicTopRanking;
    Dictionary<int, ArenaUserInfo> dicFriendRanking;
    Dictionary<int, ArenaUserInfo> dicPastSeasonRanking;

    /// <summary>
    /// True only when the last server reply said a reward can be claimed; OnReward checks it before
    /// sending a claim.
    /// </summary>
    bool isReward;

    public override void InitData()
    {
        base.InitData();

        isReward = false;

        lblNoRanking.gameObject.SetActive(false);

        // Setting End rather than TopRanking keeps the OnClickTab(TopRanking) call in the
        // ContentArena reply from being dropped by its same-tab early return, so the grid does get
        // filled.
        currentTab = TabKind.End;
        for (int i=0; i<toggleTab.Length; i++)
            toggleTab[i].Set(i == (int)TabKind.TopRanking, true);

        InitLabel();
        InitAddEvent();
        grid.InitData(null);

        // Labels, reward state and ranking grid stay blank until this request's callback runs.
        ContentArena();

        // The top bar can be registered under either kind; the adventure one is tried first and
        // the common one is used when it is absent.
        EvriViaCommonTopUI commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
        if (commonTopUI == null)
            commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
        commonTopUI.SetType(EvriViaCommonTopUI.MenuType.Arena);
    }

    public override void Hide()
    {
        base.Hide();

        SoundManager.PlaySFX("WindowClose", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck);

        EvriViaCommonTopUI commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
        if (commonTopUI == null)
            commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
        commonTopUI.SetType(EvriViaCommonTopUI.MenuType.Normal);
    }

    public override void Back()
    {
        // Back also goes through Hide, so the close sound plays and the top bar returns to normal
        // mode.
        base.Back();

        Hide();
    }

    void InitLabel()
    {
        lblUserRanking.text = string.Empty;
        lblUserScore.text = string.Empty;
        lblWinCnt.text = string.Empty;
        lblLoseCnt.text = string.Empty;
        lblRate.text = string.Empty;
        lblUserTier.text = string.Empty;

        spriteTier.spriteName = null;
    }

    void InitAddEvent()
    {
        for (int i=0; i<toggleTab.Length; i++)
        {
            // A copy per iteration is needed because a for loop shares one variable i, so lambdas
            // capturing i would all read toggleTab.Length after the loop. Assigning onClick
            // replaces any earlier handler, so a second InitData does not stack handlers.
            int idx = i;
            UIEventListener.Get(toggleTab[i].gameObject).onClick =
                (gameObject) =>
                {
                    OnClickTab((TabKind)idx);
                };
        }
    }

    void Reposition()
    {
        // Returns the scroll view to its reset position and both scroll bars to 0 before
        // refreshing the cells, so each tab switch starts at the top of the new list.
        var scrollView = grid.m_ReuseScrollView;

        scrollView.SetDragAmount(scrollView.relativePositionOnReset.x,
            scrollView.relativePositionOnReset.y,
            false);
        scrollView.SetDragAmount(scrollView.relativePositionOnReset.x,
            scrollView.relativePositionOnReset.y,
            true);

        if (scrollView.verticalScrollBar)
            scrollView.verticalScrollBar.Set(0.0f, true);
        if (scrollView.horizontalScrollBar)
            scrollView.horizontalScrollBar.Set(0.0f, true);

        grid.UpdateAllCellData();
        // Dragging is allowed only with more than 6 cells; with 6 or fewer the scroll view is
        // disabled.
        grid.m_ReuseScrollView.enabled = (grid.MaxCellData > 6);
    }

    public void OnEnter()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        EvriViaPartyManagementUI partyManagementUI = EvriViaUIManager.Inst.Show<EvriViaPartyManagementUI>(EvriViaUIManager.Kind.Arena_PartyEdit);
        partyManagementUI.Set(6, false);// (int)PartyKind.Arena
    }

    public void OnReward()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        // isReward comes from ContentArena and is cleared after a successful claim, so a second
        // press before the next content refresh shows the error popup instead of sending another
        // claim.
        if (isReward)
        {
            _RewardArena();
        }
        else
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("arena_reward_error"));
        }
    }

    public void OnShowRewardUI()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        EvriViaUI gameUI = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Arena_RewardPopup);
    }

    void OnClickTab(TabKind kind, bool isSfx=true)
    {
        if (isSfx)
            SoundManager.PlaySFX("Snd_UI_Button_Click");

        if (currentTab == kind)
            return;

        // Keeps the toggles in step with the chosen tab, also when the call comes from code rather
        // than a click.
        for (int i = 0; i < toggleTab.Length; i++)
            toggleTab[i].Set((int)kind == i, true);

        currentTab = kind;

        Dictionary<int, ArenaUserInfo> dic = null;
        switch (kind)
        {
            case TabKind.TopRanking: dic = dicTopRanking; break;
            case TabKind.FriendRanking: dic = dicFriendRanking; break;
            case TabKind.PastSeasonRanking: dic = dicPastSeasonRanking; break;
            // End has no map: the error is logged and the method returns before the grid is
            // cleared or repositioned.
            default: Debug.LogError("kind Error!!!"); return;
        }

        grid.ClearItem();

        // A null map (no reply yet) and an empty one both show the empty-ranking label over the
        // cleared grid.
        if (dic == null || dic.Count == 0)
        {
            if (lblNoRanking != null)
                lblNoRanking.gameObject.SetActive(true);
        }
        else
        {
            if (lblNoRanking != null)
                lblNoRanking.gameObject.SetActive(false);

            // Items go in the dictionary's enumeration order; no sorting by rank happens here.
            foreach (var pair in dic)
            {
                grid.AddItem(pair.Value);
            }
        }

        Reposition();
    }

    void _RewardArena()
    {
        NetworkManager.RewardArena(
            DataManager.instance.UdUserInfo.sNo,
            (req, res) =>
            {
                var resData = res.GetData<NetworkManager.RewardArenaResult>();

                // Code "0" means success; any other code is handed to NetworkManager.APIError.
                if (resData.Code.Equals("0"))
                {
                    EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("arena_reward_message"));

                    // Greys out the button and blocks repeat claims until a later ContentArena
                    // reply reports a reward again.
                    isReward = false;
                    rewardSprite.spriteName = "Btn_shop_buy_disable";
                    rewardButton.normalSprite = rewardSprite.spriteName;

                    EvriViaUIMissionCleared.CheckNewMission(resData.MissionClearList);
                }
                else
                {
                    NetworkManager.APIError(resData.Code);
                }
            }
        );
    }

    public void ContentArena()
    {
        NetworkManager.ContentArena(
            DataManager.instance.UdUserInfo.sNo,
            (req, res) =>
            {
                var data = res.GetData<NetworkManager.ContentArenaResult>();

                if (data.Code.Equals("0"))
                {                    
                    isReward = false;

                    // A missing flag counts as no reward; "Y" and "1" both count as yes, and any
                    // other text as no.
                    if (data.isReward != null)
                        isReward = (data.isReward.Equals("Y") || data.isReward.Equals("1"));

                    rewardSprite.spriteName = isReward ? "Btn_shop_buy" : "Btn_shop_buy_disable";
                    rewardButton.normalSprite = rewardSprite.spriteName;

                    DataManager.instance.UdArenaInfo = data.UdArena;
                    DataManager.instance.userArenaScore = data.userArenaScore;
                    DataManager.instance.userArenaRanking = data.userArenaRanking;
                    DataManager.instance.UdArenaInfo = data.UdArena;
                    DataManager.instance.UdStaminaInfo = data.UdStamina;

                    EvriViaUserPointManager.Init(data.CurrentDate); // update timestamp

                    EvriViaUserSettings.SetPartyMembers(EvriViaUserSettings.PARTY_NUMBER_ARENA, data.UdParty.GetUnitIds());
                    EvriViaUserSettings.SetPartyFormation(EvriViaUserSettings.PARTY_NUMBER_ARENA, data.UdParty.formationId);

                    // The score is mapped to a tier id that indexes the tier table; the row found
                    // drives the tier label and sprite below.
                    GdArenaScore arenaScoreInfo = DataManager.instance.GdArenaScoreInfo[GdArenaScore.GetTIerId(data.userArenaScore)];

                    lblUserRanking.text = string.Format(LocalizationManager.GT_Etc("272"), data.userArenaRanking.ToString("N0"));
                    lblUserScore.text = string.Format("{0}{1}", data.userArenaScore.ToString("N0"), LocalizationManager.GT_Etc("bossdungeon_score_text"));

                    if (lblUserTier != null)
                        lblUserTier.text = arenaScoreInfo.tierName;

                    if (spriteTier != null)
                    {
                        // Uses a fixed tier sprite when the tier row has no image.
                        if (arenaScoreInfo.tierImage == null)
                            spriteTier.spriteName = "Icon_arena_tier01";
                        else
                            spriteTier.spriteName = arenaScoreInfo.tierImage;
                    }

                    lblWinCnt.text = string.Format("{0}{1}", data.UdArena.winCount, LocalizationManager.GT_Etc("arena_win"));
                    lblLoseCnt.text = string.Format("{0}{1}", data.UdArena.loseCount, LocalizationManager.GT_Etc("arena_lose"));
                    int total = data.UdArena.winCount + data.UdArena.loseCount;

                    // A zero win count gives "0%" directly, which also covers 0 wins and 0 losses
                    // where total is 0. Otherwise total is at least 1: 3 wins and 1 loss give 3 /
                    // 4 * 100 = 75, shown as "75%", and 1 win with 2 losses gives 33.333..., shown
                    // as "33.33%".
                    if (data.UdArena.winCount == 0)
                        lblRate.text = "0%";
                    else
                        lblRate.text = string.Format("{0:##.##}%", ((float)data.UdArena.winCount / (float)total * 100f));

                    // All three maps are replaced from this reply, then the top ranking is shown
                    // without a click sound; the grid is refilled only if currentTab is not
                    // already TopRanking, which InitData ensures by setting End.
                    dicFriendRanking = data.ArenaFriendRankingMap;
                    dicTopRanking = data.ArenaRankingMap;
                    dicPastSeasonRanking = data.ArenaBeforeRankingMap; 

                    OnClickTab(TabKind.TopRanking, false);
                }
                else
                {
                    NetworkManager.APIError(data.Code);
                }
            }
        );
    }

}
