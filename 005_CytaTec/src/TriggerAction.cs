/*
 * Runs scripted skill behaviour as handlers that each take a TriggerFunction and an object[] of
 * parameters, and return true once the handler is finished. Most handlers branch on function.step
 * and are called again and again. Work mostly happens on even steps, and each SetTimer call gets
 * the next, odd step together with a wait time, while function.count tracks hits already dealt
 * within a stage. Longer effects run as coroutines on the controller or the unit. Shared helpers
 * (_MakeDamageArea, _MakeTornado, GetKnockBackDebuff, _DirectDamage, _AddBuff) build damage areas,
 * tornadoes, knockback buffs, direct hits and buffs for many handlers. Shared state is small:
 * fixed position tables, one looped sound handle, and a per-skill map of range-check coroutines
 * read by end-of-skill callbacks.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using Pathfinding;


/// <summary>
/// Inherits from TriggerUtility. ObjectToFloat, ObjectToInt, GetDistance, GetEnumIndex and
/// CreateAutoDestroyObject are called without a qualifier and are not declared in this class. The
/// meaning of each param index is fixed per handler. Flags are read with bool.Parse on their text
/// form, which ignores case, so a param may hold a boxed bool or a "True"/"false" string.
/// </summary>
public class TriggerAction : TriggerUtility {

	/// <summary>
	/// Six fixed ground points at y = -2 where FireNova places its two stones. Two distinct indexes
	/// are drawn at random for each cast.
	/// </summary>
	private static Vector3[] rockPosition = new Vector3[] {
		new Vector3(16.2f, -2f, 10f),
		new Vector3(13.5f, -2f, -0.7f),
		new Vector3(16.8f, -2f, -12.2f),
		new Vector3(7.9f, -2f, 8.6f),
		new Vector3(3f, -2f, 0.4f),
		new Vector3(7.9f, -2f, -8.6f)
	};

	/// <summary>
	/// Looped sound started at RuinBreath step 10 and stopped at step 12. The field is static, so
	/// every caster and instance shares one handle, and a second overlapping breath replaces the
	/// first handle before it is stopped.
	/// </summary>
	private static AudioSource ruinBreathSFX = null;

	/// <summary>
	/// Maps each Channeling skill to the coroutine handle of its range watch, or to null when no
	/// watch was started. The onEndSkill callbacks installed at step 4 look the handle up by skill,
	/// and each new cast overwrites the entry for its skill.
	/// </summary>
	private Dictionary<EvriViaSkillBase, Coroutine> checkInRangeCoroutines = new Dictionary<EvriViaSkillBase, Coroutine>();

	/// <summary>
	/// Twenty-four ground points at y = 0. FireBall draws eight distinct indexes from this table
	/// and shifts each chosen point by +10 on x before aiming a fireball at it.
	/// </summary>
	private static Vector3[] firePosition = new Vector3[] {
		new Vector3( 3f,  0f, -9f),
		new Vector3( 9.5f,  0f, -14.5f),
		new Vector3( 7f,  0f, -21f),
		new Vector3(-1.5f, 0f, -15.5f),
		new Vector3(-3f,  0f, -5f),
		new Vector3(-7.5f, 0f, -10f),
		new Vector3(-12.5f, 0f, -5f),
		new Vector3(-8.5f, 0f, 0f),
		new Vector3(-14f,  0f, 4f),
		new Vector3( 6f,  0f, -1f),
		new Vector3(-0.5f, 0f, 2.5f),
		new Vector3(-6f,  0f, 6f),
		new Vector3(-12f,  0f, 10f),
		new Vector3(16.5f, 0f, 12.5f),
		new Vector3(-3f,  0f, -21f),
		new Vector3(-10f,  0f, -15f),
		new Vector3( 9f,  0f, 7f),
		new Vector3( 2f,  0f, 11f),
		new Vector3(-5f,  0f, 14.5f),
		new Vector3(-11.5f, 0f, 17f),
		new Vector3( 9f,  0f, 14.5f),
		new Vector3( 1f,  0f, 9f),
		new Vector3(-16.5f, 0f, -1f),
		new Vector3(-15.5f, 0f, -10f)
	};

	/// <summary>
	/// Fire strike in stages. Step 0 arms an immediate timer. Step 2 plays skill_05 and starts one
	/// firestorm coroutine per strike point. Steps 4 and 6 chain skill_02 and a looped skill_05_01,
	/// and step 8 returns to idle and reports done. Params 0 and 1 are forwarded delays, param 2
	/// spaces the strikes along the aim line, and param 3 is the base start delay.
	/// </summary>
	public bool FlameStrike(TriggerFunction function, object[] param) {
		// The final stage is tested first, so step 8 ends the script before any other branch can
		// start new work.
		if (function.step == 8) {
			EvriViaSkillBase skill = function.skill;
			skill.unit.animator.PlayIdleAnimation();
			return true;
		}

		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			// A zero timer only moves the script to step 1, leaving the real cast for step 2; the
			// hit counter is cleared for this cast.
			function.SetTimer(0f, ++function.step);
			function.count = 0;
		
		} else if (function.step == 2) {
			float delay = ObjectToFloat(param[0]);
			float delay2 = ObjectToFloat(param[1]);
			float delay3 = ObjectToFloat(param[2]);
			float duration = ObjectToFloat(param[3]);

			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			// Without a traced target there is no direction to aim, so the handler returns without
			// advancing. It stays at step 2 and tries again on the next call.
			if (unit.tracingTarget == null) {
				return false;
			}

			Vector3 tracingPosition = unit.tracingTarget.cachedTransform.position;
			Vector3 relativePosition = tracingPosition - unit.cachedTransform.position;

			float tracingDistance = GetDistance(unit.cachedTransform.position, tracingPosition);
			Vector3 direction = relativePosition / tracingDistance;

			float distanceBetweenTarget = 3f;
			EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;

			skill.ShowSpeech(null);
			// The wait for step 3 is the clip length returned by PlayAnimation, so skill_02 at
			// step 4 follows the end of skill_05.
			function.SetTimer(unit.animator.PlayAnimation("skill_05", WrapMode.Once), ++function.step);
		
			// With no close target, six strikes march out along the line toward the traced target.
			// With a close target, every enemy listed by an All-area search gets one strike on its
			// own position instead.
			if (!unit.haveCloseAttackTarget) {
				for (int i = 0; i < 6; i++) {
					// Strike i sits (i + 1.5) × param 2 from the caster on the ground plane. With
					// param 2 = 2 the six strikes land 3, 5, 7, 9, 11 and 13 units out, and y is
					// forced to 0.
					Vector3 targetArea = unit.cachedTransform.localPosition + direction * delay3 * (i+1.5f);
					targetArea.y = 0f;
					attackInfo.targetArea.position = targetArea;

					// MakeFirestorm's arguments match by position. startDelay gets param 3 plus
					// 0.2 s per strike, so the strikes ripple outward 0.2 s apart. eruptDelay gets
					// distanceBetweenTarget (3), duration gets param 0, and radius gets param 1.
					// The coroutine runs on the controller, so its lifetime is tied to the
					// controller, not the caster.
					EvriViaController.sharedInstance.StartCoroutine(
						MakeFirestorm(function, duration + 0.2f * i, distanceBetweenTarget, delay, delay2, attackInfo)
					);
				}
			} else {
				// An All area with both sizes at 0 is used only to list every enemy. Each enemy's
				// position then becomes a strike point.
				EvriViaUnit.TargetAreaInfo targetArea = new EvriViaUnit.TargetAreaInfo();
				targetArea.area = EvriViaUnit.TargetAreaInfo.Area.All;
				targetArea.party = EvriViaUnit.TargetAreaInfo.Party.Enemy;
				targetArea.target = EvriViaUnit.TargetAreaInfo.Target.Enemy;
				targetArea.sizeValue1 = 0f;
				targetArea.sizeValue2 = 0f;

				// false is passed as the second FindTargets argument, as in most searches in this
				// class; Resurrection is the one that passes true.
				EvriViaUnit[] affectedUnit = unit.FindTargets(targetArea, false);
				foreach (EvriViaUnit targetUnit in affectedUnit) {
					attackInfo.targetArea.position = targetUnit.cachedTransform.position;

					// Close-range strikes all start after the same param 3 delay, with no 0.2 s
					// stagger between them.
					EvriViaController.sharedInstance.StartCoroutine(
						MakeFirestorm(function, duration, distanceBetweenTarget, delay, delay2, attackInfo)
					);
				}
			}

		} else if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			// Step 4 plays skill_02 once and waits its clip length before step 6.
			function.SetTimer(skill.unit.animator.PlayAnimation("skill_02", WrapMode.Once), ++function.step);
		} else if (function.step == 6) {
			EvriViaSkillBase skill = function.skill;
			// skill_05_01 loops, and the length returned here sets how long the loop holds before
			// the step-8 branch returns to idle.
			function.SetTimer(skill.unit.animator.PlayAnimation("skill_05_01", WrapMode.Loop, true, true, 1f), ++function.step);
		}
		return false;
	}

	/// <summary>
	/// One fire strike over time. An empty FireStorm anchor is placed at the target position, then
	/// after startDelay one of three indicator variants appears under it. After eruptDelay the
	/// blast appears, the skill attack lands, the camera shakes and the indicator flattens. After
	/// duration the indicator particles stop, and the anchor with both effects is destroyed 3 s
	/// later.
	/// </summary>
	public System.Collections.IEnumerator MakeFirestorm(TriggerFunction function, float startDelay, float eruptDelay, float duration, float radius, EvriViaUnit.SkillAttackInfo skillAttackInfo)
	{
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;

		GameObject go = new GameObject("FireStorm");
		go.transform.position = skillAttackInfo.targetArea.position;

		// 부드러운 이펙트 연출을 위해 파편 위치는 미리 잡아줌
		yield return new WaitForSeconds(startDelay);

		// Random.Range with int bounds excludes the upper bound, so rand is 0, 1 or 2. 0 loads the
		// plain indicator name, while 1 and 2 append _01 or _02.
		int rand = UnityEngine.Random.Range(0,3);
		GameObject effect1 = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>("Eff1_FlameStrike_indi" + (rand>0?"_0"+rand:string.Empty) ) ) as GameObject;
		// When the indicator cannot be instantiated, the whole strike, including its damage, is
		// skipped.
		if (effect1 != null) {
			effect1.transform.parent = go.transform;
			effect1.transform.localPosition = Vector3.zero;
			
			yield return new WaitForSeconds(eruptDelay);
			GameObject effect2 = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>("Eff1_FlameStrike") ) as GameObject;
			effect2.transform.parent = go.transform;
			effect2.transform.localPosition = Vector3.zero;
			// Damage lands when the blast appears, in the area whose position the caller set
			// before starting this coroutine.
			unit.SkillAttack(skillAttackInfo);

			EvriViaController.sharedInstance.gameDirector.Shake(0.5f, 1);
			// Tweens the indicator's scale to (0, 1, 0) over 1 s so it flattens away while the
			// blast plays.
			Go.to(effect1.transform, 1, new GoTweenConfig().scale(new Vector3(0,1,0)) );

			yield return new WaitForSeconds(duration);
			ParticleSystem[] effects = effect1.transform.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem effect in effects) {
				// Stop(true) also stops child particle systems. The 3 s delay on Destroy lets the
				// stopped particles fade before the anchor and its children are removed.
				effect.Stop(true);
			}
			GameObject.Destroy(go, 3f);
		}

	}


	/// <summary>
	/// Channelled skill. Step 2 plays the target-side animation, faces the skill position or
	/// target, and may start a range watch. Step 4 plays the caster loop and installs an onEndSkill
	/// callback that removes the named effect, its damage area and the range watch. When no effect
	/// is named, step 4 also starts periodic _Earthquake pulses that the callback stops. Step 6
	/// goes idle, calls EndSkill and finishes. Params: 0–1 target animation and delay, 2–3 caster
	/// animation and delay, 4 effect name, 5–12 pulse and knockback settings, 13 loop flag, 14
	/// wanted in-range state, 15 whether to watch range.
	/// </summary>
	public bool Channeling(TriggerFunction function, object[] param) {
		if (function.step == 6) {
			EvriViaSkillBase skill = function.skill;
			skill.unit.animator.PlayIdleAnimation();

			skill.EndSkill();
			return true;
		}

		if (function.step == 0) {
			function.SetTimer(0f, ++function.step);

		} else if (function.step == 2) {
			// Target Animation
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			string targetAnimation = param[0].ToString();
			float targetDelay = ObjectToFloat( param[1] );
			bool loopAnimation = bool.Parse( param[13].ToString() );

			float duration = 0f;
			if (!string.IsNullOrEmpty(targetAnimation)) {
				// With an empty target animation name nothing is played and duration stays 0.
				duration = unit.animator.PlayAnimation(targetAnimation, loopAnimation?WrapMode.Loop:WrapMode.Once, true, true, 0f, false);
			}
			// Wait rule: a one-shot clip with delay 0 waits the clip length, and every other case
			// waits the delay. For example, loop = false, delay = 0 and a 1.2 s clip wait 1.2 s;
			// loop = true with delay = 0 waits 0 s.
			function.SetTimer( (!loopAnimation && targetDelay == 0f? duration : targetDelay), ++function.step);
			function.count = 0;

			// A skill position differing from defaultPosition takes precedence over the skill
			// target for facing; with neither, the unit keeps its current facing.
			if (skill.position != EvriViaSkillBase.defaultPosition) {
				skill.unit.LookAt(skill.position);
			} else if (skill.target != null) {
				skill.unit.LookAt(skill.target.cachedTransform.localPosition);
			}

			bool setTransform = bool.Parse( param[15].ToString() );
			Coroutine checkInRange = null;
			if (setTransform) {
				// The watch runs on the unit itself. Param 14 is the close-target state that ends
				// the wait, and param 4 names the effect to remove when it does.
				checkInRange = unit.StartCoroutine(_CheckInRange(skill, bool.Parse( param[14].ToString() ), param[4].ToString() ));
			}
			// Stored even when null, so a handle from an earlier cast of the same skill is
			// replaced and the end callback cannot stop a stale coroutine.
			checkInRangeCoroutines[skill] = checkInRange;
		
		} else if (function.step == 4) {
			// Caster Animation
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			string casterAnimation = param[2].ToString();
			float casterDelay = ObjectToFloat( param[3] );
			string effect = param[4].ToString();

			if (!string.IsNullOrEmpty(casterAnimation)) {
				// The caster loop receives casterDelay as its fifth argument, the same value that
				// sets the stage length below.
				unit.animator.PlayAnimation(casterAnimation, WrapMode.Loop, true, true, casterDelay, false);
			}

			// casterDelay is also how long step 4 lasts before the step-6 branch ends the skill.
			function.SetTimer(casterDelay, ++function.step);
			function.count = 0;

			// With an effect name the end callback only cleans up. Without one, an _Earthquake
			// coroutine is started here and the callback stops it as well.
			if (!string.IsNullOrEmpty(effect)) {
				skill.onEndSkill = delegate {
					EvriViaDamageArea damageArea = null;
					// Looks for the effect first by its exact name, then with the "(Clone)" suffix
					// Unity gives instantiated copies. GameObject.Find only returns active
					// objects.
					GameObject go = GameObject.Find(effect);
					if (go == null) {
						go = GameObject.Find(effect + "(Clone)");
					}
					if (go == null) {
						// When no object matches, the first EvriViaDamageArea anywhere under the
						// caster is removed instead.
						damageArea = unit.transform.GetComponentInChildren<EvriViaDamageArea>();
					} else {
						damageArea = go.GetComponent<EvriViaDamageArea>();
					}
					if (damageArea != null) {
						damageArea.Destroy();
					}
					if (go != null) {
						GameObject.Destroy(go, 1f);
					}
					// The range check is stopped through the handle stored when it started.
					Coroutine checkInRange;
					if (checkInRangeCoroutines.TryGetValue(skill, out checkInRange) && checkInRange != null) {
						unit.StopCoroutine(checkInRange);
					}
				};
			} else {
				float term = ObjectToFloat( param[5] );
				float knockBackDuration = ObjectToFloat( param[6] );
				float knockBackFlightTime = ObjectToFloat( param[7] );
				float knockBackDistance = ObjectToFloat( param[8] );
				float knockBackHeight = ObjectToFloat( param[9] );
				bool knockBackLayBack = bool.Parse( param[10].ToString() );
				bool random = bool.Parse( param[11].ToString() );
				int buffId = ObjectToInt( param[12] );
				// Pulses last casterDelay seconds, spaced by param 5. For example, casterDelay 3
				// with term 0.5 gives int(3 / 0.5) = 6 pulses, each applying damage, buff param 12
				// and, when param 6 > 0, knockback from params 6–10.
				Coroutine coroutine = unit.StartCoroutine(_Earthquake(skill, casterDelay, term, knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, knockBackLayBack, random, buffId, false, false));
				// The coroutine handle is captured by this closure, so ending the skill stops the
				// pulses even when they have time left.
				skill.onEndSkill = delegate {
					if (coroutine != null) {
						unit.StopCoroutine(coroutine);
					}
					Coroutine checkInRange;
					if (checkInRangeCoroutines.TryGetValue(skill, out checkInRange) && checkInRange != null) {
						unit.StopCoroutine(checkInRange);
					}

					EvriViaDamageArea damageArea = null;
					GameObject go = GameObject.Find(effect);
					if (go == null) {
						go = GameObject.Find(effect + "(Clone)");
					}
					if (go == null) {
						damageArea = unit.transform.GetComponentInChildren<EvriViaDamageArea>();
					} else {
						damageArea = go.GetComponent<EvriViaDamageArea>();
					}
					if (damageArea != null) {
						damageArea.Destroy();
					}
					if (go != null) {
						GameObject.Destroy(go, 1f);
					}
				};
			}
		}

		return false;
	}

	/// <summary>
	/// Polls every 0.1 s until haveCloseAttackTarget equals inRange, then returns the unit to idle,
	/// cancels the skill and removes the effect and its damage area the same way the end callback
	/// does. With inRange true it waits for a close target to appear; with false it waits for the
	/// close target to leave.
	/// </summary>
	private System.Collections.IEnumerator _CheckInRange(EvriViaSkillBase skill, bool inRange, string effect) {
		EvriViaUnit unit = skill.unit;
		// If the state already matches when the coroutine starts, the loop never yields. Unity
		// runs a coroutine up to its first yield inside StartCoroutine, so in that case the skill
		// is cancelled during the StartCoroutine call.
		while (inRange != unit.haveCloseAttackTarget) {
			yield return new WaitForSeconds(0.1f);
		}

		unit.animator.PlayIdleAnimation();
		skill.Cancel();
		
		EvriViaDamageArea damageArea = null;
		GameObject go = GameObject.Find(effect);
		if (go == null) {
			go = GameObject.Find(effect + "(Clone)");
		}
		
		if (go == null) {
			damageArea = unit.transform.GetComponentInChildren<EvriViaDamageArea>();
		} else {
			damageArea = go.GetComponent<EvriViaDamageArea>();
		}
		if (damageArea != null) {
			damageArea.Destroy();
		}
		if (go != null) {
			GameObject.Destroy(go, 1f);
		}
	}

	/// <summary>
	/// Boss channel that deals damage in ticks. Step 0 checks the boss's state and arms the first
	/// tick timer from param 0. Every later even step may stop the script for skill 1107 or 1103,
	/// creates the effect on the first tick, then deals one scaled hit and re-arms the timer for
	/// the next tick. Apart from those stop rules, and the busy check on the first tick, the script
	/// keeps ticking.
	/// </summary>
	public bool HellBlaze(TriggerFunction function, object[] param) {
		if(function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaBoss boss = (EvriViaBoss)skill.unit;

			float duration = 0f;
			// Outside phase 3 the cast stays at step 0 while the boss has a current skill (a
			// nonzero ID), retrying on each call.
			if (boss.GetPhase() != 3) {
				if (boss.GetCurrentSkillID(false) != 0) {
					return false;
				}

				duration = 2f;
			}

			// param 0 is the tick interval, used both for this first wait and for every later
			// tick.
			duration = ObjectToFloat(param[0]);

			function.SetTimer( duration, ++function.step);
			function.count = 0;

		} else if(function.step % 2 == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaBoss boss = (EvriViaBoss)skill.unit;

			// Skill 1107 runs only while the boss is alive and in phase 3. When either stops
			// holding, the HellBlaze<id> effect's particles stop, the object is removed after 2 s
			// and the script ends.
			if(skill.id == 1107) {
				if(boss.GetPhase() != 3 || !boss.isAlive) {
					GameObject go = GameObject.Find("HellBlaze" + skill.id);

					if(go != null) {
						ParticleSystem[] fx = go.GetComponentsInChildren<ParticleSystem>();
						foreach(ParticleSystem p in fx) {
							p.Stop();
						}

						GameObject.Destroy(go,2f);
					}

					return true;
				}
			}

			// Skill 1103 ends under the opposite conditions: a close target appears, the boss
			// enters phase 3, or the boss dies. The boss returns to idle before the effect is
			// removed.
			if(skill.id == 1103) {
				if(skill.unit.haveCloseAttackTarget || boss.GetPhase() == 3 || !boss.isAlive) {
					skill.unit.animator.PlayIdleAnimation();
					
					GameObject go = GameObject.Find("HellBlaze" + skill.id);
					
					if(go != null) {
						ParticleSystem[] fx = go.GetComponentsInChildren<ParticleSystem>();
						foreach(ParticleSystem p in fx) {
							p.Stop();
						}
						
						GameObject.Destroy(go,2f);
					}
					
					return true;
				}
			}

			// First tick only. The script ends if the boss already has a current skill. Otherwise
			// skill_03 loops outside phase 3, the speech shows, and the effect is parented under
			// an object named HellBlaze plus the skill id. The stop branches find it by that name.
			if(function.step == 2) {
				if(boss.GetCurrentSkillID(false) != 0) {
					return true;
				} else if(boss.GetPhase() != 3)
					skill.unit.animator.PlayAnimation("skill_03", WrapMode.Loop);

				if(function.step == 2) {
					skill.ShowSpeech(null);
				}

				GameObject parent = new GameObject("HellBlaze" + skill.id);
				GameObject effect = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>("Eff1_HellBlaze")) as GameObject;
				effect.transform.parent = parent.transform;
			}

			float attackTick = ObjectToFloat(param[0]);
			float attackMultiple = ObjectToFloat(param[1]);
			function.SetTimer( attackTick , ++function.step);
			
			EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;
			// Each tick's damage grows with the boss's intBuffer. With param 1 = 0.5 and intBuffer
			// 2 the hit is base × (1 + 0.5 × 2) = 2× base.
			attackInfo.damage *= 1f + (attackMultiple * boss.intBuffer);
			skill.unit.SkillAttack(attackInfo);
		}

		return false;
	}


	/// <summary>
	/// Fires in a single call. Two stones are placed at two different random rockPosition slots
	/// facing the caster, and their fall coroutines start. A knockback debuff goes to each unit in
	/// the skill's target area, the camera shakes, and the handler returns true at once while the
	/// coroutines continue.
	/// </summary>
	public bool FireNova(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		Vector3 showPos = skill.unit.cachedTransform.position;

		int randomPos = UnityEngine.Random.Range(0, rockPosition.Length);
		int randomPos2 = UnityEngine.Random.Range(0, rockPosition.Length);
		// Redraws the second slot until it differs from the first, so the two stones never share a
		// spot.
		while (randomPos == randomPos2) {
			randomPos2 = UnityEngine.Random.Range(0, rockPosition.Length);
		}

		UnityEngine.Object m_prefab = EvriViaResourceManager.LoadCharacter("AgniosStone");

		GameObject rockGo1 = GameObject.Instantiate(m_prefab) as GameObject;
		GameObject rockGo2 = GameObject.Instantiate(m_prefab) as GameObject;

		(rockGo1.GetComponent<Animation> () as Animation).Stop();
		(rockGo2.GetComponent<Animation> () as Animation).Stop();

		rockGo1.transform.position = rockPosition[randomPos];
		rockGo2.transform.position = rockPosition[randomPos2];
		
		// LookAt with an x-axis up vector, followed by the rotation reset below, which keeps only
		// yaw so the stones stand upright while facing the caster.
		rockGo1.transform.LookAt(showPos, new Vector3(1,0,0));
		rockGo2.transform.LookAt(showPos, new Vector3(1,0,0));

		rockGo1.transform.rotation = Quaternion.Euler(new Vector3(0, rockGo1.transform.rotation.eulerAngles.y, 0));
		rockGo2.transform.rotation = Quaternion.Euler(new Vector3(0, rockGo2.transform.rotation.eulerAngles.y, 0));

		// Only the first stone gets the Pathfinding TileHandlerHelper, updating every 0.5 s;
		// StoneAnimation later destroys each stone's NavmeshCut.
		TileHandlerHelper helper = rockGo1.AddComponent<TileHandlerHelper>();
		helper.updateInterval = 0.5f;

		// Landing damage area: a 5-unit circle on the enemy side. Its position is filled in by
		// StoneAnimation at impact.
		EvriViaUnit.TargetAreaInfo target;
		target = new EvriViaUnit.TargetAreaInfo();
		target.target = EvriViaUnit.TargetAreaInfo.Target.Position;
		target.party = EvriViaUnit.TargetAreaInfo.Party.Enemy;
		target.area = EvriViaUnit.TargetAreaInfo.Area.Circle;
		target.sizeValue1 = 5f;

		// The order in which the stones break depends on their x. If the first slot's x is at
		// least the second's, both stand 9 s, breaking 13.4 s and 13.9 s after the cast. Otherwise
		// the first stands 9.5 s and the second 8.5 s, and both break at 13.9 s and 13.4 s in the
		// other order. The second stone always lands 0.5 s after the first.
		bool warning = rockPosition[randomPos].x >= rockPosition[randomPos2].x;// 돌위치 x좌표로 체크
		EvriViaController.sharedInstance.StartCoroutine(StoneAnimation(rockGo1, skill.unit, 4.0f, 0.4f, warning ? 9f : 9.5f, target));
		EvriViaController.sharedInstance.StartCoroutine(StoneAnimation(rockGo2, skill.unit, 4.5f, 0.4f, warning ? 9f : 8.5f, target));

		EvriViaUnit[] targets;
		targets = skill.unit.FindTargets(skill.targetAreaInfo, false);
		// Knockback debuff keyed by skill id, level 1, 2 s duration, with param 0 as distance and
		// param 1 as flight time.
		foreach(EvriViaUnit targetUnit in targets)
			targetUnit.AddBuff(GetKnockBackDebuff(skill.id, 1, 2.0f, ObjectToFloat( param[0] ), ObjectToFloat( param[1] )), skill.unit);

		EvriViaController.sharedInstance.gameDirector.Shake(3,1);

		return true;
	}
	
	/// <summary>
	/// One stone's life. A warning circle appears at the stone spot, then the stone and its dust
	/// stay hidden for startDelay. They then appear and the fall clip plays. On landing a sound
	/// plays, the camera shakes, and buff 1104 goes to each unit in the circle at the stone's
	/// position. After life the break clip plays, the NavmeshCut is removed, and the stone sinks to
	/// y = -10 before being destroyed.
	/// </summary>
	private System.Collections.IEnumerator StoneAnimation(GameObject go, EvriViaUnit unit, float startDelay, float fallTime, float life, EvriViaUnit.TargetAreaInfo area) 
	{
	
		Animation animation = go.GetComponent<Animation>();

		GameObject part = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>( "Eff5_Dust_01"), go.transform.position, Quaternion.identity ) as GameObject;

		
		// The indicator lasts startDelay + fallTime, so it disappears as the stone lands. It sits
		// 2 units above the stone's base position.
		unit.ShowCircleIndicator(area.sizeValue1, area.sizeValue2, go.transform.position + new Vector3(0, 2f, 0), startDelay + fallTime, 0f);
		go.SetActive(false);
		part.SetActive(false);


		yield return new WaitForSeconds(startDelay);

		go.SetActive(true);
		part.SetActive(true);

		animation.Play("fall");
		yield return new WaitForSeconds(fallTime);

		SoundManager.PlaySFX("SND_Agnios_Skill_05_01");
		EvriViaController.sharedInstance.gameDirector.Shake(1, 1);

		// The area position is taken only now, from the stone's actual position.
		area.position = go.transform.position;

		EvriViaUnit[] targets;
		targets = unit.FindTargets(area, false);
		foreach(EvriViaUnit targetUnit in targets) {
			// Buff 1104 at level 1 is looked up for each target. Targets are skipped when the buff
			// manager has no such buff.
			EvriViaBuff knockBack = EvriViaController.sharedInstance.buffManager.GetBuffByID(1104, 1);

			if(knockBack != null)
				targetUnit.AddBuff(knockBack, unit);

		}

		yield return new WaitForSeconds(life);
		
		SoundManager.PlaySFX("SND_Agnios_Skill_05_02");
		animation.Play("break");
		// Removing the NavmeshCut component lets the pathfinding navmesh reopen the stone's
		// footprint while the break plays.
		GameObject.Destroy(go.GetComponent<NavmeshCut>());
		Vector3 pos = go.transform.position;
		pos.y = -10f;

		// The sink tween starts 2 s after the break and runs 4 s, moving the stone to y = -10
		// while keeping its x and z.
		Go.to(go.transform, 4f, new GoTweenConfig().setDelay(2f).localPosition(pos));

		// 6 s covers the 2 s tween delay plus the 4 s sink, so the stone is destroyed only after
		// it has dropped out of view.
		yield return new WaitForSeconds(6f);

		GameObject.Destroy(go);
	}

	/// <summary>
	/// Breath attack in stages: charge-in, charge-shot, charge-out, the breath-start effect on the
	/// head bone, removal of that effect, and the main breath with a looped sound and a damage area
	/// under the head. Finally the unit goes idle, turning is restored and EndSkill runs. Params 0,
	/// 1, 3 and 4 name clips, 2 and 5 are optional hold times, and 7 is the breath damage; param 6
	/// is read but step 10 always plays skill_01_03.
	/// </summary>
	public bool RuinBreath(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			string animChargeIn = param[0].ToString();

			// Auto-turning toward the attack target is off for the whole breath and comes back on
			// only at step 12. The fixed yaw of -90 set next is therefore held throughout.
			unit.rotatesToAttackTarget = false;
			unit.cachedTransform.localEulerAngles = new Vector3(0,-90,0);
			float duration = unit.animator.PlayAnimation(animChargeIn, WrapMode.Once);

			function.SetTimer(duration, ++function.step);

		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			string animChargeShot = param[1].ToString();
			float duration2 = ObjectToFloat( param[2] );

			// A positive hold time loops the clip and waits that many seconds; otherwise the clip
			// plays once and its length is the wait.
			float nextDuration =  unit.animator.PlayAnimation(animChargeShot, duration2 > 0 ? WrapMode.Loop : WrapMode.Once);

			function.SetTimer(duration2 > 0 ? duration2 : nextDuration, ++function.step);

		} else if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			string animChargeOut = param[3].ToString();

			float duration3 = unit.animator.PlayAnimation(animChargeOut, WrapMode.Once);
		
			function.SetTimer(duration3, ++function.step);
			

		} else if (function.step == 6) {
			EvriViaSkillBase skill = function.skill;

			EvriViaUnit unit = skill.unit;
			string animRuin = param[4].ToString();
			float duration2 = ObjectToFloat( param[5] );

			skill.ShowSpeech(null);
			float animeRuinLength = skill.unit.animator.PlayAnimation(animRuin, duration2 > 0 ? WrapMode.Loop : WrapMode.Once);
		
			// 0.1 s is taken off the wait, and step 8 then waits exactly 0.1 s. For example, a
			// hold of 3 s gives 2.9 s here.
			function.SetTimer((duration2 > 0 ? duration2 : animeRuinLength)-0.1f, ++function.step);

			// The rig must contain this exact bone path. Transform.Find returns null otherwise,
			// and reading .gameObject from null throws.
			GameObject faceGo = skill.unit.cachedTransform.Find("Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck/Bip001 Head").gameObject;
			GameObject effectGO = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>("Eff1_RuinBreath_Start") ) as GameObject;
			// Renamed so step 8 can find this child under the head by the same string.
			effectGO.name="Eff1_RuinBreath_Start";
			effectGO.transform.parent = faceGo.transform;
			effectGO.transform.localRotation = Quaternion.Euler(new Vector3(0,90,-90));	
			effectGO.transform.localPosition = Vector3.zero;

			EvriViaDamageArea eft = effectGO.GetComponent<EvriViaDamageArea>();


			if (eft != null) {
				eft.checkBehindObject = true;
			}

		} else if (function.step == 8) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			function.SetTimer(0.1f, ++function.step);
			

			GameObject faceGo = skill.unit.cachedTransform.Find("Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck/Bip001 Head").gameObject;
			// FindChild with a plain name looks only at direct children, which matches the
			// parenting done at step 6.
			Transform effectTrans = faceGo.transform.FindChild("Eff1_RuinBreath_Start");


			if (effectTrans != null) {
				ParticleSystem[] particleSystems = effectTrans.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem particleSystem in particleSystems) {
					particleSystem.Stop();
				}
				// Particles stop at once, and the object is destroyed 2 s later so particles
				// already emitted can finish.
				GameObject.Destroy (effectTrans.gameObject, 2f);
			}

		} else if (function.step == 10) {
			EvriViaSkillBase skill = function.skill;
			
			EvriViaUnit unit = skill.unit;
			string animRunLoop = param[6].ToString();
			float duration3 = unit.animator.PlayAnimation("skill_01_03", WrapMode.Once);
			function.SetTimer(duration3, ++function.step);
			// The looped sound handle goes into the static field so step 12 can stop it.
			ruinBreathSFX = SoundManager.PlaySFX( "SND_Agnios_Skill_06", true, 0.5f );

			GameObject faceGo = unit.cachedTransform.Find("Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck/Bip001 Head").gameObject;



			// Expects a child named Eff1_RuinBreath under the head bone carrying an
			// EvriViaDamageArea. This method does not create that child.
			EvriViaDamageArea effectDamageArea = faceGo.transform.FindChild("Eff1_RuinBreath").GetComponent<EvriViaDamageArea>();
			if (effectDamageArea != null) {
				effectDamageArea.stopImmediately = true;
				// Damage is set only when the area has none yet, so later casts keep the damage
				// from the first cast that set it.
				if (!effectDamageArea.isSetDamage) {
					// The damage from param 7 is written to a local copy. SetDamage is then given
					// that copy.
					EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;
					attackInfo.damage = ObjectToFloat( param[7] );
					effectDamageArea.SetDamage (skill.unit, attackInfo, 0, 0, 0, null, null);
				}
				// The area is active for 90% of the clip minus 0.4 s, after a 0.4 s lead. A 2 s
				// clip gives 2 × 0.9 − 0.4 = 1.4 s.
				effectDamageArea.SetActive(true, (duration3*0.9f)-0.4f,  0.4f, 0f, false);
				effectDamageArea.checkBehindObject = true;
			}

		} else if (function.step == 12) {
			// Stops the looped breath sound started at step 10 before the unit goes idle.
			SoundManager.StopSFXObject(ruinBreathSFX);
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			unit.animator.PlayIdleAnimation();

			unit.rotatesToAttackTarget = true;

			skill.EndSkill();
			return true;

		}
		return false;
	}

	/// <summary>
	/// Launches eight fireballs in one call and returns true while they fly. Eight distinct
	/// firePosition slots are chosen, and a three-point spline is built from a fixed launch point
	/// through a high control point to each target. Each ball follows its spline for 15 s, the
	/// first starting 3 s after the cast and the rest 1.5 s apart. When a ball starts, a 3-unit
	/// warning circle appears. When it lands, an appear effect shows, minion 5301 spawns at the
	/// boss's level, and every unit in the skill area there is damaged.
	/// </summary>
	public bool FireBall(TriggerFunction function, object[] param) 
	{
		EvriViaSkillBase skill = function.skill;
		EvriViaBoss boss = (EvriViaBoss)skill.unit;

		UnityEngine.Object stonePrefab = EvriViaResourceManager.Load<GameObject>("Eff1_FireBall_Shot_old");
		
		Vector3 startBasicPos = new Vector3(18.5f, 3f, 0);
		// Hidden parking spot far above the arena where each ball sits until its tween begins.
		Vector3 destBasicPos = new Vector3(18.5f, 1000, 0);
		
		// Eight indexes, each drawn and redrawn until it matches no earlier one. This needs at
		// least eight table entries; the table has 24.
		int[] randomPos = new int[8];

		randomPos[0] = UnityEngine.Random.Range(0, firePosition.Length);
		for (int i = 1; i < 8; i++) {
			randomPos[i] = UnityEngine.Random.Range(0, firePosition.Length);
			for (int j = 0; j < i; j++) {
				while (randomPos[j] == randomPos[i]) {
					randomPos[i] = UnityEngine.Random.Range(0, firePosition.Length);
				}
			}
		}
		// shootDelay is used as the y height of each spline's middle point, 20 units up.
		float shootDelay = 20f;

		EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;
		
		for (int i = 0; i < 8; i++) {
			// Every table point is shifted 10 units on x, so (3, 0, -9) becomes (13, 0, -9).
			Vector3 targetPosition = firePosition[randomPos[i]] + new Vector3(10,0,0);

			// The middle point sits four fifths of the way from the launch point to the target on
			// x and z, at height 20. For target (13, 0, -9) from (18.5, 3, 0) it is (14.1, 20,
			// -7.2).
			Vector3[] path = new Vector3[3] 
			{
				startBasicPos,
				new Vector3(startBasicPos.x + ((targetPosition.x - startBasicPos.x) / 5f) * 4f, shootDelay, 
				            startBasicPos.z + ((targetPosition.z - startBasicPos.z) / 5f) * 4f),
				targetPosition
			};
			
			GoSpline stonePath = new GoSpline(path);
			
			GameObject stoneObject = GameObject.Instantiate(stonePrefab) as GameObject;

			stoneObject.transform.position = destBasicPos;
			stoneObject.SetActive(false);

			// Ball i starts at 3 + 1.5 × i s: 3 s for the first and 13.5 s for the eighth.
			float delay = 1.5f * i + 3f;
			
			SoundManager.PlaySFX("SND_Agnios_Skill_03_01", false, delay);
			// The tween waits delay seconds, moves linearly along the spline for 15 s, and applies
			// a random local tilt on x and z.
			Go.to(stoneObject.transform, stonePath, 15f, new GoTweenConfig().setDelay(delay).positionPath(stonePath).localRotation(new Vector3(UnityEngine.Random.Range(-8 , -15), 0, UnityEngine.Random.Range(-8 , -15)), true).setEaseType(GoEaseType.Linear).onBegin(delegate (AbstractGoTween obj) {
				
				// The warning circle lasts 15 s, the full flight, and the ball becomes visible at
				// the same moment.
				boss.ShowCircleIndicator(3.0f, 0, targetPosition, 15, 0.0f);
				stoneObject.SetActive(true);
			}).onComplete(delegate (AbstractGoTween obj ) {
				
				EvriViaController.sharedInstance.StartCoroutine( CreateAutoDestroyObject("Eff1_FireSpirit_appear", targetPosition, Quaternion.identity, 1f) );
				
				GameObject.Destroy(stoneObject);
				// The minion spawns where the ball lands and is set up by the boss.
				EvriViaUnit m_notMeBossUnit = boss.CreateMinion("5301", targetPosition, boss.level);
				
				boss.SetupMinion(m_notMeBossUnit);

				// All eight landing closures share this captured attackInfo. Each writes its own
				// landing point just before searching for targets there.
				attackInfo.targetArea.position = targetPosition;
				SoundManager.PlaySFX("SND_Agnios_Skill_03_02");
				foreach (EvriViaUnit targetUnit in skill.unit.FindTargets(attackInfo.targetArea, false)) {
					targetUnit.SkillDamage(skill.unit, attackInfo.damage, attackInfo.trueDamage, attackInfo.attackType, attackInfo.elementType);
				}
				
			}));
		}
		return true;
	}

	/// <summary>
	/// Strike with follow-up. Step 0 arms an immediate timer. Step 2 shows the speech and plays
	/// skill_03 once. During step 3 the clip's normalized time is polled to land up to four hits at
	/// 0.21, 0.39, 0.49 and 0.77, each also giving a knockback debuff to each unit in the area.
	/// Step 4 starts skill 1144 when a close target exists, or 1145 otherwise, and ends the script.
	/// </summary>
	public bool GaleCrush(TriggerFunction function, object[] param) {
		// Tested first, so the follow-up skill is chosen as soon as step 4 is reached.
		if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			if (skill.unit.haveCloseAttackTarget) {
				skill.unit.StartSkill(1144, 0);
			} else {
				skill.unit.StartSkill(1145, 0);
			}

			skill.unit.animator.PlayIdleAnimation();
			// The step is moved past 4 before returning true, so another call would not start the
			// follow-up skill again.
			++function.step;
			
			//
			// End Skill
			//
			
			return true;
		
		} else if (function.step == 0) {
			function.SetTimer(0f, ++function.step);
			function.count = 0;
		
		} else {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			// Animation
			if (function.step % 2 == 0) {
				if (function.step == 2) {
					skill.ShowSpeech(null);
				}

				int index = (function.step - 2) / 2;
				string casterAnimation = "skill_03";
				function.SetTimer(unit.animator.PlayAnimation(casterAnimation, WrapMode.Once), ++function.step);
				
			} 
			// Attack
			else {
				int index = (function.step - 2) / 2;
				float[] casterDelays = new float[] { 0.21f, 0.39f, 0.49f, 0.77f };
				
				float count = casterDelays.Length;
				// function.count survives between calls at step 3, so each mark fires once after
				// its time has passed. If several marks pass within one frame, they fire on
				// successive calls, one per call.
				if (count > 0 && function.count < count) 
				{
					float casterDelay = casterDelays[function.count];
					float timer = unit.animator.GetNormalizeTime();
					
					EvriViaUnit[] attackedUnits = unit.FindTargets(skill.baseAttackInfo.targetArea, false);
					float divisor = attackedUnits.Length == 0 ? 1 : attackedUnits.Length;
					EvriViaUnit.SkillAttackInfo baseAttack = skill.baseAttackInfo;
					baseAttack.damage /= divisor;

					if (casterDelay <= timer) {
						
						++function.count;
						
						unit.SkillAttack(skill.baseAttackInfo);
						foreach (EvriViaUnit targetUnit in attackedUnits) {
							// Knockback debuff keyed by skill id, level 1, 3 s duration, 4.5 units
							// distance, 0.2 s flight.
							targetUnit.AddBuff(GetKnockBackDebuff(skill.id, 1, 3f, 4.5f, 0.2f), unit);
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Single heavy hit. Step 0 waits until this skill is the unit's current one, then faces the
	/// traced target. Step 2 shows the speech and plays skill_05. Step 3 waits for the clip to pass
	/// 0.8 normalized time. It then attacks once, gives buff 1144 to each unit in the area, and
	/// spawns a 1 s effect at the caster. Step 4 returns to idle.
	/// </summary>
	public bool HeartBreak(TriggerFunction function, object[] param) {
		if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			skill.unit.animator.PlayIdleAnimation();
			return true;
		}

		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			// Until this skill is current, the handler returns without advancing and retries at
			// step 0.
			if (skill.id != unit.GetCurrentSkillID(false)) {
				return false;
			}

			if (unit.tracingTarget != null) {
				unit.LookAt(unit.tracingTarget.cachedTransform);
			}

			function.SetTimer(0f, ++function.step);
			
		} else {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			// Animation
			if (function.step % 2 == 0) {
				if (function.step == 2) {
					skill.ShowSpeech(null);
				}
				function.SetTimer(unit.animator.PlayAnimation("skill_05", WrapMode.Once), ++function.step);
				
			} 
			// Attack
			else {
				float count = 1;
				// The hit count is 1, so the attack, buffs and effect happen only once per cast.
				if (count > 0 && function.count < count) {
					float duration = 0.8f;
					float timer = unit.animator.GetNormalizeTime();
					
					if (duration <= timer) {
						
						++function.count;
						
						EvriViaUnit[] attackedUnits = unit.FindTargets(skill.baseAttackInfo.targetArea, false);
						float divisor = attackedUnits.Length == 0 ? 1 : attackedUnits.Length;
						EvriViaUnit.SkillAttackInfo baseAttack = skill.baseAttackInfo;
						baseAttack.damage /= divisor;
						unit.SkillAttack(skill.baseAttackInfo);
						

						foreach (EvriViaUnit targetUnit in attackedUnits) {
							EvriViaBuff buff = EvriViaController.sharedInstance.buffManager.GetBuffByID(1144, 1);
							if (buff != null) {
								targetUnit.AddBuff(buff, unit);
							}
						}

						// The effect copies the caster's position and rotation and is destroyed
						// after 1 s.
						GameObject go = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>("Eff5_HeartBreak") ) as GameObject;
						go.transform.position = unit.cachedTransform.position;
						go.transform.rotation = unit.cachedTransform.rotation;
						GameObject.Destroy(go, 1f);
						
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Jump slam with a five-clip sequence. Step 0 picks any member of myParty and starts
	/// JumpAfterDelay toward them on the controller. Even steps 2 to 10 play skill_04_01 to
	/// skill_04_05 in order. The second and fourth clips loop for 2.5 s and 1.8 s; the others play
	/// once. Step 12 returns to idle and finishes.
	/// </summary>
	public bool BunkerBuster(TriggerFunction function, object[] param) {
		string[] animations = { 
			"skill_04_01", 
			"skill_04_02", 
			"skill_04_03",
			"skill_04_04", 
			"skill_04_05"
		};

		// Per-clip hold times. 0 plays the clip once and waits its length; a positive value loops
		// it for that many seconds.
		float[] delays = { 
			0f, 
			2.5f, 
			0f, 
			1.8f, 
			0f
		};

		// 4 + (5 − 1) × 2 = 12, the step after the fifth clip's wait.
		if (function.step == 4 + (animations.Length - 1) * 2) {
			EvriViaSkillBase skill = function.skill;
			skill.unit.animator.PlayIdleAnimation();
			return true;
		} 

		// Step 1 is the wait after step 0, so the handler returns false and does nothing while the
		// timer runs.
		if (function.step == 1) {
			return false;
		
		} else if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			function.SetTimer(0f, ++function.step);

			// GetAnyMember's result is used without a check, so myParty must have a member when
			// the skill starts.
			EvriViaUnit partyMember = EvriViaController.sharedInstance.playManager.myParty.GetAnyMember(false);
			Vector3 posCaster = unit.cachedTransform.position;
			Vector3 posPartyMember = partyMember.cachedTransform.position;

			// The landing circle appears now, the jump starts after 3 s and lasts 2 s, so impact
			// comes 5 s after the cast.
			EvriViaController.sharedInstance.StartCoroutine( JumpAfterDelay(unit, skill.baseAttackInfo, posCaster, posPartyMember, 2.0f, 3.0f) );
			
		} else {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			// Animation
			if (function.step % 2 == 0) {
				if (function.step == 2) {
					skill.ShowSpeech(null);
				}

				int index = (function.step - 2) / 2;
				string casterAnimation = animations[index];
				float casterDelay = delays[index];
				float duration = unit.animator.PlayAnimation(casterAnimation, casterDelay == 0 ? WrapMode.Once : WrapMode.Loop);

				function.SetTimer(casterDelay == 0 ? duration : casterDelay, ++function.step);
			}
		}

		return false;
	}

	/// <summary>
	/// Shows a landing circle of the attack's radius at dest for delay + duration, faces dest, and
	/// waits delay. It then leaves a ready effect at the start point and jumps for duration. At
	/// dest it spawns the slam effect, attacks there, and knockback-debuffs each unit in the area.
	/// The ready effect is removed on landing and the slam effect 1 s later.
	/// </summary>
	private System.Collections.IEnumerator JumpAfterDelay(EvriViaUnit unit, EvriViaUnit.SkillAttackInfo skillAttackInfo, Vector3 start, Vector3 dest, float duration, float delay) {
		
		unit.ShowCircleIndicator(skillAttackInfo.targetArea.sizeValue1, 0f,  dest, delay + duration, 0.0f);
		unit.LookAt(dest);
		yield return new WaitForSeconds(delay);
		
		GameObject effect1 = GameObject.Instantiate(EvriViaResourceManager.Load<GameObject>("Eff5_JumpReady")) as GameObject;
		effect1.transform.position = start;

		unit.SimpleJump(duration, 50f, start, dest);
		yield return new WaitForSeconds(duration);
		GameObject.Destroy(effect1);

		GameObject effect2 = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>("Eff5_BunkerBuster") ) as GameObject;
		effect2.transform.position = dest;
		
		// The attack area is moved to the landing point before both the damage and the target
		// search below.
		skillAttackInfo.targetArea.position = dest;
		unit.SkillAttack(skillAttackInfo);
		
		EvriViaUnit[] targets;
		targets = unit.FindTargets(skillAttackInfo.targetArea, false);
		foreach(EvriViaUnit targetUnit in targets) {
			// Buff 1145 must exist in the buff manager. Its duration feeds a knockback of 2 units
			// with 0.2 s flight; units are skipped when it is missing.
			EvriViaBuff buff = EvriViaController.sharedInstance.buffManager.GetBuffByID(1145, 1);
			if(buff != null)
				targetUnit.AddBuff(GetKnockBackDebuff(1145, 1, buff.duration, 2.0f, 0.2f), unit);
		}
		yield return new WaitForSeconds(1.0f);
		GameObject.Destroy(effect2);
	}
	

	/// <summary>
	/// Spear charge. Step 0 picks a target, faces it and stores the point param 0 units ahead in
	/// v3Buffer. Even steps play five clips: the second loops for param 1 s with a camera shake and
	/// a long indicator, the fourth loops for param 2 s, and the fifth for param 3 s while walking
	/// back. During the fourth clip, once 6% has played, the ColliderBox damage area is armed and
	/// the unit thrusts forward. Step 12 goes idle.
	/// </summary>
	public bool SpiralSpearOfRetribution(TriggerFunction function, object[] param) {
		string[] animations = { 
			"skill_01_01", 
			"skill_01_02", 
			"skill_01_03", 
			"skill_01_04",
			"walk" 
		};

		if (function.step == 4 + (animations.Length - 1) * 2) {
			EvriViaSkillBase skill = function.skill;
			skill.unit.animator.PlayIdleAnimation();
			return true;
		} 


		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			function.SetTimer(0f, ++function.step);
			function.count = 0;
			
			// The area is switched to All enemies only to list candidates.
			EvriViaUnit.TargetAreaInfo targetArea = skill.targetAreaInfo;
			targetArea.target = EvriViaUnit.TargetAreaInfo.Target.Enemy;
			targetArea.area = EvriViaUnit.TargetAreaInfo.Area.All;
			EvriViaUnit[] targets = unit.FindTargets(targetArea, false);
			// With exactly one enemy it is taken even if it is the traced target. With several,
			// the traced target is excluded, so the spear switches to another enemy chosen at
			// random.
			if (targets.Length == 1) {
				skill.target = targets[0];
			} else {
				List<EvriViaUnit> tracingTargets = new List<EvriViaUnit>();
				tracingTargets.Clear();
				
				foreach (EvriViaUnit target in targets) {
					if (target != unit.tracingTarget) {
						tracingTargets.Add(target);
					}
				}

				int index = UnityEngine.Random.Range(0, tracingTargets.Count);
				skill.target = tracingTargets[index];
			}

			if (skill.target != null) {
				unit.LookAt(skill.target.cachedTransform);
			}

			float range = ObjectToFloat( param[0] );
			// v3Buffer holds the point param 0 units along the facing set by LookAt just above.
			skill.v3Buffer = TriggerUtility.GetPointOfLookAt(unit.cachedTransform.position, unit.cachedTransform.forward, range);
			
		} else {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			// Animation
			if (function.step % 2 == 0) {
				if (function.step == 2) {
					skill.ShowSpeech(null);
				}

				float speed_03 = ObjectToFloat( param[1] );
				float speed_04 = ObjectToFloat( param[2] );
				float speed_05 = ObjectToFloat( param[3] );
				float speed_01 = ObjectToFloat( param[0] );

				float[] animationSpeeds = new float[] { 
					0, 
					speed_03, 
					0, 
					speed_04, 
					speed_05 
				};

				int index = (function.step - 2) / 2;
				string casterAnimation = animations[index];
				// Zero hold plays once and waits the clip; a positive hold loops for that many
				// seconds. Only the walk clip (index 4) gets true as the fourth argument.
				float animeTime = unit.animator.PlayAnimation(casterAnimation, animationSpeeds[index] == 0 ? WrapMode.Once : WrapMode.Loop, true, index == 4 ? true : false);
				function.SetTimer(animationSpeeds[index] == 0 ? animeTime : animationSpeeds[index], ++function.step);
				if (index == 1) {
					// The shake lasts the loop time plus 1 s with scale 0.4, and the indicator
					// length is forced to 30 for the same loop time.
					EvriViaController.sharedInstance.gameDirector.Shake(animationSpeeds[index] + 1, 0.4f);
					
					EvriViaUnit.TargetAreaInfo areaInfo = skill.targetAreaInfo;
					areaInfo.sizeValue2 = 30;
					
					unit.ShowIndicator(areaInfo, speed_03, 0, false, skill);
				} else if (index == 4) {
					// Speed is param 0 / param 3, which covers the thrust distance in the walk
					// time. A range of 10 over 2 s gives 5.
					unit.ForceMove(skill.v3Buffer, speed_01 / speed_05, false);
				}

				// Attack
			} else if (function.count == 0) {
				int index = (function.step - 2) / 2;
				// Fires during the fourth clip's wait (step 9), as soon as 6% of the clip has
				// played. The count check keeps it to once.
				if (index == 3 && 0.06f <= unit.animator.GetNormalizeTime()) {
					EvriViaSkillBase skillBase = function.skill;
					
					++function.count;
					
					float duration = 0.5f;
					
					EvriViaDamageArea damageArea = unit.cachedTransform.FindChild("ColliderBox").GetComponent<EvriViaDamageArea>();
					// A default knockback is set first. Only when the area has no damage yet, the
					// knockback is replaced by params 5–9, and damage and buff param 4 are set
					// once.
					damageArea.SetKnockBack(0.5f, 0.5f, 3f, 0.2f, true);
					
					if (!damageArea.isSetDamage) {
						int buffId = ObjectToInt( param[4] );
						float knockBackDuration = ObjectToFloat ( param[5] );
						float knockBackFlightTime = ObjectToFloat ( param[6] );
						float knockBackDistance = ObjectToFloat ( param[7] );
						float knockBackHeight = ObjectToFloat ( param[8] );
						bool knockBackLayBack = bool.Parse( param[9].ToString() );
						damageArea.SetKnockBack(knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, knockBackLayBack);
						damageArea.SetDamage(skillBase.unit, skillBase.baseAttackInfo);
						damageArea.SetBuff(buffId, skillBase.level);
					}
					
					damageArea.SetActive(true, duration, 0f, 0f, false);
					
					Vector3 pos = skillBase.v3Buffer;
					// Swap: the stored forward point becomes this move's destination, and v3Buffer
					// records where the thrust started. The fifth clip later walks the unit back
					// to that point.
					skillBase.v3Buffer = unit.cachedTransform.position;

					float extraLength = ObjectToFloat( param[0] ); 
					// Covers param 0 in 0.5 s, so a range of 10 moves at speed 20.
					float spearSpeed = extraLength / duration;
					unit.ForceMove(pos, spearSpeed, false);
				}
			}
		}
		return false;
	}


	/// <summary>
	/// After param 0 seconds, heals the first member of otherParty by the param 1 value, with the
	/// caster as the source, then finishes.
	/// </summary>
	public bool TheodorStatueHeal(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			function.SetTimer(ObjectToFloat(param[0]), ++function.step);
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			EvriViaUnit target = EvriViaController.sharedInstance.playManager.otherParty.members[0];

			float healPercent = ObjectToFloat(param[1]);
			target.Heal(unit, healPercent);

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 0 seconds, spawns param 2 minions at fixed points on the x and z axes, each at
	/// the caster's level. Each minion shows effect param 3 and its element's default effect. Names
	/// come from param 1, which may be one string or a string array.
	/// </summary>
	public bool TheodorSummonStatue(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			function.SetTimer(ObjectToFloat(param[0]), ++function.step);
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			string single = param[1].ToString();
			// A single string becomes a one-element list, and a non-string param is cast to
			// string[].
			string[] multiple = new string[]{single};

			if (!param[1].GetType().Equals(typeof(string))) {
				multiple = (string[])param[1];
			}
			
			int count = ObjectToInt(param[2]);
			
			string effect = param[3].ToString();
			int position = ObjectToInt(param[4]);
			
			bool isRandom = false;
			// With fewer names than minions, each minion draws a name at random, so names can
			// repeat. Otherwise the list is shuffled once and minion i uses name i, with no
			// repeats.
			if (multiple.Length < count) {
				isRandom = true;
			} else {
				List<string> a = new List<string>();
				foreach (string str in multiple) {
					a.Add(str);
				}

				int total = a.Count;
				int k = 0;
				// Each pass moves a random remaining name into the next slot and removes it from
				// the pool. This draws without replacement, so the array ends up a random
				// permutation.
				while( total > 0 )
				{
					int j = UnityEngine.Random.Range(0, a.Count);
					multiple[k] = a[j];
					a.RemoveAt( j );

					--total;
					 ++k;
				}
			}
			
			for (int i = 0; i < count; i++) {
				EvriViaUnit monster = null;
				string name = null;
				if (isRandom) {
					name = multiple[UnityEngine.Random.Range(0, multiple.Length)];
				} else {
					name = multiple[i];
				}

				// Positions cycle in groups of four: i % 4 of 0 and 1 give (+p, 0, 0) and (−p, 0,
				// 0), and 2 and 3 give (0, 0, +p) and (0, 0, −p). With p = 5 the first four sit at
				// x = 5, x = −5, z = 5 and z = −5, and the fifth repeats the first spot.
				if (i % 4 < 2) {
					monster = unit.CreateMinion(name, new Vector3(position - position*2*(i%2), 0, 0), unit.level);
				} else {
					monster = unit.CreateMinion(name, new Vector3(0, 0, position - position*2*(i%2)), unit.level);
				}
				if (monster != null) {
					monster.ShowEffect(effect, null, 0f, 1f, "Effect", 0, true, false, false);
					// The element is cast to byte to build the effect name, so element value 2
					// gives "Eff2_L_Default".
					monster.ShowEffect(string.Format("Eff{0}_L_Default", (byte)monster.element), null, 0f, 1f, "Effect", 0, true, false, false);
				}
			}
			// Summon
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Spear pin. Step 0 shows the speech, faces the traced target, plays skill_01, and stores the
	/// clip length minus param 0 as "duration". It then buffs the traced target with this skill,
	/// moves it to the Spear_Point marker and shows the indicator. Step 2 attacks the area, knocks
	/// back other unbuffed units, and spawns minion 20099 at the spear point. Killing the minion
	/// frees the target, the target's death removes the minion, and the target's debuff clip is
	/// frozen. Step 4 goes idle and ends.
	/// </summary>
	public bool HeartSting(TriggerFunction function, object[] param) {
		
		if (function.step == 0) {
			function.SetTimer(ObjectToFloat(param[0]), ++function.step);
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			skill.ShowSpeech(null);
			
			if(unit.tracingTarget != null) {
				unit.LookAt(unit.tracingTarget.cachedTransform);
			}
			
			// For example, a 2.5 s clip with param 0 = 0.8 stores 1.7 s, which is how long step 2
			// waits before the step-4 branch ends the skill.
			float duration = skill.SetDynamicVariable<float>("duration", unit.animator.PlayAnimation("skill_01", WrapMode.Once) - ObjectToFloat( param[0] ));

			if (unit.tracingTarget != null) {
				// The marker is created once under the caster with a fixed offset and rotation,
				// then reused by later casts.
				Transform tf = unit.cachedTransform.FindChild("Spear_Point");
				if (tf == null) {
					GameObject go = new GameObject("Spear_Point");
					tf = go.transform;
					
					tf.parent = unit.cachedTransform;
					tf.localPosition = new Vector3(-0.138256f, 0, -0.138256f);
					tf.localEulerAngles = new Vector3(79.30289f, -59.6794f, 140.6844f);
					tf.localScale = Vector3.one;
				}
				
				skill.target = unit.tracingTarget;
				skill.target.AddBuff(skill.id, skill.level, unit);
				
				if (tf != null) {
					// The target's local position is set from the marker's world position, pulling
					// the target onto the spear.
					skill.target.cachedTransform.localPosition = tf.transform.position;
				}
				unit.ShowIndicator(skill.targetAreaInfo, duration, 0, false, null);
			}
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			
			if (skill.target != null) {
				EvriViaUnit targetUnit = skill.target;
				
				EvriViaUnit[] targets = unit.FindTargets(skill.baseAttackInfo.targetArea, false);
				unit.SkillAttack(skill.baseAttackInfo, targets);
				
				foreach (EvriViaUnit target in targets) {
					
					if (target != targetUnit && !target.HasBuff(skill.id)) {
						// The negated skill id keeps this knockback debuff apart from the pin buff
						// checked by HasBuff, and the pinned unit is given as the source.
						target.AddBuff(GetKnockBackDebuff(-skill.id, 1, 0.75f, 8f, 0.75f), targetUnit);
					}
				}
				
				Transform tf = unit.transform.FindChild("Spear_Point");
				if (tf == null) {
					GameObject gameObject = new GameObject("Spear_Point");
					tf = gameObject.transform;
					
					tf.parent = unit.cachedTransform;
					tf.localPosition = new Vector3(-0.138256f, 0, -0.138256f);
					tf.localEulerAngles = Vector3.zero;
					tf.localScale = Vector3.one;
				}
				
				if (tf == null) {
					tf = unit.cachedTransform;
				}
				// The minion takes the marker's world scale and the caster's rotation. Its capsule
				// is then set to height 5 and radius 1.2.
				EvriViaUnit minion = unit.CreateMinion(20099, tf.position, unit.level, 0f, false);
				minion.cachedTransform.localScale = tf.lossyScale;
				minion.cachedTransform.eulerAngles = unit.cachedTransform.eulerAngles;
				
				CapsuleCollider col = minion.cachedTransform.GetComponent<CapsuleCollider>();
				col.height = 5;
				col.radius = 1.2f;
				
				// Killing the minion frees the pinned target if it is still alive, then hides the
				// minion and destroys it after 2 s.
				minion.onDie += delegate(EvriViaUnit me, EvriViaUnit from) {
					if(targetUnit.isAlive) {
						targetUnit.RemoveBuff(skill.id);
					}
					minion.gameObject.SetActive(false);
					GameObject.Destroy(minion.gameObject, 2f);
				};
				
				// If the pinned target dies first, a still-living minion is killed, hidden and
				// destroyed after 2 s.
				targetUnit.onDie += delegate(EvriViaUnit me, EvriViaUnit from) {
					if(minion.isAlive) {
						minion.Die(null);
						minion.gameObject.SetActive(false);
						GameObject.Destroy(minion.gameObject,2f);
					}
				};
				
				// Speed 0 holds the target's debuff clip still while it is pinned.
				targetUnit.animator.SetAnimationSpeed("debuff", 0f);
				targetUnit.ShowInstantEffect("Eff5_BunkerBuster", 1f, 0.5f, "Effect");
				
				float duration = skill.GetDynamicVariable<float>("duration");
				function.SetTimer(duration, ++function.step);

			} else {
				// With no target the script jumps straight to the step-4 branch, skipping the
				// attack and the minion.
				function.step = 4;
			}
			
		} else if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			skill.unit.animator.PlayIdleAnimation();
			return true;
		} 
		
		return false;
	}
	

	/// <summary>
	/// Two-stage polymorph. Step 0 shows the polymorph effect on the caster, moves it to (10, 0,
	/// -10) and waits param 0. Step 2 picks any member of myParty, polymorphs it into param 3 after
	/// a param 1 notice for param 2 s, and adds this skill's buff.
	/// </summary>
	public bool Hex(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float delay = ObjectToFloat(param[0]);
			
			unit.ShowEffect("Eff5_Polymoph", null, 1f, 2f, "Effect", 0, false, false, false);
			
			unit.cachedTransform.localPosition = new Vector3(10, 0, -10);
			function.SetTimer(delay, ++function.step);

			return false;
			
		} else if (function.step == 1) {
			// Step 1 is the wait, so the handler keeps returning false until the step-2 branch
			// handles a call.
			return false;
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			float noticeDelay = ObjectToFloat(param[1]);

			float duration = ObjectToFloat(param[2]);
			string name = param[3].ToString();
			
			EvriViaUnit target = EvriViaController.sharedInstance.playManager.myParty.GetAnyMember(false);
			if( target != null ) {
				
				target.ShowInstantEffect("Eff5_Polymoph", 1f, 1f, "Effect");
				target.Polymorph(name, noticeDelay, duration);
		
				target.AddBuff(skill.id, skill.level, unit);
			}

		}
		
		return true;
	}
	
	/// <summary>
	/// After param 0 seconds, makes tornadoes from effect param 1 with life param 2 and tick param
	/// 3, carrying buff param 6. In simple mode (param 7) one tornado faces the caster's way and
	/// turns. Otherwise three tornadoes fan out 60° apart, each moving straight along its own
	/// forward.
	/// </summary>
	public bool SylphidTornado(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			float delay = ObjectToFloat(param[0]);
			function.SetTimer(delay, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			string name = param[1].ToString();
			float life = ObjectToFloat(param[2]);
			float tick = ObjectToFloat(param[3]);
			float initialSpeed = ObjectToFloat(param[4]);
			float finalSpeed = ObjectToFloat(param[5]);
			int buffId = ObjectToInt( param[6] );
			bool simple = bool.Parse( param[7].ToString() );

			if (simple) {
				EvriViaTornado tornado = _MakeTornado(unit, skill, skill.targetAreaInfo, buffId, name, life, tick, 0f, Vector3.zero, false, false, false, false);
				tornado.SetSpeed(0f, finalSpeed);
				tornado.gameObject.transform.localEulerAngles = unit.cachedTransform.localEulerAngles;
				tornado.SetTurning(11f, initialSpeed);
			} else {
				for (int i = 0; i < 3; i++) {
					EvriViaTornado tornado = _MakeTornado(unit, skill, skill.targetAreaInfo, buffId, name, life, tick, 0f, Vector3.zero, true, false, false, false);
					tornado.SetSpeed(initialSpeed, finalSpeed);
					// i − 1 gives −1, 0 and 1, so the yaw offsets are +60, 0 and −60 degrees
					// around the caster's facing.
					tornado.gameObject.transform.localEulerAngles = unit.cachedTransform.eulerAngles + new Vector3(0,  -60*(i-1), 0);
					tornado.SetDirection(tornado.gameObject.transform.forward);
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// After param 0 seconds, sends waves down three fixed lanes in random order, param 2 seconds
	/// apart. Each wave crosses its lane in param 3 seconds, and a second pass returns along the
	/// same lane right after.
	/// </summary>
	public bool KramuteWave(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			float delay = ObjectToFloat(param[0]);
			function.SetTimer(delay, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			string effectName = param[1].ToString();
			float delayForward = ObjectToFloat(param[2]);
			float duration = ObjectToFloat(param[3]);
			int buffId = ObjectToInt(param[4]);

			// Random directions
			List<int> waveShuffleIndices = new List<int>();
			
			for (int i = 0; i < 3; i++) {
				waveShuffleIndices.Add(i);
			}

			// Lanes are picked without repeats. Each pass draws from the remaining list and
			// removes the pick, so lanes 0, 1 and 2 are each used once.
			for (int shuffle = 0; shuffle < 3; shuffle++) {
				int randomIndex = UnityEngine.Random.Range(0, 3 - shuffle);
				int waveIndex = waveShuffleIndices[randomIndex];

				// Lane order 2, 0, 1 with gap 1 and duration 2: lane 2 goes out at 0 s and back at
				// 2 s, lane 0 at 1 s and 3 s, lane 1 at 2 s and 4 s.
				unit.StartCoroutine( _KramuteWave(unit, skill, effectName, delayForward * shuffle, duration, buffId, waveIndex, true) );
				unit.StartCoroutine( _KramuteWave(unit, skill, effectName, delayForward * shuffle + duration, duration, buffId, waveIndex, false) );
				
				waveShuffleIndices.RemoveAt(randomIndex);
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// After delay, builds the wave from the named prefab, or from an empty object of that name,
	/// and makes sure it has an EvriViaDamageArea. The wave moves from its lane start to the lane
	/// destination, or the reverse when forward is false, at the speed that crosses the lane in
	/// duration. Damage, buff and a fixed knockback are set on it.
	/// </summary>
	private System.Collections.IEnumerator _KramuteWave(EvriViaUnit unit, EvriViaSkillBase skill, string effectName, float delay, float duration, int buffId, int waveIndex, bool forward) {
		yield return new WaitForSeconds(delay);

		UnityEngine.GameObject prefab = null;
		UnityEngine.GameObject obj = null;
		if (!string.IsNullOrEmpty(effectName)) {
			prefab = EvriViaResourceManager.Load<GameObject>(effectName);
		}

		if (prefab == null) {
			obj = UnityEngine.Object.Instantiate(new UnityEngine.GameObject(effectName)) as UnityEngine.GameObject;
		} else {
			obj = UnityEngine.Object.Instantiate(prefab) as UnityEngine.GameObject;
		}
		
		if (obj != null) {
			
			EvriViaDamageArea wave = obj.GetComponent<EvriViaDamageArea>();
			if (wave == null) {
				wave = obj.AddComponent<EvriViaDamageArea>();
			}
			
			if (wave != null) {
				EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;

				Vector3 start = GlobalConstant.positionWaveStart[waveIndex];
				Vector3 dest = GlobalConstant.positionWaveDestination[waveIndex];
				
				// The return pass swaps the ends and turns the wave 180° around y.
				if (!forward) {
					start = dest;
					dest = GlobalConstant.positionWaveStart[waveIndex];
					wave.transform.eulerAngles = new Vector3(0, 180, 0);
				}
				
				Vector3 direction = GetDirection(start, dest);
				// A 20-unit lane crossed in 2 s gives a speed of 10.
				float moveSpeed = GetMoveSpeed(start, dest, duration);
				
				attackInfo.targetArea.position = start;
				wave.transform.position = start;
				wave.SetActive(true, duration, 0, 1f, true);
				wave.SetDamage(unit, attackInfo, duration);
				wave.SetBuff(buffId, skill.level);
				wave.SetMove(direction, moveSpeed);
				wave.SetKnockBack(0.5f, 0.5f, 4f, 1f, true);
			}
		}
	}
	
	/// <summary>
	/// Unit vector from start to dest. When the points coincide it returns Vector3.zero instead of
	/// dividing by a zero length.
	/// </summary>
	public static Vector3 GetDirection(Vector3 start, Vector3 dest) {
		Vector3 delta = dest - start;
		float magnitude = delta.magnitude;
		
		if (magnitude > 0f) {
			return delta/magnitude;
		} else {
			return Vector3.zero;
		}
	}
	
	/// <summary>
	/// Straight-line distance divided by duration. A duration of 0 or less returns 0 instead of
	/// dividing.
	/// </summary>
	public static float GetMoveSpeed(Vector3 start, Vector3 dest, float duration) {
		Vector3 delta = dest - start;
		float magnitude = delta.magnitude;
		
		if (duration > 0f) {
			return magnitude/duration;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Blink move. Step 0 plays skill_04_01 with a shot effect at the boss. Step 2 teleports the
	/// boss to one of six fixed points different from the last cast's point, faces the traced
	/// target, plays skill_04_02 and repeats the effect. Step 4 finishes.
	/// </summary>
	public bool TracesOfWind(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			function.SetTimer(unit.animator.PlayAnimation("skill_04_01", WrapMode.Once),++function.step);
			
			GameObject go = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>("Eff_worf_shot") ) as GameObject;
			go.transform.position = unit.cachedGameObject.transform.position;
			return false;

		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaBoss boss = (EvriViaBoss)skill.unit;
			Vector3[] positions =  new Vector3[]{ 
				new Vector3(0,0,-10.8f),
				new Vector3(0,0,10.8f),
				new Vector3(9.3f,0,5.4f),
				new Vector3(9.3f,0,-5.4f),
				new Vector3(-9.3f,0,5.4f),
				new Vector3(-9.3f,0,-5.4f)
			};
			
			// The last chosen point is kept in the skill's "index" variable, and the redraw loop
			// below rules it out.
			int index = skill.GetDynamicVariable<int>("index");
			int index2 = UnityEngine.Random.Range(0, positions.Length);
			
			while (index == index2) {
				index2 = UnityEngine.Random.Range(0, positions.Length);
			}
			skill.SetDynamicVariable<int>("index", index2);
			
			Vector3 position = positions[index2];
			function.SetTimer(boss.animator.PlayAnimation("skill_04_02", WrapMode.Once),++function.step);
			boss.cachedTransform.position = position;
			if (boss.tracingTarget != null) {
				boss.LookAt(boss.tracingTarget.cachedTransform);
			}
			GameObject go = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>("Eff_worf_shot") ) as GameObject;
			go.transform.position = boss.cachedGameObject.transform.position;
			return false;

		} else if (function.step == 4) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// After param 0 seconds, spawns the effect named in param 5 at the boss's position and facing.
	/// It is tweened toward the traced target, starting after 0.5 s. Its damage area gets duration,
	/// heal ratio, tick and this skill's buff from params 2–4, plus an indicator. skill_01 then
	/// plays, and step 4 goes idle and ends.
	/// </summary>
	public bool AshenStorm(TriggerFunction function, object[] param) {
		if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			skill.unit.animator.PlayIdleAnimation();
			return true;
		} 
		
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			function.SetTimer(ObjectToFloat(param[0]), ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaBoss boss = (EvriViaBoss)skill.unit;
			
			skill.ShowSpeech(null);
			
			GameObject effect = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>( param[5].ToString() ) ) as GameObject;
			
			//
			// Settings
			//
			float startDelay = 0.5f;
			float effectDelay = ObjectToFloat( param[1] );
			float duration = ObjectToFloat( param[2] );
			float tick = ObjectToFloat( param[4] );
			float life = ( effectDelay < duration + tick) ? (startDelay + duration + tick) : (startDelay + effectDelay);

			float length = ObjectToFloat(param[6]);

			Vector3 dest = Vector3.zero;
			if (boss.tracingTarget != null) {
				dest = boss.tracingTarget.cachedTransform.position;
				boss.LookAt(boss.tracingTarget.cachedTransform);
			}
			
			// Parenting to the boss with zeroed local values copies the boss's position and
			// rotation; unparenting then leaves the effect there in world space.
			effect.transform.parent = boss.cachedTransform;
			effect.transform.localPosition = Vector3.zero;
			effect.transform.localEulerAngles = Vector3.zero;
			effect.transform.parent = null;
			
			Vector3 startPosition = effect.transform.position;
			// Distance is measured from the boss and direction from the effect's start; after the
			// parenting above both are the same point.
			float distance =  GetDistance(boss.cachedTransform.position, dest);

			// Travel distance along the direction is param 6 × param 1 + 2. For example, 3 and 2
			// give 8 units, covered in param 1 + 2 seconds.
			float moveSpeed = length*effectDelay + 2.0f;

			Vector3 direction = (dest-startPosition) / distance;
			dest = startPosition + direction * moveSpeed;

			Go.to(effect.transform, effectDelay + 2.0f, new GoTweenConfig()
				.setDelay(startDelay)
				.localPosition(dest)
			);
			
			EvriViaDamageArea damageArea = effect.GetComponent<EvriViaDamageArea>();
			if (damageArea != null) {
				float dynamicHealRatio = ObjectToFloat( param[3] );
				
				// The area is active for param 1 seconds after the same 0.5 s start delay as the
				// tween.
				damageArea.SetActive(true, effectDelay, startDelay, 0f, false);
				damageArea.SetDamage(boss, skill.baseAttackInfo, duration, dynamicHealRatio, tick, null, null);
				damageArea.SetBuff(skill.id, skill.level);
				
				// The indicator lasts through the start delay and the active time.
				damageArea.ShowIndicator(skill.baseAttackInfo.targetArea, effectDelay + startDelay, 0.15f);
			}
			
			function.SetTimer(boss.animator.PlayAnimation("skill_01", WrapMode.Once),++function.step);
		}

		return false;
	}

	/// <summary>
	/// Two-wave gust. Step 2 faces the traced target, plays skill_03, and shows an indicator for a
	/// quarter of the clip. In step 3, at 25% and 70% of the clip, the effect from param 0 spawns,
	/// each unit in the area is knockback-debuffed, and the boss attacks. The first wave pushes
	/// param 2 units and shows a second indicator widened by param 1. The second wave widens the
	/// hit area by 4, scales the effect 1.6× and pushes param 3 units. Step 4 goes idle and ends.
	/// </summary>
	public bool SharpWind(TriggerFunction function, object[] param) {
		if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			skill.unit.animator.PlayIdleAnimation();
			return true;
		} 
		
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaBoss boss = (EvriViaBoss)skill.unit;
			function.SetTimer(0 ,++function.step);
			function.count = 0;
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaBoss boss = (EvriViaBoss)skill.unit;
			skill.ShowSpeech(null);
			float duration = boss.animator.PlayAnimation("skill_03", WrapMode.Once);
			function.SetTimer(duration, ++function.step);
			if (boss.tracingTarget != null) {
				boss.LookAt(boss.tracingTarget.cachedTransform);
			}
			
			boss.ShowIndicator(skill.baseAttackInfo.targetArea, duration * 0.25f, 0, true, skill);
			
		} else if (function.step == 3) {
			float[] delays = new float[] {	
				0.25f,
				0.7f 
			};
			
			float count = delays.Length;
			if (function.count < count) {
				EvriViaSkillBase skill = function.skill;
				EvriViaBoss boss = (EvriViaBoss)skill.unit;
				float timer = boss.animator.GetNormalizeTime();
				
				// Each wave fires once the normalized clip time reaches its mark, and count
				// selects which mark is next.
				if (delays[function.count] <= timer) {
					GameObject effect = GameObject.Instantiate( EvriViaResourceManager.Load<GameObject>( param[0].ToString() ) ) as GameObject;
					GameObject.Destroy(effect, 1f);
					EvriViaUnit.SkillAttackInfo baseAttack = skill.baseAttackInfo;
					
					float distance = 7f;
					
					if (function.count == 1) {
						effect.transform.localScale = Vector3.one * 1.6f;
						baseAttack.targetArea.sizeValue1 += 4;
						distance = ObjectToFloat( param[3] );

					} else {
						EvriViaUnit.SkillAttackInfo skillAttackInfo = skill.baseAttackInfo;
						skillAttackInfo.targetArea.sizeValue1 += ObjectToFloat( param[1] );
						boss.ShowIndicator(skillAttackInfo.targetArea, 1.1665f, 0, true, skill);
						distance = ObjectToFloat( param[2] );
					}
					
					foreach (EvriViaUnit targetUnit in skill.unit.FindTargets(baseAttack.targetArea, false)) {
						// Flight time is distance / 28; a 7-unit push flies 0.25 s.
						targetUnit.AddBuff(GetKnockBackDebuff(skill.id, skill.level, 2f, distance, distance/28f), skill.unit);
					}
					boss.SkillAttack(baseAttack);
					
					// Same parent trick as AshenStorm: the effect takes the boss's position and
					// facing, then is detached.
					effect.transform.parent = boss.cachedTransform;
					effect.transform.localPosition = Vector3.zero;
					effect.transform.localEulerAngles = Vector3.zero;
					effect.transform.parent = null;
					
					// Counting after the hit makes each wave fire exactly once.
					++function.count;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns the buff registered under id and level. When missing, it is created with Overwrite
	/// duplication and a stun component, takes the given duration if it has none, and is
	/// registered. It then carries an airborne component set to this knockback. The component is
	/// rewritten and the buff replaced only when its stored duration or length differs, so repeated
	/// calls with the same values reuse the cached buff.
	/// </summary>
	public EvriViaBuff GetKnockBackDebuff(int id, int level, float duration, float distance, float flightTime, bool layBack = false)
	{
		EvriViaBuff myCacheBuff = EvriViaController.sharedInstance.buffManager.GetBuffByID(id, level);
		if(myCacheBuff == null) {
			myCacheBuff = new EvriViaBuff(id);
			
			if(myCacheBuff.duration == 0)
				myCacheBuff.duration = duration;
			
			myCacheBuff.duplicateOption = EvriViaBuff.DuplicateOption.Overwrite;
			
			EvriViaBuffStun bufStun = new EvriViaBuffStun();
			
			myCacheBuff.AddComponent(bufStun);
			myCacheBuff = EvriViaController.sharedInstance.buffManager.AddBuff(myCacheBuff);
		}
		
		EvriViaBuffAirborne rebuffInfo = (EvriViaBuffAirborne)myCacheBuff.GetComponent(typeof(EvriViaBuffAirborne));
		
		if (rebuffInfo == null) {
			rebuffInfo = new EvriViaBuffAirborne();
		}
		
		if(rebuffInfo.airborneDuration != duration || rebuffInfo.airborneLength != distance) {
			// 2f is passed as the second Knockback argument, and layBack defaults to false.
			rebuffInfo.Knockback(distance, 2f, flightTime, layBack);
			rebuffInfo.airborneDuration = duration;
			
			myCacheBuff.AddComponent(rebuffInfo);
			myCacheBuff = EvriViaController.sharedInstance.buffManager.ReplaceBuff(myCacheBuff);
		}
		
		return myCacheBuff;
	}
	
	/// <summary>
	/// Runs _DirectDamage once with buff param 0, in random mode, and finishes immediately.
	/// </summary>
	public bool DirectDamage(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;
		_DirectDamage(unit, skill, ObjectToInt( param[0] ), true);
		return true;
	}

	/// <summary>
	/// Applies the skill's base attack with the given buff at the skill level. An ally target hit
	/// by an All-area ally skill from its own party is attacked directly. Otherwise a set skill
	/// position moves the area, and unless there is a target for an All-area Enemy attack, the area
	/// is searched for targets. A Random-target active skill then retargets the caster to the first
	/// unit found. The burst effect is shown on each hit unit.
	/// </summary>
	private void _DirectDamage(EvriViaUnit unit, EvriViaSkillBase skill, int buff, bool random = true) {
		if (unit != null) {
			if (unit.isAlive) {
				
				// Init
				int buffLevel = skill.level;
				string burstEffect = skill.burstEffect;
				EvriViaUnit target = skill.target;
				Vector3 position = skill.position;
				EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;
				attackInfo.buffId = buff;
				attackInfo.buffLevel = buffLevel;
				// With random false, a Random area is turned into Enemy or Ally according to its
				// party.
				if (!random && attackInfo.targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Random) {
					if (attackInfo.targetArea.party == EvriViaUnit.TargetAreaInfo.Party.Enemy) {
						attackInfo.targetArea.target = EvriViaUnit.TargetAreaInfo.Target.Enemy;
					} else {
						attackInfo.targetArea.target = EvriViaUnit.TargetAreaInfo.Target.Ally;
					}
				}
				
				// Play Finish Effect
				string finishEffect = burstEffect;
				
				if (target != null && attackInfo.target == EvriViaUnit.TargetAreaInfo.Target.Ally && attackInfo.area == EvriViaUnit.TargetAreaInfo.Area.All && unit.party == target.party) {
					unit.SkillAttack(attackInfo, new EvriViaUnit[]{target});
					
					if (!string.IsNullOrEmpty(finishEffect)) {
						target.ShowInstantEffect(finishEffect, 0f, 1f, "Effect");
					}
					
				} else {
					if (EvriViaSkillBase.defaultPosition != position) {
						attackInfo.targetArea.position = position;
					}
					
					EvriViaUnit[] targets = new EvriViaUnit[]{target};
					// A known target on an All-area Enemy attack is hit alone; every other case
					// searches the area.
					if (target == null || attackInfo.target != EvriViaUnit.TargetAreaInfo.Target.Enemy || attackInfo.targetArea.area != EvriViaUnit.TargetAreaInfo.Area.All) {
						targets = unit.FindTargets(attackInfo.targetArea, false);
						if (attackInfo.target == EvriViaUnit.TargetAreaInfo.Target.Random && skill.isActiveSkill) {
							target = targets[0];
							unit.ChangeTarget(target);
						}
					}
					
					unit.SkillAttack(attackInfo, targets);
					
					// The burst effect is shown only on units still alive after the hit.
					if (!string.IsNullOrEmpty(finishEffect)) {
						for (int i = 0; i < targets.Length; i++) {
							if (targets[i].isAlive) {
								targets[i].ShowInstantEffect(finishEffect, 0f, 1f, "Effect");
							}
						}
					}
				}
			}	
		}
	}

	/// <summary>
	/// Generic attack sequence. Param 0 lists clips, param 1 their hold times (0 plays once), param
	/// 2 the initial wait, param 3 an array of normalized hit times per clip, and param 4 the buff.
	/// Even steps play clip (step − 2) / 2 facing the skill position or target. The following odd
	/// step calls _DirectDamage each time the clip passes the next hit time. The script ends at 4 +
	/// (clips − 1) × 2, so three clips end at step 8.
	/// </summary>
	public bool PlayAnimationWithAttack(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;
		
		object[] animations = (object[])param[0];
		int maxStep = 4 + (animations.Length - 1) * 2;
		// The end step idles the unit, calls EndSkill and finishes.
		if (function.step == maxStep) {
			skill.unit.animator.PlayIdleAnimation();
			skill.EndSkill();
			return true;
		}


		if (function.step == 0) {
			function.SetTimer(ObjectToFloat(param[2]), ++function.step);
			function.count = 0;
			
			Vector3 position = Vector3.zero;
			if (skill.target == null) {
				skill.target = unit.tracingTarget;
			}
			
			if (skill.position != EvriViaSkillBase.defaultPosition) {
				position = skill.position;
			} else if (skill.target != null) {
				position = skill.target.cachedTransform.localPosition;
			}
			unit.LookAt(position);
		} else {
			int index = (function.step - 2) / 2;

			// Once the skill can no longer be used, the step jumps to maxStep, so the next call
			// takes the ending branch.
			if (!skill.CanUsingSkill()) {
				// Cancel Skill
				function.step = maxStep;
			
			// Casting
			} else if (function.step % 2 == 0) {
				if (function.step == 2) {
					Vector3 position = Vector3.zero;
					if (skill.target == null) {
						skill.target = unit.tracingTarget;
					}
					
					if (skill.position != EvriViaSkillBase.defaultPosition) {
						position = skill.position;
					} else if (skill.target != null) {
						position = skill.target.cachedTransform.localPosition;
					}
					unit.LookAt(position);
				}

				if (animations.Length > index) {

					string animation = animations[index].ToString();
				
					object[] timings = (object[])param[1];
					float timing = ObjectToFloat(timings[index]);
					// A zero timing plays the clip once and waits its length; otherwise the clip
					// loops for timing seconds.
					float animeTime = unit.animator.PlayAnimation(animation, timing == 0f ? WrapMode.Once : WrapMode.Loop, true, true, 0f, false);
					function.SetTimer(timing == 0f ? animeTime : timing, ++function.step);	
				}
			
			// Attacking
			} else if (function.step % 2 == 1) {
				if (animations.Length > index) {

					object[] damageDelaysArray = (object[])param[3];
					object[] damageDelaysArray2 = (object[])damageDelaysArray[index];

					float count = damageDelaysArray2.Length;
					if (count > 0 && function.count < count) 
					{
						float damageDelay = ObjectToFloat( damageDelaysArray2[function.count] );
						float timer = unit.animator.GetNormalizeTime();
			
						// A normalized time of exactly 0 replays the current clip as a loop before
						// the hit time is compared.
						if (timer == 0f) {
							unit.animator.PlayAnimation(unit.animator.currentClipName, WrapMode.Loop, true, true, 0f, false);
						}
						// The hit fires once the clip's normalized time reaches the next delay.
						// For example, delays {0.3, 0.7} give two hits, at 30% and 70%.
						if (damageDelay <= timer) {
			
							int buff = ObjectToInt( param[4] );

							//
							// Targeting by random method only on the first hit
							//
							bool random = (function.count==0);
							_DirectDamage(unit, skill, buff, random);

							++function.count;
							Debug.Log(function.count.ToString());
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// After param 0 seconds, attacks the units in the skill area whose possession of buff param 1
	/// matches param 2. Param 3 can leave out the caster or the traced target. The attack adds buff
	/// param 4 at the skill level.
	/// </summary>
	public bool ConditionDamage(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;
			EvriViaUnit.TargetAreaInfo targetAreaInfo = attackInfo.targetArea;
			
			List<EvriViaUnit> targets = new List<EvriViaUnit>();
			int checkedBuff = ObjectToInt( param[1] );
			int buff = unit.GetCurrentSkillID(false);
			bool apply = bool.Parse( param[2].ToString() );
			bool exceptSelf = bool.Parse( param[3].ToString() );
			int addedBuff = ObjectToInt( param[4] );
			
			foreach (EvriViaUnit targetUnit in unit.FindTargets(targetAreaInfo, false)) {
				// apply true keeps units that have buff param 1; false keeps those without it.
				if (targetUnit.HasBuff(checkedBuff) == apply) {
					targets.Add(targetUnit);
				}
			}
			
			// Removal rules: for an Ally party with a Self target the caster is dropped; for any
			// other party with an Enemy target, the traced target is dropped.
			if (exceptSelf) {
				if (targetAreaInfo.party == EvriViaUnit.TargetAreaInfo.Party.Ally) {
					if (targetAreaInfo.target == EvriViaUnit.TargetAreaInfo.Target.Self) {
						targets.Remove(unit);
					}
				} else {
					if (targetAreaInfo.target == EvriViaUnit.TargetAreaInfo.Target.Enemy) {
						targets.Remove(unit.tracingTarget);
					}
				}
			}
			
			if(unit != null && unit.isAlive) {
				attackInfo.buffId = addedBuff;
				attackInfo.buffLevel = skill.level;
				
				unit.SkillAttack(attackInfo, targets.ToArray());
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Calls _AddBuff with param 0 and finishes immediately.
	/// </summary>
	public bool AddBuff(TriggerFunction function, object[] param) {
		_AddBuff(function.skill, ObjectToInt( param[0] ) );
		return true;
	}

	/// <summary>
	/// Buff ids of 0 or less do nothing. The level is the caster's own level in that skill id when
	/// positive, otherwise the casting skill's level. The area is centred on the skill position,
	/// then the skill target, then the traced target. An All-area skill with a target buffs only
	/// that target; otherwise each unit found is buffed.
	/// </summary>
	public void _AddBuff(EvriViaSkillBase skill, int id) {
		if (id > 0) {
			EvriViaUnit unit = skill.unit;
			
			EvriViaUnit.SkillAttackInfo baseAttackInfo = skill.baseAttackInfo;
			
			// Find Target Position
			int level = unit.GetSkillLevel(id);
			if (level <= 0) {
				level = skill.level;
			}
			
			if (skill.position != EvriViaSkillBase.defaultPosition) {
				baseAttackInfo.targetArea.position = skill.position;
			} else if (skill.target != null) {
				baseAttackInfo.targetArea.position = skill.target.cachedTransform.localPosition;
			} else if (unit.tracingTarget != null) {
				baseAttackInfo.targetArea.position = unit.tracingTarget.cachedTransform.localPosition;
			}
			
			EvriViaUnit[] targets = unit.FindTargets(baseAttackInfo.targetArea, false);
			if (skill.baseAttackInfo.area == EvriViaUnit.TargetAreaInfo.Area.All && skill.target != null) {
				skill.target.AddBuff(id, level, unit);
			} else {
				foreach (EvriViaUnit targetUnit in targets) {
					// Add Buff
					targetUnit.AddBuff(id, level, unit);
				}
			}
		}
	}

	/// <summary>
	/// Checks one condition chosen by param 1 against value param 2 with the comparison in param 3.
	/// If it holds, the caster gains buff param 0; if not and param 4 is true, that buff is
	/// removed. Finishes in the same call.
	/// </summary>
	public bool ConditionBuff(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;

		int buffId = ObjectToInt( param[0] );
		TriggerActiveCondition check = (TriggerActiveCondition) System.Enum.Parse(typeof(TriggerActiveCondition), param[1].ToString() );
		float value = ObjectToFloat(param[2]);

		int comparisonOperator = 0;
		// The comparison may arrive as a TriggerComparisonOperator name string or as its number.
		if (param[3].GetType().Equals(typeof(string))) {
			comparisonOperator = (int)System.Enum.Parse( typeof(TriggerComparisonOperator), param[3].ToString() );
		} else {
			comparisonOperator = ObjectToInt( param[3] );
		}

		bool removeUnsatisfiedBuff = bool.Parse( param[4].ToString() );
		bool condition = false;

		if (check == TriggerActiveCondition.MY_HEALTH) {
			// Health is compared as currentHP / totalHP.
			float health = unit.currentHP/unit.totalHP;
			// 비교[=(0),>(1),<(2),>=(3),<=(4)]
			condition = TriggerUtility.Compare(comparisonOperator, health, value);
		} else if (check == TriggerActiveCondition.TARGET_HEALTH) {
			EvriViaUnit target = skill.target;
			if (target == null) {
				target = unit.tracingTarget;
			}
			if (target == null) {
				target = unit.GetTargetUnit(EvriViaUnit.TargetAreaInfo.Target.Enemy, false);
			}
			if (target != null) {
				float health = target.currentHP/target.totalHP;
				condition = TriggerUtility.Compare(comparisonOperator, health, value);
			}
		} else if (check == TriggerActiveCondition.ENEMY_COUNT) {
			// ENEMY_COUNT counts the caster's opponents: living enemies for a myParty caster,
			// living heroes otherwise. PARTY_COUNT is the mirror case, keyed on IsOtherParty.
			int count = unit.IsMyParty()?EvriViaController.sharedInstance.playManager.GetAliveEnemyCount():EvriViaController.sharedInstance.playManager.GetAliveHeroCount();
			condition = TriggerUtility.Compare(comparisonOperator, count, value);
		} else if (check == TriggerActiveCondition.PARTY_COUNT) {
			int count = unit.IsOtherParty()?EvriViaController.sharedInstance.playManager.GetAliveEnemyCount():EvriViaController.sharedInstance.playManager.GetAliveHeroCount();
			condition = TriggerUtility.Compare(comparisonOperator, count, value);
		} else if (check == TriggerActiveCondition.SAME_TARGET_COUNT) {
			// SAME_TARGET_COUNT compares the traced target's trace count. Without a traced target
			// the condition stays false.
			if (unit.tracingTarget != null) {
				int count = unit.tracingTarget.GetTraceCount();
				condition = TriggerUtility.Compare(comparisonOperator, count, value);
			}
		}

		if (condition) {
			unit.AddBuff( buffId, skill.level, unit);
		} else if (removeUnsatisfiedBuff) {
			unit.RemoveBuff( buffId ); 
		}
		
		return true;
	}

	/// <summary>
	/// Waits param 1 seconds, then runs _AddBuff with param 0. The step is bumped first so the
	/// handler does not act again on a later call.
	/// </summary>
	public bool AddBuffAfterDelay(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			function.SetTimer( ObjectToFloat(param[1]), ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;

			++function.step;

			_AddBuff(skill, ObjectToInt( param[0] ));

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Adds buff param 1 at level 1 to each member of the chosen party whose object name contains
	/// param 0. Ally skills use the caster's own party; others use the opposing one. For a death
	/// event whose caster is dead, each target is its own source.
	/// </summary>
	public bool AddBuffToTarget(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;

		string targetName = param[0].ToString();
		int buffId = ObjectToInt( param[1] );

		EvriViaParty targetParty;
		EvriViaUnit.SkillAttackInfo skillAttackInfo = skill.baseAttackInfo;
		if (skillAttackInfo.targetArea.party == EvriViaUnit.TargetAreaInfo.Party.Ally) {
			targetParty = unit.GetParty(true);
		} else {
			targetParty = unit.IsMyParty() ? EvriViaController.sharedInstance.playManager.otherParty : EvriViaController.sharedInstance.playManager.myParty;
		}

		foreach (EvriViaUnit target in targetParty.members) {
			if (target.name.Contains(targetName)) {
				target.AddBuff(buffId, 1, (skill.isDeadEvent && !unit.isAlive) ? target : unit);
			}
		}

		return true;
	}

	/// <summary>
	/// After param 0 seconds, builds a fresh area from params 1–5 and adds buff param 6 at the
	/// skill level to each unit found. Party, target and area are read as enum names or indexes
	/// through GetEnumIndex, and the sizes through ObjectToInt.
	/// </summary>
	public bool AddBuffConditional(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			function.SetTimer( ObjectToFloat(param[0]), ++function.step);
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			int buffId = ObjectToInt( param[6] );
			EvriViaUnit.TargetAreaInfo targetAreaInfo = new EvriViaUnit.TargetAreaInfo();
			targetAreaInfo.party = (EvriViaUnit.TargetAreaInfo.Party) TriggerUtility.GetEnumIndex(typeof(EvriViaUnit.TargetAreaInfo.Party), param[1] );
			targetAreaInfo.target = (EvriViaUnit.TargetAreaInfo.Target) TriggerUtility.GetEnumIndex(typeof(EvriViaUnit.TargetAreaInfo.Target), param[2] );
			targetAreaInfo.area = (EvriViaUnit.TargetAreaInfo.Area) TriggerUtility.GetEnumIndex(typeof(EvriViaUnit.TargetAreaInfo.Area), param[3] );
			targetAreaInfo.sizeValue1 = ObjectToInt( param[4] );
			targetAreaInfo.sizeValue2 = ObjectToInt( param[5] );
			
			EvriViaUnit[] targets = unit.FindTargets(targetAreaInfo, false);
			foreach (EvriViaUnit targetUnit in targets) {
				targetUnit.AddBuff(buffId, skill.level, unit);
			}
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 0 seconds, calls DispelAnyBuff for each unit in the skill area: with Debuff for
	/// units of the caster's party, with Buff for the rest.
	/// </summary>
	public bool DispelBuff(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			function.SetTimer( ObjectToFloat(param[0]), ++function.step);
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			EvriViaUnit[] targets = unit.FindTargets(skill.targetAreaInfo, false);
			foreach (EvriViaUnit target in targets) {
				if (target.party == unit.party) {
					target.DispelAnyBuff(EvriViaBuff.BuffType.Debuff);
				} else {
					target.DispelAnyBuff(EvriViaBuff.BuffType.Buff);
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// After param 0 seconds, splits the base damage evenly across the units found in the area. For
	/// example, 900 over 3 targets makes each hit 300.
	/// </summary>
	public bool DistributedDamage(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;
			
			int buffId = ObjectToInt( param[1] );
			
			EvriViaUnit[] targets = unit.FindTargets(attackInfo.targetArea, false);
			float divisor = targets.Length;
			attackInfo.damage = attackInfo.damage / divisor;
			unit.SkillAttack(attackInfo);
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 0 seconds, deals damage or healing. The stored "damage" variable is scaled by
	/// param 2, or, when param 1 is true, param 2 is taken as a share of max HP. With param 3 true,
	/// the skill target is hit alone if it is on the attack's side; otherwise each unit in the area
	/// is affected. With param 3 false the caster is affected. On the area and caster paths,
	/// negative amounts heal.
	/// </summary>
	public bool PercentDamage(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;

			float damage = skill.GetDynamicVariable<float>("damage");
			bool percent = bool.Parse( param[1].ToString() );
			float healthRatio = ObjectToFloat(param[2]);
			damage *= healthRatio;
			bool isAreaCenterTarget = bool.Parse( param[3].ToString() );
			if(isAreaCenterTarget) {
				if (skill.target != null) {
					if (percent) {
						// In percent mode the amount comes from the target's max HP: totalHP 5000
						// with ratio 0.1 gives 500.
						damage = skill.target.totalHP * healthRatio;
					}
					// && binds tighter than ||, so this reads as an Enemy attack on an otherParty
					// target, or an Ally attack on a myParty target.
					if (attackInfo.target == EvriViaUnit.TargetAreaInfo.Target.Enemy && skill.target.IsOtherParty() || attackInfo.target == EvriViaUnit.TargetAreaInfo.Target.Ally && skill.target.IsMyParty()) {
						skill.target.Damage(unit, damage);
						return true;
					}
				}
				EvriViaUnit[] targets = unit.FindTargets(attackInfo.targetArea, false);
				foreach (EvriViaUnit targetUnit in targets) {
					if(percent)
						damage = targetUnit.totalHP * healthRatio;
					
					if(damage > 0) {
						targetUnit.Damage(unit, damage);
					} else {
						targetUnit.Heal(unit, damage*-1);
					}
				}
			} else {
				if (percent) {
					damage = unit.totalHP * healthRatio;
				}
				if (damage > 0) {
					unit.Damage(unit, damage);
				} else {
					unit.Heal(unit, damage*-1);
				}
			}

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 2 seconds, each unit in the area is taunted toward the caster with strength
	/// param 1 at chance param 0. When param 3 is true, the whole opposing party is used instead of
	/// the area.
	/// </summary>
	public bool Taunt(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[2]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			// Chance is scaled to 0–10000, so 0.25 becomes 2500. The roll gives 0–9999 and passes
			// when at most 2500, which is 2501 of 10000 values.
			float chance = ObjectToFloat(param[0]) * 10000f;
			float absoulte = ObjectToFloat(param[1]);
			
			bool reflect = bool.Parse( param[3].ToString() );

			EvriViaUnit[] targetUnits = unit.FindTargets(skill.baseAttackInfo.targetArea, false);
			if (reflect) {
				if (unit.IsMyParty()) {
					targetUnits = EvriViaController.sharedInstance.playManager.otherParty.members.ToArray();
				} else {
					targetUnits = EvriViaController.sharedInstance.playManager.myParty.members.ToArray();
				}
			}

			foreach (EvriViaUnit targetUnit in targetUnits) {
				int check = UnityEngine.Random.Range(0, 10000);
				if (check <= chance) {
					targetUnit.aggro.Taunt(unit, absoulte);
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// After param 0 seconds, shoots a projectile at the skill target. Projectile settings are
	/// built from params once per skill id and registered. Later casts reuse the registered info,
	/// and of these params only param 7, the launch point, still applies.
	/// </summary>
	public bool LaunchMissile(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			//
			// Projectile Information
			//
			EvriViaUnit.ProjectileInfo info = EvriViaProjectileInfoManager.GetSkillProjectileInfo(skill.id);
			// Only the first cast of a skill id builds the info; changing params 1–6 and 8–10
			// afterwards has no effect in this method.
			if (info == null) {
				
				info = new EvriViaUnit.ProjectileInfo();
				
				info.speed = ObjectToFloat(param[1]);
				info.rotationSpeed = ObjectToFloat(param[2]);
				
				info.chainCount = ObjectToInt( param[3] );
				info.chainRange = ObjectToFloat(param[4]);
				info.chainAdditiveDamage = ObjectToFloat( param[5] );
				info.chainAcceptsDuplicate = bool.Parse( param[6].ToString() );
				
				info.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>( param[9].ToString() );
				info.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>( param[10].ToString() );

				info.buffId = ObjectToInt( param[8] );
				info.buffLevel = skill.level;

				EvriViaProjectileInfoManager.RegisterSkillProjectileInfo(skill.id, info);
			}
			
			//
			// Shot
			//
			object[] positionPoints = (object[])param[7];
			
			bool absolute = false;
			bool fromTarget = false;
			bool local = false;
			
			TriggerUtility.ParsePositionPointOptions(positionPoints, out absolute, out fromTarget, out local);
			
			// The caster is passed to ObjectToVector3 only when the second option flag is set;
			// otherwise null is passed.
			unit.Shoot(skill.baseAttackInfo, info, TriggerUtility.ObjectToVector3( fromTarget?unit:null, positionPoints ), skill.target);

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Same as LaunchMissile, and also stores airborne and camera-shake settings from params 11–17
	/// in the info registered on first use.
	/// </summary>
	public bool LaunchMissileExtend(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			//
			// Projectile Information
			//
			EvriViaUnit.ProjectileInfo info = EvriViaProjectileInfoManager.GetSkillProjectileInfo(skill.id);
			if (info == null) {
				
				info = new EvriViaUnit.ProjectileInfo();

				float airborneDuration = ObjectToFloat(param[11]);
				float airborneFlightTime = ObjectToFloat(param[12]);
				float airborneLength = ObjectToFloat(param[13]);
				float airborneHeight = ObjectToFloat(param[14]);
				bool airborneAnimation = bool.Parse( param[15].ToString() );
				float shakeDuration = ObjectToFloat(param[16]);
				float shakeScale = ObjectToFloat(param[17]);
				
				info.speed = ObjectToFloat(param[1]);
				info.rotationSpeed = ObjectToFloat(param[2]);
				
				info.chainCount = ObjectToInt( param[3] );
				info.chainRange = ObjectToFloat(param[4]);
				info.chainAdditiveDamage = ObjectToFloat( param[5] );
				info.chainAcceptsDuplicate = bool.Parse( param[6].ToString() );
				
				info.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>( param[9].ToString() );
				info.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>( param[10].ToString() );

				info.buffId = ObjectToInt( param[8] );
				info.buffLevel = skill.level;

				info.airborneDuration = airborneDuration;
				info.airborneFlightTime = airborneFlightTime;
				info.airborneLength = airborneLength;
				info.airborneHeight = airborneHeight;
				info.airborneAnimation = airborneAnimation;
				info.shakeDuration = shakeDuration;
				info.shakeScale = shakeScale;
				
				EvriViaProjectileInfoManager.RegisterSkillProjectileInfo(skill.id, info);
			}
			
			//
			// Shot
			//
			object[] positionPoints = (object[])param[7];
			
			bool absolute = false;
			bool fromTarget = false;
			bool local = false;
			
			TriggerUtility.ParsePositionPointOptions(positionPoints, out absolute, out fromTarget, out local);
			
			unit.Shoot(skill.baseAttackInfo, info, TriggerUtility.ObjectToVector3( fromTarget?unit:null, positionPoints ), skill.target);
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 0 seconds, spawns a projectile from the parsed launch point toward the skill
	/// position, or else toward the skill target or traced target. Its attack is switched to
	/// Position targeting and carries buff param 4 at the skill level. Nothing is launched when
	/// param 7 is true.
	/// </summary>
	public bool LaunchCatapult(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float speed = ObjectToFloat(param[1]);
			float rotationSpeed = ObjectToFloat(param[2]);
			
			object[] positionPoints = (object[])param[3];

			bool absolute;
			bool fromTarget;
			bool local;
			
			TriggerUtility.ParsePositionPointOptions(positionPoints, out absolute, out fromTarget, out local);

			Vector3 from = TriggerUtility.ObjectToVector3(fromTarget?unit:null, positionPoints);
			
			int buffId = ObjectToInt( param[4] );
			string shotEffectPrefab = param[5].ToString();
			string burstEffectPrefab = param[6].ToString();
			bool dontApplyBusyTarget = bool.Parse( param[7].ToString() );
			
			if (!dontApplyBusyTarget) {
				EvriViaProjectile projectile = EvriViaProjectile.Spawn();
				
				projectile.from = unit;
				projectile.fromPos = from;
				
				// A set skill position clears any unit target and aims at the point. Without one,
				// the skill target is preferred over the traced target, and `to` is left as Spawn
				// set it if neither exists.
				if (skill.position != EvriViaSkillBase.defaultPosition) {
					projectile.to = null;
					projectile.toPos = skill.position;
				} else {
					var cTarget = (skill.target != null) ? skill.target : unit.tracingTarget;
					if (cTarget != null) {
						projectile.to = cTarget;
					}
				}
				
				projectile.speed = speed;
				projectile.rotationSpeed = rotationSpeed;
				
				projectile.skillAttackInfo = skill.baseAttackInfo;
				//
				// The target area can not be changed from here,
				// so the target is treated as a fixed position
				//
				projectile.skillAttackInfo.targetArea.target = EvriViaUnit.TargetAreaInfo.Target.Position;
				// The buff and level are written onto the projectile's own skillAttackInfo after
				// Position targeting is set.
				projectile.skillAttackInfo.buffId = buffId;
				projectile.skillAttackInfo.buffLevel = skill.level;

				if (!string.IsNullOrEmpty(shotEffectPrefab)) {
					projectile.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>( shotEffectPrefab );
				}
				if (!string.IsNullOrEmpty(burstEffectPrefab)) {
					projectile.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>( burstEffectPrefab );
				}

				projectile.Reset();
			}

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Same as LaunchCatapult, and also passes airborne and shake settings from params 8–14 to the
	/// projectile.
	/// </summary>
	public bool LaunchCatapultExtend(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float speed = ObjectToFloat(param[1]);
			float rotationSpeed = ObjectToFloat(param[2]);
			
			object[] positionPoints = (object[])param[3];
			
			bool absolute;
			bool fromTarget;
			bool local;
			
			TriggerUtility.ParsePositionPointOptions(positionPoints, out absolute, out fromTarget, out local);
			
			Vector3 from = TriggerUtility.ObjectToVector3(fromTarget?unit:null, positionPoints);
			
			int buffId = ObjectToInt( param[4] );
			string shotEffectPrefab = param[5].ToString();
			string burstEffectPrefab = param[6].ToString();
			bool dontApplyBusyTarget = bool.Parse( param[7].ToString() );

			float airborneDuration = ObjectToFloat(param[8]);
			float airborneFlightTime = ObjectToFloat(param[9]);
			float airborneLength = ObjectToFloat(param[10]);
			float airborneHeight = ObjectToFloat(param[11]);
			bool airborneAnimation = bool.Parse( param[12].ToString() );
			float shakeDuration = ObjectToFloat(param[13]);
			float shakeScale = ObjectToFloat(param[14]);
			
			if (!dontApplyBusyTarget) {
				EvriViaProjectile projectile = EvriViaProjectile.Spawn();
				
				projectile.from = unit;
				projectile.fromPos = from;
				
				if (skill.position != EvriViaSkillBase.defaultPosition) {
					projectile.to = null;
					projectile.toPos = skill.position;
				} else {
					var cTarget = (skill.target != null) ? skill.target : unit.tracingTarget;
					if (cTarget != null) {
						projectile.to = cTarget;
					}
				}
				
				projectile.speed = speed;
				projectile.rotationSpeed = rotationSpeed;
				
				projectile.skillAttackInfo = skill.baseAttackInfo;
				//
				// The target area can not be changed from here,
				// so the target is treated as a fixed position
				//
				projectile.skillAttackInfo.targetArea.target = EvriViaUnit.TargetAreaInfo.Target.Position;
				projectile.skillAttackInfo.buffId = buffId;
				projectile.skillAttackInfo.buffLevel = skill.level;
				
				projectile.airborneDuration = airborneDuration;
				projectile.airborneFlightTime = airborneFlightTime;
				projectile.airborneLength = airborneLength;
				projectile.airborneHeight = airborneHeight;
				projectile.airborneAnimation = airborneAnimation;
				projectile.shakeDuration = shakeDuration;
				projectile.shakeScale = shakeScale;
				
				if (!string.IsNullOrEmpty(shotEffectPrefab)) {
					projectile.shotEffectPrefab = EvriViaResourceManager.Load<GameObject>( shotEffectPrefab );
				}
				if (!string.IsNullOrEmpty(burstEffectPrefab)) {
					projectile.burstEffectPrefab = EvriViaResourceManager.Load<GameObject>( burstEffectPrefab );
				}
				
				projectile.Reset();
			}
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 0 seconds, knocks back units using duration, flight time, distance, height and
	/// lay-back from params 1–5. The skill target alone is pushed for an All-area skill that has
	/// one; otherwise each unit in the attack area is pushed.
	/// </summary>
	public bool KnockBack(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			function.SetTimer(ObjectToFloat(param[0]), ++function.step);
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			float knockBackDuration = ObjectToFloat ( param[1] );
			float knockBackFlightTime = ObjectToFloat( param[2] );
			
			float knockBackDistance = ObjectToFloat( param[3] );
			float knockBackHeight = ObjectToFloat( param[4] );
			bool knockBackLayBack = bool.Parse( param[5].ToString() );
			
			// The All check reads targetAreaInfo, while the search below uses
			// baseAttackInfo.targetArea.
			if (skill.targetAreaInfo.area == EvriViaUnit.TargetAreaInfo.Area.All && skill.target != null) {
				skill.target.ccManager.Knockback(unit, knockBackDistance, knockBackHeight, knockBackDuration, knockBackFlightTime, knockBackLayBack);
			} else {
				EvriViaUnit[] targets = unit.FindTargets(skill.baseAttackInfo.targetArea, false);
				foreach (EvriViaUnit targetUnit in targets) {
					targetUnit.ccManager.Knockback(unit, knockBackDistance, knockBackHeight, knockBackDuration, knockBackFlightTime, knockBackLayBack);
				}
			}

			++function.step;
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Charge. Step 0 plays the optional prepare clip, works out the charge point and stores it in
	/// v3Buffer. Step 2 runs there at param 1 speed with an indicator and optional effect. Step 4
	/// plays the strike clip and waits param 5. Step 6 damages and knocks back units around the
	/// charge point, shakes the camera and waits out the clip. Step 8 goes idle and ends.
	/// </summary>
	public bool ChargeAttack(TriggerFunction function, object[] param) {
		if (function.step == 8) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			skill.unit.animator.PlayIdleAnimation();
			skill.EndSkill();
			return true;
		}

		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			float duration = ObjectToFloat(param[0]);
			string prepareAnimation = param[15].ToString();
			if (!string.IsNullOrEmpty(prepareAnimation)) {
				// A param 0 above 0 loops the prepare clip that long; 0 plays it once and waits
				// its length. With no clip and param 0 = 0 there is no wait.
				float timer = unit.animator.PlayAnimation(prepareAnimation, duration == 0f? WrapMode.Once : WrapMode.Loop, true, true, 0 , false);
				if (duration == 0f) {
					duration = timer;
				}
			}
			function.SetTimer(duration, ++function.step);

			Vector3 follow = Vector3.zero;
			object[] followPositionParameter = (object[])param[14];
			bool absolute = false;
			bool fromPosition = false;
			bool alwaysChase = false;
			// The third flag from the position options is read as alwaysChase in this method.
			TriggerUtility.ParsePositionPointOptions(followPositionParameter, out absolute, out fromPosition, out alwaysChase);
			
			Vector3 followDiff = TriggerUtility.ObjectToVector3(null, followPositionParameter);
			// Chase point: the skill position, else the target's position. A same-party target on
			// an enemy skill is swapped for the closest enemy first.
			if (alwaysChase) {
				EvriViaUnit target = skill.target;
				if (target == null) {
					target = unit.tracingTarget;
				}
				if (target != null && target.party == unit.party) {
					if (skill.targetAreaInfo.party == EvriViaUnit.TargetAreaInfo.Party.Enemy) {
						target = unit.GetCloseTarget(true, false, false, true, new int[0]);
					}
				}
				
				if (skill.position != EvriViaSkillBase.defaultPosition) {
					follow = skill.position;
				} else if (target != null) {
					follow = target.cachedTransform.localPosition;
				}
				
			} else if (fromPosition) {
				// With the second flag, the point is the skill position, else the skill target,
				// else the traced target, in world space.
				if (skill.position != EvriViaSkillBase.defaultPosition) {
					follow = skill.position;
				} else if (skill.target != null) {
					follow = skill.target.cachedTransform.position;
				} else if (unit.tracingTarget != null) {
					follow = unit.tracingTarget.cachedTransform.position;
				}
			} else {
				// With neither flag the offset itself is used as the absolute destination.
				follow = followDiff;
			}

			// The first LookAt sets the unit's right and forward before the offset is added. An
			// offset of (2, 0, -1) then lands 2 units to the side of the base point and 1 short of
			// it. The second LookAt faces that final point.
			unit.LookAt(follow);
			
			if (alwaysChase || fromPosition) {
				Vector3 followRight = unit.cachedTransform.right*followDiff.x;
				Vector3 followForward = unit.cachedTransform.forward*followDiff.z;
				follow += followRight + followForward;
			}

			unit.LookAt(follow);
			skill.v3Buffer = follow;
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			Vector3 pos = skill.v3Buffer;
			float attackMoveSpeed = ObjectToFloat(param[1]);
			
			string animationOption = param[2].ToString();
			string effect = param[10].ToString();
			
			// Run time is distance / speed, so 12 units at speed 6 take 2 s; the stage waits that
			// long.
			float duration = GetDistance( unit.cachedTransform.position, pos) / attackMoveSpeed;
			
			// The run clip speed is move speed / 8, so speed 6 plays it at 0.75.
			float speed = attackMoveSpeed/8f;
			unit.animator.SetAnimationSpeed(animationOption, speed);
			unit.animator.PlayAnimation(animationOption, WrapMode.Loop, true, true);
			
			EvriViaUnit.TargetAreaInfo info = skill.targetAreaInfo;
			info.target = EvriViaUnit.TargetAreaInfo.Target.Position;
			info.position = pos;
			unit.ShowIndicator(info, duration, 0, false, skill);

			if (!string.IsNullOrEmpty(effect)) {
				unit.ShowEffect(effect, null, 0f, 1f, "Effect", 0, true, false, false);
			}
			
			unit.ForceMove(pos, attackMoveSpeed, false);

			function.SetTimer(duration, ++function.step);

		} else if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			string animationMotion = param[3].ToString();
			float animationTiming = ObjectToFloat( param[5] );
			string effect = param[11].ToString();
			
			float motionLength = unit.animator.PlayAnimation(animationMotion, WrapMode.Once, true, true);
			// The part of the clip after the hit moment is kept for step 6: a 1.5 s clip with
			// timing 0.4 keeps 1.1 s.
			skill.SetDynamicVariable<float>("duration", motionLength - animationTiming);

			function.SetTimer(animationTiming, ++function.step);
			
		} else if (function.step == 6) {
			
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			int buffId = ObjectToInt( param[4] );

			float shakeDuration = ObjectToFloat( param[12] );
			float shakeScale = ObjectToFloat( param[13] );

			float knockBackDuration = ObjectToFloat ( param[6] );
			float knockBackFlightTime = ObjectToFloat( param[7] );
			
			float knockBackDistance = ObjectToFloat( param[8] );
			float knockBackHeight = ObjectToFloat( param[9] );
			
			EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;
			//
			// To prevent unintended attack damage resetting
			//
			if (attackInfo.totalDamage != 0) {
				// The area is re-centred on the charge point as a fixed position before the
				// search.
				attackInfo.targetArea.target = EvriViaUnit.TargetAreaInfo.Target.Position;
				attackInfo.targetArea.position = skill.v3Buffer;
			
				EvriViaUnit[] targets = unit.FindTargets(attackInfo.targetArea, false);
				foreach (EvriViaUnit targetUnit in targets) {
					targetUnit.SkillDamage(unit, attackInfo);
					
					// Knockback is applied only when param 6 is above 0, always with lay-back on.
					if (knockBackDuration > 0f) {
						targetUnit.ccManager.Knockback(unit, knockBackDistance, knockBackHeight, knockBackDuration, knockBackFlightTime, true);
					}
				}
			}

			EvriViaController.sharedInstance.gameDirector.Shake(shakeDuration, shakeScale);
			
			// The remaining clip time stored at step 4 becomes the wait before the step-8 branch
			// returns to idle.
			float duration = skill.GetDynamicVariable<float>("duration");
			function.SetTimer(duration, ++function.step);
		}
		return false;
	}

	/// <summary>
	/// Dash. Step 0 works out the dash point the same way as ChargeAttack. Step 2 runs to it while
	/// a damage area rides along for the run time, using effect param 10, buff param 4, knockback
	/// params 6–9 and shake params 12–13. Step 4 plays the finishing clip with an optional effect.
	/// Step 6 goes idle and ends.
	/// </summary>
	public bool Dash(TriggerFunction function, object[] param) {
		if (function.step == 6) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			skill.unit.animator.PlayIdleAnimation();
			skill.EndSkill();
			return true;
		}
		
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float duration = ObjectToFloat(param[0]);
			string prepareAnimation = param[15].ToString();
			if (!string.IsNullOrEmpty(prepareAnimation)) {
				float timer = unit.animator.PlayAnimation(prepareAnimation, duration == 0f? WrapMode.Once : WrapMode.Loop, true, true, 0 , false);
				if (duration == 0f) {
					duration = timer;
				}
			}
			function.SetTimer(duration, ++function.step);
			
			Vector3 follow = Vector3.zero;
			object[] followPositionParameter = (object[])param[14];
			bool absolute = false;
			bool fromPosition = false;
			bool alwaysChase = false;
			TriggerUtility.ParsePositionPointOptions(followPositionParameter, out absolute, out fromPosition, out alwaysChase);
			
			Vector3 followDiff = TriggerUtility.ObjectToVector3(null, followPositionParameter);
			if (alwaysChase) {
				EvriViaUnit target = skill.target;
				if (target == null) {
					target = unit.tracingTarget;
				}
				if (target != null && target.party == unit.party) {
					if (skill.targetAreaInfo.party == EvriViaUnit.TargetAreaInfo.Party.Enemy) {
						target = unit.GetCloseTarget(true, false, false, true, new int[0]);
					}
				}
				
				if (skill.position != EvriViaSkillBase.defaultPosition) {
					follow = skill.position;
				} else if (target != null) {
					follow = target.cachedTransform.localPosition;
				}
				
			} else if (fromPosition) {
				if (skill.position != EvriViaSkillBase.defaultPosition) {
					follow = skill.position;
				} else if (skill.target != null) {
					follow = skill.target.cachedTransform.position;
				} else if (unit.tracingTarget != null) {
					follow = unit.tracingTarget.cachedTransform.position;
				}
			} else {
				follow = followDiff;
			}
			
			unit.LookAt(follow);
			
			if (alwaysChase || fromPosition) {
				Vector3 followRight = unit.cachedTransform.right*followDiff.x;
				Vector3 followForward = unit.cachedTransform.forward*followDiff.z;
				follow += followRight + followForward;
			}

			unit.LookAt(follow);
			skill.v3Buffer = follow;
			
		} else if (function.step == 2) {
			
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			Vector3 pos = skill.v3Buffer;
			float attackMoveSpeed = ObjectToFloat(param[1]);

			string animationOption = param[2].ToString();
			float speed = attackMoveSpeed/8f;

			unit.animator.SetAnimationSpeed(animationOption, speed);
			unit.animator.PlayAnimation(animationOption, WrapMode.Loop, true, true);

			int damageArearAtk = ObjectToInt( param[4] );

			float attackMoveDuration = GetDistance( unit.cachedTransform.position, pos) / attackMoveSpeed;
			
			EvriViaUnit.TargetAreaInfo info = skill.targetAreaInfo;
			info.target = EvriViaUnit.TargetAreaInfo.Target.Position;
			info.position = pos;
			
			string vfx2;
			vfx2 = param[10].ToString();

			unit.ForceMove(pos, attackMoveSpeed, false);
			function.SetTimer( attackMoveDuration, ++function.step);


			// Life equals the run time, scale is 1, and bUnit and isLocal are true, so the area is
			// parented to the resolved target. For a Position area that target is the caster
			// itself.
			EvriViaDamageArea effectDamageArea = _MakeDamageArea(unit, skill, 
				Vector3.zero, vfx2, null, 
				0f, attackMoveDuration,
				0f, 0f, 
				0f, 1f, 0f, false, null, 
				damageArearAtk, true, false, true
			);

			float knockBackDuration = ObjectToFloat ( param[6] );
			float knockBackFlightTime = ObjectToFloat( param[7] );
			
			float knockBackDistance = ObjectToFloat( param[8] );
			float knockBackHeight = ObjectToFloat( param[9] );
			
			float shakeDuration = ObjectToFloat( param[12] );
			float shakeScale = ObjectToFloat( param[13] );
			effectDamageArea.SetShake(shakeDuration, shakeScale);
			effectDamageArea.SetKnockBack(knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, true);


		} else if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;


			string animationMotion = param[3].ToString();
			string effect = param[11].ToString();


			float motionLength = unit.animator.PlayAnimation(animationMotion, WrapMode.Once, true, true);
			if (!string.IsNullOrEmpty(effect)) {
				unit.ShowEffect(effect, null, 0f, 1f, "Effect", 0, true, false, false);
			}

			function.SetTimer(motionLength, ++function.step);
		}


		return false;
	}
	


	/// <summary>
	/// Older knockback. After param 0 seconds, builds or reuses a buff under the negated skill id
	/// with an airborne knockback from params 1–3 (duration, distance, speed). The registered buff
	/// goes to each unit in the attack area.
	/// </summary>
	public bool Deprecated_KnockBack(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float duration = ObjectToFloat(param[1]);
			float distance = ObjectToFloat(param[2]);
			float speed = ObjectToFloat(param[3]);

			// The negated skill id keeps this buff from colliding with the skill's own buff id.
			int buffId = skill.id * -1;
			
			EvriViaBuff myCacheBuff = EvriViaController.sharedInstance.buffManager.GetBuffByID(buffId, 1);
			if(myCacheBuff == null) {
				myCacheBuff = new EvriViaBuff(buffId);
				
				myCacheBuff.duration = duration;
				
				myCacheBuff.duplicateOption = EvriViaBuff.DuplicateOption.Overwrite;
				
				myCacheBuff = EvriViaController.sharedInstance.buffManager.AddBuff(myCacheBuff);
			}
			
			EvriViaBuffAirborne rebuffInfo = (EvriViaBuffAirborne)myCacheBuff.GetComponent(typeof(EvriViaBuffAirborne));
			
			if (rebuffInfo == null) {
				rebuffInfo = new EvriViaBuffAirborne();
			}
			
			// The airborne settings are rewritten only when the cached duration or length differs,
			// as in GetKnockBackDebuff.
			if(rebuffInfo.airborneDuration != duration || rebuffInfo.airborneLength != distance) {
				rebuffInfo.Knockback(distance, speed, -1, false);
				rebuffInfo.airborneDuration = duration;
				
				myCacheBuff.AddComponent(rebuffInfo);
				
				myCacheBuff = EvriViaController.sharedInstance.buffManager.ReplaceBuff(myCacheBuff);
			}
			
			EvriViaUnit[] targets = unit.FindTargets(skill.baseAttackInfo.targetArea, false);
			foreach (EvriViaUnit targetUnit in targets) {
				targetUnit.AddBuff(EvriViaController.sharedInstance.buffManager.GetBuffByID(buffId, 1), unit);
			}
			
			++function.step;
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Emphasises the caster through the game director unless Global.skillAuto is set, and finishes
	/// at once.
	/// </summary>
	public bool ShowSkillName(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;
		if (!Global.skillAuto) {
			EvriViaController.sharedInstance.gameDirector.Emphasize(unit, 0f, 1f, true);
		}
		
		return true;
	}
	
	/// <summary>
	/// After param 0 seconds, builds one damage area through _MakeDamageArea. It uses life param 1,
	/// damage duration, delay and tick from params 2–4, effect param 5, indicator param 6, scale
	/// param 7, position options param 8 and the multiple flag param 9. The skill's own id is
	/// passed as the buff.
	/// </summary>
	public bool MakeDamageArea(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			float delay = ObjectToFloat(param[0]);
			float life = ObjectToFloat(param[1]);
			
			float dynamicDamageDuration = ObjectToFloat(param[2]);
			float dynamicDamageDelay = ObjectToFloat(param[3]);
			float tick = ObjectToFloat(param[4]);
			
			float scale = ObjectToFloat(param[7]);
			
			bool multiple = bool.Parse( param[9].ToString() );
			
			object[] options = (object[])param[8];
			Vector3 offsetPosition = TriggerUtility.ObjectToVector3(null, options);
			
			bool absolute = false;
			bool bUnit = false;
			bool bTarget = false;
			// The three option flags are read as absolute, bUnit and bTarget and passed straight
			// through.
			TriggerUtility.ParsePositionPointOptions(options, out absolute, out bUnit, out bTarget);

			string effectName = param[5].ToString();
			string indicatorName = param[6].ToString();

			_MakeDamageArea(unit, skill, offsetPosition, effectName, indicatorName, 0f, life, dynamicDamageDuration, tick, dynamicDamageDelay, scale, 0f, multiple, null, skill.id, bUnit, bTarget, absolute);
				
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Same as MakeDamageArea plus an explosion effect (param 10) and burst id (param 11, passed as
	/// the buff). Knockback (params 12–16), shake (params 17–18) and a forward move speed (param
	/// 19) are applied only when their lead value is above 0.
	/// </summary>
	public bool MakeDamageAreaExtend(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			float delay = ObjectToFloat(param[0]);
			float life = ObjectToFloat(param[1]);
			
			float dynamicDamageDuration = ObjectToFloat(param[2]);
			float dynamicDamageDelay = ObjectToFloat(param[3]);
			float tick = ObjectToFloat(param[4]);
			
			float scale = ObjectToFloat(param[7]);
			
			bool multiple = bool.Parse( param[9].ToString() );
			
			object[] options = (object[])param[8];
			Vector3 offsetPosition = TriggerUtility.ObjectToVector3(null, options);
			
			bool absolute = false;
			bool bUnit = false;
			bool bTarget = false;
			TriggerUtility.ParsePositionPointOptions(options, out absolute, out bUnit, out bTarget);

			string effectName = param[5].ToString();
			string indicatorName = param[6].ToString();

			string explosionEffect = param[10].ToString();

			int burstAttackId = ObjectToInt( param[11] );

			float knockBackDuration = ObjectToFloat ( param[12] );
			float knockBackFlightTime = ObjectToFloat( param[13] );
			
			float knockBackDistance = ObjectToFloat( param[14] );
			float knockBackHeight = ObjectToFloat( param[15] );
			bool knockBackLayBack = bool.Parse( param[16].ToString() );
			
			float shakeDuration = ObjectToFloat( param[17] );
			float shakeScale = ObjectToFloat( param[18] );
			
			float normalMove = ObjectToFloat( param[19] );
			
			//
			// Burst Attack
			//
			EvriViaDamageArea damageArea = _MakeDamageArea(unit, skill, offsetPosition, effectName, indicatorName, 0f, life, dynamicDamageDuration, tick, dynamicDamageDelay, scale, 0f, multiple, explosionEffect, burstAttackId, bUnit, bTarget, absolute);
			
			// The extras are skipped when _MakeDamageArea returns null.
			if(damageArea != null) {
				//
				// Apply knock back to targets
				//
				if(knockBackDuration > 0)
					damageArea.SetKnockBack(knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, knockBackLayBack);
				
				if(shakeDuration > 0)
					damageArea.SetShake(shakeDuration, shakeScale);
				
				if(normalMove > 0) {
					damageArea.SetMove(unit.cachedTransform.forward, normalMove);
					
				}
			}

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Two-stage strike. After param 0 seconds, an indicator shows for param 1 seconds, using sizes
	/// from params 2 and 3 when positive. After that wait, the same resized area is attacked.
	/// </summary>
	public bool SimpleDamageArea(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			EvriViaUnit.SkillAttackInfo baseInfo = skill.baseAttackInfo;
			float size = ObjectToFloat( param[2] );
			float size2 = ObjectToFloat( param[3] );
			if (size > 0f) {
				baseInfo.targetArea.sizeValue1 = size;
			}
			if (size2 > 0f) {
				baseInfo.targetArea.sizeValue2 = size2;
			}
			
			float duration = ObjectToFloat(param[1]);
			unit.ShowIndicator(baseInfo.targetArea, duration, 0f, true, skill);
			
			function.SetTimer(duration, ++function.step);
			
		} else if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			// The sizes are applied again to the attack info read at this step before the attack.
			EvriViaUnit.SkillAttackInfo baseInfo = skill.baseAttackInfo;
			float size = ObjectToFloat( param[2] );
			float size2 = ObjectToFloat( param[3] );
			if (size > 0f) {
				baseInfo.targetArea.sizeValue1 = size;
			}
			if (size2 > 0f) {
				baseInfo.targetArea.sizeValue2 = size2;
			}
			
			unit.SkillAttack(baseInfo);
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Decides whether a target or position fits the area's target kind. Position needs a position
	/// other than defaultPosition, and Random never accepts a given target. Enemy, Ally and Self
	/// compare party or identity. A null target or any other kind gives false.
	/// </summary>
	public static bool IsCorrectTarget(EvriViaUnit unit, EvriViaUnit target, Vector3 position, EvriViaUnit.TargetAreaInfo targetInfo) {
		if (targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position) {
			return position != EvriViaSkillBase.defaultPosition;
		} else if (targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Random) {
			return false;
		}
		
		if (target == null) {
			return false;
		}
		
		if (targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Enemy) {
			return target.party != unit.party;
		} else if (targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Ally) {
			return target.party == unit.party;
		} else if (targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Self) {
			return target == unit;
		}
		
		return false;
	}

	/// <summary>
	/// Resolves where a damage area goes, instantiates its effect, positions it, and configures
	/// damage, buff, sector angle and indicators. The return value is the last damage area
	/// configured, or null when instantiation fails.
	/// </summary>
	private EvriViaDamageArea _MakeDamageArea(EvriViaUnit unit,  EvriViaSkillBase skill, Vector3 offsetPosition, string effectName, string indicatorName, float delay, float life, float damageDuration = 0f, float damageDelay = 0f, float tick = 0f, float scale = 1f, float angle = 0f, bool multiple = false, string explosionEffect = null, int buffId = 0, bool bUnit = false, bool bTarget = false, bool isLocal = false) {
		EvriViaUnit target = skill.target;
		Vector3 position = skill.position;
		EvriViaUnit.SkillAttackInfo skillBaseAttackInfo = skill.baseAttackInfo;
		EvriViaUnit.TargetAreaInfo targetArea = skillBaseAttackInfo.targetArea;
		bool noTargets = target == null && position == EvriViaSkillBase.defaultPosition;
		
		// Find proper targets
		if (!IsCorrectTarget(unit, target, position, targetArea)) {
			// When the skill target does not fit, the order is: the traced target if it fits, then
			// by target kind the aggro target, an ally, the caster, or a random member of the
			// matching party.
			if (IsCorrectTarget(unit, unit.tracingTarget, position, targetArea)) {
				target = unit.tracingTarget;

			} else if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Enemy) {
				target = unit.aggro.GetTarget();

			} else if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Ally) {
				target = unit.GetTargetUnit( EvriViaUnit.TargetAreaInfo.Target.Ally, false );
			
			} else if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Self) {
				target = unit;
			
			} else if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Random) {
				if (targetArea.party == EvriViaUnit.TargetAreaInfo.Party.Enemy) {
					target = unit.GetOtherParty().GetAnyMember(false);
				} else {
					target = unit.GetParty(true).GetAnyMember(false);
				}
			}
		}

		// Position areas then pick again. bUnit uses the caster. bTarget uses the aggro target, or
		// the healing target falling back to the caster, when no skill position is set. Otherwise,
		// outside local mode, the target is cleared and the world position is used.
		if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Position) {
			if (bUnit) {
				target = unit;
			} else if (bTarget) {
				// bTarget with a set skill position clears the target so that position is used.
				if(position == EvriViaSkillBase.defaultPosition) {
					if(targetArea.party == EvriViaUnit.TargetAreaInfo.Party.Enemy) {
						target = unit.aggro.GetTarget();
					} else {
						target = unit.GetHealingTarget(1f);
						if(target == null)
							target = unit;
					}
				} else {
					target = null;
				}
			} else if (isLocal == false) {
				target = null;

				// With no skill position, the area is placed at the world origin.
				if (position == EvriViaSkillBase.defaultPosition) {
					position = Vector3.zero;
				}
			}
		}

		// Any resolved target overrides the position with its own.
		if (target != null) {
			position = target.cachedTransform.position;
		}
		
		GameObject prefab = null;
		if (!string.IsNullOrEmpty(effectName)) {
			prefab = EvriViaResourceManager.Load<GameObject>(effectName);
		}
		GameObject instance = null;
		if (prefab == null) {
			instance = GameObject.Instantiate(new GameObject(effectName)) as GameObject;
		} else {
			instance = GameObject.Instantiate(prefab) as GameObject;
		}
		if (instance == null) {
			return null;
		}

		if (isLocal == false) {
			// The offset is applied in the target's local frame by briefly parenting, then the
			// instance is unparented so it stays put. Offset (0, 0, 2) lands 2 units in front of
			// the target.
			if (target != null) {
				instance.transform.parent = target.cachedTransform;
				instance.transform.localPosition = offsetPosition;
				instance.transform.localEulerAngles = Vector3.zero;
				instance.transform.parent = null;
			} else {
				instance.transform.position = position + offsetPosition;
				instance.transform.localEulerAngles = Vector3.zero;
			}
		} else {
			// Local mode keeps the instance parented: under the caster for bUnit, replaced by the
			// target when one is resolved. The offset is then in that parent's local space.
			if (bUnit && unit != null) {
				instance.transform.parent = unit.cachedTransform;
			}
			if (target != null) {
				instance.transform.parent = target.cachedTransform;
			}
			instance.transform.localPosition = offsetPosition;
			instance.transform.localEulerAngles = Vector3.zero;
		}
		// The attack area is centred on wherever the instance ended up.
		skillBaseAttackInfo.targetArea.position = instance.transform.position;

		EvriViaDamageArea damageArea = instance.GetComponent<EvriViaDamageArea>();

		// Multiple mode places a damage area on each found target: the first uses the instance
		// made above, each later one a new instance of the same effect. The last one is returned.
		if (multiple) {
			EvriViaUnit[] targets = unit.FindTargets(skillBaseAttackInfo.targetArea, false);

			foreach(EvriViaUnit u in targets) {
				if (u != targets[0]) {
					instance = prefab == null ? new GameObject(effectName) : GameObject.Instantiate(prefab) as GameObject;
					damageArea = instance.GetComponent<EvriViaDamageArea>();
				}
				instance.transform.position = u.cachedTransform.position;
				bool doShowIndicator = true;
				// Any indicator name other than empty or "default" is loaded as a prefab, scaled
				// by the area's sizeValue1, and removed after delay + life.
				if (!string.IsNullOrEmpty(indicatorName) && indicatorName != "default") {
					UnityEngine.GameObject goIndicator = UnityEngine.Object.Instantiate( EvriViaResourceManager.Load<UnityEngine.GameObject>(indicatorName) ) as UnityEngine.GameObject;
					if (goIndicator != null) {
						goIndicator.transform.position = instance.transform.position;
						goIndicator.transform.localScale = Vector3.one * skillBaseAttackInfo.targetArea.sizeValue1;
						GameObject.Destroy(goIndicator, delay + life);
					}
				}
				
				if(damageArea == null) {
					damageArea = instance.AddComponent<EvriViaDamageArea>();
				}
				
				// Unit Damage Area
				if (damageArea != null) {
					// Each per-target area becomes a circle whose radius is the scale value, and 1
					// is passed to SetActive as its scale.
					skillBaseAttackInfo.targetArea.area = EvriViaUnit.TargetAreaInfo.Area.Circle;
					skillBaseAttackInfo.targetArea.sizeValue1 = scale;
					damageArea.SetActive(true, life, delay, 1f, true);
					damageArea.SetDamage(unit, skillBaseAttackInfo, damageDuration, tick, damageDelay, target, explosionEffect);
					damageArea.SetBuff(buffId, skill.level);
					damageArea.SetSectorAngle(angle);
					
					if(doShowIndicator)
						damageArea.ShowIndicator(skillBaseAttackInfo.targetArea, life + delay, 0f);
				}
			}
		} else {
			// A custom indicator turns off the scaled built-in indicator shown below.
			bool showScaledIndicator = true;
			if (!string.IsNullOrEmpty(indicatorName) && indicatorName != "default") {
				UnityEngine.GameObject goIndicator = UnityEngine.Object.Instantiate( EvriViaResourceManager.Load<UnityEngine.GameObject>(indicatorName) ) as UnityEngine.GameObject;
				if (goIndicator != null) {
					goIndicator.transform.position = instance.transform.position;
					goIndicator.transform.localScale = Vector3.one * skillBaseAttackInfo.targetArea.sizeValue1;
					GameObject.Destroy(goIndicator, delay + life);
					showScaledIndicator = false;
				}
			}

			if(damageArea == null) {
				damageArea = instance.AddComponent<EvriViaDamageArea>();
			}
			// Unit Damage Area
			if (damageArea != null) {
				damageArea.SetActive(true, life, delay, scale, true);
				damageArea.SetDamage(unit, skillBaseAttackInfo, damageDuration, tick, damageDelay, target, explosionEffect);
				damageArea.SetBuff(buffId, skill.level);
				damageArea.SetSectorAngle(angle);
				
				// "default", in any case, shows the built-in indicator scaled to match. sizeValue1
				// is multiplied by scale, and a circle with an inner size keeps its ring width.
				// Sizes 4 and 3 with scale 2 give 8 and 8 − 1 = 7.
				if (!string.IsNullOrEmpty(indicatorName) && indicatorName.ToLower().Equals("default")) {
					float sizeValue1 = skillBaseAttackInfo.targetArea.sizeValue1 * scale;
					
					if (skillBaseAttackInfo.targetArea.area == EvriViaUnit.TargetAreaInfo.Area.Circle && skillBaseAttackInfo.targetArea.sizeValue2 > 0) {
						float sizeDiff = skillBaseAttackInfo.targetArea.sizeValue1 - skillBaseAttackInfo.targetArea.sizeValue2;
						skillBaseAttackInfo.targetArea.sizeValue2 = sizeValue1 - sizeDiff;
					} else {
						skillBaseAttackInfo.targetArea.sizeValue2 *= scale;
					}
					
					skillBaseAttackInfo.targetArea.sizeValue1 = sizeValue1;
					
					if (showScaledIndicator) {
						damageArea.ShowIndicator(skillBaseAttackInfo.targetArea, life + delay, 0f);
					}
				}
			}
		}
		
		return damageArea;
	}

	/// <summary>
	/// After param 0 seconds, drops rocks from the prefab in param 1, each interval param 5 after
	/// the previous. The count is param 6, or random between params 6 and 7 inclusive.
	/// Position-target skills scatter rocks on a grid over the navmesh bounds, with radius as the
	/// cell size. Other skills place rocks on members of the opposing party in turn, starting from
	/// a random member.
	/// </summary>
	public bool CreateRockslide(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			string effectName = param[1].ToString();
			
			float startDelay = ObjectToFloat(param[2]);
			float fallingTime = ObjectToFloat(param[3]);
			float waitingTime = ObjectToFloat(param[4]);
			float interval = ObjectToFloat(param[5]);
			int attackCountMessage = ObjectToInt( param[6] );
			int attackCountBoss = ObjectToInt( param[7] );
			int attackCount = attackCountMessage;
			// Random.Range with int bounds excludes the top, hence the +1: 3 and 5 give 3, 4 or 5.
			if (attackCountMessage != attackCountBoss) {
				attackCount = UnityEngine.Random.Range(attackCountMessage, attackCountBoss+1);
			}
			
			float height = ObjectToFloat( param[8] );
			float radius = ObjectToFloat( param[9] );
			
			string explosionEffect = param[10].ToString();
			
			int burstAttackId = ObjectToInt( param[11] );
			int level = skill.level;
			
			EvriViaUnit.SkillAttackInfo skillBasedAttckInfo = skill.baseAttackInfo;
			bool random = !(skillBasedAttckInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position);
			
			//
			// Spawn a rockslide to the terrain in Global.navmesh
			//
			GameObject rockPrefab = EvriViaResourceManager.Load<GameObject>(effectName);
			if (rockPrefab != null && attackCount > 0) {
				
				int mapSizeX = 0;
				int mapSizeZ = 0;
				// The grid comes from the first A* graph when it is a RecastGraph. Forced bounds
				// of 40 × 30 with radius 4 give 10 × 7 cells. Otherwise both sizes stay 0, and
				// every grid-placed rock lands at the origin.
				if (AstarPath.active != null && AstarPath.active.graphs.Length > 0) {
					NavGraph graph = AstarPath.active.graphs[0];
					if (graph.GetType().Equals(typeof(RecastGraph))) {
						RecastGraph recast = (RecastGraph)graph;
						Bounds bound = recast.forcedBounds; 
						mapSizeX = (int)(bound.size.x / radius);
						mapSizeZ = (int)(bound.size.z / radius);
					}
				}

				// The effective sizes are whole cells, so subtracting half centres the grid. 10
				// cells of 4 span 40, so x runs from −20 to 16 in steps of 4.
				float effectiveSizeX = mapSizeX * radius;
				float effectiveSizeZ = mapSizeZ * radius;

				List<Vector3> positions = new List<Vector3>();
				
				EvriViaParty partyToAct = unit.IsMyParty() ? EvriViaController.sharedInstance.playManager.otherParty : EvriViaController.sharedInstance.playManager.myParty;
				int targetIndex = -1;
				List<EvriViaUnit> partyMembers = partyToAct.members;

				for(int i=0; i<attackCount; ++i)
				{
					Vector3 position = Vector3.zero;
					if (!random) {
						int repeat = 10;
						if (mapSizeX > 1 && mapSizeZ > 1) {
							while (repeat > 0) {
								position.x = UnityEngine.Random.Range(0, mapSizeX)*radius - effectiveSizeX*0.5f;
								position.z = UnityEngine.Random.Range(0, mapSizeZ)*radius - effectiveSizeZ*0.5f;
								--repeat;
							}
						}
					} else {
						
						// The starting member is found once. Later rocks walk the member list with
						// wraparound, so 3 rocks on a 2-member party starting at index 1 land on
						// members 1, 0, 1.
						if (targetIndex == -1) {
							EvriViaUnit target = partyToAct.GetAnyMember(false);
							for (int k = 0; k < partyMembers.Count; k++ ) {
								if (partyMembers[k] == target) {
									targetIndex = k;
									break;
								}
							}
						}

						position = partyMembers[targetIndex].cachedTransform.position;
						targetIndex = (targetIndex+1)%partyMembers.Count;
					}

					// Each rock has its own coroutine on the controller, delayed interval × i. The
					// knockback and shake arguments are passed as zero here.
					EvriViaController.sharedInstance.StartCoroutine( _CreateRockslide(rockPrefab, interval*i, unit, skill.baseAttackInfo, startDelay, fallingTime, height, waitingTime, explosionEffect, burstAttackId, level, position, 0f, 0f, 0f, 0f, false, 0f, 0f) );


				}
			}
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Same counting and placement as CreateRockslide, also passing knockback params 12–16 and
	/// shake params 17–18 to each rock.
	/// </summary>
	public bool CreateRockslideExtend(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			string effectName = param[1].ToString();
			
			float startDelay = ObjectToFloat(param[2]);
			float fallingTime = ObjectToFloat(param[3]);
			float waitingTime = ObjectToFloat(param[4]);
			float interval = ObjectToFloat(param[5]);
			int attackCountMessage = ObjectToInt( param[6] );
			int attackCountBoss = ObjectToInt( param[7] );
			int attackCount = attackCountMessage;
			if (attackCountMessage != attackCountBoss) {
				attackCount = UnityEngine.Random.Range(attackCountMessage, attackCountBoss+1);
			}
			
			float height = ObjectToFloat( param[8] );
			float radius = ObjectToFloat( param[9] );
			
			string explosionEffect = param[10].ToString();
			
			int burstAttackId = ObjectToInt( param[11] );
			int level = skill.level;
			
			EvriViaUnit.SkillAttackInfo skillBasedAttckInfo = skill.baseAttackInfo;
			bool random = !(skillBasedAttckInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position);

			float knockBackDuration = ObjectToFloat( param[12] );
			float knockBackFlightTime = ObjectToFloat( param[13] );

			float knockBackDistance = ObjectToFloat( param[14] );
			float knockBackHeight = ObjectToFloat( param[15] );
			bool knockBackLayBack = bool.Parse( param[16].ToString() );

			float shakeDuration = ObjectToFloat( param[17] );
			float shakeScale = ObjectToFloat( param[18] );

			//
			// Spawn a rockslide to the terrain in Global.navmesh
			//
			GameObject rockPrefab = EvriViaResourceManager.Load<GameObject>(effectName);
			if (rockPrefab != null && attackCount > 0) {
				
				int mapSizeX = 0;
				int mapSizeZ = 0;
				if (AstarPath.active != null && AstarPath.active.graphs.Length > 0) {
					NavGraph graph = AstarPath.active.graphs[0];
					if (graph.GetType().Equals(typeof(RecastGraph))) {
						RecastGraph recast = (RecastGraph)graph;
						Bounds bound = recast.forcedBounds; 
						mapSizeX = (int)(bound.size.x / radius);
						mapSizeZ = (int)(bound.size.z / radius);
					}
				}
				
				float effectiveSizeX = mapSizeX * radius;
				float effectiveSizeZ = mapSizeZ * radius;
				
				List<Vector3> positions = new List<Vector3>();
				
				EvriViaParty partyToAct = unit.IsMyParty() ? EvriViaController.sharedInstance.playManager.otherParty : EvriViaController.sharedInstance.playManager.myParty;
				int targetIndex = -1;
				List<EvriViaUnit> partyMembers = partyToAct.members;
				
				for(int i=0; i<attackCount; ++i)
				{
					Vector3 position = Vector3.zero;
					if (!random) {
						int repeat = 10;
						if (mapSizeX > 1 && mapSizeZ > 1) {
							while (repeat > 0) {
								position.x = UnityEngine.Random.Range(0, mapSizeX)*radius - effectiveSizeX*0.5f;
								position.z = UnityEngine.Random.Range(0, mapSizeZ)*radius - effectiveSizeZ*0.5f;
								--repeat;
							}
						}
					} else {
						
						if (targetIndex == -1) {
							EvriViaUnit target = partyToAct.GetAnyMember(false);
							for (int k = 0; k < partyMembers.Count; k++ ) {
								if (partyMembers[k] == target) {
									targetIndex = k;
									break;
								}
							}
						}
						
						position = partyMembers[targetIndex].cachedTransform.position;
						targetIndex = (targetIndex+1)%partyMembers.Count;
					}
					
					EvriViaController.sharedInstance.StartCoroutine( _CreateRockslide(rockPrefab, interval*i, unit, skill.baseAttackInfo, startDelay, fallingTime, height, waitingTime, explosionEffect, burstAttackId, level, position, knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, knockBackLayBack, shakeDuration, shakeScale) );
					
				}
			}
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Instantiates the rock hidden at its spot right away, then waits delay. If the battle is
	/// still on, the rock is shown and armed with the attack, fall timing, explosion, buff,
	/// knockback and shake. Otherwise its EvriViaRockslide component is destroyed.
	/// </summary>
	private System.Collections.IEnumerator _CreateRockslide(GameObject prefab, float delay, EvriViaUnit unit, EvriViaUnit.SkillAttackInfo attackInfo, float startDelay, float fallingTime, float height, float waitingTime, string explosionEffect, int buffId, int buffLevel, Vector3 position, float knockBackDuration = 0f, float knockBackFlightTime = 0f, float knockBackDistance = 0f, float knockBackHeight = 0f, bool layBack = false, float shakeDuration = 0f, float shakeScale = 0f) {
		
		// The caster must be alive when the coroutine starts; it is not checked again after the
		// wait.
		if (prefab != null && unit.isAlive) {

			GameObject go = UnityEngine.Object.Instantiate( prefab ) as GameObject;
			if (go != null) {
				EvriViaRockslide rock = go.GetComponent<EvriViaRockslide>();
				if (rock == null) {
					rock = go.AddComponent<EvriViaRockslide>();
				}
				rock.transform.position = position;
				rock.gameObject.SetActive(false);
						
				yield return new WaitForSeconds(delay);

				if (EvriViaController.sharedInstance.playManager.inBattle) {
					rock.gameObject.SetActive(true);
				
					rock.Set(unit, attackInfo, height, startDelay, fallingTime, waitingTime, explosionEffect, buffId, buffLevel);
					
					rock.SetKnockBack(knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, layBack);
					rock.SetShake(shakeDuration, shakeScale);
				} else {
					if (rock != null) {
						UnityEngine.Object.Destroy(rock);
					}
				}
			}
		}
		
		yield return 0;
	}
	
	/// <summary>
	/// Same counting and placement as CreateRockslide, with gridSize (param 8) as the cell size.
	/// Each mine gets radius param 9, life, explosion delay, explosion and hit effects, and buff
	/// param 12.
	/// </summary>
	public bool CreateLandmine(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			string effectName = param[1].ToString();
			
			float startDelay = ObjectToFloat(param[2]);
			float life = ObjectToFloat(param[3]);
			float explosionDelay = ObjectToFloat(param[4]);
			float interval = ObjectToFloat(param[5]);
			int attackCountMessage = ObjectToInt( param[6] );
			int attackCountBoss = ObjectToInt( param[7] );
			int attackCount = attackCountMessage;
			if (attackCountMessage != attackCountBoss) {
				attackCount = UnityEngine.Random.Range(attackCountMessage, attackCountBoss+1);
			}
			
			float gridSize = ObjectToFloat( param[8] );
			float radius = ObjectToFloat( param[9] );
			
			string explosionEffect = param[10].ToString();
			
			string hitEffect = param[11].ToString();

			int burstAttackId = ObjectToInt( param[12] );
			int level = skill.level;
			
			EvriViaUnit.SkillAttackInfo skillBasedAttckInfo = skill.baseAttackInfo;
			bool random = !(skillBasedAttckInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position);
			
			//
			// Spawn landmines to the terrain in Global.navmesh
			//
			GameObject rockPrefab = EvriViaResourceManager.Load<GameObject>(effectName);
			if (rockPrefab != null && attackCount > 0) {
				
				int mapSizeX = 0;
				int mapSizeZ = 0;
				if (AstarPath.active != null && AstarPath.active.graphs.Length > 0) {
					NavGraph graph = AstarPath.active.graphs[0];
					if (graph.GetType().Equals(typeof(RecastGraph))) {
						RecastGraph recast = (RecastGraph)graph;
						Bounds bound = recast.forcedBounds; 
						mapSizeX = (int)(bound.size.x / gridSize);
						mapSizeZ = (int)(bound.size.z / gridSize);
					}
				}
				
				float effectiveSizeX = mapSizeX * gridSize;
				float effectiveSizeZ = mapSizeZ * gridSize;
				
				List<Vector3> positions = new List<Vector3>();
				
				EvriViaParty partyToAct = unit.IsMyParty() ? EvriViaController.sharedInstance.playManager.otherParty : EvriViaController.sharedInstance.playManager.myParty;
				int targetIndex = -1;
				List<EvriViaUnit> partyMembers = partyToAct.members;
				
				for(int i=0; i<attackCount; ++i)
				{
					Vector3 position = Vector3.zero;
					if (!random) {
						int repeat = 10;
						if (mapSizeX > 1 && mapSizeZ > 1) {
							while (repeat > 0) {
								position.x = UnityEngine.Random.Range(0, mapSizeX)*gridSize - effectiveSizeX*0.5f;
								position.z = UnityEngine.Random.Range(0, mapSizeZ)*gridSize - effectiveSizeZ*0.5f;
								--repeat;
							}
						}
					} else {
						if (targetIndex == -1) {
							EvriViaUnit target = partyToAct.GetAnyMember(false);
							for (int k = 0; k < partyMembers.Count; k++ ) {
								if (partyMembers[k] == target) {
									targetIndex = k;
									break;
								}
							}
						}
						
						position = partyMembers[targetIndex].cachedTransform.position;
						targetIndex = (targetIndex+1)%partyMembers.Count;
					}

					EvriViaController.sharedInstance.StartCoroutine( 
						_CreateLandmine(
							rockPrefab, interval*i, unit, 
							skill.baseAttackInfo,
							radius,
							startDelay, life, explosionDelay, 
						    	explosionEffect, hitEffect, 
						    	burstAttackId, level, 
						    	position)
					);
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Same as CreateLandmine, also passing knockback params 13–17 and shake params 18–19 to each
	/// mine.
	/// </summary>
	public bool CreateLandmineExtend(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			string effectName = param[1].ToString();
			
			float startDelay = ObjectToFloat(param[2]);
			float life = ObjectToFloat(param[3]);
			float explosionDelay = ObjectToFloat(param[4]);
			float interval = ObjectToFloat(param[5]);
			int attackCountMessage = ObjectToInt( param[6] );
			int attackCountBoss = ObjectToInt( param[7] );
			int attackCount = attackCountMessage;
			if (attackCountMessage != attackCountBoss) {
				attackCount = UnityEngine.Random.Range(attackCountMessage, attackCountBoss+1);
			}
			
			float gridSize = ObjectToFloat( param[8] );
			float radius = ObjectToFloat( param[9] );
			
			string explosionEffect = param[10].ToString();
			
			string hitEffect = param[11].ToString();
			
			int burstAttackId = ObjectToInt( param[12] );
			int level = skill.level;
			
			EvriViaUnit.SkillAttackInfo skillBasedAttckInfo = skill.baseAttackInfo;
			bool random = !(skillBasedAttckInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position);
			float knockBackDuration = ObjectToFloat( param[13]);
			float knockBackFlightTime = ObjectToFloat( param[14] );
			float knockBackDistance = ObjectToFloat( param[15] );
			float knockBackHeight = ObjectToFloat( param[16] );
			bool knockBackLayBack = bool.Parse( param[17].ToString() );
			float shakeDuration = ObjectToFloat( param[18] );
			float shakeScale = ObjectToFloat( param[19] );
			//
			// Spawn landmines to the terrain in Global.navmesh
			//
			GameObject prefab = EvriViaResourceManager.Load<GameObject>(effectName);
			if (prefab != null && attackCount > 0) {
				
				int mapSizeX = 0;
				int mapSizeZ = 0;
				if (AstarPath.active != null && AstarPath.active.graphs.Length > 0) {
					NavGraph graph = AstarPath.active.graphs[0];
					if (graph.GetType().Equals(typeof(RecastGraph))) {
						RecastGraph recast = (RecastGraph)graph;
						Bounds bound = recast.forcedBounds; 
						mapSizeX = (int)(bound.size.x / gridSize);
						mapSizeZ = (int)(bound.size.z / gridSize);
					}
				}
				
				float effectiveSizeX = mapSizeX * gridSize;
				float effectiveSizeZ = mapSizeZ * gridSize;
				
				List<Vector3> positions = new List<Vector3>();
				
				EvriViaParty partyToAct = unit.IsMyParty() ? EvriViaController.sharedInstance.playManager.otherParty : EvriViaController.sharedInstance.playManager.myParty;
				int targetIndex = -1;
				List<EvriViaUnit> partyMembers = partyToAct.members;
				
				for(int i=0; i<attackCount; ++i)
				{
					Vector3 position = Vector3.zero;
					if (!random) {
						int repeat = 10;
						if (mapSizeX > 1 && mapSizeZ > 1) {
							while (repeat > 0) {
								position.x = UnityEngine.Random.Range(0, mapSizeX)*gridSize - effectiveSizeX*0.5f;
								position.z = UnityEngine.Random.Range(0, mapSizeZ)*gridSize - effectiveSizeZ*0.5f;
								--repeat;
							}
						}
					} else {
						if (targetIndex == -1) {
							EvriViaUnit target = partyToAct.GetAnyMember(false);
							for (int k = 0; k < partyMembers.Count; k++ ) {
								if (partyMembers[k] == target) {
									targetIndex = k;
									break;
								}
							}
						}
						
						position = partyMembers[targetIndex].cachedTransform.position;
						targetIndex = (targetIndex+1)%partyMembers.Count;
					}
					
					EvriViaController.sharedInstance.StartCoroutine( _CreateLandmine(prefab, interval*i, unit, skill.baseAttackInfo, radius, startDelay, life, explosionDelay, explosionEffect, hitEffect, burstAttackId, level, position, knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, knockBackLayBack, shakeDuration, shakeScale) );
				}
			}
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Instantiates the mine hidden at its spot, waits delay, then shows and arms it if the battle
	/// is still on. Otherwise its EvriViaLandmine component is destroyed. The caster's life is
	/// checked only before the wait.
	/// </summary>
	private System.Collections.IEnumerator _CreateLandmine(GameObject prefab, float delay, EvriViaUnit unit, EvriViaUnit.SkillAttackInfo attackInfo, float radius, float startDelay, float life, float explosionDelay, string explosionEffect, string hitEffect, int buffId, int buffLevel, Vector3 position, float knockBackDuration = 0f, float knockBackFlightTime = 0f, float knockBackDistance = 0f, float knockBackHeight = 0f, bool layBack = false, float shakeDuration = 0f, float shakeScale = 0f) {
		if (prefab != null && unit.isAlive) {
			
			GameObject go = UnityEngine.Object.Instantiate( prefab ) as GameObject;
			if (go != null) {
				EvriViaLandmine mine = go.GetComponent<EvriViaLandmine>();
				if (mine == null) {
					mine = go.AddComponent<EvriViaLandmine>();
				}
				mine.transform.position = position;
				mine.gameObject.SetActive(false);
				
				yield return new WaitForSeconds(delay);

				if (EvriViaController.sharedInstance.playManager.inBattle) {
					mine.gameObject.SetActive(true);
					
					mine.Set(unit, attackInfo, radius, startDelay, life, explosionDelay, explosionEffect, hitEffect, buffId, buffLevel);
					
					mine.SetKnockBack(knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, layBack);
					mine.SetShake(shakeDuration, shakeScale);
				} else {
					if (mine != null) {
						UnityEngine.Object.Destroy(mine);
					}
				}
			}
		}
		
		yield return 0;
	}

	/// <summary>
	/// After param 0 seconds, rolls once for each unit in the skill area against rate param 2, a
	/// 0–1 fraction. Units that pass show the polymorph effect and turn into param 4 after a param
	/// 1 notice, for param 3 seconds.
	/// </summary>
	public bool Polymorph(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float noticeDelay = ObjectToFloat(param[1]);
			
			// A rate of 0.5 becomes 50. The roll gives 0–99 and passes when at most 50, which is
			// 51 of 100 values.
			int rate = (int)(ObjectToFloat(param[2]) * 100);
			float duration = ObjectToFloat(param[3]);
			string name = param[4].ToString();
			
			EvriViaUnit[] targets = unit.FindTargets(skill.targetAreaInfo, false);
			foreach (EvriViaUnit target in targets) {
				int r = UnityEngine.Random.Range(0, 100);
				if (r <= rate) {
					target.ShowInstantEffect("Eff5_Polymoph", 1f, 1f, "Effect");
					target.Polymorph(name, noticeDelay, duration);
				}
			}
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Force-starts skill param 0 through the trigger manager, passing this skill's id, position
	/// and target, and finishes at once.
	/// </summary>
	public bool StartSkillForced(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;
		
		int skillID = ObjectToInt( param[0] );
		EvriViaController.sharedInstance.triggerManager.StartSkillForced(unit, skill.id, skillID, skill.position, skill.target);
		
		return true;
	}
	
	/// <summary>
	/// Repeating meteor. Step 0 records the round and waits param 0. Each even step then runs one
	/// strike while the round is unchanged: an effect on a random opposing unit and a 0.3 s damage
	/// coroutine, followed by a param 2 wait. Param 1 sets the number of strikes.
	/// </summary>
	public bool StarFall(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		int count = ObjectToInt( param[1] );
		// With param 1 = 3, stopStep is 8, so strikes happen at steps 2, 4 and 6.
		int stopStep = 4 + (count-1)*2;

		if (function.step == stopStep) {
			return true;
		} else if (function.step == 0) {
			function.SetTimer(ObjectToFloat(param[0]), ++function.step);
			skill.SetDynamicVariable<int>("round", EvriViaController.sharedInstance.playManager.currentRound);
		} else if (function.step % 2 == 0) {
			int round = skill.GetDynamicVariable<int>("round");
			// A round change ends the script at once.
			if (round != EvriViaController.sharedInstance.playManager.currentRound) {
				return true;
			}
			
			EvriViaUnit unit = skill.unit;
			function.SetTimer(ObjectToFloat(param[2]), ++function.step);

			string vfx = param[3].ToString();
			string vfix2 = param[4].ToString();

			EvriViaUnit partyMember = unit.IsMyParty() ? EvriViaController.sharedInstance.playManager.otherParty.GetAnyMember(false) : EvriViaController.sharedInstance.playManager.myParty.GetAnyMember(false);

			GameObject effect = null;
			string attackEffect = vfx;
			// Param 3 is used unless it is empty. When both params 3 and 4 are set, each is picked
			// with a 50% chance.
			if (string.IsNullOrEmpty(attackEffect)) {
				attackEffect = vfix2;
			} else if (UnityEngine.Random.Range(0,2) == 0 && !string.IsNullOrEmpty(vfix2)) {
				attackEffect = vfix2;
			}
			effect = partyMember.ShowEffect(attackEffect, null, 2f, 1f, "Effect", 0, false, true, false);
			effect.transform.localEulerAngles = unit.cachedTransform.localEulerAngles;
			
			// Damage follows 0.3 s after the effect appears.
			EvriViaController.sharedInstance.StartCoroutine( _StarFallCoroutine(unit, partyMember, skill.baseAttackInfo, 0.3f) );
		}

		return false;
	}

	/// <summary>
	/// After delay, if the round is unchanged and the caster alive, hits the target, or a fresh
	/// random opponent if the target died. Damage is computed from the caster's stats, multiplied
	/// by the attack's totalDamage, and flagged as skill damage.
	/// </summary>
	private System.Collections.IEnumerator _StarFallCoroutine(EvriViaUnit unit, EvriViaUnit target, EvriViaUnit.SkillAttackInfo attackInfo, float delay) {
		int currentRound = EvriViaController.sharedInstance.playManager.currentRound;
		yield return new WaitForSeconds(delay);
		
		if (currentRound == EvriViaController.sharedInstance.playManager.currentRound && unit.isAlive) {
			
			if (target == null || !target.isAlive) {
				target = unit.IsMyParty()?EvriViaController.sharedInstance.playManager.otherParty.GetAnyMember(false):EvriViaController.sharedInstance.playManager.myParty.GetAnyMember(false);
			}
			if (target != null) {
				CytaTec.DamageInfo damageInfo = CytaTec.DamageCalculator.CalculateDamageSend( unit.statInfo );
				damageInfo.type = attackInfo.attackType;
				damageInfo.element = attackInfo.elementType;
				damageInfo.aggro = attackInfo.aggro;
				// The base damage from the caster's stats is scaled by totalDamage.
				damageInfo.damage *= attackInfo.totalDamage;
				damageInfo.isSkillDamage = true;
				
				target.Damage(unit, damageInfo);
			}
		}
	}

	/// <summary>
	/// After a 1 s wait, force-starts one of two skills (params 0 and 1), with the choice stored in
	/// the "skillid" variable. Without param 2 the choice alternates 1, 2, 1, and so on. With param
	/// 2 alone each pick is random. With params 2 and 3, a random pick is followed by the opposite
	/// one; the variable is then reset to 0, so the pick after that is random again.
	/// </summary>
	public bool MultipleSkills(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		EvriViaBoss boss = (EvriViaBoss)skill.unit;

		if (function.step == 0) {
			function.SetTimer( 1f, ++function.step);
			function.count = 0;
			return false;

		}

		// Skill ids are read through ObjectToFloat and truncated to int.
		int skill1 = (int)ObjectToFloat(param[0]);
		int skill2 = (int)ObjectToFloat(param[1]);
		bool random = bool.Parse( param[2].ToString() );
		bool toggle = bool.Parse( param[3].ToString() );
		
		int skillId = skill.GetDynamicVariable<int>("skillid");
		int newSkillId = 0;
		if ( random ) {
			if (skillId == 1 && toggle == true) {
				skillId = 2;
			} else if (skillId == 2 && toggle == true) {
				skillId = 1;
			} else {
				skillId = UnityEngine.Random.Range(0, 2) + 1;
				newSkillId = skillId;
			}
		} else {
			skillId = (skillId==1?2:1);
			newSkillId = skillId;
		}
		skill.SetDynamicVariable<int>("skillid", newSkillId);

		EvriViaController.sharedInstance.triggerManager.StartSkillForced(boss, skill.id, skillId == 1 ? skill1 : skill2, skill.position, skill.target);
		
		return true;
	}
	
	/// <summary>
	/// Places a trap on each unit found in the skill area. A size-scaled indicator shows for param
	/// 1 seconds. A damage area activates after that time for param 2 seconds, with damage delay
	/// param 1 + 0.1, and carries this skill's buff. Each trap object is destroyed 5 s after its
	/// computed life.
	/// </summary>
	public bool Deprecated_ExplosiveTrap(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;
		
		float delay = ObjectToFloat( param[0] );
		float trapLife =  ObjectToFloat( param[1] );
		float damageDuration = ObjectToFloat( param[2] );
		
		float size = ObjectToFloat( param[3] );
		
		string trapEffect = param[4].ToString();
		string trapIndicatorEffect = param[5].ToString();
		
		EvriViaUnit.SkillAttackInfo baseAttackInfo = skill.baseAttackInfo;
		EvriViaUnit[] targets = unit.FindTargets(baseAttackInfo.targetArea, false);
		
		// The area becomes a circle of radius param 3 only after the targets were found, so only
		// the traps' damage areas use it.
		baseAttackInfo.targetArea.area = EvriViaUnit.TargetAreaInfo.Area.Circle;
		baseAttackInfo.targetArea.sizeValue1 = size;
		
		foreach (EvriViaUnit target in targets) {
			Vector3 position = target.cachedTransform.position;

			float damageDelay = trapLife + 0.1f;
			float tick = 0f;
			
			//
			// Trap indicator
			//
			GameObject indicator = UnityEngine.Object.Instantiate( EvriViaResourceManager.Load<GameObject>(trapIndicatorEffect) ) as GameObject; 
			if (indicator != null) {
				indicator.transform.position = position;
				indicator.transform.localScale = Vector3.one * size;
				GameObject.Destroy(indicator, trapLife);
			}
			
			// Trap effect
			GameObject go = UnityEngine.Object.Instantiate( EvriViaResourceManager.Load<GameObject>(trapEffect) ) as GameObject;
			if (go != null) {
				
				// Trap life is trapLife plus whichever is larger, damage delay or damage duration.
				// With trapLife 2 and duration 1 it is 2 + 2.1 = 4.1 s.
				float life = damageDuration < damageDelay ? trapLife + damageDelay : trapLife + damageDuration;
				
				GameObject.Destroy(go, life + 5f);
				
				go.transform.position = position;
				
				EvriViaDamageArea damageArea = go.GetComponent<EvriViaDamageArea>();
				if (damageArea == null) {
					damageArea = go.AddComponent<EvriViaDamageArea>();
				}
				
				if(damageArea != null) {
					damageArea.SetActive(true, damageDuration, trapLife, 1f, false);
					damageArea.SetDamage(unit, baseAttackInfo, damageDelay, tick, 0f, target);
					damageArea.SetBuff(skill.id, skill.level);
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Runs ShadowStep with the same function and params.
	/// </summary>
	public bool ShadowStepExtend(TriggerFunction function, object[] param) {
		return ShadowStep(function, param);
	}
	
	/// <summary>
	/// After param 0 seconds, teleports the caster behind a chosen unit and faces it. With param 1,
	/// the unit is drawn at random from one party, and param 2 avoids the current target when
	/// others exist. Otherwise a Self skill or a myParty caster uses the skill target or traced
	/// target. If none is found, the first unit in the area is used. Param 3 resets aggro and
	/// retargets, and optional param 4 is an effect shown on the caster.
	/// </summary>
	public bool ShadowStep(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float delay = ObjectToFloat(param[0]);
			
			function.SetTimer(delay, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			bool selfEffect = bool.Parse( param[1].ToString() );
			bool differentTarget = bool.Parse( param[2].ToString() );
			
			bool initAggro = bool.Parse( param[3].ToString() );
			if (param.Length > 4) {
				string toEffect = param[4].ToString();
				unit.ShowEffect(toEffect);
			}
			
			EvriViaUnit target = null;

			EvriViaUnit.TargetAreaInfo targetInfo = skill.targetAreaInfo;
			if (selfEffect) {
				// Draws from myParty when a myParty caster aims at allies or an otherParty caster
				// aims at enemies; otherwise from otherParty.
				bool teleportToAlly = (unit.IsMyParty() && targetInfo.party == EvriViaUnit.TargetAreaInfo.Party.Ally) || (unit.IsOtherParty() && targetInfo.party == EvriViaUnit.TargetAreaInfo.Party.Enemy);
				List<EvriViaUnit> targetParty = teleportToAlly ? EvriViaController.sharedInstance.playManager.myParty.members : EvriViaController.sharedInstance.playManager.otherParty.members;
				List<EvriViaUnit> selectableTarget = new List<EvriViaUnit>();
				foreach (EvriViaUnit u in targetParty) {
					selectableTarget.Add(u);
				}
				
				if (selectableTarget.Count > 0) {
					if(differentTarget && selectableTarget.Count > 1) {
						if (skill.target != null && skill.target.IsMyParty() == teleportToAlly) {
							selectableTarget.Remove(skill.target);
						} else if (unit.tracingTarget != null && unit.tracingTarget.IsMyParty() == teleportToAlly) {
							selectableTarget.Remove(unit.tracingTarget);
						}
					}
					
					int targetIndex = UnityEngine.Random.Range(0, selectableTarget.Count);
					target = selectableTarget[targetIndex];
				}
			} else if (targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Self || unit.IsMyParty()) {
				if (skill.target != null) {
					target = skill.target;
				} else {
					target = unit.tracingTarget;
				}
			}
			
			// Fallback when no unit was chosen: the first unit found in the skill area.
			if (target == null) {
				target = unit.FindTargets(targetInfo, false)[0];
			}
			
			if (initAggro) {
				unit.aggro.Reset();
				unit.ChangeTarget(target);
			}
			
			// The unit moves to the target's back marker while keeping its own height, so only x
			// and z change.
			Vector3 targetBack = target.back.transform.position;
			targetBack.y = unit.cachedTransform.position.y;
			unit.cachedTransform.position = targetBack;
			
			unit.LookAt(target);
			
			return true;
		}
		
		return false;
		
	}

	/// <summary>
	/// Blink. After param 0 seconds, shows effect param 4 and moves the caster by the offset in
	/// param 1, either in its own frame, in the target's frame, or to the offset as an absolute
	/// point. The yaw is then set to param 2, and param 3 resets aggro. The step-3 branch turns the
	/// caster toward v3Buffer on the horizontal plane and finishes.
	/// </summary>
	public bool Flash(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float delay = ObjectToFloat(param[0]);
			
			function.SetTimer(delay, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			bool absolute = false;
			bool relative = false;
			bool fromTarget = false;
			Vector3 offsetPosition = TriggerUtility.ObjectToVector3(null, (object[])param[1]);
			TriggerUtility.ParsePositionPointOptions((object[])param[1], out absolute, out relative, out fromTarget);
			
			float rotateTo = ObjectToFloat(param[2]);
			
			bool fromOldLocation = bool.Parse( param[3].ToString() );
			
			string vfx = param[4].ToString();
			unit.ShowEffect(vfx, null, 0f, 1f, "Effect", 0, false, false, false);
			
			EvriViaUnit target = skill.target;
			EvriViaUnit.TargetAreaInfo targetInfo = skill.targetAreaInfo;
			if (fromOldLocation) {
				unit.aggro.Reset();
			}
			
			// The offset takes the caster's height, so the move stays on its current level.
			offsetPosition.y = unit.cachedTransform.position.y;
			// In its own frame, offset (0, 0, 5) steps 5 forward. v3Buffer is set twice as far, 10
			// forward of the start, as the point to face at step 3.
			if (relative) {
				Vector3 startPosition = unit.cachedTransform.position;
				Vector3 forward = unit.cachedTransform.forward;
				Vector3 right = unit.cachedTransform.right;
				Vector3 next = startPosition + offsetPosition.x*right + offsetPosition.z*forward;
				unit.cachedTransform.position = next;
				
				Vector3 effect = startPosition + offsetPosition.x*right*2f + offsetPosition.z*forward*2f;
				skill.v3Buffer = effect;
			} else if (fromTarget && target != null) {
				Vector3 targetPosition = target.cachedTransform.position;
				Vector3 forward = target.cachedTransform.forward;
				Vector3 right = target.cachedTransform.right;
				unit.cachedTransform.position = targetPosition + offsetPosition.x*right + offsetPosition.z*forward;
				// In the target's frame, v3Buffer becomes the target's position, so step 3 turns
				// the caster toward it.
				skill.v3Buffer = target.cachedTransform.position;
			} else {
				// Absolute move: v3Buffer is not updated here, so step 3 faces whatever it already
				// held.
				unit.cachedTransform.position = offsetPosition;
			}
			
			unit.cachedTransform.eulerAngles = new Vector3(0f, rotateTo, 0f);
			
			// The step is bumped to 3 without a timer, so the step-3 branch handles the next call.
			function.step++;
			
		} else if (function.step == 3) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			// LookAt, followed by keeping only the y angle, leaves the unit upright.
			unit.cachedTransform.LookAt(skill.v3Buffer);
			unit.cachedTransform.eulerAngles = new Vector3(0f, unit.cachedTransform.eulerAngles.y, 0f);
			
			
			return true;
		}
		
		return false;
		
	}

	/// <summary>
	/// After param 0 seconds, makes one tornado through _MakeTornado using the skill's attack area.
	/// It uses effect param 1, life param 2, tick param 3, focus param 6, position options param 7
	/// and buff param 8, with its speed set from param 4 to param 5.
	/// </summary>
	public bool Tornado(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float delay = ObjectToFloat(param[0]);
			function.SetTimer(delay, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			string effectName = param[1].ToString();
			float life = ObjectToFloat(param[2]);
			float tick = ObjectToFloat(param[3]);
			
			float initialSpeed = ObjectToFloat(param[4]);
			float finalSpeed = ObjectToFloat(param[5]);
			bool focusTarget = bool.Parse( param[6].ToString() );
			
			object[] options = (object[])param[7];
			Vector3 offsetPosition = TriggerUtility.ObjectToVector3(null, options);
			
			bool absolute = false;
			bool bUnit = false;
			bool bTarget = false;
			TriggerUtility.ParsePositionPointOptions(options, out absolute, out bUnit, out bTarget);

			int buffId = ObjectToInt( param[8] );
			
			EvriViaTornado tornado = _MakeTornado(unit, skill, skill.baseAttackInfo.targetArea, buffId, effectName, life, tick, 0f, offsetPosition, bUnit, bTarget, absolute, focusTarget);
			tornado.SetSpeed(initialSpeed, finalSpeed);

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Same as Tornado, but targeting uses a fresh area built from params 9–13: party, target and
	/// area as names or indexes, and integer sizes.
	/// </summary>
	public bool TornadoExtend(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float delay = ObjectToFloat(param[0]);
			function.SetTimer(delay, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			string effectName = param[1].ToString();
			float life = ObjectToFloat(param[2]);
			float tick = ObjectToFloat(param[3]);
			
			float initialSpeed = ObjectToFloat(param[4]);
			float finalSpeed = ObjectToFloat(param[5]);
			bool focusTarget = bool.Parse( param[6].ToString() );
			
			object[] options = (object[])param[7];
			Vector3 offsetPosition = TriggerUtility.ObjectToVector3(null, options);
			
			bool absolute = false;
			bool bUnit = false;
			bool bTarget = false;
			TriggerUtility.ParsePositionPointOptions(options, out absolute, out bUnit, out bTarget);

			int buffId = ObjectToInt( param[8] );
			
			EvriViaUnit.TargetAreaInfo targetInfo = new EvriViaUnit.TargetAreaInfo();
			targetInfo.party = (EvriViaUnit.TargetAreaInfo.Party) GetEnumIndex(typeof(EvriViaUnit.TargetAreaInfo.Party), param[9] );
			targetInfo.target = (EvriViaUnit.TargetAreaInfo.Target) GetEnumIndex(typeof(EvriViaUnit.TargetAreaInfo.Target), param[10] );
			targetInfo.area = (EvriViaUnit.TargetAreaInfo.Area) GetEnumIndex(typeof(EvriViaUnit.TargetAreaInfo.Area), param[11] );
			targetInfo.sizeValue1 = ObjectToInt( param[12] );
			targetInfo.sizeValue2 = ObjectToInt( param[13] );
			
			EvriViaTornado tornado = _MakeTornado(unit, skill, targetInfo, buffId, effectName, life, tick, 0f, offsetPosition, bUnit, bTarget, absolute, focusTarget);
			tornado.SetSpeed(initialSpeed, finalSpeed);
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Same target and placement rules as _MakeDamageArea, but it builds an EvriViaTornado using the
	/// given area info instead of the skill's attack area.
	/// </summary>
	private EvriViaTornado _MakeTornado(EvriViaUnit unit, EvriViaSkillBase skill, EvriViaUnit.TargetAreaInfo areaInfo, int buffId, string effectName, float life, float tick, float delay, Vector3 offsetPosition, bool bUnit = false, bool bTarget = false, bool isLocal = false, bool focusTarget = false) {
		EvriViaUnit target = skill.target;
		Vector3 position = skill.position;
		EvriViaUnit.SkillAttackInfo skillBaseAttackInfo = skill.baseAttackInfo;
		EvriViaUnit.TargetAreaInfo targetArea = areaInfo;
		bool noTargets = target == null && position == EvriViaSkillBase.defaultPosition;
		
		// Find proper targets
		if (!IsCorrectTarget(unit, target, position, targetArea)) {
			if (IsCorrectTarget(unit, unit.tracingTarget, position, targetArea)) {
				target = unit.tracingTarget;
				
			} else if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Enemy) {
				target = unit.aggro.GetTarget();
				
			} else if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Ally) {
				target = unit.GetTargetUnit( EvriViaUnit.TargetAreaInfo.Target.Ally, false );
				
			} else if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Self) {
				target = unit;
				
			} else if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Random) {
				if (targetArea.party == EvriViaUnit.TargetAreaInfo.Party.Enemy) {
					target = unit.GetOtherParty().GetAnyMember(false);
				} else {
					target = unit.GetParty(true).GetAnyMember(false);
				}
			}
		}
		
		if (targetArea.target == EvriViaUnit.TargetAreaInfo.Target.Position) {
			if (bUnit) {
				target = unit;
			} else if (bTarget) {
				if(position == EvriViaSkillBase.defaultPosition) {
					if(targetArea.party == EvriViaUnit.TargetAreaInfo.Party.Enemy) {
						target = unit.aggro.GetTarget();
					} else {
						target = unit.GetHealingTarget(1f);
						if(target == null)
							target = unit;
					}
				} else {
					target = null;
				}
			} else if (isLocal == false) {
				target = null;
				
				if (position == EvriViaSkillBase.defaultPosition) {
					position = Vector3.zero;
				}
			}
		}
		
		if (target != null) {
			position = target.cachedTransform.position;
		}
		
		GameObject prefab = null;
		if (!string.IsNullOrEmpty(effectName)) {
			prefab = EvriViaResourceManager.Load<GameObject>(effectName);
		}
		GameObject instance = null;
		if (prefab == null) {
			instance = GameObject.Instantiate(new GameObject(effectName)) as GameObject;
		} else {
			instance = GameObject.Instantiate(prefab) as GameObject;
		}
		if (instance == null) {
			return null;
		}
		
		if (isLocal == false) {
			if (target != null) {
				instance.transform.parent = target.cachedTransform;
				instance.transform.localPosition = offsetPosition;
				instance.transform.localEulerAngles = Vector3.zero;
				instance.transform.parent = null;
			} else {
				instance.transform.position = position + offsetPosition;
				instance.transform.localEulerAngles = Vector3.zero;
			}
		} else {
			if (bUnit && unit != null) {
				instance.transform.parent = unit.cachedTransform;
			}
			if (target != null) {
				instance.transform.parent = target.cachedTransform;
			}
			instance.transform.localPosition = offsetPosition;
			instance.transform.localEulerAngles = Vector3.zero;
		}
		// Targeting above used areaInfo, but the attack info handed to the tornado is the skill's,
		// re-centred on the instance.
		skillBaseAttackInfo.targetArea.position = instance.transform.position;
		
		EvriViaTornado damageArea = instance.GetComponent<EvriViaTornado>();
		if (damageArea == null) {
			damageArea = instance.AddComponent<EvriViaTornado>();
		}
		if (damageArea != null) {
			// The tornado is configured, started and buffed, and its indicator lasts life + delay.
			damageArea.Set(unit, skillBaseAttackInfo, life, tick, delay, focusTarget, target);
			damageArea.Run(true);
			damageArea.SetBuff(buffId, skill.level);
			damageArea.ShowIndicator(skillBaseAttackInfo.targetArea, life + delay, 0f);
		}
		
		return damageArea;
	}

	/// <summary>
	/// After param 0 seconds, starts _Earthquake on the caster for param 1 seconds, ticking every
	/// param 2 with knockback params 3–7, random push param 8 and buff param 9. It then waits the
	/// same duration and ends at step 4.
	/// </summary>
	public bool Earthquake(TriggerFunction function, object[] param) {
		if (function.step == 4) {
			return true;
		}
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float delay = ObjectToFloat(param[0]);
			
			function.SetTimer(delay, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			float duration = ObjectToFloat( param[1] );
			float term = ObjectToFloat( param[2] );

			float knockBackDuration = ObjectToFloat ( param[3] );
			float knockBackFlightTime = ObjectToFloat( param[4] );
			
			float knockBackDistance = ObjectToFloat( param[5] );
			float knockBackHeight = ObjectToFloat( param[6] );
			bool knockBackLayBack = bool.Parse( param[7].ToString() );
			
			bool random = bool.Parse( param[8].ToString() );

			int buffId = ObjectToInt( param[9] ); 

			skill.unit.StartCoroutine( _Earthquake(skill, duration, term, knockBackDuration, knockBackFlightTime, knockBackDistance, knockBackHeight, knockBackLayBack, random, buffId) );

			function.SetTimer(duration, ++function.step);
		}

		
		return false;
	}

	/// <summary>
	/// Pulses int(duration / term) times, so 2.5 / 0.6 gives 4, and stops early once the caster's
	/// current skill changes. Each pulse damages and buffs each unit in the skill area. When
	/// knockback is on, units are pushed away from the caster, or from a random point 5 units from
	/// each target.
	/// </summary>
	private System.Collections.IEnumerator _Earthquake(EvriViaSkillBase skill, float duration, float term, float knockBackDuration, float knockBackFlightTime, float knockBackDistance, float knockBackHeight, bool knockBackLayBack, bool random, int buffId, bool targetInRange = false, bool checkTargetInRange = false) {
		EvriViaUnit unit = skill.unit;
		EvriViaUnit.TargetAreaInfo targetInfo = skill.targetAreaInfo;
		EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;

		int count = (int)(duration / term);
		
		for (int i = 0; i < count; i++) {
			// GetCurrentSkillID(true) must still equal this skill, so cancelling or switching
			// skills ends the pulses before the next hit.
			if (unit.GetCurrentSkillID(true) != skill.id) {
				break;
			}
			EvriViaUnit[] targets = unit.FindTargets(targetInfo, false);
			Vector3 pos = unit.cachedTransform.position;
			foreach (EvriViaUnit target in targets) {
				target.SkillDamage(unit, attackInfo);
				target.AddBuff(buffId, skill.level, unit);
				
				if (random) {
					int angle = UnityEngine.Random.Range(0, 360);
					// The integer angle is divided by 3.14159265 before Cos and Sin, which puts
					// the push origin on a circle of radius 5 around the target.
					pos = target.cachedTransform.position + new Vector3(Mathf.Cos(angle/3.14159265f)*5, 0, Mathf.Sin(angle/3.14159265f)*5);
				}
				if (knockBackDuration > 0f) {
					target.ccManager.Knockback(unit, pos, knockBackDistance, knockBackHeight, knockBackDuration, knockBackFlightTime, knockBackLayBack);
				}
			}
			yield return new WaitForSeconds(term);
		}
		yield return 0;
	}
	
	/// <summary>
	/// Revives dead units: only the skill target when it is dead, otherwise each dead unit found
	/// (FindTargets with true). Param 0 at most 1 is a fraction of max HP; above 1 it is a flat
	/// amount. 0.5 with 4000 HP gives 2000, while 300 gives 300.
	/// </summary>
	public bool Resurrection(TriggerFunction function, object[] param) {
		float percent = ObjectToFloat( param[0] );
		bool ratio = percent <= 1;
		EvriViaSkillBase skill = function.skill;
		EvriViaUnit unit = skill.unit;
		
		if (skill.target != null && !skill.target.isAlive) {
			skill.target.Regen(percent*(ratio?skill.target.totalHP:1));
		} else {
			EvriViaUnit[] targets = unit.FindTargets(skill.targetAreaInfo, true);
			foreach (EvriViaUnit target in targets) {
				if (!target.isAlive) {
					target.Regen(percent*(ratio?target.totalHP:1));
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// After a param 2 wait, faces the skill position or target and plays clip param 0. A param 1
	/// above 0 loops it that long; 0 plays it once and waits the clip length divided by the
	/// optional speed param 3. Step 4 goes idle, calls EndSkill and finishes.
	/// </summary>
	public bool PlayAnimation(TriggerFunction function, object[] param) {
		
		if (function.step == 4) {
			EvriViaSkillBase skill = function.skill;
			skill.unit.animator.PlayIdleAnimation();
			skill.EndSkill();
			return true;
		} else if (function.step == 0) {
			float time = ObjectToFloat(param[2]);
			function.SetTimer(time, ++function.step);

			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			if (skill.position != EvriViaSkillBase.defaultPosition) {
				unit.LookAt(skill.position);
			} else if (skill.target != null) {
				unit.LookAt(skill.target);
			}
			
		} else {
			EvriViaSkillBase skill = function.skill;
			if (function.step % 2 == 0) {
				EvriViaUnit unit = skill.unit;

				float speed = 1f;
				if (param.Length > 3) {
					speed = ObjectToFloat( param[3] );
				}

				int index = (function.step - 2)/2;
				string animeOption = param[0].ToString();
				float animeSpeed = ObjectToFloat( param[1] );
				// A 2 s clip at speed 2 gives a 1 s wait; the speed is then applied to the clip.
				float length = unit.animator.PlayAnimation(animeOption, animeSpeed == 0f? WrapMode.Once : WrapMode.Loop, true, true) / speed;

				unit.animator.SetAnimationSpeed(animeOption, speed);
				function.SetTimer(animeSpeed==0f?length:animeSpeed, ++function.step);	
			}
		}
		return false;
	}

	/// <summary>
	/// Sets clip param 0 to speed param 1 for param 2 seconds, then back to 1, and finishes.
	/// </summary>
	public bool AnimationClipScale(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			EvriViaSkillBase skill = function.skill;
			
			string aux = param[0].ToString();
			float speed = ObjectToFloat(param[1]);
			skill.unit.animator.SetAnimationSpeed(aux, speed);

			float duration = ObjectToFloat(param[2]);
			function.SetTimer(duration, ++function.step);

		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill; 
			string aux = param[0].ToString();
			skill.unit.animator.SetAnimationSpeed(aux, 1f);
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 2 seconds, plays sound param 0 if this is still the current skill. Names
	/// containing "Voice_" go to the voice player. Other clips are loaded into the Battle group on
	/// first use and played with flag param 1.
	/// </summary>
	public bool PlaySFX(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[2]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			if(skill.CheckCurrentSkill()) {
				string vfx = param[0].ToString();
				
				if (vfx.Contains("Voice_")) {
					GlobalFunc.PlayVoice(vfx, 0, null);
				} else {
					// A clip not yet known to SoundManager is loaded and saved first; it plays
					// only if the name is valid afterwards.
					if(!SoundManager.ClipNameIsValid(vfx)) {
						AudioClip temp = EvriViaResourceManager.Load<AudioClip>(vfx);
						SoundManager.SaveSFX(temp, "Battle");
					}
					
					if(SoundManager.ClipNameIsValid(vfx)) {

						bool mute = bool.Parse( param[1].ToString() );
						SoundManager.PlaySFX(vfx, mute);
					}
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// After param 0 seconds, shows effect param 1 when the skill is still current (active skills)
	/// or the unit has no current skill (others). Speed param 2, volume param 3, offset options
	/// param 4, bone param 5 (default "effect") and loop param 6 apply, on all area targets or a
	/// single target per param 7. It then waits param 2 seconds, and at step 4 destroys the object
	/// named skill_effect_&lt;id&gt;.
	/// </summary>
	public bool PlayVFX(TriggerFunction function, object[] param) {
		if (function.step == 4) {
			GameObject go = GameObject.Find("skill_effect_" + function.skill.id);
			if(go != null)
				GameObject.Destroy(go);
			return true;
		}

		if (function.step == 0) {
			function.SetTimer(ObjectToFloat(param[0]), ++function.step);
	
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			// Reads as (current and active) or (not active and the unit has no current skill).
			if ((skill.CheckCurrentSkill() && skill.isActiveSkill) || !skill.isActiveSkill && unit.GetCurrentSkillID(true) == 0) {
				string vfx = param[1].ToString();
				
				float speed = ObjectToFloat(param[2]);
				float volume = ObjectToFloat(param[3]);
				
				object[] offsetPosParam = (object[])param[4];
				string attachBone = param[5].ToString();
				bool loop = bool.Parse( param[6].ToString() );
				bool allTargets = bool.Parse( param[7].ToString() );

				bool absolute = false;
				bool relative = false;
				bool fromTarget = false;
				TriggerUtility.ParsePositionPointOptions(offsetPosParam, out absolute, out relative, out fromTarget);
				Vector3 offsetPosition = TriggerUtility.ObjectToVector3(null, offsetPosParam);

				if (string.IsNullOrEmpty(attachBone)) {
					attachBone = "effect";
				}

				if (fromTarget) {
					if (allTargets) {
						EvriViaUnit[] targets = unit.FindTargets(skill.targetAreaInfo, false);
						foreach (EvriViaUnit target in targets) {
							GameObject go = null;
							// With absolute, the effect is made on the target itself. Otherwise it
							// is made on the caster, placed in the target's frame, and unparented.
							if (absolute) {
								go = target.ShowEffect(vfx, null, speed, volume, attachBone, skill.id, absolute, loop, false);
								if (go != null) {
									go.transform.localEulerAngles = Vector3.zero;
									go.transform.localPosition = offsetPosition;
								}
							} else {
								go = unit.ShowEffect(vfx, null, speed, volume, attachBone, skill.id, absolute, loop, false);
								if (go != null) {
									go.transform.parent = target.cachedTransform;
									go.transform.localEulerAngles = Vector3.zero;
									go.transform.localPosition = offsetPosition;
									go.transform.parent = null;
								}
							}
						}
					} else {
						EvriViaUnit target = skill.target;
						if (target == null) {
							target = unit.tracingTarget;
						}
						if (target != null) {
							GameObject go = null;
							if (absolute) {
								go = target.ShowEffect(vfx, null, speed, volume, attachBone, skill.id, absolute, loop, false);
								if (go != null) {
									go.transform.localEulerAngles = Vector3.zero;
									go.transform.localPosition = offsetPosition;
								}
							} else {
								go = unit.ShowEffect(vfx, null, speed, volume, attachBone, skill.id, absolute, loop, false);
								if (go != null) {
									go.transform.parent = target.cachedTransform;
									go.transform.localEulerAngles = Vector3.zero;
									go.transform.localPosition = offsetPosition;
									go.transform.parent = null;
								}
							}
						}
					}
				} else {
					GameObject go = unit.ShowEffect(vfx, null, speed, volume, attachBone, skill.id, absolute, loop, false);
					// A relative offset is added to the caster's position. Without relative, the
					// world rotation is zeroed. A non-absolute effect on Bip001 then gets a fixed
					// (0, 90, 90) local rotation.
					if (relative) {
						offsetPosition += unit.cachedTransform.position;
					}
					if (go != null) {
						go.transform.position = offsetPosition;
						if (!relative) {
							go.transform.eulerAngles = Vector3.zero;
						}
						if (!absolute && attachBone.Equals("Bip001")) {
							go.transform.localEulerAngles = new Vector3(0f, 90f, 90f);
						}
					}
				}
				
				// The wait uses the speed value from param 2, not a separate duration.
				function.SetTimer(speed, ++function.step);
			} else {
				// When the conditions fail, the step jumps to 4 so the next call removes the
				// effect object.
				function.step = 4;
			}
		}
		return false;
	}
	
	public bool Deprecated_PlayVFX(TriggerFunction function, object[] param) {
		return true;
	}

	/// <summary>
	/// After param 0 seconds, makes units invincible for param 1 seconds: the caster alone when
	/// param 2 is false, each unit in the attack area when it is true.
	/// </summary>
	public bool SetInvincible(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			bool apply = !bool.Parse( param[2].ToString() );
			float invisibleDuration = ObjectToFloat(param[1]);
			
			if(apply) {
				unit.ccManager.Invincible(invisibleDuration);
			} else {
				EvriViaUnit[] targets = unit.FindTargets(skill.baseAttackInfo.targetArea, false);
				foreach(EvriViaUnit u in targets) {
					u.ccManager.Invincible(invisibleDuration);
				}
			}
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 0 seconds, shows the skill's area indicator for param 1 seconds, with optional
	/// param 2 as the special flag.
	/// </summary>
	public bool ShowIndicator(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {

			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			bool special = false;
			if (param.Length > 2) {
				special = bool.Parse( param[2].ToString() );
			}
			unit.ShowIndicator(skill.targetAreaInfo, ObjectToFloat( param[1] ), 0f, special, skill);

			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 0 seconds, shows an alert for param 1 seconds. Text containing "@" is shown
	/// literally with every "@" removed; other text is treated as a skill localization key. A font
	/// size of 0 becomes 32.
	/// </summary>
	public bool ShowAlert(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float delay = ObjectToFloat(param[0]);
			function.SetTimer(delay, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;
			
			float alertDuration = ObjectToFloat(param[1]);
			string alertText = param[2].ToString();
			
			float fontSize = ObjectToFloat(param[3]);
			if (fontSize == 0)
				fontSize = 32f;
			if (alertText.Contains("@")) {
				alertText = alertText.Replace("@", string.Empty);
			} else {
				alertText = LocalizationManager.GT_Skill(alertText);
			}
			
			EvriViaController.sharedInstance.battleUIManager.ShowAlert(alertText, fontSize, alertDuration);
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After param 0 seconds, spawns between params 5 and 6 minions inclusive, param 7 seconds
	/// apart, at the first point from the param 4 position list. Ids come from param 1, one id or a
	/// list drawn at random per minion. Lifetime is param 3 and the effect param 2. Bosses use
	/// their own level; others use the skill level.
	/// </summary>
	public bool SummonMinion(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			EvriViaSkillBase skill = function.skill;
			EvriViaUnit unit = skill.unit;

			string single = param[1].ToString();
			string[] multiple = new string[]{single};

			if (!param[1].GetType().Equals(typeof(string))) {
				multiple = (string[])param[1];
			}

			// An empty id list finishes without spawning.
			if (multiple.Length == 0) {
				return true;
			}

			string effect = param[2].ToString();
			float time2 = ObjectToFloat(param[3]);

			Vector3 pos = TriggerUtility.ObjectToVector3List(unit, skill.targetAreaInfo, (object[])param[4])[0];

			int level = unit.IsBoss() ? unit.level : skill.level;

			int monsterMin = ObjectToInt(param[5]);
			int monsterMax = ObjectToInt(param[6]);
			int count = monsterMin;
			if (monsterMin != monsterMax) {
				count = UnityEngine.Random.Range(monsterMin, monsterMax+1);
			}

			float summonDelay = ObjectToFloat(param[7]);
			for (int i = 0; i < count; i++) {
				string spawnMinionId = multiple[0];
				if (multiple.Length > 1) {
					spawnMinionId = multiple[UnityEngine.Random.Range(0, multiple.Length)];
				}
				EvriViaController.sharedInstance.StartCoroutine( _SummonMinion(summonDelay*i, unit, spawnMinionId, pos, level, time2, effect) );
				
			}
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// After delay, spawns the minion only if the caster is still alive, then shows the effect on
	/// it.
	/// </summary>
	private System.Collections.IEnumerator _SummonMinion(float delay, EvriViaUnit unit, string id, Vector3 pos, int level, float duration, string effect) {
		yield return new WaitForSeconds(delay);

		if (unit.isAlive) {
			EvriViaUnit minion = null;
			minion = unit.CreateMinion(id, pos, level, duration);
			if (minion != null) {
				minion.ShowEffect(effect, null, 0f, 1f, "Effect", 0, false, false, false);
			}
		}
		
		yield return 0;
	}

	/// <summary>
	/// Plays a camera animation. Optional params 2 and 3 default to not forced and a 1 s duration.
	/// </summary>
	public bool PlayCameraAnimation(TriggerFunction function, object[] param) {
		string player = param[0].ToString();
		int character = (int)ObjectToFloat( param[1] );
		
		bool forced = false;
		float duration = 1f;
		
		if (param.Length > 2) {
			forced = bool.Parse( param[2].ToString() );
		}

		if (param.Length > 3) {
			duration = ObjectToFloat( param[3] );
		}

		EvriViaController.sharedInstance.gameDirector.PlayCameraAnim(player, character, forced, duration, false);
		return true;
	}

	/// <summary>
	/// Shows the speech text from param 0 and finishes.
	/// </summary>
	public bool ShowSpeech(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;

		skill.ShowSpeech( param[0].ToString() );

		return true;
	}

	/// <summary>
	/// After param 0 seconds, shakes the camera for param 1 seconds at scale param 2.
	/// </summary>
	public bool CameraShake(TriggerFunction function, object[] param) {
		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			float duration = ObjectToFloat(param[1]);
			float scale = ObjectToFloat(param[2]);
			EvriViaController.sharedInstance.gameDirector.Shake(duration, scale);
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Zoom in and out, skipped for monster casters and in Arena. Step 0 sets skill.zoom, points
	/// the camera at the caster with param 1 + param 2, and waits param 0. Step 2 zooms by param 4
	/// over param 1 and holds for param 1 + param 2. Step 4 zooms back by −param 4 over param 3.
	/// Step 6 clears skill.zoom and finishes.
	/// </summary>
	public bool CameraZoom(TriggerFunction function, object[] param) {
		EvriViaSkillBase skill = function.skill;
		if (function.step == 0) {
			EvriViaUnit unit = skill.unit;
			// Skipped cases finish at once without touching skill.zoom or the camera.
			if (unit.npcType == CytaTec.NPCType.Monster || Global.gameMode == GameMode.Arena) {
				return true;
			}
			
			skill.zoom = true;
			float delay = ObjectToFloat(param[0]);
			float inDelay = ObjectToFloat(param[1]);
			float yOffset = ObjectToFloat(param[2]);
			EvriViaController.sharedInstance.gameDirector.SetCameraTarget(skill.unit.cachedTransform, inDelay + yOffset);
			function.SetTimer(delay, ++function.step);

			return false;
			
		} else if (function.step == 2) {
			float delay = ObjectToFloat(param[0]);
			float inDelay = ObjectToFloat(param[1]);
			float duration = ObjectToFloat(param[2]);
			float outDelay = ObjectToFloat(param[3]);
			float zoom = ObjectToFloat(param[4]);
			bool holdZoom = bool.Parse( param[5].ToString() );
			EvriViaController.sharedInstance.gameDirector.CameraZoomBy(zoom, inDelay, CameraAnimGraphType.Linear, true, true);
			function.SetTimer(inDelay + duration, ++function.step);
			return false;
			
		} else if (function.step == 4) {
			float delay = ObjectToFloat(param[0]);
			float inDelay = ObjectToFloat(param[1]);
			float duration = ObjectToFloat(param[2]);
			float outDelay = ObjectToFloat(param[3]);
			float zoom = ObjectToFloat(param[4]);
			bool holdZoom = bool.Parse( param[5].ToString() );
			// The zoom-out uses the negated amount, undoing the step-2 zoom over param 3 seconds.
			EvriViaController.sharedInstance.gameDirector.CameraZoomBy(-zoom, outDelay, CameraAnimGraphType.Linear, true, true);
			function.SetTimer(outDelay, ++function.step);
			return false;

		} else if (function.step == 6) {
			
			skill.zoom = false;
			
			return true;
		}
		
		return false;
	}

	public bool StopMotion(TriggerFunction function, object[] param) {
		return true;
	}	

	/// <summary>
	/// Waits param 0 and then param 1. At step 3 each call turns the caster a step toward the skill
	/// target, or the traced target, by slerping with factor param 2 × deltaTime. Step 4 finishes.
	/// </summary>
	public bool FocusingTarget(TriggerFunction function, object[] param) {
		
		EvriViaUnit unit;
		EvriViaUnit target;
		float moveSpeed;
		Quaternion rotation;

		if (function.step == 0) {
			float time = ObjectToFloat(param[0]);
			function.SetTimer(time, ++function.step);
			
		} else if (function.step == 2) {
			float delay = ObjectToFloat(param[1]);
			function.SetTimer(delay, ++function.step);
			

		} else if (function.step == 3) {
			unit = function.skill.unit;
			target = function.skill.target;
			if (target == null) {
				target = unit.tracingTarget;
			}
			if (unit != null && target != null) {
				moveSpeed = ObjectToFloat( param[2] );
				
				rotation = Quaternion.LookRotation(target.cachedTransform.position, unit.cachedTransform.position);
				rotation.x = 0;
				rotation.z = 0;
				
				// The slerp factor scales with frame time, so the turn per call is larger on
				// slower frames.
				unit.cachedTransform.rotation = Quaternion.Slerp(unit.cachedTransform.rotation, rotation, moveSpeed * Time.deltaTime);
			}
			
		} else if (function.step == 4) {
			return true;
			

		}
		
		return false;
	}
}
