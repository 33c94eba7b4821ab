/*
 * Runs the post-battle result screen. Show reads the global game mode and the cleared-result data
 * to pick the stage name, star animation and navigation buttons, animates the player's rank
 * experience bar and gold, and fills the party hero-exp icons and reward item slots. When the rank
 * goes up, chained bar tweens open a rank-up popup whose OK steps through each gained level and
 * then hands off to the friend popup. Without a rank-up, Show opens the friend popup itself; after
 * it comes the intrusion alert check, then the tutorial scenario. Icons, slots, the bar tween and
 * the looping progress-bar sound live in fields and are reused or released across Show, Hide and
 * OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EvriViaBattleUIResult : EvriViaUI
{
	/// <summary>
	/// Parent grid for hero icons created from heroExpIconPrefab; re-laid out after every Show.
	/// </summary>
	public UIGrid heroExpGrid;
	public UIGrid itemGrid;
	public UIButton		battleInfoButton;
	public UIButton		retryButton;
	public UIButton		nextStageButton;
	public UIButton		worldMapButton;
	public UIButton		continueButton;
	public UIButton		townButton;
	public GameObject	continueDiaFrame;
	public UILabel		continueDiaLabel;
	public GameObject	userInfoFrame;
	public UILabel		userLevelLabel;
	public UILabel		userExpLabel;
	public UILabel		userGoldLabel;
	public UISprite		userExpBar;
	public UILabel		labelUserExp;
	public GameObject	userLevelUpSprite;
	public UILabel		stageNameLabel;
	public EvriViaBattleUIResultHeroEXPIcon heroExpIconPrefab;
    public Animation objStarAnimation;
    public GameObject objItemInfo;
    public UILabel lblItemName;
    public UILabel lblItemInfo;
    public GameObject objAmountInfo;
    public UILabel lblAmount;
	public GameObject intrusionAlert;
    public Animation battleWinAni;
    
    /// <summary>
    /// Set in Show when the GameObject name contains "win" in any case. It gates the star
    /// animation, rank-up and unit level-up data, reward items and the tutorial scenario.
    /// </summary>
    private bool _win;
	/// <summary>
	/// Pool of hero icons, reused by position on later Show calls; extras are deactivated, not
	/// destroyed.
	/// </summary>
	private List<EvriViaBattleUIResultHeroEXPIcon>	_heroExpIcons = new List<EvriViaBattleUIResultHeroEXPIcon>();
    /// <summary>
    /// Pool of reward slots, reused from index 0 on each Show; slots past the last reward are
    /// deactivated.
    /// </summary>
    private List<InventoryItemSlot> _itemSlots = new List<InventoryItemSlot>();
	/// <summary>
	/// Handle of the looping progress-bar sound; stopped when the bar tween finishes, and in Hide
	/// and OnDestroy.
	/// </summary>
	private AudioSource _progressBarSfx;
	/// <summary>
	/// The bar animation currently running, either a chain (rank-up) or a single tween; removed
	/// before a new one is built and on destroy.
	/// </summary>
	private AbstractGoTween _userExpBarTween;
    private EvriViaSubStageInfo _subStageInfo;
	/// <summary>
	/// Total bar and gold animation time. During a rank-up, half of it is shared among the
	/// fill-to-full steps and the other half goes to the final fill.
	/// </summary>
	private float			_tweenTime = 2f;
	private float			_delayTime = 0.5f;
    /// <summary>
    /// Quest id, set only when Show runs in Quest mode; read by retry, next stage, continue and
    /// auto repeat.
    /// </summary>
    private int _stageIdx;

	public void OnDisable()
	{
		SoundManager.StopSFX();
	}

	/// <summary>
	/// Removes the stored bar tween so it no longer drives the sprite after destruction, and stops
	/// the looping sound.
	/// </summary>
	public void OnDestroy()
	{
		if (null != _userExpBarTween) 
		{
			Go.removeTween(_userExpBarTween);
			_userExpBarTween = null;
		}
		
		if (null != _progressBarSfx) 
		{
			SoundManager.StopSFXObject(_progressBarSfx);
			_progressBarSfx = null;
		}

		SoundManager.StopSFX();
	}

	public override void Show()
	{	
		base.Show();
        
		// The win/defeat flag comes only from the object's name, so the win and defeat screens
		// must be named to match.
		_win = name.ToLower().Contains("win");

        // Cross duration is set to 0 so the result jingle cuts in at once, then set back to 3 for
        // later transitions.
        SoundManager.SetCrossDuration(0);
        SoundManager.PlayConnection(_win ? "Snd_SE_Result_Win" : "Snd_SE_Result_Defeat");
        SoundManager.SetCrossDuration(3.0f);

		// These start out default-constructed so modes that don't load them read zero or null
		// fields. For example, gdQuest.id stays 0 outside Quest mode, which turns off the star
		// animation and the retry/next/continue logic below.
		GdQuest gdQuest = new GdQuest();
		GdStage gdStage = new GdStage();
		UdQuest udQuest = new UdQuest();
		GdDailyDungeon gdDaily = new GdDailyDungeon();
		GdRaidDungeonList gdRaidList = new GdRaidDungeonList();
		// Captured now because the friend popup may only open later, from the rank-up popup's OK
		// handler.
		UdFriend udFriend = Global.battleFriend;
		// Becomes true on a rank-up, so the friend popup is left to the rank-up popup chain
		// instead of being opened at the end of Show.
		bool checkEvent = false;
		
		if(null != intrusionAlert)
		{
			intrusionAlert.SetActive(false);
		}

		if(Global.gameMode == GameMode.Quest)
		{
			_stageIdx = Global.GetModeStageID(GameMode.Quest);
			gdQuest = DataManager.instance.GdQuestInfo[_stageIdx];
			gdStage = DataManager.instance.GdStageInfo[gdQuest.stageId];
			udQuest = DataManager.instance.GetUdQuest(_stageIdx);
		}
		else if(Global.gameMode == GameMode.Daily)
		{
			gdDaily = DataManager.instance.GdDailyDungeonInfo[Global.GetCurrentModeStageID()];
		}
		else if(Global.gameMode == GameMode.Raid)
		{
			gdRaidList = DataManager.instance.GdRaidDungeonListInfo[Global.GetModeStageID(GameMode.Raid)];
		}

		if(null != stageNameLabel)
		{
			if(Global.gameMode == GameMode.Dimension)
			{
				// Dimension mode reads its id from the play manager's current mode, cast to the
				// dimension mode type.
				EvriViaModeDimension mode = EvriViaController.sharedInstance.playManager.mode as EvriViaModeDimension;
				GdDimension gdDimension = DataManager.instance.GdDimensionInfo[mode.dimensionId];

				stageNameLabel.text = string.Format("{0}", gdDimension.stageName ?? string.Empty);
			}
			else if(Global.gameMode == GameMode.Quest)
			{
				stageNameLabel.text = gdQuest.questNameKey ?? string.Empty;
			}
			else if(Global.gameMode == GameMode.Daily)
			{
				stageNameLabel.text = gdDaily.name ?? string.Empty;
			}
			else if(Global.gameMode == GameMode.Raid)
			{
				stageNameLabel.text = gdRaidList.name ?? string.Empty;
			}
			else
			{
				stageNameLabel.text = string.Empty;
			}
		}
		
		if(null != objStarAnimation)
		{
			// The star count is clamped to 1..3: a count of 0 plays "BattleWinStar_Ani_01" and a
			// count of 5 plays "BattleWinStar_Ani_03". If the clip is missing, the object stays
			// active without playing.
			if(Global.gameMode == GameMode.Quest && _win && gdQuest.id != 0)
			{
				int activeStarCount = Mathf.Clamp(DataManager.instance.GetUdQuestSubsCount(gdQuest.id), 1, 3);
				string clipName = string.Format("BattleWinStar_Ani_{0:00}", activeStarCount);
				AnimationClip clip = objStarAnimation.GetClip(clipName);

				if(null != clip)
				{
					objStarAnimation.clip = clip;
					objStarAnimation.Play(clipName);
				}
			}
			else
			{
				objStarAnimation.gameObject.SetActive(false);
			}
		}
        
		if(null != battleWinAni)
		{
			// Queued so the loop starts after any clip already playing on this Animation.
			battleWinAni.PlayQueued("Battle_WinAll_Ani_Loop");
		}

		if (EvriViaController.sharedInstance != null)
		{
			// Any earlier bar tween is dropped before a new one is built below.
			if (null != _userExpBarTween)
			{
				Go.removeTween(_userExpBarTween);
				_userExpBarTween = null;
			}
			if (battleInfoButton != null)
				battleInfoButton.gameObject.SetActive(true);
			// Defaults: only the world-map button is shown unless quest data below turns the
			// others on.
			bool	visWorldMap = true;
			bool	visRetry = false;
			bool	visNextStage = false;
			bool	visContinue = false;
			
			// In Quest mode the world-map button keeps the "UI_B_Quest" sprite and the
			// "battleresult_world" label. Every other mode gets "UI_B_NextBattle" and
			// "battleresult_out".
			string	btnNextSpriteName = "UI_B_Quest";
			
			EvriViaLocalizationLabel worldMapLabel = worldMapButton.GetComponentInChildren<EvriViaLocalizationLabel>();
			
			if(Global.gameMode != GameMode.Quest)
			{	
				btnNextSpriteName = "UI_B_NextBattle";

				if(null != worldMapLabel)
				{
					worldMapLabel.Key = "battleresult_out";
				}
			}
			else
			{
				if(null != worldMapLabel)
				{
					worldMapLabel.Key = "battleresult_world";
				}
			}

			// Runs only when quest data was loaded, meaning Quest mode with a nonzero quest id.
			if (gdQuest.id != 0)
			{
				// questNext leads to the following quest; a lookup whose id is 0 means there is no
				// next quest.
				GdQuest nextQuest = DataManager.instance.GdQuestInfo[gdQuest.questNext];
				GdStage nextStage = DataManager.instance.GdStageInfo[nextQuest.stageId];
				
				// Retry needs difficultyType above 1, plus either a retry field of 0 or a clear
				// type other than 3. Example: difficultyType 2, retry 1, clearType 3 leaves it
				// hidden.
				visRetry = (gdQuest.retry == 0 || udQuest.clearType != 3) && gdStage.difficultyType > 1;
				
				// 레이드는 리트라이를 숨긴다.
				if(Global.gameMode == GameMode.Raid)
				{
					visRetry = false;
				}
				
				// Next stage needs an existing next quest in the same zone, on a stage with
				// difficultyType above 1.
				visNextStage = nextQuest.id != 0 && nextStage.zoneId == gdStage.zoneId && gdStage.difficultyType > 1;
				visContinue = (gdQuest.continueType == 0);
				
				// For difficultyType 1 the world-map button takes the town button's position and
				// the town button is hidden.
				if (gdStage.difficultyType == 1)
				{
					worldMapButton.transform.position = townButton.transform.position;
					townButton.gameObject.SetActive(false);
				}
			}
			
			// A hidden button gets the "UI_B_None" sprite, a hidden label, isEnabled false and an
			// inactive GameObject. A shown button gets the given sprite. Null buttons are skipped.
			System.Action<UIButton, bool, string> visControl = (btn, flag, spriteName) =>
			{
				if (btn != null)
				{
					UISprite btnSprite = btn.GetComponentInChildren<UISprite>();
					UILabel btnLabel = btn.GetComponentInChildren<UILabel>();

					if (btnSprite != null)
					{
                        btnSprite.spriteName = flag ? spriteName : "UI_B_None";
						btn.normalSprite = btnSprite.spriteName;
					}

					if (btnLabel != null)
					{
						NGUITools.SetActive(btnLabel.cachedGameObject, flag);
					}
					
					btn.isEnabled = flag;
					btn.gameObject.SetActive(flag);
				}
			};
			
			// Auto repeat hides all four buttons and starts the coroutine that retries the stage
			// after 1.5 seconds.
			if (Global.autoQuestRepeat)
			{
				visContinue = visNextStage = visRetry = visWorldMap = false;
				StartCoroutine(_AutoQuestRepeat());
			}
			
			visControl(worldMapButton, visWorldMap, btnNextSpriteName);
			visControl(retryButton, visRetry, "UI_B_Retry");
			visControl(nextStageButton, visNextStage, "UI_B_NextStage");
			visControl(continueButton, visContinue, "UI_B_NextStage");
			
			// The frame is visible only when continue is, and then shows the diamond cost as "-"
			// followed by Global.ContinueDia.
			if (continueDiaFrame != null)
			{
				continueDiaFrame.SetActive(visContinue);
				int count = EvriViaController.sharedInstance.playManager.continueCount;
				int dia = Global.ContinueDia;
				
				if (visContinue)
				{
					continueDiaLabel.text = string.Format("-{0}", dia);
				}
			}
			
			userInfoFrame.SetActive(true);
			
			// A default record has userExp 0, so without win data the else branch shows the
			// current user state with no gain.
			UdUserRankUp userRankUp = new UdUserRankUp();
			
			if (_win && Global.ResultCleared != null)
			{
				userRankUp = Global.ResultCleared.UserRankUp;
			}
			
			// requiredSumExp starts at 1 so the fill division never divides by zero when no user
			// data is present.
			int prevUserLevel = 1, userLevel = 1, prevUserExp = 0;
			int userExp = 0, rankUp = 0;
			long currentSumExp = 0, requiredSumExp = 1, rewardGold = 0;
			
			// Rank-up data path: previous level = rank - rankUp. The table entry at level-1 gives
			// the cumulative start of that level and the entry at level gives the next threshold.
			// Example: rank 7, rankUp 2 gives prevUserLevel 5, currentSumExp =
			// table[4].needExpSum, requiredSumExp = table[5].needExpSum.
			if (userRankUp.userExp != 0)
			{
				prevUserLevel = userRankUp.userRank - userRankUp.rankUp;
				prevUserExp = userRankUp.userPrevExp;
				userLevel = userRankUp.userRank;
				userExp = userRankUp.userExp;
				rankUp = userRankUp.rankUp;
				
				GdUserRankExp prevUserRank = DataManager.instance.GdUserRankExpInfo[prevUserLevel - 1];
				currentSumExp = prevUserRank.needExpSum;
				
				GdUserRankExp userRank = DataManager.instance.GdUserRankExpInfo[prevUserLevel];
				requiredSumExp = userRank.needExpSum;
				
				// A zero threshold is forced to 1 to keep the fill division defined.
				if (requiredSumExp == 0)
				{
					requiredSumExp = 1;
				}
				
				if (Global.ResultCleared != null)
				{
					rewardGold = Global.ResultCleared.rewardUserGold;
				}
			}
			else
			{
				UdUser userInfo = DataManager.instance.UdUserInfo;
				
				// A non-empty sNo means user data is loaded; the bar then shows current progress
				// and gainExp ends up 0.
				if (!string.IsNullOrEmpty(userInfo.sNo))
				{
					prevUserLevel = userLevel = userInfo.userRank;
					prevUserExp = userInfo.userExp;
					userExp = userInfo.userExp;
					
					GdUserRankExp prevUserRank = DataManager.instance.GdUserRankExpInfo[prevUserLevel - 1];
					currentSumExp = prevUserRank.needExpSum;
					
					GdUserRankExp userRank = DataManager.instance.GdUserRankExpInfo[prevUserLevel];
					requiredSumExp = userRank.needExpSum;
					
					if (requiredSumExp == 0)
					{
						requiredSumExp = 1;
					}
					
					if (Global.ResultCleared != null)
					{
						rewardGold = Global.ResultCleared.rewardUserGold;
					}
				}
			}
			
			// The label starts at the previous level; the rank-up chain moves it up one level per
			// step.
			userLevelLabel.text = prevUserLevel.ToString();
			
			int gainExp = userExp - prevUserExp;
			// The gain uses the N0 format, e.g. "+1,234" (separators follow the current culture);
			// the label is blank when nothing was gained.
			labelUserExp.text = gainExp == 0 ? string.Empty : string.Format("+{0}", gainExp.ToString("N0"));
			// Start fill is progress inside the previous level. Example: prevUserExp 150,
			// currentSumExp 100, requiredSumExp 300 gives 50/200 = 0.25.
			userExpBar.fillAmount = (float)(prevUserExp - currentSumExp) / (requiredSumExp - currentSumExp);
			
			if (null != userLevelUpSprite)
			{
				userLevelUpSprite.SetActive(false);
			}
			
			if (rankUp > 0)
			{
				_SetOpenContents(prevUserLevel, userLevel);
				
				// Each level fill gets an equal share of half of _tweenTime. With _tweenTime 2 and
				// rankUp 2, each fill takes 0.5s and the final partial fill takes 1s.
				float tweenTime = _tweenTime * 0.5f / rankUp;
				EvriViaUIRankUpPopup rankUpPopup = null;
				
				checkEvent = true;
				
				// For tutorial status 15 or 17, or while the Quest1_6 conditional tutorial is
				// incomplete, the collider UI stays shown until the first level-reset callback
				// hides it.
				if(DataManager.instance.UdUserInfo.statusTutorial == 15 || DataManager.instance.UdUserInfo.statusTutorial == 17 ||
					!DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6))
				{	
					EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider);
				}
				
				// Chain order: initial delay; for each level, fill to 1 and then reset to 0
				// instantly with a callback; finally fill to the fraction reached in the last
				// level.
				GoTweenChain chain = new GoTweenChain();
				
				chain.appendDelay(_delayTime);
				// The looping sound starts after the same delay the chain waits before its first
				// fill.
				_progressBarSfx = SoundManager.PlaySFX("Snd_SE_Progress_Bar", true, _delayTime);
				
				for (int i = 0; i < rankUp; ++i)
				{
					// Computed per iteration and captured by the callback, so each reset shows its
					// own level.
					int nextLevel = prevUserLevel + i + 1;
					
					chain.append(new GoTween(userExpBar, tweenTime, new GoTweenConfig().floatProp("fillAmount", 1f)));
					chain.append(new GoTween(userExpBar, 0.01f, new GoTweenConfig().floatProp("fillAmount", 0f).onComplete(tween =>
					{
						if(DataManager.instance.UdUserInfo.statusTutorial == 15 || DataManager.instance.UdUserInfo.statusTutorial == 17 ||
							!DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6))
						{
							EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);
						}
						
						userLevelLabel.text = nextLevel.ToString();
						
						if (null != userLevelUpSprite && false == userLevelUpSprite.activeSelf)
						{ 
							userLevelUpSprite.SetActive(true);
						}
						
						// The popup is created only at the first level reached. Its OK raises the
						// shown rank until it equals userLevel, then opens the friend popup.
						// Example 5 to 7: the popup opens at 6, OK shows 7, the next OK opens the
						// friend popup.
						if(null == rankUpPopup)
						{
							rankUpPopup = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Popup_RankUPPopup) as EvriViaUIRankUpPopup;
							rankUpPopup.Set(nextLevel);
							
							rankUpPopup.okHandler = () =>
							{
								if(rankUpPopup.rank < userLevel)
								{
									rankUpPopup.Show();
									rankUpPopup.Set(rankUpPopup.rank + 1);
								}
								else
								{
									_ShowFriendPopup(udFriend);
								}
							};
						}
					})));
					
					// Each level's threshold becomes the start of the next one. The next threshold
					// grows by that level's needExp only when rank-up data came from the server
					// (userRank nonzero).
					currentSumExp = requiredSumExp;
					
					if(userRankUp.userRank != 0)
					{
						requiredSumExp += DataManager.instance.GdUserRankExpInfo[nextLevel].needExp;
					}
				}
				
				// Fraction reached inside the final level, computed after the loop has moved the
				// start and threshold forward.
				float fillAmount = (float)(userExp - currentSumExp) / (requiredSumExp - currentSumExp);
				
				chain.append(new GoTween(userExpBar, _tweenTime * 0.5f, new GoTweenConfig().floatProp("fillAmount", fillAmount)
					.onComplete(abs =>
					{
						if (null != _progressBarSfx)
						{
							SoundManager.StopSFXObject(_progressBarSfx);
							_progressBarSfx = null;
						}
					})));
				
				chain.play();
				
				// Kept so OnDestroy and the next Show can remove the chain.
				_userExpBarTween = chain;
			}
			else
			{
				// Without a rank-up a single delayed tween runs. The sound starts when the tween
				// begins, and only if experience was gained.
				_progressBarSfx = null;
				
				_userExpBarTween = Go.to(userExpBar, _tweenTime,
					new GoTweenConfig().setDelay(_delayTime).floatProp("fillAmount", (float)(userExp - currentSumExp) / (requiredSumExp - currentSumExp))
					.onIterationStart(abs =>
					{
						// 경험치가 오르지 않으면 프로그레스바 사운드는 재생하지 않는다.
						if(gainExp > 0)
						{
							_progressBarSfx = SoundManager.PlaySFX("Snd_SE_Progress_Bar", true, 0.1f);
						}
					})
					.onComplete(abs =>
					{
						if (null != _progressBarSfx)
						{
							SoundManager.StopSFXObject(_progressBarSfx);
							_progressBarSfx = null;
						}
					}));
			}
			
			userGoldLabel.text = "0";
			// Gold counts up from 0 to the reward as whole numbers, with the same duration and
			// delay as the bar.
			Go.to(userGoldLabel, _tweenTime, new GoTweenConfig().setDelay(_delayTime).stringIntProp("text", (int)rewardGold));
			
			_ShowResultHeroIcons();
			
			_ShowResultItems();

			// Without a rank-up nothing else opens the friend popup, so it opens here.
			if(checkEvent == false)
			{
				_ShowFriendPopup(udFriend);
			}
		}
	}

	/// <summary>
	/// For each feature whose unlock level is crossed (prevLevel &lt; threshold &lt;= level), a
	/// separate power of two is added to Global.openContents: dimension 1, PvP 2, arena 4, raid 8,
	/// level pass 16, and a fixed level 5 gives 32. Example: going from 4 to 6 crosses 5 and adds
	/// 32.
	/// </summary>
	private void _SetOpenContents(int prevLevel, int level)
	{
		int openArena = GdDungeonLimitedRank.GetData(2).limitedRank;
		int openRaid = GdDungeonLimitedRank.GetData(5).limitedRank;
		int openPvP = GdDungeonLimitedRank.GetData(3).limitedRank;
        // The dimension threshold is the schedule's minimum level, not a rank table entry.
        int openDimension = GdSpecialDungeonSchedule.GetMinLv();
        int openLevelPass = GdDungeonLimitedRank.GetData(6).limitedRank;
		
		if (prevLevel < openDimension && openDimension <= level)
		{
			Global.openContents++;
		}
		if (prevLevel < openArena && openArena <= level)
		{
			Global.openContents += 4;
		}
		if (prevLevel < openRaid && openRaid <= level)
		{
			Global.openContents += 8;
		}
		if (prevLevel < openPvP && openPvP <= level)
		{
			Global.openContents += 2;
		}
		if(prevLevel < 5 && 5 <= level)
		{
			Global.openContents += 32;
		}
		if(prevLevel < openLevelPass && openLevelPass <= level)
		{
			Global.openContents += 16;
		}
	}
	
	/// <summary>
	/// Opens the friend popup only when the battle friend has an sNo that is non-empty and not "0",
	/// is not in the friend list, and the result flagged a friend-point change. Closing the popup
	/// moves on to the intrusion alert; otherwise the alert step runs at once.
	/// </summary>
	private void _ShowFriendPopup(UdFriend udFriend)
	{
		if (false == string.IsNullOrEmpty(udFriend.friendSNo)
			&& udFriend.friendSNo != "0"
			&& false == DataManager.instance.CheckContainsFriendList(udFriend.friendSNo)
			&& true == Global.ResultChangedFriendPoint)
		{
			EvriViaFriendCell friendPopup = EvriViaUIManager.Inst.Show<EvriViaFriendCell>(EvriViaUIManager.Kind.Battle_FriendPopup);
			friendPopup.SetData(udFriend, EvriViaFriendCell.SortType.Rank);
			friendPopup.SetOnHideEvent(new SimpleEventDelegate(_ShowIntrusionAlert));
		}
		else
		{
			_ShowIntrusionAlert();
		}
	}

	/// <summary>
	/// Asks the server only when the cached intrusion has no boss and the intrusion point progress
	/// is 0. On success with an uncleared boss ("N"), it shows a clickable alert with the boss
	/// image and name. An empty list resets the cached info. The tutorial step follows either way.
	/// </summary>
	private void _ShowIntrusionAlert()
	{
		if(null != intrusionAlert)
		{
			UdIntrusion udIntrusion = DataManager.instance.UdIntrusionInfo;
			UdUser udUser = DataManager.instance.UdUserInfo;
			if(udIntrusion.bossId == 0 && EvriViaUIIntrusionButton.GetIntrusionPointProgress(udUser.intrusionPoint, udUser.intrusionId) == 0f)
			{
				NetworkManager.ListIntrusion(DataManager.instance.UdUserInfo.sNo, (req, res) =>
					{
						var data = res.GetData<NetworkManager.ListIntrusionResult>();

						if(data.Code.Equals("0"))
						{
							if(data.UdIntrusion.Length > 0)
							{
								DataManager.instance.UdIntrusionInfo = data.UdIntrusion[0];
								udIntrusion = DataManager.instance.UdIntrusionInfo;
								if(udIntrusion.bossId != 0 && udIntrusion.isClear.Equals("N"))
								{
									if(null != intrusionAlert)
									{
										intrusionAlert.SetActive(true);

										UIEventListener.Get(intrusionAlert).onClick = go =>
										{
											intrusionAlert.SetActive(false);
										};
									
										// Children are found by path; any missing child or
										// component is simply skipped.
										var trBoss = intrusionAlert.transform.FindChild("Obj_BossImage/Sprite_ImgBoss");
										if(null != trBoss)
										{
											var imgBoss = trBoss.GetComponent<UI2DSprite>();
											if(null != imgBoss)
											{
												imgBoss.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBoss(udIntrusion.bossId);
											}
										}
									
										trBoss = intrusionAlert.transform.FindChild("Obj_BossImage/Label_BossName");
										if(null != trBoss)
										{
											var lblName = trBoss.GetComponent<UILabel>();
											if(null != lblName)
											{
												GdNpc npc = DataManager.instance.GdNpcInfo[udIntrusion.bossId];
												lblName.text = npc.name;
											}
										}
									}
								}
							}
							else
							{
								DataManager.instance.UdIntrusionInfo = new UdIntrusion();
							}
							
							_Tutorial_GoWorldMap();
						}
						else
						{
							NetworkManager.APIError(data.Code, string.Empty);
						}
					});

				// Returning here means the tutorial step runs only from the response callback, not
				// twice.
				return;
			}
		}

		_Tutorial_GoWorldMap();
	}

	/// <summary>
	/// On a Quest win, picks a scenario key from tutorial status 15 or 17, or from stage 10106
	/// while Quest1_6 is incomplete. The scenario is shown with its skip button turned off once
	/// loaded; the end callback does nothing.
	/// </summary>
	private void _Tutorial_GoWorldMap()
	{
		// 튜토리얼 월드맵 가기
		if(_win && Global.gameMode == GameMode.Quest)
		{
			string skipDialog = null;
			if(DataManager.instance.UdUserInfo.statusTutorial == 15)
			{
				skipDialog = "tutorial_10_battle_10102";
			}
			else if(DataManager.instance.UdUserInfo.statusTutorial == 17)
			{
				skipDialog = "tutorial_10_battle_10103";
			}
			else if(Global.GetModeStageID(GameMode.Quest) == 10106 && DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6) == false)
			{
				skipDialog = "tutorial_10_battle_10106";
			}
			
			if(string.IsNullOrEmpty(skipDialog) == false)
			{
				EvriViaScenarioUI.Show(skipDialog, load =>
				{
					EvriViaUIManager.Inst.HideLoadingIndicator();
					EvriViaScenarioUI.current.disablesSkipButton = true;
				}, end =>
				{
				});
			}
		}
	}
	
	/// <summary>
	/// Waits 1.5 seconds and opens the retry panel through StageRetry. In Quest mode it then
	/// requests the same stage again. On success it stores the first temporary quest uuid and
	/// stamina, resets point and stage state, and loads the battle scene. Code "1032" ends auto
	/// repeat and goes to the world map.
	/// </summary>
	private IEnumerator _AutoQuestRepeat()
	{
		yield return new WaitForSeconds(1.5f);

		StageRetry();

		if(Global.gameMode == GameMode.Quest)
		{
			// retry api
			NetworkManager.StartQuest(DataManager.instance.UdUserInfo.sNo, _stageIdx,
				EvriViaUserSettings.partyNumber, string.Empty, 0, 0, (req, res) =>
			{
				var data = res.GetData<NetworkManager.StartQuestResult>(); 

				if (data.Code.Equals("0"))
				{
					Global.stageUUID = data.UdQuestTemporary[0].uuid;
					DataManager.instance.UdStaminaInfo = data.UdStamina;
					EvriViaUserPointManager.Init(data.CurrentDate);

                    Global.InitStageVariables();

					SceneManager.NextScene(DataManager.instance.GdQuestInfo[_stageIdx].battleStage1, "Loading", null, null, GameMode.Quest);
				}
				else if (data.Code.Equals("1032"))
				{
					Global.autoQuestRepeat = false;
					GoWorldMap();
				}
				else
				{
					NetworkManager.APIError(data.Code, string.Empty);
				}
			});
		}
	}

	/// <summary>
	/// Clearing Global.ResultCleared stops a later result screen from showing this battle's
	/// rewards; the looping sound is also stopped.
	/// </summary>
	public override void Hide()
	{
		base.Hide();

		Global.ResultCleared = null;

		if (null != _progressBarSfx)
		{
			SoundManager.StopSFXObject(_progressBarSfx);
			_progressBarSfx = null;
		}
	}
	
	/// <summary>
	/// Walks the longer of the party list and the icon pool. Party entries whose unit has seq 0 are
	/// skipped without using an icon; creationCount picks the next pooled icon or creates one.
	/// Indexes past the party size deactivate pooled icons.
	/// </summary>
	private void _ShowResultHeroIcons()
	{
		long[] userUnitSeqs = EvriViaUserSettings.GetParty(Global.partyNumber);
		
		for(int i = 0, count = userUnitSeqs.Length, creationCount = 0; i < Mathf.Max(count, _heroExpIcons.Count); ++i)
		{	
			if(i < count)
			{
				UdUnit udUnit = DataManager.instance.GetUdUnit(userUnitSeqs[i]);
				long unitSeq = udUnit.unitSeq;

				if(unitSeq == 0)
				{
					continue;
				}

				EvriViaBattleUIResultHeroEXPIcon icon = null;
				
				if(_heroExpIcons.Count > creationCount)
				{
					icon = _heroExpIcons[creationCount];
				}
				else
				{
					icon = NGUITools.AddChild(heroExpGrid.gameObject, heroExpIconPrefab.gameObject).GetComponent<EvriViaBattleUIResultHeroEXPIcon>();
					_heroExpIcons.Add(icon);
				}
				++creationCount;
				
				icon.gameObject.SetActive(true);
				
				UdUnitLevelUp unitLevelUp = new UdUnitLevelUp();
				
				// 현재 게임 레벨 리스트에서 가져온다.
				if(_win && Global.ResultCleared != null && Global.ResultCleared.UnitLevelUp != null)
				{
					for(int j = 0; j < Global.ResultCleared.UnitLevelUp.Length; ++j)
					{
						if(Global.ResultCleared.UnitLevelUp[j].unitSeq == unitSeq)
						{
							unitLevelUp = Global.ResultCleared.UnitLevelUp[j];
							break;
						}
					}
				}

				// With no matching record (level 0), the current unit values are used and previous
				// exp equals exp, so the icon shows no gain.
				if(unitLevelUp.unitLevel == 0)
				{
					unitLevelUp.unitSeq = unitSeq;
					unitLevelUp.unitLevel = udUnit.unitLevel;
					unitLevelUp.unitExp = unitLevelUp.unitPrevExp = udUnit.unitExp;
				}
				
				icon.Set(unitLevelUp, false);
			}
			else
			{
				_heroExpIcons[i].gameObject.SetActive(false);
			}
		}
		
		// hideInactive with repositionNow makes the grid lay out only the active icons.
		heroExpGrid.hideInactive = true;
		heroExpGrid.repositionNow = true;
	}

    /// <summary>
    /// Only on a win in Quest, Daily, Raid or EventDungeon mode. Slots are filled in order:
    /// equipment, then items, then scrolls. currentSlot counts the slots used, and pooled slots
    /// past it are hidden.
    /// </summary>
    private void _ShowResultItems()
    {
		if(_win && null != itemGrid)
		{
			if(Global.gameMode == GameMode.Quest || Global.gameMode == GameMode.Daily || Global.gameMode == GameMode.Raid || Global.gameMode == GameMode.EventDungeon)
			{
				int numberOfSlots = _itemSlots.Count;
				int currentSlot = 0;

				GameObject slotPrefab = EvriViaResourceManager.Load<GameObject>("UI/Icon/Obj_AllIcon");
				
				// Empty dictionaries stand in when there is no result, so the loops below simply
				// do nothing.
				Dictionary<long, long> rewardEquip = new Dictionary<long, long>();
				Dictionary<long, long> rewardItem = new Dictionary<long, long>();
				Dictionary<long, long> rewardScroll = new Dictionary<long, long>();

				if(null != Global.ResultCleared)
				{
					rewardEquip = Global.ResultCleared.rewardEquip;
					rewardItem = Global.ResultCleared.rewardItem;
					rewardScroll = Global.ResultCleared.rewardScroll;
				}

				if(null != rewardEquip && rewardEquip.Count > 0)
				{
					foreach(KeyValuePair<long, long> item in rewardEquip)
					{
						int index = (int)item.Key;
						long udEquipSeq = item.Value;
						
						// Equipment entries whose value (the user equip seq) is 0 get no slot.
						if(udEquipSeq == 0)
						{
							continue;
						}
						
						UdEquip udEquip = DataManager.instance.GetUdEquip(udEquipSeq);
						_NewSlotEquip(udEquip, slotPrefab, ref currentSlot, ref numberOfSlots);
					}
				}
				
				if(null != rewardItem && rewardItem.Count > 0)
				{
					foreach(KeyValuePair<long, long> item in rewardItem)
					{
						int id = (int)item.Key;
						int itemCount = (int)item.Value;
						
						_NewSlotItem(id, itemCount, slotPrefab, ref currentSlot, ref numberOfSlots);
					}
				}
				
				if(null != rewardScroll && rewardScroll.Count > 0)
				{
					foreach(KeyValuePair<long, long> item in rewardScroll)
					{
						int id = (int)item.Key;

						// Scrolls pass -1 as the count; the press handler raises it to 1 for the
						// tooltip.
						_NewSlotItem(id, -1, slotPrefab, ref currentSlot, ref numberOfSlots);
					}
				}
				
				// hide old one
				for(int i = currentSlot; i < numberOfSlots; ++i)
				{
					NGUITools.SetActive(_itemSlots[i].gameObject, false);
				}
				
				itemGrid.hideInactive = true;
				itemGrid.repositionNow = true;
		
				// After the grid lays itself out, the parent scroll view, if any, is reset to its
				// start.
				itemGrid.onReposition = () =>
				{
					UIScrollView scrollView = itemGrid.transform.parent.GetComponent<UIScrollView>();

					if(null != scrollView)
					{	
						scrollView.ResetPosition();
					}
				};
			}
		}
    }
	
	/// <summary>
	/// Reuses the pooled slot at currentSlot when it existed before this pass (numberOfSlots is the
	/// pool size at the start); otherwise it creates and appends a new one. Pressing shows the
	/// equipment tooltip; releasing hides it.
	/// </summary>
	private void _NewSlotEquip(UdEquip udEquip, GameObject slotPrefab, ref int currentSlot, ref int numberOfSlots)
	{
		InventoryItemSlot slot = null;
		if (currentSlot < numberOfSlots)
		{
			slot = _itemSlots[currentSlot];
		}
		else
		{
			slot = NGUITools.AddChild(itemGrid.gameObject, slotPrefab).GetComponent<InventoryItemSlot>();
			_itemSlots.Add(slot);
		}
		NGUITools.SetActive(slot.gameObject, true);
		slot.SetSize(75);
		slot.SetItem(udEquip, false, true);
		
		slot.onPress = () =>
		{
			_ShowEquipInfo(slot, udEquip);
		};
		
		slot.onRelease = () =>
		{
			_HideItemInfo();
		};
		
		++currentSlot;
	}
	
	/// <summary>
	/// Same reuse-or-create rule as _NewSlotEquip, but the slot shows static item data with a
	/// count; pressing shows the item tooltip.
	/// </summary>
	private void _NewSlotItem(int itemId, int itemCount, GameObject slotPrefab, ref int currentSlot, ref int numberOfSlots)
	{
		GdItem gdItem = DataManager.instance.GdItemInfo[itemId];
		
		InventoryItemSlot slot = null;
		if (currentSlot < numberOfSlots)
		{
			slot = _itemSlots[currentSlot];
		}
		else
		{
			slot = NGUITools.AddChild(itemGrid.gameObject, slotPrefab).GetComponent<InventoryItemSlot>();
			_itemSlots.Add(slot);
		}
		NGUITools.SetActive(slot.gameObject, true);
		slot.SetSize(75);
		slot.SetItem(gdItem, itemCount);
		
		slot.onPress = () =>
		{
			_ShowItemInfo(slot, gdItem, Mathf.Max(itemCount, 1));
		};
		
		slot.onRelease = () =>
		{
			_HideItemInfo();
		};
		
		++currentSlot;
	}
	
    private void _ShowItemInfo(InventoryItemSlot slot, GdItem gdItem, int itemCount)
    {
        objItemInfo.transform.position = slot.transform.position;
        // After taking the slot's world position, the tooltip's local y is set to the slot's local
        // y + 85 and z to 0, keeping its own local x.
        objItemInfo.transform.localPosition = new Vector3(objItemInfo.transform.localPosition.x, slot.transform.localPosition.y +85, 0);
        objItemInfo.SetActive(true);

        lblItemName.text = gdItem.name;
        lblItemInfo.text = gdItem.description ?? string.Empty;

        objAmountInfo.SetActive(true);
        string itemValue = itemCount.ToString();
        lblAmount.text = string.IsNullOrEmpty(itemValue) ? "0" : itemValue;
    }

    /// <summary>
    /// Equipment tooltip: name only, no description, amount panel hidden.
    /// </summary>
    private void _ShowEquipInfo(InventoryItemSlot slot, UdEquip udEquip)
    {
        objItemInfo.transform.position = slot.transform.position;
        objItemInfo.transform.localPosition = new Vector3(objItemInfo.transform.localPosition.x, slot.transform.localPosition.y + 85, 0);
        objItemInfo.SetActive(true);

        lblItemName.text = udEquip.equipName;
        lblItemInfo.text = string.Empty;

        objAmountInfo.SetActive(false);
        lblAmount.text = "0";
    }

    /// <summary>
    /// Hides the tooltip and blanks its texts, so a stale name or amount never shows on the next
    /// press.
    /// </summary>
    private void _HideItemInfo()
    {
        objItemInfo.SetActive(false);

        lblItemName.text = string.Empty;
        lblItemInfo.text = string.Empty;

        objAmountInfo.SetActive(false);
        lblAmount.text = "0";
    }
    
    /// <summary>
    /// True for tutorial statuses 16 and 18; GoNextStage, StageRetry, ShowDamageInfo and GoTown
    /// then return early.
    /// </summary>
    private bool _PreventsActionWhileTutorial()
    {
        // 튜토리얼 다음 스테이지, 월드맵 이동막기
        if(DataManager.instance.UdUserInfo.statusTutorial == 16 || DataManager.instance.UdUserInfo.statusTutorial == 18)
        {
            return true;
        }
        
        return false;
    }

	/// <summary>
	/// In Quest or Raid mode, finds the next quest through _stageIdx's questNext and returns when
	/// there is none. Otherwise it opens the adventure top bar with mail off and the sub-stage
	/// panel for that quest; closing the panel hides the top bar.
	/// </summary>
	public void GoNextStage()
	{
		if(_PreventsActionWhileTutorial())
		{
			return;
		}

		if (EvriViaController.sharedInstance == null)
			return;
		
		SoundManager.PlaySFX("Click");

        if (Global.gameMode == GameMode.Quest || Global.gameMode == GameMode.Raid)
        {
			GdQuest gdQuest = DataManager.instance.GdQuestInfo[_stageIdx];
			GdQuest nextQuest = DataManager.instance.GdQuestInfo[gdQuest.questNext];

			if(nextQuest.id == 0)
			{
				if(Global.useDebugLog)
				{
					Debug.LogError(string.Format("There's no next quest of quest ({0}).", gdQuest.id));
				}
				return;
			}

			// Time scale is reset to 1 in case the battle left it changed.
			Time.timeScale = 1;

            EvriViaUI uiPage = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.CommonTopAdventure);
			(uiPage as EvriViaCommonTopUI).ActiveMail(false);

			uiPage = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SubStageInfo);
			_subStageInfo = uiPage as EvriViaSubStageInfo;
			_subStageInfo.StageID = nextQuest.stageId.ToString();
			_subStageInfo.SubStageIdx = nextQuest.id.ToString();
			_subStageInfo.ShowSubPanel(EvriViaSubStageInfo.STATE.Quest);
            _subStageInfo.OnSubStageInfoClose += _OnSubStageInfoClose;
        }
	}

    void _OnSubStageInfoClose()
    {
        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.CommonTopAdventure);
    }

	/// <summary>
	/// Loads the World scene and chooses mainUIState by mode. In Quest mode a boss clear leads to
	/// the world-map state, anything else to the quest sub-stage; ClearBoss is reset each time.
	/// </summary>
	public void GoWorldMap()
	{
		if (EvriViaController.sharedInstance == null)
			return;
		
		SoundManager.PlaySFX("Click");
		Time.timeScale = 1;

		SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
		
        if (Global.gameMode == GameMode.Quest)
        {
            if (Global.ClearBoss)
            {
                Global.mainUIState = MainUIState.SubStageWorldMap;
            }
            else
            {
                Global.mainUIState = MainUIState.SubStageQuest;
            }

            Global.ClearBoss = false;
        }
        else if (Global.gameMode == GameMode.Daily)
            Global.mainUIState = MainUIState.SubStageDaily;
        else if (Global.gameMode == GameMode.Dimension)
            Global.mainUIState = MainUIState.SubStageDimension;
        else if (Global.gameMode == GameMode.Raid)
            Global.mainUIState = MainUIState.SubStageRaid;
        else if(Global.gameMode == GameMode.EventDungeon)
        {
            Global.mainUIState = MainUIState.EventDungeon;
        }
        else
            Global.mainUIState = MainUIState.None;
	}

	/// <summary>
	/// Opens the sub-stage panel asynchronously behind a loading indicator. The callback forces
	/// Quest mode and fills the panel with the current stage id and _stageIdx.
	/// </summary>
	public void StageRetry()
	{
		if(_PreventsActionWhileTutorial())
		{
			return;
		}

		if (EvriViaController.sharedInstance == null)
			return;
		
		SoundManager.PlaySFX("Click");
		
		EvriViaUI uiPage = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.CommonTopAdventure);
		(uiPage as EvriViaCommonTopUI).ActiveMail(false);
		EvriViaUIManager.Inst.ShowLoadingIndicator();

		EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.SubStageInfo, evriviaUI =>
		{
			EvriViaUIManager.Inst.HideLoadingIndicator();

			// The mode is set before GetCurrentModeStageID is read on the next lines.
			Global.SetGameMode(GameMode.Quest);

			_subStageInfo = evriviaUI as EvriViaSubStageInfo;
			_subStageInfo.StageID = Global.GetCurrentModeStageID().ToString();
			_subStageInfo.SubStageIdx = _stageIdx.ToString();
			_subStageInfo.ShowSubPanel(EvriViaSubStageInfo.STATE.Quest);
			_subStageInfo.OnSubStageInfoClose += _OnSubStageInfoClose;
		});
	}
	
	public void ShowDamageInfo()
	{
		if(_PreventsActionWhileTutorial())
		{
			return;
		}
		else
		{
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Battle_DamageInfo);
		}
	}

	public void UnfinishedFunction()
	{
		if (EvriViaController.sharedInstance == null)
			return;

		SoundManager.PlaySFX("Click");
		
		// Shows only a fading popup with localized text; no navigation happens.
		EvriViaUIManager.Inst.ShowFadePopup(LocalizationManager.GT_Etc("1005"));
	}

	/// <summary>
	/// Asks for confirmation with the diamond cost in the message; OK calls _ContinuePlay.
	/// </summary>
	public void StageContinue()
	{	
		if (EvriViaController.sharedInstance == null)
			return;
		
		SoundManager.PlaySFX("Click");
		
		int dia = Global.ContinueDia;
		EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
		info.message = string.Format(LocalizationManager.GT_Etc("1087"), dia);
		info.okHandler = (resPopup) =>
		{
			_ContinuePlay();
		};
		
		EvriViaUIManager.Inst.ShowPopup(info);
	}

	public void GoTown()
	{
		if(_PreventsActionWhileTutorial())
		{
			return;
		}

		SoundManager.PlaySFX("Click");
		
		Time.timeScale = 1;
		
		// Loads the Town scene and clears mainUIState.
		SceneManager.NextScene("Town", "Loading", null, null, Global.gameMode);

		Global.mainUIState = MainUIState.None;
	}

	/// <summary>
	/// In Quest mode the server is asked first. On success it stores the user, refreshes stamina,
	/// hides the result, regenerates the party, resumes play, shows the battle UI and plays the
	/// "LevelScene" connection; code "1016" shows a localized popup. Other modes skip the server
	/// and run the local steps in a different order.
	/// </summary>
	private void _ContinuePlay()
	{
		if(Global.gameMode == GameMode.Quest)
		{
			NetworkManager.ContinueQuest(DataManager.instance.UdUserInfo.sNo, _stageIdx,
				Global.stageUUID, (req, res) =>
				{
					var data = res.GetData<NetworkManager.ContinueQuestResult>();

					if (data.Code.Equals("0"))
					{
						DataManager.instance.UdUserInfo = data.UdUser;
						EvriViaCommonTopUI commonTopUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
                        if (null != commonTopUI)
						{
							commonTopUI.RefreshStamina();
						}
						
						EvriViaController.sharedInstance.battleUIManager.HideBattleResult();

						List<EvriViaUnit> units = EvriViaController.sharedInstance.playManager.myParty.members;

						foreach(EvriViaUnit unit in units)
						{
							unit.Regen();
						}

						EvriViaController.sharedInstance.playManager.Continue();
						EvriViaController.sharedInstance.battleUIManager.Show();

                        SoundManager.PlayConnection("LevelScene");
					}
					else if(data.Code.Equals("1016"))
					{
						EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1015"));
					}
					else
					{
						NetworkManager.APIError(data.Code, string.Empty);
					}
				});
		}
		else
		{
			EvriViaController.sharedInstance.battleUIManager.HideBattleResult();
			EvriViaController.sharedInstance.battleUIManager.Show();

			EvriViaController.sharedInstance.playManager.Continue();

			List<EvriViaUnit> units = EvriViaController.sharedInstance.playManager.myParty.members;

			foreach(EvriViaUnit unit in units)
			{
				unit.Regen();
			}
		}
	}
	
	/// <summary>
	/// Loads the World scene; only Quest mode sets the Intrude state, other modes keep the current
	/// mainUIState.
	/// </summary>
	public void GoIntrude()
	{
		if(EvriViaController.sharedInstance == null)
			return;
		
		SoundManager.PlaySFX("Click");
		Time.timeScale = 1;
		SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
		if(Global.gameMode == GameMode.Quest)
		{
			Global.mainUIState = MainUIState.Intrude;
		}
	}
}
