/*
 * Registers the events that start a skill: each method subscribes an anonymous handler to a
 * controller, unit or boss event, and that handler calls skill.EventOccured() when the event
 * matches. Most methods also set SetRepeat(false) and runOnce on the TriggerFunction and return
 * false. Handlers are added on every call, so a second call would add a second handler. Some
 * handlers write state that the conditions read later, such as skill.target from death and health
 * events and a "damage" dynamic variable from hits. Many handlers ignore events while playManager
 * is paused.
 */
using UnityEngine;

public class TriggerEvent : TriggerUtility
{
	//라운드 시작시
    public bool RoundStart(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        // Every round start raises the event and every round clear resets the skill, so the skill
        // can fire again each round.
        EvriViaController.sharedInstance.onRoundStart += delegate(int currentRound)
        {
            skill.EventOccured();
        };
		
		EvriViaController.sharedInstance.onRoundClear += delegate(int currentRound)
        {
            skill.Reset();
        };

        // The event is also raised now, so the round already in progress counts without waiting
        // for the next one.
        skill.EventOccured();
        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

    /// <summary>
    /// Subscribes to nothing; it passes whenever play is not paused.
    /// </summary>
    public bool DuringTheBattle(TriggerFunction function, object[] param)
    {
        return !EvriViaController.sharedInstance.playManager.paused;
    }

    //유닛이 죽을 때
    public bool UnitDie(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        bool self = false;
        // The self flag is optional here: with no parameter the handler reacts to any unit's
        // death.
        if (param != null && param.Length > 0)
        {
            self = bool.Parse(param[0].ToString());
        }
        
        EvriViaUnit me = skill.unit;

        EvriViaController.sharedInstance.onUnitDie += delegate(EvriViaUnit unit, EvriViaUnit from)
        {
            // With self false any death fires the event; with self true only the owner's death
            // does, and only then is isDeadEvent true.
            if (self == false || unit == me)
            {
                skill.target = unit;
                skill.isDeadEvent = self && unit == me;
                skill.EventOccured();
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

    //유닛이 죽었을 때
    public bool UnitDead(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        // Unlike UnitDie, param[0] is required here and is parsed without a length check.
        bool self = bool.Parse(param[0].ToString());

        EvriViaUnit me = skill.unit;

        EvriViaController.sharedInstance.onUnitDead += delegate(EvriViaUnit unit, EvriViaUnit from)
        {
            if (self == false || unit == me)
            {
                skill.target = unit;
                skill.isDeadEvent = self && unit == me;
                skill.EventOccured();
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

    public bool UnitRegen(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;

        skill.unit.onRegen += delegate()
        {
            skill.EventOccured();
        };

        skill.SetRepeat(false);
        function.runOnce = true;

        // A living unit fires the event at once and the method returns true; the onRegen handler
        // covers later regenerations.
        if (skill.unit.isAlive)
        {
            skill.EventOccured();
            return true;
        }
        
        return false;
    }

    //유닛이 스킬 시전시
    public bool UnitUsingSkill(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;

        // Any skill started by the owning unit fires the event, whatever its ID.
        EvriViaController.sharedInstance.onStartSkill += delegate(EvriViaUnit unit, int skillID, EvriViaUnit.SkillTargetBufferInfo targetBufferInfo, bool isCritical)
        {
            if (unit == skill.unit)
            {
                skill.EventOccured();
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

    //유닛이 해당 스킬을 시전했을때 ( 통합 )
    public bool OnStartSkill(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        int id = ObjectToInt(param[0]);

        // The watched skill ID is stored as linkedSkill, and matching starts pass on the start's
        // target buffer info and that ID.
        skill.linkedSkill = id;

        EvriViaController.sharedInstance.onStartSkill += delegate(EvriViaUnit unit, int skillID, EvriViaUnit.SkillTargetBufferInfo targetBufferInfo, bool isCritical)
        {
            if (unit == skill.unit && skillID.Equals(id))
            {
                skill.EventOccured(targetBufferInfo, id);
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

    public bool OnEndSkill(TriggerFunction function , object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        int id = ObjectToInt(param[0]);

        skill.linkedSkill = id;

        // Mirrors OnStartSkill but listens for the end of the given skill.
        EvriViaController.sharedInstance.onEndSkill += delegate(EvriViaUnit unit, int skillID, EvriViaUnit.SkillTargetBufferInfo targetBufferInfo, bool isCritical)
        {
            if (unit == skill.unit && skillID.Equals(id))
            {
                skill.EventOccured(targetBufferInfo, id);
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

    //기본 공격 시간 체크 끝나면
    public bool CallStartSkill(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        
        // Subscribes to nothing; it only switches the skill to the Active trigger type.
        skill.SetSkillType(EvriViaSkillBase.EventTriggerType.Active);
        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }
	
	//유닛의 체력 변화
    public bool UnitHealth(TriggerFunction function , object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        // With param[0] true, health changes of any unit fire the event and become skill.target,
        // but only for skills whose target area party is Ally; other skills get no handler in that
        // case. With false, only the owner's own health changes are watched.
        if (bool.Parse(param[0].ToString()) == true)
        {
            if (skill.targetAreaInfo.party == EvriViaUnit.TargetAreaInfo.Party.Ally)
            {
                EvriViaController.sharedInstance.onHPChange += delegate(EvriViaUnit unit)
                {
                    skill.target = unit;
                    skill.EventOccured();
                };
            }
        }
        else
        {
            skill.unit.onHPChange += delegate()
            {
                skill.EventOccured();
            };
        }

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }
    

    //사용버튼이 눌려 졌을때
    public bool SkillButtonPressed(TriggerFunction function , object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        skill.SetSkillType(EvriViaSkillBase.EventTriggerType.Active);
        // Start cooldown handling applies only when the unit's exact type is EvriViaBoss and
        // startCooldown is not negative.
        if (skill.startCooldown >= 0f && skill.unit.GetType().Equals(typeof(EvriViaBoss)))
        {
            EvriViaBoss boss = (EvriViaBoss)skill.unit;
            // A skill whose first listed phase is below 2 gets its start cooldown added at once;
            // later phases add it on each phase change instead.
            if (skill.phase[0] < 2)
            {
                skill.AddCoolTimeAddon(skill.startCooldown);
            }
            else
            {
                boss.onPhaseChange += delegate()
                {
                    // The cooldown is added only while the skill is not active and play is not
                    // paused.
                    if (skill.isActiveSkill == false && EvriViaController.sharedInstance.playManager.paused == false)
                    {
                        skill.AddCoolTimeAddon(skill.startCooldown);
                    }
                };
                // Sets runOnce before returning, so the phase-change handler is added only once.
                function.runOnce = true;
                return false;
            }
        }
        

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

//피격 종료 시
    public bool ActivateOnHitEnd(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;

        bool critical = false;
        if (param.Length > 0)
        {
            critical = bool.Parse(param[0].ToString());
        }

        skill.unit.onHitEnd += delegate(float actualDamage, bool isCritical, EvriViaUnit.TracingReason reason)
        {
            if (EvriViaController.sharedInstance.playManager.paused == false)
            {
                if (reason == EvriViaUnit.TracingReason.Attack)
                {
                    // A false critical parameter accepts every attack hit; a true one accepts only
                    // critical hits. Hits whose reason is not Attack are ignored.
                    if (critical == false || critical == isCritical)
                    {
                        skill.EventOccured();
                        // The damage actually taken is stored under "damage" after the event is
                        // raised.
                        skill.SetDynamicVariable<float>("damage", actualDamage);
                    }
                }
                
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }
//피격 시작 시
    public bool ActivateOnHit(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;

        bool critical = false;
        if (param.Length > 0)
        {
            critical = bool.Parse(param[0].ToString());
        }

        skill.unit.onHitStart += delegate(bool isCritical, EvriViaUnit.TracingReason reason)
        {
            if (EvriViaController.sharedInstance.playManager.paused == false)
            {
                if (reason == EvriViaUnit.TracingReason.Attack)
                {
                    if (critical == false || critical == isCritical)
                    {
                        skill.EventOccured();
                    }
                }                
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

    //다른 파티로부터 데미지를 받았을때
    public bool ActivateOnDamage(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;

        skill.unit.onDamage += delegate(EvriViaUnit from, CytaTec.DamageInfo damageInfo)
        {
            if (EvriViaController.sharedInstance.playManager.paused == false)
            {
                // Damage with no source, or from a unit whose party object is a different instance
                // than the owner's, fires the event; damage from the owner's own party is ignored.
                if (from == null || !object.ReferenceEquals(from.party, skill.unit.party))
				{
					skill.EventOccured();
					skill.SetDynamicVariable<float>("damage", damageInfo.damage);
				}
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }

    //공격을 회피했을때
    public bool ActivateOnDodge(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;

        skill.unit.onDamage += delegate(EvriViaUnit from, CytaTec.DamageInfo damageInfo)
        {
            if (EvriViaController.sharedInstance.playManager.paused == false)
            {
                // Listens on the same damage event as ActivateOnDamage but fires only when the
                // damage info marks a dodge.
                if (damageInfo.dodge)
                {
                    skill.EventOccured();
                }
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }
	
	//보스의 페이드 변경
    public bool BossPhaseChange(TriggerFunction function, object[] param)
	{
		EvriViaSkillBase skill = function.skill;
		// The trigger type is set to Common for every unit, but only bosses get a phase change
		// handler.
		skill.SetSkillType(EvriViaSkillBase.EventTriggerType.Common);
		
		if (skill.unit.IsBoss())
		{
			EvriViaBoss boss = skill.unit as EvriViaBoss;
			boss.onPhaseChange += delegate()
			{
				if (EvriViaController.sharedInstance.playManager.paused == false)
				{
					skill.EventOccured();
				}
			};
		}
		
        skill.SetRepeat(false);
        function.runOnce = true;
        return false;		
	}

    //전투 시작 시
    public bool BattleStart(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;

        EvriViaController.sharedInstance.onRoundStart += delegate(int currentRound)
        {
            // Only round 1 fires the event, so it runs once at the start of the battle and not on
            // later rounds.
            if (currentRound == 1)
            {
                skill.EventOccured();
            }
        };

        skill.SetRepeat(false);
        function.runOnce = true;
        return false;
    }
}
