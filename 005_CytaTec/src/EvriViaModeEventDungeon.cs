/*
 * Runs one event-dungeon stage as a series of rounds on top of the EvriViaMode base. Init reads
 * the stage's quest and scenario-setting records, creates the party on round 1 and the round's
 * monster group, starts the round's entry action, and launches a coroutine that checks round state
 * every frame. When a round before the last is cleared, NextRound is called; the move-to-next
 * hooks may play a round-end scenario, then increment currentRound and reset the controller. On
 * the last round, Win or Lose sends a cleared or failed request to the server. A success response
 * refreshes local user data, a "1053" code offers two retry prompts, and any other code logs the
 * user out to the Main scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaModeEventDungeon : EvriViaMode
{
	/// <summary>
	/// Quest record for the current stage id, set in Init; the round count, per-round monster
	/// groups, wave data and sub-quest ids are read from it.
	/// </summary>
	public GdQuest gdQuest { get; private set; }
	/// <summary>
	/// Scenario names and NPC ids keyed by the same stage id; the round fields r1/r2/r3 are picked
	/// by currentRound, so a round above 3 matches none of them.
	/// </summary>
	public GdScenarioSetting gdScenarioSetting { get; private set; }
	
	/// <summary>
	/// Set in _OnMoveToBattleFieldStart and read in _OnMoveToBattleFieldEnd; null or empty means
	/// the battle starts without a scenario.
	/// </summary>
	private string _roundStartScenario;
	/// <summary>
	/// Counts consecutive "1053" responses and returns to 0 on any success code; when it reaches 3,
	/// the retry popup gives way to the sync-failed logout.
	/// </summary>
	private int _error1053RetryCount;

	/// <summary>
	/// Reads currentRound from gamePlayManager, so the round must be set before this runs. Hero
	/// creation, sub-quest setup and the unit-die subscription happen only on round 1, so running
	/// Init again for a later round does not add heroes or handlers a second time.
	/// </summary>
	public override void Init()
	{
		base.Init();

		// A stage id below 1, such as an unset 0, is replaced by 1 before it is used as a
		// dictionary key.
		if (Global.GetModeStageID(GameMode.EventDungeon) < 1)
			Global.SetModeStageID(GameMode.EventDungeon, 1, 1);

		stageId = Global.GetModeStageID(GameMode.EventDungeon);

		gdQuest = DataManager.instance.GdQuestInfo[stageId];
		gdScenarioSetting = DataManager.instance.GdScenarioSettingInfo[stageId];

		gamePlayManager.totalRound = gdQuest.round;
		// Only the last round is the boss round: with gdQuest.round = 3, only round 3 sets
		// isBossRound, which _CreateEnemy uses to choose spawn placement.
		gamePlayManager.isBossRound = (gamePlayManager.currentRound == gdQuest.round);

		if (gamePlayManager.currentRound == 1)
			_CreateHero();

		// A group id of 0, or a round above 3, skips enemy creation and leaves otherParty as it
		// is.
		if (gamePlayManager.currentRound == 1 && gdQuest.monsterGroup1 > 0)
			_CreateEnemy(gdQuest, gamePlayManager.currentRound);
		else if (gamePlayManager.currentRound == 2 && gdQuest.monsterGroup2 > 0)
			_CreateEnemy(gdQuest, gamePlayManager.currentRound);
		else if (gamePlayManager.currentRound == 3 && gdQuest.monsterGroup3 > 0)
			_CreateEnemy(gdQuest, gamePlayManager.currentRound);

		// go to round "1" (start action), "2" (standby), or boss stage
		_StartRound();

		// Starts the per-frame check that decides between loss, next round and final result.
		StartRoundCheck();

		gameBattleUIManager.InitUnitStateHUD();

		// Subscribing only on round 1 pairs with the single unsubscribe in OnDestroy; subscribing
		// every round would run _OnUnitDie several times for one death.
		if (gamePlayManager.currentRound == 1)
		{
			gameController.questManager.SetSubQuest(stageId);
			gameController.onUnitDie += _OnUnitDie;
		}
	}

	public override void StartRoundCheck()
	{
		StartCoroutine(_CheckRoundState());
	}

	public override void Win()
	{
		base.Win();
		_ClearedEventDungeontRequest();
	}

	public override void Lose()
	{
		base.Lose();
		_FailedQuestRequest();
	}

	public override void Reset()
	{
		StartCoroutine(_ResetRound());
	}

	public override void TimeOver()
	{
		if (Global.useDebugLog)
			Debug.Log("TimeOver");
	}

	/// <summary>
	/// Removes the round-1 subscription; the null check covers teardown after the controller is
	/// gone.
	/// </summary>
	public void OnDestroy()
	{
		if (gameController != null)
			gameController.onUnitDie -= _OnUnitDie;
	}

	#region Init
	private void _CreateHero()
	{
		// make Hero

		// My Party - Party
		// 小隊のユニットを出す。
		long[] partyUnits = null;
		// Party slots hold unit serial numbers, and 0 marks an empty slot.
		partyUnits = EvriViaUserSettings.GetParty(Global.partyNumber);

		for (int i = 0; i < partyUnits.Length; i++)
		{
			long sno = partyUnits[i];
			if (sno == 0) continue;

            
			UdUnit udUnit = DataManager.instance.GetUdUnit(sno);
			// A unit that fails to build (null) is not added, and heroCount is read from
			// myParty.Count after the loop, so it counts only the units actually added.
			EvriViaUnit unit = EvriViaObjectMaker.MakeHeroUnit(udUnit, null);
			if (unit != null)
			{
				unit.onDie += OnHeroUnitDie;
				unit.onRevive += OnHeroUnitRevive;
				AddUnit(unit, EvriViaParty.Type.My);
			}
		}
		// The buff calculation receives the whole slot array, empty slots included, alongside the
		// created members.
		AddFormationBuffs(partyUnits, myParty.members);
		gamePlayManager.heroCount = myParty.Count;
		gamePlayManager.heroDeadCount = 0;
	}

	private void _CreateEnemy(GdQuest quest, int round)
	{
		// Removes the previous round's enemies, so otherParty holds only this round's group.
		otherParty.RemoveAllUnits();
		
		// make Enemies
		int NPC_Group_id = ((round == 1) ? quest.monsterGroup1 : ((round == 2) ? quest.monsterGroup2 : ((round == 3) ? quest.monsterGroup3 : 0)));
		GdMonsterGroup monsterGroup = DataManager.instance.GdMonsterGroupInfo[NPC_Group_id];

		List<GdNpc> gdNpcList = new List<GdNpc>();
		// NPCs come first and gimmicks after them. Gimmick slots depend on this order: with 4 NPCs
		// and 2 gimmicks, i = 5 becomes gimmick slot 5 - 4 = 1.
		gdNpcList.AddRange(monsterGroup.gdNpcList);
		gdNpcList.AddRange(monsterGroup.gimmickList);

		int count = gdNpcList.Count;
		int aliveCount = 0;
		// The arrays are reused across rounds and reallocated only when the unit count changes.
		if (_enemyPositions == null || _enemyPositions.Length != count)
			_enemyPositions = new Vector3[count];
		if (_enemyScales == null || _enemyScales.Length != count)
			_enemyScales = new Vector3[count];

		Vector3 towardPosition = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);
		int bodyDropPosition = -1;
		// Only on the final round does one random index get the Body drop; with count 5, the int
		// Range yields 0 to 4 because its maximum is exclusive.
		if (quest.round == round)
			bodyDropPosition = UnityEngine.Random.Range(0, count);
		
		if (gameController.waveManager != null) 
		{
			GdMonsterWave set = quest.GetMonsterWave(round);
			// The group level is added to the wave's appearMonsterLevel before the wave manager
			// receives it.
			set.appearMonsterLevel += monsterGroup.level;
			gameController.waveManager.Set(set);
		}
		
		for (int i = 0; i < count; i++)
		{
			GdNpc npc = gdNpcList[i];
			// An id of 0 is logged and skipped, and its position and scale slots are left
			// unfilled.
			if (npc.id == 0)
			{
				Debug.LogError(string.Format("Adventure - Failed to create NPC idx ({0}, {1})", i, npc.id));
				continue;
			}

			EvriViaUnit unit = EvriViaObjectMaker.MakeNPCUnit(npc, monsterGroup.level, null);
			if (unit == null)
				continue;

			var isBossOrNamed = (unit.npcType == CytaTec.NPCType.Boss
			                    || unit.npcType == CytaTec.NPCType.Named
			                    || unit.npcType == CytaTec.NPCType.Raid);

			if (bodyDropPosition == i)
				unit.dropType = CytaTec.MonsterDropType.Body;
			else
				unit.dropType = CytaTec.MonsterDropType.ExpItem;

			unit.Regen(unit.totalHP);

			// Gimmicks get no die or revive handlers and are left out of aliveCount, so they never
			// count toward enemyCount.
			if (unit.npcType != CytaTec.NPCType.Gimmick)
			{
				unit.onDie += OnEnemyUnitDie;
				unit.onRevive += OnEnemyUnitRevive;
			}

			#region calculate enemy position
			// warp to position
			Vector3 position = Vector3.zero;
			if (npc.npcType == (int)CytaTec.NPCType.Gimmick)
			{
				int gimmickFormationID = monsterGroup.GetGimmickFormationId(i-monsterGroup.gdNpcList.Count);
				position = gameStageManager.GetGimmickPosition(gimmickFormationID);
			}
			else
			{
				int index = monsterGroup.npcFormation;
				position = gameStageManager.GetEnemyPosition(index, i);
			}
			float scale = npc.objScale;
			
			// Two object names override placement: the exact-named model is lowered to y -10.6
			// with scale 0.7, and any name containing "Agnios" gets attackRangeOffset 6.5.
			if (npc.objName.Equals("BDb31_Khan"))
			{
				position.y = -10.6f;
				scale = 0.7f;
			}
			else if (npc.objName.Contains("Agnios"))
			{
				unit.attackRangeOffset = 6.5f;
			}

			_enemyPositions[i] = position + new Vector3(0.0f, 0.1f, 0.0f);
			// A negative objScale flips only the x axis: -1 gives (-1, 1, 1), because y and z use
			// -scale.
			if (scale < 0) _enemyScales[i] = new Vector3(scale, -scale, -scale);
			else _enemyScales[i] = new Vector3(scale, scale, scale);

			// On the boss round the computed positions and scales are stored but not applied here.
			// Boss, Named and Raid units start at bossAppearPosition, and all other units start at
			// x 1000.
			if (gamePlayManager.isBossRound)
			{
				if (isBossOrNamed)
				{
					// NPCs on boss stages appear from behind of the enemy party.
					unit.cachedTransform.position = gameStageManager.bossAppearPosition.position;
					unit.cachedTransform.rotation = gameStageManager.bossAppearPosition.rotation;
				}
				else
				{
					// other mobs are placed off the field when spawned.
					unit.cachedTransform.position = new Vector3(1000f, 0f, 0f);

					// The waypoint is flattened to the unit's own height, so LookRotation turns
					// the unit only around the vertical axis.
					Vector3 toward = new Vector3(towardPosition.x, unit.cachedTransform.position.y, towardPosition.z) - unit.cachedTransform.position;
					toward.Normalize();
					unit.cachedTransform.rotation = Quaternion.LookRotation(toward);
				}
			}
			else
			{
				unit.cachedTransform.position = _enemyPositions[i];

				Vector3 toward = new Vector3(towardPosition.x, unit.cachedTransform.position.y, towardPosition.z) - unit.cachedTransform.position;
				toward.Normalize();
				unit.cachedTransform.rotation = Quaternion.LookRotation(toward);

				// set scale
				unit.cachedTransform.localScale = _enemyScales[i];
			}

			#endregion

			AddUnit(unit, EvriViaParty.Type.Other);
			if (unit.npcType != CytaTec.NPCType.Gimmick)
				++aliveCount;
		}

		gamePlayManager.enemyCount = aliveCount;
		gamePlayManager.enemyDeadCount = 0;
	}
	#endregion

	#region Game Progress
	private IEnumerator _CheckRoundState()
	{
		while (true)
		{
			// The hero wipe is tested first, so a frame where both sides are gone counts as a
			// loss.
			if (gamePlayManager.GetAliveHeroCount() == 0)
			{
				EndRound();
				Lose();
				break;
			}

			if (gamePlayManager.CheckRoundClearCondition())
			{
				// While still in battle, heroes stop and remaining enemies die. Before the last
				// round the loop ends with NextRound. On the last round it only clears inBattle,
				// so the following frames take the final-result branch below.
				if (gamePlayManager.inBattle)
				{
					foreach (EvriViaUnit unit in myParty)
						unit.Stop();

					foreach (EvriViaUnit unit in otherParty)
						unit.Die();

					if (gamePlayManager.currentRound < gamePlayManager.totalRound)
					{
						EndRound();
						NextRound();
						break;
					}
					else
					{
						gamePlayManager.inBattle = false;		
					}
				}
				else if (gamePlayManager.currentRound == gamePlayManager.totalRound)
				{
					if (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript)
						EvriViaScenarioUI.current.Hide();
					
					// The final result waits, frame by frame, for any slow effect to finish; alive
					// heroes are counted again because they can die during that wait.
					if (!gamePlayManager.isRunningSlowEffect)
					{
						EndRound();

						if (gamePlayManager.GetAliveHeroCount() <= 0)
							Lose();
						else
							Win();
						break;
					}	
				}
			}

			yield return null;
		}
	}

	private void _StartRound()
	{
		StartRound();
		
		// The last round always plays the boss action, even when totalRound is 1. Otherwise round
		// 1 plays the stage entry and later rounds move straight to the battlefield. Both entry
		// actions continue into MoveToBattleFieldActionStart through the overrides below.
		if (gamePlayManager.currentRound == gamePlayManager.totalRound)
		{
			BossStageActionStart();
		}
		else
		{
			if (gamePlayManager.currentRound == 1)
			{
				StageEnterActionStart();
			}
			else
			{
				MoveToBattleFieldActionStart();
			}
		}
	}

	/// <summary>
	/// Waits half a second after ResetRound and then runs Init again for the unchanged
	/// currentRound.
	/// </summary>
	private IEnumerator _ResetRound()
	{
		ResetRound();

		yield return new WaitForSeconds(0.5f);

		Init();
	}

	private IEnumerator _BattleStartDelayed()
	{
		yield return new WaitForSeconds(0.33f);
		_BattleStart();
	}

	private void _BattleStart()
	{
		_ShowGameBattleUIManager();
		gameBattleUIManager.ShowBattleStart();
		BattleStart();
	}

	private void _ShowGameBattleUIManager()
	{
		if (gameBattleUIManager != null)
		{
			if (otherParty.Count > 0)
				gameBattleUIManager.ShowUnitTopHUD(otherParty[0]);
			gameBattleUIManager.Show();
		}
	}
	#endregion

	#region Win
	/// <summary>
	/// When scenarios are on and an end story is set, base.ResultWin runs from the load-failure
	/// callback or the completion callback, so a scenario that loads delays the result until it
	/// ends.
	/// </summary>
	protected override void ResultWin()
	{
		string scenarioName = gdScenarioSetting.endStory;
		if (Global.scenarioOn && string.IsNullOrEmpty(scenarioName) == false)
		{
			EvriViaScenarioUI.Show(scenarioName,
				(bool load) =>
				{
					if (load == false)
					{
						// failed to load scenario
						Debug.LogError(string.Format("Failed to load scenario \"{0}\".", scenarioName));
						base.ResultWin();
					}
				},
				(bool complete) => base.ResultWin());
		}
		else
		{
			base.ResultWin();
		}
	}

	private void _ClearedEventDungeontRequest()
	{
		gamePlayManager.GameOver();
		gameController.OnGameClear(true);

		string subResult = gameController.questManager.GetSubStageResultString();
		// For tutorial status 15 and a quest never cleared, the sub-stage results are replaced by
		// the quest's three sub-quest ids; ids 11, 12 and 13 give "11,12,13".
		if (DataManager.instance.UdUserInfo.statusTutorial == 15) {
			UdQuest udQuest = DataManager.instance.GetUdQuest(gdQuest.id);
			if (udQuest.clearCount == 0) {
				subResult = string.Format("{0},{1},{2}", gdQuest.subQuestId01, gdQuest.subQuestId02, gdQuest.subQuestId03);
			}
		}

		NetworkManager.ClearedEventDungeon(DataManager.instance.UdUserInfo.sNo, DataManager.instance.GdQuestInfo[stageId].stageId, stageId, Global.stageUUID, subResult, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, _ClearedEventDungeonResponse);
	}

	private void _ClearedEventDungeonResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ClearedEventDungeonResult data = res.GetData<NetworkManager.ClearedEventDungeonResult>();

		// Response codes are compared as strings. "0" applies the server data, "1053" goes to the
		// retry path, and anything else goes to the logout path.
		if (data.Code.Equals("0"))	//SUCCEEDED
		{
			_error1053RetryCount = 0;

			// update user data
			DataManager.instance.UdUserInfo = data.UdUser;
			// Stamina is replaced only when the response reports a rankUp above 0.
			if (data.UserRankUp.rankUp > 0)
				DataManager.instance.UdStaminaInfo = data.UdStamina;
			DataManager.instance.UpdateUdUnitInfo(data.UdUnit, false);
			DataManager.instance.UpdateUdItemInfo(data.UdItem, false);
			DataManager.instance.UpdateUdEquipInfo(data.UdEquip, false);
			DataManager.instance.UpdateUdScrollInfo(data.UdScroll);
			DataManager.instance.UpdateUdEventDungeonInfo(data.UdEventDungeon);
			DataManager.instance.UpdateUdQuestSubInfo(data.UdQuestSub);

			// The top bar may be either of two UI kinds; whichever one exists is refreshed.
			EvriViaCommonTopUI common = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
			if (common == null)
				common = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
			if (common != null)
				common.Refresh();

			// A null SendMail counts as "N".
			if ((data.SendMail ?? "N").Equals("Y"))
				Global.NewMail = true;

			// move to complete reward UI
			Global.ResultCleared = data;
			EvriViaUIMissionCleared.CheckNewMission(data.MissionClearList);

			// The reward popup is shown before ResultWin, so any end-story scenario starts with
			// the popup already open.
			var inst = (EvriViaPopupCompleteReward)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Popup_CompleteReward);
			inst.Set(data.storyReward, data.completeReward, gdQuest.questName);
			
			ResultWin();
		}
		else if (data.Code.Equals("1053"))
		{
			_ProcessErrorCode1053(true);
		}
		else
		{
			_ProcessDataSyncFailed(data.Code);
		}
	}

	private void _FailedQuestRequest()
	{
		gamePlayManager.GameOver();
		NetworkManager.FailedEventDungeon(DataManager.instance.UdUserInfo.sNo, stageId, Global.stageUUID, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, _FailedEventDungeonResponse);
	}

	private void _FailedEventDungeonResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.FailedEventDungeonResult data = res.GetData<NetworkManager.FailedEventDungeonResult>();

		if (data.Code.Equals("0"))	//SUCCEEDED
		{
			_error1053RetryCount = 0;

			// update user data
			DataManager.instance.UdUserInfo = data.UdUser;

			// A failed run clears the stored clear result and keeps the server's ContinueDia; kill
			// counts are reset before ResultFail.
			Global.ResultCleared = null;
			Global.ContinueDia = data.ContinueDia;

			EvriViaCommonTopUI common = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
			if (common == null)
				common = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
			if (common != null)
				common.Refresh();

			EvriViaStatisticsManager.ClearMonsterKillCount();
			ResultFail();
		}
		else if (data.Code.Equals("1053"))
		{
			_ProcessErrorCode1053(false);
		}
		else
		{
			_ProcessDataSyncFailed(data.Code);
		}
	}


	/// <summary>
	/// isWin chooses which request is resent. The popup's OK and cancel handlers both resend, so
	/// each prompt leads to another request.
	/// </summary>
	private void _ProcessErrorCode1053(bool isWin)
	{
		_error1053RetryCount++;
		
		//Retry
		if (_error1053RetryCount < 3) {
			string subQuestResult = gameController.questManager.GetSubStageResultString();

			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;
			info.message = LocalizationManager.GT_Etc("battle_error_result_data_sync");
			info.okTitle = LocalizationManager.GT_Etc("retry");
			info.okHandler = info.cancelHandler = (EvriViaUIPopup.Result popupRes) =>
			{
				if (isWin) {
					NetworkManager.ClearedEventDungeon(DataManager.instance.UdUserInfo.sNo, DataManager.instance.GdQuestInfo[stageId].stageId, stageId, Global.stageUUID, subQuestResult, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, _ClearedEventDungeonResponse);
				} else {
					NetworkManager.FailedEventDungeon(DataManager.instance.UdUserInfo.sNo, stageId, Global.stageUUID, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, _FailedEventDungeonResponse);
				}
			};

			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else
		{
			_ProcessDataSyncFailed("1053");
		}
	}

	/// <summary>
	/// Clears chat and the login flags, then shows an error popup whose confirm logs out and loads
	/// the Main scene in Quest mode.
	/// </summary>
	private void _ProcessDataSyncFailed(string errorCode)
	{
		EvriViaChatManager.Cleanup(true);
		Global.LoginCheck = false;
		Global.RisemaraCheck = false;

		// Looks up the text under the key error_code_<code>; when that text is empty,
		// "CODE:<code>" is shown instead.
		string errorMsg = LocalizationManager.GT_Etc(string.Format("error_code_{0}", errorCode), true);
		if (string.IsNullOrEmpty(errorMsg))
			errorMsg = string.Format("CODE:{0}", errorCode);

		string popupMessage = string.Format("{0}\n\n({1})", LocalizationManager.GT_Etc("battle_error_result_data_sync2"), errorMsg);
		NetworkManager.APIError(string.Empty, popupMessage, () => {
			EvriViaUIManager.Inst.ShowLoadingIndicator();
			EvriViaLoginManager.RENRELIALogout(false, () => {
				EvriViaUIManager.Inst.HideLoadingIndicator();
				SceneManager.NextScene("Main", "Main", null, null, GameMode.Quest);
			});
		});
	}
	
	#endregion

	#region NPC Die Scenario
	/// <summary>
	/// Plays a round's NPC-death scenario when the configured NPC has no living copy left in
	/// otherParty; an infoId of 0 is ignored.
	/// </summary>
	private void _CheckNPCDieScenario(int infoId)
	{
		if (infoId == 0)
			return;
		
		// get npc id
		int npcId = 0;
		string npcDeadScenario = null;
		if (gamePlayManager.currentRound == 1)
		{
			npcId = gdScenarioSetting.r1NpcId;
			npcDeadScenario = gdScenarioSetting.r1NpcDead;
		}
		else if (gamePlayManager.currentRound == 2)
		{
			npcId = gdScenarioSetting.r2NpcId;
			npcDeadScenario = gdScenarioSetting.r2NpcDead;
		}
		else if (gamePlayManager.currentRound == 3)
		{
			npcId = gdScenarioSetting.r3NpcId;
			npcDeadScenario = gdScenarioSetting.r3NpcDead;
		}
		
		// check id
		if (npcId == 0 || string.IsNullOrEmpty(npcDeadScenario) || npcId != infoId)
			return;
		
		// check alive
		int aliveCount = 0;
		// Enemies sharing the infoId all have to be dead, so a group of the same NPC triggers the
		// scenario only at zero alive.
		for (int i = 0; i < otherParty.Count; ++i)
		{
			if (otherParty[i].infoId == infoId && otherParty[i].isAlive)
				++aliveCount;
		}
		
		// die scenario
		if (aliveCount == 0)
		{
			// Before the scenario, the drag ends, touches are ignored, play pauses and the battle
			// UI hides. Both callbacks restore play and inBattle, but the UI returns only while
			// enemies are alive.
			gamePlayManager.EndDrag(true);
			gamePlayManager.ignoresAnyDragsOnTouch = true;
			gamePlayManager.Pause();
			gamePlayManager.inBattle = false;
			gameBattleUIManager.Hide();
			
			EvriViaScenarioUI.Show(npcDeadScenario, 
				(bool load) => {
					if (load == false)
					{
						// failed to load scenario
						Debug.LogError(string.Format("Failed to load scenario \"{0}\".", npcDeadScenario));
						
						gamePlayManager.inBattle = true;
						gamePlayManager.Play();
						if (otherParty.isAlive)
							gameBattleUIManager.Show();
					}
				},
				(bool complete) => {
					gamePlayManager.inBattle = true;
					gamePlayManager.Play();
					if (otherParty.isAlive)
						gameBattleUIManager.Show();
				});
		}
	}

	private void _OnUnitDie(EvriViaUnit me, EvriViaUnit from)
	{
		// Only deaths of enemy-party units are checked, and only with scenarios on.
		if (Global.scenarioOn && me.GetParty(true) == otherParty)
			_CheckNPCDieScenario(me.infoId);
	}
	#endregion

	#region Round Action
	/// <summary>
	/// Both entry actions, stage entry and boss entry, hand over to the move onto the battlefield.
	/// </summary>
	protected override void _OnStageEnterActionEnd()
	{
		base._OnStageEnterActionEnd();
		MoveToBattleFieldActionStart();
	}

	protected override void _OnBossStageActionEnd(bool skip)
	{
		base._OnBossStageActionEnd(skip);
		MoveToBattleFieldActionStart();
	}
	

	/// <summary>
	/// The UI collider stays shown for the move and is hidden in _OnMoveToBattleFieldEnd.
	/// </summary>
	protected override void _OnMoveToBattleFieldStart()
	{
		base._OnMoveToBattleFieldStart();
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider);
		
		
		bool play = Global.scenarioOn;
		if (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript)
			play = false;
		if (play)
		{
			// round start scenario
			if (gamePlayManager.currentRound == 1)
				_roundStartScenario = gdScenarioSetting.r1Start;
			else if (gamePlayManager.currentRound == 2)
				_roundStartScenario = gdScenarioSetting.r2Start;
			else if (gamePlayManager.currentRound == 3)
				_roundStartScenario = gdScenarioSetting.r3Start;
			
			// Only null turns play off here. An empty name keeps play true, so the battle UI is
			// not shown yet, and the IsNullOrEmpty check in _OnMoveToBattleFieldEnd then starts
			// the battle directly.
			play = (_roundStartScenario != null);
		}
		else
		{
			_roundStartScenario = null;
		}

		// Without a scenario the battle UI and the start banner appear as the move begins; with
		// one they wait for _BattleStart.
		if (!play)
		{
			_ShowGameBattleUIManager();
			gameBattleUIManager.ShowBattleStart();
		}
	}
	
	protected override void _OnMoveToBattleFieldEnd()
	{
		base._OnMoveToBattleFieldEnd();
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);
		
		// The loading indicator stays up until the load callback. A failed load starts the battle
		// at once; a finished scenario starts it after 0.33 s, and an unfinished one starts it
		// immediately.
		if (string.IsNullOrEmpty(_roundStartScenario) == false)
		{
			EvriViaUIManager.Inst.ShowLoadingIndicator();
			EvriViaScenarioUI.Show(_roundStartScenario,
				(bool flag) => {
					EvriViaUIManager.Inst.HideLoadingIndicator();
					if (flag == false)
					{
						// failed to open scenario.
						Debug.LogError(string.Format("Failed to open scenario \"{0}\".", _roundStartScenario));
						_BattleStart();
					}
				}, 
				(bool finish) => {
					if (finish)
						StartCoroutine(_BattleStartDelayed());
					else
						_BattleStart();
				});
		}
		else
		{
			_BattleStart();
		}
	}

	protected override void _OnMoveToNextStart()
	{
		base._OnMoveToNextStart();

		gameBattleUIManager.Hide();
	}
	
	protected override IEnumerator _OnMoveToNextWait()
	{
		// Runs the base wait first; the round-end scenario is skipped while a tutorial script is
		// showing.
		yield return StartCoroutine(base._OnMoveToNextWait());
		
		if (Global.scenarioOn)
		{
			string roundEndScenario = null;
			
			if (EvriViaScenarioUI.current == null || !EvriViaScenarioUI.current.isTutorialScript)
			{
				if (gamePlayManager.currentRound == 1)
					roundEndScenario = gdScenarioSetting.r1End;
				else if (gamePlayManager.currentRound == 2)
					roundEndScenario = gdScenarioSetting.r2End;
				else if (gamePlayManager.currentRound == 3)
					roundEndScenario = gdScenarioSetting.r3End;
			}
			
			if (string.IsNullOrEmpty(roundEndScenario) == false)
			{
				// standby (전진) 연출 직전에 라운드 종료 시나리오 띄우고, 끝나면 다음 라운드 시작
				bool showingRoundEndScenario = true;
				EvriViaScenarioUI.Show(roundEndScenario,
					(bool load) =>
					{
						if (load == false)
						{
							// failed to load scenario
							Debug.LogError(string.Format("Failed to load scenario \"{0}\".", roundEndScenario));
							showingRoundEndScenario = false;
						}
					},
					(bool complete) =>
					{
						showingRoundEndScenario = false;
					});
				
				// Holds the coroutine frame by frame until the scenario completes or fails to
				// load, so the next round cannot begin underneath it.
				while (showingRoundEndScenario)
					yield return null;
			}
		}
	}
	
	/// <summary>
	/// Does not call the base method: it advances currentRound by one and then resets the
	/// controller for the new round.
	/// </summary>
	protected override void _OnMoveToNextEnd()
	{
		gamePlayManager.currentRound += 1;
		gameController.Reset();
	}

	#endregion
}
