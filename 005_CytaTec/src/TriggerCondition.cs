/*
 * Evaluates the conditions that gate a skill's trigger: each method takes the owning
 * TriggerFunction and its parsed parameter array and returns whether the skill may proceed. The
 * checks read shared battle state from EvriViaController.sharedInstance.playManager and from the
 * skill's unit, targets and party. Many call skill.ConditionCheckFailed() when they fail. Some
 * also write state back, such as the TriggerFunction count and runOnce, or skill.target.
 * NearestTargetInRange sets skill.target, and later checks that read skill.target see that choice.
 */
using UnityEngine;

public class TriggerCondition : TriggerUtility
{

    //  전투 시작후 @초 지나면(전체)
    public bool CheckBattleStartTime(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        float time = ObjectToFloat(param[0]);

        // A skill that is not on auto passes at once, so the timer only holds back automatic use.
        if (skill.onAuto == false)
        {
            return true;
        }

        // playTime is compared against the seconds in param[0]; with time 10 the check fails until
        // ten seconds of play have passed.
        bool isTime = EvriViaController.sharedInstance.playManager.playTime >= time;
        
        return isTime;
    }

    //  라운드 시작후 @초 지나면(일반)
    public bool CheckRoundStartTime(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        float time = ObjectToFloat(param[0]);

        // Only a manually used active skill skips the timer; a non-auto skill that is not active
        // still waits for the round time.
        if (skill.onAuto == false && skill.isActiveSkill)
        {
            return true;
        }

        bool isTime = EvriViaController.sharedInstance.playManager.roundTime >= time;

        // Boss and Named units must pass both the round timer and the boss phase timer, because
        // the result is combined with &=.
        if (skill.unit.npcType == CytaTec.NPCType.Boss ||
            skill.unit.npcType == CytaTec.NPCType.Named)
        {
            isTime &= EvriViaController.sharedInstance.playManager.bossPhaseTime >= 2f; // 보스페이지 2초 지나면 발동됨.
        }        

        return isTime;
    }
	//아군(또는 적군) 중 죽은 유닛이 있으면
    public bool CheckDeathCount(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        bool activation = false;
        // bool.Parse accepts only "True" or "False" in any letter case and throws on anything
        // else, so param[0] must hold one of these.
        bool isPlayerMember = bool.Parse(param[0].ToString());

        // A true param[0] watches hero deaths and a false one watches enemy deaths; one death on
        // the chosen side is enough.
        if ((EvriViaController.sharedInstance.playManager.heroDeadCount > 0 && isPlayerMember) ||
            (EvriViaController.sharedInstance.playManager.enemyDeadCount > 0 && (isPlayerMember == false)))
        {
            activation = true;
        }

        if (activation == false)
        {
            skill.ConditionCheckFailed();
        }

        return activation;
    }
	//대상 유닛이 상태이상이면
    public bool CheckCrowdControl(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        EvriViaUnit unit = skill.unit;
        // param[1] picks the unit to inspect: true inspects the caster itself, and false inspects
        // the skill target or a unit found from the target type.
        bool isMyself = bool.Parse(param[1].ToString());

        EvriViaUnit.CrowdControlType type = (EvriViaUnit.CrowdControlType)System.Enum.Parse(typeof(EvriViaUnit.CrowdControlType), param[0].ToString());
        // Overwritten by the branches below; for a non-self check with no skill target and a
        // target type other than Position, Self or Enemy, the tracing target chosen here is kept.
        EvriViaUnit target = isMyself ? unit : unit.tracingTarget;

        EvriViaUnit.TargetAreaInfo.Target targetType = skill.targetAreaInfo.target;
        if (isMyself)
        {
            target = unit;
        }
        else
        {
            if (skill.target != null)
            {
                target = skill.target;
            }
            else
            {
                // With no explicit skill target, Position and Self target types ask the unit to
                // resolve a target, and Enemy uses the unit the caster is tracing.
                if (targetType == EvriViaUnit.TargetAreaInfo.Target.Position ||
                    targetType == EvriViaUnit.TargetAreaInfo.Target.Self)
                {

                    target = unit.GetTargetUnit(targetType, false);
                }
                else if (targetType == EvriViaUnit.TargetAreaInfo.Target.Enemy)
                {
                    target = unit.tracingTarget;
                }
            }

        }
        
        bool isConfused = false;

        // A null target and any crowd control type not listed below both leave the result false.
        if (target != null)
        {
            if (type == EvriViaUnit.CrowdControlType.Stunned)
            {
                isConfused = target.isStunned;
            }
            else if (type == EvriViaUnit.CrowdControlType.Frozen)
            {
                isConfused = target.isFrozen;
            }
            else if (type == EvriViaUnit.CrowdControlType.Snared)
            {
                isConfused = target.isSnared;
            }
            else if (type == EvriViaUnit.CrowdControlType.Poisoned)
            {
                isConfused = target.isPoisoned;
            }
            else if (type == EvriViaUnit.CrowdControlType.Sleep)
            {
                isConfused = target.isSleeping;
            }
        }
        return isConfused;
    }

