/*
 * Keeps a unit's debuff visuals in step with its state. Every frame, while the unit lives, Update
 * shows or hides effects for freeze, burn, poison, bleed, silence, sleep and stun, and the unit's
 * die and revive events hide or restore them. Assigning gameUnit moves these event hooks from the
 * old unit to the new one and refreshes both units' effects. ShowHudStat posts one HUD status line
 * per changed stat of a buff, and a helper attaches stat-up effects to a unit's hands.
 */
using UnityEngine;

[RequireComponent(typeof(EvriViaUnit))]
public class EvriViaUnitEffectManager : MonoBehaviour
{
    /// <summary>
    /// Debuff effect names, passed as the effect key to ShowEffect, HasEffect and HideEffect.
    /// </summary>
    public const string DebuffStunPrefabName = "Eff9_CC_Stun";
    public const string DebuffFreezePrefabName = "Eff2_CC_Freeze";
    public const string DebuffSleepPrefabName = "Eff9_CC_Sleep";
    public const string DebuffSilencePrefabName = "Eff9_CC_Silence";
    public const string DebuffBurnPrefabName = "Eff1_DOT_Burn";
    public const string DebuffPoisonPrefabName = "Eff3_DOT_Poison";
    public const string DebuffBleedingPrefabName = "Eff9_DOT_Bleeding";

    /// <summary>
    /// Stat-up prefabs, loaded through EvriViaResourceManager by _ShowOrHideBuffStatEffects.
    /// </summary>
    public const string APUpHandPrefabName = "Eff9_Buff_APUp_Hand";
    public const string SPUpHandPrefabName = "Eff9_Buff_SPUp_Hand";
    public const string ASUpHandPrefabName = "Eff9_Buff_ASUp_Hand";
    public const string MSUpPrefabName = "Eff9_Buff_MoveSpeedUp";
    public const string DPUpPrefabName = "Eff9_Buff_DpUp";
    public const string MRUpPrefabName = "Eff9_Buff_MrUp";
    public const string CriUpPrefabName = "Eff9_Buff_Critical";

    /// <summary>
    /// Keys for the left and right hand copies of a hand effect, so each copy can be checked and
    /// hidden separately.
    /// </summary>
    public const string APUpHandLEffectName = "_unit_Eff9_Buff_APUp_Hand_L";
    public const string APUpHandREffectName = "_unit_Eff9_Buff_APUp_Hand_R";
    public const string SPUpHandLEffectName = "_unit_Eff9_Buff_SPUp_Hand_L";
    public const string SPUpHandREffectName = "_unit_Eff9_Buff_SPUp_Hand_R";
    public const string ASUpHandLEffectName = "_unit_Eff9_Buff_ASUp_Hand_L";
    public const string ASUpHandREffectName = "_unit_Eff9_Buff_ASUp_Hand_R";

    private EvriViaUnit _gameUnit = null;

    /// <summary>
    /// The getter lazily finds the EvriViaUnit on the same object.
    /// </summary>
    public EvriViaUnit gameUnit
    {
        get
        {
            if (_gameUnit == null)
            {
                _gameUnit = this.GetComponent<EvriViaUnit>();
            }
            return _gameUnit;
        }
        // Reassigning the same unit does nothing, which keeps the event handlers from being added
        // twice. The old unit's effects are cleared and its handlers removed before the new unit's
        // effects are shown and its handlers added. Setting null leaves no hooks, though the
        // getter will then fetch the EvriViaUnit again through GetComponent without hooking it.
        set
        {
            EvriViaUnit oldValue = _gameUnit;
            EvriViaUnit newValue = value;
            if (oldValue != newValue)
            {
                _gameUnit = value;
                if (oldValue != null)
                {
                    _ProcessBuffStatEffects(oldValue, 0);
                    _HideAllDebuffEffects(oldValue);

                    oldValue.onDie -= _OnUnitDie;
                    oldValue.onRevive -= _OnUnitRevive;
                    oldValue.onChangeStat -= _OnUnitChangeStat;
                }

                if (newValue != null)
                {
                    _ProcessBuffStatEffects(newValue, newValue.buffStatBitFlags);
                    _ProcessDebuffEffects(newValue);

                    newValue.onDie += _OnUnitDie;
                    newValue.onRevive += _OnUnitRevive;
                    newValue.onChangeStat += _OnUnitChangeStat;
                }
            }
        }
    }

