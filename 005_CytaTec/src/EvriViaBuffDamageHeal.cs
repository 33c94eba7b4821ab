using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffDamageHeal : EvriViaBuffRepeatable
{
	#region Public enumerations

	/// <summary>
	/// Additional damage conditions.
	/// </summary>
	public enum AddDmgConditionType
	{
		None = 0,
		Normal = 1,
		Named = 2,
		Boss = 3,
		/// <summary>
		/// These are stored as values, not flags; NamedAndBoss is a value of its own, not Named |
		/// Boss.
		/// </summary>
		NamedAndBoss = 4,
	}

	#endregion
	#region Public fields

	/// <summary>
	/// Added to the parent buff id to make a separate id for the stun/airborne buff made on each
	/// tick.
	/// </summary>
	public const int CC_ID = 10000000;

	/// <summary>
	/// Target party.
	/// </summary>
	public EvriViaUnit.TargetAreaInfo.Party party;

	/// <summary>
	/// Enables stun on every tick.
	/// </summary>
	public bool stun;

	/// <summary>
	/// Enables airborne on every tick.
	/// </summary>
	public bool airborne;

	/// <summary>
	/// Airborne height.
	/// </summary>
	public float airborneHeight;

	/// <summary>
	/// Airborne knockback distance.
	/// </summary>
	public float airborneKnockback = 8f;

	/// <summary>
	/// Airborne duration.
	/// </summary>
	public float airborneDuration = 0.25f;

	#endregion
	#region Public Properties

	/// <summary>
	/// Heal and Damage value for each buff tick.
	/// </summary>
	public float tickDamage
	{
		get;
		set;
	}

	public float totalDamage
	{
		// The per-tick amount times the tick count. Example: 0.2 × 5 ticks gives 1.0.
		get { return tickDamage * iterationCount; }
		// Dividing by zero throws here if iterationCount is still 0.
		set { tickDamage = value / iterationCount; }
	}
	
	public float additionalDamage
	{
		get;
		set;
	}

	public bool proportional
	{
		get;
		set;
	}

	/// <summary>
	/// Apply additional damage
	/// </summary>
	public bool addDamage
	{
		get;
		private set;
	}

	public AddDmgConditionType addDmgCondition
	{
		get;
		set;
	}

	/// <summary>
	/// Empowerment radius around own body
	/// </summary>
	public float radius
	{
		get;
		set;
	}

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		// Sets whether to plus additional damage
		switch (to.npcType)
		{
		case CytaTec.NPCType.Named:
			addDamage = (addDmgCondition == AddDmgConditionType.Named 
			             || addDmgCondition == AddDmgConditionType.NamedAndBoss);
			break;
		case CytaTec.NPCType.Boss:
		// Raid units use the same additional-damage rule as bosses.
		case CytaTec.NPCType.Raid:
			addDamage = (addDmgCondition == AddDmgConditionType.Boss 
			             || addDmgCondition == AddDmgConditionType.NamedAndBoss);
			break;
		default:
			addDamage = (addDmgCondition == AddDmgConditionType.Normal);
			break;
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
	}

	/// <summary>
	/// Called when it tics.
	/// </summary>
	public override void Tick(int currentIteration)
	{
		// if there are reference object for buff
		if (to != null && from != null)
		{
			if (radius <= 0f)
			{
				// for target only
				CytaTec.DamageInfo info = new CytaTec.DamageInfo();
				if (proportional)
				{
					// Proportional mode takes a fraction of the target's own total HP, not the
					// caster's stats.
					info.damage = to.totalHP * (tickDamage + (addDamage ? additionalDamage : 0f));
				}
				else if (to.statInfo != null)
				{
					// Damage from the giver's stats is scaled by the tick factor. This skips the
					// tick when the receiver has no stat info and leaves damage at the default.
					info = CytaTec.DamageCalculator.CalculateDamageSend(from.statInfo);
					info.damage = info.damage * (tickDamage + (addDamage ? additionalDamage : 0f));
				}
				
				info.isSkillDamage = true;
				// The first tick gives MP charge; later ticks do not.
				info.ignoresMPCharge = currentIteration > 1;	// Ignore mp charging in first tick.
				to.Damage(from, info);
			}
			else
			{
				// supports aoe heal/damage.
				EvriViaUnit.TargetAreaInfo ta = new EvriViaUnit.TargetAreaInfo();
				ta.target = EvriViaUnit.TargetAreaInfo.Target.Self;
				ta.party = party;
				ta.area = EvriViaUnit.TargetAreaInfo.Area.All;
				
				// Targets are found around the giver, but the radius test below is measured from
				// the receiver's position.
				foreach (var target in from.FindTargets(ta))
				{
					// Squared distances avoid a square root. Example: radius 3 allows a squared
					// distance up to 9.
					if ((target.cachedTransform.position - to.cachedTransform.position).sqrMagnitude <= radius * radius)
					{
						CytaTec.DamageInfo info = new CytaTec.DamageInfo();
						if (proportional)
						{
							info.damage = target.totalHP * (tickDamage + (addDamage ? additionalDamage : 0f));
						}
						else if (to.statInfo != null)
						{
							info = CytaTec.DamageCalculator.CalculateDamageSend(from.statInfo);
							info.damage = info.damage * (tickDamage + (addDamage ? additionalDamage : 0f));
						}
						
						info.isSkillDamage = true;
						info.ignoresMPCharge = currentIteration > 1;	// Ignore mp charging in first tick.
						target.Damage(from, info);
						
						if (stun || airborne)
						{
							// Make inner buff.
							EvriViaBuff buff = new EvriViaBuff(EvriViaBuffDamageHeal.CC_ID + this.buff.id);
							// Each tick re-adds the inner buff with Overwrite, so repeated ticks
							// refresh it rather than stack it.
							buff.duration = this.duration;
							buff.delay = 0f;
							if (stun)
							{
								EvriViaBuffStun stunComp = new EvriViaBuffStun();
								buff.AddComponent(stunComp);
							}
							if (airborne)
							{
								EvriViaBuffAirborne airborneComp = new EvriViaBuffAirborne();
								airborneComp.airborneDuration = airborneDuration;
								airborneComp.Knockback(airborneKnockback, airborneHeight);
								buff.AddComponent(airborneComp);
							}
							buff.duplicateOption = EvriViaBuff.DuplicateOption.Overwrite;
							target.AddBuff(buff, from, 1, true);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// This function will be called when buffs are overlapped.
	/// Percentages will be accumulated.
	/// </summary>
	/// <param name="other">Buff to be overlapped.</param>
	public override void Combine(EvriViaBuffComponent other)
	{
		// Stacking adds the per-tick factors: 0.1 + 0.1 gives 0.2 per tick; the tick count stays
		// the same.
		tickDamage += ((EvriViaBuffDamageHeal)other).tickDamage;
		additionalDamage += ((EvriViaBuffDamageHeal)other).additionalDamage;
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffDurable : EvriViaBuffComponent
{
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		if (to != null)
		{
			to.StartCrowdControl(EvriViaUnit.CrowdControlType.Durable);
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
		if (to != null)
		{
			to.EndCrowdControl(EvriViaUnit.CrowdControlType.Durable);
		}
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffFear : EvriViaBuffRepeatable
{
	#region Public fields

	private bool _feared;

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		// Fear always moves once a second; this replaces any tick time that was set before.
		tickTime = 1f;
		base.Start();

		if (!to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Fear))
		{
			// Fear from itself or with no giver does not cancel the unit's current skill.
			bool isFromMe = (from == null || from == to);
			to.StartCrowdControl(EvriViaUnit.CrowdControlType.Fear);
			to.Stop(false);
			if (!isFromMe)
			{
				// Cancel my action
				to.SkillCancel();
			}
			
			_feared = true;
		}
		else
		{
			buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Fear] = true;
		}
	}

	/// <summary>
	/// Called when this buff will work each tick.
	/// </summary>
	public override void Tick(int currentIteration)
	{
		if (_feared)
		{
			var rightAngle = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)).normalized;
			// Each tick runs in a random flat direction for half of one second's movement.
			// Example: speed 4 gives a 2-unit move.
			to.ForceMove(to.cachedTransform.position + rightAngle * tickTime * to.movementSpeed * 0.5f, to.movementSpeed, true);
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
		if (to != null && _feared)
		{
			to.EndCrowdControl(EvriViaUnit.CrowdControlType.Fear);
			to.Stop(false);
			_feared = false;
		}
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffFreeze : EvriViaBuffComponent
{
	#region Public fields

	private bool _frozen;
	private bool _debuff;

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		if (!to.CheckCrowdControlResistance(from, EvriViaUnit.CrowdControlType.Frozen))
		{
			bool isFromMe = (from == null || from == to);

			// The Freeze flag is added once for the life of this component instance.
			if (!_debuff)
			{
				_debuff = true;
				buff.debuffType |= EvriViaUnit.DebuffType.Freeze;
			}
			
			// Make ice
			EvriViaUnitDamageEffect damageEffect = to.GetComponent<EvriViaUnitDamageEffect>();
			if (damageEffect != null)
			{
				damageEffect.SetFrozen();
			}
			
			// Freeze also applies stun and snare; End removes all three as a set.
			to.StartCrowdControl(EvriViaUnit.CrowdControlType.Frozen);
			to.StartCrowdControl(EvriViaUnit.CrowdControlType.Stunned);
			to.StartCrowdControl(EvriViaUnit.CrowdControlType.Snared);
			if (!isFromMe)
			{
				// Cancel my action
				to.SkillCancel();
			}
			_frozen = true;
		}
		else
		{
			buff.resistedCCFlags[(int)EvriViaUnit.CrowdControlType.Frozen] = true;
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
		if (to != null && _frozen)
		{
			// Destory ice effect
			EvriViaUnitDamageEffect damageEffect = to.GetComponent<EvriViaUnitDamageEffect>();
			if (damageEffect != null)
			{
				damageEffect.SetDefalut();
			}
			
			to.EndCrowdControl(EvriViaUnit.CrowdControlType.Frozen);
			to.EndCrowdControl(EvriViaUnit.CrowdControlType.Stunned);
			to.EndCrowdControl(EvriViaUnit.CrowdControlType.Snared);
			_frozen = false;
		}
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffInvincible : EvriViaBuffComponent
{
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		if (to != null)
		{
			to.StartCrowdControl(EvriViaUnit.CrowdControlType.Invincible);
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
		if (to != null)
		{
			to.EndCrowdControl(EvriViaUnit.CrowdControlType.Invincible);
		}
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public class EvriViaBuffPoison : EvriViaBuffComponent
{
	#region Public fields

	private bool _start;

	#endregion
	#region Public methods

	/// <summary>
	/// Called when the buff started it's life.
	/// </summary>
	public override void Start()
	{
		if (!_start)
		{
			_start = true;
			if ((buff.currentDebuff & EvriViaUnit.DebuffType.Poison) == 0)
			{
				buff.debuffType |= EvriViaUnit.DebuffType.Poison;
			}
		}
	}

	/// <summary>
	/// Called when it finally finished.
	/// </summary>
	public override void End()
	{
	}

	#endregion
}
/// <summary>
/// Component of buff
/// </summary>
public abstract class EvriViaBuffRepeatable : EvriViaBuffComponent
{
	#region Private Fields

	/// <summary>
	/// The buff is periodical or repeatable.
	/// </summary>
	private int _iterationCount;
	private float _tickTime = 0.25f;
	private int _currentIteration;

	#endregion
	#region Public properties

	/// <summary>
	/// Tick interval
	/// </summary>
	public float tickTime
	{
		get { return _tickTime; }
		// Held within 0.1 to 100 s, so the division in Update never uses 0.
		set { _tickTime = Mathf.Clamp(value, 0.1f, 100.0f); }
	}

	public int iterationCount
	{
		get { return _iterationCount;}
		// Held within 0 to 100; 0 means "derive it from the duration at Start".
		set { _iterationCount = Mathf.Clamp(value, 0, 100);}
	}

	#endregion
	#region Public methods

	/// <summary>
	/// called when the buff start it's life
	/// </summary>
	public override void Start()
	{
		// With no count set: duration 2.0 and tick 0.25 give 8 ticks.
		if (_iterationCount == 0 && _tickTime > 0f)
		{
			_iterationCount = Mathf.FloorToInt(duration / _tickTime);

		}
		else if (_iterationCount > 0 && _tickTime < 0.001f)
		{
			// This branch cannot run through the setter, since tickTime is at least 0.1.
			_tickTime = (_iterationCount > 0) ? duration / _iterationCount : duration + 0.1f;
		}
	}

	public override bool Update(float deltaTime)
	{
		// Performs periodically.
		while ((_iterationCount <= 0 || _currentIteration < _iterationCount)
		       && _currentIteration - 1 < Mathf.FloorToInt(currentTime / _tickTime))
		{
			Tick(++_currentIteration);
		}
		// Never ends the buff itself; ticking stops once the tick count is reached, and the buff
		// ends by its duration or another component.
		return true;
	}

	/// <summary>
	/// Need to implement this function in subclasses.
	/// </summary>
	/// <param name="currentIteration">Current iteration count.</param>
	public abstract void Tick(int currentIteration);

	#endregion
}
