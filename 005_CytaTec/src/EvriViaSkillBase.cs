/*
 * Runs one unit skill as a per-frame trigger pipeline. Update first drains a start cooldown, then
 * lets an event fire the skill, checks conditions, and runs the action functions until all report
 * done. It then counts down the cooldown, and Reset clears the state for the next use. An event
 * can come from EventOccured (external or from auto play in _CheckAuto), from ButtonPressed
 * (player), or from polling for passive skills. The latched flags _onEvent, _onCondition,
 * _onAction, _actionFinish, _running and _isCooldown carry progress between frames, and Reset and
 * ConditionCheckFailed are the only places that clear them together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

public class EvriViaSkillBase : TriggerBase
{
    public enum EventTriggerType
    {
        Passive = 0,
        Active = 1,
        Common = 2,
    }

    private EvriViaUnit _unit;
    public EvriViaBattleUIUnitSkillSlot _button;
    public EvriViaUnit target;

    public static readonly Vector3 defaultPosition = new Vector3(0, -100f, 0);

    public EvriViaUnit unit { get { return _unit; } }
    /// <summary>
    /// Resolves the slot lazily by skill id once the unit has a slot, then caches it; until then
    /// this stays null and every button call in the class is skipped.
    /// </summary>
    public EvriViaBattleUIUnitSkillSlot button {
        get {
            if (_button == null && unit != null && unit.GetSlot() != null)
            {
                _button = unit.GetSkillSlot(id);
            }
            return _button;        }
    }
    
    public string skillName { get; private set; }
    public string skillIcon { get; private set; }
    public string dialog { get; private set; }
    public string burstEffect { get; private set; }
    public int id { get; private set; }
    public int linkedSkill { get; set; }
    /// <summary>
    /// Adds the unit's level increment to the data level, e.g. data level 3 with an increment of 1
    /// reports 4.
    /// </summary>
    public int level { get { return _level + (_unit == null ? 0 : _unit.GetSkillLevelIncrement()); } }
    public int maxLevel { get; private set; }
    /// <summary>
    /// Scales the raw value by the unit's CDR stat only when it is positive and a unit exists, e.g.
    /// 10 s with CDR 0.2 gives 8 s; the setter stores the raw value.
    /// </summary>
    public float startCooldown
    {
        get
        {
            if (_startCooldown > 0 && unit != null)
            {
                return _startCooldown * (1f - (float)unit.statInfo[CytaTec.StatType.CDR]);
            }
            return _startCooldown;
        }
        private set { _startCooldown = value; }
    }
    public float cooldown {
        get
        {
            if (_cooldown > 0 && unit != null)
            {
                return _cooldown * (1f - (float)unit.statInfo[CytaTec.StatType.CDR]);
            }
            return _cooldown;
        }
        private set { _cooldown = value; }
    }
    public float remainCooldownTime { get; private set; }

    public float moveSpeed { get; private set; }
    /// <summary>
    /// Counts down in _UpdateStartCooldown; it is seeded in _Init before _unit is assigned, so it
    /// starts from the unscaled start cooldown.
    /// </summary>
    public float reaminStartCooldownTime { get; private set; }

    public int[] phase;
    public Vector3 v3Buffer = Vector3.zero;
    public bool hidePortrait = true;
    private int _level = 1;
    private float _startCooldown;
    private float _cooldown;

    /// <summary>
    /// Starts true, so Update spends its first frames only on the start cooldown.
    /// </summary>
    private bool _isStartCooldown = true;
    private bool _isCooldown;
    private bool _isButton;

    public bool isDeadEvent;
    public bool isActiveSkill { get; private set; }
    public bool isPassiveSkill { get; private set; }
    public bool isStopped { get; private set; }
    public bool isPaused { get; private set; }

    public Vector3 position { get; private set; }
   
    private bool _onEvent;
    public bool onEvent { get { return _onEvent; } }
    public float stopTime;
    public bool zoom;

    public bool onAuto { get; private set; }


    private bool _onCondition;
    private bool _onAction;
    private bool _actionFinish;

    public bool isLocked;
    public bool isEnable { get; private set; }
    private bool _otherSide;
    private bool _running;
    private bool _globalCooldown;
    private bool _isBoss;
    private bool _ignoreTImeScale;
    private bool _isArenaMode;

    private EventTriggerType _type;

    /// <summary>
    /// Per-use scratch values for the trigger functions; Reset replaces the dictionary whenever it
    /// holds anything.
    /// </summary>
    private Dictionary<string, object> _dynamicVariables = new Dictionary<string, object>();
    
    // 해당 스킬의 세부 분석 정보
    private EvriViaUnit.SkillAttackInfo _baseAttackInfo = new EvriViaUnit.SkillAttackInfo();
    public EvriViaUnit.SkillAttackInfo baseAttackInfo     { get { return _baseAttackInfo; } }
    public EvriViaUnit.TargetAreaInfo targetAreaInfo      { get { return _baseAttackInfo.targetArea; } }

    // arena mode tool tip
    private string _skillExplanation;
    private Texture _skillIcon;

    public Action onEndSkill = null;

    /// <summary>
    /// The given attack info replaces the default instance only after _Init has run.
    /// </summary>
    public EvriViaSkillBase(SkillTriggerDataSet data, EvriViaUnit.SkillAttackInfo attackInfo, string effect = null) : base(null)
    {
        _Init(data);
        _baseAttackInfo = attackInfo;
        burstEffect = effect;
    }

    private EvriViaUIToolTip _toolTip { get { return EvriViaController.sharedInstance.battleUIManager.skillToolTip; } }

    private void _Init(SkillTriggerDataSet data)
    {
        skillName = data.name;
        dialog = data.dialog;
        // An empty dialog or a single space falls back to the skill name, unless the name contains
        // "@", in which case dialog stays null and ShowSpeech has nothing default to say.
        if (string.IsNullOrEmpty(data.dialog) || dialog.Equals(" "))
        {
            if (!skillName.Contains("@")) dialog = skillName;
            else dialog = null;
        }
        id = data.id;
        _level = data.level;
        maxLevel = data.maxLevel;
        skillIcon = data.icon;
        cooldown = data.cooldown;
        moveSpeed = data.movable;
        startCooldown = data.waitingTime;
        phase = data.skillPhases;
        isActiveSkill = data.isActiveSkill;
        // Every skill starts as passive here; SetSkillType or SetRepeat can change this later.
        isPassiveSkill = true;
        reaminStartCooldownTime = startCooldown;
        _isButton = false;
        _isCooldown = false;
        isDeadEvent = false;
        _ignoreTImeScale = false;
        _onEvent = false;
        _onCondition = false;
        _onAction = false;
        _actionFinish = false;
        _running = false;
        _globalCooldown = false;
        isLocked = false;
        hidePortrait = true;
        zoom = false;
        // Only arena mode preloads the explanation text and icon texture that _StartSkill shows in
        // the tooltip.
        _isArenaMode = EvriViaController.sharedInstance.gameMode == GameMode.Arena;
        if (_isArenaMode)
        {
            EvriViaSkill skill = Global.skillTriggerData[id];
            _skillExplanation = skill.GetSkillExplanation(_level);
            _skillIcon = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skillIcon).texture;
        }
        _unit = EvriViaController.sharedInstance.GetUnit(data.characterIdx);
        if (_unit != null) _otherSide = _unit.IsOtherParty();
        _dynamicVariables = new Dictionary<string, object>();

        // A skill whose data.characterIdx does not resolve to a unit is not treated as a boss
        // skill.
        _isBoss = unit != null && (unit.npcType == CytaTec.NPCType.Boss || unit.npcType == CytaTec.NPCType.Raid);

        Init(data);

        // Each event function is run once with a delta of 0 right after initialisation.
        foreach (var it in _eventFunctions) it.Run(0);

        if (isActiveSkill)
        {
            foreach (TriggerFunction it in _conditionFunctions)
            {
                // A CheckDeathCount condition ties the skill's enabled state to hero deaths: it is
                // disabled at the next round start and afterwards re-enabled on each death or
                // regen only while heroDeadCount is above zero, and only if param[0] parses as
                // true.
                if (it.fuction.Method.Name.Equals("CheckDeathCount"))
                {
                    EvriViaController.sharedInstance.onRoundStart += _OnRoundStart;

                    bool myParty = bool.Parse(it.param[0].ToString());
                    hidePortrait = false;

                    EvriViaController.sharedInstance.onUnitDead += (to, from) => {
                        if (myParty)
                            SetActive(EvriViaController.sharedInstance.playManager.heroDeadCount > 0);
                    };

                    EvriViaController.sharedInstance.onUnitRegen += (regenUnit) => {
                        if (myParty)
                            SetActive(EvriViaController.sharedInstance.playManager.heroDeadCount > 0);
                    };
                }
            }
        }
        // Enabled unconditionally at the end, even for death-count skills, until one of the
        // subscribed events changes it.
        SetActive(true);
    }

    /// <summary>
    /// Unsubscribes itself, so only the first round start after construction disables the skill.
    /// </summary>
    private void _OnRoundStart(int currentRound)
    {
        SetActive(false);
        EvriViaController.sharedInstance.onRoundStart -= _OnRoundStart;
    }

    /// <summary>
    /// Per frame: stopped, paused or unit-less skills do nothing; the start cooldown consumes the
    /// frame; a dead unit cancels its pending event unless the skill runs on death.
    /// </summary>
    public void Update(float dt, float partyCoolDown, float unscaledDeltaTime)
    {
        if (isStopped || isPaused || unit == null)
            return;
        
        if (_isStartCooldown)
        {
            _UpdateStartCooldown(dt);
            return;
        }

        if (!unit.isAlive && !isDeadEvent)
        {
            if (_onEvent) Reset();
            return;
        }

        if (_type == EventTriggerType.Passive && !_onEvent)
            _onEvent = _IsEventOccured(0);
                
        // While a party cooldown is active and no event is pending, the global-cooldown flag is
        // set, which also makes _IsConditionSatisfied fail; an action already underway falls
        // through so the cooldown still updates.
        if (partyCoolDown >= 0 && !_onEvent)
        {
            _globalCooldown = true;
            if (!_onAction) return;
        }
        else
        {
            _globalCooldown = false;
            _CheckAuto();
        }

        if (_onEvent)
        {
            if (_IsConditionSatisfied(0))
            {
                // The action advances with unscaled time when SetIgnoreTimeScale(true) was called,
                // so it keeps running while the game time scale is changed.
                if (CanUsingSkill())
                    _RunAction(_ignoreTImeScale ? unscaledDeltaTime : dt);
            }
            else if (onAuto) ConditionCheckFailed();
        }

        _UpdateCooldown(dt);
    }

    public void EventOccured()
    {
        EventOccured(defaultPosition, null);
    }
    public void EventOccured(EvriViaUnit.SkillTargetBufferInfo targetBuffer, int linkedSkillId = 0)
    {
        EventOccured(targetBuffer.position, targetBuffer.target, linkedSkillId);
    }
    /// <summary>
    /// Records the target and raises the event only if the skill is enabled; usability is checked
    /// later by Update through CanUsingSkill.
    /// </summary>
    public void EventOccured(Vector3 position, EvriViaUnit target, int linkedSkillId = 0)
    {
        linkedSkill = linkedSkillId;
        this.position = position;
        this.target = target;
        _onEvent = isEnable;
    }
    public bool ButtonPressed(EvriViaUnit.SkillTargetBufferInfo targetBuffer, bool critical = false)
    {
        return ButtonPressed(targetBuffer.position, targetBuffer.target, critical);
    }
    /// <summary>
    /// Accepted only when no event is pending, the skill is usable and enabled, and the unit
    /// reports no current skill for the true query; it clears onAuto and returns whether the press
    /// was taken.
    /// </summary>
    public bool ButtonPressed(Vector3 position, EvriViaUnit target, bool critical = false)
    {
        if(!_onEvent)
        {
            _onEvent = CanUsingSkill() && isEnable & unit.GetCurrentSkillID(true) == 0;
            if (_onEvent)
            {
                this.position = position;
                this.target = target;
                onAuto = false;
            }
            return _onEvent;
        }
        return false;
    }
        
    /// <summary>
    /// Active also switches on the button slot; Common clears both flags, so _StartSkill drives the
    /// unit only for other-side skills.
    /// </summary>
    public void SetSkillType(EventTriggerType type = EventTriggerType.Common)
    {
        _type = type;
        switch (type)
        {
            case EventTriggerType.Active:
                isActiveSkill = true;
                isPassiveSkill = false;
                if (button != null) button.SetActive(true);
                break;
            case EventTriggerType.Passive:
                isActiveSkill = false;
                isPassiveSkill = true;
                break;
            case EventTriggerType.Common:
                isActiveSkill = false;
                isPassiveSkill = false;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only shortens a running cooldown; reaching zero calls Reset at once, which also ends a
    /// running skill through ConditionCheckFailed.
    /// </summary>
    public void ReduceCooldown(float sec)
    {
        if (_isCooldown) {
            remainCooldownTime -= sec;
            if (remainCooldownTime <= 0)
            {
                Reset();
            }
        }
    }
    
    /// <summary>
    /// Event functions marked runOnce keep their state, so one-shot events do not fire again after
    /// a reset.
    /// </summary>
    public void Reset()
    {
        if (_dynamicVariables != null && _dynamicVariables.Count > 0)
        {
            _dynamicVariables = new Dictionary<string, object>();
        }

        zoom = false;
        _dialogBuffer = null;
        _isCooldown = false;
        onAuto = false;
        remainCooldownTime = 0;
        // remainCooldownTime is 0 here, so a boss skill reports its full cooldown to the battle
        // UI.
        AddCoolTimeAddon(remainCooldownTime);
        if (button != null) button.SetCooldown(remainCooldownTime);
        foreach (var it in _eventFunctions)
        {
            if (!it.runOnce) it.Reset();
        }
        ConditionCheckFailed();
    }

    public void Cancel()
    {
        ConditionCheckFailed();
    }
    /// <summary>
    /// Ends a running skill before clearing the flags; condition and action functions are reset,
    /// but event functions are not.
    /// </summary>
    public void ConditionCheckFailed()
    {
        if (_running)
        {
            _EndSkill();
            _running = false;
        }
        _onEvent = false;
        _onCondition = false;
        _onAction = false;
        _actionFinish = false;
        _ignoreTImeScale = false;
        foreach (var it in _conditionFunctions) it.Reset();
        foreach (var it in _actionFunctions) it.Reset();
        position = defaultPosition;
        target = null;
    }

    /// <summary>
    /// Marks the action finished so _RunAction stops running functions; _UpdateCooldown can then
    /// reset once the cooldown allows.
    /// </summary>
    public void StopAllAction()
    {
        if (_onAction && !_actionFinish)
        {
            EndSkill();
            _actionFinish = true;
            foreach (var it in _actionFunctions) it.Reset();
        }
    }

    /// <summary>
    /// _running guards against starting twice; a cooldown already at zero is cleared first so a
    /// fresh one starts below.
    /// </summary>
    private void _StartSkill()
    {
        if (_running) return;
        
        if (_isCooldown && remainCooldownTime <= 0)
        {
            remainCooldownTime = 0;
            _isCooldown = false;
        }
        if (_otherSide && !isPassiveSkill || isActiveSkill)
        {
            // For a skill whose linkedSkill is 0, this requires GetCurrentSkillID(false) to return
            // 0.
            if (unit.GetCurrentSkillID(false) == linkedSkill)
            {
                _running = true;
                // A linked skill starts the unit's skill only when the true query returns 0; the
                // target is set in either case.
                if ((unit.GetCurrentSkillID(true) == 0 && linkedSkill > 0) || linkedSkill == 0)
                    unit.StartSkill(id, moveSpeed);
                unit.SetSkillTarget(position, target);
                if (isActiveSkill && !_otherSide && button == null)
                    SetSkillType(EventTriggerType.Active);
                if (button != null)
                    button.StartSkill(stopTime);
                else if (_isArenaMode && isActiveSkill)
                {
                    EvriViaController.sharedInstance.playManager.CutIn(unit, this, stopTime);
                    _toolTip.ShowSkillToolTip(skillName, cooldown, _skillExplanation, _skillIcon, null, null, new Vector3(520f, 0f, 0f));
                    _toolTip.Show();
                    _toolTip.SetTimer(2);
                }

                EvriViaController.sharedInstance.triggerManager.StartSkill(!_otherSide);
            }
        }
        // The cooldown starts on every start, even when the unit branch above was skipped, using
        // the CDR-scaled value.
        if (!_isCooldown)
        {
            _isCooldown = true;
            remainCooldownTime = cooldown;
            if (button != null)
                button.SetCooldown(cooldown);
        }
    }
    
    /// <summary>
    /// Camera zoom is restored first. A skill that never reached the running state resets at once
    /// when its raw cooldown is zero.
    /// </summary>
    private void _EndSkill()
    {
        if (zoom)
        {
            EvriViaController.sharedInstance.gameDirector.cameraMove.Zoom(1f);
            zoom = false;
        }
        if (!_running)
        {
            if (_cooldown == 0) Reset();
            return;
        }
        if (_otherSide && !isPassiveSkill || isActiveSkill)
        {
            // Ends the unit's skill only if it is still this skill; onEndSkill fires once and is
            // then cleared.
            if (unit.GetCurrentSkillID(false) == id)
            {
                if (onEndSkill != null)
                {
                    onEndSkill();
                    onEndSkill = null;
                }
               
                // _running is always true at this point, so active skills pass 1 and others 0.
                unit.EndSkill(isActiveSkill && _running ? 1f : 0f);
                _running = false;
                if (button != null) button.EndSkill();
                // A non-positive raw cooldown sets isStopped, which makes Update return at once
                // from then on.
                if (_cooldown > 0 && remainCooldownTime <= 0) Reset();
                else if (_cooldown <= 0) isStopped = true;
            }
        }
        _ignoreTImeScale = false;
    }

    public void EndSkill()
    {
        _EndSkill();
    }

    /// <summary>
    /// Usable when the unit's current skill is the linked one or this one while in battle and the
    /// unit can use skills, or when the unit is dead and the skill runs on death.
    /// </summary>
    public bool CanUsingSkill()
    {
        if (unit.GetCurrentSkillID(false) == linkedSkill || unit.GetCurrentSkillID(false) == id)
        {
            if (EvriViaController.sharedInstance.playManager.inBattle && unit.canUseSkill) return true;
        }
        if (!unit.isAlive && isDeadEvent)
            return true;
        return false;
    }

    public bool CheckCurrentSkill()
    {
        return unit.GetCurrentSkillID(false) == id || (isPassiveSkill && unit.GetCurrentSkillID(false) == 0);
    }

    /// <summary>
    /// Reports only for boss or raid units and names without "@"; a time of 0 or less falls back to
    /// the scaled cooldown.
    /// </summary>
    public void AddCoolTimeAddon(float time = 0)
    {
        if (_isBoss && !skillName.Contains("@"))
        {
            EvriViaController.sharedInstance.battleUIManager.NewSkill(skillIcon, skillName, time > 0 ? time : cooldown);
        }
    }

    /// <summary>
    /// Holds the last line spoken; Reset clears it.
    /// </summary>
    private string _dialogBuffer;
    public void ShowSpeech(string text = null)
    {
        if (_dialogBuffer != null)
        {
            // Repeats of the last text are skipped; once the default dialog has been shown, every
            // later call returns until Reset.
            if (_dialogBuffer.Equals(text) || _dialogBuffer.Equals(dialog)) return;
        }
        if (string.IsNullOrEmpty(text))
        {
            if (string.IsNullOrEmpty(dialog)) return;
            text = dialog;
        }

        _unit.ShowSpeech(text);
        _dialogBuffer = text;
    }

    /// <summary>
    /// A repeating trigger is treated as passive and a non-repeating one is not.
    /// </summary>
    public override void SetRepeat(bool repeat = true)
    {
        base.SetRepeat(repeat);
        isPassiveSkill = repeat;
    }

    /// <summary>
    /// Stores the raw object but returns the value read back through GetDynamicVariable, so it
    /// round-trips through its string form, e.g. storing 5 and asking for float gives 5f.
    /// </summary>
    public T SetDynamicVariable<T>(string key, object value)
    {
        if (_dynamicVariables.ContainsKey(key))
            _dynamicVariables[key] = value;
        else
            _dynamicVariables.Add(key, value);
        return GetDynamicVariable<T>(key);
    }

    /// <summary>
    /// A missing key, null value, or string the converter rejects yields default(T), e.g. "abc"
    /// read as int gives 0.
    /// </summary>
    public T GetDynamicVariable<T>(string key)
    {
        T returnValue = default(T);
        if (_dynamicVariables.ContainsKey(key) && _dynamicVariables[key] != null)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            var strVal = _dynamicVariables[key].ToString();
            if (converter != null && converter.IsValid(strVal))
                returnValue = (T)converter.ConvertFromString(strVal);
        }
        return returnValue;
    }

    public void SetIgnoreTimeScale(bool ignore)
    {
        _ignoreTImeScale = ignore;
    }

    /// <summary>
    /// Also sets whether the button slot is usable.
    /// </summary>
    public void SetActive(bool active)
    {
        isEnable = active;
        if (button != null)
            button.SetUsable(active);
    }

    /// <summary>
    /// Recomputed only while no event is pending and the skill is usable; it starts from isEnable,
    /// and because &amp;= still evaluates its right side, every unfinished event function runs each
    /// check even after one fails.
    /// </summary>
    private bool _IsEventOccured(float dt)
    {
        if (!_onEvent && CanUsingSkill())
        {
            _onEvent = isEnable;
            foreach (TriggerFunction it in _eventFunctions)
            {
                if (!it.isDone)
                    _onEvent &= it.Run(dt);
            }
        }
        return _onEvent;
    }
        
    /// <summary>
    /// Latches once true until ConditionCheckFailed; a false result is recomputed next frame. The
    /// global cooldown vetoes an otherwise satisfied condition.
    /// </summary>
    private bool _IsConditionSatisfied(float dt)
    {
        if (!_onCondition)
        {
            _onCondition = true;
            foreach (TriggerFunction it in _conditionFunctions)
            {
                if (!it.isDone)
                    _onCondition &= it.Run(dt);
            }
            _onCondition &= !_globalCooldown;
        }
        return _onCondition;
    }

    /// <summary>
    /// The first call starts the skill. Each later frame runs the unfinished action functions,
    /// finishing only when all report true, and then ends the skill; once finished it returns true
    /// without running anything.
    /// </summary>
    private bool _RunAction(float dt)
    {
        if (!_actionFinish)
        {
            if (!_onAction) _StartSkill();
            _onAction = true;
            _actionFinish = true;
            foreach (TriggerFunction it in _actionFunctions)
            {
                if (!it.isDone)
                {
                    _actionFinish &= it.Run(dt);
                }
            }
            if (_actionFinish)
            {
                _EndSkill();
            }
        }
        return _actionFinish;
    }

    /// <summary>
    /// With a positive raw cooldown, e.g. 8 s and dt 0.016, time drains each frame, but Reset waits
    /// for both zero time and a finished action; a zero cooldown resets as soon as the action
    /// finishes.
    /// </summary>
    private void _UpdateCooldown(float dt)
    {
        if (!_isCooldown) return;
        if (_cooldown > 0)
        {
            remainCooldownTime -= dt;
            if (remainCooldownTime <= 0 && _actionFinish)
                Reset();
            else
            {
                if (button != null) button.SetCooldown(remainCooldownTime);
            }
        }
        else if (_cooldown == 0 && _actionFinish) Reset();
    }

    /// <summary>
    /// The button receives the remaining time and the scaled total; a non-positive start cooldown
    /// ends the phase at once.
    /// </summary>
    private void _UpdateStartCooldown(float dt)
    {
        if (!_isStartCooldown) return;

        if (startCooldown > 0)
        {
            reaminStartCooldownTime -= dt;
            if (reaminStartCooldownTime <= 0)
            {
                _isStartCooldown = false;
                reaminStartCooldownTime = 0;

                if (button != null)
                    button.SetCooldown(0, startCooldown);
            }
            else if( button != null)
                button.SetCooldown(reaminStartCooldownTime, startCooldown);
        }
        else
        {
            _isStartCooldown = false;
            reaminStartCooldownTime = 0;
        }
    }

    /// <summary>
    /// Auto play applies only to active skills with a nonzero raw cooldown that are not locked and
    /// whose cooldown has elapsed.
    /// </summary>
    private void _CheckAuto()
    {
        if (!isActiveSkill || _cooldown == 0 || isLocked) return;
        if (remainCooldownTime > 0) return;
        
        if (_onEvent)
        {
            if (!onAuto && (_isArenaMode || Global.skillAuto)) onAuto = true;
        }
        else
        {
            if (linkedSkill == 0) onAuto = false;
            // Other-side units, arena mode, or global auto with a usable skill fire the event at
            // the default position with no target, but not while the unit's attack animation is
            // playing.
            if (_otherSide || _isArenaMode || (Global.skillAuto && CanUsingSkill()))
            {
                onAuto = true;
                if (!unit.animator.IsPlayingAttackAnimation())
                {
                    EventOccured();
                }
            }
        }
    }
}