    /// <summary>
    /// Goes through the setter, so the unit's events get hooked and its effects refreshed.
    /// </summary>
    public void Init(EvriViaUnit newGameUnit)
    {
        gameUnit = newGameUnit;
    }

    public void Update()
    {
        // The implicit bool test of a Unity object also fails for a destroyed unit. Dead units are
        // skipped because _OnUnitDie has already hidden their effects.
        if (gameUnit && gameUnit.isAlive)
        {
            _ProcessDebuffEffects(gameUnit);
        }
    }

    private void _HideAllDebuffEffects(EvriViaUnit gameUnit)
    {
        gameUnit.HideEffect(EvriViaUnitEffectManager.DebuffStunPrefabName);
        gameUnit.HideEffect(EvriViaUnitEffectManager.DebuffFreezePrefabName);
        gameUnit.HideEffect(EvriViaUnitEffectManager.DebuffSleepPrefabName);
        gameUnit.HideEffect(EvriViaUnitEffectManager.DebuffSilencePrefabName);
        gameUnit.HideEffect(EvriViaUnitEffectManager.DebuffBurnPrefabName);
        gameUnit.HideEffect(EvriViaUnitEffectManager.DebuffPoisonPrefabName);
        gameUnit.HideEffect(EvriViaUnitEffectManager.DebuffBleedingPrefabName);
    }

    private void _ProcessDebuffEffects(EvriViaUnit gameUnit)
    {
        float commonEffectScale = 1.0f;
        // Freeze scales with the unit, using the smaller of 0.78 times its size and its height; a
        // unit of size 2 and height 1.2 gets min(1.56, 1.2) = 1.2. Burn, poison and bleed share
        // the Effect dummy at scale 1 and show independently.
        bool freezeEffectShowable = _ShowOrHideDebuffEffects(gameUnit, EvriViaUnitEffectManager.DebuffFreezePrefabName, gameUnit.HasDebuff(EvriViaUnit.DebuffType.Freeze),
                                                                Mathf.Min(gameUnit.currentObjectSize * 0.78f, gameUnit.currentObjectHeight), "Effect");
        _ShowOrHideDebuffEffects(gameUnit, EvriViaUnitEffectManager.DebuffBurnPrefabName, gameUnit.HasDebuff(EvriViaUnit.DebuffType.Burn), commonEffectScale, "Effect");
        _ShowOrHideDebuffEffects(gameUnit, EvriViaUnitEffectManager.DebuffPoisonPrefabName, gameUnit.HasDebuff(EvriViaUnit.DebuffType.Poison), commonEffectScale, "Effect");
        _ShowOrHideDebuffEffects(gameUnit, EvriViaUnitEffectManager.DebuffBleedingPrefabName, gameUnit.HasDebuff(EvriViaUnit.DebuffType.Bleed), commonEffectScale, "Effect");
        // Silence, sleep and stun share the HudPoint dummy and show one at a time, in that order
        // of priority. Each check uses whether the higher effect is actually showing, so if a
        // silence effect fails to spawn, sleep can still appear.
        bool silenceDebuff = gameUnit.HasDebuff(EvriViaUnit.DebuffType.Silence);
        bool silenceEffectShowable = _ShowOrHideDebuffEffects(gameUnit, EvriViaUnitEffectManager.DebuffSilencePrefabName, silenceDebuff, commonEffectScale, "HudPoint");
        bool sleepDebuff = gameUnit.HasDebuff(EvriViaUnit.DebuffType.Sleep);
        bool sleepEffectShowable = _ShowOrHideDebuffEffects(gameUnit, EvriViaUnitEffectManager.DebuffSleepPrefabName, sleepDebuff && !silenceEffectShowable, commonEffectScale, "HudPoint");
        // Stun follows the Stunned crowd control state rather than a debuff flag, so a tornado's
        // stun shows it too. A showing freeze effect hides it.
        bool stunDebuff = gameUnit.IsAffectedByCrowdControl(EvriViaUnit.CrowdControlType.Stunned) && !freezeEffectShowable;

        if (stunDebuff == true)
        {
            // A stun buff that names its own effect also suppresses the shared stun effect.
            EvriViaBuffComponent stunComponent = gameUnit.GetBuffComponent(typeof(EvriViaBuffStun));
            if (stunComponent != null && string.IsNullOrEmpty(stunComponent.buff.effectName) == false)
            {
                stunDebuff = false;
            }
        }
        _ShowOrHideDebuffEffects(gameUnit, EvriViaUnitEffectManager.DebuffStunPrefabName, stunDebuff && !silenceEffectShowable && !sleepEffectShowable, commonEffectScale, "HudPoint");
    }

