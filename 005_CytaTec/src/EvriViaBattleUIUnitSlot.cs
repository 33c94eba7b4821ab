/*
 * Binds one hero to a portrait button with two skill buttons and relays the hero's events to them.
 * Set moves the event subscriptions and slot reference from the old unit to the new one, sets up
 * the icon, and binds each skill slot to one of the hero's two active skill ids. Tapping the
 * portrait starts move/attack control, or during skill targeting confirms or cancels it. When the
 * controller reports that move/attack control has ended for this hero, the hero moves or attacks.
 * Crowd control, skill start and end, death and revive are forwarded to both skill slots.
 */
using UnityEngine;

public class EvriViaBattleUIUnitSlot : MonoBehaviour
{
    public UITexture iconTex;
    public UIWidget redEffect;
    public GameObject silenceMark;
    public UISprite elemental;
    public GameObject warning;

    public EvriViaBattleUIUnitSkillSlot skillSlot1;
    public EvriViaBattleUIUnitSkillSlot skillSlot2;

    /// <summary>
    /// Guards _InitEvents so the click handler and controller event are hooked only once per slot.
    /// </summary>
    bool _initEvents = false;
    /// <summary>
    /// A per-slot copy of the icon material, so the UV scale and offset written in onRender don't
    /// change other widgets that share the original material.
    /// </summary>
    Material _iconMat;

    public EvriViaUnit unit { get; private set; }

    TweenAlpha _redAlpha;
    TweenColor _heroIconColor;

    /// <summary>
    /// Grey tint applied to the portrait on death; revive sets it back to white.
    /// </summary>
    private Color _colorDead = new Color(0.33f, 0.33f, 0.33f);

    /// <summary>
    /// Whether the portrait accepts taps; when false, a tap only works during resurrection
    /// targeting.
    /// </summary>
    bool _active = false;
    private bool _isArenaMode;

    public EvriViaController gameController { get { return EvriViaController.sharedInstance; } }
    public EvriViaPlayManager gamePlayManager { get { return gameController != null ? gameController.playManager : null; } }

    /// <summary>
    /// Returns at once if the unit is already bound. The old unit's handlers and slot reference are
    /// removed before the new unit is stored.
    /// </summary>
    public void Set(EvriViaUnit newUnit)
    {
        if (newUnit == unit)
        {
            return;
        }

        if (unit != null)
        {
            unit.SetSlot(null);
            unit.onStartCC -= this._OnStartCC;
            unit.onEndCC -= this._OnEndCC;
            unit.onStartSkill -= this._OnStartSkill;
            unit.onEndSkill -= this._OnEndSkill;
            unit.onRevive -= this._OnRevive;
            unit.onDie -= this._OnDie;
        }

        this.unit = newUnit;
        _active = true;
        if (unit != null)
        {
            unit.SetSlot(this);
        }

        _InitIcon();

        _InitEvents();

        // 스킬.
        this.skillSlot1.Set(this.unit, this.unit != null ? this.unit.activeSkillId01 : 0);
        this.skillSlot1.unitSlot = this;
        this.skillSlot2.Set(this.unit, this.unit != null ? this.unit.activeSkillId02 : 0);
        this.skillSlot2.unitSlot = this;
        
        this.silenceMark.SetActive(false);

        // Starts the red flash tween at zero alpha with zero duration, so it begins invisible.
        this._redAlpha = TweenAlpha.Begin(this.redEffect.cachedGameObject, 0f, 0f);

        if (this.unit != null)
        {
            // Removing and then adding guarantees a single subscription even if these handlers
            // were already attached.
            this.unit.onStartCC -= this._OnStartCC;
            this.unit.onEndCC -= this._OnEndCC;
            this.unit.onStartSkill -= this._OnStartSkill;
            this.unit.onEndSkill -= this._OnEndSkill;
            this.unit.onRevive -= this._OnRevive;
            this.unit.onDie -= this._OnDie;
        }

        if (this.unit != null)
        {
            this.unit.onStartCC += this._OnStartCC;
            this.unit.onEndCC += this._OnEndCC;
            this.unit.onStartSkill += this._OnStartSkill;
            this.unit.onEndSkill += this._OnEndSkill;
            this.unit.onRevive += this._OnRevive;
            this.unit.onDie += this._OnDie;
        }

        // This is added on every Set; _OnStart removes it only when round 1 arrives.
        EvriViaController.sharedInstance.onRoundStart += this._OnStart;

        // 초기화 아이콘 알파.
        this.iconTex.color = Color.white;

        if(this.elemental != null)
        {
            // The element's numeric value, cast to a byte, becomes a two-digit suffix, so 3 gives
            // 03; with no unit, the None element is used.
            this.elemental.spriteName = string.Format("Ui_Nb_Elemental_{0:00}", (byte)(this.unit != null ? this.unit.element : CytaTec.ElementType.None));
        }
        if(this.warning != null)
        {
            this.warning.SetActive(false);
        }

        this._isArenaMode = gamePlayManager.gameController.gameMode == GameMode.Arena;
    }

