/*
 * Caches buff and aura definitions by id and builds them on first request from
 * Global.skillBuffData at the requested level. Callers get Clone() results rather than the cached
 * objects. CombineBuff merges a second buff into the first.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffManager : MonoBehaviour
{
    private Dictionary<int, EvriViaBuff> _buffList = new Dictionary<int, EvriViaBuff>();
    private Dictionary<int, EvriViaAura> _auraList = new Dictionary<int, EvriViaAura>();

    public BuffManager()
    {

        Init();
    }

    public Dictionary<int, EvriViaBuff> buffList
    {
        get
        {
            return _buffList;
        }
    }

    public Dictionary<int, EvriViaAura> auraList
    {
        get
        {
            return _auraList;
        }
    }

    public void Init()
    {
        _buffList.Clear();
        _auraList.Clear();
    }

    /// <summary>
    /// Removing first lets an existing id be overwritten, whereas AddBuff uses Dictionary.Add and
    /// throws ArgumentException for an id already present.
    /// </summary>
    public EvriViaBuff ReplaceBuff(EvriViaBuff buff)
    {
        _buffList.Remove(buff.id);
        _buffList.Add(buff.id, buff);

        return buff.Clone();
    }

    public EvriViaBuff AddBuff(EvriViaBuff buff)
    {
        _buffList.Add(buff.id, buff);

        return buff.Clone();
    }

    /// <summary>
    /// The cache is keyed by id only, so once a buff is built it is returned for every later level.
    /// Returns null when the id is neither cached nor found in Global.skillBuffData.
    /// </summary>
    public EvriViaBuff GetBuffByID(int id, int level)
    {
        EvriViaBuff tempBuff = null;

        if (_buffList.TryGetValue(id, out tempBuff))
            return tempBuff.Clone();
        else
        {
            EvriViaSkillBuff tempBuffData = null;

            if (Global.skillBuffData.TryGetValue(id, out tempBuffData))
            {
                tempBuff = tempBuffData.ConvertToEvriViaBuff(level);

                _buffList.Add(tempBuff.id, tempBuff);

                return tempBuff.Clone();
            }
            else
                return null;
        }
    }

    /// <summary>
    /// The targetArea is applied only when the aura is first built; later calls for the same id get
    /// the cached aura's area, whatever is passed.
    /// </summary>
    public EvriViaAura GetAuraByID(int id, int level, EvriViaUnit.TargetAreaInfo targetArea)
    {
        EvriViaAura tempAura = null;

        if (_auraList.TryGetValue(id, out tempAura))
        {
            return tempAura.Clone();
        }
        else
        {
            EvriViaSkillBuff tempBuffData = null;

            if (Global.skillBuffData.TryGetValue(id, out tempBuffData))
            {
                tempAura = tempBuffData.ConvertToEvriViaAura(level);

                tempAura.targetArea = targetArea;

                _auraList.Add(tempAura.id, tempAura);

                return tempAura.Clone();
            }
            else
                return null;

        }
    }

    /// <summary>
    /// Changes and returns a itself: durations and aggro are added, and debuff flags are OR-ed.
    /// Components at the same index are combined only when their types match, and the loop runs
    /// over a's component count.
    /// </summary>
    public EvriViaBuff CombineBuff(EvriViaBuff a, EvriViaBuff b)
    {
        a.duration += b.duration;
        a.aggro += b.aggro;

        a.debuffType = a.debuffType | b.debuffType;
        a.currentDebuff = a.currentDebuff | b.currentDebuff;

        for (int i = 0, end = a.numberOfComponents; i < end; i++)
        {
            EvriViaBuffComponent first = a.GetComponentAtIndex(i);
            EvriViaBuffComponent second = b.GetComponentAtIndex(i);

            if (first.GetType().Equals(second.GetType()))
                first.Combine(second);
        }

        return a;
    }
}