    private bool _ShowOrHideDebuffEffects(EvriViaUnit gameUnit, string prefabName, bool show, float scale, string dummyName)
    {
        // Show and Hide run only on a change of state, so calling this every frame does not
        // respawn effects. The result is whether the effect is showing afterwards, which is false
        // if ShowEffect returned null.
        bool showing = gameUnit.HasEffect(prefabName);

        if (show && !showing)
        {
            showing = gameUnit.ShowEffect(prefabName, null, 0, scale, dummyName, 0, true, false, false) != null;
        }
        else if (!show && showing)
        {
            gameUnit.HideEffect(prefabName);
            showing = false;
        }

        return showing;
    }

    private void _ProcessBuffStatEffects(EvriViaUnit gameUnit, long buffStatBitFlags)
    {
    }

    /// <summary>
    /// One buffer shared by every instance; ShowHudStat fills it through GetBuffStatIncrements and
    /// reads it straight away.
    /// </summary>
    private static CytaTec.StatBuffer _buffer = new CytaTec.StatBuffer();

    public void ShowHudStat(EvriViaBuff buff)
    {
        // A buff without a target shows nothing. The status lines appear on this manager's
        // gameUnit, not on buff.to.
        if (buff == null || buff.to == null)
        {
            return;
        }

        buff.GetBuffStatIncrements(_buffer);

        float ap = (float)_buffer[CytaTec.StatType.AttackPower];   // 공격력
        float sp = (float)_buffer[CytaTec.StatType.SpellPower];   // 주문력(Magic Power)
        float speed = (float)_buffer[CytaTec.StatType.AttackSpeed];   // 공격속도
        float ms = (float)_buffer[CytaTec.StatType.MovementSpeed];  // 이동속도
        float df = (float)_buffer[CytaTec.StatType.Armor];    // 방어력(Defense)
        float mr = (float)_buffer[CytaTec.StatType.Resist];    // 마법저항력(Magic Resist)
        float cr = (float)_buffer[CytaTec.StatType.CriticalRate];    // 크리티컬 발생률(Critical Rate)
        float cd = (float)_buffer[CytaTec.StatType.CriticalDamage];    // 크리티컬 데미지(Critical Damage)

        // Each nonzero stat gets one line: an increase shows ▲ in green and a decrease ▼ in red,
        // so ap = 5 gives ▲ in GREEN.
        if (ap != 0)
        {
            EvriViaController.sharedInstance.battleUIManager.ShowDamageHudStatus(gameUnit, string.Format(LocalizationManager.GT_Etc("battle_add_stat_ap"), (ap > 0) ? "▲" : "▼"), (ap > 0) ? HudColor.GREEN : HudColor.RED);
        }

        if (sp != 0)
        {
            EvriViaController.sharedInstance.battleUIManager.ShowDamageHudStatus(gameUnit, string.Format(LocalizationManager.GT_Etc("battle_add_stat_sp"), (sp > 0) ? "▲" : "▼"), (sp > 0) ? HudColor.GREEN : HudColor.RED);
        }

        if (speed != 0)
        {
            // Attack speed is read the other way round: a negative value counts as a gain, so
            // speed = -0.1 shows ▲ in green.
            EvriViaController.sharedInstance.battleUIManager.ShowDamageHudStatus(gameUnit, string.Format(LocalizationManager.GT_Etc("battle_add_stat_as"), (speed < 0) ? "▲" : "▼"), (speed < 0) ? HudColor.GREEN : HudColor.RED);
        }

        if (ms != 0)
        {
            EvriViaController.sharedInstance.battleUIManager.ShowDamageHudStatus(gameUnit, string.Format(LocalizationManager.GT_Etc("battle_add_stat_ms"), (ms > 0) ? "▲" : "▼"), (ms > 0) ? HudColor.GREEN : HudColor.RED);
        }

        if (df != 0)
        {
            EvriViaController.sharedInstance.battleUIManager.ShowDamageHudStatus(gameUnit, string.Format(LocalizationManager.GT_Etc("battle_add_stat_df"), (df > 0) ? "▲" : "▼"), (df > 0) ? HudColor.GREEN : HudColor.RED);
        }

        if (mr != 0)
        {
            EvriViaController.sharedInstance.battleUIManager.ShowDamageHudStatus(gameUnit, string.Format(LocalizationManager.GT_Etc("battle_add_stat_mr"), (mr > 0) ? "▲" : "▼"), (mr > 0) ? HudColor.GREEN : HudColor.RED);
        }

        if (cr != 0)
        {
            EvriViaController.sharedInstance.battleUIManager.ShowDamageHudStatus(gameUnit, string.Format(LocalizationManager.GT_Etc("battle_add_stat_cr"), (cr > 0) ? "▲" : "▼"), (cr > 0) ? HudColor.GREEN : HudColor.RED);
        }

        if (cd != 0)
        {
            EvriViaController.sharedInstance.battleUIManager.ShowDamageHudStatus(gameUnit, string.Format(LocalizationManager.GT_Etc("battle_add_stat_cd"), (cd > 0) ? "▲" : "▼"), (cd > 0) ? HudColor.GREEN : HudColor.RED);
        }
        
    }