    //보스 라운드이면
    public bool CheckBossStage(TriggerFunction function, object[] param)
    {
        bool isBoss = bool.Parse(param[0].ToString());
        // The round flag must equal param[0], so passing false makes the check succeed only on
        // non-boss rounds.
        return EvriViaController.sharedInstance.playManager.isBossRound == isBoss;
    }

    //해당 확율로
    public bool CheckChance(TriggerFunction function, object[] param)
    {
        function.runOnce = true;
        float chance = ObjectToFloat(param[0]);

        // Any chance of 1 or more passes without rolling.
        if (chance >= 1f)
        {
            return true;
        }

        // The chance is truncated to whole percent and compared with an integer roll from 0 to 99;
        // with 0.255 the target is 25, so rolls 0 through 24 pass, which is 25 of 100 outcomes.
        int targetValue = (int)(chance * 100f);
        int currentValue = Random.Range(0, 100);
        bool isChance = currentValue < targetValue;

        if (isChance == false)
        {
            function.skill.ConditionCheckFailed();
        }
        
        return isChance;
    }

    //@번 마다
    public bool CheckCount(TriggerFunction function, object[] param)
    {
        function.runOnce = true;
        int targetCount = ObjectToInt(param[0]);
        // count is incremented before the comparison; with a target of 3, the first two calls
        // fail, the third passes and resets count to 0, and the cycle starts over.
        function.count++;
        bool isCount = targetCount == function.count;

        if (isCount)
        {
            function.count = 0;
        }
        else
        {
            function.skill.ConditionCheckFailed();
        }
        
        return isCount;
    }

    //@번만
    public bool CheckLimitCount(TriggerFunction function, object[] param)
    {
        function.runOnce = true;
        int targetCount = ObjectToInt(param[0]);
        // The check passes while fewer than targetCount uses have been counted; with 2 it passes
        // on the first two calls and then fails while count stays at 2.
        bool isCount = function.count < targetCount;
        
        if (isCount == false)
        {
            return false;
        }

        function.count++;
        
        return isCount;
    }




    //비용
    public bool CheckCost(TriggerFunction function , object[] param)
    {
        return true;
    }


    public bool CheckTargetBuffBonusDamage(TriggerFunction function, object[] param)
    {
        return true;
    }
	
    public bool CheckTargetBuff(TriggerFunction function, object[] param)
    {
        int buffID = ObjectToInt(param[0]);
        
        EvriViaUnit caster = function.skill.unit;
        // The buff is looked up on the unit the caster is tracing, not on skill.target; a missing
        // caster or tracing target fails the check.
        if (caster == null || caster.tracingTarget == null)
        {
            return false;
        }
		
        return caster.tracingTarget.HasBuff(buffID);
    }

    public bool CheckDeathTargetBuff(TriggerFunction function, object[] param)
    {
        int buffID = ObjectToInt(param[0]);

        // This reads skill.target, which the UnitDie and UnitDead handlers set to the dying unit
        // before raising the event.
        EvriViaUnit target = function.skill.target;
        if (target == null)
        {
            return false;
        }

        return target.HasBuff(buffID);
    }

    //파티인지 아닌지
    public bool CheckParty(TriggerFunction function, object[] param)
    {
        bool isPlayer = bool.Parse(param[0].ToString());
        EvriViaUnit target = function.skill.target;

        // With no skill target the check passes.
        if (target == null)
        {
            return true;
        }

        bool result = target.IsMyParty() == isPlayer;
        if (result == false)
        {
            function.skill.ConditionCheckFailed();
        }

        return result;
    }
    
