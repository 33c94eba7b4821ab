/*
 * Holds one skill's definition, which ParseData builds from a keyed dictionary of loaded data, and
 * turns it into per-level values and trigger descriptions. ParseData fills the plain fields first,
 * then the attack info, then the event, condition and action triggers. While each trigger is
 * recorded, SetTriggerData also reads skill stats from the trigger's first parameter: cost,
 * cooldown, waiting time, boss phases, linked skill id and stop time. Level-dependent numbers are
 * kept as min/max pairs and are only resolved when a level is passed in, through TriggerUtility
 * and the skill's maxLevel. GetSkillExplanation fills {value} and {min~max} placeholders in the
 * localized explanation the same way.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class EvriViaSkill
{
    /// <summary>
    /// Stores one trigger as a class name, a method name and raw parameters; level values are only
    /// worked out when GetTriggerData is called.
    /// </summary>
    public struct SkillTriggerData
    {
        private string _className;
        public string className { get { return _className; } }

        private string _methodName;
        public string methodName { get { return _methodName; } }

        public object[] param;
        private Dictionary<string, object> _values;

        public SkillTriggerData(string className, string methodName, object[] param)
        {
            _className = className;
            _methodName = methodName;

            this.param = param;
            _values = new Dictionary<string, object>();
        }

        /// <summary>
        /// Returns null when either name is empty. A default struct has null strings, so
        /// GetEventTriggerData also yields null if no event trigger was ever set. The parameter
        /// array is cloned first, so the stored array is not the one handed to
        /// TriggerUtility.GetLevelParameter.
        /// </summary>
        public TriggerData GetTriggerData(int level, int maxLevel)
        {
            if (!string.IsNullOrEmpty(_className) &&
                !string.IsNullOrEmpty(_methodName))
            {
                object[] functionParam = null;

                if (param != null)
                    functionParam = (object[])param.Clone();

                return new TriggerData(_className, _methodName, TriggerUtility.GetLevelParameter(functionParam, level, maxLevel));

            }

            return null;
        }
    }

    public EvriViaSkill()
    {
        Init();
    }

    private int _id;

    public int id
    {
        get { return _id; }
        set { _id = value; }
    }

    private string _name = "스킬 이름";
    private string _name2 = "스킬 이름";

    public string name
    {
        get { return _name; }
        set { _name = value; }
    }
    public string name2
    {
        get { return _name2; }
        set { _name2 = value; }
    }

    /// <summary>
    /// Picks the first text only when LocalizationManager.currentLanguage is exactly "Kr"; every
    /// other language gets name2. GetExplanation and GetDialog follow the same rule with their own
    /// pairs.
    /// </summary>
    public string GetName()
    {
        return LocalizationManager.currentLanguage.Equals("Kr") ? _name : _name2;
    }


    public int subSkillId { get; set; }

    private int _maxLevel;

    public int maxLevel
    {
        get { return _maxLevel; }
        set { _maxLevel = value; }
    }

    private string _explanation = "스킬 설명";
    private string _explanation2 = "스킬 설명";

    public string explanation
    {
        get { return _explanation; }
        set { _explanation = value; }
    }

    public string explanation2
    {
        get { return _explanation2; }
        set { _explanation2 = value; }
    }

    public string GetExplanation()
    {
        return LocalizationManager.currentLanguage.Equals("Kr") ? _explanation : _explanation2;
    }

    private bool _isActiveSkill;

    public bool isActiveSkill
    {
        get { return _isActiveSkill; }
        set { _isActiveSkill = value; }
    }

    private string _iconName = "Ui_B_Icon_03";

    public string iconName
    {
        get { return _iconName; }
        set { _iconName = value; }
    }

    private string _dialog = string.Empty;
    private string _dialog2 = string.Empty;

    public string dialog
    {
        get { return _dialog; }
        set { _dialog = value; }
    }

    public string dialog2
    {
        get { return _dialog2; }
        set { _dialog2 = value; }
    }

    public string GetDialog()
    {
        return LocalizationManager.currentLanguage.Equals("Kr") ? _dialog : _dialog2;
    }


    private float _aggro;

    public float aggro
    {
        get { return _aggro; }
        set { _aggro = value; }
    }

    private float _movable;

    public float movable
    {
        get { return _movable; }
        set { _movable = value; }
    }

    /// <summary>
    /// Setting this also passes the value to _SetVFX; ParseData does so only when the data holds a
    /// non-empty hitEffect.
    /// </summary>
    private string _hitEffect = string.Empty;

    public string hitEffect
    {
        get { return _hitEffect; }
        set
        {
            _hitEffect = value;
            _SetVFX(value);
        }
    }

    /// <summary>
    /// Cost range filled by _SetCost from a CheckCost trigger; both values stay 0 until then.
    /// </summary>
    private float _minCost;
    private float _maxCost;
    /// <summary>
    /// Resolves the cost for a level from the min/max pair and _maxLevel through TriggerUtility.
    /// GetCooldown and GetWaitingTime work the same way on their own pairs, and they read _maxLevel
    /// at call time.
    /// </summary>
    public float GetCost(int level)
    {
        return TriggerUtility.CalculateCurrentLevelValue(_minCost, _maxCost, level, _maxLevel);
    }

    /// <summary>
    /// Reads the value's text as a tilde-separated pair through TriggerUtility.DivideByTilde, the
    /// same min~max form that _SplitRangeValue splits.
    /// </summary>
    private void _SetCost(object value)
    {
        TriggerUtility.DivideByTilde(value.ToString(), out _minCost, out _maxCost);
    }

    private void _SetVFX(string value)
    {
    }

    /// <summary>
    /// Loads the clip through EvriViaResourceManager and registers it with SoundManager under
    /// "Battle", but only when SoundManager does not already report the name as valid.
    /// </summary>
    private void _SetSFX(string value)
    {
        if (SoundManager.ClipNameIsValid(value) == false)
        {
            AudioClip ac = EvriViaResourceManager.Load<AudioClip>(value);

            SoundManager.SaveSFX(ac, "Battle");
        }
    }

    private float _minCooldown;
    private float _maxCooldown;
    public float GetCooldown(int level)
    {
        return TriggerUtility.CalculateCurrentLevelValue(_minCooldown, _maxCooldown, level, _maxLevel);
    }

    private void _SetCooldown(object value)
    {
        TriggerUtility.DivideByTilde(value.ToString(), out _minCooldown, out _maxCooldown);
    }

    /// <summary>
    /// Waiting time starts with min -1 and max 0, and keeps these until a CheckLifeTime or
    /// CheckBattleStartTime trigger supplies a range.
    /// </summary>
    private float _minWaitingTime = -1f;
    private float _maxWaitingTime;
    public float GetWaitingTime(int level)
    {
        return TriggerUtility.CalculateCurrentLevelValue(_minWaitingTime, _maxWaitingTime, level, _maxLevel);
    }

    private void _SetWaitingTime(object value)
    {
        TriggerUtility.DivideByTilde(value.ToString(), out _minWaitingTime, out _maxWaitingTime);
    }

    public int linkedSkill { get; private set; }

    /// <summary>
    /// Stores the parsed integer, or 0 when the text is not an integer, so a bad value clears any
    /// earlier link rather than keeping it.
    /// </summary>
    private void _SetLinkedSkillId(object value)
    {
        int skillTriggerValue = 0;

        if (int.TryParse(value.ToString(), out skillTriggerValue))
            linkedSkill = skillTriggerValue;
        else
            linkedSkill = 0;
    }

    public float stopTime { get; private set; }


    /// <summary>
    /// Converts and parses with the invariant culture, so "0.5" reads the same whatever the device
    /// locale; non-numeric input sets 0.
    /// </summary>
    private void _SetStopTime(object value)
    {
        float stopTimeValue = 0f;

        if (float.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out stopTimeValue))
            stopTime = stopTimeValue;
        else
            stopTime = 0f;
    }

    /// <summary>
    /// Three phase slots, all 0 until a CheckBossPhase trigger fills them.
    /// </summary>
    private int[] _skillPhases = new int[3] { 0, 0, 0 };
    public int[] GetSkillPhases()
    {
        return _skillPhases;
    }

    /// <summary>
    /// Reads a comma-separated list such as "1,3" into the slots in order; slots beyond the listed
    /// count keep their earlier values. int.Parse throws on any entry that is not an integer.
    /// </summary>
    private void _SetSkillPhases(object value)
    {
        string values = value.ToString();

        string[] phases = values.Split(new char[] { ',' });

        for (int i = 0; i < phases.Length; i++)
        {
            _skillPhases[i] = int.Parse(phases[i].ToString());
        }
    }

    /// <summary>
    /// Two strings taken straight from the data's damage list; ParseData reads exactly the first
    /// two entries.
    /// </summary>
    private string[] _damage = new string[2] { "0", "0" };

    public string[] damage
    {
        get { return _damage; }
        set { _damage = value; }
    }

    private string[] _trueDamage = new string[2] { "0", "0" };

    public string[] trueDamage
    {
        get { return _trueDamage; }
        set { _trueDamage = value; }
    }

    private EvriViaUnit.SkillAttackInfo _attackInfo = new EvriViaUnit.SkillAttackInfo();

    public EvriViaUnit.SkillAttackInfo attackInfo
    {
        get { return _attackInfo; }
        set { _attackInfo = value; }
    }

    /// <summary>
    /// Expects at least eight entries in a fixed order: damage, attack type, element type, target
    /// party, target, area and two size values. A ninth entry, when present, is true damage. Each
    /// enum entry may be given as text, parsed by Enum.Parse, which accepts a name or digits. It
    /// may also be a number, read through ObjectToFloat and truncated to int, so 2.0 gives the enum
    /// value 2. Attack and element types also pass through a byte cast.
    /// </summary>
    public void SetSkillAttackInfo(object[] parameters)
    {
        // A fresh instance is made on each call, so fields not set below return to their defaults,
        // such as true damage when only eight entries are given.
        _attackInfo = new EvriViaUnit.SkillAttackInfo();

        _attackInfo.damage = TriggerUtility.ObjectToFloat(parameters[0]);

        if (parameters.Length > 8)
            _attackInfo.trueDamage = TriggerUtility.ObjectToFloat(parameters[8]);

        if (parameters[1].GetType().Equals(typeof(string)))
            _attackInfo.attackType = ((CytaTec.AttackType)(byte)System.Enum.Parse(typeof(CytaTec.AttackType), parameters[1].ToString()));
        else
            _attackInfo.attackType = (CytaTec.AttackType)(byte)(int)TriggerUtility.ObjectToFloat(parameters[1]);

        if (parameters[2].GetType().Equals(typeof(string)))
            _attackInfo.elementType = ((CytaTec.ElementType)(byte)System.Enum.Parse(typeof(CytaTec.ElementType), parameters[2].ToString()));
        else
            _attackInfo.elementType = (CytaTec.ElementType)(byte)(int)TriggerUtility.ObjectToFloat(parameters[2]);

        if (parameters[3].GetType().Equals(typeof(string)))
            _attackInfo.targetArea.party = ((EvriViaUnit.TargetAreaInfo.Party)System.Enum.Parse(typeof(EvriViaUnit.TargetAreaInfo.Party), parameters[3].ToString()));
        else
            _attackInfo.targetArea.party = (EvriViaUnit.TargetAreaInfo.Party)(int)TriggerUtility.ObjectToFloat(parameters[3]);

        if (parameters[4].GetType().Equals(typeof(string)))
            _attackInfo.targetArea.target = ((EvriViaUnit.TargetAreaInfo.Target)System.Enum.Parse(typeof(EvriViaUnit.TargetAreaInfo.Target), parameters[4].ToString()));
        else
            _attackInfo.targetArea.target = (EvriViaUnit.TargetAreaInfo.Target)(int)TriggerUtility.ObjectToFloat(parameters[4]);

        if (parameters[5].GetType().Equals(typeof(string)))
            _attackInfo.targetArea.area = ((EvriViaUnit.TargetAreaInfo.Area)System.Enum.Parse(typeof(EvriViaUnit.TargetAreaInfo.Area), parameters[5].ToString()));
        else
            _attackInfo.targetArea.area = (EvriViaUnit.TargetAreaInfo.Area)(int)TriggerUtility.ObjectToFloat(parameters[5]);

        _attackInfo.targetArea.sizeValue1 = TriggerUtility.ObjectToFloat(parameters[6]);
        _attackInfo.targetArea.sizeValue2 = TriggerUtility.ObjectToFloat(parameters[7]);
    }

    public void SetSkillAttackInfo(List<object> parameters)
    {
        SetSkillAttackInfo(parameters.ToArray());
    }

    /// <summary>
    /// Lists the values in the setter's order for the first eight entries; the ninth entry is
    /// totalDamage.
    /// </summary>
    public List<object> GetSkillAttackInfo()
    {
        return new List<object>()
        {
            _attackInfo.damage, _attackInfo.attackType,
            _attackInfo.elementType, _attackInfo.targetArea.party,
            _attackInfo.targetArea.target, _attackInfo.targetArea.area, 
            _attackInfo.targetArea.sizeValue1, _attackInfo.targetArea.sizeValue2,
            _attackInfo.totalDamage
        };
    }


    /// <summary>
    /// Only one event trigger is kept, so a later event trigger replaces an earlier one; conditions
    /// and actions accumulate in their lists.
    /// </summary>
    public SkillTriggerData skillEventData;

    public List<SkillTriggerData> skillConditionData;

    public List<SkillTriggerData> skillActionData;

    /// <summary>
    /// Outside the editor, some method names also feed the skill's own stats from parameters[0]
    /// before the trigger is stored; with isEditor true the trigger is only recorded. The bucket
    /// comes from className by case-insensitive substring. Anything containing "event" goes to the
    /// event slot, otherwise "condition" goes to the condition list, and everything else goes to
    /// the action list. So a name like "EventCondition" counts as an event.
    /// </summary>
    public void SetTriggerData(string className, string methodName, List<object> parameters, bool isEditor = false)
    {
        object[] functionParam = null;

        if (isEditor == false)
        {
            if (methodName.Equals("AddCooldownTime"))
            {
                _SetCooldown(parameters[0]);
            }
            else if (methodName.Equals("SkillButtonPressed"))
            {
                // A SkillButtonPressed trigger marks the skill as active; this method never sets
                // the flag back to false.
                isActiveSkill = true;
            }
            else if (methodName.Equals("CheckCost"))
            {
                _SetCost(parameters[0]);
            }
            else if (methodName.Equals("PlayVFX"))
            {
                _SetVFX(parameters[0].ToString());
            }
            else if (methodName.Equals("PlaySFX"))
            {
                _SetSFX(parameters[0].ToString());
            }
            else if (methodName.Equals("CheckLifeTime") || methodName.Equals("CheckBattleStartTime"))
            {
                // The waiting-time range can come from either of two methods, and whichever is
                // recorded last wins.
                _SetWaitingTime(parameters[0].ToString());
            }
            else if (methodName.Equals("CheckBossPhase"))
            {
                _SetSkillPhases(parameters[0]);
            }
            else if(methodName.Equals("CheckSkillId"))
            {
                _SetLinkedSkillId(parameters[0]);
            }
            else if (methodName.Equals("StopMotion"))
            {
                _SetStopTime(parameters[0]);
            }
            else if (methodName.Equals("PercentDamage"))
            {
                Debug.Log(string.Empty);
            }
        }

        if (parameters != null)
        {
            // Copies the list into a new array, so later changes to the caller's list do not reach
            // the stored trigger; null parameters leave the trigger with a null array.
            functionParam = new object[parameters.Count];

            for (int i = 0; i < parameters.Count; i++)
                functionParam[i] = parameters[i];
        }

        SkillTriggerData tempTriggerData = new SkillTriggerData(className, methodName, functionParam);

        if (className.ToString().ToUpper().Contains("event".ToUpper()))
        {
            skillEventData = tempTriggerData;
        }
        else if (className.ToString().ToUpper().Contains("condition".ToUpper()))
        {
            skillConditionData.Add(tempTriggerData);
        }
        else
        {
            skillActionData.Add(tempTriggerData);
        }
    }

    /// <summary>
    /// Accepts two shapes for the loaded value. One is a single trigger as [methodName,
    /// parameterList], detected by a string first element; the other is a list of such pairs. The
    /// key becomes the className and so decides the bucket. Null or empty input, or a null first
    /// element, records nothing.
    /// </summary>
    public void SetTriggerData(string key, object triggers, bool isEditor = false)
    {
        if (triggers != null)
        {
            List<object> parameters = (List<object>)triggers;

            if (parameters.Count > 0 && parameters[0] != null)
            {
                if (parameters[0].GetType() == typeof(string))
                {
                    SetTriggerData(key, parameters[0].ToString(), (List<object>)parameters[1]);
                }
                else if (parameters[0].GetType() == typeof(List<object>))
                {
                    foreach (List<object> trigger in (List<object>)triggers)
                    {
                        SetTriggerData(key, trigger[0].ToString(), (List<object>)trigger[1], isEditor);
                    }
                }
            }
        }
    }

    public TriggerData GetEventTriggerData(int level)
    {
        return skillEventData.GetTriggerData(level, _maxLevel);
    }

    /// <summary>
    /// Builds fresh TriggerData for the given level from the stored parameters on every call;
    /// nothing is cached, so one skill can serve different levels.
    /// </summary>
    public List<TriggerData> GetConditionTriggerData(int level)
    {
        List<TriggerData> tempConditionData = new List<TriggerData>();

        foreach (SkillTriggerData ste in skillConditionData)
        {
            tempConditionData.Add(ste.GetTriggerData(level, _maxLevel));
        }

        return tempConditionData;
    }

    public List<TriggerData> GetActionTriggerData(int level)
    {
        List<TriggerData> tempActionData = new List<TriggerData>();

        foreach (SkillTriggerData ste in skillActionData)
        {
            tempActionData.Add(ste.GetTriggerData(level, _maxLevel));
        }

        return tempActionData;
    }

    /// <summary>
    /// Keys name, name2, explanation, explanation2, iconName, hitEffect, id, maxLevel, damage,
    /// attackInfo, event, condition and action are read without a presence check, so a missing one
    /// throws. The keys dialog, dialog2, subskillid, aggro and movable are optional, and so is
    /// trueDamage. For the text fields, an empty value keeps the constructor default.
    /// </summary>
    public static EvriViaSkill ParseData(Dictionary<string, object> skill)
    {
        EvriViaSkill tempSkill = new EvriViaSkill();

        if (!string.IsNullOrEmpty(skill["name"].ToString()))
            tempSkill.name = skill["name"].ToString();
        if (!string.IsNullOrEmpty(skill["name2"].ToString()))
            tempSkill.name2 = skill["name2"].ToString();
        if (!string.IsNullOrEmpty(skill["explanation"].ToString()))
            tempSkill.explanation = skill["explanation"].ToString();
        if (!string.IsNullOrEmpty(skill["explanation2"].ToString()))
            tempSkill.explanation2 = skill["explanation2"].ToString();
        if (!string.IsNullOrEmpty(skill["iconName"].ToString()))
            tempSkill.iconName = skill["iconName"].ToString();
        if (skill.ContainsKey("dialog"))
        {
            if (!string.IsNullOrEmpty(skill["dialog"].ToString()))
                tempSkill.dialog = skill["dialog"].ToString();
            else
                tempSkill.dialog = string.Empty;
        }
        if (skill.ContainsKey("dialog2"))
        {
            if (!string.IsNullOrEmpty(skill["dialog2"].ToString()))
                tempSkill.dialog2 = skill["dialog2"].ToString();
            else
                tempSkill.dialog2 = string.Empty;
        }

        if (skill.ContainsKey("subskillid"))
        {
            if (!string.IsNullOrEmpty(skill["subskillid"].ToString()))
                tempSkill.subSkillId = int.Parse(skill["subskillid"].ToString());
            else
                tempSkill.subSkillId = 0;
        }

        if (skill.ContainsKey("aggro"))
        {
            if (!string.IsNullOrEmpty(skill["aggro"].ToString()))
                tempSkill.aggro = System.Convert.ToSingle(skill["aggro"], CultureInfo.InvariantCulture);
            else
                tempSkill.aggro = 0f;
        }

        if (skill.ContainsKey("movable"))
        {
            if (!string.IsNullOrEmpty(skill["movable"].ToString()))
                tempSkill.movable = System.Convert.ToSingle(skill["movable"], CultureInfo.InvariantCulture);
            else
                tempSkill.movable = 0f;
        }

        if (!string.IsNullOrEmpty(skill["hitEffect"].ToString()))
            tempSkill.hitEffect = skill["hitEffect"].ToString();

        // Both id and maxLevel use int.Parse, which throws on text that is not an integer.
        tempSkill.id = int.Parse(skill["id"].ToString());
        tempSkill.maxLevel = int.Parse(skill["maxLevel"].ToString());

        List<object> parameters = (List<object>)skill["damage"];
        tempSkill.damage = new string[2] { parameters[0].ToString(), parameters[1].ToString() };

        if (skill.ContainsKey("trueDamage"))
        {
            List<object> trueParameters = (List<object>)skill["trueDamage"];
            tempSkill.trueDamage = new string[2] { trueParameters[0].ToString(), trueParameters[1].ToString() };
        }

        tempSkill.SetSkillAttackInfo((List<object>)skill["attackInfo"]);

        if (tempSkill.id == 950174)
            Debug.Log(string.Empty);

        // Triggers are parsed last. The key passed here routes each group to its bucket in
        // SetTriggerData, and isEditor stays false, so stats are extracted as each trigger is
        // stored.
        tempSkill.SetTriggerData("event", skill["event"]);
        tempSkill.SetTriggerData("condition", skill["condition"]);
        tempSkill.SetTriggerData("action", skill["action"]);

        return tempSkill;
    }

    /// <summary>
    /// Creates the condition and action lists; the constructor calls this so SetTriggerData can add
    /// to them.
    /// </summary>
    private void Init()
    {
        skillActionData = new List<SkillTriggerData>();
        skillActionData.Clear();

        skillConditionData = new List<SkillTriggerData>();
        skillConditionData.Clear();
    }

    /// <summary>
    /// Accepts any object whose text is an integer, clamps it to 1..maxLevel and formats the
    /// explanation; any other input returns a fixed message string instead.
    /// </summary>
    public string GetSkillExplanation(object level)
    {
        int skillLevel = 0;

        if(int.TryParse(level.ToString(), out skillLevel))
        {
            skillLevel = Mathf.Clamp(skillLevel, 1, _maxLevel);

            return GetSkillExplanation(skillLevel);
        }

        return "올바르지 않은 레벨 변수 입니다.";
    }

    /// <summary>
    /// Each '{' moves the start mark, and each '}' copies from the latest '{' through the '}',
    /// braces included; so "Heals {10~30} HP" yields the token "{10~30}". Every token is then
    /// replaced throughout the text by its value for the level. A repeated token is replaced on the
    /// first pass, and the second pass finds nothing. Finally the short tags [y], [r], [b] and [g]
    /// are expanded to full colour tags.
    /// </summary>
    public string GetSkillExplanation(int level)
    {
        level = Mathf.Clamp(level, 1, _maxLevel);

        string returnExplanation = string.Copy(GetExplanation());

        int leftIndex = 0;
        List<string> headers = new List<string>();

        for (int i = 0; i < returnExplanation.Length; i++)
        {
            if (returnExplanation[i].Equals('{'))
            {
                leftIndex = i;
            }
            else if (returnExplanation[i].Equals('}'))
            {
                headers.Add(_CopyToString(returnExplanation, leftIndex, i));
            }
        }

        foreach (string s in headers)
        {
            returnExplanation = returnExplanation.Replace(s, _SplitRangeValue(s, level));
        }

        returnExplanation = returnExplanation.Replace("[y]", "[30EE2CFF]");
        returnExplanation = returnExplanation.Replace("[r]", "[FF0000FF]");
        returnExplanation = returnExplanation.Replace("[b]", "[00DFFFFF]");
        returnExplanation = returnExplanation.Replace("[g]", "[00FF00FF]");

        return returnExplanation;
    }

    /// <summary>
    /// Strips the braces, then resolves a "min~max" token for the level through
    /// CalculateCurrentLevelValue; a single number is used as is. A value with a non-zero first
    /// decimal digit prints with one decimal, otherwise as a whole number. For 12.5, 125 % 10 = 5
    /// gives "12.5"; for 3, 30 % 10 = 0 gives "3". A single token that is not a number becomes
    /// "(Undefined_Value)".
    /// </summary>
    private string _SplitRangeValue(string original, int level)
    {
        level = Mathf.Clamp(level, 1, _maxLevel);

        original = original.Replace("{", string.Empty);
        original = original.Replace("}", string.Empty);

        if (original.Contains("~"))
        {
            string[] splitedValues = original.Split(new char[] { '~' });

            float minValue = TriggerUtility.ObjectToFloat(splitedValues[0]);
            float maxValue = TriggerUtility.ObjectToFloat(splitedValues[1]);

            float splitedValue = TriggerUtility.CalculateCurrentLevelValue(minValue, maxValue, level, _maxLevel);

            if (splitedValue * 10f % 10f > 0f)
                return string.Format("{0:F1}", splitedValue);
            else
                return string.Format("{0:F0}", splitedValue);
        }
        else
        {
            float devidedValue = 0f;

            if (float.TryParse(original, NumberStyles.Float, CultureInfo.InvariantCulture, out devidedValue))
            {
                if (devidedValue * 10f % 10f > 0f)
                    return string.Format("{0:F1}", devidedValue);
                else
                    return string.Format("{0:F0}", devidedValue);
            }
            else
                return "(Undefined_Value)";
        }
    }

    /// <summary>
    /// Copies the inclusive range from start to end, so start 5 and end 11 give 7 characters.
    /// </summary>
    private string _CopyToString(string original, int start, int end)
    {
        int length = end + 1 - start;

        char[] tempChar = new char[length];
        original.CopyTo(start, tempChar, 0, length);

        return new string(tempChar);
    }

    /// <summary>
    /// Maps the attack info's element to its icon name; an element not listed in the switch returns
    /// an empty string.
    /// </summary>
    public string GetAttributeIconName()
    {
        string attributeIconName = string.Empty;

        switch (attackInfo.elementType)
        {
            case CytaTec.ElementType.Fire:
                attributeIconName = "Ui_Nb_Elemental_01";
                break;
            case CytaTec.ElementType.Water:
                attributeIconName = "Ui_Nb_Elemental_02";
                break;
            case CytaTec.ElementType.Earth:
                attributeIconName = "Ui_Nb_Elemental_04";
                break;
            case CytaTec.ElementType.Light:
                attributeIconName = "Ui_Nb_Elemental_05";
                break;
            case CytaTec.ElementType.Dark:
                attributeIconName = "Ui_Nb_Elemental_06";
                break;
            case CytaTec.ElementType.None:
                attributeIconName = "Ui_Nb_Elemental_03";
                break;
        }

        return attributeIconName;
    }
}