    private void _ShowOrHideBuffStatEffects(EvriViaUnit gameUnit, string prefabName, bool isUp, string leftEffectName, string rightEffectName = null)
    {
        // With no right effect name, the prefab is shown once at the Effect dummy. Otherwise one
        // copy goes on each hand, at the biped hand bone if that path exists under the unit, or
        // else at a child named Left or Right. Existing effects with the same key are left as they
        // are.
        if (isUp)
        {
            // If the prefab cannot be loaded, nothing is shown.
            GameObject effectPrefab = EvriViaResourceManager.Load<GameObject>(prefabName);
            if (effectPrefab != null)
            {
                if (string.IsNullOrEmpty(rightEffectName))
                {
                    if (!gameUnit.HasEffect(leftEffectName))
                    {
                        gameUnit.ShowEffect(leftEffectName, effectPrefab, 0, 1, "Effect", 0, true, false);
                    }
                }
                else
                {
                    string leftDummyName = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck/Bip001 L Clavicle/Bip001 L UpperArm/Bip001 L Forearm/Bip001 L Hand";
                    string rightDummyName = "Bip001/Bip001 Pelvis/Bip001 Spine/Bip001 Spine1/Bip001 Neck/Bip001 R Clavicle/Bip001 R UpperArm/Bip001 R Forearm/Bip001 R Hand";
                    if (gameUnit.cachedTransform.Find(leftDummyName) == null)
                    {
                        leftDummyName = "Left";
                    }
                    if (gameUnit.cachedTransform.Find(rightDummyName) == null)
                    {
                        rightDummyName = "Right";
                    }

                    if (!gameUnit.HasEffect(leftEffectName))
                    {
                        gameUnit.ShowEffect(leftEffectName, effectPrefab, 0, 1, leftDummyName, 0, true, false);
                    }
                    if (!gameUnit.HasEffect(rightEffectName))
                    {
                        gameUnit.ShowEffect(rightEffectName, effectPrefab, 0, 1, rightDummyName, 0, true, false);
                    }
                }
            }
        }
        else
        {
            gameUnit.HideEffect(leftEffectName);
            gameUnit.HideEffect(rightEffectName);
        }
    }

    /// <summary>
    /// The die, revive and stat handlers act on the gameUnit property rather than on the unit
    /// passed in.
    /// </summary>
    private void _OnUnitDie(EvriViaUnit unit, EvriViaUnit from)
    {
        _ProcessBuffStatEffects(gameUnit, 0);
        _HideAllDebuffEffects(gameUnit);
    }

    private void _OnUnitRevive(EvriViaUnit unit)
    {
        // Revival restores the debuff effects that _OnUnitDie hid.
        _ProcessBuffStatEffects(gameUnit, gameUnit.buffStatBitFlags);
        _ProcessDebuffEffects(gameUnit);
    }

    private void _OnUnitChangeStat(EvriViaUnit unit)
    {
        // A dead unit is treated as having no stat-buff flags.
        _ProcessBuffStatEffects(gameUnit, gameUnit.isAlive ? gameUnit.buffStatBitFlags : 0);
    }
}
