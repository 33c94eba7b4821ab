/*
 * Drives one skill area effect that hits or captures units of the party opposing its owner. A
 * caller configures it with Set, then optionally SetSpeed, SetDirection, SetTurning and SetBuff,
 * and starts it with Run(true). Run starts the _ActionSequence coroutine, which waits the delay,
 * shows the effects for the lifetime, then destroys the object, either when that ends or when the
 * controller raises onRoundReset. While running, Update moves and spins the object and fires
 * periodic ticks. The buff chosen in SetBuff picks the mode: plain mode re-hits units on each tick
 * through the trigger, while tornado mode holds units in _units and damages them every tick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaTornado : MonoBehaviour
{
    /// <summary>
    /// Trigger contacts are ignored until _Init has sorted the children into particles and effects
    /// and created _center.
    /// </summary>
    private bool _isInitialized = false;
    private bool _isRun = false;

    private bool _followTarget = false;
    private bool _isTuring = false;
    /// <summary>
    /// Set only by SetBuff; true when the configured buff carries an EvriViaBuffTornado component,
    /// which switches trigger and tick handling to capture mode.
    /// </summary>
    private bool _isTornado = false;
    /// <summary>
    /// Pivot created by _Init as a child of this object; Update spins it at _rotateSpeed, carrying
    /// along the per-unit dummies parented to it in OnTriggerEnter.
    /// </summary>
    private Transform _center = null;
    private Transform _parent = null;
    public List<ParticleSystem> particles = new List<ParticleSystem>();
    public List<GameObject> effects = new List<GameObject>();

    private EvriViaUnit _owner = null;
    private EvriViaUnit _target = null;
    private EvriViaUnit.SkillAttackInfo _attackInfo = new EvriViaUnit.SkillAttackInfo();
    private EvriViaParty _targetParty = null;
    private int _buffId = 0;
    private int _buffLevel = 1;
    /// <summary>
    /// Round number recorded by _ActionSequence; Update ends the effect as soon as the play manager
    /// reports a different round.
    /// </summary>
    private int _currentRound = 0;
    /// <summary>
    /// Number of ticks fired so far; tick n fires on the first frame where _currentTime reaches n *
    /// _tick.
    /// </summary>
    private int _count = 0;
    private float _life = 0f;
    private float _delay = 0f;
    private float _currentTime = 0f;
    private float _tick = 0f;
    /// <summary>
    /// Units already captured in tornado mode, so each is captured once until _RemoveUnit takes it
    /// out or _SetActive(false) clears the list.
    /// </summary>
    private List<EvriViaUnit> _units = new List<EvriViaUnit>();

    private float _moveSpeed = 0f;
    private float _rotateSpeed = 0f;
    private bool _stopImmediately = false;

    private Vector3 _direction = Vector3.zero;
    private Vector3 _angle = Vector3.zero;
    private EvriViaController.RoundEventDeleagte _roundResetDelegate = null;
    private GameObject _gameObject = null;

    private Collider _collider = null;

    /// <summary>
    /// Only units whose party is _targetParty and that are not in _units are affected; components
    /// without an EvriViaUnit are skipped.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        if (_isInitialized == false)
            return;

        EvriViaUnit unit = collider.GetComponent<EvriViaUnit>();
        if (_isTornado == false)
        {
            // Plain mode does not record the unit, so it is damaged and buffed again each time the
            // collider is re-enabled on a tick while the unit is still inside.
            if (unit != null && unit.GetParty(false) == _targetParty && _units.Contains(unit) == false)
            {
                unit.SkillDamage(_owner, _attackInfo.damage, _attackInfo.trueDamage, _attackInfo.attackType, _attackInfo.elementType);
                unit.AddBuff(_buffId, _buffLevel, _owner);
            }
        }
        else
        {
            // Tornado mode skips units whose isTornado is already true, so a unit held by another
            // tornado is not captured twice.
            if (unit != null && unit.GetParty(false) == _targetParty && _units.Contains(unit) == false && unit.isTornado == false)
            {
                _units.Add(unit);

                // When the followed unit is captured, the loop keeps overwriting _target, so the
                // last party member not yet in _units becomes the new target, or null if every
                // member is captured.
                if (unit == _target)
                {
                    _target = null;
                    EvriViaUnit[] _targets = _targetParty.members.ToArray();
                    for (int i = 0; i < _targets.Length; i++)
                    {
                        EvriViaUnit target = _targets[i];
                        if (_units.Contains(target) == false)
                        {
                            _target = target;
                        }
                    }
                }

                if (_buffId != 0)
                {
                    EvriViaBuff buff = unit.AddBuff(_buffId, _buffLevel, _owner);
                    if (buff != null)
                    {
                        // A resisted crowd control still keeps the buff added above; only the
                        // dummy and the EvriViaBuffTornado setup are skipped.
                        if (unit.CheckCrowdControlResistance(_owner, EvriViaUnit.CrowdControlType.Tornado) == false)
                        {
                            EvriViaBuffTornado buffTornado = null;

                            EvriViaBuffComponent buffComponent = buff.GetComponent(typeof(EvriViaBuffTornado));
                            if (buffComponent != null)
                            {
                                buffTornado = (EvriViaBuffTornado)buffComponent;
                            }

                            if (buffTornado != null && _center != null)
                            {
                                // The dummy is a child of the spinning _center, so it circles with
                                // the tornado. It is placed one unit from the center toward the
                                // captured unit. If the unit sits exactly on the center, the
                                // direction is zero and its own position is kept instead.
                                GameObject targetObj = new GameObject("Dummy_" + unit.id);
                                targetObj.transform.parent = _center;

                                Vector3 targetPos = unit.cachedTransform.position;
                                Vector3 dir1 = targetPos - _center.transform.position;
                                float magnitude1 = dir1.magnitude;
                                if (magnitude1 > 0f)
                                {
                                    Vector3 attackDir = dir1 / magnitude1;
                                    targetPos = _center.transform.position + attackDir;
                                }
                                // Height is random between 1 and 5 in world space, which overrides
                                // any height of the unit.
                                targetPos.y = Random.Range(1f, 5f);
                                targetObj.transform.position = targetPos;
                                targetObj.transform.LookAt(_center);

                                Vector3 euler = targetObj.transform.eulerAngles;
                                // Keeps only the yaw from LookAt, so the dummy faces the center
                                // horizontally without tilting up or down.
                                targetObj.transform.eulerAngles = new Vector3(0f, euler.y, 0f);
                                buffTornado.Set(this, targetObj.transform, buff.duration - 0.5f, 0.5f, 3f, 1f, true);
                            }
                        }
                    }
                }
            }
        }
    }

    void OnEnable()
    {
        // Each enable starts with particles stopped and effect children hidden, until
        // _ActionSequence activates them.
        _SetActive(false);
    }

    void Start()
    {
        _Init();

        _isRun = false;
    }

    void Update()
    {
        // Update does nothing before _SetActive(true) or when the lifetime is zero, and
        // _currentTime does not advance then.
        if (_isRun == false || _life <= 0f)
            return;

        if (_moveSpeed > 0f)
        {
            // Follow mode steers toward the target on the tornado's own height plane, at
            // _moveSpeed units per second. It stops moving when the target is null or already at
            // the same point.
            if (_followTarget == true)
            {
                if (_target != null)
                {
                    Vector3 targetPos = _target.cachedTransform.position;
                    targetPos.y = transform.position.y;

                    Vector3 dir1 = targetPos - transform.position;
                    float magnitude1 = dir1.magnitude;
                    if (magnitude1 > 0f)
                    {
                        Vector3 attackDir = dir1 / magnitude1;
                        transform.position = transform.position + (attackDir * _moveSpeed * Time.deltaTime);
                    }
                }
            }
            else
            {
                transform.position = transform.position + (_direction * _moveSpeed * Time.deltaTime);
            }
        }

        if (_isTuring == true)
        {
            // Rotates the turning pivot by _angle each frame, so the orbit speed is degrees per
            // frame and depends on frame rate.
            _parent.Rotate(_angle);
        }

        if (_rotateSpeed > 0f)
        {
            if (_center != null)
            {
                _center.Rotate(0f, _rotateSpeed, 0f);
            }
        }

        // Example with _tick 0.5: ticks fire at 0, 0.5, 1.0 seconds and so on, at most one per
        // frame. With _tick 0 the condition holds every frame, so a tick fires each frame.
        if (_currentTime >= (_count * _tick))
        {
            _count++;

            if (_isTornado == true)
            {
                if (_attackInfo.totalDamage != 0f && _units.Count > 0)
                {
                    foreach (EvriViaUnit unit in _units)
                    {
                        if (unit != null && unit.isAlive == true)
                        {
                            unit.SkillDamage(_owner, _attackInfo);
                        }
                    }
                }
            }
            else
            {
                // In plain mode the collider is on only on tick frames and off between them when
                // _tick is positive, so units inside get a fresh trigger entry each tick.
                if (_collider != null)
                {
                    _collider.enabled = true;
                }
            }
        }
        else
        {
            if (_isTornado == false)
            {
                if (_collider != null && _tick > 0f)
                {
                    _collider.enabled = false;
                }
            }
        }

        // Stops visuals when the lifetime is passed or the round has changed; destroying the
        // object is left to _ActionSequence or the round-reset handler.
        if (_currentTime > _life || _currentRound != EvriViaController.sharedInstance.playManager.currentRound)
        {
            _SetActive(false);
        }

        _currentTime += Time.deltaTime;
    }

    /// <summary>
    /// When following, the given focusTarget is used only if it belongs to a party other than the
    /// owner's; otherwise any member of the other party is taken. Without following, the owner's
    /// current forward is used as the fixed travel direction.
    /// </summary>
    public void Set(EvriViaUnit owner, EvriViaUnit.SkillAttackInfo attackInfo, float life, float tick, float delay, bool followTarget, EvriViaUnit focusTarget = null)
    {
        _owner = owner;
        _attackInfo = attackInfo;
        _life = life;
        _tick = tick;
        _delay = delay;
        _followTarget = followTarget;

        if (_followTarget == true)
        {
            if (focusTarget == null || focusTarget.party == owner.party)
            {
                _target = owner.GetOtherParty().GetAnyMember();
            }
            else
            {
                _target = focusTarget;
            }
        }
        else
        {
            _direction = owner.transform.forward;
        }

        if (_owner != null)
        {
            _targetParty = _owner.GetOtherParty();
        }

        _SetCollider(attackInfo.targetArea);
        // Unity's built-in layer 2 is Ignore Raycast, so raycasts pass through this object.
        gameObject.layer = 2;
    }

    public void SetSpeed(float moveSpeed, float rotateSpeed)
    {
        _moveSpeed = moveSpeed;
        _rotateSpeed = rotateSpeed;
    }

    public void SetDirection(Vector3 direction)
    {
        _direction = direction;
    }

    /// <summary>
    /// A radius of zero or less leaves turning off. If the object already has a parent, that parent
    /// becomes the pivot and no radius offset is applied. Otherwise a new pivot is created at the
    /// current pose, and this object is pushed radius units along the pivot's forward axis.
    /// </summary>
    public void SetTurning(float radius, float speed)
    {
        if (radius > 0f)
        {
            _isTuring = true;
            _angle.y = speed;

            _parent = transform.parent;
            if (_parent == null)
            {
                GameObject obj = new GameObject(gameObject.name);
                obj.transform.position = transform.position;
                obj.transform.rotation = transform.rotation;
                transform.parent = obj.transform;
                _parent = obj.transform;
                _parent.name = transform.name;

                transform.localPosition = new Vector3(0f, 0f, radius);
            }
        }
    }

    public void SetBuff(int buffId, int buffLevel)
    {
        _buffId = buffId;
        _buffLevel = buffLevel;
        // A buff id of zero only clears the buff and leaves the current mode unchanged; otherwise
        // the mode follows the buff table entry for that id and level.
        if (_buffId != 0)
        {
            EvriViaBuff tableData = EvriViaController.sharedInstance.buffManager.GetBuffByID(_buffId, buffLevel);
            if (tableData != null)
            {
                EvriViaBuffTornado buffTornado = null;
        
                EvriViaBuffComponent buffComponent = tableData.GetComponent(typeof(EvriViaBuffTornado));
                if (buffComponent != null)
                {
                    buffTornado = (EvriViaBuffTornado)buffComponent;
                }

                _isTornado = buffTornado != null;
            }
        }
    }

    /// <summary>
    /// Both paths reset the tick counter and clock; Run(false) stops the sequence and hides effects
    /// but does not unsubscribe or destroy the object.
    /// </summary>
    public void Run(bool run)
    {
        _count = 0;
        _currentTime = 0f;

        if (run == true)
        {
            StartCoroutine("_ActionSequence");
        }
        else
        {
            StopCoroutine("_ActionSequence");
            _SetActive(false);
        }
    }

    /// <summary>
    /// Releases the unit two seconds later through _RemoveUnit, after which it can be captured
    /// again.
    /// </summary>
    public void EndTornado(EvriViaUnit unit)
    {
        StartCoroutine(_RemoveUnit(unit));
    }

    public EvriViaAreaIndicator ShowIndicator(EvriViaUnit.TargetAreaInfo targetInfo, float time = 3f, float yOffset = 0f)
    {
        EvriViaAreaIndicator indicator = null;

        GameObject obj = new GameObject("_indicator");
        if (time > 0f)
        {
            Destroy(obj, time);
        }

        // Only the Circle area creates an indicator; for any other area the method returns null.
        // The empty holder object is still created and destroyed after time seconds when time is
        // positive.
        switch (targetInfo.area)
        {
            case EvriViaUnit.TargetAreaInfo.Area.Circle:
                EvriViaCircleIndicator2 circleIndicator = obj.AddComponent<EvriViaCircleIndicator2>();
                circleIndicator.showsAxis = true;
                circleIndicator.rotateAxis = true;
                indicator = circleIndicator;
                break;
        }

        if (indicator != null)
        {
            indicator.Set(targetInfo.sizeValue1, targetInfo.sizeValue2);
            indicator.transform.parent = transform;
            indicator.transform.localPosition = Vector3.zero + (new Vector3(0f, yOffset));
            indicator.transform.localEulerAngles = Vector3.zero;
            indicator.transform.localScale = Vector3.one;

            if (_owner != null)
            {
                // Cyan marks an owner from the My party and red any other party; with no owner the
                // indicator keeps its default color.
                if (_owner.party.type == EvriViaParty.Type.My)
                {
                    indicator.color = Color.cyan;
                }
                else
                {
                    indicator.color = Color.red;
                }
            }
        }

        return indicator;
    }

    private void _Init()
    {
        if (_isInitialized == false)
        {
            // Runs once: children with a ParticleSystem go into particles, and every other child
            // goes into effects.
            int childrenCount = transform.childCount;
            for (int i = 0; i < childrenCount; i++)
            {
                Transform child = transform.GetChild(i);

                if (child.GetComponent<ParticleSystem>() != null)
                {
                    particles.Add(child.GetComponent<ParticleSystem>());
                }
                else
                {
                    effects.Add(child.gameObject);
                }
            }

            _isInitialized = true;

            if (_center == null)
            {
                GameObject center = new GameObject("Dummy");
                if (center != null)
                {
                    _center = center.transform;
                    _center.parent = transform;
                    _center.localPosition = Vector3.zero;
                    _center.localEulerAngles = Vector3.zero;
                }
            }
        }
    }

    /// <summary>
    /// With immediately set, particle objects are also switched on or off, not just played or
    /// stopped. Deactivation also empties _units, releasing every captured unit from damage ticks.
    /// </summary>
    private void _SetActive(bool active, bool immediately = false)
    {
        _isRun = active;

        if (active == true)
        {
            _Init();

            if (particles.Count > 0)
            {
                foreach (ParticleSystem ps in particles)
                {
                    ps.Play(true);

                    if (immediately == true)
                    {
                        ps.gameObject.SetActive(true);
                    }
                }
            }

            if (effects.Count > 0)
            {
                foreach (GameObject fx in effects)
                {
                    if (fx != null)
                    {
                        fx.SetActive(true);
                    }
                }
            }
        }
        else
        {
            if (particles.Count > 0)
            {
                foreach (ParticleSystem ps in particles)
                {
                    ps.Stop(true);

                    if (immediately == true)
                    {
                        ps.gameObject.SetActive(false);
                    }
                }
            }

            if (effects.Count > 0)
            {
                foreach (GameObject fx in effects)
                {
                    if (fx != null)
                    {
                        fx.SetActive(false);
                    }
                }
            }

            if (_units != null)
            {
                _units.Clear();
            }
        }
    }

    /// <summary>
    /// Hides everything at once, records the round and subscribes to onRoundReset. The wait for
    /// _delay comes before activation, and the wait for _life before the clean-up. _units is
    /// replaced with a new list for each run.
    /// </summary>
    private IEnumerator _ActionSequence()
    {
        _SetActive(false, true);

        _currentRound = EvriViaController.sharedInstance.playManager.currentRound;
        _roundResetDelegate = new EvriViaController.RoundEventDeleagte(_OnRoundReset);
        _gameObject = this.gameObject;
        if (_roundResetDelegate != null)
        {
            EvriViaController.sharedInstance.onRoundReset += _roundResetDelegate;
        }

        _units = new List<EvriViaUnit>();

        yield return new WaitForSeconds(_delay);
        _SetActive(true, true);
        yield return new WaitForSeconds(_life);
        _SetActive(false);

        // Calling the reset handler directly unsubscribes and destroys the object at the normal
        // end of life, the same as a round reset would.
        _OnRoundReset(_currentRound);
    }

    /// <summary>
    /// After removal, a null target is refilled with the last party member not in _units, as in
    /// OnTriggerEnter.
    /// </summary>
    private IEnumerator _RemoveUnit(EvriViaUnit unit)
    {
        yield return new WaitForSeconds(2f);

        if (unit != null && _units.Contains(unit))
        {
            _units.Remove(unit);
        }

        if (_target == null)
        {
            EvriViaUnit[] _targets = _targetParty.members.ToArray();
            for (int i = 0; i < _targets.Length; i++)
            {
                EvriViaUnit target = _targets[i];
                if (_units.Contains(target) == false)
                {
                    _target = target;
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribes first so a destroyed object is not called again. Clearing _gameObject makes a
    /// second call, through the event or the end of _ActionSequence, a no-op.
    /// </summary>
    private void _OnRoundReset(int currentRound)
    {
        if (_roundResetDelegate != null)
        {
            EvriViaController.sharedInstance.onRoundReset -= _roundResetDelegate;
        }
        if (_gameObject != null)
        {
            Destroy(_gameObject);
            _gameObject = null;
        }
    }

    /// <summary>
    /// An existing Collider is kept as is. Otherwise a trigger SphereCollider of radius sizeValue1
    /// is added, but only for the Circle area. For other areas with no collider, _collider stays
    /// null, so tick toggling is skipped.
    /// </summary>
    private void _SetCollider(EvriViaUnit.TargetAreaInfo areaInfo)
    {
        if (transform.GetComponent<Collider>() == null)
        {
            if (areaInfo.area.Equals(EvriViaUnit.TargetAreaInfo.Area.Circle))
            {
                SphereCollider attackCollider = gameObject.GetComponent<SphereCollider>();
                if (attackCollider == null)
                {
                    attackCollider = gameObject.AddComponent<SphereCollider>();
                }
                attackCollider.isTrigger = true;
                attackCollider.radius = areaInfo.sizeValue1;
            }
        }
        _collider = transform.GetComponent<Collider>();
    }
}
