/*
 * Runs a single-round, timed boss-suppression battle: the boss dungeon entry for the stored stage
 * supplies the monster group, and a matching GdBossDungeon row supplies the play time. Init places
 * the heroes in formation, builds enemies and gimmicks with a fixed attack and defense debuff,
 * starts the boss intro and starts the per-frame round check. Win, Lose and time-over all end in
 * _EndBossRequest, which reports the damage taken by the first enemy as the score. On a successful
 * reply the returned boss and raid data are stored before the result screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaModeSuppress : EvriViaMode
{
	private string _roundStartScenario;

	public GdBossDungeonList gdBossDungeonList { get; private set; }

	/// <summary>
	/// Heroes are rebuilt on every call, including the one made after Reset.
	/// </summary>
	public override void Init()
	{
		base.Init();
		this.stageId = Global.GetModeStageID(GameMode.Suppress);
		this.gdBossDungeonList = DataManager.instance.GdBossDungeonListInfo[this.stageId];
		this.gamePlayManager.totalRound = 1;
		this.gamePlayManager.isBossRound = true;
		this._CreateHero();
		this._CreateEnemy(this.gdBossDungeonList, 1);
		this._StartRound();
		this.StartRoundCheck();
		this.gameBattleUIManager.InitUnitStateHUD();
		// Scans every boss dungeon row; any row with one of its three dungeon IDs matching sets
		// the timer, so with several matches the last wins and with none the timer keeps its
		// current value.
		GdBossDungeon[] list = DataManager.instance.GdBossDungeonInfo.list;
		for (int i = 0; i < (int)list.Length; i++)
		{
			GdBossDungeon gdBossDungeon = list[i];
			if (gdBossDungeon.dungeonId01.Equals(this.gdBossDungeonList.dungeonId) || gdBossDungeon.dungeonId02.Equals(this.gdBossDungeonList.dungeonId) || gdBossDungeon.dungeonId03.Equals(this.gdBossDungeonList.dungeonId))
			{
				this.gamePlayManager.timerLeftTime = gdBossDungeon.playTime;
			}
		}
	}

	public override void StartRoundCheck()
	{
		base.StartCoroutine(this._CheckRoundState());
	}

	public override void Win()
	{
		base.Win();
		this._EndBossRequest(true);
	}

	public override void Lose()
	{
		base.Lose();
		this._EndBossRequest(false);
	}

	public override void Reset()
	{
		base.StartCoroutine(this._ResetRound());
	}

	/// <summary>
	/// Time-over ends the battle here: the sequence runs as a coroutine on gameController.
	/// </summary>
	public override void TimeOver()
	{
		if (Global.useDebugLog)
		{
			Debug.Log("TimeOver");
		}
		this.gameController.StartCoroutine(this._TimeOver());
	}

	private void _CreateHero()
	{
		long[] party = EvriViaUserSettings.GetParty(Global.partyNumber);
		// Heroes are placed at formation slot i around the first waypoint, facing toward the
		// second; an empty party slot still uses its index, so its formation slot stays empty.
		Vector3 wayPoint1 = this.gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_ONE);
		Vector3 wayPoint2 = this.gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_TWO);
		Vector3 normalized = (wayPoint2 - wayPoint1).normalized;
		for (int i = 0; i < (int)party.Length; i++)
		{
			long sNo = party[i];
			if (sNo != 0L)
			{
				UdUnit udUnit = DataManager.instance.GetUdUnit(sNo);
				EvriViaUnit evriViaUnit = EvriViaObjectMaker.MakeHeroUnit(udUnit, null);
				if (evriViaUnit != null)
				{
					evriViaUnit.cachedTransform.position = this.gameStageManager.GetPlayerPosition(wayPoint1, normalized, Global.partyFormationId, i);
					evriViaUnit.cachedTransform.rotation = Quaternion.LookRotation(normalized);
					evriViaUnit.onDie += new EvriViaUnit.DieEventDelegate(this.OnHeroUnitDie);
					evriViaUnit.onRevive += new EvriViaUnit.SimpleUnitEventDelegate(this.OnHeroUnitRevive);
					this.AddUnit(evriViaUnit, EvriViaParty.Type.My, true);
				}
			}
		}
		this.AddFormationBuffs(party, this.myParty.members, 0, 0);
		// heroCount counts only units actually added.
		this.gamePlayManager.heroCount = this.myParty.Count;
		this.gamePlayManager.heroDeadCount = 0;
	}

	private void _CreateEnemy(GdBossDungeonList gdBossDungeonList, int round)
	{
		// Regular NPCs come first in the combined list and gimmicks after it, which the gimmick
		// index below relies on.
		this.otherParty.RemoveAllUnits();
		GdMonsterGroup item = DataManager.instance.GdMonsterGroupInfo[gdBossDungeonList.monsterGroup];
		List<GdNpc> gdNpcs = new List<GdNpc>();
		gdNpcs.AddRange(item.gdNpcList);
		gdNpcs.AddRange(item.gimmickList);
		int count = gdNpcs.Count;
		// num counts only non-gimmick units and becomes enemyCount, so gimmicks do not count
		// toward clearing the round.
		int num = 0;
		if (this._enemyPositions == null || (int)this._enemyPositions.Length != count)
		{
			this._enemyPositions = new Vector3[count];
		}
		if (this._enemyScales == null || (int)this._enemyScales.Length != count)
		{
			this._enemyScales = new Vector3[count];
		}
		Vector3 wayPoint = this.gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START);
		for (int i = 0; i < count; i++)
		{
			GdNpc gdNpc = gdNpcs[i];
			if (gdNpc.id != 0)
			{
				EvriViaUnit evriViaUnit = EvriViaObjectMaker.MakeNPCUnit(gdNpc, item.level, null);
				if (evriViaUnit != null)
				{
					bool flag = (evriViaUnit.npcType == CytaTec.NPCType.Boss ? true : evriViaUnit.npcType == CytaTec.NPCType.Named);
					flag = (flag ? true : evriViaUnit.npcType == CytaTec.NPCType.Raid);
					// Every unit, gimmicks included, gets a passive debuff subtracting the global
					// attack rate from attack and spell power coefficients and the defense rate
					// from armor and resist; the name shows each rate times 100, so 0.25 reads 25.
					EvriViaBuff evriViaBuff = new EvriViaBuff(-9000234)
					{
						buffName = string.Format("토벌대(ATK:-{0:0}%,DEF:-{1:0}%)", Global.bossDungeonAtkReductionRate * 100f, Global.bossDungeonDefReductionRate * 100f)
					};
					EvriViaBuffStat evriViaBuffStat = new EvriViaBuffStat();
					evriViaBuffStat.coefficientBuffer[CytaTec.StatType.AttackPower] = -Global.bossDungeonAtkReductionRate;
					evriViaBuffStat.coefficientBuffer[CytaTec.StatType.SpellPower] = -Global.bossDungeonAtkReductionRate;
					evriViaBuffStat.coefficientBuffer[CytaTec.StatType.Armor] = -Global.bossDungeonDefReductionRate;
					evriViaBuffStat.coefficientBuffer[CytaTec.StatType.Resist] = -Global.bossDungeonDefReductionRate;
					evriViaBuff.AddComponent(evriViaBuffStat);
					evriViaBuff.duration = 0f;
					evriViaBuff.buffType = EvriViaBuff.BuffType.Debuff;
					evriViaBuff.dispelType = EvriViaBuff.DispelType.Passive;
					evriViaUnit.AddBuff(evriViaBuff, evriViaUnit, 1, false);
					evriViaUnit.Regen(evriViaUnit.totalHP);
					// Gimmicks get no die or revive handlers, in line with their exclusion from
					// enemyCount.
					if (evriViaUnit.npcType != CytaTec.NPCType.Gimmick)
					{
						evriViaUnit.onDie += new EvriViaUnit.DieEventDelegate(this.OnEnemyUnitDie);
						evriViaUnit.onRevive += new EvriViaUnit.SimpleUnitEventDelegate(this.OnEnemyUnitRevive);
					}
					Vector3 zero = Vector3.zero;
					// Entries with npcType 4 take a gimmick position whose index is i minus the
					// regular NPC count: with 3 regular NPCs, the entry at i 4 uses gimmick index
					// 1. Others use enemy formation slot i.
					if (gdNpc.npcType != 4)
					{
						int num1 = item.npcFormation;
						zero = this.gameStageManager.GetEnemyPosition(num1, i);
					}
					else
					{
						int gimmickFormationId = item.GetGimmickFormationId(i - item.gdNpcList.Count);
						zero = this.gameStageManager.GetGimmickPosition(gimmickFormationId);
					}
					float single = (float)gdNpc.objScale;
					// BDb31_Khan gets a fixed height of -10.6 and scale 0.7 in place of table
					// values; Agnios names get the 6.5 attack range offset.
					if (gdNpc.objName.Equals("BDb31_Khan"))
					{
						zero.y = -10.6f;
						single = 0.7f;
					}
					else if (gdNpc.objName.Contains("Agnios"))
					{
						evriViaUnit.attackRangeOffset = 6.5f;
					}
					// Stored positions sit 0.1 above the formation point.
					this._enemyPositions[i] = zero + new Vector3(0f, 0.1f, 0f);
					if (single < 0f)
					{
						this._enemyScales[i] = new Vector3(single, -single, -single);
					}
					else
					{
						this._enemyScales[i] = new Vector3(single, single, single);
					}
					// Init sets isBossRound first, so flagged units take the boss appear transform
					// and the rest wait at x 1000.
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
					// Durable crowd control is started before the unit joins the enemy party.
					evriViaUnit.StartCrowdControl(EvriViaUnit.CrowdControlType.Durable);
					this.AddUnit(evriViaUnit, EvriViaParty.Type.Other, true);
					if (evriViaUnit.npcType != CytaTec.NPCType.Gimmick)
					{
						num++;
					}
				}
			}
			else
			{
				string str = string.Format("Adventure - Failed to create NPC idx ({0}, {1})", i, gdNpc.id);
				Debug.LogError(str);
			}
		}
		this.gamePlayManager.enemyCount = num;
		this.gamePlayManager.enemyDeadCount = 0;
	}

	/// <summary>
	/// Polls once per frame: a wiped party loses at once; a met clear condition first stops heroes
	/// and kills enemies while inBattle, then on a later frame, on the last round with no slow
	/// effect running, ends the round with Win or Lose by survivors.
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
					foreach (EvriViaUnit hero in this.myParty)
					{
						hero.Stop(false);
					}
					foreach (EvriViaUnit enemy in this.otherParty)
					{
						enemy.Die(null);
					}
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

	private void _StartRound()
	{
		base.StartRound();
		base.BossStageActionStart();
	}

	/// <summary>
	/// ResetRound, a half-second pause, then a full Init.
	/// </summary>
	private IEnumerator _ResetRound()
	{
		this.ResetRound();
		yield return new WaitForSeconds(0.5f);
		this.Init();
	}

	/// <summary>
	/// Skips everything when no battle UI manager is set.
	/// </summary>
	private void _ShowGameBattleUIManager()
	{
		if (this.gameBattleUIManager != null)
		{
			if (this.otherParty.Count > 0)
			{
				this.gameBattleUIManager.ShowUnitTopHUD(this.otherParty[0]);
			}
			this.gameBattleUIManager.Show();
		}
	}

	/// <summary>
	/// Ends the round, then each living unit on both sides is made invincible, has its skill
	/// cancelled, is stopped and given Attack(null). The time-up banner shows while the collider
	/// blocks input for one second, then the battle counts as a loss.
	/// </summary>
	private IEnumerator _TimeOver()
	{
		this.EndRound();
		for (int i = 0; i < this.myParty.Count; i++)
		{
			EvriViaUnit unit = this.myParty[i];
			if (unit.isAlive)
			{
				unit.isInvincible = true;
				unit.SkillCancel();
				unit.Stop(true);
				unit.Attack(null);
			}
		}
		for (int i = 0; i < this.otherParty.Count; i++)
		{
			EvriViaUnit unit = this.otherParty[i];
			if (unit.isAlive)
			{
				unit.isInvincible = true;
				unit.SkillCancel();
				unit.Stop(true);
				unit.Attack(null);
			}
		}
		this.gameBattleUIManager.ShowBattleTimeUp();
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider, true);
		yield return new WaitForSeconds(1f);
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);
		this.Lose();
	}

	protected override void ResultWin()
	{
		base.ResultWin();
	}

	/// <summary>
	/// The score is the first enemy's recorded damageTaken truncated to int; with no enemies the
	/// previous score is sent.
	/// </summary>
	private void _EndBossRequest(bool win)
	{
		this.gamePlayManager.GameOver();
		if (this.otherParty.Count > 0)
		{
			EvriViaUnit item = this.otherParty[0];
			this.score = (int)EvriViaStatisticsManager.GetUnitData(item).damageTaken;
		}
		NetworkManager.EndBoss(DataManager.instance.UdUserInfo.sNo, Global.partyNumber, Global.stageUUID, (int)this.score, new NetworkManager.APIHandler(this._EndBossResponse));
	}

	/// <summary>
	/// A code other than "0" shows the API error and stops. On "0" the continue cost comes from the
	/// dungeon's retryDia and the returned boss and raid data replace the stored copies before the
	/// result screen.
	/// </summary>
	private void _EndBossResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.EndBossResult response = res.GetData<NetworkManager.EndBossResult>();
		if (!response.Code.Equals("0"))
		{
			NetworkManager.APIError(response.Code, string.Empty, null, null);
			return;
		}
		Global.ResultCleared = null;
		Global.ContinueDia = this.gdBossDungeonList.retryDia;
		DataManager.instance.UdBoss = response.UdBoss;
		DataManager.instance.UdRaidInfo = response.UdRaidInfo;
		base.ResultFail();
	}

	/// <summary>
	/// After the intro, played or skipped, the move to the battlefield starts.
	/// </summary>
	protected override void _OnBossStageActionEnd(bool skip)
	{
		base._OnBossStageActionEnd(skip);
		base.MoveToBattleFieldActionStart();
	}

	/// <summary>
	/// Shows the input-blocking collider, the battle UI with the first enemy's HUD, and the start
	/// banner.
	/// </summary>
	protected override void _OnMoveToBattleFieldStart()
	{
		base._OnMoveToBattleFieldStart();
		EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider, true);
		this._ShowGameBattleUIManager();
		this.gameBattleUIManager.ShowBattleStart();
	}

	/// <summary>
	/// Removes the collider and starts the battle.
	/// </summary>
	protected override void _OnMoveToBattleFieldEnd()
	{
		base._OnMoveToBattleFieldEnd();
		EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);
		this.BattleStart();
	}
}
