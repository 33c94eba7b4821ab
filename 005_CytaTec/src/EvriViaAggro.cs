/*
 * Keeps one unit's threat table: how much aggro each opposing unit has built up against it, which
 * of them it currently targets, an optional timed taunt that overrides that choice, and the list
 * of units currently tracing it. Damage, heals, taunts and direct aggro arrive through the public
 * methods, mostly routed by EvriViaAggroManager. Each one funnels into _AddAggro or _SetAggro,
 * which register the source through _CheckUnitInAggroList and switch _mainTarget when a value
 * beats the current highest by more than 20%. GetTarget revalidates the table and rescans it when
 * needed, and Update must be called every frame for taunts to expire.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

public class EvriViaAggro
{
    private EvriViaUnit _unit;

    private EvriViaUnit _mainTarget;
    private EvriViaUnit _tauntTarget;
    private bool _isTaunted;
    private float _tauntDuration;
    /// <summary>
    /// Threat per opposing unit; _CheckUnitInAggroList keeps the owning unit, null and dead units
    /// out of it.
    /// </summary>
    private Dictionary<EvriViaUnit, float> _aggroList = new Dictionary<EvriViaUnit, float>();
    /// <summary>
    /// Threat value recorded with the current main target; it starts at -1, and GetTarget resets it
    /// to -1 before a rescan so any valid entry can win.
    /// </summary>
    private float _highestAggro = -1;
    /// <summary>
    /// Units that have this unit as their tracing target, kept in sync by
    /// EvriViaAggroManager.ChangeTracingTarget and OnUnitDie; GetHeal uses it to decide whose
    /// tables get aggro toward a healer.
    /// </summary>
    private List<EvriViaUnit> _attackerList = new List<EvriViaUnit>();

    /// <summary>
    /// Multiplier applied to the damage this unit deals when that damage is added to a victim's
    /// table (see GetDamage).
    /// </summary>
    public float correctionClass { get; private set; }

    public EvriViaUnit unit
    {
        get { return _unit; }
    }

    public float highestAggro
    {
        get { return _highestAggro; }
        private set { _highestAggro = value; }
    }

    public bool isTaunted
    {
        get { return _isTaunted; }
        private set { _isTaunted = value; }
    }

    public List<EvriViaUnit> attackerList
    {
        get { return _attackerList; }
    }

    /// <summary>
    /// Counts the taunt down by dt; when it runs out, the taunt is cleared and, if any aggro has
    /// been recorded, GetTarget revalidates the main target. Example: a duration of 2.0 with dt 0.5
    /// expires on the fourth call.
    /// </summary>
    public void Update(float dt)
    {
        if (_tauntDuration > 0)
        {
            _tauntDuration -= dt;

            if (_tauntDuration <= 0)
            {
                _isTaunted = false;
                _tauntTarget = null;
                _tauntDuration = 0;

                if (_highestAggro > 0)
                {
                    GetTarget();
                }
            }
        }
    }

    public void Init(EvriViaUnit unit)
    {
        this._unit = unit;

        if (EvriViaController.sharedInstance != null)
        {
            EvriViaController.sharedInstance.aggroManager.AddUnit(unit);
        }
        // _unit must be set before Reset, because Reset reads unit.tracingTarget.
        Reset();

        _SetDefaultCorrection();
    }

    /// <summary>
    /// Warriors and Paladins generate 20 times the aggro per point of damage, Priests 0.8 times,
    /// and every other job 1. Example: a Warrior hitting for 50 adds 1000 to the victim's table.
    /// </summary>
    private void _SetDefaultCorrection()
    {
        switch (_unit.job)
        {
            case CytaTec.JobType.Warrior:
                correctionClass = 20;
                break;

            case CytaTec.JobType.Paladin:
                correctionClass = 20;
                break;

            case CytaTec.JobType.Berserker:
                correctionClass = 1.0f;
                break;

            case CytaTec.JobType.Rogue:
                correctionClass = 1.0f;
                break;

            case CytaTec.JobType.Mage:
                correctionClass = 1.0f;
                break;

            case CytaTec.JobType.Priest:
                correctionClass = 0.8f;
                break;

            default:
                correctionClass = 1.0f;
                break;
        }
    }

    /// <summary>
    /// Empties the threat table and attacker list and clears the main target with aggro 0. It also
    /// takes this unit off its tracing target's attacker list, so heals on that target no longer
    /// add aggro to this table.
    /// </summary>
    public void Reset()
    {
        if (_aggroList != null)
            _aggroList.Clear();
        _aggroList = new Dictionary<EvriViaUnit, float>();

        _ChangeTarget(null, 0);

        _attackerList = new List<EvriViaUnit>();

        if (unit.tracingTarget != null)
        {
            unit.tracingTarget.aggro.RemoveAttacker(unit);
        }
    }

    public void GetDamage(EvriViaUnit unit, float damage)
    {
        // Here unit is the attacker parameter, which hides the property, so the attacker's
        // correctionClass scales the damage.
        _AddAggro(unit, damage * unit.aggro.correctionClass);
    }

    /// <summary>
    /// Called on the healed unit: every unit attacking it gains half the heal as aggro toward the
    /// healer. Example: a 40-point heal adds 20 to each attacker's table.
    /// </summary>
    public void GetHeal(EvriViaUnit unit, float heal)
    {
        if (_attackerList != null)
        {
            foreach (EvriViaUnit attacker in _attackerList)
            {
                attacker.aggro.AddAggro(unit, heal * 0.5f);
            }
        }
    }

    public void AddAggro(EvriViaUnit unit, float aggro)
    {
        // Non-positive amounts are ignored, so this path can never lower threat.
        if (aggro > 0)
        {
            _AddAggro(unit, aggro);
        }
    }

    /// <summary>
    /// Only makes sure the unit is in the table (or drops it if it is dead) and removes it from the
    /// attacker list; its aggro value is kept.
    /// </summary>
    public void RemoveAggro(EvriViaUnit unit)
    {
        _CheckUnitInAggroList(unit);
        RemoveAttacker(unit);
    }

    /// <summary>
    /// Puts the taunter on top: its entry is set to 1.2 times the highest value in the table, and
    /// GetTarget returns it while the taunt lasts. A zero or negative duration still records the
    /// taunter but leaves isTaunted false. Example: a highest entry of 100 sets the taunter to 120.
    /// </summary>
    public void Taunt(EvriViaUnit unit, float duration)
    {
        if (unit != null)
        {
            _isTaunted = duration > 0;
            _tauntDuration = duration;

            if (_tauntTarget != unit)
            {
                _tauntTarget = unit;
                _highestAggro = _FindHighestAggro();
                _SetAggro(unit, _highestAggro*1.2f);
            }
        }
    }

    /// <summary>
    /// A target is valid when it exists, is alive, is not invincible and belongs to another party.
    /// Dead targets are also removed from the table here, so callers that loop over the table must
    /// loop over a copy.
    /// </summary>
    private bool _CheckValidTarget(EvriViaUnit target)
    {
        if (target == null)
            return false;

        if (!target.isAlive)
        {
            if (_aggroList.ContainsKey(target))
            {
                _aggroList.Remove(target);
            }

            return false;
        }
        if (target.isInvincible)
            return false;
        if (target.GetParty(false) == unit.GetParty(false))
            return false;

        return true;
    }

    public EvriViaUnit GetTarget()
    {
        // Drops a main target that died, became invincible or is in the same party, so a new one
        // is chosen below.
        if (_mainTarget != null && !_CheckValidTarget(_mainTarget))
        {
            if (_aggroList.ContainsKey(_mainTarget))
            {
                _aggroList.Remove(_mainTarget);
            }
            _mainTarget = null;
        }

        if (_mainTarget == null)
        {
            if (_aggroList == null)
                _aggroList = new Dictionary<EvriViaUnit, float>();

            if (_aggroList != null)
            {
                // With no threat recorded at all, the closest target is used; as the first entry
                // it gets 200 aggro and becomes the main target.
                if (_aggroList.Count == 0)
                {
                    EvriViaUnit ru = unit.GetCloseTarget();
                    _CheckUnitInAggroList(ru);
                }

                // A lone entry that is not a valid target is joined by the closest target at 0
                // aggro, so the scan below has a candidate.
                if (_aggroList.Count == 1)
                {
                    List<EvriViaUnit> keys = new List<EvriViaUnit>(_aggroList.Keys);

                    EvriViaUnit target = keys[0];

                    if (!_CheckValidTarget(target))
                    {
                        EvriViaUnit ru = unit.GetCloseTarget();
                        _SetAggro(ru, 0);
                    }
                }
            }

            _highestAggro = -1;

            // The keys are copied because _CheckValidTarget can remove dead entries during the
            // loop. Each valid entry above the running highest becomes the main target, so the
            // loop ends on the highest valid one.
            List<EvriViaUnit> keys2 = new List<EvriViaUnit>(_aggroList.Keys);

            for (int i = 0; i < keys2.Count; i++)
            {
                EvriViaUnit target = keys2[i];
                if (_aggroList.ContainsKey(target))
                {
                    float val = _aggroList[target];
                    if (_highestAggro < val && _CheckValidTarget(target))
                    {
                        _ChangeTarget(target, val);
                    }
                }
            }
        }
        // While a taunt is active and its target is alive, that target is returned in place of the
        // aggro-based main target; once it has died, the taunt reference is dropped.
        if (isTaunted && _tauntTarget != null)
        {
            if (!_tauntTarget.isAlive)
            {
                _aggroList.Remove(unit);

                if (unit == _mainTarget)
                {
                    GetTarget();
                }
                _tauntTarget = null;
            }
            else
            {
                return _tauntTarget;
            }
        }
        return _mainTarget;
    }

    public void AddAttacker(EvriViaUnit attacker)
    {
        if (_attackerList == null)
        {
            _attackerList = new List<EvriViaUnit>();
        }
        if (attacker != null && _attackerList != null && !_attackerList.Contains(attacker))
        {
            _attackerList.Add(attacker);
        }
    }

    public void RemoveAttacker(EvriViaUnit attacker)
    {
        if (_attackerList == null)
        {
            _attackerList = new List<EvriViaUnit>();
        }
        if (attacker != null && _attackerList != null && _attackerList.Contains(attacker))
        {
            _attackerList.Remove(attacker);
        }
    }

    /// <summary>
    /// Overwrites a unit's aggro. The target switches only when the new value exceeds 1.2 times the
    /// current highest. Example: with a highest of 100, setting 130 switches and setting 110 does
    /// not; a main target just follows its own new value.
    /// </summary>
    private void _SetAggro(EvriViaUnit unit, float aggro)
    {
        if (_CheckUnitInAggroList(unit))
        {
            _aggroList[unit] = aggro;

            if (unit.Equals(_mainTarget))
                _ChangeTarget(unit, _aggroList[unit]);

            if (aggro > _highestAggro*1.2f)
            {
                _ChangeTarget(unit, aggro);
            }
        }
    }

    /// <summary>
    /// Adds to a unit's aggro. The increment itself, not the new total, is compared with 1.2 times
    /// the highest, and on a switch the total becomes the new highest. Example: with a highest of
    /// 100, a hit adding 150 switches the target.
    /// </summary>
    private void _AddAggro(EvriViaUnit unit, float aggro)
    {
        if (_CheckUnitInAggroList(unit))
        {
            _aggroList[unit] += aggro;

            if (unit.Equals(_mainTarget))
                _ChangeTarget(unit, _aggroList[unit]);

            if (aggro > _highestAggro*1.2f)
            {
                _ChangeTarget(unit, _aggroList[unit]);
            }
        }
    }

    /// <summary>
    /// Registers a new source at 0, or at 200 as the main target if the table was empty. Returns
    /// true only for a live unit other than the owner; a dead unit is removed, and if it was the
    /// main target GetTarget picks another.
    /// </summary>
    private bool _CheckUnitInAggroList(EvriViaUnit unit)
    {
        if (unit != null && unit != _unit)
        {
            if (!_aggroList.ContainsKey(unit))
            {
                _aggroList.Add(unit, 0);

                if (_aggroList.Count == 1)
                {
                    _aggroList[unit] = 200;
                    _ChangeTarget(unit, 200);
                }
            }

            if (!unit.isAlive)
            {
                _aggroList.Remove(unit);

                if (unit == _mainTarget)
                {
                    GetTarget();
                }
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    private void _ChangeTarget(EvriViaUnit unit, float aggro)
    {
        _mainTarget = unit;
        _highestAggro = aggro;
    }

    private float _FindHighestAggro()
    {
        // Starts at 0, so an empty table, or one with only non-positive values, yields 0.
        float ret = 0;
        foreach (KeyValuePair<EvriViaUnit, float> pair in _aggroList)
        {
            if (pair.Value > ret)
            {
                ret = pair.Value;
            }
        }

        return ret;
    }
}