    //체력 비교
    public bool ComparisonHealth(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        EvriViaUnit unit = skill.unit;
		
		EvriViaUnit.SkillAttackInfo attackInfo = skill.baseAttackInfo;
        // Health is read from skill.target unless the base attack targets Self or there is no
        // target, in which case the caster's own health is used.
        if (attackInfo.targetArea.target != EvriViaUnit.TargetAreaInfo.Target.Self && skill.target != null)
        {
            unit = skill.target;
        }
		
        float targetHealth = ObjectToFloat(param[1]);
        // isRatio defaults to true; it is false only when param[2] is a boolean false.
        bool isRatio = param.Length > 2 && param[2] is bool ? (bool)param[2] : true;

        int comparisonOperator = 0;
        // A string in param[0] is parsed as a TriggerComparisonOperator name, and its enum value
        // is passed to Compare.
        if (param[0].GetType().Equals(typeof(string)))
        {
			TriggerComparisonOperator compareOperator = (TriggerComparisonOperator)System.Enum.Parse(typeof(TriggerComparisonOperator), param[0].ToString());
            comparisonOperator = (int)compareOperator;
        }
        else
        {
            comparisonOperator = ObjectToInt(param[2]);
        }
		
        float currentHealth = unit.currentHP;
        // In ratio mode health becomes a fraction: 300 of 1000 HP gives 0.3, which is then
        // compared with param[1], for example 0.5.
        if (isRatio)
		{
			currentHealth /= unit.totalHP;
		}
		
		bool isOk = Compare(comparisonOperator, currentHealth, targetHealth);
        if (isOk == false)
        {
            function.skill.ConditionCheckFailed();
        }
		
		return isOk;
    }
	
	public bool HealingAutoSkillCondition(TriggerFunction function , object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        // A skill started by an event while not on auto skips the health scan.
        if (skill.onEvent && skill.onAuto == false)
        {
            return true;
        }

        float targetHealth = ObjectToFloat(param[1]);
        EvriViaUnit unit = function.skill.unit;
        int comparisonOperator = 0;

        if (param[0].GetType().Equals(typeof(string)))
        {
            TriggerComparisonOperator compareOperator = (TriggerComparisonOperator)System.Enum.Parse(typeof(TriggerComparisonOperator), param[0].ToString());
            comparisonOperator = (int)compareOperator;
        }
        else
        {
            comparisonOperator = ObjectToInt(param[2]);
        }

        EvriViaParty party = unit.party;
        // Health is always taken as a ratio here, and one party member that satisfies the
        // comparison is enough; 400 of 1000 HP gives 0.4.
        foreach (EvriViaUnit member in party.members)
        {
            float currentHealth = member.currentHP;
            currentHealth /= member.totalHP;

            if (Compare(comparisonOperator, currentHealth, targetHealth))
            {
                return true;
            }
        }

        skill.ConditionCheckFailed();
        
        return false; 
    }
    
    //지정 타켓이 공격 범위 내에 있다면
    public bool CheckTargetInAttackRange(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        EvriViaUnit me = skill.unit;
        bool inAttackRange = bool.Parse(param[0].ToString());

        if (skill.id == 110)
        {
            Debug.Log(string.Empty);
        }

        // The caster is sent to attack the current skill target before the range flags are read,
        // so the checks below see that target.
        if (skill.target != null)
        {
            me.Attack(skill.target);
        }
        
        bool isConfused = false;

        // With param[0] true the target must be in attack range; with false there must be neither
        // a target in range nor a close attack target, and in both cases the caster must be alive.
        if (inAttackRange)
        {
            isConfused = me.isAlive && me.isTargetInAttackRange;
        }
        else
        {
            isConfused = me.isAlive && (me.isTargetInAttackRange == false && me.haveCloseAttackTarget == false); 
        }

        // A skill aimed at a position with no unit target turns the caster toward that point and
        // always passes.
        if (skill.target == null && skill.position != EvriViaSkillBase.defaultPosition)
        {
            me.LookAt(skill.position);
            isConfused = true;
        }
        else if (skill.position == EvriViaSkillBase.defaultPosition && isConfused && me.tracingTarget != null)
        {
            me.LookAt(me.tracingTarget.cachedTransform);
        }

        // Only non-active skills react to failure: if this skill is the one the unit is running,
        // it is ended before the failure is reported.
        if (isConfused == false && !skill.isActiveSkill)
        {
            if (me.GetCurrentSkillID(true) == skill.id)
            {
                me.EndSkill(0f, true);
            }
            skill.ConditionCheckFailed();
        }

        return isConfused;
    }    
	
