/*
 * Turns one buff row from a dictionary of table values into an EvriViaSkillBuff, and later into
 * live buff objects for a chosen level. ParseData fills the fields and lists in a fixed order and
 * reads each range as a min/max pair through TriggerUtility.DivideByTilde. ConvertToEvriViaBuff
 * and ConvertToEvriViaAura then level each range with TriggerUtility.CalculateCurrentLevelValue
 * against _maxLevel and attach components. The converters only read the parsed fields, so one
 * instance can build any number of buffs at different levels.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Holds one buff row from the data tables and builds live EvriViaBuff or EvriViaAura objects whose
/// values are scaled to a given skill level between the min and max of each range.
/// </summary>
public class EvriViaSkillBuff
{
    /// <summary>
    /// One stat modifier. A value whose text contains "%" is flagged as a coefficient and is later
    /// written to the coefficient buffer instead of the constant buffer.
    /// </summary>
    public struct BuffStat
    {
        public bool coefficent;
        public CytaTec.StatType statType;
        public float minValue;
        public float maxValue;

        /// <summary>
        /// statFlag is mapped to a StatType through TriggerUtility.GetEnumIndex. The same value
        /// text is checked for "%" and also handed to DivideByTilde, which gives the min and max of
        /// this range.
        /// </summary>
        public BuffStat(object statFlag,object value)
        {
            coefficent = value.ToString().Contains("%");
            statType = (CytaTec.StatType)TriggerUtility.GetEnumIndex(typeof(CytaTec.StatType), statFlag);
            float min = 0;
            float max = 0;
            TriggerUtility.DivideByTilde(value.ToString(),out min, out max);
            minValue = min;
            maxValue = max;
        }

        public string GetValueToString()
        {
            if(coefficent == true)
            {
                // Coefficients are stored as fractions and shown multiplied by one hundred: min
                // 0.25 and max 0.5 give "25%~50%", while max 0 drops the upper part and gives
                // "25%".
                return (minValue * 100).ToString()+"%"+ (maxValue != 0 ? "~"+(maxValue * 100).ToString()+"%":string.Empty);
            }
            else
            {
                // Constants print unscaled, so min 5 and max 12 give "5~12", and max 0 gives just
                // "5".
                return minValue.ToString() + (maxValue != 0 ? "~" + maxValue.ToString() : string.Empty);
            }
        }
    }

    /// <summary>
    /// Periodic damage settings. The damage text is split like a stat range, while tickTime and
    /// radius are single numbers converted with TriggerUtility.ObjectToFloat.
    /// </summary>
    public struct DamageOnTime
    {
        public bool coefficent;
        public float tickTime;
        public float radius;
        public float minDamage;
        public float maxDamage;

        public DamageOnTime(object damage, object tickTime, object radius)
        {
            coefficent = damage.ToString().Contains("%");

            this.tickTime = TriggerUtility.ObjectToFloat(tickTime);

            float min = 0;
            float max = 0;
            TriggerUtility.DivideByTilde(damage.ToString(), out min, out max);
            this.minDamage = min;
            this.maxDamage = max;

            this.radius = TriggerUtility.ObjectToFloat(radius);
        }

        public string GetDamageToString()
        {
            if (coefficent == true)
            {
                // Same display rule as BuffStat: coefficients are multiplied by 100, and the upper
                // bound appears only when maxDamage is not zero.
                return (minDamage * 100).ToString() + "%" + (maxDamage * 100 != 0 ? "~" + (maxDamage * 100).ToString() + "%" : string.Empty);
            }
            else
            {
                return minDamage.ToString() + (maxDamage != 0 ? "~" + maxDamage.ToString() : string.Empty);
            }
        }
    }

    //id
    int _id;
    //이름
    string _name = "버프 이름";
    //맥스 레벨
    int _maxLevel;

    //지속시간
    float _minDurationMin;
    /// <summary>
    /// Durations are two ranges. SetMinDuration fills _minDurationMin and _maxDurationMIn, and
    /// SetMaxDuration fills _minDurationMax and _maxDurationMax, so the first range is
    /// _minDurationMin with _maxDurationMIn and the second is _minDurationMax with _maxDurationMax.
    /// </summary>
    float _minDurationMax;
    float _maxDurationMIn;
    float _maxDurationMax;

    //보일 이펙트 이름
    string _effectName = string.Empty;
    /// <summary>
    /// _effectDummy stays empty when the row has no effectDummy key. When the key exists with an
    /// empty value, ParseData sets it to "effect".
    /// </summary>
    string _effectDummy = string.Empty;
    //중첩 카운트
    int _overlappedCount;

    //아이콘
    string _buffIcon = string.Empty;
    //딜레이 (효과가 나타나기까지 시간)
    float _minDelay;
    float _maxDelay;

    //버프 중첩
    EvriViaBuff.DuplicateOption _duplicate = EvriViaBuff.DuplicateOption.Overwrite;

    //벨류가 %인 스텟
    public List<BuffStat> statLIst = new List<BuffStat>();

    //씨씨
    public List<string> ccList = new List<string>();

    /// <summary>
    /// A default struct has minDamage 0, which ConvertToEvriViaBuff treats as no damage over time.
    /// </summary>
    public DamageOnTime damageOnTime = new DamageOnTime();

    /// <summary>
    /// dispelType, buffType and proportional keep their default values when the row lacks their
    /// keys. proportional is passed only to the damage component built by ConvertToEvriViaBuff.
    /// </summary>
    EvriViaBuff.DispelType _dispelType;
    EvriViaBuff.BuffType _buffType;

    bool _proportional;

    public EvriViaSkillBuff()
    {
        Init();
    }

    //EvriViaSkillBuff 생성될때 어레이에 들어가는 스틸들도 넣어줌..
    public static EvriViaSkillBuff ParseData(Dictionary<string, object> buff)
    {
        // Keys read with the indexer (name, id, maxLevel, delay, duplicate, buffStat,
        // crowdControl, damageOnTime) must exist, or the Dictionary throws KeyNotFoundException.
        // Every other key is optional and leaves its default when missing.
        EvriViaSkillBuff skill = new EvriViaSkillBuff();

        // An empty name keeps the default _name set by the field initializer.
        if (!string.IsNullOrEmpty(buff["name"].ToString()))
        {
            skill.name = buff["name"].ToString();
        }
        skill.id = int.Parse(buff["id"].ToString());

        skill.maxLevel = int.Parse(buff["maxLevel"].ToString());

        object temp = null;

        buff.TryGetValue("effectName", out temp);
        if(temp != null)
        {
            skill.effectName = temp.ToString();
        }

        if(buff.ContainsKey("effectDummy"))
        {
            skill.effectDummy = buff["effectDummy"].ToString();
            if (string.IsNullOrEmpty(skill.effectDummy))
            {
                skill.effectDummy = "effect";
            }
        }

        // temp is reused here, and TryGetValue resets it to null on a miss, so a missing
        // overlappedCount cannot pick up the effectName value.
        buff.TryGetValue("overlappedCount", out temp);
        if (temp != null)
        {
            skill.overlappedCount = int.Parse(temp.ToString());
        }

        //지속시간
        if(buff.ContainsKey("duration"))
        {
            // duration takes precedence over minduration, and both fill the first duration range.
            // maxduration fills the second range on its own.
            skill.SetMinDuration(buff["duration"]);
        }
        else if(buff.ContainsKey("minduration"))
        {
            skill.SetMinDuration(buff["minduration"]);
        }
        if (buff.ContainsKey("maxduration"))
        {
            skill.SetMaxDuration(buff["maxduration"]);
        }

        if (buff.ContainsKey("buffIcon"))
        {
            skill.buffIcon = buff["buffIcon"].ToString();
        }
        // delay is required, and its text is split into _minDelay and _maxDelay.
        skill.SetDelay(buff["delay"]);


        // duplicate may arrive as a string, parsed by Enum.Parse, or as a number. A number goes
        // through ObjectToFloat and is truncated by the int cast, so 1.9 becomes enum value 1.
        object duplic = (object)buff["duplicate"];
        if (duplic.GetType().Equals(typeof(string)))
        {
            skill.duplicate = (EvriViaBuff.DuplicateOption)(int)Enum.Parse(typeof(EvriViaBuff.DuplicateOption), duplic.ToString());
        }
        else
        {
            skill.duplicate = (EvriViaBuff.DuplicateOption)(int)TriggerUtility.ObjectToFloat(duplic);
        }

        object proportional = null;
        // The text must read "True" or "False" in any letter case for bool.Parse, otherwise it
        // throws FormatException.
        if (buff.TryGetValue("proportional", out proportional))
        {
            skill.proportional = bool.Parse(proportional.ToString());
        }

        // The proportional local is reused as the out target for dispelType and buffType. String
        // values are parsed by enum name, and other values go through int.Parse of their text.
        if (buff.TryGetValue("dispelType", out proportional))
        {
            if (proportional.GetType().Equals(typeof(string)))
            {
                skill.dispelType = (EvriViaBuff.DispelType)(int)Enum.Parse(typeof(EvriViaBuff.DispelType), proportional.ToString());
            }
            else
            {
                skill.dispelType = (EvriViaBuff.DispelType)(int.Parse(proportional.ToString()));
            }
        }
        if (buff.TryGetValue("buffType", out proportional))
        {
            if (proportional.GetType().Equals(typeof(string)))
            {
                skill.buffType = (EvriViaBuff.BuffType)(int)Enum.Parse(typeof(EvriViaBuff.BuffType), proportional.ToString());
            }
            else
            {
                skill.buffType = (EvriViaBuff.BuffType)(int.Parse(proportional.ToString()));
            }
        }

        // buffStat, crowdControl and damageOnTime must each hold a List<object>, or the casts
        // throw InvalidCastException.
        skill.SetBuffStat((List<object>)buff["buffStat"]);

        skill.SetCrowdControl((List<object>)buff["crowdControl"]);

        skill.SetDamageOnTime((List<object>)buff["damageOnTime"]);

        skill.ConvertToEvriViaBuff(1);

        return skill;
    }
    public void SetCrowdControl(List<object> data)
    {
        // Appends each entry's text. Duplicates are kept and each one later adds its own
        // component. A second call adds to the earlier entries rather than replacing them.
        foreach (object cc in data)
        {
            ccList.Add(cc.ToString());
        }
    }

    public void SetBuffStat(List<object> data)
    {
        foreach (object statBuff in data)
        {
            // Each entry must itself be a list whose first element is the stat flag and whose
            // second is the value; any extra elements are ignored.
            List<object> stat = (List<object>)statBuff;

            statLIst.Add(new EvriViaSkillBuff.BuffStat(stat[0], stat[1]));
        }
    }
    public void SetDamageOnTime(List<object> data)
    {
        //radiuse를 안넣었을 경우
        if (data.Count == 2)
        {
            data.Add((object)0);
        }

        // Replaces any earlier damageOnTime rather than adding to it.
        damageOnTime = new EvriViaSkillBuff.DamageOnTime(data[0], data[1], data[2]);
    }

    #region 프로퍼티부들

    //버프아이디
    public int id
    {
        get { return _id; }
        set { _id = value; }
    }
    //이름
    public string name
    {
        get { return _name; }
        set { _name = value; }
    }

    //버프 맥스 레벨
    public int maxLevel
    {
        get { return _maxLevel; }
        set { _maxLevel = value; }
    }

    //이펙트 이름
    public string effectName
    {
        get { return _effectName; }
        set { _effectName = value; }
    }

    //이펙트 더미 이름
    public string effectDummy
    {
        get { return _effectDummy; }
        set { _effectDummy = value; }
    }

    //겹친 개수
    public int overlappedCount
    {
        get { return _overlappedCount; }
        set { _overlappedCount = value; }
    }

    #region 아이콘

    //버프 아이콘
    public string buffIcon
    {
        get { return _buffIcon; }
        set { _buffIcon = value; }
    }

    public string GetMinDurationToString()
    {
        // Shows the first duration range, leaving out its end when that end is 0;
        // GetMaxDurationToString does the same for the second range.
        return _minDurationMin.ToString() + (_maxDurationMIn != 0 ? "~" + _maxDurationMIn.ToString() : string.Empty);
    }
    public string GetMaxDurationToString()
    {
        return _minDurationMax.ToString() + (_maxDurationMax != 0 ? "~" + _maxDurationMax.ToString() : string.Empty);
    }

    public void SetMinDuration(object value)
    {
        // DivideByTilde writes straight into the fields through out, so the previous values are
        // always replaced.
        TriggerUtility.DivideByTilde(value.ToString(), out _minDurationMin, out _maxDurationMIn);
    }

    public void SetMaxDuration(object value)
    {
        TriggerUtility.DivideByTilde(value.ToString(), out _minDurationMax, out _maxDurationMax);
    }

    public string GetDelayToString()
    {
        return _minDelay.ToString() + (_maxDelay != 0 ? "~" + _maxDelay.ToString() : string.Empty);
    }

    public float GetDelay(int level)
    {
        // Uses the same leveling as the converters, so it returns the delay that a buff built for
        // that level gets.
        return TriggerUtility.CalculateCurrentLevelValue(_minDelay, _maxDelay, level, _maxLevel);
    }

    public void SetDelay(object value)
    {
        TriggerUtility.DivideByTilde(value.ToString(), out _minDelay, out _maxDelay);
    }

    public EvriViaBuff.DuplicateOption duplicate
    {
        get
        {
            return _duplicate;
        }
        set
        {
            _duplicate = value;
        }
    }

    public EvriViaBuff.DispelType dispelType
    {
        get
        {
            return _dispelType;
        }
        set
        {
            _dispelType = value;
        }
    }
    public EvriViaBuff.BuffType buffType
    {
        get
        {
            return _buffType;
        }
        set
        {
            _buffType = value;
        }
    }

    public bool proportional
    {
        get
        {
            return _proportional;
        }
        set
        {
            _proportional = value;
        }
    }
    #endregion

    #endregion

    #region 초기화
    void Init()
    {
    }

    /// <summary>
    /// Each call builds a new EvriViaBuff; components are added in order damage, crowd control,
    /// stats.
    /// </summary>
    public EvriViaBuff ConvertToEvriViaBuff(int level)
    {
        EvriViaBuff buff = new EvriViaBuff(id);

        // Both duration ranges are leveled separately and passed to SetDuration. This must happen
        // before the crowd-control loop, because Knockback reads buff.duration.
        float durationMin = TriggerUtility.CalculateCurrentLevelValue(_minDurationMin, _maxDurationMIn, level, _maxLevel);
        float durationMax = TriggerUtility.CalculateCurrentLevelValue(_minDurationMax, _maxDurationMax, level, _maxLevel);
        buff.SetDuration(durationMin, durationMax);

        buff.delay = TriggerUtility.CalculateCurrentLevelValue(_minDelay, _maxDelay, level, _maxLevel);
        buff.duplicateOption = duplicate;
        buff.effectName = _effectName;
        buff.effectDummy = _effectDummy;
        buff.overlappedCount = _overlappedCount;

        buff.buffName = _name;
        buff.buffIcon = _buffIcon;
        buff.dispelType = _dispelType;
        buff.buffType = _buffType;

        // Damage over time is added only when minDamage is nonzero, so a range starting at 0 gives
        // no damage component whatever maxDamage holds.
        if(damageOnTime.minDamage != 0)
        {
            EvriViaBuffDamageHeal bdh = new EvriViaBuffDamageHeal();
            bdh.tickDamage = TriggerUtility.CalculateCurrentLevelValue(damageOnTime.minDamage, damageOnTime.maxDamage, level, maxLevel);
            bdh.tickTime = damageOnTime.tickTime;
            bdh.radius = damageOnTime.radius;
            bdh.proportional = _proportional;

            buff.AddComponent(bdh);
        }

        // Each name adds one component per occurrence. The match is case-sensitive, and names not
        // in the switch are ignored without error.
        foreach(string cc in ccList)
        {
            switch (cc)
            {
                case "Stunned":
                    EvriViaBuffStun stun = new EvriViaBuffStun();
                    buff.AddComponent(stun);

                    break;

                case "Knockback":
                    EvriViaBuffAirborne knockBack = new EvriViaBuffAirborne();
                    // Arguments come from buff.duration: a duration of 2 passes 20, 0, 0.5 and
                    // false, 4 passes 40, 0, 0.5 and true, and 0.3 passes 3, 0, 0.3 and false.
                    knockBack.Knockback(buff.duration * 10, 0, Mathf.Clamp(buff.duration,0f,0.5f), buff.duration > 3f);
                    buff.AddComponent(knockBack);
                    break;
                case "Knockup":
                    EvriViaBuffAirborne knockUp = new EvriViaBuffAirborne();
                    buff.AddComponent(knockUp);
                    break;
                case "Silenced":
                    EvriViaBuffSilence silence = new EvriViaBuffSilence();
                    buff.AddComponent(silence);
                    break;

                case "Frozen":
                    EvriViaBuffFreeze freeze = new EvriViaBuffFreeze();
                    buff.AddComponent(freeze);
                    break;

                case "Snared":
                    EvriViaBuffSnare snare = new EvriViaBuffSnare();
                    buff.AddComponent(snare);
                    break;

                case "Invincible":
                    EvriViaBuffInvincible invincible = new EvriViaBuffInvincible();
                    buff.AddComponent(invincible);
                    break;

                case "Durable":
                    EvriViaBuffDurable durable = new EvriViaBuffDurable();
                    buff.AddComponent(durable);
                    break;

                case "Charmed":
                    EvriViaBuffCharm charm = new EvriViaBuffCharm();
                    buff.AddComponent(charm);
                    break;

                case "Poisoned":
                    EvriViaBuffPoison poison = new EvriViaBuffPoison();
                    buff.AddComponent(poison);
                    break;

                case "Burned":
                    EvriViaBuffBurn burn = new EvriViaBuffBurn();
                    buff.AddComponent(burn);
                    break;

                case "Bleed":
                    EvriViaBuffBleed bleed = new EvriViaBuffBleed();
                    buff.AddComponent(bleed);
                    break;

                case "Slowed":
                    EvriViaBuffSlow slow = new EvriViaBuffSlow();
                    buff.AddComponent(slow);
                    break;

                case "Sleep":
                    EvriViaBuffSleep sleep = new EvriViaBuffSleep();
                    buff.AddComponent(sleep);
                    break;

                case "Fear":
                    EvriViaBuffFear fear = new EvriViaBuffFear();
                    buff.AddComponent(fear);
                    break;

                case "Tornado":
                    EvriViaBuffTornado tornado = new EvriViaBuffTornado();
                    buff.AddComponent(tornado);
                    break;

                default:
                    break;
            }
        }

        if(id == 10001)
            Debug.Log(string.Empty);

        // All stats share one EvriViaBuffStat; a repeated stat type overwrites the earlier value in
        // its buffer.
        if (statLIst.Count > 0)
        {
            EvriViaBuffStat status = new EvriViaBuffStat();
            foreach (BuffStat stat in statLIst)
            {
                if (stat.coefficent)
                {
                    status.coefficientBuffer[stat.statType] = TriggerUtility.CalculateCurrentLevelValue(stat.minValue, stat.maxValue, level, _maxLevel);
                }
                else
                {
                    status.constantBuffer[stat.statType] = TriggerUtility.CalculateCurrentLevelValue(stat.minValue, stat.maxValue, level, _maxLevel);
                }
            }

            buff.AddComponent(status);
        }

        return buff;
    }
    
    //버프를 오라에 사용하기
    public EvriViaAura ConvertToEvriViaAura(int level)
    {
        // Builds an aura with fewer settings than ConvertToEvriViaBuff. Only the first duration
        // range is leveled, and no name, icon, effect, dispel type, buff type or crowd control is
        // copied.
        EvriViaAura buff = new EvriViaAura(id);

        buff.duration = TriggerUtility.CalculateCurrentLevelValue(_minDurationMin, _maxDurationMIn, level, _maxLevel);

        // delay is set to float.MaxValue instead of coming from the row's delay range.
        buff.delay = float.MaxValue;
        buff.duplicateOption = duplicate;

        if (damageOnTime.minDamage != 0)
        {
            // This damage component gets a leveled tickDamage and a tickTime but no radius or
            // proportional flag.
            EvriViaBuffDamageHeal bdh = new EvriViaBuffDamageHeal();
            bdh.tickDamage = TriggerUtility.CalculateCurrentLevelValue(damageOnTime.minDamage, damageOnTime.maxDamage, level, _maxLevel);
            bdh.tickTime = damageOnTime.tickTime;
            buff.AddComponent(bdh);
        }

        // Stats are handled as in ConvertToEvriViaBuff: one shared EvriViaBuffStat, where a later
        // stat of the same type overwrites an earlier one.
        if (statLIst.Count > 0)
        {
            EvriViaBuffStat status = new EvriViaBuffStat();
            foreach (BuffStat stat in statLIst)
            {
                if (stat.coefficent)
                {
                    status.coefficientBuffer[stat.statType] = TriggerUtility.CalculateCurrentLevelValue(stat.minValue, stat.maxValue, level, _maxLevel);
                }
                else
                {
                    status.constantBuffer[stat.statType] = TriggerUtility.CalculateCurrentLevelValue(stat.minValue, stat.maxValue, level, _maxLevel);
                }
            }

            buff.AddComponent(status);
        }

        return buff;
    }
    #endregion
}
