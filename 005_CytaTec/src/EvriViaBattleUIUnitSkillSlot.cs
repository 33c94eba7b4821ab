/*
 * Drives one skill button under a hero portrait: it binds a unit's skill and shows its icon,
 * cooldown fill and seconds label, lock and crowd-control marks, and a long-press tooltip. A tap
 * either toggles an auto-mode lock or starts skill targeting through the play manager. When the
 * controller then reports that control has ended, the skill fires at the chosen spot. The parent
 * unit slot sends it cooldown, global cooldown, crowd-control, death and revive calls. The flags
 * _enable, _isCooldown, _isGlobalCooldown, _dead and _onCC gate one another, so the button only
 * re-enables when no cooldown is running. Set must run first, because many methods dereference
 * skill and unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EvriViaBattleUIUnitSkillSlot : MonoBehaviour
{
    public delegate void SkillButtonEvent(Vector3 position, EvriViaUnit target, bool isCritical = false);

    public UI2DSprite iconSprite;
    public UILabel cooltimeLabel;
    public UISprite cooltimeBack;
    public GameObject objX;
    public GameObject objLock;
    public Animation skillOnEffect;

    public GameObject objDisable;
    public EvriViaBattleUIUnitSlot unitSlot;

    public System.Action onCancel;

    private int _skillId = 0;

    /// <summary>
    /// Cooldown fill fraction from SetCooldown; a value above 0 starts the cooldown state and 0 or
    /// below ends it.
    /// </summary>
    private float _progress = 0f;
    private float _cooldown = 0f;

    /// <summary>
    /// Whether the button is lit and accepting taps; SetActive is its only writer, and isActive
    /// exposes it.
    /// </summary>
    private bool _enable = true;

    /// <summary>
    /// The skill's own cooldown and the shared global cooldown are tracked separately, so ending
    /// one doesn't re-enable the button while the other still runs.
    /// </summary>
    private bool _isCooldown = false;
    private bool _isGlobalCooldown = false;

    private bool _initEvents = false;
    /// <summary>
    /// Set by OnDie; both cooldown setters ignore updates until OnRevive or Set clears it.
    /// </summary>
    private bool _dead = false;

    /// <summary>
    /// Cleared through SetUsable; when false it shows objDisable and blocks both tap casts and
    /// casts fired from _OnEndUnitControl.
    /// </summary>
    private bool _usable = true;
    private bool _hideUI = false;
    /// <summary>
    /// True while crowd control blocks skills; it shows objX and sends taps to the warning path.
    /// </summary>
    private bool _onCC = false;

    private string _explain;
    private string _name;
    private string _cooldownText;

    /// <summary>
    /// True while the button is held down; Update counts _showDelay down and opens the tooltip when
    /// it runs out.
    /// </summary>
    private bool _show = false;
    /// <summary>
    /// Per-slot lock that taps toggle in auto mode; it is kept when auto mode turns off, so
    /// switching auto back on restores it.
    /// </summary>
    private bool _locked = false;

    public EvriViaUnit unit { get; private set; }
    public EvriViaSkillBase skill { get; private set; }

    public EvriViaController gameController { get { return EvriViaController.sharedInstance; } }
    public EvriViaPlayManager gamePlayManager { get { return gameController != null ? gameController.playManager : null; } }
    public EvriViaBattleUIManager gameBattleUIManager { get { return gameController != null ? gameController.battleUIManager : null; } }

    private EvriViaBattleUIManager uiManager;

    private EvriViaUIToolTip _toolTip { get { return EvriViaController.sharedInstance.battleUIManager.skillToolTip; } }

    /// <summary>
    /// Localized seconds suffix, fetched once and reused across Set calls.
    /// </summary>
    private string _sec;
    /// <summary>
    /// Records whether this slot's tap started unit control; _OnEndUnitControl resets it on every
    /// control end.
    /// </summary>
    private bool _beginControl = false;

    /// <summary>
    /// Long-press time in seconds before the tooltip opens; OnPress resets it to 0.5, and OnClick
    /// treats 0 or below as a finished long press rather than a tap.
    /// </summary>
    private float _showDelay = 0.5f;

    /// <summary>
    /// Cached from the controller's game mode in Set; in Arena, press and click do nothing and the
    /// auto-lock event isn't hooked.
    /// </summary>
    private bool _isArenaMode  = false;

    public bool isActive { get { return this._enable; } }
    /// <summary>
    /// Reports either cooldown, since both keep the button disabled.
    /// </summary>
    public bool isCooldown { get { return this._isCooldown || this._isGlobalCooldown; } }

    /// <summary>
    /// Rebinds the slot to a unit and skill and resets every visual and state flag. If the unit is
    /// already bound, it returns at once, even when skillId differs. The object is hidden first,
    /// and SetSkill shows it again only for an active skill, so a passive or missing skill leaves
    /// the slot hidden.
    /// </summary>
    public void Set(EvriViaUnit newUnit, int skillId)
    {
        if (newUnit == this.unit)
        {
            return;
        }

        this.unit = newUnit;
        this._skillId = skillId;
        this._onCC = false;
        
        if (newUnit != null)
        {
            this.skill = EvriViaController.sharedInstance.triggerManager.GetSkill(newUnit.id, skillId);
        }
        if(this.skill != null)
        {
            this.iconSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(this.skill.skillIcon);
        }

        this.gameObject.SetActive(false);
        if(this.cooltimeLabel != null)
        {
            this.cooltimeLabel.gameObject.SetActive(false);
        }
        if(this.cooltimeBack != null)
        {
            this.cooltimeBack.gameObject.SetActive(false);
        }
        if(this.objX != null)
        {
            this.objX.SetActive(false); 
        }
        if(this.objLock != null)
        {
            this.objLock.SetActive(false); 
        }
        this._isCooldown = false;
        this._isGlobalCooldown = false;
        this._dead = false;
        this._show = false;
        this._locked = false;
        this._beginControl = false;

        // Name and explanation come only from skills in the global trigger table; id 0 or an
        // unknown id leaves both empty for the tooltip.
        if (skillId != 0 && Global.skillTriggerData.ContainsKey(skillId))
        {
            EvriViaSkill skill = Global.skillTriggerData[skillId];

            // The explanation text depends on the unit's current level for this skill.
            this._explain = skill.GetSkillExplanation(unit.GetSkillLevel(skillId));
            this._name = this.skill.skillName;

            if(this._sec == null)
            {
                // 초
                this._sec = LocalizationManager.GT_Etc("second");
                // Falls back to a built-in literal when localization returns null.
                if(this._sec == null)
                {
                    this._sec = "초";
                }
            }

            // The cooldown is truncated to whole seconds, so 12.7 becomes 12 followed by the
            // suffix.
            this._cooldownText = string.Format("{0}{1}", (int)this.skill.cooldown, this._sec);
        }
        else
        {
            this._name = this._explain = string.Empty;
        }

        // The controller event is hooked once for the slot's lifetime, not on each Set, so
        // rebinding never adds a second handler.
        if (!this._initEvents)
        {
            this._initEvents = true;
            if (gameController != null)
            {
                this.gameController.onEndUnitControl += this._OnEndUnitControl;
            }
        }
        this.SetSkill(this.skill);

        // Starts disabled and usable; the parent unit slot enables it when round 1 starts or when
        // the unit's skill ends.
        this.SetActive(false);
        this.SetUsable(true);
        
        // A forced hide clears any tooltip left over from a previous binding.
        this.ShowToolTip(false, true);

        if(uiManager == null)
            uiManager = EvriViaController.sharedInstance.battleUIManager;

        this._isArenaMode = EvriViaController.sharedInstance.gameMode == GameMode.Arena;

        if (uiManager != null && _isArenaMode == false)
        {	
            // Removing before adding keeps a single subscription however many times Set runs.
            uiManager.onSkillAuto -= this._ToggleAutoEvent;
            uiManager.onSkillAuto += this._ToggleAutoEvent;
        }


    }

    /// <summary>
    /// With auto mode on, it reapplies this slot's own lock; with auto off, it clears the lock mark
    /// and the skill's isLocked but keeps _locked for later.
    /// </summary>
    void _ToggleAutoEvent()
    {
        if (Global.skillAuto)
            SetLock(_locked);
        else
            SetLock(false);
    }

    /// <summary>
    /// Only active skills are stored and shown; a null or passive skill is ignored and leaves the
    /// object unchanged.
    /// </summary>
    public void SetSkill(EvriViaSkillBase skill)
    {
        if (skill != null && skill.isActiveSkill)
        {
            this.skill = skill;
            this.gameObject.SetActive(true);
            this.iconSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasSkill(skill.skillIcon);
        }
    }

    public void OnDestroy()
    {
        this.unit = null;
        this.skill = null;
    }

    public void OnDisable()
    {
        this.ShowOnEffect(false);
    }

    /// <summary>
    /// A fresh press arms the long-press timer; a release, or a repeated press while already held,
    /// hides the tooltip.
    /// </summary>
    public void OnPress(bool pressed)
    {
        if (this._isArenaMode)
            return;
        if (pressed  && !_show)
        {
            _show = pressed;
            _showDelay = 0.5f;
        }
        else
        {
            _show = pressed;
            this.ShowToolTip(false);
        }
    }

    /// <summary>
    /// Counts down only while the button is held; once _showDelay reaches 0 or below, the tooltip
    /// opens once and the timer stops until the next press.
    /// </summary>
    void Update()
    {
        if (this._show && this._showDelay > 0f)
        {
            this._showDelay -= Time.deltaTime;

            if (this._showDelay <= 0f)
            {
                this.ShowToolTip(true);
            }
        }
    }

    /// <summary>
    /// In auto mode a tap toggles this slot's lock; otherwise it starts skill targeting or cancels
    /// any control already in progress.
    /// </summary>
    public void OnClick()
    {
        if (this._isArenaMode)
            return;

        if (Global.skillAuto == true)
        {
            _locked = !_locked;
            SetLock(_locked);
        }
        else
        {	
            // Any failed check plays a sound and shows the skill warning instead of acting. This
            // includes a tap that ends a long press, because the tooltip timer has already run
            // out.
            if (this.gamePlayManager == null || 
                this.gamePlayManager.canReceiveTouchEvent == false || 
                this._enable == false || 
                _showDelay <= 0f || 
                this.skill == null ||
                this._usable == false ||
                this._onCC == true
                )
            {
                SoundManager.PlaySFX("Snd_SE_Open_Popup");
                EvriViaController.sharedInstance.battleUIManager.ShowSkillWarning();
                return;
            }


            if(this.gamePlayManager.isControlling == false)
            {
                // Targeting starts only when the unit has no current skill; otherwise the tap does
                // nothing.
                if (unit.GetCurrentSkillID(true) == 0)
                {
                    this._beginControl = this.gamePlayManager.BeginUnitControl(
                        EvriViaPlayManager.ControlType.Skill,
                        this.unit,
                        this.skill.id,
                        this.skill.targetAreaInfo,
                        this.skill.hidePortrait);

                    // The tooltip stays open while the player picks a target; _OnEndUnitControl
                    // hides it if the control is cancelled.
                    this.ShowToolTip(true);
                }
            }
            else
            {

                // A tap during any ongoing control, including one started by another slot, cancels
                // it.
                this.gamePlayManager.CancelUnitControl();
                this._beginControl = false;
            }
        }

    }

    public void StartSkill(float stopTime)
    {
        EvriViaController.sharedInstance.playManager.CutIn(this.unit, this.skill, stopTime);
    }

    public void EndSkill()
    {
    }

    public void CancelSkill()
    {
    }

    /// <summary>
    /// Feeds one cooldown tick. Progress is time divided by duration, or by the skill's full
    /// cooldown when duration is 0; for example, 6 s left of 12 fills the overlay to 0.5.
    /// </summary>
    public void SetCooldown(float time, float duration = 0f)
    {
        if( this._dead == true )
            return;

        if(duration == 0f)
            this._progress = time / this.skill.cooldown;
        else
            this._progress = time / duration;

        this.cooltimeBack.fillAmount = this._progress;

        // Above 1.5 s the label shows whole seconds after adding 0.5, so 3.2 shows 4. From 1.5 s
        // down to just above 0 it shows one decimal, so 1.2 shows 1.2. At 0 or below the label is
        // left unchanged.
        if(time > 1.5f)
        {
            this.cooltimeLabel.text = string.Format( "{0:0}", time + 0.5f );
        }
        else if(time > 0f)
        {
            this.cooltimeLabel.text = string.Format( "{0:0.0}", time );
        }

        // Only transitions change state: the first positive progress disables the button and shows
        // the label, and the first non-positive progress ends the cooldown.
        if(!this._isCooldown && this._progress > 0f)
        {
            this._isCooldown = true;

            this.SetActive(false);

            this.cooltimeLabel.gameObject.SetActive(true);

            ShowOnEffect(false);
        }
        else if(this._isCooldown && this._progress <= 0f)
        {
            this._isCooldown = false;

            // The button lights again only if the unit isn't busy with a skill; otherwise the unit
            // slot's end-of-skill handler re-enables it later.
            if (this.unit.GetCurrentSkillID(true) == 0)
            {
                this.SetActive(true);
            }

            this.cooltimeLabel.gameObject.SetActive(false);

            ShowOnEffect(true);
        }
    }

    void ShowOnEffect(bool show)
    {
        if(skillOnEffect != null)
        {
            if(show)
            {
                skillOnEffect.gameObject.SetActive(true);
                skillOnEffect.Play();
            }
            else
            {
                skillOnEffect.Stop();
                skillOnEffect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Applies the shared cooldown that the parent slot sends to both buttons. A positive value
    /// disables an enabled button, and a non-positive value re-enables it only if the skill's own
    /// cooldown isn't running.
    /// </summary>
    public void SetGlobalCooldown(float progress)
    {
        if(this._dead)
            return;

        if(progress > 0f && !this._isGlobalCooldown)
        {
            this._isGlobalCooldown = true;

            if(this._enable) 
                this.SetActive(false);
        }
        else if(progress <= 0f && this._isGlobalCooldown)
        {
            this._isGlobalCooldown = false;

            if(!this._enable && !this._isCooldown) 
            {
                this.SetActive(true);
                ShowOnEffect(true);
            }

        }

        // While the skill's own cooldown runs, its fill owns the overlay, so the global value
        // isn't written.
        if(this._isCooldown)
        {
            return;
        }

        this.cooltimeBack.fillAmount = progress;
    }

    /// <summary>
    /// Without force, enabling is refused while either cooldown runs, and disabling fills the
    /// overlay completely. With force, as used on death and revive, the state is applied regardless
    /// of cooldowns, the CC flag is cleared, and the label and effect are hidden.
    /// </summary>
    public void SetActive(bool active, bool force = false)
    {
        if(force)
        {
            this._onCC = false;
            this._enable = active;

            this.cooltimeBack.gameObject.SetActive(!this._enable);
            this.cooltimeBack.fillAmount = this._enable ? 0f : 1f;

            this.cooltimeLabel.gameObject.SetActive(false);

            ShowOnEffect(false);
        }
        else if(this._enable != active)
        {
            if(active && !this._isGlobalCooldown && !this._isCooldown)
            {
                this._enable = active;
                this.cooltimeBack.gameObject.SetActive(false);
                this.cooltimeBack.fillAmount = 0f;
            }
            else if(!active)
            {
                this._enable = active;
                this.cooltimeBack.gameObject.SetActive(true);
                this.cooltimeBack.fillAmount = 1f;

                ShowOnEffect(false);
            }
        }
    }

    /// <summary>
    /// Only toggles the disabled overlay and the flag that OnClick and _OnEndUnitControl check; it
    /// doesn't change _enable.
    /// </summary>
    public void SetUsable(bool usable)
    {
        this._usable = usable;
        this.objDisable.SetActive(!usable);
    }

    /// <summary>
    /// Shows the lock mark and writes the skill's isLocked; the slot's _locked field is left to
    /// OnClick.
    /// </summary>
    public void SetLock(bool locked = true)
    {
        if(this.objLock != null)
        {
            this.objLock.SetActive(locked);
        }

        if (this.skill != null)
        {
            this.skill.isLocked = locked;
        }
    }

    /// <summary>
    /// Called by the unit slot when crowd control blocks skills. If this skill is the one being
    /// targeted, it is cancelled, and the default frame is shown again if it was hidden.
    /// </summary>
    public void OnStartCC()
    {
        this._OnCC();
        this.SetActive(false);

        if(this.skill != null && this.gamePlayManager.controlSkillId == this.skill.id)
        {
            this.skill.Cancel();
            
            if(!this.gameBattleUIManager.defaultFrame.activeSelf)
                this.gameBattleUIManager.ShowDefaultFrame(true, true);
        }
        
        this._toolTip.Hide();
    }

    public void OnEndCC()
    {
        this._OnCC(false);
        
        this.SetActive(true);
    }

    private void _OnCC(bool cc = true)
    {
        this._onCC = cc;
        this.objX.SetActive(cc);
    }


    /// <summary>
    /// Marks the slot dead so cooldown updates are ignored, and forces it off regardless of
    /// cooldowns.
    /// </summary>
    public void OnDie()
    {
        this._OnCC(false);
    
        this._dead = true;
        this.SetActive(false, true);
    }

    /// <summary>
    /// Forces the button on and clears both cooldown flags, so the next cooldown tick starts from a
    /// clean state.
    /// </summary>
    public void OnRevive()
    {

        this._OnCC(false);
    
        this._dead = false;
        this.SetActive(true, true);
        this._isCooldown = false;
        this._isGlobalCooldown = false;

        ShowOnEffect(true);
    }

    void _ButtonPressed(Vector3 position, EvriViaUnit target, bool critical = false)
    {
        if(this.skill != null)
        {
            this.skill.ButtonPressed(position, target, critical);
        }
    }

    /// <summary>
    /// Runs whenever any unit control ends, from any slot. It clears _beginControl and hides the
    /// tooltip if this slot's own targeting was cancelled. On a confirmed end for this unit and
    /// skill, it fires the skill at toPos with the first target, or null, provided the skill can be
    /// used and the slot is usable.
    /// </summary>
    void _OnEndUnitControl(bool cancel, EvriViaUnit controlUnit, EvriViaPlayManager.ControlType controlType, EvriViaUnit[] targets, Vector3 toPos, int skillId)
    {
        this._beginControl = false;
        
        if(cancel && controlUnit == this.unit && controlType == EvriViaPlayManager.ControlType.Skill && this.skill != null && this.skill.id == skillId)
        {
            this._toolTip.Hide();
        }

        if(cancel || controlUnit != this.unit || controlType != EvriViaPlayManager.ControlType.Skill || this.skill == null || this.skill.id != skillId)
        {
            return;
        }
        if (this.skill != null && this.skill.CanUsingSkill() && _usable)
        {
            this.skill.ButtonPressed(toPos, targets.Length > 0 ? targets[0] :  null, false);
        }
    }
    /// <summary>
    /// Showing always takes over the tooltip with this skill's text, using the portrait texture
    /// when a unit slot is linked. Hiding happens only when forced, when the tooltip has no owner,
    /// or when this slot's object owns the visible tooltip, so one slot can't close another's
    /// tooltip.
    /// </summary>
    public void ShowToolTip(bool show, bool forced = false, float delay = 0f)
    {
        if(this._toolTip != null)
        {
            if(show)
            {
                if(this.unitSlot != null)
                {
                    this._toolTip.ShowSkillToolTip(this._name, this.skill.cooldown, this._explain, this.unitSlot.iconTex.mainTexture, this.gameObject);
                }
                else
                {
                    this._toolTip.ShowSkillToolTip(this._name, this.skill.cooldown, this._explain, this.iconSprite.mainTexture, this.gameObject);
                }
                
                this._toolTip.Show();
            }
            else if(!show)
            {
                if(forced || this._toolTip.controller == null || (this._toolTip.isShowing && this.gameObject.Equals(this._toolTip.controller)))
                {
                    if(delay > 0f)
                    {
                        // The delayed hide runs on the controller, so it continues even if this
                        // slot's object is deactivated first.
                        gameController.StartCoroutine(_HideToolTip(delay));
                    }
                    else
                    {
                        this._toolTip.Hide(); 
                    }
                }
            }
        }
    }

    IEnumerator _HideToolTip(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Ownership is checked again after the wait, because another slot may have taken the
        // tooltip in the meantime.
        if(this._toolTip.controller == null || (this._toolTip.isShowing && this.gameObject.Equals(this._toolTip.controller)))
        {
            this._toolTip.Hide();
        }
    }
}
