using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Aggro table class to keep track of specific combatant's hate
/// </summary>
public class EvriViaAggroUnit
{
    /// <summary>
    /// ID of whose host the aggro table belongs to
    /// </summary>
    public int myId;
    EvriViaUnit _unit;
    Dictionary<int, int> _aggroList;

    public EvriViaAggroUnit(int id, EvriViaParty party)
    {
        Init(id);

        // Add party unit IDs into aggro list
        var memberId = -1;
        for (int ii = 0; ii < party.members.Count; ii++)
        {
            memberId = party.members[ii].id;
            // Duplicate member ids are reset to 0 instead of throwing from Add.
            if (_aggroList.ContainsKey(memberId))
            {
                _aggroList[memberId] = 0;
                continue;
            }
            _aggroList.Add(memberId, 0);
        }
    }

    /// <summary>
    /// Initialize an AggorUnit for guard gang
    /// </summary>
    /// <param name="id">Initiator  ID</param>
    /// <param name="party">Gang member list</param>
    public EvriViaAggroUnit(int id, Dictionary<int, EvriViaAggroUnit> party)
    {
        Init(id);

        var memberId = -1;
        foreach(var unit in party)
        {
            memberId = unit.Key;
            if (_aggroList.ContainsKey(memberId))
            {
                _aggroList[memberId] = 0;
                continue;
            }
            _aggroList.Add(memberId, 0);
        }
    }

    /// <summary>
    /// EvriViaUnit this aggro table belongs to
    /// </summary>
    public EvriViaUnit unit
    {
        get
        {
            // The unit is looked up once and cached; a null result is retried on the next access.
            if (_unit == null) _unit = EvriViaUnit.Get(myId);
            return _unit;
        }
    }

    /// <summary>
    /// The aggro table's contents
    /// </summary>
    public Dictionary<int, int> aggroList
    {
        get { return _aggroList; }
    }

    /// <summary>
    /// Reset all the hate values, usually done after a combatant has successfully attacked
    /// </summary>
    public void Reset()
    {
        // The keys are copied first because assigning through the indexer while enumerating the
        // dictionary's own key collection invalidates the enumerator.
        var keyList = _aggroList.Keys.ToList();
        foreach (int key in keyList)
        {
            _aggroList[key] = 0;
        }
    }

    public void Init(int id)
    {
        myId = id;
        // Keeps an existing table, so calling Init again only changes the owner id.
        if (_aggroList == null) _aggroList = new Dictionary<int, int>();
    }

    /// <summary>
    /// Add a unit id to aggro list
    /// </summary>
    public void AddUnit(EvriViaUnit unit)
    {
        var unitId = -1;
        unitId = unit.id;
        if (_aggroList.ContainsKey(unitId))
        {
            // Adding a unit that is already listed clears its hate back to 0.
            _aggroList[unitId] = 0;
            return;
        }
        _aggroList.Add(unitId, 0);
    }

    public void RemoveParty()
    {
        if (_aggroList != null)
        {
            _aggroList.Clear();
        }
        // After this the table is null; AddAggro and SetAggro recreate it, but Reset, AddUnit and
        // the lookups would throw until then.
        _aggroList = null;
    }

    /// <summary>
    /// Add hate value to combatant's aggro table for targeting purposes
    /// </summary>
    /// <param name="toId">Target ID</param>
    /// <param name="value">Hate value</param>
    public void AddAggro(int toId, int value)
    {
        // Add container if container is null
        if (_aggroList == null) _aggroList = new Dictionary<int, int>();

        // Don't add self hate
        if (myId != toId)
        {
            // Only hate on the opposing parties
            EvriViaUnit targetUnit = EvriViaUnit.Get(toId);
            // Both units must resolve and belong to different parties; otherwise the call changes
            // nothing.
            if (this.unit != null && targetUnit != null && unit.GetParty(true) != targetUnit.GetParty(true))
            {
                if (_aggroList.ContainsKey(toId))
                {
                    // Increment existing hate value if entry already exists
                    _aggroList[toId] += value;
                    return;
                }

                // Nope, doesn't exist, so start off with a given value
                _aggroList.Add(toId, value);
            }
        }
    }

