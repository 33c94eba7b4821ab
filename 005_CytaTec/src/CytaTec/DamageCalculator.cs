/*
 * Works out how much damage one unit's attack does to another and records the figures in a form
 * that can be printed. CalculateDamageSend fills a DamageInfo from the attacker's stats.
 * CalculateDamageReceive then runs the hit roll and scales the damage by the defender's defence
 * and level. It also applies the element factor and a critical roll. CalculateHitRate and
 * CalculateProbability provide the percentage rolls. DamageLog copies the attacker's and
 * defender's rates into one record so GetLog can build a single line of text from it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace CytaTec
{
	/// <summary>
	/// Equality comparer for StatType keys that compares them directly and hashes each one by its
	/// underlying integer value.
	/// </summary>
	public struct StatusTypeComparator : IEqualityComparer<StatType>
	{
		public bool Equals(StatType a, StatType b)
		{
			return a == b;
		}
		
		public int GetHashCode(StatType val)
		{
			return (int)val;
		}
	}

	/// <summary>
	/// A snapshot of one attack, taken once its result is known; the rates are stored as
	/// percentages for display.
	/// </summary>
	public struct DamageLog
	{
		public int attackerId;
        public ElementType attackerElemental;
		public int deffenderId;
		public ElementType deffenderElemental;
		public float hitRate;
		public float dodgeRate;
		public float criticalRate;
		public float criticalPower;
		public double damage;
		public bool miss;
		public bool dodge;
		public bool critical;
		public double actualDamage;
		public float time;
		
		public DamageLog(StatInfo from, StatInfo to, DamageInfo damageInfo, double actualDamage, float time)
		{
			this.attackerId = from.id;
			this.attackerElemental = from.element;

			this.deffenderId = to.id;
			this.deffenderElemental = to.element;

			// Uses the same base as CalculateHitRate before dodge is taken off, e.g. HitRating 0.1
			// gives 110.
			hitRate = (float)from[StatType.HitRating] * 100 + 100;
			dodgeRate = (float)to[StatType.Dodge] * 100;
			// Stat fractions become percentages here, e.g. CriticalRate 0.25 gives 25 and
			// CriticalDamage 1.5 gives 150.
			criticalRate = (float)from[StatType.CriticalRate] * 100f;
			criticalPower = (float)from[StatType.CriticalDamage] * 100f;

			this.damage = damageInfo.damage;
			this.miss = damageInfo.miss;
			this.dodge = damageInfo.dodge;
			this.critical = damageInfo.isCritical;
			this.actualDamage = actualDamage;
			this.time = time;
		}
		
		public string GetLog()
		{
			// The time is in seconds and is shown as minutes:seconds, e.g. 125.4 gives 02:05.
			string log = string.Format("{0}({1})\t => {2}({3})\t ({4:00}:{5:00}): ", 
                attackerId, attackerElemental, deffenderId, deffenderElemental, (int)(time / 60), (int)(time % 60));
			
			if (miss) {
                log += string.Format("miss ({0:00}% => {1:00})%", hitRate, dodgeRate);
			}
			else if (dodge) {
                log += string.Format("dodge ({0:00}% => {1:00})%", hitRate, dodgeRate);
			}
			else if (actualDamage == damage) {
				if (critical) {
					log += string.Format("{0} !! ({1:00}%, +{2:00})%", damage, criticalRate, criticalPower);
				}
				else {
					log += string.Format("{0}", damage);
				}
            }
            else {
				if (critical) {
                    // Format index 3 is actualDamage, so the applied amount appears in brackets
                    // after the calculated damage.
                    log += string.Format("{0} ({3}) !! ({1:00}%, +{2:00})%", damage, criticalRate, criticalPower, actualDamage);
                }
				else {
                    log += string.Format("{0} ({1})", damage, actualDamage);
                }
			}
			
			return log;
		}
	}
	
	public static class DamageCalculator
	{
		public const int defaultHitRating = 100;
		
		public static Dictionary<int, List<DamageLog>> damageLog = new Dictionary<int, List<DamageLog>>();
		
		/// <summary>
		/// Gives a hit chance in percent: 100 plus the attacker's HitRating×100, minus the
		/// defender's Dodge×100. With HitRating 0.2 and Dodge 0.5 the result is 100 + 20 − 50 = 70.
		/// </summary>
		public static double CalculateHitRate(StatInfo fromInfo, StatInfo toInfo)
		{
            double fromHit = fromInfo[StatType.HitRating] * 100d;
            double toDodge = toInfo[StatType.Dodge] * 100d;
            return (defaultHitRating + (fromHit - toDodge));
		}
		
		/// <summary>
		/// Takes a percent chance and returns true with that chance: 100 or more always hits, below
		/// 1 never does. Otherwise Random.Range(0, 100) returns an int from 0 to 99, so a value of
		/// 70 succeeds on 70 of the 100 outcomes.
		/// </summary>
		public static bool CalculateProbability(int value)
		{
            if (value >= defaultHitRating)
            {
                return true;
            }
            if (value < 1)
            {
                return false;
            }
			return UnityEngine.Random.Range(0, defaultHitRating) < value;
		}
		
		/// <summary>
		/// Starts an outgoing hit from the attacker's attack type, weapon element and attack
		/// damage; CalculateDamageReceive later adjusts it against a target.
		/// </summary>
		public static DamageInfo CalculateDamageSend(StatInfo statInfo)
		{
			DamageInfo damageInfo = new DamageInfo();

			damageInfo.type = statInfo.attack;
			damageInfo.element = statInfo.weaponElement;
            damageInfo.damage = statInfo.attackDamage;
            damageInfo.trueDamage = 0;
		
			return damageInfo;
		}
		
		/// <summary>
		/// The steps run in a fixed order: hit roll, defence reduction, element factor, critical
		/// roll, and finally the clamp on negative damage. Each scaling step multiplies
		/// damageInfo.damage in place.
		/// </summary>
		public static DamageInfo CalculateDamageReceive(StatInfo from, StatInfo to, DamageInfo damageInfo)
        {
            // Skill damage skips the hit roll entirely, so it cannot miss.
            if (!damageInfo.isSkillDamage)
            {
                double hitRather = CalculateHitRate(from, to);
                // The hit rate is cut off to an int before the roll, so 70.9 is rolled as 70. On a
                // miss the method returns at once with miss set and damage left unscaled.
                if (CalculateProbability((int)hitRather) == false)
                {
                    damageInfo.miss = true;
                    return damageInfo;
                }
            }

            // TrueDamage skips defence and element scaling but still takes part in the critical
            // roll below.
            if (damageInfo.type != AttackType.TrueDamage)
            {
                double defence = 0;
                double incrementRateDamage = 0;
                double incrementWithArmoerRate = 0;
                // The bonus is picked by the defender's element from the attacker's stats.
                // Elements not listed leave it at 0.
                switch (to.element)
                {
                    case ElementType.Fire:
                        incrementRateDamage = from[StatType.ElementFireDamageIncrementRate];
                        break;
                    case ElementType.Water:
                        incrementRateDamage = from[StatType.ElementWaterDamageIncrementRate];
                        break;
                    case ElementType.Earth:
                        incrementRateDamage = from[StatType.ElementEarthDamageIncrementRate];
                        break;
                    case ElementType.Light:
                        incrementRateDamage = from[StatType.ElementLightDamageIncrementRate];
                        break;
                    case ElementType.Dark:
                        incrementRateDamage = from[StatType.ElementDarkDamageIncrementRate];
                        break;
                }
                // This is the mirror of the switch above: the defender's armor bonus against the
                // attacker's element. It is subtracted later in the element factor.
                switch (from.element)
                {
                    case ElementType.Fire:
                        incrementWithArmoerRate = to[StatType.ElementFireArmorIncrementRate];
                        break;
                    case ElementType.Water:
                        incrementWithArmoerRate = to[StatType.ElementWaterArmorIncrementRate];
                        break;
                    case ElementType.Earth:
                        incrementWithArmoerRate = to[StatType.ElementEarthArmorIncrementRate];
                        break;
                    case ElementType.Light:
                        incrementWithArmoerRate = to[StatType.ElementLightArmorIncrementRate];
                        break;
                    case ElementType.Dark:
                        incrementWithArmoerRate = to[StatType.ElementDarkArmorIncrementRate];
                        break;
                }
                if (damageInfo.type == AttackType.Physical)
                {    
                    double armorPenetration = from[StatType.ArmorPenetration];
                    // Penetration is clamped at 0 from below only, so a penetration above 1 makes
                    // defence negative, which is then clamped to 0 below.
                    armorPenetration = armorPenetration < 0 ? 0 : armorPenetration;
                    defence = to[StatType.Armor] * (1 - (armorPenetration));
                }
                else if (damageInfo.type == AttackType.Magical)
                {
                    double spellPenetration = from[StatType.SpellPenetration];
                    spellPenetration = spellPenetration < 0 ? 0 : spellPenetration;
                    defence = to[StatType.Resist] * (1 - (spellPenetration));
                }

                // Attack types that are neither Physical nor Magical keep defence at 0, so this
                // step leaves their damage unscaled.
                if (defence < 0)
                    defence = 0;

                // 레벨 방어력 변경공식
                double fReducRate = 500d + (to.level - 1) * 5d;
                // The damage multiplier is R / (R + defence), where R grows by 5 per defender
                // level. At level 1 with defence 500 this gives 500/1000 = 0.5. At level 11, R is
                // 550, and defence 550 also gives 0.5.
                double fQTmp = fReducRate / (fReducRate + defence);

                // -------------------------------------------------------------------
                // NOTE: 기본 데미지
                damageInfo.damage = damageInfo.damage * fQTmp;
                // -------------------------------------------------------------------

                // -------------------------------------------------------------------
                // NOTE: 천적 데미지 증감 비율:  공격: 속성가중치 + 추가속성가중, 방어: 속성가중치 + 추가속성가중
                // NOTE: 계산은 1에서 시작해서 가감시킴
                double elementRate = StatCalculator.GetAttributeSynastry(from.weaponElement, to.armorElement);

                // 속성에 대한 버프/데버프            
                double elementFactor = elementRate;

                // 1.0보다 크면 증가하는 부분이고, 1.0보다 작으면 감소시키는 부분
                if (elementRate > 1.0001d)
                {
                    // This branch runs only when the base rate is clearly above 1; the tolerance
                    // band keeps a rate of about 1.0 neutral. For example, a rate of 1.5 with an
                    // up rate of 0.2 gives 1.7.
                    elementFactor += Math.Max(0, from[StatType.SynastyDamageUpRate]);
                }
                else if (elementRate < 0.9999d)
                {
                    // The subtraction is capped at the current factor, so this step cannot take
                    // the factor below 0. For example, a rate of 0.5 with a down rate of 0.7 gives
                    // 0.
                    elementFactor -= Math.Min(elementFactor, Math.Max(0, from[StatType.SynastyDamageDownRate]));
                }
                // This adjustment is applied whatever the base rate was, and it can push the
                // factor negative. For example, 1.7 + 0.1 − 0.05 gives 1.75.
                elementFactor += incrementRateDamage - incrementWithArmoerRate;

                // NOTE: 속성에 대한 보정치 적용 데미지
                damageInfo.damage = damageInfo.damage * elementFactor;
                // Stores the unmodified base rate, not the factor that was actually applied.
                damageInfo.synastry = elementRate;
                // -------------------------------------------------------------------
            }

            // -------------------------------------------------------------------
            // NOTE: 크리티컬 공식 
            if (damageInfo.damage != 0)
            {
                // A critical that is already set on the incoming info is kept without a new roll.
                // Otherwise CriticalRate×100 is cut off to an int, so 0.155 rolls at 15%.
                if (damageInfo.isCritical == false)
                {
                    bool result = CalculateProbability((int)(from[StatType.CriticalRate] * 100));
                    damageInfo.isCritical = result;
                }

                if (damageInfo.isCritical == true)
                {
                    double criticalPower = from[StatType.CriticalDamage];
                    // CriticalDamage multiplies the damage directly, so 1.5 gives one and a half
                    // times the damage.
                    damageInfo.damage *= criticalPower;
                }
                // -------------------------------------------------------------------
            }
            else
            {
                // Zero damage can never count as critical.
                damageInfo.isCritical = false;
            }

            if (damageInfo.damage < 0)
            {
                // Negative damage, which a negative element factor can produce, becomes 1. Zero
                // damage stays 0.
                damageInfo.damage = 1;
            }

            return damageInfo;
		}
	}
}