    /// <summary>
    /// Skill buttons are enabled only at round 1, and the handler then unsubscribes itself.
    /// </summary>
    private void _OnStart(int round)
    {
        if (round == 1)
        {
            this.SetActiveSkillSlot(true);

            EvriViaController.sharedInstance.onRoundStart -= this._OnStart;
        }
    }

    /// <summary>
    /// Both skill buttons receive the same global cooldown progress.
    /// </summary>
    public void UpdateGlobalCooldown(float progress)
    {
        this.skillSlot1.SetGlobalCooldown(progress);
        this.skillSlot2.SetGlobalCooldown(progress);
    }

    /// <summary>
    /// Copies the material once per slot, then points the texture at the unit's atlas sprite and
    /// crops it through UVs. For example, a 128x128 sprite at (128, 0) in a 512x256 atlas gives
    /// scale (0.25, 0.5) and offset (0.25, 0). With no unit, info id 0 is looked up.
    /// </summary>
    void _InitIcon()
    {
        if (_iconMat == null)
        {
            this._iconMat = new Material(this.iconTex.material);
            this._iconMat.name = string.Format("unit_icon_{0}", this.unit.unitSeq);
            this.iconTex.material = this._iconMat;
        }

        int unitId = this.unit != null ? this.unit.infoId : 0;
        GdUnit info = DataManager.instance.GdUnitInfo[unitId];
        Sprite tex = EvriViaResourceManager.LoadSpriteFromAtlasCH(info.iconName);

        this.iconTex.mainTexture = tex.texture;

        float textureWidth = tex.texture.width;
        float textureHeight = tex.texture.height;
        Vector2 mainTexScale = new Vector2(tex.textureRect.width / textureWidth, tex.textureRect.height / textureHeight);
        Vector2 mainTexOffset = new Vector2(tex.textureRect.x / textureWidth, tex.textureRect.y / textureHeight);

        // The scale and offset are captured by the closure and written onto the material each time
        // the widget renders.
        this.iconTex.onRender = (Material mat) => {
            mat.mainTextureScale = mainTexScale;
            mat.mainTextureOffset = mainTexOffset;
        };
    }

    void _InitEvents()
    {
        if (_initEvents == true)
            return;

        _initEvents = true;

        // Assigning onClick replaces any earlier click handler on the icon object rather than
        // adding another.
        UIEventListener.Get(this.iconTex.cachedGameObject).onClick = this._OnClick;

        if (this.gameController != null)
        {
            this.gameController.onEndUnitControl += this._OnEndUnitControl;
        }
    }

    void _OnClick(GameObject go)
    {
        if (this.gamePlayManager == null)
            return;
        if (this._isArenaMode)
            return;

        // An inactive portrait, such as during crowd control that removes control, only reacts
        // while resurrection targeting is running.
        if (_active == false)
        {
            if (!(gamePlayManager.isControlling && gamePlayManager.isResurrection))
                return;
        }

        if (this.gamePlayManager.isControlling == false)
        {
            // With no control running, a tap starts move/attack control for this hero.
            this.gamePlayManager.BeginUnitControl(EvriViaPlayManager.ControlType.MoveAttack, this.unit);
        }
        else
        {
            if (this.gamePlayManager.controlType == EvriViaPlayManager.ControlType.Skill)
            {
                // Only single-ally skills can be confirmed by tapping a portrait (it picks one
                // hero); others cancel.
                if (this.gamePlayManager.controlSkillTargetArea.target == EvriViaUnit.TargetAreaInfo.Target.Ally)
                {
                    if (this.gamePlayManager.controlSkillTargetArea.area == EvriViaUnit.TargetAreaInfo.Area.Single)
                    {
                        // Resurrection targeting accepts only a dead hero; tapping a living one
                        // does nothing.
                        if (this.gamePlayManager.isResurrection)
                        {
                            if( this.unit.isAlive == false )
                                this.gamePlayManager.EndUnitControl(this.unit, this.unit.cachedTransform.position);
                        }
                        else
                        {
                            this.gamePlayManager.EndUnitControl(this.unit, this.unit.cachedTransform.position);
                        }
                    }
                    else
                    {
                        this.gamePlayManager.CancelUnitControl();
                    }
                }
                else
                {
                    this.gamePlayManager.CancelUnitControl();
                }

            }
            else
            {
                // During move/attack or any other non-skill control, tapping a portrait cancels
                // it.
                this.gamePlayManager.CancelUnitControl();
            }
        }
    }

