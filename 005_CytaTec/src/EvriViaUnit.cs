/*
 * Drives one battle unit on a Unity GameObject: its stats, HP and shield, movement through the RVO
 * agent or by a direct step, chasing and auto-attacking a traced target, skills, buffs and
 * debuffs, crowd-control counters, visual effects and area targeting. For a living unit, Update
 * runs regen, movement, tracing, buff timers and effect timers in that order each frame; for a
 * dead unit it only runs the sinking animation. Every unit enters the static _list in Awake, and
 * id lookups, target picks and area searches all scan that shared list, while
 * _tracingTargetRefCountDict counts how many units trace each unit id. Damage and Heal hand
 * negative amounts to each other, feed the aggro object and report to
 * EvriViaController.sharedInstance when it exists. Die and then MarkUnitDead end a life, and Regen
 * starts a new one. Awake must run before anything else, because it builds the model measurements,
 * colliders, navigation components and aggro state that the rest reads.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.RVO;

public class EvriViaUnit : MonoBehaviour
{
    #region Types

    /// <summary>
    /// Values index _crowdControlRefCounts directly, so each entry is a counter slot. Count is not
    /// a state but the array length, so any new state must go before it.
    /// </summary>
    public enum CrowdControlType
    {
        Stunned,        // 발동 시 혼절 상태가 됩니다.
        Knockback,      // 발동 시 뒤로 밉니다.
        Knockup,        // 발동 시 공중에 뜹니다.
        Snared,         // 발동 시 포박 상태가 됩니다.
        Charmed,        // 발동 시 매혹 상태가 됩니다.
        Invincible,     // 발동 시 피해를 입지 않습니다.
        Durable,        // 발동 시 체력이 소모되지 않습니다.
        Polymorph,      // 폴리모프 상태가 됩니다.
        Frozen,         // 빙결 상태가 됩니다.
        Silenced,       // 침묵 상태가 됩니다.
        Sleep,          // 수면 상태가 됩니다.
        Poisoned,       // 독 상태가 됩니다.
        Burned,         // 발동 시 화상 상태가 됩니다.
        Slowed,         // 둔화 상태가 됩니다.
        Bleed,          // 출혈 상태가 됩니다.
        Fear,           // 공포 상태가 됩니다.
        Tornado,        // 토네이도에 휩쓸림
        Count,
    }
    
    /// <summary>
    /// Bit flags, so one buff can carry several debuffs at once; for example Poison | Burn is 6.
    /// GetCurrentDebuff ORs the flags of all enabled buffs, and HasDebuff needs every requested bit
    /// to be set.
    /// </summary>
    public enum DebuffType
    {
        None = 0,
        Bleed = 1 << 0,
        Poison = 1 << 1,
        Burn = 1 << 2,
        Sleep = 1 << 3,
        Stun = 1 << 4,
        Freeze = 1 << 5,
        Silence = 1 << 6,
        Slow = 1 << 7,
    }

    /// <summary>
    /// Order matters: _ProcessMoving tests tracingReason &gt;= Attack, so Attack, Heal and Escape
    /// all count as combat reasons for turning toward the target.
    /// </summary>
    public enum TracingReason
    {
        None,
        Trace,
        Attack,
        Heal,
        Escape,
    }

    /// <summary>
    /// Describes who a skill hits. party picks allies or enemies relative to the caster, target
    /// picks the root unit the area is built around, and area picks the shape that
    /// _GetFilteredUnitsUsingAreaFlags tests.
    /// </summary>
    public struct TargetAreaInfo {
        public enum Party {
            Enemy,
            Ally,
        }
        
        public enum Target {
            Ally,
            Enemy,
            Self,
            Position,
            Random,
        }
        
        public enum Area {
            Single,
            Rectangle,
            Circle,
            Arc,
            All,
        }
            
        public Party party;
        public Target target;
        public Area area;
        // Area Info
        // Rectangle : Width, Height, Direction
        // Circle : Radius, Position
        // Arc : Radius, Angle, Direction
        public float sizeValue1, sizeValue2;
        /// <summary>
        /// Used as the area centre only when target is Position; in every other case the root
        /// unit's own position is the centre.
        /// </summary>
        public Vector3 position;
        /// <summary>
        /// A zero vector falls back to the root unit's forward direction.
        /// </summary>
        public Vector3 direction;
    }

    public delegate void SimpleEventDelegate();
    public delegate void SimpleUnitEventDelegate(EvriViaUnit me);
    public delegate void HitStartEventDelegate(bool isCritical, TracingReason tracingReason);
    public delegate void HitEndEventDelegate(float actualDamage, bool isCritical, TracingReason tracingReason);
    public delegate void DamageEventDelegate(EvriViaUnit from, CytaTec.DamageInfo damage);
    public delegate void SkillEventDelegate(EvriViaUnit me, int skillID, SkillTargetBufferInfo info, bool isCritical);
    public delegate void TraceEventDelegate(EvriViaUnit me, EvriViaUnit target, TracingReason reason);
    public delegate void SkillChargingEventDelegate(float progress = 0f);
    public delegate void SkillDragEventDelegate(Vector3 pos, EvriViaUnit unit, bool isCritical = false);
    public delegate void PlayAnimationDelegate(string clipName);
    public delegate void DieEventDelegate(EvriViaUnit me, EvriViaUnit from);
    public delegate void CrowdControlEventDelegate(EvriViaUnit me, CrowdControlType cc);
    public delegate void DebuffEventDelegate(EvriViaUnit me, DebuffType debuff);
    public delegate void BuffEventDelegate(EvriViaUnit unit, EvriViaBuff buff);
    public delegate void CharmEventDelegate(EvriViaUnit me, EvriViaUnit from);

    /// <summary>
    /// Compares enum values directly and hashes by the underlying int, so it can serve as the
    /// equality comparer of a set or dictionary keyed by CrowdControlType.
    /// </summary>
    public struct CrowdControlTypeComparator : IEqualityComparer<CrowdControlType>
    {
        public bool Equals(CrowdControlType a, CrowdControlType b)
        {
            return a == b;
        }

        public int GetHashCode(CrowdControlType val)
        {
            return (int)val;
        }
    }

    /// <summary>
    /// Where a skill is aimed: a ground point, a unit, or both. Regen and EndSkill reset it to
    /// position (0, -100, 0) with no target.
    /// </summary>
    public struct SkillTargetBufferInfo
    {
        public Vector3 position;
        public EvriViaUnit target;
        
        public SkillTargetBufferInfo(Vector3 newPos, EvriViaUnit newTarget)
        {
            target = newTarget;
            position = newPos;
        }
    }

    public struct AttackMotionEffectInfo
    {
        public string clipName;
        public GameObject prefab;
    }

    /// <summary>
    /// A reference type, so the unit can hand out Clone copies. attackProjectileInfo and
    /// healProjectileInfo clone on both get and set, so editing a returned object never changes the
    /// stored one.
    /// </summary>
    public class ProjectileInfo
    {
        public GameObject launchEffectPrefab;
        public GameObject shotEffectPrefab;
        public GameObject burstEffectPrefab;

        public float speed;
        public float rotationSpeed;

        public int chainCount;
        public float chainRange;
        public float chainAdditiveDamage;
        public bool chainAcceptsDuplicate;

        public float airborneDuration;
        public float airborneFlightTime;
        public float airborneHeight;
        public float airborneLength;
        public bool airborneAnimation;

        public int buffId;
        public int buffLevel;
        
        public bool isGM;

        /// <summary>
        /// Screen shake values start at zero and the constructor leaves them there.
        /// </summary>
        public float shakeDuration = 0;
        public float shakeScale = 0;

        /// <summary>
        /// Defaults: speed 30, one chain hop within range 4 with no extra damage per hop, and buff
        /// id 0, which SkillAttack-style checks treat as no buff.
        /// </summary>
        public ProjectileInfo()
        {
            launchEffectPrefab = null;
            shotEffectPrefab = null;
            burstEffectPrefab = null;

            speed = 30;
            rotationSpeed = 5.0f;

            chainCount = 1;
            chainRange = 4;
            chainAdditiveDamage = 0.0f;
            chainAcceptsDuplicate = false;

            buffId = 0;
            buffLevel = 1;
            
            isGM = true;
        }

        /// <summary>
        /// MemberwiseClone copies field values only, so the three prefab fields still point at the
        /// same GameObjects as the source.
        /// </summary>
        public ProjectileInfo Clone()
        {
            return (ProjectileInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// Bookkeeping for one effect started by ShowEffect, stored in _effectDict under the effect
    /// name. remainedTime counts down in _ProcessEffects unless infinite is set, and skillID lets
    /// HideEffect(int) remove all effects of one skill.
    /// </summary>
    private class _EffectInfo
    {
        public GameObject effect;
        public float remainedTime;
        public bool infinite;
        public int skillID;
        public bool isLocal;
    }

    /// <summary>
    /// Parameters for SkillAttack and SkillDamage: the target area, an optional buff for each hit
    /// unit, and the damage terms. damage and bonusDamage together multiply the caster's sent
    /// damage, while trueDamage is added without scaling.
    /// </summary>
    public struct SkillAttackInfo
    {
        public TargetAreaInfo targetArea;
        public int buffId;
        public int buffLevel;
        public float damage;
        public float trueDamage;
        public float bonusDamage;
        public float aggro; // 타겟에게 부여하는 어그로 수치

        public CytaTec.AttackType attackType;
        public CytaTec.ElementType elementType;

        public TargetAreaInfo.Target target { get { return targetArea.target; } }
        public TargetAreaInfo.Area area { get { return targetArea.area; } }
        /// <summary>
        /// Multiplier on the caster's base damage; for example, damage 1.5 and bonusDamage 0.2
        /// scale it by 1.7.
        /// </summary>
        public float totalDamage { get { return damage + bonusDamage; } }
    }

    #endregion

    #region Constants

    /// <summary>
    /// Base radius for the "close to target" check. isCloseToTarget adds both units'
    /// attackRangeOffset to it, and gizmos draw it in green.
    /// </summary>
    public const float CLOSE_RANGE = 2.5f;
    /// <summary>
    /// Key in _effectDict under which Polymorph stores the replacement model. When HideEffect
    /// removes this key, it restores the original model.
    /// </summary>
    private const string _polymorphModelEffectName = "_EvriViaUnit_polymorph_model";

    #endregion

    #region Static Variables

    /// <summary>
    /// Shared by all units. The hpRegenWaitTime property keeps it at 0.1 seconds or more.
    /// </summary>
    private static float _hpRegenWaitTime = 1.0f; // 체력 재생 대기 시간

    /// <summary>
    /// Registry of every unit, indexed by slot. OnDestroy sets a slot to null instead of removing
    /// it, and _IssueUnitID fills the first null slot, so every scan of this list must skip nulls.
    /// </summary>
    private static List<EvriViaUnit> _list = new List<EvriViaUnit>(16);
    /// <summary>
    /// Never reused: each new unit takes the next value, even when it refills an old slot, so ids
    /// stay unique for the session.
    /// </summary>
    private static int _idIncremental;

    /// <summary>
    /// Shared counter for buff seq numbers; _IssueBuffSeq keeps the value it hands out positive.
    /// </summary>
    private static int _buffSeqIncremental;

    /// <summary>
    /// Maps a unit id to the number of units currently tracing that unit. _Trace raises and lowers
    /// the counts, and Die lowers its own target's count by hand.
    /// </summary>
    private static Dictionary<int, int> _tracingTargetRefCountDict = new Dictionary<int, int>();

    /// <summary>
    /// Scratch buffers shared by every unit. _CalculateTotalStatsOfStatInfo clears and refills them
    /// on each call, so their contents only mean something during that call.
    /// </summary>
    private static CytaTec.StatBuffer _accumulatedBuffCoefficientBuffer = new CytaTec.StatBuffer();
    private static CytaTec.StatBuffer _accumulatedBuffConstantBuffer = new CytaTec.StatBuffer();

    #endregion

    #region Variables

    /// <summary>
    /// Created and initialised by Regen, which Awake calls. Damage, Heal, AddBuff and Die can
    /// therefore use it without null checks once Awake has run.
    /// </summary>
    public EvriViaAggro aggro;

    /// <summary>
    /// Backing field for party. Read it through GetParty(true) to get the unit's own party even
    /// while it is charmed.
    /// </summary>
    private EvriViaParty _party;

    private GameObject _cachedGameObject;
    private Transform _cachedTransform;

    private EvriViaEntity _entity;
    private EvriViaUnitAnimator _animator;

    private CytaTec.StatInfo _statInfo;
    private float _currentHP;
    private float _currentShield;

    private bool _isSilenced;
    private bool _ignoresStun;
    private bool _ignoresMovementObstruction;

    public Dictionary<int, int> skillDict = new Dictionary<int, int>();

    public bool containClearCondition = false;
    
    public float animationSpeed = 1;

    /// <summary>
    /// Base movability flag. The isMovable getter also folds in stun, snare and sleep.
    /// </summary>
    private bool _isMovable = true;
    private bool _enablesNavMeshComponent = true;
    private bool _canAttack = true;
    private bool _rotatesToAttackTarget = true;

    /// <summary>
    /// Stored as private clones; see ProjectileInfo.
    /// </summary>
    private ProjectileInfo _attackProjectileInfo;
    private ProjectileInfo _healProjectileInfo;
    private AttackMotionEffectInfo[] _attackMotionEffectInfos = new AttackMotionEffectInfo[0];

    private Transform _attackPoint;
    private Transform _hudPoint;

    /// <summary>
    /// The unit that currently controls this one. A non-null value means charmed, and it makes
    /// party report the charmer's party.
    /// </summary>
    private EvriViaUnit _charmer;

    private GameObject _model;

    // Components
    private EvriViaUnitCCManager _ccManager;
    private EvriViaUnitEffectManager _effectManager;
    
    // -- for NavMesh
    private Seeker _seeker;
    private RVOAgent _rvoAgent;
    private Pathfinding.RVO.RVOController _rvoController;
    private NavmeshCut _navmeshCut;

    // -- for Shadow
    private FS_ShadowSimple _shadowSimple;
    
    private EvriViaHighlightingEffect _highlightingEffect;
    private float _defaultHighlightOutlineWidth;
    
    private float _currentObjectSize;       // max(model width) * 0.5
    private float _currentObjectHeight;     // max(model height)
    /// <summary>
    /// Created on demand by MakeDefaultCollider and resized each time the model changes.
    /// </summary>
    private CapsuleCollider _defaultCollider;
    private BoxCollider _defaultCollider2;
    
    // Events
    public event EvriViaUnit.SimpleEventDelegate onHit;
    public event DamageEventDelegate onDamage;
    public event HitStartEventDelegate onHitStart;
    public event HitEndEventDelegate onHitEnd;
    public event DieEventDelegate onDie;
    public event DieEventDelegate onDead;
    public event SimpleEventDelegate onRegen;
    public event SimpleUnitEventDelegate onRevive;
    public event SimpleEventDelegate onHPChange;
    public event SimpleEventDelegate onMPChange;
    public event SimpleEventDelegate onShieldChange;
    public event SimpleUnitEventDelegate onNullTracing;
    public event TraceEventDelegate onStartTracing;
    public event TraceEventDelegate onEndTracing;
    public event SkillEventDelegate onStartSkill;
    public event SkillEventDelegate onEndSkill;
    public event SimpleUnitEventDelegate onHPZero;
    public event CrowdControlEventDelegate onStartCC;
    public event CrowdControlEventDelegate onEndCC;
    public event DebuffEventDelegate onAddDebuff;
    public event CrowdControlEventDelegate onResistCC;
    public event SimpleUnitEventDelegate onChangeStat;
    public event BuffEventDelegate onAddBuff;
    public event BuffEventDelegate onBuffOverlap;
    public event BuffEventDelegate onEndBuff;
    public event CharmEventDelegate onStartCharmed;
    public event CharmEventDelegate onEndCharmed;

    #endregion

    #region Main Properties

    public int id { get; private set; }

    /// <summary>
    /// Adding 0.5 before the int cast rounds a non-negative stat to the nearest whole number: 4.6
    /// gives 5 and 4.4 gives 4.
    /// </summary>
    public int level
    {
        get { return _statInfo != null ? (int)(_statInfo.inputs[CytaTec.StatType.Level] + 0.5) : 0; }
    }

    /// <summary>
    /// Same rounding as level.
    /// </summary>
    public int grade
    {
        get { return _statInfo != null ? (int)(_statInfo.inputs[CytaTec.StatType.Grade] + 0.5) : 0; }
    }

    public int activeSkillId01 { get; set; }
    public int activeSkillId02 { get; set; }

    public CytaTec.JobType job
    {
        get { return _statInfo != null ? _statInfo.job : CytaTec.JobType.Warrior; }
    }

    public CytaTec.ElementType element
    {
        get { return _statInfo != null ? _statInfo.element : CytaTec.ElementType.None; }
    }

    public CytaTec.GenderType gender
    {
        get { return _statInfo != null ? _statInfo.gender : CytaTec.GenderType.None; }
    }

    public CytaTec.NPCType npcType { get; set; }
    public CytaTec.NPCResistType npcResistType { get; set; }

    public Transform back { get; private set; }

    public CytaTec.TableType tableType
    {
        get { return _statInfo != null ? _statInfo.tableType : CytaTec.TableType.None; }
    }

    /// <summary>
    /// The effective party. While a living charmer controls the unit, this is the charmer's party,
    /// so targeting and ally checks treat the unit as a member of that party.
    /// </summary>
    public EvriViaParty party
    {
        get
        {
            if (charmer != null && charmer.isAlive)
            {
                return charmer.party;
            }

            // Assigning null goes through the setter, which creates a new Unknown party and adds
            // this unit, so the getter never returns null.
            if (_party == null)
            {
                party = null;
            }

            return _party;
        }
        set
        {
            EvriViaParty oldParty = _party;

            // A different party moves the unit: a null value becomes a new Unknown party, the unit
            // leaves the old party, and it joins the new one.
            if (oldParty != value || oldParty == null)
            {
                if (value == null)
                {
                    value = new EvriViaParty(EvriViaParty.Type.Unknown);
                }

                _party = value;

                if (oldParty != null)
                {
                    oldParty.RemoveUnit(this);
                }

                value.AddUnit(this);
            }
            else if (!oldParty.members.Contains(this))
            {
                // Setting the same party again only re-adds the unit when it is missing from that
                // party's members.
                oldParty.AddUnit(this);
            }
        }
    }

    /// <summary>
    /// Caches the Unity lookups, so later reads avoid calling gameObject and transform again.
    /// </summary>
    public GameObject cachedGameObject
    {
        get
        {
            if (_cachedGameObject == null)
            {
                _cachedGameObject = this.gameObject;
            }

            return _cachedGameObject;
        }
    }

    public Transform cachedTransform
    {
        get
        {
            if (_cachedTransform == null)
            {
                _cachedTransform = this.transform;
            }

            return _cachedTransform;
        }
    }

    /// <summary>
    /// Looked up once on this transform and then cached; it stays null if the component is absent.
    /// </summary>
    public EvriViaEntity entity
    {
        get
        {
            if (_entity == null)
            {
                _entity = this.transform.GetComponent<EvriViaEntity>();
            }

            return _entity;
        }
    }

    /// <summary>
    /// Finds the animator in the children, or adds one to this object, and then links it back to
    /// this unit. The first read can therefore create a component.
    /// </summary>
    public EvriViaUnitAnimator animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponentInChildren<EvriViaUnitAnimator>();

                if (_animator == null)
                {
                    _animator = cachedGameObject.AddComponent<EvriViaUnitAnimator>();
                }

                _animator.gameUnit = this;
            }

            return _animator;
        }
    }

    /// <summary>
    /// Assigning new stats also calls Regen, which refills HP and shield from the new totals and
    /// ends non-passive buffs.
    /// </summary>
    public CytaTec.StatInfo statInfo
    {
        get { return _statInfo; }
        set
        {
            _statInfo = value;
            Regen ();
        }
    }

    public int infoId
    {
        get
        {
            if (_statInfo != null)
            {
                return _statInfo.id;
            }

            return 0;
        }
    }
    
    public long seq
    {
        get
        {
            if (_statInfo != null)
            {
                return _statInfo.seq;
            }

            return 0;
        }
    }
    
    // seq alias
    public long unitSeq { get { return seq; } }
    
    /// <summary>
    /// Returns a copy, so callers can iterate over it while buffs are added or removed.
    /// </summary>
    public EvriViaBuff[] buffs
    {
        get { return _buffs.ToArray(); }
    }

    public Vector3 velocity { get; private set; }

    /// <summary>
    /// A negative movement speed stat counts as zero, and a unit without stats cannot move.
    /// </summary>
    public float movementSpeed
    {
        get { return _statInfo != null ? Mathf.Max(0.0f, (float)_statInfo[CytaTec.StatType.MovementSpeed]) : 0.0f; }
    }

    // General Properties

    public bool isMovable
    {
        // The unit can move only if the base flag is set and no stun, snare or sleep is active.
        get { return _isMovable && !isStunned && !isSnared && !isSleeping; }
        set
        {
            // The setter works through the Snared counter. Turning movability off starts one
            // Snared reference and turning it on ends one, so snares from other sources still keep
            // the unit snared.
            if (_isMovable != value)
            {
                _isMovable = value;

                if (_isMovable)
                {
                    EndCrowdControl(CrowdControlType.Snared);
                }
                else
                {
                    StartCrowdControl(CrowdControlType.Snared);
                }
            }
        }
    }

    /// <summary>
    /// With navigation on, the RVO state decides: the controller must be unlocked and the agent
    /// must not have reached its target. With navigation off, any velocity above 0.1 units per
    /// second (squared magnitude 0.01) counts as moving.
    /// </summary>
    public bool isMoving
    {
        get
        {
            if (usesNavMesh)
            {
                return _rvoController != null && _rvoAgent != null && !_rvoController.locked && !_rvoAgent.TargetReached;
            }
            else
            {
                return velocity.sqrMagnitude > 0.01f;
            }
        }
    }

    public bool isForcedToMove { get; private set; }

    /// <summary>
    /// Turns the RVO agent and controller on or off. If the unit is moving at that moment,
    /// usesNavMesh follows the new value, and when it turns on, the agent gets the current
    /// destination again.
    /// </summary>
    public bool enablesNavMeshComponent
    {
        get { return _enablesNavMeshComponent; }
        set
        {
            if(_enablesNavMeshComponent != value)
            {
                _enablesNavMeshComponent = value;
                
                if (isMoving)
                {
                    usesNavMesh = value;

                    if (usesNavMesh)
                    {
                        _rvoAgent.SetTarget(_destination, false);
                    }
                }

                if (_rvoAgent != null)
                {
                    _rvoAgent.enabled = value;
                }

                if (_rvoController != null)
                {
                    _rvoController.enabled = value;
                }
            }
        }
    }

    public bool isAlive { get; private set; }
    public bool isDead { get; private set; }

    // HP Properties

    public float currentHP
    {
        get
        {
            return _currentHP;
        }

        // Raises onHPChange and tells the controller only when the value actually changes, so
        // setting the same HP again is silent.
        private set
        {
            if (_currentHP != value)
            {
                _currentHP = value;
                
                if (onHPChange != null)
                {
                    onHPChange();
                }

                if (EvriViaController.sharedInstance != null)
                {
                    EvriViaController.sharedInstance.OnUnitHPChange(this);
                }
            }
        }
    }

    public float currentShield
    {
        get
        {
            return _currentShield;
        }

        private set
        {
            if (_currentShield != value)
            {
                _currentShield = value;
                
                if (onShieldChange != null)
                {
                    onShieldChange();
                }
            }
        }
    }

    /// <summary>
    /// Without stats this is 1, so ratio math such as currentHP / totalHP never divides by zero.
    /// </summary>
    public float totalHP
    {
        get { return _statInfo != null ? (float)_statInfo[CytaTec.StatType.HP] : 1; }
    }

    public float totalShield
    {
        get { return _statInfo != null ? (float)_statInfo[CytaTec.StatType.Shield] : 0; }
    }

    // Attack Properties

    public EvriViaUnit tracingTarget { get; private set; }

    public TracingReason tracingReason { get; private set; }

    /// <summary>
    /// Measures distance on the XZ plane only and ignores height. Example: two offsets of 0.5 give
    /// a threshold of 3.5, so a target 3 units away horizontally counts as close.
    /// </summary>
    public bool isCloseToTarget
    {
        get
        {
            if (tracingTarget != null)
            {
                float threshold = CLOSE_RANGE + attackRangeOffset + tracingTarget.attackRangeOffset;
                Vector3 targetPos = tracingTarget.cachedTransform.position;
                Vector3 curPos = cachedTransform.position;
                return new Vector2(targetPos.x - curPos.x, targetPos.z - curPos.z).sqrMagnitude <= threshold * threshold;
            }

            return false;
        }
    }

    public bool isTargetInAttackRange
    {
        get { return IsTargetInAttackRange(tracingTarget); }
    }

    /// <summary>
    /// Builds a new list on every call. True means at least one living, non-invincible enemy,
    /// gimmicks included, is inside attack range.
    /// </summary>
    public bool haveCloseAttackTarget
    {
        get
        {
            return GetCloseAttackTargets(true).Count > 0;
        }
    }

    public EvriViaUnit skillTarget
    {
        get
        {
            return _skillTargetBufferInfo.target;
        }
    }

    public SkillTargetBufferInfo skillTargetBufferInfo
    {
        get { return _skillTargetBufferInfo; }
    }

    public float attackSpeed
    {
        get { return _statInfo != null ? (float)_statInfo[CytaTec.StatType.AttackSpeed] : 0.0f; }
    }

    public float attackRange
    {
        get { return _statInfo != null ? (float)_statInfo[CytaTec.StatType.AttackRange] : 4.0f; }
    }

    public float attackRangeOffset { get; set; }

    public ProjectileInfo attackProjectileInfo
    {
        get { return _attackProjectileInfo != null ? _attackProjectileInfo.Clone() : null; }

        set
        {
            _attackProjectileInfo = value != null ? value.Clone() : null;
        }
    }

    public ProjectileInfo healProjectileInfo
    {
        get { return _healProjectileInfo != null ? _healProjectileInfo.Clone() : null; }

        set
        {
            _healProjectileInfo = value != null ? value.Clone() : null;
        }
    }

    /// <summary>
    /// A null value is ignored. A new array makes the animator rebuild its attack motion effects.
    /// </summary>
    public AttackMotionEffectInfo[] attackMotionEffectInfos
    {
        get {
            return _attackMotionEffectInfos;
        }
        set
        {
            if(value != null)
            {
                _attackMotionEffectInfos = value;
                animator.InitAttackMotionEffects();
            }
        }
    }
    
    /// <summary>
    /// Attacking needs the base flag, no stun, sleep, fear or polymorph, and a positive attack
    /// speed stat, so a unit without stats never attacks.
    /// </summary>
    public bool canAttack
    {
        get
        {
            float atkSpeed = 0f;

            if( _statInfo != null)
            {
                atkSpeed = (float)_statInfo[CytaTec.StatType.AttackSpeed];
            }
            
            return _canAttack && !isStunned && !isSleeping && !isFeared && !_polymorph && atkSpeed > 0f;  // 기절 상태가 아닐 때만 공격합니다.
        }

        set
        {
            _canAttack = value;
        }
    }

    public bool canAttackMyParty { get; set; }

    public bool isAttacking { get; private set; }

    public bool isTouchAttack { get; set; }

    public bool isTouchMove { get; set; }

    public bool continuesAttackingEvenIfTargetOutside { get; set; }

    public bool rotatesToAttackTarget
    {
        get { return _rotatesToAttackTarget; }
        set { _rotatesToAttackTarget = value; }
    }

    /// <summary>
    /// Looks once for a child named AttackPoint and falls back to the unit's own transform.
    /// </summary>
    public Transform attackPoint
    {
        get
        {
            if (_attackPoint == null)
            {
                _attackPoint = cachedTransform.Find("AttackPoint");

                if (_attackPoint == null)
                {
                    _attackPoint = cachedTransform;
                }
            }

            return _attackPoint;
        }
    }

    public Transform hitPoint { get; set; }

    public Vector3 hitPointOffset { get; set; }

    /// <summary>
    /// If no HudPoint child exists, creates one at the model height measured by _LoadModel, so it
    /// should first be read after the model is set.
    /// </summary>
    public Transform hudPoint
    {
        get
        {
            if (_hudPoint == null)
            {
                _hudPoint = cachedTransform.Find("HudPoint");

                if (_hudPoint == null)
                {
                    _hudPoint = new GameObject("HudPoint").transform;
                    _hudPoint.parent = cachedTransform;

                    _hudPoint.localPosition = new Vector3(0, _currentObjectHeight, 0);
                    _hudPoint.localRotation = Quaternion.identity;
                    _hudPoint.localScale = Vector3.one;
                }
            }

            return _hudPoint;
        }

        set
        {
            _hudPoint = value;
        }
    }

    public GameObject partyRune { get; set; }
    public GameObject selectRune { get; set; }

    // CC Properties

    public bool isInvincible
    {
        // Invincibility is the Invincible counter. Setting false clears every reference at once,
        // not just one.
        get { return IsAffectedByCrowdControl(CrowdControlType.Invincible); }

        set
        {
            if (value)
            {
                StartCrowdControl(CrowdControlType.Invincible);
            }
            else
            {
                EndCrowdControl(CrowdControlType.Invincible, true); // 강제로 효과를 멈춥니다.
            }
        }
    }

    public bool isStunned { get { return IsAffectedByCrowdControl(CrowdControlType.Stunned); } }
    public bool isTornado { get { return IsAffectedByCrowdControl(CrowdControlType.Tornado); } }
    /// <summary>
    /// These states count as active through either the crowd-control counter or a matching debuff
    /// flag on an enabled buff.
    /// </summary>
    public bool isFrozen { get { return IsAffectedByCrowdControl(CrowdControlType.Frozen) || HasDebuff(DebuffType.Freeze); } }
    public bool isPoisoned { get { return IsAffectedByCrowdControl(CrowdControlType.Poisoned) || HasDebuff(DebuffType.Poison); } }
    /// <summary>
    /// Also true while the manual silence flag is set; that flag is separate from the counters.
    /// </summary>
    public bool isSilenced { get { return _isSilenced || IsAffectedByCrowdControl(CrowdControlType.Silenced) || HasDebuff(DebuffType.Silence); } set { _isSilenced = value; } }
    public bool isSnared { get { return IsAffectedByCrowdControl(CrowdControlType.Snared); } }
    public bool isCharmed { get { return _charmer != null; } }
    public bool isSleeping { get { return IsAffectedByCrowdControl(CrowdControlType.Sleep) || HasDebuff(DebuffType.Sleep); } }
    public bool isFeared { get { return IsAffectedByCrowdControl(CrowdControlType.Fear); } }
    public bool isKnockBacked { get { return IsAffectedByCrowdControl(CrowdControlType.Knockback) || IsAffectedByCrowdControl(CrowdControlType.Knockup); } }

    /// <summary>
    /// Either Durable or Invincible stops HP loss in Damage, but shields are still used up.
    /// </summary>
    public bool ignoresDamage
    {
        get { return IsAffectedByCrowdControl(CrowdControlType.Durable) || IsAffectedByCrowdControl(CrowdControlType.Invincible); }

        set
        {
            if (value)
            {
                StartCrowdControl(CrowdControlType.Durable);
            }
            else
            {
                EndCrowdControl(CrowdControlType.Durable, true); // 강제로 효과를 멈춥니다.
            }
        }
    }

    public bool ignoresDamagePhysical { get; set; }

    /// <summary>
    /// Turning this on also force-clears any current stun. While it stays on, StartCrowdControl and
    /// CheckCrowdControlResistance refuse new stuns.
    /// </summary>
    public bool ignoresStun
    {
        get { return _ignoresStun; }

        set
        {
            if (_ignoresStun != value)
            {
                _ignoresStun = value;

                if (_ignoresStun)
                {
                    EndCrowdControl(CrowdControlType.Stunned, true); // 강제로 효과를 멈춥니다.
                }
            }
        }
    }

    /// <summary>
    /// Turning this on force-clears knockback and knockup, and new ones are refused afterwards.
    /// </summary>
    public bool ignoresMovementObstruction
    {
        get { return _ignoresMovementObstruction; }

        set
        {
            if (_ignoresMovementObstruction != value)
            {
                _ignoresMovementObstruction = value;

                if (_ignoresMovementObstruction)
                {
                    EndCrowdControl(CrowdControlType.Knockback, true); // 강제로 효과를 멈춥니다.
                    EndCrowdControl(CrowdControlType.Knockup, true); // 강제로 효과를 멈춥니다.
                }
            }
        }
    }

    public bool behindObject { get; private set; }

    public bool isHoldMove { get; set; }

    // Battle Properties

    public float battleTime { get; set; }

    // Control Properties

    public bool canUseSkill
    {
        // Stun, silence, sleep, fear and frozen each block skills, and a dead unit cannot cast.
        get
        {
            return !isStunned && !isSilenced && !isSleeping && !isFeared && !isFrozen && isAlive;
        }
    }

    /// <summary>
    /// Player control is blocked while charmed as well as during the disabling states.
    /// </summary>
    public bool canControl
    {
        get
        {
            return !isCharmed && !isStunned && !isSleeping && !isFeared && !isFrozen && isAlive;
        }
    }

    /// <summary>
    /// A change is accepted only when it clears charm, or when the new charmer is alive and not
    /// charmed itself, so charm never forms chains.
    /// </summary>
    public EvriViaUnit charmer
    {
        get { return _charmer; }

        set
        {
            if (_charmer != value)
            {
                if ((value == null) || (value.isAlive && !value.isCharmed))
                {
                    // An existing charmer is cleared before the new one is stored, which ends one
                    // Charmed reference.
                    if (_charmer != null)
                    {
                        _charmer = null;
                        EndCrowdControl(CrowdControlType.Charmed);

                        if (onEndCharmed != null)
                        {
                            onEndCharmed(this, _charmer);
                        }
                    }

                    _charmer = value;

                    if (value != null)
                    {
                        // Starting charm adds a Charmed reference and cancels any running skill,
                        // raising its end event.
                        StartCrowdControl(CrowdControlType.Charmed);
                        EndSkill(0, true); // 시전하던 스킬은 취소됩니다.

                        if (onStartCharmed != null)
                        {
                            onStartCharmed(this, value);
                        }

                        // The attacker list is copied first because Trace can change aggro. Each
                        // attacker that is not feared drops its trace, and the charmer's call is
                        // forced so it stops even while casting.
                        EvriViaUnit[] attackers = aggro.attackerList.ToArray();
                        foreach (EvriViaUnit attacker in attackers)
                        {
                            attacker.Trace(null, _charmer == attacker);
                        }
                    }

                    // If the unit was attacking or healing a unit that is now in its effective
                    // party, it is stopped with its reason cleared.
                    if (tracingReason == TracingReason.Attack || tracingReason == TracingReason.Heal)
                    {
                        if (tracingTarget != null && tracingTarget.party == party)
                        {
                            Stop(true);
                        }
                    }

                    // Hold-move is dropped on every accepted charm change.
                    isHoldMove = false;
                }
            }
        }
    }

    #endregion

    #region Model Properties

    public float currentObjectSize
    {
        get { return _currentObjectSize; }
    }

    public float currentObjectHeight
    {
        get { return _currentObjectHeight; }
    }

    /// <summary>
    /// Changing this affects every unit. Values below 0.1 are raised to 0.1.
    /// </summary>
    public static float hpRegenWaitTime
    {
        get { return _hpRegenWaitTime; }

        set { _hpRegenWaitTime = Mathf.Max(value, 0.1f); }
    }
    
    public bool buryOnDead
    {
        get { return _buryOnDead; }

        set { _buryOnDead = value; }
    }

    /// <summary>
    /// Assigning a model re-finds the hit point, rebinds the animator and rebuilds the colliders; a
    /// null value is ignored. Polymorph swaps models through this setter and HideEffect restores
    /// them through it.
    /// </summary>
    public GameObject model
    {
        get { return _model; }

        set
        {
            if(value != null)
            {
                _model = value;
                _LoadModel();
                _InitAnimator();

                // Collider height is the measured height clamped to 1–15, and the radius is
                // sqrt(max(1, size / 4)). For example, size 8 gives sqrt(2), about 1.41, before
                // MakeDefaultCollider scales it by 1.1.
                MakeDefaultCollider(Mathf.Clamp(currentObjectHeight, 1.0f, 15.0f), Mathf.Sqrt( Mathf.Max(1.0f, currentObjectSize * 0.25f) ) ); // 콜라이더는 모델에 따라 다시 만들어줍니다.
            }
        }
    }

    /// <summary>
    /// Gets the crowd-control component, or adds one on first use.
    /// </summary>
    public EvriViaUnitCCManager ccManager
    {
        get
        {
            if (_ccManager == null)
            {
                _ccManager = GetComponent<EvriViaUnitCCManager>();
                
                if(_ccManager == null)
                {
                    _ccManager = cachedGameObject.AddComponent<EvriViaUnitCCManager>();
                }
            }

            return _ccManager;
        }
    }

    public bool isSkillCritical
    {
        get
        {
            return _isSkillCritical;
        }
    }

    /// <summary>
    /// Same get-or-add pattern as ccManager. Awake initialises it with this unit.
    /// </summary>
    public EvriViaUnitEffectManager effectManager
    {
        get
        {
            if (_effectManager == null)
            {
                _effectManager = GetComponent<EvriViaUnitEffectManager>();

                if (_effectManager == null)
                {
                    _effectManager = cachedGameObject.AddComponent<EvriViaUnitEffectManager>();
                }
            }

            return _effectManager;
        }
    }

    /// <summary>
    /// True means movement goes through the RVO agent; false means the direct step in
    /// _ProcessMoving.
    /// </summary>
    private bool usesNavMesh
    {
        get { return _usesNavMesh; }
        set
        {
            // Navigation can only be on while enablesNavMeshComponent allows it.
            value = value && enablesNavMeshComponent;
            _usesNavMesh = value;

            // The components are enabled only for a living unit that uses navigation and is either
            // in the My party or in battle. Turning navigation off also clears the agent's path
            // and zeroes the controller's move.
            bool isAvailable = ((party.type.Equals(EvriViaParty.Type.My)) || inBattle) && _usesNavMesh && isAlive;

            if (_rvoAgent != null)
            {
                _rvoAgent.enabled = isAvailable;

                if (!_usesNavMesh)
                {
                    _rvoAgent.ClearPath(enablesNavMeshComponent);
                }
            }

            if (_rvoController != null)
            {
                _rvoController.enabled = isAvailable;

                if (!_usesNavMesh)
                {
                    _rvoController.Move (Vector3.zero);
                }
            }
        }
    }

    /// <summary>
    /// Without a controller or play manager this reports true, so units outside a managed scene
    /// behave as if in battle.
    /// </summary>
    private bool inBattle
    {
        get
        {
            if(EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager != null)
            {
                return EvriViaController.sharedInstance.playManager.inBattle;
            }

            return true;
        }
    }

    /// <summary>
    /// Reports false without a controller or play manager.
    /// </summary>
    private bool inEvent
    {
        get
        {
            if (EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager != null)
            {
                return EvriViaController.sharedInstance.playManager.inEvent;
            }

            return false;
        }
    }

    /// <summary>
    /// The unit counts as polymorphed exactly while the array of hidden original model children is
    /// set.
    /// </summary>
    private bool _polymorph
    {
        get { return _polymorphOriginalModelTfs != null; }
    }

    #endregion

    #region Buff Stat

    /// <summary>
    /// Bit n set means stat index n is raised (or, in the Down flags, lowered) by buffs. Extra bits
    /// mark Berserk and Arcane. Both are computed in _CalculateTotalStatsOfStatInfo.
    /// </summary>
    public long buffStatBitFlags { get; private set; }
    public long buffStatDownBitFlags { get; private set; }

    #endregion

    #region Private

    /// <summary>
    /// Active buffs. The removal loops use RemoveAt(i--) so that the buff moved into the freed
    /// index is not skipped.
    /// </summary>
    private List<EvriViaBuff> _buffs = new List<EvriViaBuff>();

    /// <summary>
    /// True for one tracing pass after a new target is set; _ProcessTracing clears it at the end of
    /// every pass.
    /// </summary>
    private bool _changedTracingTarget;

    private EvriViaUnit _killer;

    /// <summary>
    /// Current movement goal. Both movement modes read it, and Stop resets it to the current
    /// position.
    /// </summary>
    private Vector3 _destination = Vector3.zero;
    /// <summary>
    /// World point the unit faces while its attack animation plays. It is refreshed only when a new
    /// attack begins, so the unit keeps facing where the swing started.
    /// </summary>
    private Vector3 _attackLookingPos = Vector3.zero;

    /// <summary>
    /// Pairing flags: _sentOnStartTracing makes onEndTracing follow only a start event that was
    /// actually sent, and _willSendOnNullTracing makes onNullTracing fire once, after the unit has
    /// stopped with no target.
    /// </summary>
    private bool _sentOnStartTracing;
    private bool _willSendOnNullTracing;

    /// <summary>
    /// _effectDict holds the named effects from ShowEffect, _endedEffectNames is a reused scratch
    /// list of names to hide, and _effectDummiesDict caches attach transforms by name.
    /// </summary>
    private Dictionary<string, _EffectInfo> _effectDict = new Dictionary<string, _EffectInfo>();
    private List<string> _endedEffectNames = new List<string>(8);
    private Dictionary<string, Transform> _effectDummiesDict = new Dictionary<string, Transform>();

    private Transform[] _polymorphOriginalModelTfs;

    /// <summary>
    /// One counter per CrowdControlType; a state is active while its count is above zero.
    /// </summary>
    private int[] _crowdControlRefCounts = new int[(int)CrowdControlType.Count];

    // Skill Client-side Property
    private int _currentSkillID = 0;
    /// <summary>
    /// The skill id that GetCurrentSkillID(false) reports. It keeps the ended skill during the
    /// after-delay and copies _currentSkillID when that delay runs out.
    /// </summary>
    private int _currentSkillID_Buffer = 0;
    /// <summary>
    /// Remaining after-skill delay in seconds, counted down in Update.
    /// </summary>
    private float _currentSkillBetweenTime = 0f;
    /// <summary>
    /// Speed multiplier while a charging skill plays. Any value above zero also makes the skill
    /// cancelable by moving.
    /// </summary>
    private float _skillMoveSpeed = 0;
    private bool _isSkillCharging = false;
    private bool _isSkillCritical;
    private SkillTargetBufferInfo _skillTargetBufferInfo;
    // 강제 이동 속도
    private float _forcedMoveSpeed = 0f;

    /// <summary>
    /// State for SimpleJump. While _jumpDuration is above zero, a jump is running and replaces
    /// normal movement.
    /// </summary>
    private Vector3 _jumpStart = Vector3.zero;
    private Vector3 _jumpDest = Vector3.zero;
    private Vector3 _jumpMoveSpeed = Vector3.zero;
    private float _jumpHeight;
    private float _jumpDuration;
    private float _jumpFrame;

    /// <summary>
    /// When set, a dead unit sinks into the ground and Regen lifts it back up.
    /// </summary>
    private bool _buryOnDead = true;
    /// <summary>
    /// Set when a new attack or heal target is chosen, so the unit may close in even with hold-move
    /// on. It is cleared once hold-move stops following.
    /// </summary>
    private bool _movesToTargetOnAttack = false;
    /// <summary>
    /// Seconds counted by _ProcessBurying since MarkUnitDead set isDead. Regen uses it to undo the
    /// sinking.
    /// </summary>
    private float _deadTime = 0;
    private float _hpRegenTime = 0; // 체력 재생 시간 (버프에 있는 Regen이랑 완전 다름)
    private bool _usesNavMesh = true;

    public int dropType = 0;    // 최초 세팅후 변경하지 않음

    #endregion

    #region Public Functions - Pre-Defined

    /// <summary>
    /// Set-up order matters. The id comes first; the model is measured before the shadow and the
    /// Back handle use its size; the seeker exists before the RVO agent links to it; and Regen runs
    /// while _initialized is still false, so no revive or regen events fire.
    /// </summary>
    public virtual void Awake()
    {
        _IssueUnitID();

        // 모델 로드
        model = cachedGameObject;

        // Applies any buffs to the stats. With no stats assigned yet, it only clamps HP and
        // shield.
        CalculateTotalStats();

        // Reading party creates an Unknown party when none was set, so the unit always ends up in
        // some party.
        if (party != null)
        {
            party.AddUnit(this);
        }

        // 그림자 초기화
        _InitShadow();

        // 하이라이팅 초기화
        _InitHighlightingEffect();

        // RVO 시커와, RVOAgent 초기화
        _InitRVOSeeker();
        // Runs after _InitRVOSeeker because the agent is wired to the seeker and navmesh cut
        // created there.
        _InitRVOAgent();

        // 게임 이벤트를 받습니다.
        _RegisterGameEvents();

        // 이펙트 매니저
        effectManager.Init(this);

        // Fills HP and shield and creates the aggro object. No events fire yet because
        // _initialized is false.
        Regen();

        // These setters work through the crowd-control counters, which are still zero here, so
        // they only settle the flags.
        isMovable = true;
        canAttack = true;
        ignoresDamage = false;
        ignoresDamagePhysical = false;
        continuesAttackingEvenIfTargetOutside = true;

        // From here on, Regen raises revive and regen events, and _InitAnimator stops
        // re-subscribing to the hit event.
        _initialized = true;

        // When the model has no Back child, creates one behind the unit at a distance equal to its
        // measured size.
        if(back == null)
        {
            back = transform.Find("Back");

            if(back == null)
            {
                GameObject backHandle = new GameObject("Back");
                backHandle.transform.parent = transform;
                backHandle.transform.localPosition = new Vector3(0, 0, -currentObjectSize);

                back = backHandle.transform;
            }
        }
    }

    /// <summary>
    /// A dead unit's battle time is reset when it is disabled.
    /// </summary>
    public virtual void OnDisable()
    {
        if(!isAlive)
        {
            battleTime = 0f;
        }
    }

    public virtual void Start()
    {
        // playSpawn 이전에 기본 Idle 애니메이션을 연주합니다. (Idle --> Spawn --> IdleBattle 순서입니다.)
        animator.PlayFirstAnimation();
    }

    /// <summary>
    /// A living unit processes regen, movement, tracing, buffs, effects, battle time, charm expiry
    /// and aggro in that order, while a dead unit only sinks. The after-skill delay counts down in
    /// both cases.
    /// </summary>
    public virtual void Update()
    {
        float dt = Time.deltaTime;

        if (isAlive)
        {
            _ProcessRegens(dt);

            _ProcessMoving(dt);

            _ProcessTracing(dt);

            _ProcessBuffs(dt);

            _ProcessEffects(dt);

            if (inBattle)
            {
                battleTime += dt;
            }

            // Charm ends as soon as the charmer dies.
            if (charmer != null && charmer.isAlive == false)
            {
                charmer = null;
            }

            // aggro
            if (aggro != null)
            {
                aggro.Update(dt);
            }
        }
        else
        {
            _ProcessBurying(dt);
        }

        if(_currentSkillBetweenTime > 0)
        {
            _currentSkillBetweenTime -= dt;

            if(_slot != null)
            {
                // The slot receives the remaining delay divided by 0.5 seconds; for example, 0.25
                // s left reports 0.5.
                _slot.UpdateGlobalCooldown(_currentSkillBetweenTime / 0.5f);
            }

            // When the delay ends, the reported skill id catches up with the real one.
            if (_currentSkillBetweenTime <= 0)
            {
                _currentSkillBetweenTime = 0;
                _currentSkillID_Buffer = _currentSkillID;
            }
        }
    }

    /// <summary>
    /// Only runs in battle. Time builds up only while HP is below the maximum and is reset at full
    /// HP, so a unit that has just lost HP waits a full interval before its first step.
    /// </summary>
    private void _ProcessRegens(float dt)
    {
        if( !inBattle )
        {
            return;
        }
        
        // 체력 재생
        float hpRegen = 0f;
        
        if (_currentHP < totalHP)
        {
            _hpRegenTime += dt;

            float hpRegenAmount = 0;
            // Uses up time in whole _hpRegenWaitTime steps, so steps land at fixed intervals
            // whatever the frame rate. With a 1 s wait and 2.3 s stored, two steps run and 0.3 s
            // carries over.
            while (_hpRegenTime >= _hpRegenWaitTime)
            {
                _hpRegenTime -= _hpRegenWaitTime;
                hpRegenAmount += hpRegen * _hpRegenWaitTime;
            }

            if (hpRegenAmount > 0)
            {
                currentHP = Mathf.Min(totalHP, currentHP + hpRegenAmount);
            }
        }
        else
        {
            _hpRegenTime = 0;
        }
    }

    /// <summary>
    /// Three movement modes. A running SimpleJump overrides everything; otherwise the unit either
    /// steps straight toward _destination itself or hands speed and locking to the RVO controller.
    /// Afterwards, a unit standing still turns toward its attack target.
    /// </summary>
    private void _ProcessMoving(float dt)
    {
        if( _jumpDuration > 0 )
        {
            _UpdateJump(dt);
        }
        else
        {
            if (!usesNavMesh)
            {
                Vector3 diff = _destination - cachedTransform.position;
                float diffSqrMag = diff.sqrMagnitude;

                // A squared distance below 0.001 (about 0.03 units) counts as arrived.
                if (isMovable && diffSqrMag >= 0.001f)
                {
                    float speed = isForcedToMove ? _forcedMoveSpeed : movementSpeed; // 강제 이동일 경우 지정한 스피드로 움직입니다.
                    // While a charging skill animation plays, speed is scaled by _skillMoveSpeed,
                    // so 0 stops the unit and 0.5 halves its speed.
                    if(animator.IsPlayingSkillAnimation() && IsSkillCharging())
                    {
                    speed *= _skillMoveSpeed; // 변신같은 스킬 유니티짱
                    }
                    // Capping the speed at distance / dt keeps the step from overshooting: with
                    // 0.1 units left and dt 0.02, the cap is 5 units per second, which lands
                    // exactly on the goal.
                    velocity = diff.normalized * Mathf.Min(speed, Mathf.Sqrt(diffSqrMag) / dt);

                    if (isMovable)
                    {
                        cachedTransform.position += velocity * dt;
                    }

                    Vector3 newVelocity = new Vector3(velocity.x, 0, velocity.z);
                    if (newVelocity.x != 0 || newVelocity.z != 0)
                    {
                        Quaternion lookingRotation = Quaternion.LookRotation(newVelocity, Vector3.up);
                        // Turns toward the horizontal move direction. The blend factor dt × 10
                        // covers about a tenth of the remaining angle per frame at 100 fps.
                        cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, lookingRotation, dt * 10.0f);
                    }
                }
                else
                {
                    // On arrival the unit hands movement back to navigation and ends any forced
                    // move.
                    velocity = Vector3.zero;
                    usesNavMesh = true;

                    if (isForcedToMove)
                    {
                        isForcedToMove = false;
                        _forcedMoveSpeed = 0f;
                    }
                }
            }
            else if (_rvoController != null)
            {
                if(isMovable)
                {
                    float speed = isForcedToMove ? _forcedMoveSpeed : movementSpeed; // 강제 이동일 경우 지정한 스피드로 움직입니다.
                    if(animator.IsPlayingSkillAnimation() && IsSkillCharging())
                    {
                        speed *= _skillMoveSpeed; // 변신같은 스킬 유니티짱
                    }
                    // The controller speed is refreshed every frame, so buffs and forced moves
                    // take effect at once.
                    _rvoController.maxSpeed = speed;
                    _rvoController.enableRotation = !isStunned && !isSleeping;
                    _rvoController.locked = inEvent && !isForcedToMove; // 리턴하면 멈추게 합니다.
                }
                else
                {
                    // A unit that cannot move is held in place: zero speed, no rotation, locked.
                    _rvoController.maxSpeed = 0;
                    _rvoController.enableRotation = false;
                    _rvoController.locked = true;
                }

                if (_rvoController.enabled)
                {
                    velocity = _rvoController.velocity;
                }
                else
                {
                    velocity = Vector3.zero;
                }

                // Once the agent reports arrival, the controller is locked so the unit stays put,
                // and any forced move ends.
                if (_rvoAgent.TargetReached)
                {
                    _rvoController.locked = true;
                    _rvoController.enableRotation = false;
                    velocity = Vector3.zero;

                    if (isForcedToMove)
                    {
                        isForcedToMove = false;
                        _forcedMoveSpeed = 0f;
                    }
                }
            }

            // 움직이지 않을 때 공격 대상을 바라보도록 합니다.
            if (!isMoving && rotatesToAttackTarget && !isFrozen && !isStunned && !isSleeping && !isFeared && tracingTarget != null)
            {
                // Faces the target while attacking, or while waiting in range for an attack that
                // canAttack currently blocks, but only when no skill is running.
                if (isAttacking || (!canAttack && isTargetInAttackRange && tracingReason >= TracingReason.Attack))
                {
                    if (_currentSkillID == 0 && !animator.IsPlayingSkillAnimation())
                    {
                        Vector3 diff = Vector3.zero;

                        // During the swing, the unit faces the point stored when the attack began
                        // rather than the target's current position.
                        if (animator.IsPlayingAttackAnimation())
                        {
                            diff = _attackLookingPos - cachedTransform.position;
                        }
                        else
                        {

                            diff = tracingTarget.cachedTransform.position - cachedTransform.position;
                        }

                        diff.y = 0;

                        // Skips turning when the target is directly above or on the unit, where
                        // there is no horizontal direction.
                        if (diff != Vector3.zero)
                        {
                            Quaternion lookingRotation = Quaternion.LookRotation(diff, Vector3.up);
                            cachedTransform.rotation = Quaternion.Slerp(cachedTransform.rotation, lookingRotation, dt * 3.0f);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decides each frame whether to follow, attack or stop for the traced target, and keeps
    /// isAttacking and the tracing events in step. Attack and Heal follow until in attack range,
    /// Trace follows until within CLOSE_RANGE, and None never follows.
    /// </summary>
    private void _ProcessTracing(float dt)
    {
        if (tracingTarget != null)
        {
            if (tracingTarget.isAlive)
            {
                bool follows = false;
                bool needsMove = true;
                if (_statInfo != null)
                {
                    // Once stats are loaded, a unit with zero speed never follows.
                    needsMove = needsMove && movementSpeed > 0;
                }
                // Hold-move stops following unless a fresh attack or heal target was just given.
                bool isFollowingEnabled = !isHoldMove || _movesToTargetOnAttack;

                if (tracingReason == TracingReason.Attack || tracingReason == TracingReason.Heal)
                {
                    // An invincible target is dropped at once when attacking, but healing one
                    // continues.
                    if(tracingTarget.isInvincible && tracingReason == TracingReason.Attack)
                    {
                        _Trace(null);
                        isAttacking = false;
                    }
                    else
                    {
                        if (isTargetInAttackRange)
                        {
                            // Inside attack range, the unit only keeps closing in when it cannot
                            // attack yet and is not already within CLOSE_RANGE.
                            follows = !canAttack && !isCloseToTarget && !isForcedToMove;

                            if (!isAttacking)  // 공격 중이지 않았을 때
                            {
                                // When it can stop, any path still in progress is cleared, unless
                                // a cancelable skill is running, which keeps moving.
                                if (!follows && _rvoAgent != null && !_rvoAgent.TargetReached)
                                {
                                    if (_currentSkillID == 0 || !IsSkillCancelable())    // 스킬 캔슬할 수 있는 스킬일 경우, 멈추지 않는다.
                                    {
                                        _rvoAgent.ClearPath(true);
                                    }
                                }

                                // Records where to face for the coming attack. While attacking, it
                                // is refreshed only when the animator asks for a new attack.
                                if (canAttack && _currentSkillID == 0 && !animator.IsPlayingSkillAnimation())
                                {
                                    _attackLookingPos = tracingTarget != null ? tracingTarget.cachedTransform.position : cachedTransform.forward;
                                }
                            }
                            else if (canAttack)
                            {
                                if(animator.requestedNewAttack)
                                {
                                    _attackLookingPos = tracingTarget != null ? tracingTarget.cachedTransform.position : cachedTransform.forward;
                                }
                            }

                            // Attacking needs an attack or heal reason and no running skill.
                            isAttacking = canAttack && (tracingReason == TracingReason.Attack || tracingReason == TracingReason.Heal) && _currentSkillID == 0;
                        }
                        else
                        {
                            // Out of range, the unit breaks off to follow, unless it is mid-combo
                            // and allowed to keep attacking from outside range. A new swing, an
                            // idle animation or a new target also ends the combo.
                            if (!isAttacking // 공격 중이지 않았을 때
                                || !continuesAttackingEvenIfTargetOutside // 사정권 밖에서도 계속 공격을 하지 않는 유닛일 때
                                || animator.requestedNewAttack  // 다음 공격이 1회차일 때
                                || animator.IsPlayingIdleAnimation() // Idle상태에서 공격중일때
                                || _changedTracingTarget ) // 공격하는 대상의 타입이 변경 됐을 때
                            {
                                // Following is refused during forced moves and fear, and while a
                                // non-cancelable skill plays outside the walk animation.
                                follows = !isForcedToMove && !isFeared && (_currentSkillID == 0 || IsSkillCancelable() || animator.IsPlayingWalkAnimation());
                                isAttacking = false;
                            }
                        }
                    }
                }
                else if (tracingReason == TracingReason.Trace)
                {
                    // Plain tracing follows until within CLOSE_RANGE, under the same skill and
                    // fear limits.
                    follows = !isCloseToTarget && !isForcedToMove && !isFeared && (_currentSkillID == 0 || IsSkillCancelable() || animator.IsPlayingWalkAnimation());
                    isAttacking = false;
                }
                else if (tracingReason == TracingReason.None)
                {
                    follows = false;
                    isAttacking = false;
                }

                // Follows by moving to a point 1.25 units short of the target; see
                // _Move(EvriViaUnit).
                if (follows && needsMove && isFollowingEnabled)
                {
                    _Move(tracingTarget);
                }
                else
                {
                    // When not following: under hold-move without touch-attack, only the approach
                    // permission is cleared; otherwise a normal move is stopped, unless a
                    // cancelable skill keeps it going.
                    if (isHoldMove && !isTouchAttack)
                    {
                        _movesToTargetOnAttack = false;
                    }
                    else if (isMoving && !isForcedToMove)
                    {
                        if (_currentSkillID == 0 || !IsSkillCancelable()) // 멈추려는데 스킬 캔슬할 수 있는 스킬일 경우, 멈추지 않는다.
                        {
                            Stop();
                        }
                    }

                    // Sends onEndTracing once for each started trace when following stops.
                    if (_sentOnStartTracing)
                    {
                        if (onEndTracing != null)
                        {
                            onEndTracing(this, tracingTarget, tracingReason);
                        }

                        _sentOnStartTracing = false;
                    }
                }
            }
            else
            {
                // A dead target is dropped, and movement stops unless a forced move is running.
                _Trace(null);

                isAttacking = false;

                if (isMoving && !isForcedToMove)
                {
                    Stop();
                }
            }

            // The new-target signal lasts exactly one pass.
            _changedTracingTarget = false;
        }
        else
        {
            // onNullTracing fires once, and only after the unit has come to rest with no target.
            if (!isMoving && _willSendOnNullTracing)
            {
                _willSendOnNullTracing = false;

                if (onNullTracing != null)
                {
                    onNullTracing(this);
                }
            }

            _Trace(null);

            isAttacking = false;
        }
    }

    /// <summary>
    /// Buff timers run with dt set to zero outside battle or during an event, so buffs freeze
    /// instead of expiring. Disabled buffs are skipped entirely.
    /// </summary>
    private void _ProcessBuffs(float dt)
    {
        if (!inBattle || inEvent)
        {
            dt = 0;
        }

        for(int i = 0; i < _buffs.Count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            if (buff.enabled)
            {
                bool ended = false;

                // A debuff whose caster has died ends at once if its dispel type is Enable or
                // Disable. Every other buff ends when its Update returns false.
                if (!buff.from.isAlive && buff.isDebuff && (buff.dispelType == EvriViaBuff.DispelType.Enable || buff.dispelType == EvriViaBuff.DispelType.Disable))
                {
                    ended = true;
                }
                else
                {
                    ended = !buff.Update(dt);
                }

                if (ended)
                {
                    // The buff is removed from the list before End runs, and onEndBuff is raised
                    // after.
                    _buffs.RemoveAt(i--);
                    buff.End();

                    if (onEndBuff != null)
                    {
                        onEndBuff(this, buff);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts down timed effects and hides the expired ones after the loop, because HideEffect
    /// removes entries from _effectDict, which cannot change while it is being enumerated.
    /// </summary>
    private void _ProcessEffects(float dt)
    {
        foreach(KeyValuePair<string, _EffectInfo> entry in _effectDict)
        {
            string key = entry.Key;
            _EffectInfo info = entry.Value;

            if (!info.infinite)
            {
                info.remainedTime -= dt;

                if (info.remainedTime <= 0)
                {
                    _endedEffectNames.Add(key);
                }
            }
        }

        for (int i = 0, count = _endedEffectNames.Count; i < count; i++)
        {
            HideEffect(_endedEffectNames[i]);
        }

        _endedEffectNames.Clear();
    }

    /// <summary>
    /// Sinks a dead unit by 5 units between 0.5 and 1.5 seconds after MarkUnitDead, using f(x) = 2x
    /// − sin(x·π/2), which runs from 0 to 1 and starts slowly. Each frame moves it by 5 × (f(b) −
    /// f(a)) for the part of that window the frame covers.
    /// </summary>
    private void _ProcessBurying(float dt)
    {
        if (isDead && _buryOnDead)
        {
            if (_deadTime < 1.5f)
            {
                float a = Mathf.Clamp(_deadTime - 0.5f, 0, 1);
                float b = Mathf.Clamp(_deadTime + dt - 0.5f, 0, 1);

                // Outside the 0.5–1.5 s window both values clamp to the same end, so nothing
                // moves.
                if (b - a > 0)
                {
                    // Example: at 1.0 s, x = 0.5 and f = 1 − sin(π/4) ≈ 0.29, so the unit has sunk
                    // about 1.46 units by then.
                    a = 2.0f * a - Mathf.Sin(a * Mathf.PI * 0.5f);
                    b = 2.0f * b - Mathf.Sin(b * Mathf.PI * 0.5f);
                    cachedTransform.position += Vector3.down * 5 * (b - a);
                }
            }

            _deadTime += dt;
        }
    }

    /// <summary>
    /// Returns the next positive buff sequence number. After int overflow it starts again at 1, so
    /// 0 and negative values are never handed out.
    /// </summary>
    private int _IssueBuffSeq()
    {
        _buffSeqIncremental++;
        if (_buffSeqIncremental <= 0)
        {
            _buffSeqIncremental = 1;
        }

        return _buffSeqIncremental;
    }

    /// <summary>
    /// Frees the registry slot (the id is not reused), leaves the party, unsubscribes the hit event
    /// added in _InitAnimator and detaches from round events.
    /// </summary>
    public virtual void OnDestroy()
    {
        for (int i = 0; i < _list.Count; i++)
        {
            if (_list[i] == this)
            {
                _list[i] = null;
                break;
            }
        }

        _party.RemoveUnit(this);
        _party = null;

        animator.onHitStart -= new EvriViaUnit.SimpleEventDelegate(_SendHitStartEvent);

        // 게임 이벤트를 해제합니다.
        _UnregisterGameEvents();
    }

    /// <summary>
    /// behindObject is true while the unit overlaps a collider tagged SafetyZone. Exit clears it
    /// even if another zone still overlaps.
    /// </summary>
    public virtual void OnTriggerEnter(Collider other)
    {
        if (other.tag.Equals("SafetyZone"))
        {
            behindObject = true;
        }
    }

    /// <summary>
    /// Sets the flag again on a later physics step if another SafetyZone still overlaps after an
    /// Exit.
    /// </summary>
    public virtual void OnTriggerStay(Collider other)
    {
        if (!behindObject && other.tag.Equals("SafetyZone"))
        {
            behindObject = true;
        }
    }

    public virtual void OnTriggerExit(Collider other)
    {
        if (other.tag.Equals("SafetyZone"))
        {
            behindObject = false;
        }
    }

    /// <summary>
    /// The green sphere shows CLOSE_RANGE and the orange one attackRange, both without the
    /// attackRangeOffset terms the real checks add.
    /// </summary>
    public virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0, 1, 0, 0.15f);
        Gizmos.DrawSphere(cachedTransform.position, CLOSE_RANGE);
        Gizmos.color = new Color(1, 0.5f, 0, 0.15f);
        Gizmos.DrawSphere(cachedTransform.position, attackRange);
    }

    /// <summary>
    /// Puts the unit in the first free slot of _list, or appends it, and gives it a new id in both
    /// cases.
    /// </summary>
    private void _IssueUnitID()
    {
        for (int i = 0, count = _list.Count; i < count; i++)
        {
            if (_list[i] == null)
            {
                _list[i] = this;
                id = ++_idIncremental;
                break;
            }
        }

        // An id still at 0 means no free slot was found; _idIncremental is incremented first, so
        // the first id issued is 1.
        if (id == 0)
        {
            _list.Add(this);
            id = ++_idIncremental;
        }
    }

    /// <summary>
    /// Gets or adds the Seeker, the path modifiers and the NavmeshCut that the RVO agent uses, then
    /// configures them. The cut starts disabled, as a circle of radius 1.2 and height 2 with 8
    /// segments.
    /// </summary>
    private void _InitRVOSeeker()
    {
        _seeker = cachedGameObject.GetComponent<Seeker>();

        if (_seeker == null)
        {
            _seeker = cachedGameObject.AddComponent<Seeker>();
        }

        FunnelModifier funnelModifier = cachedGameObject.GetComponent<FunnelModifier>();

        if (funnelModifier == null)
        {
            funnelModifier = cachedGameObject.AddComponent<FunnelModifier>();
        }

        SimpleSmoothModifier smoother = cachedGameObject.GetComponent<SimpleSmoothModifier>();

        if (smoother == null)
        {
            smoother = cachedGameObject.AddComponent<SimpleSmoothModifier>();
        }

        // -- for NavMeshCut

        _navmeshCut = cachedGameObject.GetComponent<NavmeshCut>();

        if (_navmeshCut == null)
        {
            _navmeshCut = cachedGameObject.AddComponent<NavmeshCut>();
        }

        _seeker.drawGizmos = true;
        _seeker.startEndModifier.exactStartPoint = StartEndModifier.Exactness.ClosestOnNode;
        _seeker.startEndModifier.exactEndPoint = StartEndModifier.Exactness.ClosestOnNode;
        _seeker.traversableTags -= 2; // 3D Collider를 예외처리 합니다.

        _navmeshCut.enabled = false;
        _navmeshCut.type = NavmeshCut.MeshType.Circle;
        _navmeshCut.circleRadius = 1.2f;
        _navmeshCut.circleResolution = 8;
        _navmeshCut.height = 2f;
    }

    /// <summary>
    /// Rebuilds the RVO controller from scratch each time and wires it to the agent, seeker and
    /// navmesh cut. Regen calls this again on revive because Die disabled these components.
    /// </summary>
    private void _InitRVOAgent()
    {
        _rvoController = cachedGameObject.GetComponent<Pathfinding.RVO.RVOController>();

        if (_rvoController != null)
        {
            // DestroyImmediate removes the old controller before AddComponent adds a fresh one in
            // the same frame.
            DestroyImmediate(_rvoController);
        }

        _rvoController = cachedGameObject.AddComponent<Pathfinding.RVO.RVOController>();
        _rvoAgent = cachedGameObject.GetComponent<RVOAgent>();

        if (_rvoAgent == null)
        {
            _rvoAgent = cachedGameObject.AddComponent<RVOAgent>();
        }

        // Both components start in the state chosen by usesNavMesh.
        _rvoController.enabled = usesNavMesh;
        _rvoAgent.enabled = usesNavMesh;

        _rvoController.radius = 1.2f;
        _rvoController.maxSpeed = movementSpeed;
        _rvoController.height = 0.1f;

        // Starts locked, with the agent marked as arrived, so a new unit stays still until it is
        // given a destination.
        _rvoController.locked = true;

        _rvoController.lockWhenNotMoving = false;
        _rvoController.agentTimeHorizon = 1.0f;
        _rvoController.neighbourDist = 10.0f;
        _rvoController.maxNeighbours = 1;
        _rvoController.rotationSpeed = 90f;
        // Avoidance only considers agents on the Adventure layer, with at most one neighbour
        // within 10 units.
        _rvoController.mask = (1 << LayerMask.NameToLayer("Adventure"));

        _rvoAgent.moveNextDist = 1.5f;
        _rvoAgent.TargetReached = true;
        _rvoAgent.controller = _rvoController;
        _rvoAgent.seeker = _seeker;
        _rvoAgent.navCut = _navmeshCut;
    }

    private bool _initialized;

    /// <summary>
    /// Points the animator at the current model. The hit event is subscribed only before Awake
    /// finishes, because later model swaps such as polymorph call this again and would otherwise
    /// add duplicate handlers.
    /// </summary>
    private void _InitAnimator()
    {
        animator.FindAnimationComponent(model);

        if (!_initialized)
        {
            animator.onHitStart += new SimpleEventDelegate(_SendHitStartEvent);
        }
    }

    private void _InitShadow()
    {
        _shadowSimple = cachedGameObject.GetComponent<FS_ShadowSimple>();
        if(_shadowSimple == null)
        {
            _shadowSimple = cachedGameObject.AddComponent<FS_ShadowSimple>();
        }

        _shadowSimple.maxProjectionDistance = 10.0f;
        _shadowSimple.shadowHoverHeight = 0.1f;
        _shadowSimple.layerMask = LayerMask.GetMask("Default", "WorldMap", "Adventure");
        // Shadow girth is the square root of the measured size; for example, size 4 gives 2.
        _shadowSimple.girth = Mathf.Sqrt(_currentObjectSize);
    }

    /// <summary>
    /// Gets or adds the outline component and leaves it off until ShowHighlight.
    /// </summary>
    private void _InitHighlightingEffect()
    {
        _highlightingEffect = cachedGameObject.GetComponent<EvriViaHighlightingEffect>();

        if (_highlightingEffect == null)
        {
            _highlightingEffect = cachedGameObject.AddComponent<EvriViaHighlightingEffect>();
        }
        
        _highlightingEffect.enabled = false;
    }

    /// <summary>
    /// Called by the animator when a hit starts. Forwards whether the coming damage is critical,
    /// along with the current tracing reason.
    /// </summary>
    private void _SendHitStartEvent()
    {
        if (onHitStart != null)
        {
            onHitStart(animator.nextDamageInfo.isCritical, tracingReason);
        }
    }

    /// <summary>
    /// Gets or adds a capsule and a box collider on the unit and sizes them from the given height
    /// and radius; both are resized on every call. A kinematic Rigidbody without gravity is added
    /// so that trigger callbacks work while RVO moves the transform.
    /// </summary>
    public void MakeDefaultCollider(float height, float radius)
    {
        if (_defaultCollider == null)
        {
            _defaultCollider = GetComponent<CapsuleCollider>();

            if (_defaultCollider == null)
            {
                _defaultCollider = cachedGameObject.AddComponent<CapsuleCollider>();
            }
        }

        height *= 1.0f;
        radius *= 1.1f;
        // The capsule stands on the ground, with its centre half the height up.
        _defaultCollider.center = Vector3.up * height * 0.5f;
        _defaultCollider.height = height;
        _defaultCollider.radius = radius;

        if (_defaultCollider2 == null)
        {
            _defaultCollider2 = GetComponent<BoxCollider>();

            if (_defaultCollider2 == null)
            {
                _defaultCollider2 = cachedGameObject.AddComponent<BoxCollider>();
            }
        }

        // The box covers the lower half of the capsule with a footprint of radius × 1.414 per
        // side. For example, radius 1.1 and height 2 give a 1.56 × 1 × 1.56 box centred 0.5 up.
        _defaultCollider2.center = Vector3.up * height * 0.25f;
        _defaultCollider2.size = new Vector3(radius * 1.414f, height * 0.5f, radius * 1.414f);
        
        // For using OnTriggerEnter (for example, mushroom) + moving by RVOController
        Rigidbody rigidbody = GetComponent<Rigidbody>();

        if (rigidbody == null)
        {
            rigidbody = cachedGameObject.AddComponent<Rigidbody>();
        }

        // Physics 가 그리 중요한 요소는 아니지만 모델마다 Movement의 차이가 발생할 수 있기에 가급적 사용하지 않도록 한다.
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;
    }

    /// <summary>
    /// Measures the unit once. While size or height is still unset, it starts from 0.5 and 1 and
    /// grows them from the model's skinned mesh bounds, or from the spread of its child transforms
    /// when there are none. Later models, such as polymorph ones, keep the first measurement. Every
    /// call then finds the hit point in the current model.
    /// </summary>
    private void _LoadModel()
    {
        if (_currentObjectSize < 0.001f ||
            _currentObjectHeight < 0.001f)
        {
            _currentObjectSize = 0.5f;
            _currentObjectHeight = 1f;
            SkinnedMeshRenderer[] skinnedRenderers = model.GetComponentsInChildren<SkinnedMeshRenderer>();

            if (skinnedRenderers.Length > 0)
            {
                float maxExtent = 0;
                float maxHeight = 0;

                // Renderer bounds are in world space, so dividing by the unit's world scale gives
                // the unscaled model dimensions.
                Vector3 scale = cachedTransform.lossyScale;

                for (int j = 0; j < skinnedRenderers.Length; j++)
                {
                    SkinnedMeshRenderer skinnedRenderer = skinnedRenderers[j];

                    Vector3 size = skinnedRenderer.bounds.size;
                    size.x /= scale.x;
                    size.y /= scale.y;
                    size.z /= scale.z;

                    maxHeight = Mathf.Max(maxHeight, size.y);
                    size.y = 0;
                    // Size is half of the horizontal diagonal of the bounds, and height comes from
                    // the tallest renderer.
                    maxExtent = Mathf.Max(maxExtent, size.magnitude * 0.5f);
                }

                _currentObjectSize = Mathf.Max(_currentObjectSize, maxExtent);
                _currentObjectHeight = Mathf.Max(_currentObjectHeight, maxHeight);
            }
            else
            {
                Vector3 minPos = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 maxPos = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                Transform[] transformsInModel = model.GetComponentsInChildren<Transform>();

                for (int j = 0; j < transformsInModel.Length; j++)
                {
                    minPos = Vector3.Min(minPos, transformsInModel[j].position);
                    maxPos = Vector3.Max(maxPos, transformsInModel[j].position);
                }

                minPos -= cachedTransform.position;
                maxPos -= cachedTransform.position;
                // Zeroing the lower y measures height from the unit's origin up to its highest
                // child, while width and depth span the whole spread.
                minPos.y = 0;

                Vector3 size = maxPos - minPos;
                _currentObjectHeight = Mathf.Max(_currentObjectHeight, size.y);
                size.y = 0;
                _currentObjectSize = Mathf.Max(_currentObjectSize, size.magnitude);
            }
        }

        _FindHitPoint(model.transform ?? cachedTransform);
    }

    /// <summary>
    /// Uses a child named HitPoint if there is one. Otherwise it walks down a bone chain named
    /// Bip01 or Bip001, then Pelvis, Spine, and Spine1 or Neck and Head, and stops at the deepest
    /// bone found. Without such bones, the root itself is the hit point.
    /// </summary>
    private void _FindHitPoint(Transform root)
    {
        Transform point = root.Find("HitPoint");

        if (point == null)
        {
            point = root;

            // 기본 본트리(3ds Max) 기준입니다.

            Transform next = point.Find("Bip01");

            if (next == null)
            {
                next = point.Find("Bip001");
            }

            if (next != null)
            {
                point = next;
                string bipHeader = point.name;

                // Child bone names are prefixed with the found root's own name, e.g. "Bip01
                // Pelvis".
                next = point.Find(string.Format("{0} Pelvis", bipHeader));

                if (next != null)
                {
                    point = next;

                    next = point.Find(string.Format("{0} Spine", bipHeader));

                    if (next != null)
                    {
                        point = next;

                        next = point.Find(string.Format("{0} Spine1", bipHeader));

                        if (next != null)
                        {
                            point = next;
                        }
                        else
                        {
                            next = point.Find(string.Format("{0} Neck", bipHeader));

                            if (next != null)
                            {
                                point = next;

                                next = point.Find(string.Format("{0} Head", bipHeader));

                                if (next != null)
                                {
                                    point = next;
                                }
                            }
                        }
                    }
                }
            }
        }

        hitPoint = point;
    }

    /// <summary>
    /// Round clear and round fail both end the round for buffs. The handlers are only registered if
    /// the controller exists when Awake runs.
    /// </summary>
    private void _RegisterGameEvents()
    {
        EvriViaController sharedInstance = EvriViaController.sharedInstance;

        if (sharedInstance != null)
        {
            sharedInstance.onRoundClear += _OnGameModeRoundEnd;
            sharedInstance.onRoundFail += _OnGameModeRoundEnd;
        }
    }

    private void _UnregisterGameEvents()
    {
        EvriViaController sharedInstance = EvriViaController.sharedInstance;

        if (sharedInstance != null)
        {
            sharedInstance.onRoundClear -= _OnGameModeRoundEnd;
            sharedInstance.onRoundFail -= _OnGameModeRoundEnd;
        }
    }

    #endregion

    #region Public Functions - Unit

    /// <summary>
    /// Linear scan of the registry; returns null for unknown or destroyed ids.
    /// </summary>
    public static EvriViaUnit Get(int id)
    {
        for (int i = 0; i < _list.Count; i++)
        {
            if (_list[i] != null)
            {
                if (_list[i].id == id)
                {
                    return _list[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the members list of the first registered unit whose party has this type. It is not a
    /// copy, so changing it changes the party. Units in other party objects of the same type are
    /// not included, and a new empty list is returned when nothing matches.
    /// </summary>
    public static List<EvriViaUnit> GetList(EvriViaParty.Type partyType)
    {
        for (int i = 0, count = _list.Count; i < count; i++)
        {
            EvriViaUnit unit = _list[i];

            if (unit != null)
            {
                if (unit.party.type == partyType)
                {
                    return unit.party.members;
                }
            }
        }

        return new List<EvriViaUnit>();
    }

    /// <summary>
    /// true returns the unit's own party even while it is charmed; false returns the effective
    /// party, which may be the charmer's.
    /// </summary>
    public EvriViaParty GetParty(bool real)
    {
        if (real)
        {
            return _party;
        }

        return party;
    }

    /// <summary>
    /// Brings the unit to a fresh living state. It sets full or given HP and full shield,
    /// re-enables colliders and shadow, undoes the burial offset, clears charm and per-life flags,
    /// and ends every non-passive buff. If the unit was dead and Awake has finished, it also
    /// rebuilds the RVO components and raises revive events; every call after Awake raises regen
    /// events.
    /// </summary>
    public virtual void Regen(float newHP = 0f)
    {
        // True when the unit was dead before this call, which marks a revive.
        bool wasDead = !isAlive;
        
        // 체력 재생 및 속성 초기화
        if (newHP <= 0)
        {
            // Zero or negative means full HP.
            newHP = totalHP; // HP를 채웁니다
        }

        currentHP = newHP;
        currentShield = totalShield;

        // 유닛 켬
        Collider[] colliders = GetComponentsInChildren<Collider>();

        for (int i = 0, count = colliders.Length; i < count; i++)
        {
            colliders[i].enabled = true;
        }

        if(_shadowSimple != null)
        {
            _shadowSimple.enabled = true;
        }

        isAlive = true;
        isDead = false;

        _hpRegenTime = 0;
        battleTime = 0;

        // Undoes exactly what _ProcessBurying has sunk. After 1.0 s of burying, f(0.5) ≈ 0.29
        // gives a lift of about 1.46 units; after 1.5 s or more, the full 5 units.
        if (_buryOnDead)
        {
            if (_deadTime < 1.5f)
            {
                float a = 0;
                float b = Mathf.Clamp(_deadTime - 0.5f, 0, 1);

                if (b - a > 0)
                {
                    a = 2.0f * a - Mathf.Sin(a * Mathf.PI * 0.5f);
                    b = 2.0f * b - Mathf.Sin(b * Mathf.PI * 0.5f);
                    cachedTransform.position += Vector3.up * 5 * (b - a);
                }
            }
            else
            {
                cachedTransform.position += Vector3.up * 5;
            }
        }

        _deadTime = 0;        
        isTouchAttack = false;
        isHoldMove = false;
        ignoresStun = false;
        ignoresMovementObstruction = false;
        charmer = null;
        _killer = null;
        // Resets the skill target to the cleared value that EndSkill also uses.
        _skillTargetBufferInfo = new SkillTargetBufferInfo(new Vector3(0, -100, 0), null);

        // A unit standing still takes its current spot as its goal, so it does not walk back to an
        // old one.
        if (!isMoving)
        {
            _destination = cachedTransform.position;
        }

        // Passive buffs survive; all others end with onEndBuff.
        for (int i = 0; i < _buffs.Count; i++)
        {
            EvriViaBuff buff = buffs[i];

            if (buff.dispelType != EvriViaBuff.DispelType.Passive)
            {
                _buffs.RemoveAt(i--);
                buff.End();

                if (onEndBuff != null)
                {
                    onEndBuff(this, buff);
                }
            }
        }

        if (_initialized)
        {
            if (wasDead)
            {
                // Recreates the RVO controller that Die disabled.
                _InitRVOAgent();
                animator.PlayRegenAnimation();

                if (onRevive != null)
                {
                    onRevive(this);
                }

                if (EvriViaController.sharedInstance != null)
                {
                    EvriViaController.sharedInstance.OnUnitRevive(this);
                }
            }

            if (onRegen != null)
            {
                onRegen();
            }

            if (EvriViaController.sharedInstance != null)
            {
                EvriViaController.sharedInstance.OnUnitRegen(this);
            }
        }

        // 어그로 시스템 생성
        if (aggro == null)
        {
            // The aggro object is created once and re-initialised on every Regen.
            aggro = new EvriViaAggro();
        }

        if (aggro != null)
        {
            aggro.Init(this);
        }
    }

    /// <summary>
    /// Chooses the tracing reason from the target. A non-invincible unit of another party is
    /// attacked, an ally is healed when canAttackMyParty is set, and any other unit is only walked
    /// to. A null target clears the trace, and feared units ignore the call.
    /// </summary>
    public void Attack(EvriViaUnit target)
    {
        if (isFeared)
        {
            return;
        }

        if (target == null)
        {
            _Trace(null);
        }
        else if (target.party != party && !target.isInvincible)
        {
            _Trace(target, TracingReason.Attack);
        }
        else if (target.party == party && canAttackMyParty)
        {
            _Trace(target, TracingReason.Heal);
        }
        else
        {
            // Walking up to the unit does not change the trace.
            _Move(target); // 다가가는 것까지만 하도록 합니다.
        }
    }

    /// <summary>
    /// Follows a unit without attacking it. forced makes _Trace apply the change even when nothing
    /// differs or a skill is running.
    /// </summary>
    public void Trace(EvriViaUnit target, bool forced = false)
    {
        if (isFeared)
        {
            return;
        }

        _Trace(target, TracingReason.Trace, forced);
    }

    /// <summary>
    /// Changes target while keeping the current intent: Attack becomes Heal for an ally and Heal
    /// becomes Attack for an enemy. The call is always forced, so it applies mid-skill, and a null
    /// target clears the reason.
    /// </summary>
    public void ChangeTarget(EvriViaUnit target)
    {
        TracingReason reason = tracingReason;

        if (target == null)
        {
            reason = TracingReason.None;
        }
        else if (reason == TracingReason.Attack && target.party == party)
        {
            reason = TracingReason.Heal;
        }
        else if (reason == TracingReason.Heal && target.party != party)
        {
            reason = TracingReason.Attack;
        }

        _Trace(target, reason, true);
    }

    /// <summary>
    /// The single place where tracingTarget and tracingReason change. It keeps the trace ref
    /// counts, the tracing events and the controller's aggro manager in step.
    /// </summary>
    private void _Trace(EvriViaUnit target, TracingReason reason = TracingReason.None, bool forced = false)
    {
        // Unless forced, it applies only when the target or reason differs, and only if no skill
        // is running or the current target is gone.
        if (forced || ((tracingTarget != target || tracingReason != reason) && (_currentSkillID == 0 || tracingTarget == null || !tracingTarget.isAlive)))
        {
            EvriViaUnit oldTarget = tracingTarget;
            TracingReason oldReason = tracingReason;

            tracingTarget = target;
            tracingReason = reason;

            // A null target always has reason None, and a real target switches movement back to
            // navigation.
            if (tracingTarget == null)
            {
                tracingReason = TracingReason.None;
            }
            else
            {
                usesNavMesh = true;
            }

            // 공격, 힐, 힐, 공격 시에 리로드
            if ((oldReason == TracingReason.Heal && tracingReason == TracingReason.Attack) ||
                (oldReason == TracingReason.Attack && tracingReason == TracingReason.Heal))
            {
                animator.PlayIdleAnimation();
            }

            // Moves one trace reference from the old target id to the new one. Re-setting the same
            // target lowers its count and then raises it again.
            if (oldTarget != null && _tracingTargetRefCountDict.ContainsKey(oldTarget.id))
            {
                _tracingTargetRefCountDict[oldTarget.id]--;
            }

            if (tracingTarget != null)
            {
                if (_tracingTargetRefCountDict.ContainsKey(tracingTarget.id))
                {
                    _tracingTargetRefCountDict[tracingTarget.id]++;
                }
                else
                {
                    _tracingTargetRefCountDict[tracingTarget.id] = 1;
                }
            }

            // Flagged only for a different non-null target, so re-setting the same target with a
            // new reason does not count as a change.
            _changedTracingTarget = tracingTarget != null && tracingTarget != oldTarget;
            _movesToTargetOnAttack = _changedTracingTarget && (tracingReason == TracingReason.Attack || tracingReason == TracingReason.Heal);

            // onEndTracing for the old target is sent only if its start event was sent.
            if (oldTarget != null && _sentOnStartTracing)
            {
                if (onEndTracing != null)
                {
                    onEndTracing(this, oldTarget, oldReason);
                }

                _sentOnStartTracing = false;
            }

            if (tracingTarget != null)
            {
                if (onStartTracing != null)
                {
                    onStartTracing(this, tracingTarget, tracingReason);
                }

                _sentOnStartTracing = true;
            }
            else
            {
                // With no target, onNullTracing waits until _ProcessTracing sees the unit at rest.
                _willSendOnNullTracing = true;
            }

            if (EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.aggroManager != null)
            {
                // The controller's aggro manager is told of every change that goes through, with
                // both the new and the old target.
                EvriViaController.sharedInstance.aggroManager.ChangeTracingTarget(this, tracingTarget, oldTarget);
            }
        }
    }

    /// <summary>
    /// Number of units currently tracing this unit, or 0 if none.
    /// </summary>
    public int GetTraceCount()
    {
        int result = 0;
        _tracingTargetRefCountDict.TryGetValue(id, out result);

        return result;
    }

    public static int GetTracingTargetRefCount(EvriViaUnit unit)
    {
        int result = 0;

        if (unit != null)
        {
            _tracingTargetRefCountDict.TryGetValue(unit.id, out result);
        }

        return result;
    }

    /// <summary>
    /// Delivers a basic attack or heal to the traced target. If the attack projectile has a shot
    /// prefab other than the one named "bult", it launches a projectile that calls _HitEnd on
    /// arrival; otherwise it applies _HitEnd at once and shows the burst effect. Does nothing
    /// without a target.
    /// </summary>
    public virtual void HitNow()
    {
        if (tracingTarget != null)
        {
            bool willHeal = tracingTarget.party == party;

            if (_attackProjectileInfo != null && _attackProjectileInfo.shotEffectPrefab != null
                && !_attackProjectileInfo.shotEffectPrefab.name.Equals("bult"))
            {
                EvriViaProjectile effectButt = EvriViaProjectile.Spawn();

                // An ally gets the heal projectile, and only when canAttackMyParty is set and that
                // projectile has a shot prefab; all other cases use the attack projectile.
                if (willHeal && canAttackMyParty)
                {
                    if (tracingTarget != null && _healProjectileInfo != null && _healProjectileInfo.shotEffectPrefab != null) // 힐 불렛은 있을 때만 쏩니다.
                    {
                        effectButt.Set(this, tracingTarget, _healProjectileInfo);
                    }
                }
                else
                {
                    effectButt.Set(this, tracingTarget, _attackProjectileInfo);
                }

                effectButt.onArrival = _HitEnd;
                effectButt.Reset();
            }
            else
            {
                EvriViaUnit hitTarget = tracingTarget;
                // An immediate hit uses chain index 0 and no extra damage.
                _HitEnd(hitTarget, 0, 0);

                if (_attackProjectileInfo != null && _attackProjectileInfo.burstEffectPrefab != null)
                {
                    GameObject burstEffect = (GameObject)GameObject.Instantiate(_attackProjectileInfo.burstEffectPrefab);

                    // The burst spawns at the target's hit point, or at this unit's attack point;
                    // if that is just this unit's root, the target's root is used instead. The
                    // burst is destroyed after 2 seconds.
                    Transform burstPoint = hitTarget.hitPoint;

                    if (burstPoint == null)
                    {
                        burstPoint = attackPoint;
                    }

                    if (burstPoint == cachedTransform)
                    {
                        burstPoint = hitTarget.cachedTransform;
                    }

                    burstEffect.transform.parent = EvriViaProjectile.burstParent;
                    burstEffect.transform.position = burstPoint.transform.position;

                    GameObject.Destroy(burstEffect, 2.0f);
                }
            }

            if (onHit != null)
            {
                onHit();
            }
        }
    }

    /// <summary>
    /// Applies the animator's next damage to the target and then chooses what to do next. If this
    /// unit can heal allies and one is below 90% HP, it switches to the most injured one; otherwise
    /// a healing unit with nobody left to heal turns on the nearest enemy.
    /// </summary>
    protected virtual void _HitEnd(EvriViaUnit target, int chain, float additive)
    {
        if (target != null)
        {
            CytaTec.DamageInfo damageInfo = animator.nextDamageInfo;

            // Chain hops add damage: hop 2 with additive 0.1 multiplies it by 1.2.
            damageInfo.damage *= (1.0f + (chain * additive));
            target.Damage(this, damageInfo);

            target = GetHealingTarget(0.9f);

            if (target != null)
            {
                Attack(target);
            }
            else if (target == null && tracingReason == TracingReason.Heal)
            {
                Attack(GetCloseTarget());
            }
        }
    }

    /// <summary>
    /// Wraps a plain amount in a DamageInfo whose other fields keep their defaults.
    /// </summary>
    public void Damage(EvriViaUnit from, float damage)
    {
        CytaTec.DamageInfo damageInfo;
        damageInfo = new CytaTec.DamageInfo();
        
        damageInfo.damage = damage;

        Damage(from, damageInfo);
    }

    /// <summary>
    /// Resolves one hit. Negative amounts become heals. Otherwise, in battle and with stats, it
    /// works out the damage taken, drains shield and then HP, raises damage events, reflects
    /// thorns, wakes sleepers, checks for death and feeds aggro. Dead targets and NaN amounts are
    /// ignored.
    /// </summary>
    public virtual void Damage(EvriViaUnit from, CytaTec.DamageInfo damageInfo)
    {
        if (!isAlive)
        {
            return; // 죽은 상태는 데미지를 못 주게 해야한다.
        }

        double damage = damageInfo.damage;
        double trueDamage = damageInfo.trueDamage;

        if(double.IsNaN(damage))
        {
            return;
        }

        if(double.IsNaN(trueDamage))
        {
            return;
        }

        // Both parts must be non-negative to count as damage; otherwise their sum goes to Heal, so
        // damage −10 with trueDamage 3 heals 7.
        if (damage >= 0 && trueDamage >= 0) // 데미지가 음수일 경우에는 힐로 처리합니다.
        {
            // Damage outside battle is ignored, though heals still apply.
            if(!inBattle)
            {
                return;
            }

            bool hasSleepSkill = isSleeping;
            
            if (_statInfo != null)
            {
                if (from != null)
                {
                    if(hasSleepSkill)
                    {
                        // A sleeping target takes the hit as critical before the calculator runs.
                        damageInfo.isCritical = true;
                    }

                    // 데미지 계산
                    damageInfo = CytaTec.DamageCalculator.CalculateDamageReceive(from.statInfo, _statInfo, damageInfo);

                    // 받는 데미지 계산 & miss 체크
                    damage = damageInfo.miss ? 0 : damageInfo.damage;

                    // 마법 데미지는 물리에 의한 경감을 받지 않고, 반대의 경우도 성립합니다
                    if (from.statInfo.attack == CytaTec.AttackType.Physical)
                    {
                        // Damage from physical attackers is reduced by DamageReductionRate and
                        // from magical ones by SpellReductionRate, floored at 0; for example, 100
                        // damage at 0.25 reduction becomes 75. trueDamage is added afterwards and
                        // is never reduced.
                        damage = System.Math.Max(0, damage * (1 - statInfo[CytaTec.StatType.DamageReductionRate]));
                    }
                    else if (from.statInfo.attack == CytaTec.AttackType.Magical)
                    {
                        damage = System.Math.Max(0, damage * (1 - statInfo[CytaTec.StatType.SpellReductionRate]));
                    }
                }

                //data damage set
                damage += trueDamage;
                damageInfo.damage = damage;

                // A hit that ends at exactly zero is reported as a miss.
                if (damageInfo.damage == 0)
                {
                    damageInfo.miss = true;
                }
            }
            else
            {
                // Units without stats take no damage.
                return;
            }

            // 실드
            double fromShield = Math.Min(currentShield, damage);
            // The shield absorbs first: with 30 shield and 50 damage, the shield drops to 0 and 20
            // goes on to HP.
            currentShield -= (float)fromShield;
            damage -= fromShield;

            // 체력
            double fromHP = damage;

            // The HP part is clamped between 0 and current HP, so events report no more than the
            // HP the unit actually had.
            if (fromHP < 0)
            {
                fromHP = 0;
            }
            else if (fromHP > currentHP)
            {
                fromHP = currentHP;
            }

            // isDurable 되면 현재 체력이 줄어들지 않는 경우 👍               
            if (!ignoresDamage)
            {
                // Durable or Invincible leaves HP untouched, and ignoresDamagePhysical only
                // protects against physical hits. The shield has already been drained in either
                // case.
                if (!ignoresDamagePhysical || damageInfo.type != CytaTec.AttackType.Physical)
                {
                    double hp = currentHP - fromHP;

                    if (hp < 0)
                    {
                        hp = 0;
                    }
                    else if (hp > totalHP)
                    {
                        hp = totalHP;
                    }

                    currentHP = (float)hp; //피가 닳는 부분
                }
            }

            EvriViaUnit trueFrom = from;
            EvriViaUnit trueTo = this;

            // Damage from a charmed unit is credited to its charmer in events and on death.
            if (from != null && from.isCharmed)
            {
                trueFrom = from.charmer;
            }

            if (onDamage != null)
            {
                onDamage(trueFrom, damageInfo);
            }

            // onHitEnd goes back to the attacker for basic hits only, carrying the HP part of the
            // damage.
            if (from != null && from.onHitEnd != null && !damageInfo.isSkillDamage)
            {
                from.onHitEnd((float)fromHP, damageInfo.isCritical, tracingReason);
            }

            if (EvriViaController.sharedInstance != null)
            {
                // The controller receives the shield amount plus the HP amount actually removed.
                EvriViaController.sharedInstance.OnUnitDamage(trueTo, trueFrom, damageInfo, fromShield + fromHP);
            }

            // 반사 데미지 계산
            if (from != null)
            {
                // 투사체가 아닌 공격만 반사 대상입니다
                if (from.attackProjectileInfo == null || from.attackProjectileInfo.shotEffectPrefab == null || from.attackProjectileInfo.shotEffectPrefab.name.Equals("bult"))
                {
                    // 스킬로 인한 데미지가 아니고선
                    if (!damageInfo.isSkillDamage && !damageInfo.isThorns)
                    {
                        // Thorns apply only to non-skill, non-thorns hits from attackers without a
                        // real projectile. Reflected damage is post-shield damage × ThornsRate +
                        // ThornsConstant, e.g. 20 × 0.1 + 5 = 7. It is sent back marked isThorns,
                        // so it cannot be reflected again.
                        float thornsRation = 0;
                        float thornsConstant = 0;

                        if (_statInfo != null)
                        {
                            thornsRation = (float)_statInfo[CytaTec.StatType.ThornsRate];
                            thornsConstant = (float)_statInfo[CytaTec.StatType.ThornsConstant];
                        }

                        // 반사 대미지 = 실드 이후 대미지 * 반사율 + 진(절대) 반사 대미지
                        float thornsDamage = (float)damage * thornsRation + thornsConstant;

                        if (thornsDamage > 0)
                        {
                            CytaTec.DamageInfo thornsDamageInfo = damageInfo;
                            thornsDamageInfo.damage = thornsDamage;
                            thornsDamageInfo.isThorns = true;

                            from.Damage(this, thornsDamageInfo);
                        }
                    }
                }
            }

            // 수면 상태에서 체력 피해를 입었을 경우 해당 효과가 해제됩니다
            if (hasSleepSkill && fromHP > 0)
            {
                // A sleeping unit wakes only when it actually lost HP; a hit fully absorbed by the
                // shield leaves it asleep.
                EndCrowdControl(CrowdControlType.Sleep, true); // 강제로 효과를 멈춥니다.
                CancelDebuff(EvriViaUnit.DebuffType.Sleep);
            }

            // onHPZero handlers may restore HP, so death happens only if HP is still near zero
            // afterwards.
            if (currentHP < 0.00001f)
            {
                if (onHPZero != null)
                {
                    onHPZero(this);
                }

                // 이후에 죽을 체력이 맞는지 다시한번 체크
                if (_currentHP < 0.00001f)
                {
                    Die(trueFrom);
                }
            }

            if (from != null)
            {
                // Aggro gets the post-shield damage before the HP clamp, plus the hit's extra
                // aggro value.
                aggro.GetDamage(from, (float)damage);

                // 추가 어그로
                aggro.AddAggro(from, (float)damageInfo.aggro);
            }
        }
        else
        {
            // The negated sum of both parts is passed as a heal.
            Heal(from, -(float)(damage + trueDamage));
        }
    }

    /// <summary>
    /// Restores HP up to the maximum and reports the amount as negative damage; negative input goes
    /// to Damage as positive damage. Dead units, NaN and summon or object units are ignored, and
    /// any amount beyond the missing HP is discarded.
    /// </summary>
    public virtual void Heal(EvriViaUnit from, float heal)
    {
        if (!isAlive)
        {
            return; // 죽은 상태는 힐을 못 주게 해야한다.
        }

        if (float.IsNaN(heal))
        {
            return;
        }

        if(npcType == CytaTec.NPCType.Summon || npcType == CytaTec.NPCType.Object)
        {
            return;
        }

        if (heal >= 0)
        {
            if (from != null && from.charmer != null)
            {
                from = from.charmer;
            }

            // 체력 회복
            float regained = Mathf.Min(heal, totalHP - currentHP);
            // Example: with 30 HP missing, a heal of 50 restores 30.
            currentHP += regained;
            heal -= regained;

            EvriViaUnit trueFrom = from;
            EvriViaUnit trueTo = this;

            if (from != null && from.isCharmed)
            {
                trueFrom = from.charmer;
            }

            // When this unit is charmed, the controller is told that the charmer received the
            // heal.
            if (isCharmed)
            {
                trueTo = charmer;
            }

            CytaTec.DamageInfo damageInfo;
            damageInfo = new CytaTec.DamageInfo();
            damageInfo.damage = -regained;

            if (onDamage != null)
            {
                onDamage(trueFrom, damageInfo);
            }

            if (EvriViaController.sharedInstance != null)
            {
                EvriViaController.sharedInstance.OnUnitDamage(trueTo, trueFrom, damageInfo, -regained);
            }

            // Aggro records the amount actually restored.
            aggro.GetHeal(from, regained);

            // Once this unit is at full HP, a healer tracing it that is not in touch-attack mode
            // drops its trace.
            if (_currentHP == totalHP &&
                from != null &&
                from.tracingTarget != null &&
                from.tracingTarget.Equals(this) &&
                !from.isTouchAttack)
            {
                from.Attack(null);
            }
        }
        else
        {
            CytaTec.DamageInfo damageInfo;
            damageInfo = new CytaTec.DamageInfo();
            damageInfo.damage = -heal;
            Damage(from, damageInfo);
        }
    }

    /// <summary>
    /// Ends a life once. It clears tracing, movement and skills, hides markers, effects and
    /// highlight, plays the death animation, zeroes HP and turns off colliders, navigation and
    /// shadow before marking the unit not alive. The killer is kept for MarkUnitDead, and later
    /// calls while dead do nothing.
    /// </summary>
    public virtual void Die(EvriViaUnit from = null)
    {
        if (isAlive)
        {
            // Lowered by hand because the _Trace inside Stop will see no old target and would
            // otherwise leave the count unchanged.
            if (tracingTarget != null)
            {
                if (_tracingTargetRefCountDict.ContainsKey(tracingTarget.id))
                {
                    _tracingTargetRefCountDict[tracingTarget.id]--;
                }
            }

            tracingTarget = null;

            Stop();
            
            // 스킬 캔슬
            SkillCancel();
            EndSkill(0, true);

            // 선택했던 유닛 지정효과 사라짐
            HideRuneObject();

            // 이펙트 제거
            HideAllEffects();

            // 하이라이팅 효과 끔
            HideHighlight();

            // 죽는 애니메이션 연주
            animator.PlayDeadAnimation();

            // 체력 0
            currentHP = 0;

            // 콜라이더 끄기
            Collider[] colliders = GetComponentsInChildren<Collider>();

            for (int i = 0, count = colliders.Length; i < count; i++)
            {
                colliders[i].enabled = false;
            }

            if (_rvoAgent != null)
            {
                _rvoAgent.enabled = false;
            }

            if (_rvoController != null)
            {
                _rvoController.enabled = false;
            }

            if(_navmeshCut != null)
            {
                _navmeshCut.enabled = false;
            }

            if (_shadowSimple != null)
            {
                _shadowSimple.enabled = false;
            }

            isAlive = false;

            _killer = from;

            aggro.Reset(); // 죽을 때 어그로 초기화

            if (onDie != null)
            {
                onDie(this, _killer);
            }

            if (EvriViaController.sharedInstance != null)
            {
                EvriViaController.sharedInstance.OnUnitDie(this, _killer);
            }

            // drop showing effect at unit
            if( party.type == EvriViaParty.Type.Other && dropType > 0)
            {
                // Other-party units with a dropType show a reward effect: 1 picks the coin effect
                // and any other positive value the chest. This overload of ShowInstantEffect runs
                // even though isAlive is already false, because it has no alive check.
                GameObject fxObj = ShowInstantEffect(dropType == 1 ? "Eff_Reward_Coin" : "Eff_TreasureChest", 3, false);
                fxObj.transform.localScale = Vector3.one * 1.25f;
            }
        }
    }

    /// <summary>
    /// Second stage of death, called after Die. It sets isDead once, which also starts the sinking
    /// in _ProcessBurying, and raises onDead and the controller's dead event with the stored
    /// killer.
    /// </summary>
    public virtual void MarkUnitDead()
    {
        if( !isAlive && !isDead )
        {
            isDead = true;

            if(onDead != null)
            {
                onDead(this, _killer);
            }

            if(EvriViaController.sharedInstance != null)
            {
                EvriViaController.sharedInstance.OnUnitDead(this, _killer);
            }
        }
    }

    /// <summary>
    /// Player-style move to a point. It clears the trace, chooses navigation or direct stepping,
    /// and moves only when no skill is running or the skill is cancelable. Ignored while feared,
    /// dead or during a forced move.
    /// </summary>
    public void Move(Vector3 destination, bool usesNavMesh = true)
    {
        if (isFeared)
        {
            return;
        }

        if (isAlive && !isForcedToMove)
        {
            _Trace(null);
            this.usesNavMesh = usesNavMesh;

            if (_currentSkillID == 0 || IsSkillCancelable()) // 스킬 중이지 않거나, 스킬 캔슬할 수 있는 스킬이면 스킬 캔슬하고 이동
            {
                _Move(destination);
            }
        }
    }

    /// <summary>
    /// A move that overrides normal control. It clears the trace and sets isForcedToMove, which
    /// blocks Move and following until arrival or Stop. A negative speed means the unit's own
    /// movement speed.
    /// </summary>
    public void ForceMove(Vector3 destination, float speed = 0f, bool usesNavMesh = true)
    {
        if (isAlive)
        {
            _Trace(null);
            isForcedToMove = true;

            if (speed < 0)
            {
                speed = movementSpeed;
            }

            _forcedMoveSpeed = speed;

            this.usesNavMesh = usesNavMesh;

            _Move(destination);
        }
    }

    /// <summary>
    /// Stores the goal for direct stepping and, when navigation is on, also gives it to the RVO
    /// agent.
    /// </summary>
    private void _Move(Vector3 destination)
    {
        if (isAlive)
        {
            if (usesNavMesh)
            {
                _rvoAgent.SetTarget(destination, false);
            }

            _destination = destination;
        }
    }

    private void _Move(EvriViaUnit to)
    {
        if (isAlive && to != null && to != this)
        {
            Vector3 diff = cachedTransform.position - to.cachedTransform.position;
            // Stops 1.25 units short of the target, on the side facing this unit. For example,
            // with this unit at (10, 0, 0) and the target at the origin, the goal is (1.25, 0, 0).
            Vector3 destination = to.cachedTransform.position + diff.normalized * 1.25f;

            _Move(destination);
        }
    }

    /// <summary>
    /// Halts movement and settles the trace reason. Without forced, an attacking unit with a living
    /// target keeps Attack or Heal according to party, and other units drop to None; forced asks
    /// for None directly. Both paths go through _Trace and its skill rule. The path, velocity and
    /// goal are then cleared, and any forced move ends.
    /// </summary>
    public void Stop(bool forced = false)
    {
        if (isAlive)
        {
            if (forced)
            {
                _Trace(tracingTarget);
            }
            else
            {
                TracingReason reason;

                if (tracingTarget != null && isAttacking && tracingTarget.isAlive)
                {
                    if (party == tracingTarget.party)
                    {
                        reason = TracingReason.Heal;
                    }
                    else
                    {
                        reason = TracingReason.Attack;
                    }
                }
                else
                {
                    reason = TracingReason.None;
                }

                _Trace(tracingTarget, reason);
            }

            if (_rvoAgent != null)
            {
                _rvoAgent.ClearPath(true);
            }

            velocity = Vector3.zero;

            // Navigation is turned back on after a normal move.
            if (!isForcedToMove)
            {
                usesNavMesh = true;
            }

            _destination = cachedTransform.position;
            isForcedToMove = false;
        }
    }

    public void LookAt(EvriViaUnit target)
    {
        if (target != null)
        {
            LookAt(target.cachedTransform.position);
        }
    }

    public void LookAt(Transform target)
    {
        if (target != null)
        {
            LookAt(target.position);
        }
    }

    /// <summary>
    /// Turns only around the vertical axis, and does nothing when rotatesToAttackTarget is off.
    /// </summary>
    public void LookAt(Vector3 target)
    {
        if (rotatesToAttackTarget)
        {
            // 축 회전
            target.y = cachedTransform.position.y;
            cachedTransform.LookAt(target, Vector3.up);
        }
    }

    /// <summary>
    /// Starts a jump arc that _ProcessMoving plays instead of normal movement until the duration is
    /// over.
    /// </summary>
    public void SimpleJump(float duration, float height, Vector3 start, Vector3 dest)
    {
        _jumpStart = start;
        _jumpDest = dest;
        _jumpHeight = height;
        _jumpDuration = duration;
        _jumpFrame = 0;
        _jumpMoveSpeed = dest - start;
    }

    /// <summary>
    /// Moves x and z linearly from start to dest and sets the height to height × sin(π × progress),
    /// so the peak comes at half the duration: duration 1 and height 3 give y = 3 at 0.5 s. The arc
    /// replaces the start's y, and the last frame snaps y to dest.y. It writes localPosition, so
    /// start and dest are taken in the parent's space.
    /// </summary>
    private void _UpdateJump( float dt )
    {
        if( _jumpDuration > 0 )
        {
            _jumpFrame += dt;

            float ratio = _jumpFrame / _jumpDuration;

            float nowX = _jumpStart.x + (_jumpMoveSpeed.x * ratio);
            float nowZ = _jumpStart.z + (_jumpMoveSpeed.z * ratio);

            float nowHeight = _jumpHeight * Mathf.Sin((ratio) * 180 * Mathf.Deg2Rad);

            if( _jumpFrame >= _jumpDuration)
            {
                _jumpFrame = 0;
                _jumpDuration = 0;
                nowHeight = _jumpDest.y;
            }

            transform.localPosition = new Vector3(nowX, nowHeight, nowZ);
        }
    }

    #endregion

    #region Public Functions - Area Target

    /// <summary>
    /// Finds a root unit for the target kind, then every unit on the requested side inside the area
    /// around that root. A single enemy pick or a single random pick returns the root directly. An
    /// empty array means no root was found.
    /// </summary>
    public EvriViaUnit[] FindTargets(TargetAreaInfo info, bool includesDeadUnits = false)
    {
        EvriViaUnit rootUnit = _GetTargetUnit(info.party, info.target, includesDeadUnits);
        if(rootUnit != null)
        {
            // 특수한 경우를 리턴
            if(info.target == TargetAreaInfo.Target.Enemy && info.party == TargetAreaInfo.Party.Enemy && info.area == TargetAreaInfo.Area.Single)
            {
                return new EvriViaUnit[] { rootUnit };
            }
            else if(info.target == TargetAreaInfo.Target.Random && info.area == TargetAreaInfo.Area.Single)
            {
                return new EvriViaUnit[] { rootUnit };
            }

            // The party filter runs over the whole registry, relative to this unit's party type.
            List<EvriViaUnit> filteredUnits = _GetFilteredUnitsUsingPartyFlags(_list, info.party);
            // Called on the root unit, so the root's position and facing place the area.
            List<EvriViaUnit> targetUnits = rootUnit._GetFilteredUnitsUsingAreaFlags(filteredUnits, info, includesDeadUnits);
            return targetUnits.ToArray();
        }

        return new EvriViaUnit[0];
    }

    /// <summary>
    /// Nearest unit of the other party (findEnemy) or of the same party. It excludes this unit, the
    /// listed ids, gimmicks unless asked for and, optionally, invincible units; dead units count
    /// only with includeDeadUnits. Returns null if none qualify.
    /// </summary>
    public EvriViaUnit GetCloseTarget(bool findEnemy = true, bool includeDeadUnits = false, bool includeGimmicks = false, bool includeInvincibleUnit = true, params int[] except)
    {
        EvriViaUnit unit = null;
        float minSqDist = float.MaxValue;

        for (int i = 0; i < _list.Count; i++)
        {
            EvriViaUnit u = _list[i];

            if (u == null || (includeGimmicks == false && u.npcType == CytaTec.NPCType.Gimmick) || (includeInvincibleUnit == false && u.isInvincible))
            {
                continue;
            }

            bool jump = false;

            if (except != null)
            {
                for (int j = 0; j < except.Length; j++)
                {
                    if (except[j] == u.id)
                    {
                        jump = true;
                        break;
                    }
                }
            }

            // Sides are compared by party object here, unlike the type-based checks in
            // _GetTargetUnit.
            if (!jump && u != this &&
                ((!includeDeadUnits && u.isAlive) || includeDeadUnits) &&
                ((findEnemy && party != u.party) || (!findEnemy && party == u.party)))
            {
                float sqDist = (cachedTransform.position - u.cachedTransform.position).sqrMagnitude;

                if(minSqDist > sqDist)
                {
                    minSqDist = sqDist;
                    unit = u;
                }
            }
        }

        return unit;
    }

    public List<EvriViaUnit> GetCloseAttackTargets(bool includeGimmicks = false)
    {
        List<EvriViaUnit> buffer = new List<EvriViaUnit>();
        GetCloseAttackTargets(buffer, includeGimmicks);
        return buffer;
    }

    /// <summary>
    /// Clears the buffer, then fills it with living, non-invincible enemies within attack range,
    /// skipping gimmicks unless asked for them.
    /// </summary>
    public void GetCloseAttackTargets(List<EvriViaUnit> buffer, bool includeGimmicks = false)
    {
        if (buffer == null)
        {
            return;
        }

        buffer.Clear();

        for (int i = 0; i < _list.Count; i++)
        {
            EvriViaUnit u = _list[i];

            if (u != null && u != this && u.isAlive)
            {
                if (includeGimmicks == false && u.npcType == CytaTec.NPCType.Gimmick)
                {
                    continue;
                }

                if (u.isInvincible)
                {
                    continue;
                }

                if (party != u.party)
                {
                    if (IsTargetInAttackRange(u))
                    {
                        buffer.Add(u);
                    }
                }
            }
        }
    }

    public List<EvriViaUnit> GetCloseTargets(bool enemy, bool includeGimmicks = false)
    {
        List<EvriViaUnit> buffer = new List<EvriViaUnit>();
        GetCloseTargets(buffer, enemy, includeGimmicks);
        return buffer;
    }

    /// <summary>
    /// With enemy true this matches GetCloseAttackTargets. With enemy false it collects living
    /// members of the same party within attack range, including this unit and invincible allies.
    /// </summary>
    public void GetCloseTargets(List<EvriViaUnit> buffer, bool enemy, bool includeGimmicks = false)
    {
        if (buffer == null)
        {
            return;
        }

        buffer.Clear();

        for (int i = 0; i < _list.Count; i++)
        {
            EvriViaUnit u = _list[i];

            if (u != null && u.isAlive)
            {
                if (enemy && party != u.party && u != this)
                {
                    if (includeGimmicks == false && u.npcType == CytaTec.NPCType.Gimmick)
                    {
                        continue;
                    }

                    if (u.isInvincible)
                    {
                        continue;
                    }

                    if (IsTargetInAttackRange(u))
                    {
                        buffer.Add(u);
                    }
                }
                else if (!enemy && party == u.party)
                {
                    if (IsTargetInAttackRange(u))
                    {
                        buffer.Add(u);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Horizontal distance check against attackRange plus both units' offsets; a null target is out
    /// of range.
    /// </summary>
    public bool IsTargetInAttackRange(EvriViaUnit targetUnit)
    {
        if (targetUnit == null || targetUnit.cachedTransform == null) return false;
        float threshold = attackRange + attackRangeOffset + targetUnit.attackRangeOffset;
        Vector3 targetPos = targetUnit.cachedTransform.position;
        Vector3 curPos = cachedTransform.position;
        return new Vector2(targetPos.x - curPos.x, targetPos.z - curPos.z).sqrMagnitude <= threshold * threshold;
    }

    public EvriViaUnit GetTargetUnit(TargetAreaInfo.Target target, bool includesDeadUnits = false)
    {
        return _GetTargetUnit(TargetAreaInfo.Party.Enemy, target, includesDeadUnits);
    }
    
    public EvriViaUnit GetTargetUnit(TargetAreaInfo.Party party, TargetAreaInfo.Target target, bool includesDeadUnits = false)
    {
        return _GetTargetUnit(party, target, includesDeadUnits);
    }

    /// <summary>
    /// Chooses the root unit of an area: this unit for Self and Position, a random unit of the
    /// chosen side for Random, and otherwise the current attack target or the nearest unit by party
    /// type.
    /// </summary>
    private EvriViaUnit _GetTargetUnit(TargetAreaInfo.Party party, TargetAreaInfo.Target target, bool includesDeadUnits = false)
    {
        // if target is self
        if (target == TargetAreaInfo.Target.Self || target == TargetAreaInfo.Target.Position)
        {
            return this;
        }

        // if target is random
        if (target == TargetAreaInfo.Target.Random)
        {
            EvriViaUnit targetedUnit = null;
            
            List<EvriViaUnit> buffer = new List<EvriViaUnit>();

            for (int i = 0, count = _list.Count; i < count; i++)
            {
                EvriViaUnit u = _list[i];

                if (u == null || includesDeadUnits == false && !u.isAlive)
                {
                    continue;
                }

                // Random allies include this unit, while random enemies skip invincible units. If
                // nobody qualifies, a traced unit on the right side is used.
                if (party == TargetAreaInfo.Party.Ally && u.party == this.party)
                {
                    buffer.Add(u);
                }
                else if (party == TargetAreaInfo.Party.Enemy && u.party != this.party && !u.isInvincible)
                {
                    buffer.Add(u);
                }
            }

            if (buffer.Count > 0)
            {
                targetedUnit = buffer[UnityEngine.Random.Range(0, buffer.Count)];
            }

            if (targetedUnit == null && tracingTarget != null)
            {
                if (party == TargetAreaInfo.Party.Ally && tracingTarget.party == this.party)
                {
                    targetedUnit = tracingTarget;
                }
                else if (party == TargetAreaInfo.Party.Enemy && tracingTarget.party != this.party)
                {
                    targetedUnit = tracingTarget;
                }
            }

            return targetedUnit;
        }

        // if target is unit
        EvriViaUnit targetingUnit = null;

        // An enemy search prefers the unit already being attacked.
        if (target == TargetAreaInfo.Target.Enemy && tracingTarget != null && tracingTarget.party != this.party && tracingReason == TracingReason.Attack)
        {
            targetingUnit = tracingTarget;
        }
        else
        {
            Vector3 curPos = cachedTransform.position;

            float minSqDist = float.MaxValue;

            for (int i = 0, count = _list.Count; i < count; i++)
            {
                EvriViaUnit u = _list[i];

                // Unknown-party units are never picked, and sides are compared by party type
                // rather than party object. An Ally search can therefore return this unit itself,
                // at distance zero.
                if (u == null || u.party.type == EvriViaParty.Type.Unknown)
                {
                    continue;
                }

                if ((target == TargetAreaInfo.Target.Ally && u.party.type == this.party.type) ||
                    (target == TargetAreaInfo.Target.Enemy && u.party.type != this.party.type))
                {
                    float sqDist = (curPos - u.cachedTransform.position).sqrMagnitude;

                    // A living unit replaces a dead pick even when it is farther away.
                    if (sqDist < minSqDist || (targetingUnit != null && !targetingUnit.isAlive && u.isAlive))
                    {
                        targetingUnit = u;
                        minSqDist = sqDist;
                    }
                }
            }
        }

        return targetingUnit;
    }

    /// <summary>
    /// Keeps units whose party type matches this unit's (Ally) or differs from it (Enemy), skipping
    /// nulls and Unknown parties.
    /// </summary>
    private List<EvriViaUnit> _GetFilteredUnitsUsingPartyFlags(List<EvriViaUnit> list, TargetAreaInfo.Party partyFlag)
    {
        List<EvriViaUnit> filteredUnits = new List<EvriViaUnit>();
        int unitCount = list.Count;

        for (int i = 0; i < unitCount; i++)
        {
            EvriViaUnit unit = list[i];
            if (unit == null || unit.party.type == EvriViaParty.Type.Unknown)
            {
                continue;
            }

            switch (partyFlag)
            {
                case TargetAreaInfo.Party.Ally:
                    if (party.type == unit.party.type)
                    {
                        filteredUnits.Add(unit);
                    }
                    break;
                case TargetAreaInfo.Party.Enemy:
                    if (party.type != unit.party.type)
                    {
                        filteredUnits.Add(unit);
                    }
                    break;
            }
        }

        return filteredUnits;
    }

    /// <summary>
    /// Tests each unit against the area shape in a local frame centred on the area position and
    /// facing its direction, adding each target's attackRangeOffset so that larger units are hit at
    /// the edge. Single instead chooses one unit. Dead units are kept only with includesDeadUnits.
    /// </summary>
    private List<EvriViaUnit> _GetFilteredUnitsUsingAreaFlags(List<EvriViaUnit> list, TargetAreaInfo targetAreaInfo, bool includesDeadUnits = false)
    {
        List<EvriViaUnit> filteredUnits = new List<EvriViaUnit>();

        // target info에 있는 각 파라미터를 설정.
        TargetAreaInfo.Target target = targetAreaInfo.target;
        TargetAreaInfo.Area area = targetAreaInfo.area;
        float sizeValue1 = targetAreaInfo.sizeValue1;
        float sizeValue2 = targetAreaInfo.sizeValue2;
        Vector3 pos = target == TargetAreaInfo.Target.Position ? targetAreaInfo.position : cachedTransform.position;
        Vector2 v2Pos = new Vector2(pos.x, pos.z);

        EvriViaUnit singleTarget = null;
        float nearestSingleSqDist = float.MaxValue; //Single일때의 타겟에 가장 가까운 유닛의 거리값
        Vector3 dir = targetAreaInfo.direction != Vector3.zero ? targetAreaInfo.direction : cachedTransform.forward;
        Quaternion rot = Quaternion.LookRotation(dir);
        // The inverse of the area's placement, so MultiplyPoint gives a unit's position with +z
        // pointing along the area direction and +x to its right.
        Matrix4x4 worldToLocalMatrix = Matrix4x4.TRS(pos, rot, Vector3.one).inverse;

        int unitCount = list.Count;
        for (int i = 0; i < unitCount; i++)
        {
            EvriViaUnit unit = list[i];

            if (unit == null)
            {
                continue;
            }

            Vector3 unitPos = unit.cachedTransform.position;
            Vector2 v2UnitPos = new Vector2(unitPos.x, unitPos.z);
            
            // 범위에 포함되는가 확인, 포함된다면 산입.
            bool isInRange = true;
            
            switch (area)
            {
                case TargetAreaInfo.Area.All:
                    isInRange = true;
                    break;
                // Single ignores shape and chooses one unit: for Self it is this unit. Otherwise
                // the first eligible unit starts, and any unit with a lower HP ratio takes over.
                // On equal current HP, a Warrior pick gives way, a higher job value gives way to a
                // lower non-Warrior one, and a dead pick gives way to a nearer unit of the same
                // job.
                case TargetAreaInfo.Area.Single:
                    if (target == TargetAreaInfo.Target.Self)
                    {
                        singleTarget = includesDeadUnits || isAlive ? this : null;
                    }
                    else
                    {
                        if (singleTarget == null)
                        {
                            if (includesDeadUnits || unit.isAlive)
                            {
                                singleTarget = unit;
                            }
                        }
                        else
                        {
                            // Both ratios divide by at least 1, so a zero maximum HP is safe.
                            float u_r = unit.currentHP / Mathf.Max(1, unit.totalHP);
                            float target_r = singleTarget.currentHP / Mathf.Max(1, singleTarget.totalHP);

                            float sqDist = (v2Pos - v2UnitPos).sqrMagnitude;

                            if (includesDeadUnits || unit.currentHP > 0)
                            {
                                if (target_r > u_r) //싱글일때의 타겟이 현재 체크하는 유닛보다 체력이 적을경우, 우선되는 유닛을 변경.
                                {
                                    singleTarget = unit;
                                    nearestSingleSqDist = sqDist;
                                }
                                else if (singleTarget.currentHP == unit.currentHP)
                                {
                                    if (singleTarget.job == CytaTec.JobType.Warrior || (singleTarget.job > unit.job && unit.job > CytaTec.JobType.Warrior)) //체력이 같지만 아쳐는 워리어보다 타겟을 우선 한다(타겟 설정 정책)
                                    {
                                        singleTarget = unit;
                                        nearestSingleSqDist = sqDist;
                                    }
                                    else if (singleTarget.job == unit.job && sqDist < nearestSingleSqDist && !singleTarget.isAlive) //체력이 같은데 현재 타겟팅이 되고 있는 유닛이 죽었고, 그 유닛보다 가까우면 현재 유닛으로 교체.
                                    {
                                        singleTarget = unit;
                                        nearestSingleSqDist = sqDist;
                                    }
                                }
                            }
                        }
                    }
                    
                    // Single never adds units inside the loop; its pick is added after the loop.
                    isInRange = false;
                    break;
                case TargetAreaInfo.Area.Rectangle:
                    float left = 0f;
                    float right = 0f;
                    float top = 0f;
                    float bottom = 0f;

                    left = -(sizeValue1 + unit.attackRangeOffset) * 0.5f;
                    right = (sizeValue1 + unit.attackRangeOffset) * 0.5f;

                    // Rectangle: width sizeValue1, centred across. When the length exceeds the
                    // width, the area starts half a width behind the centre and reaches length −
                    // width/2 ahead, so width 2 and length 6 span z from −1 to 5. Otherwise z
                    // spans ±length/2.
                    if (sizeValue1 >= sizeValue2)
                    {
                        bottom = -(sizeValue2 + unit.attackRangeOffset) * 0.5f;
                        top = (sizeValue2 + unit.attackRangeOffset) * 0.5f;
                    }
                    else
                    {
                        bottom = -(sizeValue1 + unit.attackRangeOffset) * 0.5f;
                        top = (2 * sizeValue2 - sizeValue1 + unit.attackRangeOffset) * 0.5f;
                    }

                    Vector3 checkPoint = worldToLocalMatrix.MultiplyPoint(unitPos);
                    isInRange = checkPoint.x >= left && checkPoint.x <= right && checkPoint.z >= bottom && checkPoint.z <= top; // 유닛의 상대 좌표를 구해 x와 z축이 범위안에 들어가면 포함됨을 체크.
                    break;
                case TargetAreaInfo.Area.Circle:
                    Vector3 diff = worldToLocalMatrix.MultiplyPoint(unitPos);
                    float range = Mathf.Sqrt(diff.x * diff.x + diff.z * diff.z);
                    // Circle is a ring: within sizeValue1 + offset and no closer than sizeValue2 −
                    // offset. Radii 5 and 2 with offset 0.5 accept distances from 1.5 to 5.5.
                    isInRange = range <= sizeValue1 + unit.attackRangeOffset && range + unit.attackRangeOffset >= sizeValue2;
                    break;
                case TargetAreaInfo.Area.Arc:
                    Vector3 unitLocalPos = worldToLocalMatrix.MultiplyPoint(unitPos);
                    Vector2 unitLocalPos2D = new Vector2(unitLocalPos.x, unitLocalPos.z);

                    float radius = sizeValue1 + unit.attackRangeOffset;
                    bool isInMaxRadius = unitLocalPos2D.sqrMagnitude <= radius * radius; // 부채꼴에서 가장 바깥쪽 원 판정
                    // Arc: inside the radius and within half the opening angle of local forward.
                    // Local forward is Vector2.up here because (x, z) maps to (x, y), and a
                    // 90-degree arc accepts ±45. A unit exactly at the centre counts.
                    bool isInnerSectorAngle = unitLocalPos2D == Vector2.zero || Vector2.Angle(Vector2.up, unitLocalPos2D.normalized) <= (sizeValue2 * 0.5f);
                    isInRange = isInMaxRadius && isInnerSectorAngle;
                    break;
            }

            if (isInRange)
            {
                if (includesDeadUnits || unit.isAlive)
                {
                    filteredUnits.Add(unit);
                }
            }
        }

        if (area == TargetAreaInfo.Area.Single && singleTarget != null)
        {
            filteredUnits.Add(singleTarget);
        }

        return filteredUnits;
    }

    /// <summary>
    /// Only for units that can target their own party. Returns the living, uncharmed candidate with
    /// the lowest HP ratio below standardValue, or null. With the battle UI in hold-move, the
    /// candidates are nearby allies in attack range; otherwise the whole party. Example at 0.9:
    /// ratios 0.95, 0.6 and 0.8 pick the 0.6 unit.
    /// </summary>
    public EvriViaUnit GetHealingTarget(float standardValue = 0.9f)
    {
        if (canAttackMyParty)
        {
            EvriViaUnit unit = null;
            float savedValue = standardValue;

            List<EvriViaUnit> arroundMembers = new List<EvriViaUnit>();

            // 이펙트 발동 시 근처 유닛 찾기
            if (EvriViaController.sharedInstance.battleUIManager.isHoldMove) // 유닛 정지해있을 시
            {
                arroundMembers = GetCloseTargets(false); // 버프 시전 유닛 한명 주변 유닛들
            }
            else // 유닛 지정했을 시
            {
                arroundMembers = party.members; // 아군 unit 리스트를 따옴
            }

            foreach (EvriViaUnit member in arroundMembers)
            {
                if (!member.isAlive || member.isCharmed)
                {
                    continue;
                }

                // The ratio uses each member's raw current HP over its maximum.
                float rate = member._currentHP / member.totalHP;
    
                if (rate < savedValue)
                {
                    unit = member;
                    savedValue = rate;
                }
    
            }

            return unit;
        }
       
        return null;
    }

    #endregion

    #region Public Functions - Buff

    /// <summary>
    /// Attaches a buff from a living caster and returns its stack count, or 0 when refused. For a
    /// buff id that is already active, the duplicate option decides what happens: Append always
    /// adds, UseCurrent refuses, Expand adds duration to the old buff, Overwrite replaces it with a
    /// clone, and Overlap replaces it with a clone one stack higher.
    /// </summary>
    public int AddBuff(EvriViaBuff buff, EvriViaUnit from, int overlap = 1, bool onlyInBattle = true)
    {
        if (buff != null && isAlive)
        {
            if (from == null)
            {
                // A null caster throws. A dead caster, or by default being out of battle, returns
                // 0.
                throw new NullReferenceException(string.Format("AddBuff({0}) : from is null.", buff.id));
            }
            else if (!from.isAlive)
            {
                Debug.Log("Debug Me!");
                return 0;
            }

            if (onlyInBattle && !inBattle)
            {
                return 0;
            }

            buff.from = from;
            buff.to = this;
            buff.overlap = overlap;

            bool startingNewBuff = true;

            // 중첩 및 허용 여부를 확인 합니다.
            if (buff.duplicateOption != EvriViaBuff.DuplicateOption.Append)
            {
                for (int i = 0, count = _buffs.Count; i < count; i++)
                {
                    EvriViaBuff buff2 = _buffs[i];

                    if (buff2.id == buff.id)
                    {
                        if (buff.duplicateOption == EvriViaBuff.DuplicateOption.UseCurrent)
                        {
                            return 0;
                        }
                        else if (buff.duplicateOption == EvriViaBuff.DuplicateOption.Expand)
                        {
                            // Expand returns at once: the passed buff is not stored and adds no
                            // aggro.
                            buff2.duration += buff.duration;
                            return buff2.overlap;
                        }
                        else if (buff.duplicateOption == EvriViaBuff.DuplicateOption.Overwrite)
                        {
                            // The clone takes over the old buff's seq and list position. The old
                            // buff is flagged willBeOverwritten and then ended.
                            EvriViaBuff newBuff = buff.Clone();
                            newBuff.seq = buff2.seq;

                            _buffs[i] = newBuff;

                            buff2.willBeOverwritten = true;
                            buff2.End();

                            newBuff.Start();
                            startingNewBuff = false;
                        }
                        else if (buff.duplicateOption == EvriViaBuff.DuplicateOption.Overlap)
                        {
                            // overlappedCount below 1 means no stack limit. With limit 3 and 2
                            // stacks, the new buff has 3, and a further call returns 3 without
                            // changes.
                            if (buff.overlappedCount < 1 || buff2.overlap < buff.overlappedCount)
                            {
                                EvriViaBuff newBuff = buff.Clone();
                                newBuff.seq = buff2.seq;
                                newBuff.overlap = buff2.overlap + 1;
                                newBuff.Combine(buff2);

                                _buffs[i] = newBuff;

                                buff2.willBeOverwritten = true;
                                buff2.End();

                                newBuff.Start();
                                startingNewBuff = false;

                                if(onBuffOverlap != null)
                                {
                                    onBuffOverlap(this, newBuff);
                                }
                            }
                            else
                            {
                                return buff2.overlap;
                            }
                        }
                    }
                }
            }

            if (startingNewBuff)
            {
                // New buffs get a fresh seq, start, raise onAddBuff and add their aggro.
                buff.seq = _IssueBuffSeq();

                _buffs.Add(buff);
                buff.Start();

                if (onAddBuff != null)
                {
                    onAddBuff(this, buff);
                }
            }

            // 어그로 추가 확인
            aggro.AddAggro(from, buff.aggro);

            // This is the passed buff's overlap, so for Overlap it is the requested count rather
            // than the stored clone's.
            return buff.overlap;
        }

        return 0;
    }

    public bool HasBuff(int id)
    {
        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            if (_buffs[i].id == id)
            {
                return true;
            }
        }

        return false;
    }

    public EvriViaBuff GetBuff(int id)
    {
        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            if (_buffs[i].id == id)
            {
                return _buffs[i];
            }
        }

        return null;
    }

    /// <summary>
    /// ORs the debuff flags of all enabled buffs.
    /// </summary>
    public DebuffType GetCurrentDebuff()
    {
        DebuffType debuff = DebuffType.None;

        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            if (_buffs[i].enabled)
            {
                DebuffType buffDebuff = _buffs[i].currentDebuff;
                debuff |= buffDebuff;
            }
        }

        return debuff;
    }

    public bool HasDebuff(DebuffType debuffType)
    {
        return ((GetCurrentDebuff()) & debuffType) == debuffType;
    }
    
    /// <summary>
    /// Clears the given bits on every buff, enabled or not. value − (value &amp; type) removes only
    /// bits that were set, so Poison|Burn (6) minus Burn leaves Poison (2).
    /// </summary>
    public void CancelDebuff(DebuffType debuffType)
    {
        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            DebuffType buffDebuff = _buffs[i].currentDebuff;
            _buffs[i].currentDebuff = (DebuffType)((int)buffDebuff - (int)(buffDebuff & debuffType));
        }
    }

    public int GetNumberOfBuffById(int id)
    {
        int cnt = 0;

        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            if (_buffs[i].id == id)
            {
                cnt++;
            }
        }

        return cnt;
    }

    /// <summary>
    /// Highest stack count among enabled buffs with this id, or 0 if none.
    /// </summary>
    public int GetBuffOverlap(int id)
    {
        int itemCount = 0;

        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            if(id == _buffs[i].id && _buffs[i].enabled)
            {
                itemCount = Mathf.Max(itemCount, _buffs[i].overlap);
            }
        }

        return itemCount;
    }

    public bool HasBuffComponent(Type type)
    {
        bool result = false;

        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            EvriViaBuff buff = _buffs[i];
            result = result || buff.HasComponent(type);
        }

        return result;
    }

    public EvriViaBuffComponent GetBuffComponent(Type type)
    {
        return _GetBuffComponent(type);
    }

    public void EnableBuff(int id)
    {
        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            if (buff.id == id)
            {
                buff.enabled = true;
            }
        }
    }

    public void DisableBuff(int id)
    {
        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            if (buff.id == id)
            {
                buff.enabled = false;
            }
        }
    }

    /// <summary>
    /// First component of the given type across all buffs, in list order.
    /// </summary>
    protected EvriViaBuffComponent _GetBuffComponent(Type type)
    {
        EvriViaBuffComponent target = null;

        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            EvriViaBuff buff = _buffs[i];
            target = buff.GetComponent(type);

            if (target != null)
            {
                break;
            }
        }

        return target;
    }

    /// <summary>
    /// Removes every buff with this id, whatever its dispel type, and raises onEndBuff for each.
    /// </summary>
    public void RemoveBuff(int id)
    {
        for (int i = 0; i < _buffs.Count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            if (buff.id == id)
            {
                _buffs.RemoveAt(i--);
                buff.End();

                if (onEndBuff != null)
                {
                    onEndBuff(this, buff);
                }
            }
        }
    }

    /// <summary>
    /// Lowers the stacks of every matching buff and removes those that reach zero or less.
    /// </summary>
    public void DecreaseBuffOverlap(int id, int overlap = 1)
    {
        for (int i = 0; i < _buffs.Count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            if (buff.id == id)
            {
                buff.overlap -= overlap;

                if (buff.overlap <= 0)
                {
                    _buffs.RemoveAt(i--);
                    buff.End();

                    if (onEndBuff != null)
                    {
                        onEndBuff(this, buff);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the stacks of every matching buff; a value of zero or less removes the buff.
    /// </summary>
    public void SetBuffOverlap(int id, int overlap)
    {
        for (int i = 0; i < _buffs.Count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            if (buff.id == id)
            {
                buff.overlap = overlap;

                if (buff.overlap <= 0)
                {
                    _buffs.RemoveAt(i--);
                    buff.End();

                    if(onEndBuff != null)
                    {
                        onEndBuff(this, buff);
                    }
                }
            }
        }
    }
    
    public void RemoveAllBuffs()
    {
        for (int i = 0; i < _buffs.Count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            _buffs.RemoveAt(i--);
            buff.End();

            if (onEndBuff != null)
            {
                onEndBuff(this, buff);
            }
        }
    }

    /// <summary>
    /// Tries the candidates in random order and removes those whose dispel type is Enable; the
    /// others are just dropped from the candidate list. RemoveBuff works by id, so every buff
    /// sharing that id goes.
    /// </summary>
    public void DispelAnyBuff(EvriViaBuff.BuffType buffType) // 버프 타입에 해당하는 버프만 해제합니다.
    {
        List<EvriViaBuff> candidates = new List<EvriViaBuff>();

        for (int i = 0; i < _buffs.Count; i++)
        {
            if (_buffs[i].buffType == buffType)
            {
                candidates.Add(_buffs[i]);
            }
        }

        if (candidates.Count > 0)
        {
            for (int i = 0; i < candidates.Count; i++)
            {
                int random = UnityEngine.Random.Range(0, candidates.Count);

                if (candidates[random].dispelType == EvriViaBuff.DispelType.Enable)
                {
                    RemoveBuff(candidates[random].id);
                    candidates.RemoveAt(random);
                    i--;
                }
                else
                {
                    candidates.RemoveAt(random);
                    i--;
                }
            }
        }
    }
    
    /// <summary>
    /// Removes every buff with this id whose dispel type is Enable.
    /// </summary>
    public void DispelBuff(int id)
    {
        for (int i = 0; i < _buffs.Count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            if (buff.id == id && buff.dispelType == EvriViaBuff.DispelType.Enable)
            {
                _buffs.RemoveAt(i--);
                buff.End();

                if (onEndBuff != null)
                {
                    onEndBuff(this, buff);
                }
            }
        }
    }

    /// <summary>
    /// Ends and removes components of exactly this type, not subclasses, from all buffs, except the
    /// listed instances.
    /// </summary>
    public void RemoveAllBuffComponents(Type type, params EvriViaBuffComponent[] except)
    {
        for (int i = 0, buffCount = _buffs.Count; i < buffCount; i++)
        {
            EvriViaBuff buff = _buffs[i];

            for (int j = 0; j < buff.numberOfComponents; j++)
            {
                EvriViaBuffComponent component = buff.GetComponentAtIndex(j);

                if (component.GetType().Equals(type))
                {
                    bool removes = true;

                    if (except != null)
                    {
                        for (int u = 0; u < except.Length; u++)
                        {
                            if (except[u] == component)
                            {
                                removes = false;
                            }
                        }
                    }

                    if (removes)
                    {
                        component.End();
                        buff.RemoveComponentAtIndex(j--);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the party list so the result is independent of it. DebuffType.None returns the whole
    /// party.
    /// </summary>
    public static EvriViaUnit[] GetDebuffUnits(EvriViaParty.Type partyType, DebuffType debuffType)
    {
        List<EvriViaUnit> units = new List<EvriViaUnit>(GetList(partyType));

        if (debuffType == DebuffType.None)
        {
            return units.ToArray();
        }

        List<EvriViaUnit> result = new List<EvriViaUnit>();

        for (int i = 0, count = units.Count; i < count; i++)
        {
            EvriViaUnit unit = units[i];

            if (unit.HasDebuff(debuffType))
            {
                result.Add(unit);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// None counts as zero here, unlike in GetDebuffUnits.
    /// </summary>
    public static int GetNumberOfDebuffUnits(EvriViaParty.Type partyType, DebuffType debuffType)
    {
        if (debuffType == DebuffType.None)
        {
            return 0;
        }

        int number = 0;
        List<EvriViaUnit> units = GetList(partyType);

        for (int i = 0, count = units.Count; i < count; i++)
        {
            EvriViaUnit unit = units[i];

            if (unit.HasDebuff(debuffType))
            {
                number++;
            }
        }

        return number;
    }

    public void SendAddDebuffEvent(DebuffType debuffType)
    {
        if (onAddDebuff != null)
        {
            onAddDebuff(this, debuffType);
        }
    }

    public void SendResistCCEvent(CrowdControlType cc)
    {
        if (onResistCC != null)
        {
            onResistCC(this, cc);
        }
    }

    #endregion

    #region Public Functions - Stat

    /// <summary>
    /// Recomputes stats from buffs and adjusts the current values. When a maximum rises, the
    /// missing amount is kept; when it falls, the current value is clamped. Example: 70 of 100 HP
    /// with the maximum raised to 120 gives 90, and with it cut to 60 gives 60.
    /// </summary>
    public void CalculateTotalStats()
    {
        float oldHP = totalHP;
        float oldShield = totalShield;

        if (_statInfo != null)
        {
            _CalculateTotalStatsOfStatInfo();
        }

        if (oldHP < totalHP)
        {
            currentHP = totalHP - (oldHP - currentHP);
        }
        else
        {
            currentHP = Mathf.Min(currentHP, totalHP);
        }

        if (oldShield < totalShield)
        {
            currentShield = totalShield - (oldShield - currentShield);
        }
        else
        {
            currentShield = Mathf.Min(currentShield, totalShield);
        }
    }

    /// <summary>
    /// Sums every enabled buff into the shared coefficient and constant buffers and computes the
    /// base outputs. It then sets each session stat's buff part to output × coefficient + constant
    /// and updates the raised and lowered flag sets. onChangeStat fires only when the flags change.
    /// </summary>
    private void _CalculateTotalStatsOfStatInfo()
    {
        _accumulatedBuffCoefficientBuffer.Clear();
        _accumulatedBuffConstantBuffer.Clear();

        for (int i = 0, count = _buffs.Count; i < count; i++)
        {
            EvriViaBuff buff = _buffs[i];

            if (buff.enabled)
            {
                buff.CalculateBuffStats(this, ref _accumulatedBuffCoefficientBuffer, ref _accumulatedBuffConstantBuffer);
            }
        }

        // The ThornsRate and DamageReductionRate coefficients are also added to the constant part,
        // so those stats also gain them as flat amounts.
        _accumulatedBuffConstantBuffer[CytaTec.StatType.ThornsRate] += _accumulatedBuffCoefficientBuffer[CytaTec.StatType.ThornsRate];
        _accumulatedBuffConstantBuffer[CytaTec.StatType.DamageReductionRate] += _accumulatedBuffCoefficientBuffer[CytaTec.StatType.DamageReductionRate];

        CytaTec.StatCalculator.CalculateTotalStatus(_statInfo.descriptor, _statInfo.inputs, null, _statInfo.outputs);

        for (int i = 0, count = (int)CytaTec.StatTypeRoutines.SessionCount; i < count; i++)
        {
            // Example: output 200, coefficient 0.1 and constant 15 give a buff part of 35.
            _statInfo.buffs[(CytaTec.StatType)i] = _statInfo.outputs[(CytaTec.StatType)i] * _accumulatedBuffCoefficientBuffer[(CytaTec.StatType)i] + _accumulatedBuffConstantBuffer[(CytaTec.StatType)i];
        }

        _statInfo.Calculate(); // AttackSpeed는 PlayRegenAnimation를 호출 안하면 적용되지 않습니다 (CalculateTotalStats가 여러번 호출되어도)

        // A nonzero Scale output resizes the whole unit uniformly.
        float scale = (float)_statInfo.outputs[CytaTec.StatType.Scale];
        if (scale != 0.0f)
        {
            cachedTransform.localScale = Vector3.one * scale;
        }

        // Buff Flag Check

        long newFlag = 0;
        long downFlag = 0;

        if (_statInfo != null)
        {
            // At most 64 stats fit in a long, and & 0x3F keeps the shift within 0–63.
            for (int i = 0, count = Mathf.Min(sizeof(long) * 8, (int)CytaTec.StatTypeRoutines.SessionCount); i < count; i++)
            {
                double value = _statInfo.buffs[(CytaTec.StatType)i];

                // Scale is read the other way round: a negative buff part sets the raised flag and
                // a positive one the lowered flag.
                if (i == (int)CytaTec.StatType.Scale)
                {
                    if (value < 0.0)
                    {
                        newFlag |= ((long)1 << (i & 0x3F));
                    }
                    else if (value > 0.0)
                    {
                        downFlag |= ((long)1 << (i & 0x3F));
                    }
                }
                else
                {
                    if (value > 0.0)
                    {
                        newFlag |= ((long)1 << (i & 0x3F));
                    }
                    else if (value < 0.0)
                    {
                        downFlag |= ((long)1 << (i & 0x3F));
                    }
                }
            }

            // The Berserk and Arcane flags follow the sign of the attack and spell power
            // coefficients.
            double atk = _accumulatedBuffCoefficientBuffer[CytaTec.StatType.AttackPower];
            double spell = _accumulatedBuffCoefficientBuffer[CytaTec.StatType.SpellPower];

            if (atk > 0)
            {
                newFlag |= ((long)1 << (int)EvriViaBuff.ExtBuffType.Berserk);
            }
            else if (atk < 0)
            {
                downFlag |= ((long)1 << (int)EvriViaBuff.ExtBuffType.Berserk);
            }

            if (spell > 0)
            {
                newFlag |= ((long)1 << (int)EvriViaBuff.ExtBuffType.Arcane);
            }
            else if (spell < 0)
            {
                downFlag |= ((long)1 << (int)EvriViaBuff.ExtBuffType.Arcane);
            }
        }

        if (newFlag != buffStatBitFlags || downFlag != buffStatDownBitFlags)
        {
            buffStatBitFlags = newFlag;
            buffStatDownBitFlags = downFlag;

            if (onChangeStat != null)
            {
                onChangeStat(this);
            }
        }
    }

    #endregion

    #region Public Functions - Skill

    /// <summary>
    /// Marks a skill as casting, resets the after-delay, charging and critical state, stops
    /// movement, and raises start events with the stored skill target. Call SetSkillTarget first if
    /// the handlers need the target.
    /// </summary>
    public void StartSkill(int skillID, float moveSpeed = 0, bool isCritical = false)
    {
        // Negative ids are clamped to 0, which means no skill.
        _currentSkillID = Mathf.Clamp(skillID, 0, int.MaxValue);
        _currentSkillID_Buffer = _currentSkillID;

        _currentSkillBetweenTime = 0;
        _skillMoveSpeed = moveSpeed;
        _isSkillCharging = false;
        // The skill id is already set, so the _Trace inside Stop leaves a living target unchanged,
        // but the path is still cleared.
        Stop(true);
        _isSkillCritical = isCritical;

        if(onStartSkill != null)
        {
            onStartSkill(this, _currentSkillID, _skillTargetBufferInfo, isCritical);
        }

        if(EvriViaController.sharedInstance != null)
        {
            EvriViaController.sharedInstance.OnUnitStartSkill(this, _currentSkillID, _skillTargetBufferInfo, isCritical);
        }
    }

    /// <summary>
    /// Hits every unit found in the area with the caster's sent damage scaled by totalDamage, plus
    /// trueDamage, marked as skill damage with the skill's critical flag and extra aggro. The
    /// optional buff is then applied, with a negative buff level becoming 1.
    /// </summary>
    public void SkillAttack(SkillAttackInfo attackInfo)
    {
        EvriViaUnit[] targets = FindTargets(attackInfo.targetArea);

        for (int i = 0, count = targets.Length; i < count; i++)
        {
            EvriViaUnit target = targets[i];

            CytaTec.DamageInfo damageInfo;
            damageInfo = new CytaTec.DamageInfo();

            if (_statInfo != null)
            {
                damageInfo = CytaTec.DamageCalculator.CalculateDamageSend(_statInfo);
                damageInfo.element = attackInfo.elementType;
                damageInfo.type = attackInfo.attackType;

                // 전체 데미지를 곱연산 합니다
                damageInfo.damage *= attackInfo.totalDamage;
                damageInfo.trueDamage = attackInfo.trueDamage;
            }

            damageInfo.isSkillDamage = true;

            damageInfo.aggro += attackInfo.aggro;

            damageInfo.isCritical = _isSkillCritical;

            target.Damage(this, damageInfo);

            if (attackInfo.buffId != 0)
            {
                if (attackInfo.buffLevel < 0)
                {
                    attackInfo.buffLevel = 1;
                }

                target.AddBuff(attackInfo.buffId, attackInfo.buffLevel, this);
            }
        }
    }

    /// <summary>
    /// Same as the area version but for the given units, skipping nulls; element and attack type
    /// are not set here.
    /// </summary>
    public void SkillAttack(SkillAttackInfo attackInfo, params EvriViaUnit[] list)
    {
        if (list != null)
        {
            for (int i = 0, unitCount = list.Length; i < unitCount; i++)
            {
                EvriViaUnit target = list[i];

                if (target != null)
                {                    
                    CytaTec.DamageInfo damageInfo;
                    damageInfo = new CytaTec.DamageInfo();

                    if (_statInfo != null)
                    {
                        damageInfo = CytaTec.DamageCalculator.CalculateDamageSend(_statInfo);

                        // 전체 데미지를 곱연산 합니다
                        damageInfo.damage *= attackInfo.totalDamage;
                        damageInfo.trueDamage = attackInfo.trueDamage;
                    }

                    damageInfo.isSkillDamage = true;

                    damageInfo.aggro += attackInfo.aggro;

                    damageInfo.isCritical = _isSkillCritical;

                    target.Damage(this, damageInfo);

                    if (attackInfo.buffId != 0)
                    {
                        if (attackInfo.buffLevel < 0)
                        {
                            attackInfo.buffLevel = 1;
                        }

                        target.AddBuff(attackInfo.buffId, attackInfo.buffLevel, this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Damage to this unit built from the attacker's sent damage: damage × damagePercent +
    /// trueDamage, so 120 × 1.5 + 20 = 200. The result goes through Damage like any hit. Without
    /// stats on this unit, a default DamageInfo is used.
    /// </summary>
    public void SkillDamage(EvriViaUnit from, float damagePercent, float trueDamage, CytaTec.AttackType attackType, CytaTec.ElementType elementType)
    {
        if (from != null)
        {
            CytaTec.DamageInfo damageInfo = new CytaTec.DamageInfo();
            
            if (_statInfo != null)
            {
                damageInfo = CytaTec.DamageCalculator.CalculateDamageSend(from.statInfo);

                damageInfo.damage = damageInfo.damage * damagePercent + trueDamage;
                
                damageInfo.isSkillDamage = true;
                damageInfo.isCritical = _isSkillCritical;
                
                damageInfo.element = elementType;
                damageInfo.type = attackType;
            }

            Damage(from, damageInfo);
        }
    }

    /// <summary>
    /// Same as above, taking totalDamage and trueDamage from the attack info.
    /// </summary>
    public void SkillDamage(EvriViaUnit from, SkillAttackInfo attackInfo)
    {
        if (from != null)
        {
            CytaTec.AttackType attackType = attackInfo.attackType;
            CytaTec.ElementType elementType = attackInfo.elementType;
            CytaTec.DamageInfo damageInfo = new CytaTec.DamageInfo();

            if (_statInfo != null)
            {
                damageInfo = CytaTec.DamageCalculator.CalculateDamageSend(from.statInfo);
                damageInfo.damage = damageInfo.damage * attackInfo.totalDamage + attackInfo.trueDamage;

                damageInfo.isSkillDamage = true;

                damageInfo.isCritical = _isSkillCritical;
                
                damageInfo.element = elementType;
                damageInfo.type = attackType;
            }

            Damage(from, damageInfo);
        }
    }

    /// <summary>
    /// false returns the buffered id, which still shows the last skill during its after-delay.
    /// </summary>
    public int GetCurrentSkillID(bool real = false)
    {
        return real ? _currentSkillID : _currentSkillID_Buffer;
    }

    /// <summary>
    /// A skill started with a positive move speed can be left by moving.
    /// </summary>
    public bool IsSkillCancelable()
    {
        return _skillMoveSpeed > 0;
    }

    public bool IsSkillCharging()
    {
        return _isSkillCharging;
    }

    public void SetSkillCharging(bool val)
    {
        _isSkillCharging = val;
    }

    public void SetSkillTarget(SkillTargetBufferInfo info) { _skillTargetBufferInfo = info; }
    /// <summary>
    /// The 2D position converts implicitly to (x, y, 0).
    /// </summary>
    public void SetSkillTarget(Vector2 position, EvriViaUnit target) { _skillTargetBufferInfo.position = position; _skillTargetBufferInfo.target = target; }

    /// <summary>
    /// Finishes the current skill: destroys its area indicators, optionally raises end events,
    /// clears skill state and plays idle. Does nothing when no skill is running.
    /// </summary>
    public void EndSkill(float skillAfterDelay = 0, bool callEvent = true)
    {
        if(_currentSkillID != 0)
        {
            EvriViaAreaIndicator[] screenIndicator = EvriViaAreaIndicator.GetList(id, _currentSkillID);
            if(screenIndicator != null && screenIndicator.Length > 0)
            {
                for(int i = 0, count = screenIndicator.Length; i < count; i++)
                {
                    GameObject.Destroy(screenIndicator[i].gameObject);
                }
            }

            if (callEvent)
            {
                if (onEndSkill != null)
                {
                    onEndSkill(this, _currentSkillID, _skillTargetBufferInfo, _isSkillCritical);
                }

                if (EvriViaController.sharedInstance != null)
                {
                    EvriViaController.sharedInstance.OnUnitEndSkill(this, _currentSkillID, _skillTargetBufferInfo, _isSkillCritical);
                }
            }

            _currentSkillID = 0;

            // The after-delay can only grow, so a shorter delay never cuts a running one.
            if (skillAfterDelay > _currentSkillBetweenTime)
            {
                _currentSkillBetweenTime = skillAfterDelay;
            }

            // With no delay, the reported id clears at once; with a delay, Update clears it when
            // the timer runs out. A delay of 0.5 keeps GetCurrentSkillID() on the old id for 0.5
            // s.
            if (skillAfterDelay == 0)
            {
                _currentSkillID_Buffer = _currentSkillID;
            }

            _skillMoveSpeed = 0;
            _isSkillCharging = false;
            _isSkillCritical = false;
            _skillTargetBufferInfo = new SkillTargetBufferInfo(new Vector3(0, -100, 0), null);

            animator.PlayIdleAnimation(); // 변신에 사용된 트리거가 풀리지 않아 원본 리소스와 트리거가 충돌을 일으키는 문제 해결
        }
    }

    /// <summary>
    /// Removes this skill's effects that are attached to the unit and lets the skill object cancel
    /// itself; it needs the controller and trigger manager. Skill state is left for EndSkill to
    /// clear.
    /// </summary>
    public void SkillCancel()
    {
        if(_currentSkillID != 0 && EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.triggerManager != null)
        {
            HideEffect(_currentSkillID);

            EvriViaSkillBase skill = EvriViaController.sharedInstance.triggerManager.GetSkill(id, _currentSkillID);
            if(skill != null)
            {
                skill.Cancel();
            }
        }
    }

    #endregion

    #region Public Functions - Effect

    /// <summary>
    /// Loads the prefab by resource name; returns null for empty names or dead units.
    /// </summary>
    public GameObject ShowInstantEffect(string name, float time = 0, float scale = 1, string effectDummyName = "Effect")
    {
        if (!string.IsNullOrEmpty(name) && isAlive)
        {
            GameObject prefab = EvriViaResourceManager.Load<GameObject>(name);

            return ShowInstantEffect(prefab, time, scale, effectDummyName);
        }

        return null;
    }

    /// <summary>
    /// Creates an effect instance that is not tracked in _effectDict, under a dummy transform, and
    /// destroys it after time seconds when time is positive. Scales below 0.0000001 become 1.
    /// </summary>
    public GameObject ShowInstantEffect(GameObject prefab, float time = 0, float scale = 1, string effectDummyName = "Effect")
    {
        GameObject result = null;

        if (prefab != null && isAlive)
        {
            if (scale < 0.0000001f)
            {
                scale = 1;
            }

            Transform effectDummy = null;
            bool spawnEffectDummyIfDummyIsNotantiated = true;

            if (effectDummyName != null)
            {
                // A dummy name of "0" or "zero" means no dummy, so the instance has no parent.
                // "default" and null mean the Effect dummy, and an unknown name also falls back to
                // it.
                if (effectDummyName.Equals("0") || effectDummyName.ToLower().Equals("zero"))
                {
                    spawnEffectDummyIfDummyIsNotantiated = false;
                }
                else
                {
                    if (effectDummyName.Equals("default"))
                    {
                        effectDummyName = "Effect";
                    }

                    effectDummy = _GetEffectDummy(effectDummyName);
                }
            }
            else
            {
                effectDummyName = "Effect";
            }
            
            if (effectDummy == null && spawnEffectDummyIfDummyIsNotantiated)
            {
                effectDummy = _GetEffectDummy("Effect");
            }

            result = GameObject.Instantiate(prefab) as GameObject;
            result.name = prefab.name;
            result.transform.parent = effectDummy;
            result.transform.localPosition = Vector3.zero;
            result.transform.localRotation = Quaternion.identity;
            result.transform.localScale = Vector3.one * scale;

            if (time > 0)
            {
                GameObject.Destroy(result, time);
            }
        }

        return result;
    }

    /// <summary>
    /// 이 함수는 이펙트 존재를 체크할 수 있도록 해줍니다.
    /// </summary>
    public GameObject ShowInstantEffect(string name, float time, bool isLocal)
    {
        // Spawns at the unit's position, turned 45 degrees about Y, and parents it to the Effect
        // dummy only when local. The instance is not tracked in _effectDict and, unlike the other
        // overloads, there is no alive check.
        GameObject effect = null;
        Transform effectDummy = null;

        GameObject prefab = EvriViaResourceManager.Load<GameObject>(name);

        if (prefab != null)
        {
            if (isLocal)
            {
                effectDummy = _GetEffectDummy("Effect");
            }

            effect = GameObject.Instantiate(prefab, cachedTransform.position, Quaternion.identity) as GameObject;
            effect.name = prefab.name;
            effect.transform.parent = effectDummy;
            effect.transform.localScale = Vector3.one;
            effect.transform.localEulerAngles = new Vector3(0, 45, 0);

            if (time > 0)
            {
                GameObject.Destroy(effect, time);
            }
        }

        return effect;
    }

    /// <summary>
    /// A named, tracked effect. It replaces any earlier effect of the same name unless isInstant,
    /// is attached to a dummy, and stays in _effectDict until its time runs out or HideEffect
    /// removes it. A time at or near zero keeps it until hidden; instant effects are not tracked
    /// and are destroyed after time.
    /// </summary>
    public GameObject ShowEffect(string name, GameObject prefab = null, float time = 0, float scale = 1, string effectDummyName = "Effect", int skillID = 0, bool isLocal = true, bool isInstant = false, bool billboard = false)
    {
        if (string.IsNullOrEmpty(name) || !isAlive)
        {
            return null;
        }

        if (scale < 0.0000001f)
        {
            scale = 1;
        }
        
        if (prefab == null)
        {
            prefab = EvriViaResourceManager.Load<GameObject>(name);
        }

        if (!isInstant)
        {
            HideEffect(name);
        }

        if (prefab != null)
        {
            // An empty, "0" or "zero" dummy name means the Effect dummy for local effects and no
            // dummy otherwise.
            if (string.IsNullOrEmpty(effectDummyName) || effectDummyName.Equals("0") || effectDummyName.ToLower().Equals("zero"))
            {
                if(isLocal)
                {
                    effectDummyName = "Effect";
                }
                else
                {
                    effectDummyName = string.Empty;
                }
            }
            else if(!string.IsNullOrEmpty(effectDummyName) && effectDummyName.Equals("default"))
            {
                effectDummyName = "Effect";
            }

            Transform effectDummy = (!isLocal && string.IsNullOrEmpty(effectDummyName)) ? null : _GetEffectDummy(effectDummyName);
            
            if (effectDummy == null && isLocal)
            {
                effectDummy = _GetEffectDummy("Effect");
            }
            
            GameObject effect = GameObject.Instantiate(prefab, cachedTransform.position, cachedTransform.rotation) as GameObject;
            effect.transform.parent = effectDummy;
            effect.transform.localPosition = Vector3.zero;

            // Under HudPoint, the effect cancels that point's local rotation.
            if (effectDummy != null && effectDummy.name.Equals("HudPoint"))
            {
                effect.transform.localRotation = Quaternion.Inverse(effectDummy.localRotation);
            }
            else
            {
                effect.transform.localRotation = Quaternion.identity;
            }

            effect.transform.localScale = Vector3.one * scale;

            // When a dummy was used, a non-local effect is unparented after being placed on it, so
            // it stays at that spot in the world instead of following the unit.
            if (!isLocal)
            {
                effect.transform.parent = null;
            }

            if (!isInstant)
            {
                _EffectInfo info = new _EffectInfo();
                info.effect = effect;
                info.remainedTime = time;
                // A time below 0.0000001 marks the effect as infinite.
                info.infinite = time < 0.0000001f;
                info.skillID = skillID;
                info.isLocal = isLocal;

                _effectDict[name] = info;
            }
            else
            {
                if (time > 0)
                {
                    GameObject.Destroy(effect, time);
                }
            }

            // Turns the effect toward the main camera around the vertical axis only.
            if (billboard)
            {
                Vector3 dummyPos = new Vector3(EvriViaController.sharedInstance.gameDirector.mainCamera.transform.position.x, effect.transform.position.y, EvriViaController.sharedInstance.gameDirector.mainCamera.transform.position.z);
                effect.transform.LookAt(dummyPos);
            }
           
            return effect;
        }

        return null;
    }

    public bool HasEffect(string name)
    {
        return _effectDict.ContainsKey(name);
    }

    public bool HasEffectInDummy(string dummyName)
    {
        return _effectDummiesDict.ContainsKey(dummyName);
    }

    /// <summary>
    /// Destroys and forgets a tracked effect. For the polymorph model, it also shows the hidden
    /// original children again, ends one Polymorph and one Silenced reference, restores the unit as
    /// its own model and plays idle.
    /// </summary>
    public void HideEffect(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        if (HasEffect(name))
        {
            _EffectInfo info = _effectDict[name];
            GameObject.Destroy(info.effect);
            _effectDict.Remove(name);

            if (name.Equals(_polymorphModelEffectName) && _polymorph)
            {
                for (int i = 0; i < _polymorphOriginalModelTfs.Length; i++)
                {
                    _polymorphOriginalModelTfs[i].gameObject.SetActive(true);
                }

                _polymorphOriginalModelTfs = null;

                EndCrowdControl(CrowdControlType.Polymorph, false);
                EndCrowdControl(CrowdControlType.Silenced, false);

                model = cachedGameObject;
                animator.PlayIdleAnimation(); // 이펙트 해제 후 애니메이션을 다시 설정합니다
            }
        }
    }

    /// <summary>
    /// Hides tracked effects with a given nonzero skill id. Without removesInLocal, only those
    /// under this unit's transform are hidden; with it, they are hidden wherever they are. Keys are
    /// copied first because hiding edits _effectDict.
    /// </summary>
    public void HideEffect(int skillID, bool removesInLocal = false)
    {
        _endedEffectNames.Clear();
        _endedEffectNames.AddRange(_effectDict.Keys);

        for (int i = 0, count = _endedEffectNames.Count; i < count; i++)
        {
            _EffectInfo info = _effectDict[_endedEffectNames[i]];

            if (info.skillID != 0 && info.skillID == skillID)
            {
                if (removesInLocal || info.effect.transform.IsChildOf(cachedTransform))
                {
                    HideEffect(_endedEffectNames[i]);
                }
            }
        }

        _endedEffectNames.Clear();
    }

    /// <summary>
    /// Hides every tracked effect, then stops and destroys untracked children whose names start
    /// with "Eff" under each cached dummy.
    /// </summary>
    public void HideAllEffects()
    {
        _endedEffectNames.Clear();
        _endedEffectNames.AddRange(_effectDict.Keys);

        for (int i = 0, count = _endedEffectNames.Count; i < count; i++)
        {
            HideEffect(_endedEffectNames[i]);
        }

        _endedEffectNames.Clear();

        // 이펙트 더미 아래의 이펙트 정리
        foreach (var entry in _effectDummiesDict)
        {
            for (int i = 0, count = entry.Value.childCount; i < count; i++)
            {
                Transform tf = entry.Value.GetChild(i);

                if (tf != null && tf.name.StartsWith("Eff"))
                {
                    _StopEffectParticlesAndDestroy(tf.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Tracked effects of one skill id; an id of 0 also matches effects started without a skill id.
    /// </summary>
    public List<GameObject> GetSkillEffects(int skillId)
    {
        List<string> effects = _effectDict.Keys.ToList();

        List<GameObject> results = new List<GameObject>();

        foreach (string name in effects)
        {
            if (_effectDict.ContainsKey(name))
            {
                _EffectInfo info = _effectDict[name];

                if (info.skillID.Equals(skillId))
                {
                    results.Add(info.effect);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Finds a child transform by name and caches it. "effect" in any letter case is treated as
    /// "Effect", which is created under the unit if missing; any other missing name returns null
    /// and is not cached.
    /// </summary>
    private Transform _GetEffectDummy(string effectDummyName)
    {
        Transform result = null;
        
        if (effectDummyName.ToLower().Equals("effect"))
        {
            effectDummyName = "Effect";
        }

        if (!_effectDummiesDict.ContainsKey(effectDummyName))
        {
            result = cachedTransform.Find(effectDummyName);

            if (result != null)
            {
                _effectDummiesDict[effectDummyName] = result;
            }
            else if (effectDummyName.Equals("Effect"))
            {
                GameObject effect = new GameObject("Effect");
                result = effect.transform;
                result.parent = cachedTransform;
                result.localPosition = Vector3.zero;
                result.localRotation = Quaternion.identity;
                result.localScale = Vector3.one;

                _effectDummiesDict[effectDummyName] = result;
            }
        }
        else
        {
            result = _effectDummiesDict[effectDummyName];
        }
       
        return result;
    }

    /// <summary>
    /// With particles, stops emission, hides every non-particle renderer and destroys the object
    /// after 2 seconds so live particles can finish. Without particles, the object is destroyed at
    /// once.
    /// </summary>
    private void _StopEffectParticlesAndDestroy(GameObject go)
    {
        if (go != null)
        {
            ParticleSystem[] particlesPopcorn = go.GetComponentsInChildren<ParticleSystem>(); // 찾아지는 파티클시스템 넣어줌
            ParticleEmitter[] particlesLegacy = go.GetComponentsInChildren<ParticleEmitter>();
            bool hasParticleCannon = (particlesPopcorn.Length + particlesLegacy.Length > 0);

            if (hasParticleCannon)
            {
                if (particlesPopcorn.Length > 0)
                {
                    for (int i = 0, count = particlesPopcorn.Length; i < count; i++) // 파티클 시스템 Stop
                    {
                        particlesPopcorn[i].Stop();
                    }
                }

                if (particlesLegacy.Length > 0)
                {
                    for (int i = 0, count = particlesLegacy.Length; i < count; i++)
                    {
                        particlesLegacy[i].emit = false;
                    }
                }

                Renderer[] renderers = go.GetComponentsInChildren<Renderer>();

                for (int i = 0, count = renderers.Length; i < count; i++)
                {
                    if (!renderers[i].GetType().Equals(typeof(ParticleRenderer))
                        && !renderers[i].GetType().Equals(typeof(ParticleSystemRenderer)))
                    {
                        renderers[i].enabled = false;
                    }
                } // 비주얼 렌더러 비활성화

                GameObject.Destroy(go, 2.0f); // 이펙트 유지시간(2초)후 제거
            }
            else
            {
                GameObject.Destroy(go);
            }
        }
    }

    #endregion

    #region Indicators

    /// <summary>
    /// Shows either the selection rune or the party rune, and hides the other.
    /// </summary>
    public void ShowRuneObject(bool isSelect = false)
    {
        if (isSelect)
        {
            if (partyRune != null)
            {
                partyRune.SetActive(false);
            }

            if (selectRune != null)
            {
                selectRune.SetActive(true);
            }
        }
        else
        {
            if (partyRune != null)
            {
                partyRune.SetActive(true);
            }

            if (selectRune != null)
            {
                selectRune.SetActive(false);
            }
        }
    }

    public void HideRuneObject()
    {
        if (partyRune != null)
        {
            partyRune.SetActive(false);
        }

        if (selectRune != null)
        {
            selectRune.SetActive(false);
        }
    }

    /// <summary>
    /// The outline width is worked out once from the largest skinned-mesh extent as (extent − 1.5)
    /// / 4: a result below 1 gives 0.1, otherwise its square root × 0.1. Extent 9.5 gives 2, so
    /// about 0.14.
    /// </summary>
    public void ShowHighlight(Color color)
    {
        if (_defaultHighlightOutlineWidth < 0.00001f)
        {
            _defaultHighlightOutlineWidth = 0.1f;

            SkinnedMeshRenderer[] skinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            if (skinnedRenderers.Length > 0)
            {
                float maxExtent = 0;
                for (int j = 0; j < skinnedRenderers.Length; j++)
                {
                    SkinnedMeshRenderer skinnedRenderer = skinnedRenderers[j];
                    maxExtent = Mathf.Max(maxExtent, skinnedRenderer.bounds.extents.magnitude);
                }

                float halws = (maxExtent - 1.5f) * 0.25f;

                if (halws < 1.0f)
                {
                    halws = 0.1f;
                }
                else
                {
                    halws = Mathf.Sqrt(halws) * 0.1f;
                }

                _defaultHighlightOutlineWidth = halws;
            }
        }

        // Relies on the component created in Awake.
        _highlightingEffect.enabled = true;
        _highlightingEffect.outline = _defaultHighlightOutlineWidth;
        _highlightingEffect.color = color;
    }

    public void HideHighlight()
    {
        if(_highlightingEffect != null)
        {
            _highlightingEffect.enabled = false;
        }
    }

    /// <summary>
    /// Makes an area indicator: at the given point for Position targets, otherwise on or at the
    /// root unit from _GetTargetUnit, attached to it when isLocal. It is kept at least 0.1 high,
    /// coloured cyan for the My party and red otherwise, and registered with this unit's id and the
    /// skill id, the same pair that EndSkill looks up.
    /// </summary>
    public EvriViaAreaIndicator ShowIndicator(TargetAreaInfo info, float time = 3f, float yOffset = 0f, bool isLocal = true, EvriViaSkillBase skill = null)
    {
        EvriViaAreaIndicator indicator = EvriViaAreaIndicatorMaker.Make(info, time);

        if (indicator != null)
        {
            if (info.target == TargetAreaInfo.Target.Position)
            {
                indicator.transform.parent = null;
                indicator.transform.position = info.position + Vector3.up * (0.1f + yOffset);
                indicator.transform.rotation = cachedTransform.rotation;
                indicator.transform.localScale = Vector3.one;
            }
            else
            {
                EvriViaUnit targetUnit = _GetTargetUnit(info.party, info.target);

                indicator.transform.localScale = Vector3.one;

                if (targetUnit != null)
                {
                    if (isLocal)
                    {
                        indicator.transform.parent = targetUnit.cachedTransform;
                        indicator.transform.localPosition = Vector3.up * (0.2f + yOffset);
                        indicator.transform.localRotation = Quaternion.identity;
                    }
                    else
                    {
                        indicator.transform.parent = null;
                        indicator.transform.position = targetUnit.cachedTransform.position + Vector3.up * (0.2f + yOffset);
                        indicator.transform.rotation = targetUnit.cachedTransform.rotation;
                    }
                }

                if (indicator.transform.position.y < 0.1f)
                {
                    indicator.transform.position = new Vector3(indicator.transform.position.x, 0.10f, indicator.transform.position.z);
                }

                // 프리팹의 스케일이 손상된 상태라면 바로잡는 코드 
                Vector3 oldScale = indicator.transform.localScale;
                // Makes the scale uniform using the absolute y scale.
                oldScale.x = oldScale.y = oldScale.z = Mathf.Abs(oldScale.y);
                indicator.transform.localScale = oldScale;
            }

            if (party.type == EvriViaParty.Type.My)
            {
                indicator.color = Color.cyan;
            }
            else
            {
                indicator.color = Color.red;
            }

            if (skill != null && skill.id != 0)
            {
                indicator.MakeManagedByUnit(id, skill.id);
            }
        }

        return indicator;
    }

    /// <summary>
    /// Circle indicator at a world point with outer and inner radii. It is not registered to a
    /// skill, so only its time ends it.
    /// </summary>
    public EvriViaAreaIndicator ShowCircleIndicator(float sizeValue1, float sizeValue2, Vector3 pos, float time = 3, float yOffset = 0)
    {
        TargetAreaInfo info = new TargetAreaInfo();
        info.area = TargetAreaInfo.Area.Circle;

        info.sizeValue1 = sizeValue1;
        info.sizeValue2 = sizeValue2;
        info.position = pos;
        info.direction = cachedTransform.forward;

        EvriViaAreaIndicator indicator = EvriViaAreaIndicatorMaker.Make(info, time);

        if (indicator != null)
        {
            indicator.transform.parent = null;
            indicator.transform.position = info.position + Vector3.up * (0.1f + yOffset);
            indicator.transform.rotation = cachedTransform.rotation;
            indicator.transform.localScale = Vector3.one;

            if (party.type == EvriViaParty.Type.My)
            {
                indicator.color = Color.cyan;
            }
            else
            {
                indicator.color = Color.red;
            }
        }

        return indicator;
    }

    #endregion

    #region Public Functions - Crowd Control

    /// <summary>
    /// Active while its counter is above zero.
    /// </summary>
    public bool IsAffectedByCrowdControl(CrowdControlType cc)
    {
        return _crowdControlRefCounts[(int)cc] > 0;
    }

    public int GetCrowdControlReferenceCount(CrowdControlType cc)
    {
        return _crowdControlRefCounts[(int)cc];
    }

    /// <summary>
    /// Adds one reference to a crowd-control state and raises start events on every call. Stun and
    /// freeze are refused while stun is ignored or the unit is invincible, and knockback and
    /// knockup while movement obstruction is ignored or the unit is invincible; a refusal returns
    /// false.
    /// </summary>
    public bool StartCrowdControl(CrowdControlType cc)
    {
        if (ignoresStun || isInvincible)
        {
            if(cc == CrowdControlType.Stunned || cc == CrowdControlType.Frozen)
            {
            return false;
        }
        }

        if (ignoresMovementObstruction || isInvincible)
        {
            if(cc == CrowdControlType.Knockback || cc == CrowdControlType.Knockup)
            {
            return false;
        }
        }

        // Counts up with no upper limit; each start needs a matching EndCrowdControl, or a forced
        // one.
        _crowdControlRefCounts[(int)cc]++;
        
        if(onStartCC != null)
        {
            onStartCC(this, cc);
        }
        
        if(EvriViaController.sharedInstance != null)
        {
            EvriViaController.sharedInstance.OnUnitStartCC(this, cc);
        }

        return true;
    }

    /// <summary>
    /// Removes one reference, or all of them with ignoresRefCount. End events fire only when the
    /// count reaches zero, and a count already at zero is left alone.
    /// </summary>
    public void EndCrowdControl(CrowdControlType cc, bool ignoresRefCount = false)
    {
        int index = (int)cc;
        int cnt = _crowdControlRefCounts[index];

        if (cnt > 0)
        {
            cnt = ignoresRefCount ? 0 : cnt - 1;
            _crowdControlRefCounts[index] = cnt;

            if (cnt == 0)
            {
                if(onEndCC != null)
                {
                    onEndCC(this, cc);
                }

                if(EvriViaController.sharedInstance != null)
                {
                    EvriViaController.sharedInstance.OnUnitEndCC(this, cc);
                }
            }
        }
    }

    /// <summary>
    /// Returns true when the state is resisted. Invincible units resist everything. CC-resistant or
    /// object units resist hard states unless self-cast, and resist polymorph even then. Ignored
    /// stun and ignored movement obstruction resist the matching states. Otherwise a random roll
    /// between 0.001 and 0.999 resists when it is at or below the matching resist stat, so 0.3
    /// resists about 30% of tries.
    /// </summary>
    public bool CheckCrowdControlResistance(EvriViaUnit from, CrowdControlType cc)
    {
        bool selfCandidate = (from == null) || (from == this); // 스스로를 대상으로 시전했거나
        bool result = isInvincible;

        if (!result)
        {
            switch (cc)
            {

                case CrowdControlType.Stunned:
                case CrowdControlType.Knockback:
                case CrowdControlType.Knockup:
                case CrowdControlType.Charmed:
                case CrowdControlType.Frozen:
                case CrowdControlType.Silenced:
                case CrowdControlType.Sleep:
                case CrowdControlType.Fear:
                case CrowdControlType.Tornado:
                    
                    if (npcResistType == CytaTec.NPCResistType.CCResist || npcType == CytaTec.NPCType.Object)
                    {
                        if(!selfCandidate)
                        {
                            result = true;
                            break;
                        }
                    }
                    
                    // 중복된 CC 타입은 적용되지 않습니다 (EvriViaBlockCCRelationComponent 등)
                    if (ignoresStun)
                    {
                        if(cc == CrowdControlType.Stunned || cc == CrowdControlType.Frozen || cc == CrowdControlType.Tornado)
                        {
                        result = true;
                        break;
                    }
                    }

                    if (ignoresMovementObstruction)
                    {
                        if(cc == CrowdControlType.Knockback || cc == CrowdControlType.Knockup)
                        {
                        result = true;
                    }
                    }

                    break;

                case CrowdControlType.Snared:
                    if (npcResistType == CytaTec.NPCResistType.CCResist || npcType == CytaTec.NPCType.Object)
                    {
                        if(!selfCandidate)
                        {
                            result = true;
                            break;
                        }
                    }

                    // 중복된 CC 타입은 적용되지 않습니다 (EvriViaBlockCCRelationComponent 등)
                    if (ignoresMovementObstruction)
                    {
                        result = true;
                    }

                    break;

                case CrowdControlType.Polymorph:
                    if (npcResistType == CytaTec.NPCResistType.CCResist || npcType == CytaTec.NPCType.Object)
                    {
                        // 자신을 대상으로 시전하더라도 CC 면역인 경우 면역을 적용 한다.
                        result = true;
                    }

                    break;

                default:
                    break;
            }

            // 스탯에 의한 상태 이상 저항 계산
            if (result == false && statInfo != null)
            {
                double targetResist = UnityEngine.Random.Range(0.001f, 0.999f);
                double hitResist = 0;

                switch (cc)
                {
                    case CrowdControlType.Stunned:
                        hitResist = statInfo[CytaTec.StatType.StunnedResist];
                        break;
                    case CrowdControlType.Frozen:
                        hitResist = statInfo[CytaTec.StatType.FrozenResist];
                        break;
                    case CrowdControlType.Knockback:
                    case CrowdControlType.Knockup:
                        hitResist = statInfo[CytaTec.StatType.KnockbackResist];
                        break;
                    case CrowdControlType.Charmed:
                        hitResist = statInfo[CytaTec.StatType.CharmedResist];
                        break;
                    case CrowdControlType.Sleep:
                        hitResist = statInfo[CytaTec.StatType.SleepResist];
                        break;
                    case CrowdControlType.Fear:
                        hitResist = statInfo[CytaTec.StatType.FearResist];
                        break;
                    case CrowdControlType.Tornado:
                        hitResist = statInfo[CytaTec.StatType.TornadoResist];
                        break;
                    case CrowdControlType.Silenced:
                        hitResist = statInfo[CytaTec.StatType.SilencedResist];
                        break;
                    case CrowdControlType.Snared:
                        hitResist = statInfo[CytaTec.StatType.SnaredResist];
                        break;
                    case CrowdControlType.Polymorph:
                        hitResist = statInfo[CytaTec.StatType.PolymorphResist];
                        break;
                }

                // A zero or negative resist stat never resists.
                if(hitResist > 0)
                {
                    result = targetResist <= hitResist;
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Swaps the visible model for another for a time. Any earlier polymorph is ended first, the
    /// new model is shown as a tracked effect, the unit's own visible children are hidden and
    /// recorded, and Polymorph and Silenced references start. When the effect ends, HideEffect
    /// undoes all of it.
    /// </summary>
    public void Polymorph(string modelName, float time, float scale = 1.0f)
    {
        if (isAlive && !CheckCrowdControlResistance(null, CrowdControlType.Polymorph))
        {
            HideEffect(_polymorphModelEffectName);

            // Looks up a character resource first, then a plain prefab with the same name.
            GameObject modelPrefab = EvriViaResourceManager.LoadCharacter(modelName);

            if(modelPrefab == null)
            {
                modelPrefab = EvriViaResourceManager.Load<GameObject>(modelName);
            }

            if(modelPrefab != null)
            {
                GameObject polymorphModel = ShowEffect(_polymorphModelEffectName, modelPrefab, time, scale, "_polymorph");

                if (polymorphModel != null)
                {
                    if (!_polymorph)
                    {
                        List<Transform> _polymorphOriginalModelTfList = new List<Transform>();

                        foreach (Transform tf in cachedTransform)
                        {
                            // Children that stay visible: the attack and hit points, HudPoint,
                            // anything whose name starts with an underscore, the runes, inactive
                            // children and effect dummies.
                            if (!tf.Equals(attackPoint) 
                                && !tf.Equals(hitPoint)
                                && !tf.name.Equals("HudPoint")
                                && !tf.name.StartsWith("_") // Effect, _polymorph 등의 모듈화된 유닛 구성 요소는 변하지 않습니다.
                                && tf.gameObject != partyRune 
                                && tf.gameObject != selectRune
                                && tf.gameObject.activeSelf
                                && !_effectDummiesDict.ContainsValue(tf)) // * 주의: 이펙트 프리팹 안에 .activeSelf 설정이 다시 켜지는 설정이 있을 경우 불필요한 이펙트들이 수 배로 증식 합니다 버그주의 *
                            {
                                _polymorphOriginalModelTfList.Add(tf);
                                tf.gameObject.SetActive(false);
                            }
                        }

                        _polymorphOriginalModelTfs = _polymorphOriginalModelTfList.ToArray();

                        StartCrowdControl(CrowdControlType.Polymorph);
                        StartCrowdControl(CrowdControlType.Silenced);
                    }

                    // The model setter rebinds the animator and colliders to the new model; the
                    // size measurements stay those of the first model.
                    model = polymorphModel;
                    animator.PlayIdleAnimation(); // 변신에 사용된 트리거가 풀리지 않아 원본 리소스와 트리거가 충돌을 일으키는 문제 해결

                    // Re-traces the current target with reason None, subject to _Trace's rules.
                    _Trace(tracingTarget);
                }
            }
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    ///  게임 라운드에 따른 버프 초기화
    /// </summary>
    private void _OnGameModeRoundEnd(int currentRound)
    {
        // At the end of a round, removes InRound buffs from a living unit and recalculates stats
        // once if any were removed.
        if (this.isAlive)
        {
            bool bShouldCalculateTotalStats = false;
            for (int i = 0; i < _buffs.Count; ++i)
            {
                EvriViaBuff buff = _buffs[i];
                if (buff.dispelType == EvriViaBuff.DispelType.InRound)
                {
                    _buffs.RemoveAt(i--);
                    buff.End();

                    if (this.onEndBuff != null)
                    {
                        this.onEndBuff(this, buff);
                    }

                    bShouldCalculateTotalStats = true;
                }
            }

            // 버프 목록이 변경되었으니 계산.
            if (bShouldCalculateTotalStats)
            {
                CalculateTotalStats();
            }
        }
    }

    #endregion

    #region slot update

    /// <summary>
    /// UI slot that receives the global cooldown ratio from Update.
    /// </summary>
    private EvriViaBattleUIUnitSlot _slot = null;

    public void SetSlot(EvriViaBattleUIUnitSlot newSlot)
    {
        _slot = newSlot;
    }

    public EvriViaBattleUIUnitSlot GetSlot()
    {
        return _slot;
    }

    /// <summary>
    /// Checks the UI slot's two skill slots for the skill id; returns null when there is no slot or
    /// no match.
    /// </summary>
    public EvriViaBattleUIUnitSkillSlot GetSkillSlot(int id)
    {
        if (_slot != null)
        {
            if(_slot.skillSlot1.skill != null && _slot.skillSlot1.skill.id == id)
            {
                return _slot.skillSlot1;
            }
            if(_slot.skillSlot2.skill != null && _slot.skillSlot2.skill.id == id)
            {
                return _slot.skillSlot2;
            }            
        }

        return null;
    }

    #endregion
}
