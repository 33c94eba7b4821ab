/*
 * Runs the result screen shown after a quest battle. Set(bool) is the entry point: it chooses the
 * win or lose button set, plays the result sound and star animation, decides which navigation
 * buttons to show, and animates gold, gained EXP and the user EXP bar, chaining one segment per
 * rank gained. When the bar finishes, or when the last rank-up popup is confirmed, the hero icons
 * start their own EXP tweens. The completion callback of heroIcon[0] then sets _isAnimationEnd,
 * fades in the button panel and fires onEnd. Most navigation handlers do nothing until that flag
 * is set, and ShowFriendPopup, ShowIntrusionAlert and _Tutorial_GoWorldMap run as a chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaBattleUIResult_Quest : EvriViaUI
{
    /// <summary>
    /// Index i matches party slot i in _ShowResultHeroIcons. The array needs at least one element,
    /// because the completion of heroIcon[0] is what ends the result animation.
    /// </summary>
    public EvriViaBattleUIResultHeroEXPIcon[] heroIcon;
    /// <summary>
    /// Stored by Set. It later picks which button panel fades in, whether hero level-up data is
    /// read, and whether a tutorial scenario may start.
    /// </summary>
    private bool _win;
    public UILabel labelClearTime;
    public UIButton battleInfoButton;
    public UIButton retryButton;
    public UIButton nextStageButton;
    public UIButton worldMapButton;
    public UIButton continueButton;
    public GameObject winBtnList;
    public GameObject loseBtnList;
    public UIPanel buttonPanelWin;
    public UIPanel buttonePanelLose;
    public UIButton townButton;
    public GameObject continueDiaFrame;
    public UILabel continueDiaLabel;
    public GameObject userInfoFrame;
    public UILabel userLevelLabel;
    public UILabel userExpLabel;
    public UILabel userGoldLabel;
    public UISprite userExpBar;
    public UILabel labelUserExp;
    public GameObject userLevelUpSprite;
    public UILabel stageNameLabel;
    public UILabel lblPlayTime;
    public EvriViaBattleUIResultHeroEXPIcon heroExpIconPrefab;
    public Animation objStarAnimation;
    public GameObject intrusionAlert;
    public Animation battleWinAni;
    public SimpleEventDelegate onEnd;

    public Animation resultAni;
    /// <summary>
    /// Total seconds for the gold, EXP label and EXP bar tweens. With a rank-up, half of it is
    /// split across the level segments and the other half goes to the final partial fill.
    /// </summary>
    private float _tweenTime = 2f;
    /// <summary>
    /// Start delay for the result tweens. Set replaces it with half the length of resultAni's clip
    /// when that animation is assigned.
    /// </summary>
    private float _delayTime = 0.5f;

    private List<InventoryItemSlot> _itemSlots = new List<InventoryItemSlot>();

    /// <summary>
    /// Handle of the looping progress-bar sound. It is cleared wherever the sound is stopped (tween
    /// completion, Hide, OnDestroy) so it is never stopped twice.
    /// </summary>
    private AudioSource _progressBarSfx = null;

    /// <summary>
    /// Holds either the rank-up tween chain or the single bar tween, so a later Set or OnDestroy
    /// can remove it.
    /// </summary>
    private AbstractGoTween _userExpBarTween = null;


    /// <summary>
    /// Sub-stage popup opened by GoNextStage or StageRetry. Its onHide event brings this screen
    /// back through _OnSubStageClose.
    /// </summary>
    private EvriViaSubStageInfo _subStageInfo;
    /// <summary>
    /// Quest id, assigned only when Set runs in Quest mode. Retry, next stage, continue and
    /// auto-repeat all look up quest data with it.
    /// </summary>
    private int _stageIdx;
    /// <summary>
    /// Gate for the navigation handlers. It is false from the start of Set until heroIcon[0]
    /// reports completion.
    /// </summary>
    private bool _isAnimationEnd = false;

    public void OnDisable()
    {
        SoundManager.StopSFX();
    }

    /// <summary>
    /// Removes the bar tween from the Go tween system and stops the looping sound, so neither keeps
    /// running against this destroyed object.
    /// </summary>
    public void OnDestroy()
    {
        if (_userExpBarTween != null)
        {
            Go.removeTween(_userExpBarTween);
            _userExpBarTween = null;
        }
        if (_progressBarSfx != null)
        {
            SoundManager.StopSFXObject(_progressBarSfx);
            _progressBarSfx = null;
        }
        SoundManager.StopSFX();
    }

    public void Set(bool isWin)
    {
        // Both button panels start invisible and are faded to alpha 1 only after the hero EXP
        // animation ends, which is when _isAnimationEnd becomes true again.
        _isAnimationEnd = false;
        // 패널들 Alpha값을 0으로 조정
        if (buttonPanelWin != null)
            buttonPanelWin.alpha = 0f;

        if (buttonePanelLose != null)
            buttonePanelLose.alpha = 0f;

        _win = isWin;
        winBtnList.SetActive(isWin);
        loseBtnList.SetActive(!isWin);

        // Play time is truncated to whole seconds and shown as minutes and seconds. For example,
        // 125.7 becomes 125, shown as "02:05".
        int playTime = (int)EvriViaController.sharedInstance.playManager.playTime;
        lblPlayTime.text = string.Format("{0:00}:{1:00}", playTime / 60, playTime % 60);

        // A cross duration of 0 makes the win or defeat sting start without a fade. The duration
        // is then set to 3 for later connections.
        SoundManager.SetCrossDuration(0);
        SoundManager.PlayConnection(_win ? "Snd_SE_Result_Win" : "Snd_SE_Result_Defeat", false);
        SoundManager.SetCrossDuration(3);

        // Empty defaults leave quest.id at 0 outside Quest mode. The quest-specific checks below,
        // such as star animation, retry and next stage, key off that 0.
        GdQuest quest = new GdQuest();
        GdStage stage = new GdStage();
        UdQuest udQuest = new UdQuest();

        

        if (intrusionAlert != null)
        {
            intrusionAlert.SetActive(false);
        }

        if (Global.gameMode == GameMode.Quest)
        {
            _stageIdx = Global.GetModeStageID(GameMode.Quest);
            quest = DataManager.instance.GdQuestInfo[_stageIdx];
            stage = DataManager.instance.GdStageInfo[quest.stageId];
            udQuest = DataManager.instance.GetUdQuest(_stageIdx);
        }

        if (stageNameLabel != null)
        {
            // The quest's name key is put into the label as it is; null becomes an empty string.
            stageNameLabel.text = quest.questNameKey ?? string.Empty;
        }

        if (objStarAnimation != null)
        {
            if (Global.gameMode == GameMode.Quest && _win && quest.id != 0)
            {
                // The stored sub count is clamped to 1..3 to pick a clip. For example, 5 becomes
                // 3, giving "BattleResult_StarAni_03", and 0 becomes 1, giving "_01". If no clip
                // has that name, nothing plays.
                int subCount = Mathf.Clamp(DataManager.instance.GetUdQuestSubsCount(quest.id), 1, 3);

                string animName = string.Format("BattleResult_StarAni_{0:00}", subCount);
                var clip = objStarAnimation.GetClip(animName);

                if (clip != null)
                {
                    objStarAnimation.playAutomatically = true;
                    objStarAnimation.clip = clip;
                    objStarAnimation.Play(animName);
                }
            }
            else
            {
                // 패배시 또는 퀘스트 모드가 아닐때 별 애니메이션을 끔
                objStarAnimation.playAutomatically = false;
                objStarAnimation.Stop();
            }
        }

        if (EvriViaController.sharedInstance != null)
        {
            // Drops the tween left by an earlier Set, so two tweens never drive the EXP bar at
            // once.
            if (_userExpBarTween != null)
            {
                Go.removeTween(_userExpBarTween);
                _userExpBarTween = null;
            }

            if (battleInfoButton != null)
            {
                battleInfoButton.gameObject.SetActive(true);
            }

            // 월드맵 이동, 다시하기, 다음 스테이지 버튼 활성화 여부 판단
            bool goWorldMap = true;
            // Only the world map button starts enabled. The quest data below can turn on retry,
            // next stage and continue.
            bool retry = false;
            bool nextStage = false;
            bool contin = false;

            string worldMapSpriteName = "UI_B_Quest";

            EvriViaLocalizationLabel worldmapButtonText = this.worldMapButton.GetComponentInChildren<EvriViaLocalizationLabel>();

            if (quest.id != 0)
            {
                // questNext indexes the same quest table. Next stage is offered only if that entry
                // has a nonzero id, lies in the same zone as the current stage, and the current
                // difficulty is above 1.
                GdQuest nextQuest = DataManager.instance.GdQuestInfo[quest.questNext];
                GdStage nextQuestStage = DataManager.instance.GdStageInfo[nextQuest.stageId];

                // Retry needs difficultyType above 1 and either quest.retry equal to 0 or a
                // clearType other than 3. For example, difficulty 2 with retry 1 and clearType 3
                // gives false, while the same with clearType 2 gives true.
                retry =
                    ((quest.retry == 0
                        || udQuest.clearType != 3)  // 이미 클리어한 퀘스트가 아니거나
                        && stage.difficultyType > 1);   // 난이도가 보통 이상이었을 때 가능

                // 다음 스테이지가 있는지 판단.
                // 어려움 이상의 스테이지 난이도에서만 실행한다
                nextStage = nextQuest.id != 0 && nextQuestStage.zoneId == stage.zoneId && stage.difficultyType > 1;

                // Continue is offered only when continueType is 0.
                contin = (quest.continueType == 0);

                // On difficulty 1, the world map button takes over the town button's position and
                // the town button is hidden. goWorldMap stays true.
                if (stage.difficultyType == 1)
                {
                    // 보통난이도의 클리어 여부와 관계없이 타운 버튼만 활성화
                    worldMapButton.transform.position = townButton.transform.position;
                    townButton.gameObject.SetActive(false);
                }
            }

            // 버튼 활성화 액션
            System.Action<UIButton, bool, string> actionSetButton = (btn, flag, spriteName) =>
            {
                // A hidden button gets the "UI_B_None" sprite, a hidden label, isEnabled false and
                // an inactive object. Copying the sprite name into normalSprite keeps the button's
                // normal state showing that sprite.
                if (btn != null)
                {
                    UISprite sprite = btn.GetComponentInChildren<UISprite>();
                    UILabel label = btn.GetComponentInChildren<UILabel>();

                    if (sprite != null)
                    {
                        sprite.spriteName = flag ? spriteName : "UI_B_None";
                        btn.normalSprite = sprite.spriteName;
                    }
                    if (label != null)
                    {
                        NGUITools.SetActive(label.cachedGameObject, flag);
                    }
                    btn.isEnabled = flag;
                    btn.gameObject.SetActive(flag);
                }
            };

            // Auto-repeat hides all four buttons. The coroutine then retries the same quest after
            // 1.5 seconds.
            if (Global.autoQuestRepeat)
            {
                goWorldMap = contin = nextStage = retry = false;
                StartCoroutine(_AutoQuestRepeat());
            }

            actionSetButton(worldMapButton, goWorldMap, worldMapSpriteName);
            actionSetButton(retryButton, retry, "UI_B_Retry");
            actionSetButton(nextStageButton, nextStage, "UI_B_NextStage");
            actionSetButton(continueButton, contin, "UI_B_NextStage");

            if (continueDiaFrame != null)
            {
                continueDiaFrame.SetActive(contin);

                // continueCount is read here but not used in this block.
                int continueCount = EvriViaController.sharedInstance.playManager.continueCount;
                int cost = Global.ContinueDia;

                if (contin)
                {
                    // The diamond cost is shown as a negative number; for example, a cost of 30
                    // reads "-30".
                    continueDiaLabel.text = string.Format("-{0}", cost);
                }

            }

            // 경험치 UI
            userInfoFrame.SetActive(true);
  
            // On a loss, or when no cleared result exists, rankInfo stays empty with userExp 0, so
            // the else branch shows the user's current EXP with no gain.
            UdUserRankUp rankInfo = new UdUserRankUp();
            if (_win)
            {
                if (Global.ResultCleared != null)
                {
                    rankInfo = Global.ResultCleared.UserRankUp;
                }
            }

            // With no data at all, these defaults give a fill of (0-0)/(1-0) = 0 and a gold count
            // of 0.
            int prevUserRank = 1;
            int prevUserExp = 0;
            int userLevel = 1;
            int userExp = 0;
            int rankUp = 0;

            long needExpSum = 0;
            long nextNeedExpSum = 1;
            long rewardUserGold = 0;

            // 랭킹업
            if (rankInfo.userExp != 0)
            {
                // The previous rank is the new rank minus the ranks gained; for example, rank 7
                // with rankUp 2 gives 5. Entry prevUserRank-1 gives the EXP sum that bounds the
                // start of the bar, and entry prevUserRank gives the end.
                prevUserRank = rankInfo.userRank - rankInfo.rankUp;
                prevUserExp = rankInfo.userPrevExp;
                userLevel = rankInfo.userRank;
                userExp = rankInfo.userExp;
                rankUp = rankInfo.rankUp;

                var gdUserRank = DataManager.instance.GdUserRankExpInfo[prevUserRank - 1];
                needExpSum = gdUserRank.needExpSum;

                var gdUserNextRank = DataManager.instance.GdUserRankExpInfo[prevUserRank];
                nextNeedExpSum = gdUserNextRank.needExpSum;

                // Turns a zero upper bound into 1 so the fill denominator is not zero when both
                // sums are 0.
                if (nextNeedExpSum == 0)
                    nextNeedExpSum = 1;
                if (Global.ResultCleared != null)
                {
                    rewardUserGold = Global.ResultCleared.rewardUserGold;
                }
            }
            else
            {
                // No EXP result is available, so previous and current values are the same and the
                // bar tween starts and ends at the same fill. If sNo is empty, the defaults above
                // remain.
                var udUser = DataManager.instance.UdUserInfo;
                if (!string.IsNullOrEmpty(udUser.sNo))
                {
                    userLevel = prevUserRank = udUser.userRank;
                    userExp = prevUserExp = udUser.userExp;

                    var gdUserRank = DataManager.instance.GdUserRankExpInfo[prevUserRank - 1];
                    needExpSum = gdUserRank.needExpSum;

                    var gdUserNextRank = DataManager.instance.GdUserRankExpInfo[prevUserRank];
                    nextNeedExpSum = gdUserNextRank.needExpSum;

                    if (nextNeedExpSum == 0)
                        nextNeedExpSum = 1;

                    if (Global.ResultCleared != null)
                    {
                        rewardUserGold = Global.ResultCleared.rewardUserGold;
                    }
                }
            }

            // The label starts at the old rank. Each level-reset callback in the rank-up chain
            // then raises it by one level.
            userLevelLabel.text = prevUserRank.ToString();

            // The gain is counted up from "+0"; for example, EXP moving from 1200 to 1500 shows
            // "+300".
            int gainedExp = userExp - prevUserExp;
            labelUserExp.text = "+0";
            // The bar starts at the previous EXP's position within the current rank. For example,
            // with bounds 1000 and 2000 and previous EXP 1200, the fill is 200/1000 = 0.2.
            userExpBar.fillAmount = ((float)prevUserExp - (float)needExpSum) / ((float)nextNeedExpSum - (float)needExpSum);
            if (userLevelUpSprite != null)
            {
                userLevelUpSprite.SetActive(false);
            }

            if (resultAni != null)
            {
                // A 3-second result clip gives a 1.5-second delay before the numbers start
                // counting.
                _delayTime = resultAni.clip.length / 2f;
            }

            Go.to(labelUserExp, this._tweenTime, new GoTweenConfig()
                .setDelay(_delayTime)
                .stringIntProp("text", gainedExp, true, useCommas: true));

            if (rankUp > 0)
            {
                // Adds an open-contents flag for each unlock threshold crossed between the old and
                // new rank.
                _SetOpenContents(prevUserRank, userLevel);

                // Each gained rank gets an equal share of half the total time. For example,
                // _tweenTime 2 and rankUp 2 give 0.5 s per full bar, followed by a 1 s final
                // partial fill.
                float subTween = (_tweenTime * 0.5f) / (float)rankUp;
                EvriViaUIRankUpPopup rankUpPopup = null;

                // Under these tutorial states a blocking collider is shown for the length of the
                // chain. The first level-reset callback hides it again.
                if (DataManager.instance.UdUserInfo.statusTutorial == 15
                    || DataManager.instance.UdUserInfo.statusTutorial == 17
                    || !DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6))
                {
                    // 튜토리얼 숨기고 터치 방지
                    EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider, true);
                }

                // The chain order is: the delay, then for each rank a fill to 1 and an instant
                // reset to 0 whose callback updates the level, then a final fill to the position
                // reached within the new rank.
                GoTweenChain tweenChain = new GoTweenChain();
                tweenChain.appendDelay(_delayTime);

                // 효과음 재생
                _progressBarSfx = SoundManager.PlaySFX("Snd_SE_Progress_Bar", true, _delayTime);

                // The looping sound is started here with the same delay as the chain, and the
                // final segment's onComplete stops it.
                for (int i = 0; i < rankUp; i++)
                {
                    // nextLevel is declared inside the loop, so each reset callback captures its
                    // own level value.
                    int nextLevel = prevUserRank + i + 1;

                    // 게이지 창 늘리기
                    tweenChain.append(new GoTween(userExpBar, subTween, new GoTweenConfig().floatProp("fillAmount", 1)));

                    // 게이지 되돌리기
                    tweenChain.append(new GoTween(userExpBar, 0.01f, new GoTweenConfig().floatProp("fillAmount", 0)
                        .onComplete(tweener =>
                        {
                            if (DataManager.instance.UdUserInfo.statusTutorial == 15
                            || DataManager.instance.UdUserInfo.statusTutorial == 17
                            || !DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6))
                            {
                                // 숨겼던 튜토리얼 복구, 터치 방지 복구
                                EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);
                            }

                            userLevelLabel.text = nextLevel.ToString();

                            if (userLevelUpSprite != null && userLevelUpSprite.activeSelf == false)
                            {
                                userLevelUpSprite.SetActive(true);
                            }
                            // rankUpPopup is declared outside the loop, so only the first reset
                            // creates the popup. Each OK then steps it up one rank until userLevel
                            // is reached, and the next OK starts the hero EXP tweens. For example,
                            // a move from rank 5 to 7 shows 6, then 7, then starts the heroes.
                            if (rankUpPopup == null)
                            {
                                rankUpPopup = EvriViaUIManager.Inst.Show<EvriViaUIRankUpPopup>(EvriViaUIManager.Kind.Popup_RankUPPopup);
                                rankUpPopup.Set(nextLevel);
                                rankUpPopup.okHandler = () =>
                                {
                                    if (rankUpPopup.rank < userLevel)
                                    {
                                        rankUpPopup.Show();
                                        rankUpPopup.Set(rankUpPopup.rank + 1);
                                    }
                                    else
                                    {
                                        foreach (var heroExpIcon in heroIcon)
                                        {
                                            heroExpIcon.StartExpTween();
                                        }
                                    }
                                };
                            }
                        })));

                    // Moves the bar's bounds forward one rank. The old upper bound becomes the new
                    // lower one, and when a rank result exists, the per-rank needExp of entry
                    // nextLevel is added to the upper one.
                    needExpSum = nextNeedExpSum;
                    if (rankInfo.userRank != 0)
                    {
                        nextNeedExpSum += DataManager.instance.GdUserRankExpInfo[nextLevel].needExp;
                    }
                }

                // Tween End
                float amount = (float)((float)(userExp - needExpSum) / (float)(nextNeedExpSum - needExpSum));

                // The final fill places the current EXP between the advanced bounds. For example,
                // bounds 3000 and 4500 with EXP 3600 give 600/1500 = 0.4.
                tweenChain.append(new GoTween(userExpBar, _tweenTime * 0.5f, new GoTweenConfig().floatProp("fillAmount",
                     amount)
                    .onComplete(abs =>{
                        // 효과음 중지
                        if (_progressBarSfx != null)
                        {
                            SoundManager.StopSFXObject(_progressBarSfx);
                            _progressBarSfx = null;
                        }
                    })));

                tweenChain.play();

                // Kept so that a new Set or OnDestroy can remove the whole chain.
                _userExpBarTween = tweenChain;
            }
            else
            {
                // Without a rank-up, the hero EXP tweens start from this tween's onComplete
                // instead of from the popup's OK handler.
                _progressBarSfx = null;

                _userExpBarTween = Go.to(userExpBar, this._tweenTime, new GoTweenConfig()
                        .setDelay(_delayTime)
                        .floatProp("fillAmount", ((float)userExp - (float)needExpSum) / ((float)nextNeedExpSum - (float)needExpSum))
                        .onIterationStart(tween => {
                            // The looping sound starts only when some EXP was actually gained.
                            if (userExp - prevUserExp > 0)
                            {
                                // 효과음 재생
                                _progressBarSfx = SoundManager.PlaySFX("Snd_SE_Progress_Bar", true, 0.1f);
                            }
                        })
                        .onComplete(abs =>{
                            // 효과음 중지
                            if (_progressBarSfx != null)
                            {
                                SoundManager.StopSFXObject(_progressBarSfx);
                                _progressBarSfx = null;
                            }

                            foreach (var heroExpIcon in heroIcon)
                            {
                                heroExpIcon.StartExpTween();
                            }
                        })
                );
            }


            userGoldLabel.text = "0";
            // Gold counts from "0" to the cleared reward, with comma separators, on the same
            // timing as the EXP label.
            Go.to(userGoldLabel, _tweenTime, new GoTweenConfig().setDelay(_delayTime).stringIntProp("text", (int)rewardUserGold, true, useCommas: true));

            _ShowResultHeroIcons();
        }

        // The win animation plays whenever it is assigned, whether the battle was won or lost.
        if (battleWinAni != null)
        {
            battleWinAni.Play();
        }
    }

    /// <summary>
    /// Adds a content flag when its unlock rank lies in (prevLv, lv], meaning the old rank was
    /// below the threshold and the new rank meets it. For example, prevLv 4 and lv 6 cross the
    /// fixed threshold of 5 for Intrude.
    /// </summary>
    private void _SetOpenContents(int prevLv, int lv)
    {
        int unlockSpecialLimited = GdDungeonLimitedRank.GetData(2).limitedRank;
        int unlockRaidLimited = GdDungeonLimitedRank.GetData(5).limitedRank;
        int unlockDimensionLimited = GdDungeonLimitedRank.GetData(3).limitedRank;
        int unlockFriendLimited = GdSpecialDungeonSchedule.GetMinLv();
        int unlockBeatLeagueLimited = GdDungeonLimitedRank.GetData(6).limitedRank;
        int unlockTaeguekLimited = GdDungeonLimitedRank.GetData(7).limitedRank;

        

        // 친구 서클
        if (prevLv < unlockFriendLimited && unlockFriendLimited <= lv)
        {
            Global.openContents += EvriViaPopupOpenContents.OpenContentsFlags.Friends;
        }

        // 트라이얼 서클
        if (prevLv < unlockSpecialLimited && unlockSpecialLimited <= lv)
        {
            Global.openContents += EvriViaPopupOpenContents.OpenContentsFlags.Trial;
        }

        // 레이드 서클
        if (prevLv < unlockRaidLimited && unlockRaidLimited <= lv)
        {
            Global.openContents += EvriViaPopupOpenContents.OpenContentsFlags.Raid;
        }

        // 어둠의 대전 서클
        if (prevLv < unlockDimensionLimited && unlockDimensionLimited <= lv)
        {
            Global.openContents += EvriViaPopupOpenContents.OpenContentsFlags.Dimension;
        }

        // 침공
        if (prevLv < 5 && 5 <= lv)
        {
            Global.openContents += EvriViaPopupOpenContents.OpenContentsFlags.Intrude;
        }

        // 비트 리그 서클 1개
        if (prevLv < unlockBeatLeagueLimited && unlockBeatLeagueLimited <= lv)
        {
            Global.openContents += EvriViaPopupOpenContents.OpenContentsFlags.BeatLeague;
        }

        // 태극 진법 서클 1
        if (prevLv < unlockTaeguekLimited && unlockTaeguekLimited <= lv)
        {
            Global.openContents += EvriViaPopupOpenContents.OpenContentsFlags.EventDungeon;
        }
    }

    /// <summary>
    /// A friend popup is shown only for a battle friend with a nonempty sNo other than "0" who is
    /// not already on the friend list, and only when the result changed friend points. Hiding that
    /// popup continues into ShowIntrusionAlert; otherwise the method goes straight there.
    /// </summary>
    public void ShowFriendPopup()
    {
        UdFriend friend = Global.battleFriend;

        if (!string.IsNullOrEmpty(friend.friendSNo) 
            && friend.friendSNo != "0"
            && !DataManager.instance.CheckContainsFriendList(friend.friendSNo)
            && Global.ResultChangedFriendPoint)
        {
            EvriViaFriendCell go = EvriViaUIManager.Inst.Show<EvriViaFriendCell>(EvriViaUIManager.Kind.Battle_FriendPopup);
            go.SetData(friend, EvriViaFriendCell.SortType.Rank);
            go.SetOnHideEvent(ShowIntrusionAlert);
        }
        else
        {
            ShowIntrusionAlert();
        }
    }

    /// <summary>
    /// Refreshes intrusion data from the server only when no boss is stored and the user's
    /// intrusion progress is 0. The alert is shown when the returned boss id is nonzero and isClear
    /// is "N". Every path except an API error ends in _Tutorial_GoWorldMap.
    /// </summary>
    public void ShowIntrusionAlert()
    {
        if (intrusionAlert != null)
        {
            UdIntrusion intrusion = DataManager.instance.UdIntrusionInfo;
            UdUser user = DataManager.instance.UdUserInfo;

            // 보스 몬스터가 침공 중이지 않고 침공 진행도가 0일 때 Get호출
            if (intrusion.bossId == 0 && EvriViaUIIntrusionButton.GetIntrusionPointProgress(user.intrusionPoint, user.intrusionId) == 0)
            {
                NetworkManager.ListIntrusion(DataManager.instance.UdUserInfo.sNo, (req, res) =>
                {
                    NetworkManager.ListIntrusionResult dat = res.GetData<NetworkManager.ListIntrusionResult>();
                    if (dat.Code.Equals("0"))
                    {
                        if (dat.UdIntrusion.Length > 0)
                        {
                            // Only the first intrusion entry returned is kept. An empty array
                            // resets the stored info to a new default object.
                            DataManager.instance.UdIntrusionInfo = dat.UdIntrusion[0];
                            intrusion = DataManager.instance.UdIntrusionInfo;

                            if (intrusion.bossId != 0 && intrusion.isClear.Equals("N")
                                && intrusionAlert != null)
                            {
                                intrusionAlert.SetActive(true);
                                // Clicking anywhere on the alert hides it again.
                                UIEventListener.Get(intrusionAlert).onClick = go =>
                                {
                                    intrusionAlert.SetActive(false);
                                };

                                // The boss image and name are found by child path under the alert.
                                // If either child is missing, that part is simply left unchanged.
                                var img = intrusionAlert.transform.FindChild("Obj_BossImage/Sprite_ImgBoss");
                                if (img != null)
                                {
                                    var sprite = img.GetComponent<UI2DSprite>();
                                    if (sprite != null)
                                    {
                                        sprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBoss(intrusion.bossId);
                                    }
                                }

                                img = intrusionAlert.transform.FindChild("Obj_BossImage/Label_BossName");
                                if (img != null)
                                {
                                    var label = img.GetComponent<UILabel>();
                                    if (label != null)
                                    {
                                        var gdBoss = DataManager.instance.GdNpcInfo[intrusion.bossId];
                                        label.text = gdBoss.name;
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
                        NetworkManager.APIError(dat.Code, string.Empty);
                    }
                });
            }
            else
            {
                _Tutorial_GoWorldMap();
            }
        }
        else
        {
            _Tutorial_GoWorldMap();
        }
    }

    /// <summary>
    /// Chooses a tutorial scenario only after a Quest win: tutorial status 15 or 17, or quest 10106
    /// while its conditional tutorial is still incomplete. The scenario starts with the skip button
    /// disabled. The method changes no scene itself.
    /// </summary>
    private void _Tutorial_GoWorldMap()
    {
        // 튜토리얼
        if (_win && Global.gameMode == GameMode.Quest)
        {
            string scenario = null;

            if (DataManager.instance.UdUserInfo.statusTutorial == 15)
            {
                // 1-1 에픽 퀘스트
                scenario = "tutorial_10_battle_10102";
            }
            else if (DataManager.instance.UdUserInfo.statusTutorial == 17)
            {
                // 1-3 보스
                scenario = "tutorial_10_battle_10103";
            }
            // 1-6 에픽 퀘스트
            else if (Global.GetModeStageID(GameMode.Quest) == 10106 && !DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6))
            {
                scenario = "tutorial_10_battle_10106";
            }

            if (!string.IsNullOrEmpty(scenario))
            {
                EvriViaScenarioUI.Show(scenario,
                load =>
                {
                    EvriViaUIManager.Inst.HideLoadingIndicator();
                    EvriViaScenarioUI.current.disablesSkipButton = true;
                },
                end =>
                {
                });
            }
        }
    }



    /// <summary>
    /// After 1.5 seconds, calls StageRetry, which keeps its own guards, and then asks the server to
    /// start the same quest with the current party.
    /// </summary>
    private IEnumerator _AutoQuestRepeat()
    {
        yield return new WaitForSeconds(1.5f);
        StageRetry();

        if (Global.gameMode == GameMode.Quest)
        {
            NetworkManager.StartQuest(DataManager.instance.UdUserInfo.sNo, _stageIdx, EvriViaUserSettings.partyNumber, string.Empty, 0, 0, _StartQuestResponse);
        }
    }

    /// <summary>
    /// On code "0", stores the quest UUID, stamina and server time, resets stage variables, and
    /// loads the quest's first battle scene. Code "1032" turns auto-repeat off and goes to the
    /// world map; any other code goes to the API error handler.
    /// </summary>
    private void _StartQuestResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.StartQuestResult dat = res.GetData<NetworkManager.StartQuestResult>();

        if (dat.Code.Equals("0"))
        {
            // UUID
            Global.stageUUID = dat.UdQuestTemporary[0].uuid;

            // 스테미나
            DataManager.instance.UdStaminaInfo = dat.UdStamina;

            // 남은시간 Update
            EvriViaUserPointManager.Init(dat.CurrentDate);

            // 전투시작
            Global.InitStageVariables();
            SceneManager.NextScene(DataManager.instance.GdQuestInfo[_stageIdx].battleStage1, "Loading", null, null, GameMode.Quest);
        }
        else if (dat.Code.Equals("1032"))
        {
            Global.autoQuestRepeat = false;
            GoWorldMap();
        }
        else
        {
            NetworkManager.APIError(dat.Code, string.Empty);
        }
    }

    /// <summary>
    /// Clearing ResultCleared keeps a later Set from reusing this battle's rank and level-up data.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        Global.ResultCleared = null;
        if (_progressBarSfx != null)
        {
            SoundManager.StopSFXObject(_progressBarSfx);
            _progressBarSfx = null;
        }
    }

    /// <summary>
    /// Each party slot that exists, is nonzero and maps to a unit with a nonzero unitSeq activates
    /// the matching icon; every other slot's icon is hidden. On a win, the unit's level-up entry is
    /// matched by unitSeq.
    /// </summary>
    private void _ShowResultHeroIcons()
    {
        var party = EvriViaUserSettings.GetParty(Global.partyNumber);

        // The whole result sequence counts as finished when the first hero icon completes.
        heroIcon[0].onComplete = () =>
        {
            if(onEnd != null)
                onEnd();

            _isAnimationEnd = true;

            var target = _win ? buttonPanelWin : buttonePanelLose;

            if (target != null)
            {
                Go.to(target, 1, new GoTweenConfig().floatProp("alpha", 1));
            }

        };

        for (int i = 0; i < heroIcon.Length; ++i)
        {
            if ((party.Length - 1 >= i) && (party[i] != 0))
            {
                var udUnit = DataManager.instance.GetUdUnit(party[i]);
                long unitSeq = udUnit.unitSeq;

                if (unitSeq == 0)
                {
                    continue;
                }

                var heroExpIcon = heroIcon[i];
                heroExpIcon.gameObject.SetActive(true);

                UdUnitLevelUp unit = new UdUnitLevelUp();

                if (_win && Global.ResultCleared != null && Global.ResultCleared.UnitLevelUp != null)
                {
                    for(int j =0; j< Global.ResultCleared.UnitLevelUp.Length; ++j)
                    {
                        if (Global.ResultCleared.UnitLevelUp[j].unitSeq == unitSeq)
                        {
                            unit = Global.ResultCleared.UnitLevelUp[j];
                            break;
                        }
                    }
                }

                // A unit with no level-up entry gets its current level and equal previous and
                // current EXP, so its icon shows no gain.
                if(unit.unitLevel == 0)
                {
                    unit.unitSeq = unitSeq;
                    unit.unitLevel = udUnit.unitLevel;
                    unit.unitExp = unit.unitPrevExp = udUnit.unitExp;
                }

                heroExpIcon.Set(unit, true);
            }
            else
            {
                heroIcon[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Tutorial status values 16 and 18 block retry, next stage, damage info and town.
    /// </summary>
    private bool _PreventsActionWhileTutorial()
    {
        if (DataManager.instance.UdUserInfo.statusTutorial == 16
            || DataManager.instance.UdUserInfo.statusTutorial == 18)
            return true;

        return false;
    }

    // 다음 스테이지로 이동
    public void GoNextStage()
    {
        // Works only in Quest or Raid mode, and only when the current quest has a next entry with
        // a nonzero id. It then hides this screen, resets time scale to 1, and opens the top bar
        // plus the sub-stage popup for the next quest.
        if (!_isAnimationEnd)
            return;

        if (_PreventsActionWhileTutorial())
        {
            return;
        }

        if (EvriViaController.sharedInstance == null)
        {
            return;
        }

        SoundManager.PlaySFX("Click");

        if (Global.gameMode == GameMode.Quest || Global.gameMode == GameMode.Raid)
        {
            GdQuest quest = DataManager.instance.GdQuestInfo[_stageIdx];
            GdQuest nextQuest = DataManager.instance.GdQuestInfo[quest.questNext];
            if (nextQuest.id == 0)
            {
                if (Global.useDebugLog)
                {
                    Debug.LogError(string.Format("There's no next quest of quest ({0}).", quest.id));
                }
                return;
            }

            SetActive(false);
            Time.timeScale = 1f;

            EvriViaUI ui = null;
            // 상단 퀘스트 씬 노출
            ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.CommonTopAdventure);
            var common = (ui as EvriViaCommonTopUI);
            common.ActiveMail(false);
            // 서브스테이지 정보 팝업 노출
            ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.SubStageInfo);
            _subStageInfo = (EvriViaSubStageInfo)ui;
            _subStageInfo.StageID = nextQuest.stageId.ToString();
            _subStageInfo.SubStageIdx = nextQuest.id.ToString();
            _subStageInfo.ShowSubPanel(EvriViaSubStageInfo.STATE.Quest);
            // Each call adds these handlers to the newly shown popup. _OnSubStageClose removes its
            // onHide subscription when it runs.
            _subStageInfo.OnSubStageInfoClose += _OnSubStageInfoClose;
            _subStageInfo.onHide += _OnSubStageClose;
        }
    }

    private void _OnSubStageInfoClose()
    {
        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.CommonTopAdventure);
    }

    // 월드맵으로 이동
    public void GoWorldMap()
    {
        // Loads the World scene, then sets the UI state the world scene opens in, chosen by game
        // mode. In Quest mode, the boss-clear flag picks the world map or the quest sub-stage and
        // is then reset.
        if (!_isAnimationEnd)
            return;

        if (EvriViaController.sharedInstance == null)
        {
            return;
        }

        SoundManager.PlaySFX("Click");

        Time.timeScale = 1f;

        SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
        
        if (Global.gameMode == GameMode.Quest)
        {
            if (Global.ClearBoss)
            {
                Global.mainUIState = MainUIState.SubStageWorldMap;
            } else
            {
                Global.mainUIState = MainUIState.SubStageQuest;
            }
            Global.ClearBoss = false;
        }
        else if (Global.gameMode == GameMode.Daily)
        {
            Global.mainUIState = MainUIState.SubStageDaily;
        }
        else if (Global.gameMode == GameMode.Dimension)
        {
            Global.mainUIState = MainUIState.SubStageDimension;
        }
        else if (Global.gameMode == GameMode.Raid)
        {
            Global.mainUIState = MainUIState.SubStageRaid;
        }
        else if (Global.gameMode == GameMode.EventDungeon)
        {
            Global.mainUIState = MainUIState.EventDungeon;
        }
        else
        {
            Global.mainUIState = MainUIState.None;
        }
    }

    // 다시하기
    public void StageRetry()
    {
        // Opens the sub-stage popup for the same quest. This screen is hidden only once the popup
        // has loaded asynchronously, and the game mode is set back to Quest at that point.
        if (!_isAnimationEnd)
            return;
        if (_PreventsActionWhileTutorial())
            return;
        if (EvriViaController.sharedInstance == null)
            return;

        SoundManager.PlaySFX("Click");

        EvriViaUI ui = null;
        ui = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.CommonTopAdventure);
        var common = (ui as EvriViaCommonTopUI);
        common.ActiveMail(false);

        EvriViaUIManager.Inst.ShowLoadingIndicator();

        EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.SubStageInfo, (evriviaUI) => {
            SetActive(false);
            EvriViaUIManager.Inst.HideLoadingIndicator();
            Global.SetGameMode(GameMode.Quest);
            _subStageInfo = (EvriViaSubStageInfo)evriviaUI;
            _subStageInfo.StageID = DataManager.instance.GdQuestInfo[_stageIdx].stageId.ToString();
            _subStageInfo.SubStageIdx = _stageIdx.ToString();
            _subStageInfo.ShowSubPanel(EvriViaSubStageInfo.STATE.Quest);
            _subStageInfo.OnSubStageInfoClose += _OnSubStageInfoClose;
            _subStageInfo.onHide += _OnSubStageClose;
        });
    }

    /// <summary>
    /// Unsubscribes first so that one hide re-shows this screen only once.
    /// </summary>
    private void _OnSubStageClose()
    {
        _subStageInfo.onHide -= _OnSubStageClose;
        SetActive(true);
    }

    /// <summary>
    /// 데미지 보기
    /// </summary>
    public void ShowDamageInfo()
    {
        // Waits for the result animation to end and is blocked in the same tutorial states as the
        // other buttons.
        if (!_isAnimationEnd)
            return;

        if (_PreventsActionWhileTutorial())
            return;

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Battle_DamageInfo);
    }

    /// <summary>
    /// Plays the click sound and shows a fade popup with localized text "1005".
    /// </summary>
    public void UnfinishedFunction()
    {
        if (EvriViaController.sharedInstance == null)
        {
            return;
        }

        SoundManager.PlaySFX("Click");

        EvriViaUIManager.Inst.ShowFadePopup(LocalizationManager.GT_Etc("1005"));
    }

    // 다시하기(Continue)
    public void StageContinue()
    {
        // Asks for confirmation with the diamond cost filled into localized message "1087".
        // _ContinuePlay runs only on OK.
        if (!_isAnimationEnd)
            return;
        if (EvriViaController.sharedInstance == null)
            return;

        SoundManager.PlaySFX("Click");

        var cost = Global.ContinueDia;

        var info = EvriViaUIPopup.Info.TwoButtonDefault;
        info.message = string.Format(LocalizationManager.GT_Etc("1087"), cost);
        info.okHandler = resPopup => {

            _ContinuePlay();
        };
        EvriViaUIManager.Inst.ShowPopup(info);
    }

    // 마을로 이동
    public void GoTown()
    {
        // Loads the Town scene and clears the main UI state.
        if (!_isAnimationEnd)
            return;
        if (_PreventsActionWhileTutorial())
            return;

        SoundManager.PlaySFX("Click");

        Time.timeScale = 1f;

        SceneManager.NextScene("Town", "Loading", null, null, Global.gameMode);
        Global.mainUIState = MainUIState.None;
    }

    // 다시하기(Continue) 진행
    private void _ContinuePlay()
    {
        // In Quest mode the server must accept the continue first. On "0" it updates the user and
        // stamina, hides the result, regenerates party units, resumes play and restarts the level
        // sound. On "1016" it shows a localized popup, and any other code goes to the API error
        // handler. Other modes resume locally with no request.
        if (Global.gameMode == GameMode.Quest)
        {
            // 다시하기 전투 갯수 차감
            NetworkManager.ContinueQuest(DataManager.instance.UdUserInfo.sNo, _stageIdx, Global.stageUUID, (req, res) =>
            {
                NetworkManager.ContinueQuestResult dat = res.GetData<NetworkManager.ContinueQuestResult>();
                if (dat.Code.Equals("0"))
                {
                    DataManager.instance.UdUserInfo = dat.UdUser;
                    EvriViaCommonTopUI commonTop = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
                    if (commonTop != null)
                    {
                        commonTop.RefreshStamina();
                    }

                    EvriViaController.sharedInstance.battleUIManager.HideBattleResult();

                    List<EvriViaUnit> units = EvriViaController.sharedInstance.playManager.myParty.members;
                    foreach (EvriViaUnit unit in units)
                    {
                        unit.Regen();
                    }

                    EvriViaController.sharedInstance.playManager.Continue();
                    EvriViaController.sharedInstance.battleUIManager.Show();
                    SoundManager.PlayConnection("LevelScene", false, 0);
                }
                else if (dat.Code.Equals("1016"))
                {
                    EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("1015"));
                }
                else
                {
                    NetworkManager.APIError(dat.Code, string.Empty);
                }
            });
        }
        else
        {
            EvriViaController.sharedInstance.battleUIManager.HideBattleResult();
            EvriViaController.sharedInstance.battleUIManager.Show();
            EvriViaController.sharedInstance.playManager.Continue();

            List<EvriViaUnit> units = EvriViaController.sharedInstance.playManager.myParty.members;
            foreach (EvriViaUnit unit in units)
            {
                unit.Regen();
            }
        }
    }

    // 침공으로 이동
    public void GoIntrude()
    {
        // Unlike the other navigation handlers, this one does not wait for the result animation.
        // The Intrude UI state is set only in Quest mode.
        if (EvriViaController.sharedInstance == null)
        {
            return;
        }

        SoundManager.PlaySFX("Click");
        Time.timeScale = 1f;

        SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);

        if (Global.gameMode == GameMode.Quest)
        {
            Global.mainUIState = MainUIState.Intrude;
        }
    }
}
