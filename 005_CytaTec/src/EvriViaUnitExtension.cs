/*
 * Extension methods on EvriViaUnit that answer party, role and job questions, assign skill levels
 * from user, dimension or NPC data, pull targets toward a unit, fire projectiles and summon
 * minions. A summon starts in CreateMinion, which resolves the NPC row and builds the unit, either
 * at once or through an asynchronous fallback. It then hands the unit to _SetupMinion, which
 * places it, registers it with the play mode and hooks its death handlers. Two static collections,
 * shared by every summoner, track live minions and the callbacks that tie a minion's death to its
 * summoner's. Several helpers read the controller singleton and return false, null or nothing when
 * it is absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class EvriViaUnitExtension
{
	/// <summary>
	/// Holds the callback attached to a summoner's onDie for each minion made with
	/// dieOnSummonerIsDead. Whichever side dies first removes the entry, so the cleanup runs only
	/// once.
	/// </summary>
	static Dictionary<EvriViaUnit, EvriViaUnit.DieEventDelegate> _minionDieEventDict = new Dictionary<EvriViaUnit, EvriViaUnit.DieEventDelegate>();
	/// <summary>
	/// Minions added by _SetupMinion and removed by _OnMinionDie. IsMinion reads it, and a count of
	/// zero triggers the skill ending in _OnMinionDie.
	/// </summary>
	static HashSet<EvriViaUnit> _minions = new HashSet<EvriViaUnit>();

	public static bool IsMyParty(this EvriViaUnit unit) { return unit.party.type == EvriViaParty.Type.My; }
	public static bool IsOtherParty(this EvriViaUnit unit) { return unit.party.type == EvriViaParty.Type.Other; }
	/// <summary>
	/// This matches the exact type only, so subclasses of EvriViaBoss are not counted as bosses.
	/// </summary>
	public static bool IsBoss(this EvriViaUnit unit) { return (unit.GetType().Equals(typeof(EvriViaBoss))); }
	/// <summary>
	/// Jobs not listed here fall through and count as not ranged.
	/// </summary>
	public static bool IsRangedUnit(this EvriViaUnit unit)
	{
		switch (unit.job) {
		case CytaTec.JobType.Warrior: case CytaTec.JobType.Berserker: case CytaTec.JobType.Paladin: return false;
		case CytaTec.JobType.Mage: case CytaTec.JobType.Priest: case CytaTec.JobType.Archer: return true;
		}
		return false;
	}

	// 플레이어가 제어하는 유닛인지 확인(NPC, 몬스터 제외)
	public static bool IsPlayerUnit(this EvriViaUnit unit) {
		if (EvriViaController.sharedInstance == null) return false;
		return EvriViaController.sharedInstance.playManager.playerUnits.Contains(unit);
	}


	public static EvriViaParty GetOtherParty(this EvriViaUnit unit)
	{
		if (EvriViaController.sharedInstance == null) return null;
		// A unit in the My party gets otherParty. Any other party type, Other included, gets
		// myParty.
		return unit.party.type == EvriViaParty.Type.My? EvriViaController.sharedInstance.playManager.otherParty : EvriViaController.sharedInstance.playManager.myParty;
	}

	public static void ShowSpeech(this EvriViaUnit unit, string text)
	{
		if (EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.battleUIManager != null)	EvriViaController.sharedInstance.battleUIManager.unitHUD.ShowSpeech(unit, text);
	}

	/// <summary>
	/// Returns the looked-up buff even when unit is null and nothing was applied. It returns null
	/// only when the controller or buff manager is missing.
	/// </summary>
	public static EvriViaBuff AddBuff(this EvriViaUnit unit, int buffId, int level, EvriViaUnit from, int overlap = 1) {
		if (EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.buffManager != null)
		{
			EvriViaBuff buff = EvriViaController.sharedInstance.buffManager.GetBuffByID(buffId, level);
			if (buff != null && unit != null) unit.AddBuff(buff, from, overlap);
			return buff;
		}
		return null;
	}

	/// <summary>
	/// The caller's list is cleared and then refilled, so one list can be reused across calls.
	/// Disabled buffs and buffs without an EvriViaBuffStat component are left out.
	/// </summary>
	public static void GetActiveBuffStats(this EvriViaUnit unit, ref List<EvriViaBuffStat> stats)
	{
		var buffs = unit.buffs;
		stats.Clear();
		for (int i = 0;	i < buffs.Length; i++)
		{
			EvriViaBuff buff = buffs[i];
			if (!buff.enabled) continue;
			EvriViaBuffStat buffStat = (EvriViaBuffStat)buff.GetComponent(typeof(EvriViaBuffStat));
			if (buffStat != null) stats.Add(buffStat);
		}
	}

	/// <summary>
	/// Unknown skill ids give level 0 rather than throwing.
	/// </summary>
	public static int	GetSkillLevel(this EvriViaUnit unit, int skillID)
	{		
		int level = 0;
		if (unit.skillDict.ContainsKey(skillID)) level = unit.skillDict[skillID];
		return level;
	}

	public static int GetSkillLevelIncrement(this EvriViaUnit unit)
	{
		int level = 0;
		return level;
	}

	/// <summary>
	/// Rebuilds skillDict from empty, and a udUnit with unitSeq 0 leaves it empty. Slot 0 holds a
	/// leader skill, and slots 1 to 3 hold the unit's own skills.
	/// </summary>
	public static void SetSkillInfoUsingUdUnitData(this EvriViaUnit unit, UdUnit udUnit, bool openAllSkills = false)
	{
		unit.skillDict.Clear();

		if (udUnit.unitSeq != 0)
		{
			// 스킬 정보 준비
			int[]	skillIds = udUnit.GetSkillId();
			int[]	skillLvs = udUnit.GetSkillLv();
			// Slot 1 is always open, while slots 0, 2 and 3 open at the grades in
			// SKILL_OPEN_UNIT_GRADE[0], [1] and [2]. The loop below adds a slot when its id is
			// nonzero and openAllSkills is set, or when its level is positive and the slot is
			// open. Stored levels are at least 1, so a level-0 slot added through openAllSkills is
			// stored as 1.
			bool[]	skillOpens = { udUnit.unitGrade >= Global.SKILL_OPEN_UNIT_GRADE[0], true, udUnit.unitGrade >= Global.SKILL_OPEN_UNIT_GRADE[1], udUnit.unitGrade >= Global.SKILL_OPEN_UNIT_GRADE[2] };
			
			// 파티 인덱스 0번(왼쪽 위)은 대표유닛
			if (EvriViaUserSettings.GetPartyFirstMember(Global.partyNumber) == udUnit.unitSeq)
			{
				// Only the party's first member takes the leader's skill01, from the evolved form
				// when one exists, into slot 0. Every other unit has slot 0 zeroed, so the loop
				// skips it.
				var leader = DataManager.instance.GetUdUnit(Global.leaderUnitSeq);
				if (leader.unitSeq != 0)
				{
					skillIds[0] = leader.evolutionId != 0 ? leader.gdUnitEvolution.skill01Id : leader.gdUnit.skill01Id; // 진화체가 있으면 진화체로 대체
					skillLvs[0] = leader.skill01Lv;
				}
			}
			else skillIds[0] = skillLvs[0] = 0;

			// 스킬 넣기
			for (int i = 0; i < 4; i++)				
				if (skillIds[i] != 0 && (openAllSkills || skillLvs[i] > 0 && skillOpens[i]))
					unit.skillDict[skillIds[i]] = Mathf.Max(skillLvs[i], 1);

			// 액티브 스킬(클라이언트 판단)
			unit.activeSkillId01 = skillIds[1];
			// Slots 1 and 2 become the active skills even when they were left out of skillDict
			// because they are locked.
			unit.activeSkillId02 = skillIds[2];			
		}
	}

	/// <summary>
	/// skillDict is cleared only when npcData.id is 0. Otherwise the four keys are set over
	/// whatever is already there, and duplicate skill ids collapse into one key.
	/// </summary>
	public static void SetSkillInfoUsingDimensionNPCData(this EvriViaUnit unit, UdDimension.UnitInfo npcData, bool openAllSkills = false)
	{
		if (npcData.id != 0)
		{
			GdUnit				gdUnit  = DataManager.instance.GdUnitInfo[npcData.id];
			if (gdUnit.id != 0)
			{
				var lv = Mathf.Max(npcData.level, 1);
				var grade = Mathf.Max(npcData.grade, 1);

				int skill01_id = gdUnit.skill01Id;
				int skill02_id = gdUnit.skill02Id;
				int skill03_id = gdUnit.skill03Id;
				int skill04_id = gdUnit.skill04Id;

				// Adds one skill level per 10 NPC levels, capped at 6. Level 9 gives 1, level 25
				// gives 3, and level 50 or above gives 6.
				int	defaultSkillLevel = Mathf.Clamp((lv/10)+1, 1, 6);
				unit.skillDict[skill01_id] = 1; // 1001(일반공격) 은 항상 1레벨로 강제설정
				unit.skillDict[skill02_id] = defaultSkillLevel;
				unit.skillDict[skill03_id] = defaultSkillLevel;
				unit.skillDict[skill04_id] = defaultSkillLevel;
			}
		}
		else 
		{
			unit.skillDict.Clear();
		}		
	}

	public static void SetSkillInfoUsingGdNpcData(this EvriViaUnit unit, GdNpc gdNpc, int level, bool openAllSkills = false)
	{
		// Each skill id from the NPC row is set to level 1, and repeated ids collapse into a
		// single key.
		unit.skillDict.Clear();
		var skillIDs = gdNpc.GetSkillIDs();
		for (int i = 0; i < skillIDs.Length; ++i)
		{
			unit.skillDict[skillIDs[i]] = 1;
		}
	}

	public static void Apprehend(this EvriViaUnit unit, EvriViaUnit.TargetAreaInfo targetAreaInfo, float speed = 20f)
	{
		var units = unit.FindTargets(targetAreaInfo, false);
		// Each target found in the area is pulled separately through the single-target overload
		// below.
		for (int i = 0; i < units.Length; i++) unit.Apprehend(units[i], speed);
	}

	public static void Apprehend(this EvriViaUnit unit, EvriViaUnit target, float speed = 20f)
	{
		if (target != null && target.isAlive)
		{
			var myPos = unit.cachedTransform.position;
			var dir = target.cachedTransform.position - myPos;
			dir.y = 0f;
			var pos = target.cachedTransform.position;
			// The distance is measured on the ground plane. A target farther than 1.25 is moved to
			// a point 1.25 from the caster along that line, at the caster's height. For example, a
			// target 10 away ends 1.25 away, and one 1.0 away keeps its own position.
			if (dir.magnitude > 1.25f) pos = myPos + dir.normalized * 2.5f * 0.5f;
			if (target.isMovable)
			{
				// Airborne buffs are removed before the forced move. Targets that are not movable
				// are neither moved nor stripped.
				target.RemoveAllBuffComponents(typeof(EvriViaBuffAirborne));
				target.ForceMove(pos, speed, false);
			}
		}
	}

	public static EvriViaUnit CreateMinion(this EvriViaUnit me, int npcIdxStr, Vector3 position, int npcLevel = 1, float duration = 0f, bool dieOnSummonerIsDead = false)
	{
		// Converts the int id to a string and passes it to the string overload, which parses it
		// back.
		return CreateMinion(me, npcIdxStr.ToString(), position, npcLevel, duration, dieOnSummonerIsDead);
	}
	public static EvriViaUnit CreateMinion(this EvriViaUnit me, string npcIdxStr, Vector3 position, int npcLevel = 1, float duration = 0f, bool dieOnSummonerIsDead = false)
	{		
		int npc_id = 0;
		// An empty, unparsable or zero id leaves npc_id at 0, so the method logs an error and
		// returns null.
		if (!string.IsNullOrEmpty(npcIdxStr)) int.TryParse(npcIdxStr, out npc_id);
		if (npc_id == 0)
		{
			Debug.LogError(string.Format("Boss.CreateMinion() : Invalid npc idx {0}", npcIdxStr));
			return null;
		}

		var gdNpc = DataManager.instance.GdNpcInfo[npc_id];
		if (gdNpc.id == 0)
		{
			Debug.LogError(string.Format("Boss.CreateMinion() : Invalid npc idx {0}", npcIdxStr));
			return null;
		}
		var minion = EvriViaObjectMaker.MakeNPCUnit(gdNpc, npcLevel);

		// When the unit must be loaded asynchronously, this method returns null. The callback sets
		// up the unit later, and the duration timer below starts only for a minion made
		// synchronously.
		if (minion == null) // 최초 테스트 이외에는 메모리에 이미 로드된 데이타를 활용하도록 되어야 하며, 그렇게 만들어 진다.
		{
			Debug.LogWarning(string.Format("Boss.CreateMinion({0}) : Data is not pre-loaded. Loading asynchronously...", npc_id));
			EvriViaObjectMaker.MakeNPCUnitAsync(gdNpc, npcLevel, (unit2) => {
				if (unit2 != null)
				{
					_SetupMinion(me, unit2, position, dieOnSummonerIsDead);
				}
				else
				{
					Debug.LogError(string.Format("Boss.CreateMinion() : Couldn't create unit of npc idx {0}", npcIdxStr));
				}
			});
		}
		else
		{
			_SetupMinion(me, minion, position, dieOnSummonerIsDead);
		}
		if (minion != null && duration > 0f)
		{
			minion.StartCoroutine(_MinionDuration(minion, duration));
		}
		// The summon sound plays on both the synchronous and the asynchronous path.
		SoundManager.PlaySFX("SND_Battle_Skill_Summon_001");
		return minion;
	}

	/// <summary>
	/// Works in this order: build the collider for Object or Summon types, place the unit 0.3 above
	/// the given point, and face it toward the summoner. Then it registers the unit with the play
	/// mode under the summoner's party, refreshes the HUD, grants one second of invincibility and
	/// hooks the handlers.
	/// </summary>
	static void _SetupMinion(EvriViaUnit me, EvriViaUnit unit, Vector3 position, bool dieOnSummonerIsDead)
	{
		if (unit != null)
		{
			if (unit.npcType == CytaTec.NPCType.Object || unit.npcType == CytaTec.NPCType.Summon)
			{
				unit.MakeDefaultCollider(unit.currentObjectHeight, unit.currentObjectSize);
			}
			unit.cachedTransform.position = position + new Vector3(0f, 0.3f, 0f);
			if (unit.npcType == CytaTec.NPCType.Object || unit.npcType == CytaTec.NPCType.Summon)
			{
				var lookDir = me.cachedTransform.position - position;
				lookDir.y = 0f;
				unit.cachedTransform.forward = lookDir; // 방어적인 처리
			}
			EvriViaController.sharedInstance.playManager.mode.AddUnit(unit, me.GetParty(true).type);
			EvriViaController.sharedInstance.battleUIManager.InitUnitStateHUD();
			// The invincibility coroutine runs on the summoner, not on the minion.
			me.StartCoroutine(Invincible(unit, 1f));
			unit.onDamage += _OnMinionDamage;
			unit.onDie += _OnMinionDie;
			unit.buryOnDead = true;
			_minions.Add(unit);
			if (dieOnSummonerIsDead)
			{
				EvriViaUnit.DieEventDelegate callback = null;
				// Each closure captures a local copy of the unit, so it can both find and remove
				// its own entry in _minionDieEventDict.
				var minion = unit; // 1 prop needed for memory leak 해결
				// When the summoner dies, this callback takes the stored delegate out of the
				// dictionary, detaches it from the summoner and then kills the minion. The
				// minion's own death callback then finds no entry and does nothing more.
				callback = delegate (EvriViaUnit me2, EvriViaUnit from2) {
					if (_minionDieEventDict.ContainsKey(minion))
					{
						var nCopy = _minionDieEventDict[minion];
						_minionDieEventDict.Remove(minion);
						me.onDie -= nCopy;
						minion.Die(from2);
					}
				};
				me.onDie += callback;
				_minionDieEventDict[minion] = callback;
				EvriViaUnit.DieEventDelegate minionCallback = null;
				// When the minion dies first, this callback detaches itself and removes the
				// summoner's callback and the dictionary entry, so a later summoner death no
				// longer touches this minion.
				minionCallback = delegate (EvriViaUnit me3, EvriViaUnit from3) {
					minion.onDie -= minionCallback;
					if (_minionDieEventDict.ContainsKey(minion))
					{
						me.onDie -= _minionDieEventDict[minion];
						_minionDieEventDict.Remove(minion);
					}
				};
				minion.onDie += minionCallback;
			}
		}
	}

	static void _OnMinionDamage(EvriViaUnit from, CytaTec.DamageInfo damage)
	{
	}

	static void _OnMinionSummonerDie(EvriViaUnit me, EvriViaUnit from)
	{
		me.onDie -= _OnMinionSummonerDie;
	}

	/// <summary>
	/// Here me is the dying minion. If it was the last tracked minion and its current skill id is
	/// 1102, a closing animation plays and the skill ends once that animation's length has passed.
	/// </summary>
	static void _OnMinionDie(EvriViaUnit me, EvriViaUnit from)
	{
		_minions.Remove(me);
		if (_minions.Count == 0 && me.GetCurrentSkillID() == 1102)
		{
			// The value returned by PlayAnimation is used as the wait time before EndSkill runs.
			me.StartCoroutine(EndSkillAfter(me, me.animator.PlayAnimation("skill_07_03", WrapMode.Once)));
			EvriViaController.sharedInstance.gameDirector.StopCameraAnim(0f);
		}
		me.onDamage -= _OnMinionDamage;
		me.onDie -= _OnMinionDie;
	}

	static IEnumerator Invincible(EvriViaUnit unit, float time)
	{
		unit.isInvincible = true;
		yield return new WaitForSeconds(time);
		unit.isInvincible = false;
	}

	static IEnumerator EndSkillAfter(EvriViaUnit me, float time)
	{
		yield return new WaitForSeconds(time);
		me.isInvincible = false;
		me.EndSkill(0f);
	}

	/// <summary>
	/// Ends a timed minion's life by killing it with a null killer once the duration has passed.
	/// </summary>
	static IEnumerator _MinionDuration(EvriViaUnit me, float time)
	{
		yield return new WaitForSeconds(time);
		me.Die(null);
	}
	/// <summary>
	/// True only for units set up by _SetupMinion that have not yet died.
	/// </summary>
	public static bool IsMinion(this EvriViaUnit unit)
	{
		return _minions.Contains(unit);
	}

	////////////////////////////////////////////////////////////////////////

	public static EvriViaProjectile[] Shoot(this EvriViaUnit unit, EvriViaUnit.SkillAttackInfo skillAttackInfo, EvriViaUnit.ProjectileInfo projectileInfo)
	{
		return Shoot(unit, skillAttackInfo, projectileInfo, EvriViaProjectile.DEFAULT_POS);
	}

	public static EvriViaProjectile[] Shoot(this EvriViaUnit unit, EvriViaUnit.SkillAttackInfo skillAttackInfo, EvriViaUnit.ProjectileInfo projectileInfo, Vector3 fromPos)
	{
		return Shoot(unit, skillAttackInfo, projectileInfo, fromPos, null);
	}

	/// <summary>
	/// A single-target area with an explicit toUnit fires exactly one projectile. In every other
	/// case one projectile is fired per target found, so no targets gives an empty array. A null
	/// projectileInfo logs an error and also returns an empty array.
	/// </summary>
	public static EvriViaProjectile[] Shoot(this EvriViaUnit unit, EvriViaUnit.SkillAttackInfo skillAttackInfo, EvriViaUnit.ProjectileInfo projectileInfo, Vector3 fromPos, EvriViaUnit toUnit)
	{
		if (projectileInfo != null)
		{
			EvriViaProjectile[] projectiles = new EvriViaProjectile[1];
			if (skillAttackInfo.targetArea.area == EvriViaUnit.TargetAreaInfo.Area.Single && toUnit != null)
			{
				var projectile = EvriViaProjectile.Spawn();
				projectile.Set(unit, toUnit, projectileInfo);
				projectile.fromPos = fromPos;
				projectile.skillAttackInfo = skillAttackInfo;
				projectile.Reset();
				projectiles[0] = projectile;
			}
			else
			{
				var toUnits = unit.FindTargets(skillAttackInfo.targetArea, false);
				projectiles = new EvriViaProjectile[toUnits.Length];
				for (int i = 0; i < toUnits.Length; ++i)
				{
					var projectile = EvriViaProjectile.Spawn();
					projectile.Set(unit, toUnits[i], projectileInfo);
					projectile.fromPos = fromPos;
					projectile.skillAttackInfo = skillAttackInfo;
					projectile.Reset();
					projectiles[i] = projectile;
				}
			}
			return projectiles;
		}
		Debug.LogError("Unit.Shoot() : projectile info is null.");
		return new EvriViaProjectile[0];
	}
}