    /// <summary>
    /// Acts only on a confirmed move/attack for this hero: with no target the hero moves to toPos,
    /// otherwise it attacks the first target.
    /// </summary>
    void _OnEndUnitControl(bool cancel, EvriViaUnit controlUnit, EvriViaPlayManager.ControlType controlType, EvriViaUnit[] targets, Vector3 toPos, int skillId)
    {
        if (cancel || controlUnit != this.unit || controlType != EvriViaPlayManager.ControlType.MoveAttack)
        {
            return;
        }

        if (targets.Length == 0)
        {
            this.unit.Move(toPos);
        }
        else
        {
            this.unit.Attack(targets[0]);
        }
    }

    /// <summary>
    /// Acts only when skills or control are blocked; the portrait stays tappable only if the hero
    /// can still be controlled.
    /// </summary>
    void _OnStartCC(EvriViaUnit me, EvriViaUnit.CrowdControlType cc)
    {
        if (me.canUseSkill == false || me.canControl == false)
        {
            this.skillSlot1.OnStartCC();
            this.skillSlot2.OnStartCC();
            this.silenceMark.SetActive(true);

            this.SetActive(me.canControl);
        }
    }

    /// <summary>
    /// Restores the buttons only when both skill use and control are back, so ending one of several
    /// crowd-control effects changes nothing while another still blocks.
    /// </summary>
    void _OnEndCC(EvriViaUnit me, EvriViaUnit.CrowdControlType cc)
    {
        if (me.canUseSkill && me.canControl)
        {
            this.skillSlot1.OnEndCC();
            this.skillSlot2.OnEndCC();
            this.silenceMark.SetActive(false);

            this.SetActive(me.canControl);    
        }
    }

    /// <summary>
    /// Skill buttons go dark while this hero casts; SetActive still keeps any button that is
    /// cooling down disabled when they return.
    /// </summary>
    void _OnStartSkill(EvriViaUnit me, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
    {
        if (me == this.unit)
        {
            this.SetActiveSkillSlot(false);
        }
    }

    void _OnEndSkill(EvriViaUnit me, int skillID, EvriViaUnit.SkillTargetBufferInfo info, bool isCritical)
    {
        if (me == this.unit)
        {
            this.SetActiveSkillSlot(true);
        }
    }

    /// <summary>
    /// Dims the portrait and kills both skill buttons, but marks the portrait active so a
    /// resurrection tap can reach it.
    /// </summary>
    void _OnDie(EvriViaUnit me, EvriViaUnit from)
    {
        if (me == this.unit)
        {
            this.iconTex.color = _colorDead;
            this.skillSlot1.OnDie();
            this.skillSlot2.OnDie();
            this.SetActive(true);
        }
    }

    /// <summary>
    /// Restores the tint and forces both skill buttons back on; the portrait's _active flag isn't
    /// changed here.
    /// </summary>
    void _OnRevive(EvriViaUnit me)
    {
        if (me == this.unit)
        {
            this.iconTex.color = Color.white;

            this.skillSlot1.OnRevive();
            this.skillSlot2.OnRevive();
        }
    }

    public void SetActive(bool active)
    {
        this._active = active;
    }

    public void SetActiveSkillSlot(bool active)
    {
        this.skillSlot1.SetActive(active);
        this.skillSlot2.SetActive(active);
    }
}