    /// <summary>
    /// Force aggro value to the aggro table
    /// </summary>
    /// <param name="toId">Target ID</param>
    /// <param name="value">The value the aggor is going to be excatly</param>
    public void SetAggro(int toId, int value)
    {
        // Add container if container is null
        if (_aggroList == null) _aggroList = new Dictionary<int, int>();

        // Don't add self hate
        if (myId != toId)
        {
            // Only hate on the opposing parties
            EvriViaUnit targetUnit = EvriViaUnit.Get(toId);
            // Same party rule as in AddAggro, so a value is never forced onto an ally or a missing
            // unit.
            if (this.unit != null && targetUnit != null && unit.GetParty(true) != targetUnit.GetParty(true))
            {
                if (_aggroList.ContainsKey(toId))
                {
                    // Overwrite existing hate value if entry already exists
                    _aggroList[toId] = value;
                    return;
                }

                // Nope, doesn't exist, so start off with a given value
                _aggroList.Add(toId, value);
            }
        }
    }

    /// <summary>
    /// Looks into the aggro table and finds the the highest hated combatant, usually used when an AI controlled unit is
    /// looking for a target
    /// </summary>
    /// <returns>The highest hated unit ID</returns>
    public int GetAggroHighestUnit(int[] includeId = null, int[] excludeId = null)
    {
        // Entries must exceed -1 to be picked, so values of -1 or lower are never chosen; -1 is
        // returned when nothing qualifies.
        int maxHate = -1;
        int highestAggroId = -1;
        EvriViaUnit unit;

        // Look through all the hate values
        foreach (KeyValuePair<int, int> item in _aggroList)
        {
            // A null include list means every entry is a candidate; an empty array excludes them
            // all. Entries in the exclude list are skipped.
            if (excludeId != null && excludeId.Contains(item.Key)) continue;

            if (includeId != null)
            {
                bool hasId = false;
                for (int ii = 0, len = includeId.Length; ii < len; ii++)
                {
                    if (includeId[ii] == item.Key)
                    {
                        hasId = true;
                        continue;
                    }
                }
                if (!hasId) continue;
            }

            // The id is looked up again here; the checks below assume every key in the table maps
            // to an existing unit.
            unit = EvriViaUnit.Get(item.Key);

            // Don't target unconscious units.
            if (!unit.isAlive) continue;

            // Hurting invincible units is useless.
            if (unit.isInvincible) continue;

            // Charmed target is charmed. Ignore them so that mission script can restore it later.
            if (unit.charmer != null) continue;

            // Strict comparison keeps the first entry found on a tie, and that depends on
            // dictionary enumeration order.
            if (item.Value > maxHate)
            {
                maxHate = item.Value;
                highestAggroId = item.Key;
            }
        }

        return highestAggroId;
    }

    public int GetHighestAgrro()
    {
        // Starting at 0 means a table with only zero or negative values, or an empty table,
        // reports 0.
        int maxHate = 0;

        // Look through all the hate values
        foreach (KeyValuePair<int, int> item in _aggroList)
        {
            if (item.Value > maxHate)
            {
                maxHate = item.Value;
            }
        }

        return maxHate;
    }

    /// <summary>
    /// Copy unit's highest value in aggro table then substitute it to the target unit.
    /// Also increase maxAggro value for extra 20% to be the top most value
    /// </summary>
    /// <param name="toUnit">Unit who we should trasfer our aggro data to</param>
    public void SetTaunt(EvriViaAggroUnit toUnit)
    {
        // The taunting unit's own id gets a value 20% above the target table's current top, so it
        // becomes the top entry. Example: top 50 gives RoundToInt(60.0) = 60. If every value is 0
        // the result stays 0 and only ties the others.
        int maxHate = Mathf.RoundToInt(toUnit.GetHighestAgrro() * 1.2f);
        toUnit.SetAggro(myId, maxHate);
    }

}
