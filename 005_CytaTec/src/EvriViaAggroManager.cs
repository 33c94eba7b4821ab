/*
 * Routes combat events to the aggro tables of units: each method looks up the receiving unit's
 * EvriViaAggro and calls into it, and some spread an event across a whole party. Party membership
 * is read from the play manager's myParty and otherParty on every access, so the lists follow
 * roster changes.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;

#endregion

public class EvriViaAggroManager : MonoBehaviour
{
    private List<EvriViaUnit> _myParty
    {
        get { return EvriViaController.sharedInstance.playManager.myParty.members; }
    }

    private List<EvriViaUnit> _otherParty
    {
        get { return EvriViaController.sharedInstance.playManager.otherParty.members; }
    }

    private List<EvriViaUnit> _neutralParty = new List<EvriViaUnit>();

    public void AddUnit(EvriViaAggro aggro)
    {
        AddUnit(aggro.unit);
    }

    public void AddUnit(EvriViaUnit unit)
    {
    }

    public void Init()
    {
        Reset();
    }

    /// <summary>
    /// Only units in my party have their tables and attacker lists cleared between rounds.
    /// </summary>
    public void OnRoundClear()
    {
        if (_myParty != null)
        {
            foreach (EvriViaUnit unit in _myParty)
            {
                unit.aggro.Reset();
            }
        }
    }

    public void Reset()
    {
    }

    public void Taunt(EvriViaUnit @from, EvriViaUnit to, float duration)
    {
        if (to != null)
        {
            to.aggro.Taunt(@from, duration);
        }
    }

    /// <summary>
    /// Goes through AddAggro, so the amount is added to the existing value rather than replacing
    /// it, and non-positive amounts do nothing.
    /// </summary>
    public void SetAggro(EvriViaUnit @from, EvriViaUnit to, float aggro)
    {
        if (to != null)
        {
            to.aggro.AddAggro(@from, aggro);
        }
    }

    /// <summary>
    /// The victim gets the damage scaled by the attacker's correctionClass, and each of its party
    /// members gets a flat 10% of the raw damage. Example: 100 damage from a Warrior adds 2000 to
    /// the victim's table and 10 to each ally's table.
    /// </summary>
    public void GetDamage(EvriViaUnit @from, EvriViaUnit to, float damage)
    {
        if (to != null)
        {
            to.aggro.GetDamage(@from, damage);

            foreach (EvriViaUnit unit in to.GetParty(false).members)
            {
                if (unit != to)
                    unit.aggro.AddAggro(from, damage*0.1f);
            }
        }
    }

    public void GetHeal(EvriViaUnit @from, EvriViaUnit to, float heal)
    {
        // Heals only count between members of the same party.
        if (to != null && @from.GetParty(false).Equals(to.GetParty(false)))
        {
            to.aggro.GetHeal(@from, heal);
        }
    }

    public void AddAggro(EvriViaUnit @from, EvriViaUnit to, float aggro)
    {
        if (to != null)
            to.aggro.AddAggro(from, aggro);
    }

    public void ResetAggro(EvriViaUnit unit)
    {
        if (unit != null)
        {
            unit.aggro.Reset();
        }
    }

    /// <summary>
    /// Moves unit from oldTarget's attacker list to newTarget's. When the two are the same, the
    /// unit is only re-added, which has no effect because AddAttacker skips duplicates.
    /// </summary>
    public void ChangeTracingTarget(EvriViaUnit unit, EvriViaUnit newTarget, EvriViaUnit oldTarget)
    {
        if (unit != null)
        {
            if (newTarget != null)
            {
                newTarget.aggro.AddAttacker(unit);
            }
            if (oldTarget != null && newTarget != oldTarget)
            {
                oldTarget.aggro.RemoveAttacker(unit);
            }
        }
    }

    /// <summary>
    /// Adds aggro toward from in the table of every unit in the opposing party.
    /// </summary>
    public void AddPartyAggro(EvriViaUnit from, float aggro)
    {
        if (from.IsMyParty())
        {
            foreach (EvriViaUnit unit in _otherParty)
            {
                unit.aggro.AddAggro(from, aggro);
            }
        }
        else
        {
            foreach (EvriViaUnit unit in _myParty)
            {
                unit.aggro.AddAggro(from, aggro);
            }
        }
    }

    /// <summary>
    /// Takes the dead unit off its target's attacker list, so heals on that target no longer add
    /// aggro to the dead unit's table.
    /// </summary>
    public void OnUnitDie(EvriViaUnit unit)
    {
        if (unit != null && unit.tracingTarget != null)
        {
            unit.tracingTarget.aggro.RemoveAttacker(unit);
        }
    }
}
