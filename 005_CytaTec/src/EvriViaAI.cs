/*
 * Drives a battle unit's automatic targeting on a throttled timer. Update feeds frame time into
 * UpdateAI, which runs while the battle is on and the AI is enabled. It picks a target from either
 * the first living member of the opposing party or the unit's aggro table, then calls Attack on
 * it. StartAI and StopAI run from OnEnable and OnDisable and subscribe and unsubscribe
 * OnNullTracing on the unit's onNullTracing event; that handler re-targets from aggro when the
 * unit loses its trace. OnDamage records the first attacker and ends a touch move when the
 * attacker is in range. The unit and play manager are looked up lazily and cached.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaAI : MonoBehaviour {
    private float _totalTargetingTime = 1.5f;
    private EvriViaUnit _gameUnit = null;
    private EvriViaPlayManager _gamePlayManager = null;
    private int _firstAttackUnitId = 0;
    private float _elapsedTargetingTime = 0.0f;
    private static List<EvriViaUnit> _closestTargetsBuffer = new List<EvriViaUnit>();
    private static int[] _closestTargetIdsBuffer = new int[10];
    private float _remainTime = 0;
    private float _moveWaitTime = 0;
    public bool adjustsBasementHeight = true;


    /// <summary>
    /// Cached on first access through GetComponent. It returns null if the object has no
    /// EvriViaUnit, which StartAI and StopAI check for.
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
    }

    /// <summary>
    /// In level editor mode the play manager is found by the GameManager object and can be set.
    /// Otherwise it comes from EvriViaController, and setting it is ignored.
    /// </summary>
    public EvriViaPlayManager gamePlayManager
    {
        get
        {
            if (Global.isLevelEditorMode)
            {
                if (_gamePlayManager == null)
                {
                    _gamePlayManager = GameObject.Find("GameManager").GetComponent<EvriViaPlayManager>();
                }
            }
            else
            {
                if (_gamePlayManager == null)
                {
                    _gamePlayManager = EvriViaController.sharedInstance.playManager;
                }
            }
            return _gamePlayManager;
        }

        set
        {
            if (Global.isLevelEditorMode)
            {
                _gamePlayManager = value;
            }
        }
    }

    public bool isRunAI
    {
        get;
        set;
    }

    public bool isIgnoreAggro
    {
        get;
        set;
    }

    void Awake()
    {
        // Starts false so that the StartAI call from OnEnable passes its guard and subscribes.
        this.isRunAI = false;
    }

    void OnEnable()
    {
        this.StartAI();
    }

    void OnDisable()
    {
        this.StopAI();
    }
    
    void Update()
    {
        this.UpdateAI(Time.deltaTime);
    }

    public void StartAI()
    {
        // This guard keeps repeated starts from adding OnNullTracing to the event more than once.
        if (this.isRunAI)
        {
            return;
        }

        this.isRunAI = true;

        if (this.gameUnit != null)
        {
            this.gameUnit.onNullTracing += this.OnNullTracing;

            if (this.gameUnit.aggro != null)
            {
                this.gameUnit.aggro.Reset();
            }
        }
    }

    bool UpdateAI(float dt)
    {
        // This checks the controller's play manager directly, not the gamePlayManager property, so
        // it needs EvriViaController even in editor mode.
        if (!EvriViaController.sharedInstance.playManager.inBattle || !isRunAI)
        {
            return false;
        }

        // Throttles decisions. Frames only count down until _remainTime reaches zero, and a
        // completed pass resets it to 0.1 s, so targeting runs about ten times a second.
        _remainTime -= dt;
        if (_remainTime > 0)
        {
            return false;
        }

        if (!gameUnit.isAlive)
        {
            // Turning the AI off here stops further passes until StartAI runs again.
            isRunAI = false;
            return false;
        }

        if (adjustsBasementHeight)
        {
            float deadZoneY = -0.3f;
            // A unit that sinks below y = -0.3 is snapped back up to y = 0.3, keeping its x and z.
            if (gameUnit.cachedTransform.position.y < deadZoneY)
            {
                gameUnit.cachedTransform.position = new Vector3(gameUnit.cachedTransform.position.x, 0.3f, gameUnit.cachedTransform.position.z);
            }
        }

        if (gameUnit.isMoving || gameUnit.IsAffectedByCrowdControl(EvriViaUnit.CrowdControlType.Polymorph))
        {
            // This 0.5 s wait survives only if the touch-move branch below returns early;
            // otherwise the end of the pass replaces it with 0.1 s.
            _remainTime = 0.5f;
        }

        // After a touch move the AI holds off while the unit walks or stands idle. An attack ends
        // the touch move, and so does one second of accumulated idle frame time. Until then the
        // pass returns early with _remainTime still at or below zero, so this check repeats every
        // frame.
        if (gameUnit.isTouchMove)
        {
            if (gameUnit.isMoving)
            {
                _moveWaitTime = 0;
            }
            else if (gameUnit.isAttacking)
            {
                gameUnit.isTouchMove = false;
            }
            else
            {
                _moveWaitTime += dt;
                if (_moveWaitTime >= 1f)
                {
                    _moveWaitTime = 0;
                    gameUnit.isTouchMove = false;
                }
                else
                {
                    return false;
                }
            }
        }
        if (this.gamePlayManager.inBattle)
        {
            if (!gameUnit.isForcedToMove)
            {
                // By operator precedence this reads: no trace target, or (no current skill and a
                // tracing reason below Escape), or not a touch attack.
                if (gameUnit.tracingTarget == null || gameUnit.GetCurrentSkillID(true) == 0 && gameUnit.tracingReason < EvriViaUnit.TracingReason.Escape || !gameUnit.isTouchAttack)
                {
                    EvriViaUnit target = null;
                    int[] repairTargetIds = null;
                    // With aggro ignored, the target is the first living unit, in party index
                    // order, of the opposing party. A unit in neither party gets no target.
                    if (isIgnoreAggro)
                    {
                        if (gameUnit.IsMyParty())
                        {
                            EvriViaParty targetParty = gamePlayManager.otherParty;
                            for (int i = 0; i < targetParty.Count; ++i)
                            {
                                EvriViaUnit u = targetParty[i];
                                if (u != null && u.isAlive)
                                {
                                    target = u;
                                    break;
                                }
                            }
                        }
                        else if (gameUnit.IsOtherParty())
                        {
                            EvriViaParty targetParty = gamePlayManager.myParty;
                            for (int i = 0; i < targetParty.Count; ++i)
                            {
                                EvriViaUnit u = targetParty[i];
                                if (u != null && u.isAlive)
                                {
                                    target = u;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Boss and raid units with a movement speed under 0.00001, and units held
                        // still, collect the ids of their close attack targets.
                        if ((gameUnit.npcType == CytaTec.NPCType.Boss || gameUnit.npcType == CytaTec.NPCType.Raid) && gameUnit.movementSpeed < 0.00001f || !gameUnit.isMoving && gameUnit.isHoldMove)
                        {
                            List<EvriViaUnit> list = gameUnit.GetCloseAttackTargets();
                            repairTargetIds = new int[list.Count];
                            for (int i = 0, length = list.Count; i < length; ++i)
                            {
                                repairTargetIds[i] = list[i].id;
                            }
                        }

                        // The aggro table is consulted only while the unit stands still and is not
                        // tracing for a heal.
                        if (!gameUnit.isMoving && gameUnit.tracingReason != EvriViaUnit.TracingReason.Heal)
                        {
                            target = gameUnit.aggro.GetTarget();
                        }
                    }
                    // A held unit never starts an attack here, even when it has a target.
                    if (!gameUnit.isHoldMove && target != null)
                    {
                        gameUnit.Attack(target);
                    }
                }
            }
        }

        _remainTime = 0.1f;
        return true;
    }

    public void StopAI()
    {
        this.isRunAI = false;

        if (this.gameUnit != null)
        {
            this.gameUnit.onNullTracing -= this.OnNullTracing;
        }
    }

    public void OnStartTracing(EvriViaUnit me, EvriViaUnit target, EvriViaUnit.TracingReason reason)
    {
        _elapsedTargetingTime = 0.0f;
    }

    public void OnDamage(EvriViaUnit from, CytaTec.DamageInfo damage)
    {
        if (from != null)
        {
            // An id of 0 means no attacker is recorded. While the unit sleeps, every hit
            // overwrites the recorded id.
            if (this._firstAttackUnitId == 0 || this.gameUnit.isSleeping)
            {
                this._firstAttackUnitId = from.id;
            }
        }

        if (gameUnit.isTouchMove && from != null)
        {
            if (gameUnit.IsTargetInAttackRange(from))
            {
                _moveWaitTime = 0;
                gameUnit.isTouchMove = false;
            }
        }
    }

    public void OnNullTracing(EvriViaUnit me)
    {
        if (EvriViaController.sharedInstance != null && me != null && !me.isMoving)
        {
            EvriViaUnit target = me.aggro.GetTarget();
            if (target != null)
            {
                me.Attack(target);
            }
        }
    }
}