    //지정 타켓이 지정된 범위 내에 있다면
    //살아있는 것도 체크해줌
    public bool NearestTargetInRange(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        EvriViaUnit me = skill.unit;
        bool inAttackRange = bool.Parse(param[1].ToString());
        float checkRange = ObjectToFloat(param[0]);
        EvriViaUnit nearTarget = me.GetCloseTarget(true, false, false, true, new int[0]);
        
        bool isConfused = false;
        if (nearTarget != null)
        {
            float distance = GetDistance(me.cachedTransform.position, nearTarget.cachedTransform.position);
            // The result holds when the in-range test equals param[1]; with a range of 5 and a
            // distance of 3 it passes for true and fails for false, and with no nearby target it
            // fails.
            isConfused = me.isAlive && (distance <= checkRange) == inAttackRange;
        }


        if (isConfused == false && !skill.isActiveSkill)
        {
            if (me.GetCurrentSkillID(true) == skill.id)
            {
                me.EndSkill(0f, true);
            }
            skill.ConditionCheckFailed();
        }
        
        // On success the nearest unit becomes skill.target, so later checks and effects act on it.
        if (isConfused)
        {
            skill.target = nearTarget;
        }

        return isConfused;
    }

    //특정 스킬을 사용중인유닛
    public bool CheckSkillId(TriggerFunction function, object[] param)
    {
        int skillID = int.Parse(param[0].ToString());

        EvriViaSkillBase skill = function.skill;
        EvriViaUnit unit = skill.unit;

        // The unit must be alive, and either the skill it is currently running matches param[0] or
        // the ID from the other lookup matches this skill's own ID.
        bool result = (unit.GetCurrentSkillID(true) == skillID || unit.GetCurrentSkillID(false) == skill.id) && unit.isAlive;

        if (result == false)
        {
            skill.ConditionCheckFailed();
        }

        return result;
    }
    
    //특정 페이드중이라면
    public bool CheckBossPhase(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        
        EvriViaUnit unit = skill.unit;        
        // Only boss units can pass; the boss's current phase must appear in the skill's phase
        // array.
        if(unit.IsBoss())
        {
            EvriViaBoss boss = (EvriViaBoss)unit;
            for(int i = 0; i < skill.phase.Length; i++)
            {
                if(boss.GetPhase() == skill.phase[i])
                {
                    return true;
                }               
                
            }
        }            

        skill.ConditionCheckFailed();
        return false;
    }

    //해당 시각 이후
    public bool CheckLifeTime(TriggerFunction function, object[] param)
    {
        return true;
    }

    //파티에 날체주캐가 몇명 이상일 경우
    public bool CheckPartyComposition(TriggerFunction function, object[] param)
    {
        EvriViaSkillBase skill = function.skill;
        bool activate = false;
        
        CytaTec.ElementType elementType = CytaTec.ElementType.None;
        CytaTec.JobType jobType = CytaTec.JobType.None;
        CytaTec.GenderType generType = CytaTec.GenderType.None;
        
        int levelLimit = ObjectToInt(param[3]);
        int gradeLimit = ObjectToInt(param[4]);
        int memberCount = ObjectToInt(param[5]);
        
        bool includeSelf = bool.Parse(param[6].ToString());

        // Element, job and gender are read from params 0 to 2 only when given as strings, and
        // otherwise stay None, which switches that filter off.
        if (param[0].GetType().Equals(typeof(string)))
        {
            elementType = (CytaTec.ElementType)(byte)System.Enum.Parse(typeof(CytaTec.ElementType), param[0].ToString());
        }

        if (param[1].GetType().Equals(typeof(string)))
        {
            jobType = (CytaTec.JobType)(byte)System.Enum.Parse(typeof(CytaTec.JobType), param[1].ToString());
        }

        if (param[2].GetType().Equals(typeof(string)))
        {
            generType = (CytaTec.GenderType)(byte)System.Enum.Parse(typeof(CytaTec.GenderType), param[2].ToString());
        }

        // Each enabled filter overwrites activate, so the result comes from the last enabled one
        // in the order element, job, gender, level, grade; with a job filter and a level limit
        // both set, only the level count against param[5] decides, and with none set the check
        // fails.
        if (elementType != CytaTec.ElementType.None)
        {
            activate = skill.unit.party.GetMemberCount(elementType) >= memberCount;
        }
        
        if (jobType != CytaTec.JobType.None)
        {
            activate = skill.unit.party.GetMemberCount(jobType) >= memberCount;
        }

        if (generType != CytaTec.GenderType.None)
        {
            activate = skill.unit.party.GetMemberCount(generType) >= memberCount;
        }
        
        if (levelLimit > 0)
        {
            activate = skill.unit.party.GetMemberCountLevel(levelLimit) >= memberCount;
        }
        
        if (gradeLimit > 0)
        {
            activate = skill.unit.party.GetMemberCountGrade(gradeLimit) >= memberCount;
        }

        return activate;
    }
}
