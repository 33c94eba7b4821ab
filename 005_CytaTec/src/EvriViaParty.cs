/*
 * Holds a named group of units and answers queries about it: alive checks, random picks, and
 * counts by element, job, gender, level and grade, plus summed combat force. The party type is not
 * stored but read back from the name, so a party built from a string gets a type only if the name
 * matches one of four exact spellings. Membership is kept in step with each unit's own party
 * property. AddUnit and RemoveUnit hand off to the unit.party setter when the unit's recorded
 * party disagrees, and edit the list themselves only once it agrees. Enumeration runs over a copy.
 * A shared scratch list serves RemoveAllUnits and GetAnyMember.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using CytaTec;



public class EvriViaParty : IEnumerable<EvriViaUnit>
{
    #region Variables

    private string _name = string.Empty;
    private List<EvriViaUnit> _members = new List<EvriViaUnit>();

    /// <summary>
    /// Scratch buffer reused by RemoveAllUnits and GetAnyMember to avoid allocating; its contents
    /// only mean something within one call.
    /// </summary>
    private List<EvriViaUnit> _dummyList = new List<EvriViaUnit>();

    #endregion

    #region Enum

    public enum Type
    {
        My = 0,
        Other,
        Unknown
    }

    #endregion


    #region Constructors & Finalizers
    public EvriViaParty(EvriViaParty.Type type)
    {
        if (type == EvriViaParty.Type.My)
        {
            _name = "MyParty";
        }
        else if (type == EvriViaParty.Type.Other)
        {
            _name = "OtherParty";
        }
        else // Other cases
        {
            // Unknown gets an empty name, which the type property maps back to Unknown.
            _name = string.Empty;
        }
    }

    public EvriViaParty(string newName)
    {
        if (newName == null)
        {
            // A null name becomes empty, so name never returns null.
            newName = string.Empty;
        }
        _name = newName;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the name
    /// </summary>
    public string name
    {
        get { return _name; }
    }

    /// <summary>
    /// Gets the party type.
    /// </summary>
    public EvriViaParty.Type type
    {
        get
        {
            // Matching is exact: "MyParty" and "myparty" give My, but "MYPARTY" or any other
            // spelling gives Unknown.
            switch (this._name)
            {
                case "MyParty":
                case "myparty":
                    return EvriViaParty.Type.My;
                case "OtherParty":
                case "otherparty":
                    return EvriViaParty.Type.Other;
                default:
                    return EvriViaParty.Type.Unknown;
            }
        }
    }


    /// <summary>
    /// gets the members in this party.
    /// </summary>
    public List<EvriViaUnit> members
    {
        get
        {
            return _members;
        }
    }

    /// <summary>
    /// gets the waether at least one member is alive. Becareful of using this property.
    /// </summary>
    public bool isAlive
    {
        get
        {
            // An empty party counts as not alive. Once a living member is found, || skips the
            // isAlive check for the remaining members.
            bool isPartyAlive = false;
            for (int i = 0, size = _members.Count; i < size; ++i)
            {
                isPartyAlive = isPartyAlive || _members[i].isAlive;
            }
            return isPartyAlive;
        }
    }

    /// <summary>
    /// gets the member count, alive or not
    /// </summary>
    public int Count
    {
        get { return members.Count; }
    }

    /// <summary>
    /// gets the number of alive memebers
    /// </summary>
    public int aliveCount
    {
        get
        {
            int count = 0;
            for (int i = 0, size = _members.Count; i < size; ++i)
            {
                if (_members[i].isAlive)
                    ++count;
            }
            return count;
        }
    }

    public EvriViaUnit this[int index]
    {
        get
        {
            // Dead members are included; an index outside 0..Count-1 throws
            // ArgumentOutOfRangeException.
            return _members[index];
        }
    }

    /// <summary>
    /// gets the first alive party member
    /// </summary>
    public EvriViaUnit firstAliveMember
    {
        get
        {
            EvriViaUnit aa = null;
            for (int i = 0, size = Count; i < size; ++i)
            {
                if (_members[i].isAlive)
                {
                    aa = _members[i];
                    break;
                }
            }
            // Null when no member is alive, including when the party is empty.
            return aa;
        }
    }

    #endregion

    #region Enumerator / Iterator
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<EvriViaUnit> GetEnumerator()
    {
        // Iterating a snapshot lets callers add or remove units inside a foreach over the party
        // without breaking the enumeration, at the cost of one list allocation per enumeration.
        List<EvriViaUnit> tempList = new List<EvriViaUnit>(_members);

        return (IEnumerator<EvriViaUnit>)tempList.GetEnumerator();
    }
    #endregion

    #region Public API


    public void AddUnit(EvriViaUnit unit)
    {
        if (unit != null)
        {
            // When the unit reports a different party, the change goes through its party setter.
            // When it already reports this one, the list is edited here, and Contains keeps out
            // duplicates.
            if (unit.GetParty(true) != this)
            {
                // Trigger AddUnit() in unit.party property set.
                unit.party = this;

            }
            else
            {
                if (!_members.Contains(unit))
                    _members.Add(unit);
            }
        }
    }

    public void RemoveUnit(EvriViaUnit unit)
    {
        if (unit != null)
        {
            // Mirrors AddUnit: a unit still reporting this party is cleared through its setter.
            // Otherwise it is dropped from the list directly, if present.
            if (unit.GetParty(true) == this)
            {
                // Trigger RemoveUnit() in unit.party property set.
                unit.party = null;
            }
            else
            {
                if (_members.Contains(unit))
                    _members.Remove(unit);
            }

        }

    }

    /// <summary>
    /// Remove all memebers in this prater
    /// </summary>
    public void RemoveAllUnits()
    {
        // RemoveUnit can change _members, so the loop walks a copy instead of the live list.
        _dummyList.Clear();
        _dummyList.AddRange(_members);
        for (int i = 0, size = _dummyList.Count; i < size; ++i)
        {
            this.RemoveUnit(_dummyList[i]);
        }
    }

    public EvriViaUnit GetAnyMember(bool deadUnits = false)
    {
        EvriViaUnit retUnit = null;
        _dummyList.Clear();
        for (int i = 0; i < _members.Count; ++i)
        {
            // With deadUnits false only alive members are kept; with true only dead ones are.
            if (deadUnits != this.members[i].isAlive)
            {
                _dummyList.Add(_members[i]);
            }
        }
        if (_dummyList.Count > 0)
        {
            // The int overload of Random.Range excludes its upper bound, so the index stays within
            // 0..Count-1; null is returned when no member qualifies.
            retUnit = _dummyList[UnityEngine.Random.Range(0, _dummyList.Count)];
        }

        return retUnit;
    }

    public override string ToString()
    {
        return string.Format("EvriViaParty({0})", _name);
    }


    public int GetMemberCount(ElementType element)
    {
        int count = 0;
        for (int i = 0, size = _members.Count; i < size; ++i)
        {
            if (_members[i].element == element)
                count++;
        }
        return count;
    }

    public int GetMemberCount(JobType job)
    {
        int count = 0;
        for (int i = 0, size = _members.Count; i < size; ++i)
        {
            if (_members[i].job == job)
                count++;
        }
        return count;
    }

    public int GetMemberCount(GenderType gender)
    {
        int count = 0;
        for (int i = 0, size = _members.Count; i < size; ++i)
        {
            if (_members[i].gender == gender)
                count++;
        }
        return count;
    }

    public int GetMemberCountLevel(int level)
    {
        int count = 0;
        for (int i = 0, size = _members.Count; i < size; ++i)
        {
            // Counts members at or above the level, dead ones included; GetMemberCountGrade uses
            // the same >= rule for grade.
            if (_members[i].level >= level)
                count++;
        }
        return count;
    }

    public int GetMemberCountGrade(int grade)
    {
        int count = 0;
        for (int i = 0, size = _members.Count; i < size; ++i)
        {
            if (_members[i].grade >= grade)
                count++;
        }
        return count;
    }





    /// <summary>
    /// Gets combat force about all members.
    /// </summary>
    public int GetCombatForce()
    {
        int force = 0;

        // Loop for each character
        for (int i = 0, size = _members.Count; i < size; ++i)
        {
            // Members without statInfo add nothing; the result is a plain sum of each member's
            // StatCalculator value.
            if (_members[i].statInfo != null)
            {
                force += StatCalculator.GetCombatForce(_members[i].statInfo);
            }
        }
        return force;
    }

    #endregion
}
