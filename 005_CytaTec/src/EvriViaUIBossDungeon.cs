/*
 * Runs the boss dungeon screen, its ranking reward popup and that popup's reward rows.
 * EvriViaBossDungeon.InitData resets the tabs to the boss list, hides the reward button and
 * requests content from the server. The reply stores the server time, raid and boss data, the
 * difficulty, the reward state and the ranking counts before the boss list is built. The enter
 * button then reads the dungeon and index that the list's selection left in Global.
 * EvriViaBossDungeonRewardPopup shows one pooled row per ranking reward of a difficulty, and each
 * row formats its rank range and up to two rewards.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EvriViaBossDungeon : EvriViaUI
{
	//탭 리스트
	public UIToggle[] _toggle;

	//보스리스트 클레스
	public EvriViaBossDungeon_BossList _bossList;

	//순위 클래스
	public EvriViaBossDungeon_Ranking _ranking;

    public EvriViaBossRanking_ScorePopup _scorePopup;

	//우측 인터페이스
	public GameObject[] _goRightInfo;

    /// <summary>
    /// Hidden until ContentBoss succeeds; isReward tells whether a reward can be claimed and stays
    /// false until the server reports one.
    /// </summary>
    public GameObject goReward;
    public UISprite rewardSprite;
    public UIButton rewardButton;
    private bool isReward = false;


    #region Initialize
    public override void InitData()
    {
        base.InitData();

        // Hidden again on every init, so the button from an earlier visit is not shown before the
        // new content reply.
        goReward.SetActive(false);
        isReward = false;

		for (int i = 0; i < _toggle.Length; ++i)
		{
			// Copied so each tab's lambda captures its own index.
			int idx = i;
			UIEventListener.Get(_toggle[i].gameObject).onClick = (go) => {
				OnClickTab(idx);
			};
		}
		
		
		for (int k = 0; k < _toggle.Length; ++k)
		{
			// Only the first tab starts selected, matching the boss list activated below.
			_toggle[k].Set(k==0, true);
		}

		//우측정보 인터페이스 켜기
		InitRightInfo(0);
		
		//보스리스트 활성화
		_bossList.SetActive(true);
		//랭킹창 비활성화
		_ranking.SetActive(false);
		
		//컨텐츠 서버에 요청
		ContentBoss();
    }
	#endregion
	
	public override void Back()
	{
		base.Back();
		Hide();

        SoundManager.PlaySFX("WindowClose");
	}

	//우측정보 인터페이스 초기화
	private void InitRightInfo(int idx)
	{
		// Exactly the panel at idx is active; an idx past the array end leaves every panel hidden.
		for (int i = 0; i < _goRightInfo.Length; ++i)
		{
			_goRightInfo[i].SetActive(idx == i);
		}
	}
	
	public void OnClickGuide()
	{
		SoundManager.PlaySFX("Snd_UI_Button_Click");
        GlobalFunc.ShowRENRELIAWebView("http://guide.example/wv/info/detail?docid=10067782&page=2", LocalizationManager.GT_Etc("menu_notification_webview"));
	}

    public void OnClickGuideUserRanking()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");
        GlobalFunc.ShowRENRELIAWebView("http://guide.example/wv/info/detail?docid=10076550&page=1", LocalizationManager.GT_Etc("menu_notification_webview"));
    }
	

	/// <summary>
	/// 탭 클릭 이벤트
	/// </summary>
	/// <param name="idx">Index.</param>
	/// <param name="isSfx">If set to <c>true</c> is sfx.</param>
	private void OnClickTab(int idx, bool isSfx = true)
	{
		//우측정보 인터페이스 재초기화
		if(idx >= 2)
			idx = 1;
		// Tabs from index 2 upward were folded into index 1 just above, so they show the ranking
		// panel and list.
		InitRightInfo(idx);

		if(isSfx)
			SoundManager.PlaySFX("Snd_UI_Button_Click");

		//탭에 따른 리스트 활성화
		_bossList.SetActive(idx == 0);
		_ranking.SetActive(idx == 1);
		
		// For the ranking, InitData reselects the difficulty tab and redraws lists already fetched
		// without a new request.
		switch(idx)
		{
		case 0 : //보스리스트
			_bossList.InitData();
			break;
		case 1 : //랭킹
			_ranking.InitData();
			break;
		}
	}
	
	

    public void OnClickEnter()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        // CurrentSlot stays null until the content reply has built the list and selected its first
        // slot.
        if (_bossList.CurrentSlot == null)
        {
            EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("bossdungeon_please_select"));
            return;
        }

        // Uses the difficulty and the 1-based slot index stored by the last slot selection.
        Global.BossDungeonMaxScore = DataManager.instance.UdBoss.GetScore(Global.bossDungeondiffculty, Global.bossIdx);
        
        // sub stage 설정
        Global.stageUUID = DataManager.instance.UdBoss.uuid;        
        // The stage info popup receives the selected dungeon id as a string and is shown in the
        // special-stage state.
        EvriViaSubStageInfo subInfoPopup = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SubStageInfo, true) as EvriViaSubStageInfo;
        subInfoPopup.SubStageIdx = Global.bossDungeonId.ToString();        
        subInfoPopup.ShowSubPanel(EvriViaSubStageInfo.STATE.SPECIAL_STAGE, true);
    }

    public void OnClickScoreView()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        _scorePopup.Set();
    }

    public void OnClickRewardView()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        EvriViaUI popup = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_RewardPopup);
        // Direct cast: throws InvalidCastException if the shown popup is not an
        // EvriViaBossDungeonRewardPopup.
        EvriViaBossDungeonRewardPopup rewardPopup = (EvriViaBossDungeonRewardPopup)popup;
        rewardPopup.Set(Global.bossDungeondiffculty);
    }

    public void OnClickReward()
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        // isReward turns false after a successful claim, so a second click shows the error popup
        // instead of sending another request.
        if (isReward)
            RewardBoss();
        else
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("bossdungeon_reward_error"));
    }

	//서버요청
	#region Network

	//보상 요청
	private void RewardBoss()
	{
		// On code "0" the button is greyed and isReward cleared. Any other code goes to
		// NetworkManager.APIError and leaves the reward state unchanged.
		NetworkManager.RewardBoss(DataManager.instance.UdUserInfo.sNo, (req, res) => {
			var data = res.GetData<NetworkManager.RewardBossResult>();
			if (data.Code.Equals("0"))
			{
				//보상 완료
				EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("bossdungeon_reward_message"));
				isReward = false;
				//리워드 버튼
				rewardSprite.spriteName = "Btn_shop_buy_disable";
				rewardButton.normalSprite = rewardSprite.spriteName;
			}
			else
				NetworkManager.APIError(data.Code);
		});

		
	}

	private void ContentBoss()
	{
		
		//서버에 요청
		NetworkManager.ContentBoss(DataManager.instance.UdUserInfo.sNo, (req, res) => {
			
			var data = res.GetData<NetworkManager.ContentBossResult>();
			
			//해오기 잘 됬냐?
			if (data.Code.Equals("0"))
			{
                // The server date is set first, because the boss list open-time check reads
                // EvriViaUserPointManager.dateTime.
                EvriViaUserPointManager.Init(data.CurrentDate);

				// The boss id in this raid info selects the dungeon data used by the difficulty
				// fallback below and by the boss list.
				DataManager.instance.UdRaidInfo = data.UdRaidInfo;
				
				//보스던전
				Global.stageUUID = data.UdBoss.uuid;
				DataManager.instance.UdBoss = data.UdBoss;

                // A difficulty of 0 is replaced by the boss's GetDifficulty value plus one; for
                // example, 2 becomes 3.
                Global.bossDungeondiffculty = data.difficultyType;

                if (Global.bossDungeondiffculty == 0)
                {
                    int bossId = DataManager.instance.UdRaidInfo.bossId;
                    GdBossDungeon info = DataManager.instance.GdBossDungeonInfo[bossId];
                    int maxDiff = info.GetDifficulty();

                    Global.bossDungeondiffculty = maxDiff + 1;
                }
				

				//리워드 버튼
				goReward.SetActive(true);
				// Reset first so a missing flag counts as no reward. The null check keeps Equals
				// from being called on a null string, and both "Y" and "1" count as claimable.
				isReward = false;
								              
				//리워드 설정      
				if(data.isReward != null ){
					
					isReward = data.isReward.Equals("Y") || data.isReward.Equals("1");
				}
				
				// The same sprite name is copied to the button's normal sprite, so the button
				// keeps the enabled or disabled look.
				rewardSprite.spriteName = isReward?"Btn_shop_buy":"Btn_shop_buy_disable";
				rewardButton.normalSprite = rewardSprite.spriteName;

				//보스레이드 토탈 유저수
				EvriViaBossRanking.totalUserCountEasy = data.totalUserCountEasy;
				EvriViaBossRanking.totalUserCountNormal = data.totalUserCountNormal;
				EvriViaBossRanking.totalUserCountHard = data.totalUserCountHard;
				EvriViaBossRanking.userRankingEasy = data.userRankingEasy;
				EvriViaBossRanking.userRankingNormal = data.userRankingNormal;
				EvriViaBossRanking.userRankingHard = data.userRankingHard;
                
				//Default 보스 던전 세팅
				_bossList.Set();
			}
			else
				NetworkManager.APIError(data.Code);
		});	
	}
	
	#endregion
}

public class EvriViaBossDungeonRewardPopup : EvriViaUI
{
    public GameObject goSlot;
    public UIGrid grid;
    public UIToggle[] toggleTab;

    /// <summary>
    /// list holds the rows shown now; listTemp keeps hidden rows that CreateSlot reuses.
    /// </summary>
    private List<EvriViaBossDungeonRewardPopup_Slot> list = new List<EvriViaBossDungeonRewardPopup_Slot>();
    private List<EvriViaBossDungeonRewardPopup_Slot> listTemp = new List<EvriViaBossDungeonRewardPopup_Slot>();

    public override void Hide()
    {
        SoundManager.PlaySFX("WindowClose");
        base.Hide();
    }

    public override void InitData()
    {
        base.InitData();

        // Tabs map to difficulties 1, 2 and 3 in array order.
        for (int i = 0; i < toggleTab.Length; ++i)
        {
            int idx = i;
            UIEventListener.Get(toggleTab[i].gameObject).onClick = (go) => {
                OnChangeValue(idx+1);
            };
        }
    }

    private EvriViaBossDungeonRewardPopup_Slot CreateSlot()
    {
        EvriViaBossDungeonRewardPopup_Slot slot = null;

        // Reuses the last pooled row, or else instantiates the prefab under the grid; either way
        // the row is activated and tracked.
        if (listTemp.Count != 0)
        {
            int index = listTemp.Count - 1;
            slot = listTemp[index];
            listTemp.Remove(slot);
        }
        else
        {
            GameObject createSlot = NGUITools.AddChild(grid.gameObject, goSlot);               
            slot = createSlot.GetComponent<EvriViaBossDungeonRewardPopup_Slot>();
            
        }

        if (!slot.gameObject.activeSelf)
            slot.gameObject.SetActive(true);

        list.Add(slot);
        return slot;
    }

    private void DeleteSlot()
    {
        // Rows are hidden and pooled, never destroyed.
        for (int i = 0; i < list.Count; ++i)
        {
            list[i].gameObject.SetActive(false);
            listTemp.Add(list[i]);
        }
        list.Clear();
    }

    private void _Reposition()
    {
        grid.sorting = UIGrid.Sorting.Alphabetic; //정렬
        // hideInactive keeps pooled, hidden rows from taking up grid cells.
        grid.hideInactive = true;
        grid.Reposition();
        grid.repositionNow = true; //바로 실행하도록
    }

    public void Set(int diffculty)
    {
        // Same fallback as ContentBoss: 0 becomes GetDifficulty plus one, and
        // Global.bossDungeondiffculty is updated as well.
        if (diffculty == 0)
        {
            int bossId = DataManager.instance.UdRaidInfo.bossId;
            GdBossDungeon info = DataManager.instance.GdBossDungeonInfo[bossId];
            int maxDiff = info.GetDifficulty();

            Global.bossDungeondiffculty = maxDiff + 1;

            diffculty = Global.bossDungeondiffculty;
        }

        // Values outside 1 to 3 show the first tab's rewards. Only the local value is clamped, so
        // if GetDifficulty returned 3, Global keeps 4 while difficulty 1 is shown.
        if (diffculty < 1 || diffculty > 3)
            diffculty = 1;

        DeleteSlot();

        for (int j = 0; j < toggleTab.Length; ++j)
        {
            // Selects tab diffculty-1; for example, difficulty 2 selects the second tab.
            toggleTab[j].Set(j == diffculty-1, true);
        }

        GdRankingReward[] rewardList = GdRankingReward.GetRewardList(RaidInfo.types.BOSS, diffculty);
        for (int i = 0; i < rewardList.Length; ++i)
        {
            EvriViaBossDungeonRewardPopup_Slot slot = CreateSlot();
            slot.Set(rewardList[i]);
        } 

        _Reposition();
    }

    public void Close()
    {
        Hide();
    }

    private void OnChangeValue(int diffculty)
    {
        Set(diffculty);
        SoundManager.PlaySFX("Snd_UI_Button_Click");
    }
}

public class EvriViaBossDungeonRewardPopup_Slot : MonoBehaviour
{
    public UILabel labelMain;
    public GameObject[] goReward;

    public void Set(GdRankingReward gdRankingReward)
    {
        // The seven-digit zero-padded reward id becomes the row name, so Alphabetic grid sorting
        // orders rows by id.
        name = string.Format("{0:0000000}", gdRankingReward.id);

        string front = "";
        // An unknown rank type is logged and leaves the suffix empty.
        switch (gdRankingReward.rankType)
        {
            case RaidInfo.RankType.RANK: { front = LocalizationManager.GT_Etc("bossdungeon_ranking_text"); break; }
            case RaidInfo.RankType.PER: { front = "%"; break; }
            case RaidInfo.RankType.SCORE: { front = LocalizationManager.GT_Etc("bossdungeon_score_text"); break; }
            default: { Debug.LogError(string.Format("gdRankingReward.rankType Error! {0}", gdRankingReward.rankType)); break; }
        }

        float max = gdRankingReward.rankValue1;
        float min = gdRankingReward.rankValue2;
        // 퍼센트 랭킹 값에서 100을 곱해서 텍스트파일을 입력 받았기 때문에 다시 나눠준다.
        if (gdRankingReward.rankType == RaidInfo.RankType.PER)
        {
            // For example, a stored 500 becomes 5 and is shown as "5%".
            max = max / 100f;
            min = min / 100f;
        }

        // When rankValue2 is 0, only the first value is shown with its suffix. Otherwise the text
        // is min~max with the suffix after each; rankValue1 10 and rankValue2 4 give 4 and suffix,
        // "~", then 10 and suffix. "N0" prints no decimals and uses group separators.
        front = (gdRankingReward.rankValue2.Equals(0)) ? string.Format("{0}{1}", max.ToString("N0"), front) :
            string.Format("{0}{2}~{1}{2}", min.ToString("N0"), max.ToString("N0"), front);
        labelMain.text = front;

        // Each row shows up to two rewards, so goReward needs entries 0 and 1.
        _SetRewardValue(goReward[0], gdRankingReward.reward1Type, gdRankingReward.reward1count, gdRankingReward.reward1Id);
        _SetRewardValue(goReward[1], gdRankingReward.reward2Type, gdRankingReward.reward2count, gdRankingReward.reward2Id);
    }

    private void _SetRewardValue(GameObject goParent, int rewardType, int rewardValue, int itemId)
    {
        // Activated first, then hidden again for type 0 or an unknown type; types 3 and 4 set the
        // diamond and gold icons.
        goParent.SetActive(true);
        UISprite sprite = goParent.GetComponent<UISprite>();
        switch (rewardType)
        {
            case 0:
                {
                    goParent.SetActive(false);
                    break;
                }
            case 3:
                {
                    sprite.spriteName = "Icon_diamond";
                    break;
                }
            case 4:
                {
                    sprite.spriteName = "Icon_gold";
                    break;
                }
            default:
                {
                    goParent.SetActive(false);
                    Debug.LogError(string.Format("type Error! {0}", rewardType));
                    break;
                }
        }

        // The count label is filled even when the reward is hidden, and the object must have a
        // child named Label.
        Transform labelChild = goParent.transform.FindChild("Label");
        UILabel label = labelChild.GetComponent<UILabel>();
        label.text = string.Format(LocalizationManager.GT_Etc("1062"), rewardValue);
    }
}
