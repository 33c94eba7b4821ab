/*
 * Runs a single-round raid battle against a monster group taken from the raid dungeon table for
 * the stored raid stage. Init builds the hero party (on round 1 only) and the enemy group, starts
 * the boss intro, and launches a per-frame coroutine that watches for a wiped party or a cleared
 * round. Win or Lose reports the result to the server through ClearedRaid or FailedRaid. The
 * response handlers apply the returned user data or, on code 1053, offer retries before forcing a
 * logout to the main scene. The intro, the move to the battlefield and the battle start are
 * chained through the overridden base callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaModeRaid : EvriViaMode
{
	/// <summary>
	/// Counts consecutive 1053 replies across both cleared and failed requests; it is reset to zero
	/// only when a reply carries code "0".
	/// </summary>
	private int _error1053RetryCount;

	public GdRaidDungeonList gdRaid { get; private set; }

	public GdScenarioSetting gdScenarioSetting { get; private set; }

	/// <summary>
	/// Order matters: gdRaid must be loaded before _CreateEnemy reads its monster group and boss
	/// level, and isBossRound must be set before _CreateEnemy so units are placed for a boss intro
	/// rather than at battle positions.
	/// </summary>
	public override void Init()
	{
		base.Init();
		// A stored stage ID below 1 is replaced with 1 before it is used as the key for both table
		// lookups.
		if (Global.GetModeStageID(GameMode.Raid) < 1)
		{
			Global.SetModeStageID(GameMode.Raid, 1, 1);
		}
		this.stageId = Global.GetModeStageID(GameMode.Raid);
		this.gdRaid = DataManager.instance.GdRaidDungeonListInfo[this.stageId];
		this.gdScenarioSetting = DataManager.instance.GdScenarioSettingInfo[this.stageId];
		this.gamePlayManager.totalRound = 1;
		this.gamePlayManager.isBossRound = true;
		// Heroes are built only on round 1; later rounds keep the existing party.
		if (this.gamePlayManager.currentRound == 1)
		{
			this._CreateHero();
		}
		this._CreateEnemy();
		this._StartRound();
		this.StartRoundCheck();
		this.gameBattleUIManager.InitUnitStateHUD();
	}

	public override void StartRoundCheck()
	{
		base.StartCoroutine(this._CheckRoundState());
	}

	/// <summary>
	/// Base win handling runs first, then the clear is reported; the result screen waits for the
	/// server reply.
	/// </summary>
	public override void Win()
	{
		base.Win();
		this._ClearedRaidRequest();
	}

	public override void Lose()
	{
		base.Lose();
		this._FailedRaidRequest();
	}

	/// <summary>
	/// Runs as a coroutine so ResetRound, a half-second wait and a fresh Init happen in sequence
	/// without blocking the frame.
	/// </summary>
	public override void Reset()
	{
		base.StartCoroutine(this._ResetRound());
	}

	/// <summary>
	/// Only logs; no battle state changes on time-over in this mode.
	/// </summary>
	public override void TimeOver()
	{
		if (Global.useDebugLog)
		{
			Debug.Log("TimeOver");
		}
	}

	private void _CreateHero()
	{
		long[] party = EvriViaUserSettings.GetParty(Global.partyNumber);
		// Party slots holding 0 are empty and skipped, and a unit that fails to build is skipped
		// without a log.
		for (int i = 0; i < (int)party.Length; i++)
		{
			long sNo = party[i];
			if (sNo != 0L)
			{
				UdUnit udUnit = DataManager.instance.GetUdUnit(sNo);
				EvriViaUnit evriViaUnit = EvriViaObjectMaker.MakeHeroUnit(udUnit, null);
				if (evriViaUnit != null)
				{
					evriViaUnit.onDie += new EvriViaUnit.DieEventDelegate(this.OnHeroUnitDie);
					evriViaUnit.onRevive += new EvriViaUnit.SimpleUnitEventDelegate(this.OnHeroUnitRevive);
					this.AddUnit(evriViaUnit, EvriViaParty.Type.My, true);
				}
			}
		}
		// heroCount is taken from the units actually added, so it can be smaller than the party
		// array.
		this.AddFormationBuffs(party, this.myParty.members, 0, 0);
		this.gamePlayManager.heroCount = this.gamePlayManager.myParty.members.Count;
		this.gamePlayManager.heroDeadCount = 0;
	}

	private void _CreateEnemy()
	{
		// Clearing first keeps a re-run of Init after Reset from stacking a second enemy group.
		this.gamePlayManager.otherParty.members.Clear();
		GdMonsterGroup item = DataManager.instance.GdMonsterGroupInfo[this.gdRaid.monsterGroupId];
		List<GdNpc> list = item.gdNpcList;
		// The cached position and scale arrays are reallocated only when the group size changes;
		// otherwise their slots are overwritten.
		if (this._enemyPositions == null || (int)this._enemyPositions.Length != list.Count)
		{
			this._enemyPositions = new Vector3[list.Count];
		}
		if (this._enemyScales == null || (int)this._enemyScales.Length != list.Count)
		{
			this._enemyScales = new Vector3[list.Count];
		}
		Vector3 wayPoint = this.gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);
		for (int i = 0; i < list.Count; i++)
		{
			GdNpc gdNpc = list[i];
			if (gdNpc.id != 0)
			{
				EvriViaUnit evriViaUnit = EvriViaObjectMaker.MakeNPCUnit(gdNpc, this.gdRaid.bossLevel, null);
				if (evriViaUnit != null)
				{
					// flag marks Boss, Named and Raid units, which get the intro spot instead of
					// being parked off the field.
					bool flag = (evriViaUnit.npcType == CytaTec.NPCType.Boss ? true : evriViaUnit.npcType == CytaTec.NPCType.Named);
					flag = (flag ? true : evriViaUnit.npcType == CytaTec.NPCType.Raid);
					// Each enemy starts at full HP.
					evriViaUnit.Regen(evriViaUnit.totalHP);
					evriViaUnit.onDie += new EvriViaUnit.DieEventDelegate(this.OnEnemyUnitDie);
					evriViaUnit.onRevive += new EvriViaUnit.SimpleUnitEventDelegate(this.OnEnemyUnitRevive);
					Vector3 position = this.gameStageManager.bossAppearPosition.position;
					float single = (float)gdNpc.objScale;
					// In this mode every enemy's cached position is the boss appear point.
					this._enemyPositions[i] = position;
					// A negative objScale keeps X negative and makes Y and Z positive, mirroring
					// along X: -1.5 gives (-1.5, 1.5, 1.5).
					if (single < 0f)
					{
						this._enemyScales[i] = new Vector3(single, -single, -single);
					}
					else
					{
						this._enemyScales[i] = new Vector3(single, single, single);
					}
					// Units whose object name contains Agnios get a 6.5 attack range offset and
					// have their simple shadow disabled when that component exists.
					if (gdNpc.objName.Contains("Agnios"))
					{
						evriViaUnit.attackRangeOffset = 6.5f;
						FS_ShadowSimple component = evriViaUnit.GetComponent<FS_ShadowSimple>();
						if (component != null)
						{
							component.enabled = false;
						}
					}
					// Init sets isBossRound before this runs, so the else branches decide
					// placement: unflagged units wait at x 1000 facing the start waypoint, flagged
					// ones take the boss appear transform.
					if (!this.gamePlayManager.isBossRound)
					{
						evriViaUnit.cachedTransform.position = this._enemyPositions[i];
						Vector3 vector3 = new Vector3(wayPoint.x, evriViaUnit.cachedTransform.position.y, wayPoint.z) - evriViaUnit.cachedTransform.position;
						vector3.Normalize();
						evriViaUnit.cachedTransform.rotation = Quaternion.LookRotation(vector3);
						evriViaUnit.cachedTransform.localScale = this._enemyScales[i];
					}
					else if (!flag)
					{
						evriViaUnit.cachedTransform.position = new Vector3(1000f, 0f, 0f);
						Vector3 vector31 = new Vector3(wayPoint.x, evriViaUnit.cachedTransform.position.y, wayPoint.z) - evriViaUnit.cachedTransform.position;
						vector31.Normalize();
						evriViaUnit.cachedTransform.rotation = Quaternion.LookRotation(vector31);
					}
					else
					{
						evriViaUnit.cachedTransform.position = this.gameStageManager.bossAppearPosition.position;
						evriViaUnit.cachedTransform.rotation = this.gameStageManager.bossAppearPosition.rotation;
					}
					this.AddUnit(evriViaUnit, EvriViaParty.Type.Other, true);
				}
				else
				{
					string str = string.Format("Adventure - Failed to create NPC idx ({0}, {1})", i, gdNpc.id);
					Debug.LogError(str);
				}
			}
		}
		this.gamePlayManager.enemyCount = this.gamePlayManager.otherParty.members.Count;
		this.gamePlayManager.enemyDeadCount = 0;
	}

	/// <summary>
	/// Polls once per frame. A wiped party ends the loop at once with Lose. When the clear
	/// condition first holds during battle it stops heroes, kills remaining enemies and clears
	/// inBattle; on a later frame, once on the last round with no slow effect running, it ends the
	/// round and picks Win or Lose by surviving heroes.
	/// </summary>
	private IEnumerator _CheckRoundState()
	{
		while (true)
		{
			if (this.gamePlayManager.GetAliveHeroCount() == 0)
			{
				this.EndRound();
				this.Lose();
				break;
			}
			if (this.gamePlayManager.CheckRoundClearCondition())
			{
				if (this.gamePlayManager.inBattle)
				{
					foreach (EvriViaUnit hero in this.gamePlayManager.myParty)
					{
						hero.Stop(false);
					}
					foreach (EvriViaUnit enemy in this.gamePlayManager.otherParty)
					{
						enemy.Die(null);
					}
					// If more rounds remain, the coroutine ends here and NextRound takes over.
					if (this.gamePlayManager.currentRound < this.gamePlayManager.totalRound)
					{
						this.EndRound();
						this.NextRound();
						break;
					}
					this.gamePlayManager.inBattle = false;
				}
				else if (this.gamePlayManager.currentRound == this.gamePlayManager.totalRound && !this.gamePlayManager.isRunningSlowEffect)
				{
					this.EndRound();
					if (this.gamePlayManager.GetAliveHeroCount() <= 0)
					{
						this.Lose();
					}
					else
					{
						this.Win();
					}
					break;
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// The boss intro's end callback chains into the battlefield move and then BattleStart.
	/// </summary>
	private void _StartRound()
	{
		base.StartRound();
		base.BossStageActionStart();
	}

	private IEnumerator _ResetRound()
	{
		this.ResetRound();
		yield return new WaitForSeconds(0.5f);
		this.Init();
	}

	/// <summary>
	/// GameOver and OnGameClear run before the kill statistics for this stage UUID are sent; the
	/// reply goes to _ClearedRaidResponse.
	/// </summary>
	private void _ClearedRaidRequest()
	{
		this.gamePlayManager.GameOver();
		this.gameController.OnGameClear(true);
		NetworkManager.ClearedRaid(DataManager.instance.UdUserInfo.sNo, Global.stageUUID, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, new NetworkManager.APIHandler(this._ClearedRaidResponse));
	}

	/// <summary>
	/// Code "0" stores the returned user, unit, item and equipment data, checks missions and shows
	/// the win result; 1053 goes to the retry path with isWin true; any other code forces the
	/// data-sync failure logout.
	/// </summary>
	private void _ClearedRaidResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.ClearedRaidResult response = res.GetData<NetworkManager.ClearedRaidResult>();
		if (response.Code.Equals("0"))
		{
			this._error1053RetryCount = 0;
			DataManager.instance.UdUserInfo = response.UdUser;
			// Stamina is replaced and the top UI refreshed only when the reply reports a rank-up.
			if (response.UserRankUp.rankUp > 0)
			{
				DataManager.instance.UdStaminaInfo = response.UdStamina;
				EvriViaCommonTopUI uI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
				if (uI != null)
				{
					uI.RefreshStamina(false);
				}
			}
			DataManager.instance.UpdateUdUnitInfo(response.UdUnit, false);
			DataManager.instance.UpdateUdItemInfo(response.UdItem, true);
			DataManager.instance.UpdateUdEquipInfo(response.UdEquip, false);
			// A null SendMail is treated as "N", so only an explicit "Y" raises the new-mail flag.
			if ((response.SendMail ?? "N").Equals("Y"))
			{
				Global.NewMail = true;
			}
			Global.ResultCleared = response;
			EvriViaUIMissionCleared.CheckNewMission(response.MissionClearList, false);
			this.ResultWin();
		}
		else if (!response.Code.Equals("1053"))
		{
			this._ProcessDataSyncFailed(response.Code);
		}
		else
		{
			this._ProcessErrorCode1053(true);
		}
	}

	private void _FailedRaidRequest()
	{
		this.gamePlayManager.GameOver();
		NetworkManager.FailedRaid(DataManager.instance.UdUserInfo.sNo, Global.stageUUID, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, new NetworkManager.APIHandler(this._FailedRaidResponse));
	}

	/// <summary>
	/// Code "0" clears the stored clear result and shows the fail result; 1053 retries with isWin
	/// false; other codes force the logout path.
	/// </summary>
	private void _FailedRaidResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.FailedRaidResult response = res.GetData<NetworkManager.FailedRaidResult>();
		if (response.Code.Equals("0"))
		{
			this._error1053RetryCount = 0;
			Global.ResultCleared = null;
			base.ResultFail();
		}
		else if (!response.Code.Equals("1053"))
		{
			this._ProcessDataSyncFailed(response.Code);
		}
		else
		{
			this._ProcessErrorCode1053(false);
		}
	}

	/// <summary>
	/// The counter rises before the check, so the first two 1053 replies in a row show a retry
	/// popup and the third, at count 3, goes to the failure path. OK and cancel share one handler,
	/// so either button resends the same request.
	/// </summary>
	private void _ProcessErrorCode1053(bool isWin)
	{
		this._error1053RetryCount++;
		if (this._error1053RetryCount >= 3)
		{
			this._ProcessDataSyncFailed("1053");
		}
		else
		{
			EvriViaUIPopup.Info oneButtonDefault = EvriViaUIPopup.Info.OneButtonDefault;
			oneButtonDefault.message = LocalizationManager.GT_Etc("battle_error_result_data_sync", false);
			oneButtonDefault.okTitle = LocalizationManager.GT_Etc("retry", false);
			oneButtonDefault.okHandler = oneButtonDefault.cancelHandler = new Action<EvriViaUIPopup.Result>((EvriViaUIPopup.Result popupRes) => {
				if (isWin)
				{
					NetworkManager.ClearedRaid(DataManager.instance.UdUserInfo.sNo, Global.stageUUID, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, new NetworkManager.APIHandler(this._ClearedRaidResponse));
				}
				else
				{
					NetworkManager.FailedRaid(DataManager.instance.UdUserInfo.sNo, Global.stageUUID, EvriViaStatisticsManager.monsterKillCount, EvriViaStatisticsManager.bossKillCount, new NetworkManager.APIHandler(this._FailedRaidResponse));
				}
			});
			EvriViaUIManager.Inst.ShowPopup(oneButtonDefault);
		}
	}

	/// <summary>
	/// Clears chat and the login flags, then shows an error whose detail is the localized text for
	/// error_code_&lt;code&gt;, or "CODE:&lt;code&gt;" when that text is empty. Closing the dialog
	/// shows a loading indicator, logs out and, once logout reports back, loads the Main scene in
	/// Quest mode.
	/// </summary>
	private void _ProcessDataSyncFailed(string errorCode)
	{
		EvriViaChatManager.Cleanup(true);
		Global.LoginCheck = false;
		Global.RisemaraCheck = false;
		string str = LocalizationManager.GT_Etc(string.Format("error_code_{0}", errorCode), true);
		if (string.IsNullOrEmpty(str))
		{
			str = string.Format("CODE:{0}", errorCode);
		}
		string str1 = string.Format("{0}\n\n({1})", LocalizationManager.GT_Etc("battle_error_result_data_sync2", false), str);
		NetworkManager.APIError(string.Empty, str1, new Action(() => {
			EvriViaUIManager.Inst.ShowLoadingIndicator();
			EvriViaLoginManager.RENRELIALogout(false, new EvriViaLoginManagerModule.LogoutResult(() => {
				EvriViaUIManager.Inst.HideLoadingIndicator();
				SceneManager.NextScene("Main", "Main", null, null, GameMode.Quest);
			}));
		}), null);
	}

	/// <summary>
	/// For an Agnios group only: each living hero is set at formation slot i along the
	/// start-to-first-waypoint direction, then walks to a slot near the second waypoint. num1
	/// counts living heroes only, so with slot 1 dead the heroes from slots 0 and 2 walk to slots 0
	/// and 1.
	/// </summary>
	protected override void _OnBossStageActionStart(EvriViaUnit appearUnit)
	{
		Vector3 wayPoint;
		base._OnBossStageActionStart(appearUnit);
		if (this.otherParty[0].name.Contains("Agnios"))
		{
			wayPoint = this.gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);
			Vector3 vector3 = this.gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_ONE);
			Vector3 vector31 = this.gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_TWO);
			Vector3 normalized = (vector3 - wayPoint).normalized;
			Vector3 normalized1 = (vector31 - vector3).normalized;
			int num1 = 0;
			for (int i = 0; i < this.gamePlayManager.myParty.members.Count; i++)
			{
				EvriViaUnit item = this.gamePlayManager.myParty.members[i];
				if (item.isAlive)
				{
					item.cachedTransform.position = this.gameStageManager.GetPlayerPosition(wayPoint, normalized, Global.partyFormationId, i);
					item.cachedTransform.rotation = Quaternion.LookRotation(normalized);
					Vector3 playerPosition = this.gameStageManager.GetPlayerPosition(vector31, normalized1, Global.partyFormationId, num1);
					num1++;
					item.Move(playerPosition, false);
				}
			}
		}
	}

	/// <summary>
	/// Whether the intro played or was skipped, the move to the battlefield starts next.
	/// </summary>
	protected override void _OnBossStageActionEnd(bool skip)
	{
		base._OnBossStageActionEnd(skip);
		base.MoveToBattleFieldActionStart();
	}

	/// <summary>
	/// Shows the input-blocking collider, the first enemy's top HUD when there is one, the battle
	/// UI and the start banner.
	/// </summary>
	protected override void _OnMoveToBattleFieldStart()
	{
		base._OnMoveToBattleFieldStart();
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider, true);
		if (this.otherParty.Count > 0)
		{
			this.gameBattleUIManager.ShowUnitTopHUD(this.otherParty[0]);
		}
		this.gameBattleUIManager.Show();
		this.gameBattleUIManager.ShowBattleStart();
	}

	/// <summary>
	/// Removes the collider and starts the battle, ending the intro chain.
	/// </summary>
	protected override void _OnMoveToBattleFieldEnd()
	{
		base._OnMoveToBattleFieldEnd();
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);
		this.BattleStart();
	}
}
