/*
 * Drives a boss unit's phase progression and its minions on top of EvriViaUnit. Phase thresholds
 * are given to SetPhaseConditions as HP percentages. Every HP change runs CheckPhase, which
 * advances one phase when the HP ratio drops below the next threshold. SetPhase then notifies the
 * play manager, the onPhaseChange subscribers and the HUD. SetupMinion registers spawned units
 * with the opposing party, and once the minion counter reaches zero during skill 1102 the boss
 * plays a closing animation and ends that skill.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

using SkillIDList = System.Collections.Generic.List<int>;
using SkillIDUnitDictionary = System.Collections.Generic.Dictionary<int, EvriViaUnit>;

/// <summary>
/// EvriVia Boss
/// </summary>
public class EvriViaBoss : EvriViaUnit
{
    #region Variables

    /// <summary>
    /// False when no threshold text was given, which makes CheckPhase do nothing.
    /// </summary>
    private bool _hasPhase;
    private int _phase = 1;
    private List<float> _phaseConditions = new List<float>();
    /// <summary>
    /// HP ratio (0 to 1) that currentHP / totalHP must fall below to enter the next phase; it is 0
    /// after the last threshold, and the ratio can never go under 0.
    /// </summary>
    private float _nextCondition = 100f;
    
    /// <summary>
    /// Counts down on each minion death in SetupMinion; reaching exactly 0 triggers the skill
    /// ending.
    /// </summary>
    private int _minionCount = 8;

    public int intBuffer;
    #endregion


    #region Delegates & Events

    public event EvriViaUnit.SimpleEventDelegate onPhaseChange;

    #endregion


    #region Setter & Getter Functions
    public void SetPhaseConditions(string text)
    {
        _hasPhase = !string.IsNullOrEmpty(text);
        if (_hasPhase)
        {
            string[] strs = text.Split(',');

            foreach (string str in strs)
            {
                // Converts percent to ratio: "70,40" gives 0.7 and 0.4. float.Parse throws on any
                // entry that is not a number.
                _phaseConditions.Add(float.Parse(str) / 100f);
            }

            _nextCondition = _phaseConditions[0];
        }
    }

    #endregion

    #region MonoBehaviour Functions

    public override void Awake()
    {
        base.Awake();
        // _phase already starts at 1, so this only pushes phase 1 to the HUD without firing
        // ChangeBossPhase or onPhaseChange.
        SetPhase(1);
        this.onHPChange += delegate()
        {
            CheckPhase();
        };
    }

    public override void Start()
    {
        base.Start();
        
        if(this.gameObject.name.Contains("Khan("))
        {
            EvriViaBossKhan bossKhan = this.gameObject.AddComponent<EvriViaBossKhan>();
            bossKhan.Init();

            EvriViaUnit unit = GetComponent<EvriViaUnit>();
            unit.attackRangeOffset = 12f;
        }
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();
    }

    public override void Regen(float newHP = 0)
    {
        base.Regen(newHP);
    }
    #endregion

    #region Public API
    /// <summary>
    /// Return the current phase count. Only in Boss. (1, 2, 3, ...)
    /// </summary>
    public int GetPhase()
    {
        return _phase;
    }

    /// <summary>
    /// Update the current boss status as (phase)-th phase.
    /// </summary>
    public void SetPhase(int phase)
    {
        if (_phase != phase)
        {

            _phase = phase;
            EvriViaController.sharedInstance.playManager.ChangeBossPhase();
            if (onPhaseChange != null)
            {
                onPhaseChange();
            }
        }
        // The HUD is updated on every call, even when the phase did not change.
        EvriViaController.sharedInstance.battleUIManager.topHUD.SetPhase(phase);
    }

    /// <summary>
    /// [IMPORTANT] check the current status of HP in boss
    /// </summary>
    public void CheckPhase()
    {
        if (_hasPhase)
        {
            // Only one phase is advanced per call. With thresholds 0.7 and 0.4, a hit from 80% to
            // 30% moves to phase 2 and sets the next threshold to 0.4; phase 3 follows on the next
            // HP change.
            if (currentHP / totalHP < _nextCondition)
            {
                SetPhase(_phase + 1);

                // _phase now holds the new phase, so _phaseConditions[_phase - 1] is the threshold
                // for leaving it; past the end of the list, 0 stops any further phases.
                if (_phaseConditions.Count >= _phase)
                    _nextCondition = _phaseConditions[_phase - 1];
                else
                    _nextCondition = 0f;//Set nextCondition to 0.
            }
        }
    }

    public void SetupMinion(EvriViaUnit unit)
    {
        if(unit != null)
        {
            EvriViaController.sharedInstance.playManager.mode.AddUnit(unit, EvriViaParty.Type.Other);

            StartCoroutine(Invincible(unit, 1f));

            unit.onDie += delegate(EvriViaUnit me, EvriViaUnit from)
            {
                // Dead minions sink 3 units over 4 seconds after a half-second delay.
                Go.to(unit.transform, 4f, new GoTweenConfig().setDelay(0.5f).localPosition(unit.transform.position + new Vector3(0, -3f, 0)));

                _minionCount--;
                if (_minionCount == 0 && GetCurrentSkillID() == 1102)
                {
                    StartCoroutine(EndSkillAfter(animator.PlayAnimation("skill_07_03", WrapMode.Once, true)));
                    EvriViaController.sharedInstance.gameDirector.StopCameraAnim(0f);
                }
            };
        }
    }

    IEnumerator Invincible(EvriViaUnit unit, float time)
    {
        unit.isInvincible = true;
        yield return new WaitForSeconds(time);
        unit.isInvincible = false;
    }

    IEnumerator EndSkillAfter(float time)
    {
        // Boss invincibility is cleared at once; the skill ends only after the animation length
        // returned by PlayAnimation.
        isInvincible = false;
        yield return new WaitForSeconds(time);
        EndSkill(0f);
    }
    #endregion

}
