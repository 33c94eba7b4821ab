/*
 * Runs a unit's legacy Animation component as a small state machine. Each Update first counts down
 * any timed loop, then switches on the category of the last started clip (worked out from its
 * name) and, reading the owning unit's flags (frozen, stunned, attacking, moving, knocked back,
 * alive), starts the next clip through the Play methods. Every clip goes through _PlayAnimation,
 * which records the current clip, sets wrap mode, crossfades or plays it, toggles trail effects
 * and raises onStartPlay. Attack clips are time-scaled to the unit's attack speed, the hit fires
 * partway through, and per-clip motion-effect prefabs are spawned with particle delays scaled to
 * the clip. Until FindAnimationComponent finds an Animation, the play and update methods return
 * without doing anything.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(EvriViaUnit))]
public class EvriViaUnitAnimator : MonoBehaviour
{
    /// <summary>
    /// Clip categories; _GetAnimationType maps clip names onto these, and
    /// _ProcessAnimationTransitions switches on them.
    /// </summary>
    private enum _AnimationType
    {
        None = 0,
        Appear,
        Idle,
        Walk,
        Run,
        Attack,
        Skill,
        Debuff,
        Falldown,
        KnockBackDown,
        KnockBackLoop,
        WakeUp,
        Unknown,
    }

    public const string CLIP_NAME_APPEAR		= "appear";
    public const string		CLIP_NAME_IDLE			= "idle_01";
    public const string		CLIP_NAME_IDLE2			= "idle_02";
    public const string		CLIP_NAME_WALK			= "walk";
    public const string		CLIP_NAME_RUN			= "run";
    public const string		CLIP_NAME_ATTACK		= "attack_01";
    public const string		CLIP_NAME_ATTACK2		= "attack_02";
    public const string		CLIP_NAME_ATTACK3		= "attack_03";
    public const string		CLIP_NAME_DEBUFF		= "debuff";
    public const string		CLIP_NAME_FALLDOWN		= "falldown";
    public const string		CLIP_NAME_BREAK			= "break";
    public const string		CLIP_NAME_DESTRUCTION	= "destruction_01";
    public const string		CLIP_NAME_DESTRUCTION2	= "destruction_02";
    public const string		CLIP_NAME_WIN			= "win";
    public const string		CLIP_NAME_KNOCKBACK_DOWN= "down";
    public const string		CLIP_NAME_KNOCKBACK_LOOP= "loop";
    public const string		CLIP_NAME_KNOCKBACK_UP	= "up";
    public const string		CLIP_NAME_HEAL			= "heal_01";

    /// <summary>
    /// Crossfade length in seconds; also reused as the lower clamp for playback speeds and attack
    /// speed, and as the normalized-time tolerance in PlayAttackAnimation.
    /// </summary>
    public const float		FADE_TIME				= 0.1f;

	//	Core
	private System.WeakReference	_gameUnit;
	private Animation				_animation;

	/// <summary>
	/// The current clip fields are set only by _PlayAnimation, and only when the named clip exists,
	/// so they describe the last clip actually started.
	/// </summary>
	private AnimationClip	_currentClip = null;
	private string			_currentClipName = string.Empty;
	private _AnimationType	_currentClipAnimType = _AnimationType.None;

	//	Loop
	private float			_animationLoopTime = 0;

	//	Attack
	private float			_normalizedAttackWaitTime = 0.5f;
	/// <summary>
	/// 0 selects idle_01 and 1 selects idle_02; SetIdleAnimation clamps the value to this range.
	/// </summary>
	private int				_idleAnimationIndex = 0;
	/// <summary>
	/// True once the hit has fired for the current attack cycle, so HitNow runs once per cycle.
	/// </summary>
	private bool			_attackedAfterWaiting = false;
	/// <summary>
	/// Seconds since the current attack started; it stops growing once it reaches the unit's
	/// attackSpeed.
	/// </summary>
	private float			_elapsedAttackTime = 0;
    
    //	Skill
    private bool            _treatAttackAnimationAsSkillAnimation = false;
	
	//	Fallback
	private bool			_fallbackToIdle = true;

	//	Attack motion effect
	private Transform		_attackMotionEffectDummy = null;
    /// <summary>
    /// Keyed by clip name; filled by InitAttackMotionEffects with each prefab and its particle
    /// delays as fractions of the clip length.
    /// </summary>
    private Dictionary<string, _AttackMotionEffectInfo> _attackMotionEffectInfoDict = new Dictionary<string, _AttackMotionEffectInfo>();
    /// <summary>
    /// The instance spawned for the current attack; its effect field is null when none is active.
    /// </summary>
    private _AttackMotionEffectInfo _currentAttackMotionEffect = new _AttackMotionEffectInfo();
	private float			_currentAttackMotionEffectWaitTime = 0;

	/// <summary>
	/// Damage computed when an attack clip starts; it is negated for heals, and a new empty value
	/// is used when the unit has no stat info or no target.
	/// </summary>
	public CytaTec.DamageInfo	nextDamageInfo = new CytaTec.DamageInfo();

	//	Attack trail effects
	private List<GameObject>	_attackTrailEffects = new List<GameObject>();

	//	Speed
	private float			_moveAnimationSpeed = 1;

	/// <summary>
	/// Raised once per attack clip, on the first Attack-state update after PlayAttackAnimation
	/// starts it.
	/// </summary>
	public event EvriViaUnit.SimpleEventDelegate		onHitStart;

	public event EvriViaUnit.PlayAnimationDelegate	onStartPlay;

	public EvriViaUnit	gameUnit
	{
		// Yields null if the reference was never set or the unit has been collected.
		get => _gameUnit != null ? _gameUnit.Target as EvriViaUnit : null;
		set
		{
			// Reuses the existing WeakReference rather than allocating a new one on every
			// assignment.
			if (_gameUnit == null)	_gameUnit = new System.WeakReference(value);
			else					_gameUnit.Target = value;

			if (gameUnit != null)
			{
				_moveAnimationSpeed = gameUnit.animationSpeed;
			}
		}
	}

	public bool					requestedNewAttack { get; private set; } = false;

	public AnimationClip		currentClip			{ get => _currentClip; }
	public string				currentClipName		{ get => _currentClipName; }

    //------------------------------------------------------------------------------------
	// Override
	//
    public virtual void Awake()
    {
		FindAttackTrailEffects();
    }	//	Awake()

    public virtual void Update()
    {
		// The loop timer runs first, so a timed loop that expires this frame has already switched
		// to idle before the transition logic runs.
		_ProcessAnimationLoopState();
		_ProcessAnimationTransitions();
    }	//	Update()

    //------------------------------------------------------------------------------------
	// Public
	//
	public void	_ShowAttackTrailEffects(bool show)
	{
		// A destroyed entry is removed and i is stepped back, so the element that shifts into its
		// slot is not skipped.
		for (int i = 0; i < _attackTrailEffects.Count; ++i)
		{
			GameObject go = _attackTrailEffects[i];
			if (go == null)
			{
				Debug.LogWarning("Animator._ShowAttackTrailEffects() : it seems trail object has been destroyed.");
				_attackTrailEffects.RemoveAt(i--);
				continue;
			}

			go.SetActive(show);

			ParticleSystem ps = go.GetComponentInChildren<ParticleSystem>();
			if (ps != null)
			{
				// The particle systems of children are played or stopped as well as the active
				// flag being set, so showing a trail also restarts its particles.
				if (show)	ps.Play(true);
				else		ps.Stop(true);
			}
		}
	}	//	_ShowAttackTrailEffects()

	public void	FindAttackTrailEffects()
	{
		// The result includes this object's own transform as well as all descendants.
		Transform[] ts = transform.GetComponentsInChildren<Transform>();

		_attackTrailEffects.Clear();

		for (int i = 0, cnt = ts.Length; i < cnt; ++i)
		{
			Transform trans = ts[i];
			// Matching is case-insensitive, and the break means only the first transform whose
			// name contains "trail" is collected.
			if (trans.name.ToLower().Contains("trail"))
			{
				_attackTrailEffects.Add(trans.gameObject);

				ParticleSystem ps = trans.GetComponentInChildren<ParticleSystem>();
				if (ps != null)
				{
					ps.Stop(true);
					// With playOnAwake off, activating the object later does not start the
					// particles by itself; _ShowAttackTrailEffects starts them.
					ps.playOnAwake = false;
				}
				trans.gameObject.SetActive(false);
				break;
			}
		}
	}	//	FindAttackTrailEffects()

	private void _ProcessAnimationLoopState()
	{
		if (_animation == null)		return;

		// Only looping clips started with a positive loopTime count down; a dead unit's timer can
		// run out without switching to idle.
		if (_animation.wrapMode == WrapMode.Loop && _animationLoopTime > 0)
		{
			_animationLoopTime -= Time.deltaTime;
			if (_animationLoopTime <= 0 && gameUnit.isAlive)
			{
				PlayIdleAnimation();
			}
		}
	}	//	_ProcessAnimationLoopState()

	private void _ProcessAnimationTransitions()
	{
		if (_animation == null)
		{
			return;
		}
        
		// gameUnit must be assigned before this runs, because every branch reads its flags.
		switch (_currentClipAnimType)
		{
			case _AnimationType.Appear:
			{
				// Switches to idle at 95% of the appear clip, or earlier if the clip is no longer
				// playing.
				if (_animation[CLIP_NAME_APPEAR].normalizedTime >= 0.95f || !_animation.IsPlaying(CLIP_NAME_APPEAR))
				{
					PlayIdleAnimation();
				}
			}	break;

			case _AnimationType.Idle:
			{
				// While a non-cancelable skill is running, the idle state changes nothing.
				if (gameUnit.GetCurrentSkillID(true) != 0 && !gameUnit.IsSkillCancelable())
				{
				}
				else if (gameUnit.isFrozen)
				{
					// Frozen units hold their idle or debuff pose by setting speed 0; the else
					// branch restores speed 1 once they thaw.
					SetAnimationSpeed(CLIP_NAME_IDLE,		0);
					SetAnimationSpeed(CLIP_NAME_IDLE2,		0);
					SetAnimationSpeed(CLIP_NAME_DEBUFF,		0);
				}
				else
				{
					SetAnimationSpeed(CLIP_NAME_IDLE,		1);
					SetAnimationSpeed(CLIP_NAME_IDLE2,		1);
					SetAnimationSpeed(CLIP_NAME_DEBUFF,		1);

					if (gameUnit.isStunned && !gameUnit.isFrozen)
					{
						PlayDebuffAnimation();
					}
					else if (gameUnit.isAttacking)
					{
						// A new attack starts if no hit has fired since the last attack began, or
						// once the attack interval has fully passed.
						if (_attackedAfterWaiting == false || _elapsedAttackTime >= gameUnit.attackSpeed)
						{
							PlayAttackAnimation();
						}
					}
					else if ((gameUnit.velocity.sqrMagnitude > 0.0025f))		// 0.05 * 0.05
					{
						PlayWalkAnimation();
					}
				}
			}	break;

			case _AnimationType.Walk:
			case _AnimationType.Run:
			{
				// The checks run in priority order: frozen, then stunned, sleeping, attacking
				// (unless forced to move), stopped, and finally speed scaling.
				if (gameUnit.isFrozen)
				{
					SetAnimationSpeed(CLIP_NAME_WALK,	0);
					SetAnimationSpeed(CLIP_NAME_RUN,	0);
				}
				else if (gameUnit.isStunned)
				{
					PlayDebuffAnimation();
				}
				else if (gameUnit.isSleeping)
				{
					PlayIdleAnimation();
				}
				else if (!gameUnit.isForcedToMove && gameUnit.isAttacking)
				{
					PlayAttackAnimation();
				}
				else if (!gameUnit.isMoving || !gameUnit.isMovable  || gameUnit.movementSpeed < 0.01f)
				{
					PlayIdleAnimation();
				}
				else
				{
					float v = gameUnit.velocity.magnitude;
					if (v < 0.01f)
					{
						PlayIdleAnimation();
					}
					else
					{
						float moveSpeed = (v / 8.0f) * gameUnit.animationSpeed;
						SetAnimationSpeed(CLIP_NAME_WALK,	Mathf.Max(FADE_TIME, moveSpeed));
						SetAnimationSpeed(CLIP_NAME_RUN,	Mathf.Max(FADE_TIME, moveSpeed));
					}
				}
			}	break;

			case _AnimationType.Attack:
			{
                if (_treatAttackAnimationAsSkillAnimation)
                {
                    // Attack-type clips started as skills: an own-party unit with a cancelable
                    // skill that starts moving breaks into walking, and once the clip stops it
                    // returns to idle if no skill is active and fallback is on.
                    if (_animation.isPlaying)
                    {
                        if (EvriViaUnitExtension.IsMyParty(gameUnit) && gameUnit.IsSkillCancelable() && gameUnit.isMoving)
                        {
                            PlayWalkAnimation();
                        }
                    }
                    else if (gameUnit.isAlive && gameUnit.GetCurrentSkillID(true) == 0 && _fallbackToIdle)
                    {
                        PlayIdleAnimation();
                    }
                }
                else
                {
                    if (!gameUnit.isAttacking)
                    {
                        PlayIdleAnimation();
                    }

                    // Fires onHitStart on the first update after PlayAttackAnimation; clearing the
                    // flag also lets the next PlayAttackAnimation call proceed.
                    if (requestedNewAttack)
                    {
                        if (onHitStart != null) onHitStart();
                        requestedNewAttack = false;
                    }

                    //**1. Process attack speed
                    float animSpeed = 1;
                    // attackSpeed is the attack interval in seconds, clamped to 0.1..100 so it can
                    // safely be a divisor.
                    float attackSpeed = Mathf.Clamp(gameUnit.attackSpeed, FADE_TIME, 100);
                    float clipLen = GetAnimationLength(_currentClipName);

                    if (gameUnit.isFrozen)
                    {
                        animSpeed = 0;
                    }
                    else
                    {
                        // Only intervals shorter than the clip speed it up: clip length 2 with
                        // interval 1 gives speed 2, so the clip fits the interval; an interval of
                        // 2 or more leaves speed 1.
                        if (attackSpeed <= clipLen - 0.001f)
                        {
                            animSpeed = clipLen / attackSpeed;
                        }
                        animSpeed = Mathf.Clamp(animSpeed, FADE_TIME, 100);
                    }

                    SetAnimationSpeed(_currentClipName, animSpeed);

                    //**2. Fire attack
                    if (animSpeed == 0)
                    {
                    }
                    else
                    {
                        _SyncCurrentAttackMotionEffectTime();

                        if (gameUnit.isStunned)
                        {
                            _elapsedAttackTime = 0;
                            _attackedAfterWaiting = false;
                            PlayDebuffAnimation();
                        }
                        else
                        {
                            // The attack is dropped for idle when the target is gone or dead, or
                            // the unit can no longer attack.
                            if (gameUnit.isAlive && (gameUnit.tracingTarget == null || !gameUnit.tracingTarget.isAlive || !gameUnit.isAttacking || !gameUnit.canAttack))
                            {
                                PlayIdleAnimation();
                            }
                            else if (_elapsedAttackTime * animSpeed >= _normalizedAttackWaitTime * clipLen)
                            {
                                if (_attackedAfterWaiting == false)
                                {
                                    _attackedAfterWaiting = true;
                                    gameUnit.HitNow();
                                }

                                if (_elapsedAttackTime * animSpeed >= clipLen && gameUnit.isAlive)
                                {
                                    PlayIdleAnimation();
                                }
                            }
                        }
                    }
                }
			}	break;

			case _AnimationType.Debuff:
			{
				// While stunned, a frozen unit stops all animation and otherwise resumes the
				// default clip; once the stun ends, the next clip is chosen in priority order:
				// dead, attacking, moving, idle.
				if (gameUnit.isStunned)
				{
					if (gameUnit.isFrozen)
					{
						_animation.Stop();
					}
					else
					{
						_animation.Play();
					}
				}
				else if (!gameUnit.isAlive)
				{
					PlayDeadAnimation();
				}
				else if (gameUnit.isAttacking)
				{
					PlayAttackAnimation();
				}
				else if (gameUnit.isMoving)
				{
					PlayWalkAnimation();
				}
				else
				{
					PlayIdleAnimation();
				}
			}	break;

			case _AnimationType.KnockBackDown:
			{
				// When the down clip finishes while still knocked back, the loop clip follows; if
				// the knockback ends first, the unit goes straight to idle.
				if (gameUnit.isKnockBacked)
				{
					if (!_animation.isPlaying)
					{
						PlayKnockBackLoopAnimation();
					}
				}
				else
				{
					PlayIdleAnimation();
				}
			}	break;

			case _AnimationType.KnockBackLoop:
			{
				if (!gameUnit.isKnockBacked)
				{
					PlayWakeUpAnimation();
				}
			}	break;

			case _AnimationType.Falldown:
			{
				// Once the death clip has finished, or the model has no clips at all, the unit is
				// marked dead a single time.
				if (_animation.GetClipCount() == 0 || !_animation.isPlaying)
				{
					if (!gameUnit.isDead)
					{
						gameUnit.MarkUnitDead();
					}
				}
			}	break;

			case _AnimationType.Skill:
			{
				if (gameUnit.isAlive && gameUnit.GetCurrentSkillID(true) == 0 && _fallbackToIdle)
				{
					PlayIdleAnimation();
				}
			}	break;

			// Covers Unknown, WakeUp and None: nothing changes while a clip plays, and once it
			// stops the unit falls back to idle if no skill is active and fallback is on.
			default:
			{
                if (_animation.isPlaying)
                {
                    if (EvriViaUnitExtension.IsMyParty(gameUnit) && gameUnit.IsSkillCancelable() && gameUnit.isMoving)
                    {
                    }
                }
                else if (gameUnit.isAlive && gameUnit.GetCurrentSkillID(true) == 0 && _fallbackToIdle)
                {
                    PlayIdleAnimation();
                }
			}	break;
		}


        //---------------------------------------------------------------
        // Process post animation wait
        //
		if (_elapsedAttackTime < gameUnit.attackSpeed)	_elapsedAttackTime += Time.deltaTime;
		//---------------------------------------------------------------
	}	//	_ProcessAnimationTransitions()

	/// <summary>
	/// Must be called with the unit's model before any animation can play, since this is where
	/// _animation is assigned.
	/// </summary>
	public void	FindAnimationComponent(GameObject model)
	{
		if (model == null)
		{
			Debug.LogWarning("EvriViaUnitAnimator.FindAnimationComponent() : model is null.");
			return;
		}

		_animation = model.GetComponentInChildren<Animation>();
		if (_animation == null)
		{
			Debug.LogWarning(string.Format("EvriViaUnitAnimator.FindAnimationComponent() : Couldn't find Animation component in {0}.",
				model.name));
		}
	}	//	FindAnimationComponent()
    
    //------------------------------------------------------------------------------------
	// Play animation
	//
	public void	PlayFirstAnimation()
	{
		if (_animation != null)
		{
			// Plays idle only if nothing has been started yet, so an earlier clip such as appear
			// is not overridden.
			if (_currentClipAnimType == _AnimationType.None)
			{
				PlayIdleAnimation();
			}
		}
	}	//	PlayFirstAnimation()

	public void	PlayIdleAnimation()
	{
		if (_animation == null)		return;

		string clipName = string.Empty;
		// If the clip for the selected index is missing, the name stays empty and nothing plays,
		// but _fallbackToIdle is still set to true.
		if (_animation.GetClip(CLIP_NAME_IDLE) && _idleAnimationIndex == 0)
		{
			clipName = CLIP_NAME_IDLE;
		}
		else if (_animation.GetClip(CLIP_NAME_IDLE2) && _idleAnimationIndex == 1)
		{
			clipName = CLIP_NAME_IDLE2;
		}
		PlayAnimation(clipName, WrapMode.Loop);
		_fallbackToIdle = true;
	}	//	PlayIdleAnimation()

	public void	PlayWalkAnimation()
	{
		if (_animation == null)		return;

		string clipName = string.Empty;
		// Run is preferred over walk whenever the model has both.
		if (_animation.GetClip(CLIP_NAME_RUN))			clipName = CLIP_NAME_RUN;
		else if (_animation.GetClip(CLIP_NAME_WALK))	clipName = CLIP_NAME_WALK;

		PlayAnimation(clipName, WrapMode.Loop);
	}	//	PlayWalkAnimation()

	/// <summary>
	/// Scratch buffer shared by all instances; only the first cntAttackAnims entries written in a
	/// call are read.
	/// </summary>
	private static int[] _nextAttackNumbers = new int[3];
	private void	PlayAttackAnimation()
	{
		if (_animation == null)		return;

		// A second request is ignored until the first Attack-state update after the previous
		// attack started has cleared requestedNewAttack.
		if (requestedNewAttack && IsPlayingAttackAnimation())	return;
		// Outside tutorial mode, attacks start only while the controller's play manager reports
		// that a battle is in progress, when a controller exists.
		if (!Global.isTutorialMode && EvriViaController.sharedInstance != null && !EvriViaController.sharedInstance.playManager.inBattle)		return;

        string clipName = string.Empty;
        int nextAttackNumber = 0;

        if (gameUnit.tracingTarget != null)
        {
            if (gameUnit.statInfo != null)
            {
                nextDamageInfo = CytaTec.DamageCalculator.CalculateDamageSend(gameUnit.statInfo);
                if (gameUnit.tracingReason == EvriViaUnit.TracingReason.Heal)
                {
                    nextDamageInfo.damage = -nextDamageInfo.damage;
                }
            }
            else
            {
                nextDamageInfo = new CytaTec.DamageInfo();
            }

            // Against another party the clip is picked at random from those present: with
            // attack_01 and attack_03 present the buffer holds [1, 3], and Random.Range(0, 2)
            // picks index 0 or 1. Same-party targets use heal_01, or attack_01 if there is no heal
            // clip.
            if (gameUnit.tracingTarget.party != gameUnit.party)
            {
                int cntAttackAnims = 0;
                if (_animation.GetClip(CLIP_NAME_ATTACK)	!= null)	_nextAttackNumbers[cntAttackAnims++] = 1;
                if (_animation.GetClip(CLIP_NAME_ATTACK2)	!= null)	_nextAttackNumbers[cntAttackAnims++] = 2;
                if (_animation.GetClip(CLIP_NAME_ATTACK3)	!= null)	_nextAttackNumbers[cntAttackAnims++] = 3;

                if (cntAttackAnims > 0)
                {
                    nextAttackNumber = _nextAttackNumbers[UnityEngine.Random.Range(0, cntAttackAnims)];
                }
					
                if (nextAttackNumber > 0)
                {
                    clipName = string.Format("attack_0{0}", (object) nextAttackNumber);
                }
            }
            else
            {
                if (_animation.GetClip(CLIP_NAME_HEAL) != null)
                {
                    clipName = CLIP_NAME_HEAL;
                }
                else if (_animation.GetClip(CLIP_NAME_ATTACK) != null)
                {
                    clipName = CLIP_NAME_ATTACK;
                }
            }
        }
        else
        {
            Debug.LogWarning("EvriViaUnitAnimator.PlayAttackAnimation() : Invalid animation playing. target is null.");
            nextDamageInfo = new CytaTec.DamageInfo();
        }
        
        // Even when clipName is empty and nothing plays, the counters below are still reset and
        // the new-attack flag is still raised.
        _PlayAnimation(clipName, WrapMode.Loop, fade:true, playEvenIfDead:false, isAttack:true, fallbackToIdle:true, loopTime:0);

        //------------------------------------------------------------
        // Animation init
        //
        _elapsedAttackTime = 0;
        _attackedAfterWaiting = false;
        requestedNewAttack = true;

        //	Normalize animation if mismatch
        if (_animation.GetClip(clipName) != null)
        {
            // A clip whose normalized time is within 0.1 of the hit fraction keeps its position,
            // e.g. 0.45 stays; any other value, such as 0.3, is rewound to 0.
            if (Mathf.Abs(_normalizedAttackWaitTime - _animation[clipName].normalizedTime) >= FADE_TIME)
            {
                _animation[clipName].normalizedTime = 0;
            }
        }

        //------------------------------------------------------------
        // Attack motion effect
        //
        _SelectAttackMotionEffect(clipName);
	}	//	PlayAttackAnimation()

	public void	PlayDeadAnimation()
	{
		if (_animation == null)		return;

		string clipName = string.Empty;

		// Tried in order: falldown, destruction_02, break, then the knockback down clip; the first
		// three all map to Falldown, and down maps to Falldown once the unit is no longer alive.
		if (_animation.GetClip(CLIP_NAME_FALLDOWN))			clipName = CLIP_NAME_FALLDOWN;
		else if (_animation.GetClip(CLIP_NAME_DESTRUCTION2))	clipName = CLIP_NAME_DESTRUCTION2;
		else if (_animation.GetClip(CLIP_NAME_BREAK))			clipName = CLIP_NAME_BREAK;
		else if (_animation.GetClip(CLIP_NAME_KNOCKBACK_DOWN))	clipName = CLIP_NAME_KNOCKBACK_DOWN;

		_PlayAnimation(clipName, WrapMode.ClampForever, fade:true, playEvenIfDead:true, isAttack:false, fallbackToIdle:true, loopTime:0);
	}	//	PlayDeadAnimation()

	public void	PlayRegenAnimation()
	{
		if (_animation == null)		return;

		string clipName = string.Empty;

		if (_animation.GetClip(CLIP_NAME_IDLE))			clipName = CLIP_NAME_IDLE;
		else if (_animation.GetClip(CLIP_NAME_IDLE2))	clipName = CLIP_NAME_IDLE2;

		// Plays idle with no fade even on a dead unit, and discards any attack motion effect at
		// once.
		_PlayAnimation(clipName, WrapMode.Loop, fade:false, playEvenIfDead:true, isAttack:true, fallbackToIdle:true, loopTime:0);
        
        _ClearCurrentAttackMotionEffect(0);
	}	//	PlayRegenAnimation()

	public void	PlayDebuffAnimation()
	{
		if (_animation == null)		return;

		string clipName = string.Empty;

		if (_animation.GetClip(CLIP_NAME_DEBUFF))	clipName = CLIP_NAME_DEBUFF;

		PlayAnimation(clipName, WrapMode.Loop);
	}	//	PlayDebuffAnimation()

	public void	PlayKnockBackAnimation(float duration)
	{
		if (_animation == null)		return;

		string clipName = string.Empty;

		if (_animation.GetClip(CLIP_NAME_KNOCKBACK_DOWN))	clipName = CLIP_NAME_KNOCKBACK_DOWN;

		PlayAnimation(clipName, WrapMode.ClampForever);
        
        if (duration > 0)
        {
            // Stretches the down clip to last the given time: a 1.2 s clip with duration 0.6 plays
            // at speed 2.
            SetAnimationSpeed(clipName, GetAnimationLength(clipName) / duration);
        }
	}	//	PlayKnockBackAnimation()

	public void	PlayKnockBackLoopAnimation()
	{
		if (_animation == null)		return;

		string clipName = string.Empty;

		if (_animation.GetClip(CLIP_NAME_KNOCKBACK_LOOP))	clipName = CLIP_NAME_KNOCKBACK_LOOP;

		PlayAnimation(clipName, WrapMode.Loop, queued:true);
	}	//	PlayKnockBackLoopAnimation()

	public void	PlayWakeUpAnimation()
	{
		if (_animation == null)		return;

		string clipName = string.Empty;

		if (_animation.GetClip(CLIP_NAME_KNOCKBACK_UP))	clipName = CLIP_NAME_KNOCKBACK_UP;

		PlayAnimation(clipName, WrapMode.ClampForever);
	}	//	PlayWakeUpAnimation()

    //------------------------------------------------------------------------------------
	// Low level
	//
	public float	PlayAnimation(string clipName, WrapMode wrapMode = WrapMode.ClampForever, bool fade = true, bool fallbackToIdle = true, float loopTime = 0, bool queued = false)
	{
		// The public path never plays on a dead unit and always passes isAttack false, so an
		// attack-type clip played here is treated as a skill.
		return _PlayAnimation(clipName, wrapMode, fade, playEvenIfDead:false, isAttack:false, fallbackToIdle:fallbackToIdle, loopTime:loopTime);
	}	//	PlayAnimation()

	private float	_PlayAnimation(string clipName, WrapMode wrapMode, bool fade, bool playEvenIfDead, bool isAttack, bool fallbackToIdle, float loopTime, bool queued = false)
	{
        if (!playEvenIfDead)
        {
            // Dead units are refused unless the caller passes playEvenIfDead, as the death and
            // regen paths do.
            if (!gameUnit.isAlive)      return 0;
        }

		if (_animation != null && !string.IsNullOrEmpty(clipName))
		{
			AnimationClip clip = _animation.GetClip(clipName);

			// A missing clip leaves all current-clip state unchanged and returns 0.
			if (clip != null)
			{
				_currentClip			= clip;
				_currentClipName		= clipName;
				_currentClipAnimType	= _GetAnimationType(_currentClipName);
                _treatAttackAnimationAsSkillAnimation =
                    (isAttack ? false : true);

                // Becoming the default clip is what lets the bare Play calls in the Debuff state
                // and in Simulate resume this clip.
                _animation.clip = clip;
                _animation.wrapMode = wrapMode;
                _animation[clipName].wrapMode = wrapMode;
                
                if (fade)
                {
                    _animation.CrossFade(clipName, FADE_TIME);
                }
                else
                {
                    if (queued) _animation.PlayQueued(clipName);
                    else _animation.Play(clipName);
                }

				_fallbackToIdle = fallbackToIdle;
				// A loop time is kept only for looping clips; any other wrap mode clears the
				// timer.
				_animationLoopTime = 
					(wrapMode == WrapMode.Loop ? loopTime : 0);

				_ShowAttackTrailEffects(
					_currentClipAnimType == _AnimationType.Attack ||
					_currentClipAnimType == _AnimationType.Skill ||
					_currentClipAnimType == _AnimationType.Appear);

				if (onStartPlay != null)
				{
					onStartPlay(clipName);
				}

				// Returns the playback duration in seconds, e.g. a 2 s clip at speed 2 returns 1;
				// the speed is whatever the clip state currently holds.
				return _animation[clipName].length / _animation[clipName].speed;
			}
        }

        return 0;
	}	//	_PlayAnimation()

	private static Dictionary<string, int>	_animationTypes;

	private _AnimationType	_GetAnimationType(string clipName)
	{
		if (!string.IsNullOrEmpty(clipName))
		{
			switch (clipName)
			{
			case CLIP_NAME_APPEAR:			return _AnimationType.Appear;

			case CLIP_NAME_IDLE:
			case CLIP_NAME_IDLE2:
				return _AnimationType.Idle;

			case CLIP_NAME_WALK:			return _AnimationType.Walk;
			case CLIP_NAME_RUN:				return _AnimationType.Run;

			case CLIP_NAME_ATTACK:
			case CLIP_NAME_ATTACK2:
			case CLIP_NAME_ATTACK3:
            case CLIP_NAME_HEAL:
				return _AnimationType.Attack;

			case CLIP_NAME_DEBUFF:			return _AnimationType.Debuff;
			case CLIP_NAME_KNOCKBACK_DOWN:
				// The category depends on whether the unit is alive at the moment the clip starts.
				if (gameUnit != null && !gameUnit.isAlive)
				{
					return _AnimationType.Falldown;
				}
				return _AnimationType.KnockBackDown;

			case CLIP_NAME_KNOCKBACK_LOOP:	return _AnimationType.KnockBackLoop;
			case CLIP_NAME_KNOCKBACK_UP:	return _AnimationType.WakeUp;
			case CLIP_NAME_FALLDOWN:
			case CLIP_NAME_DESTRUCTION2:
			case CLIP_NAME_BREAK:
				return _AnimationType.Falldown;

			default:
				// Any other name beginning with "skill" counts as a skill clip.
				if (clipName.StartsWith("skill"))	return _AnimationType.Skill;
				return _AnimationType.Unknown;
			}
		}

		return _AnimationType.None;
	}	//	_GetAnimationType()

	public float	GetNormalizeTime()
	{
		// Requires an Animation and a current clip name that exists on it.
		return _animation[_currentClipName].normalizedTime;
	}	//	GetNormalizeTime()
    
	public AnimationClip	GetAnimationClip(string clipName)
	{
		AnimationClip clip = null;
		if (_animation != null && clipName != null)
		{
			clip = _animation.GetClip(clipName);
		}
		return clip;
	}

	public bool	HasAnimationClip(string clipName)
	{
		return clipName != null && GetAnimationClip(clipName) != null;
	}

	public float	GetAnimationLength(string clipName)
	{
		if (_animation != null && !string.IsNullOrEmpty(clipName) &&
			_animation.GetClip(clipName) != null)
		{
			return _animation[clipName].length;
		}

		// A missing clip reports length 1, so callers that divide by or scale with the length
		// still get a non-zero value.
		return 1;
	}	//	GetAnimationLength()

	public float	GetAnimationSpeed(string clipName)
	{
		float result = 0;
		if (_animation != null && !string.IsNullOrEmpty(clipName) &&
			_animation.GetClip(clipName) != null)
		{
			result = _animation[clipName].speed;
		}

		return result;
	}	//	GetAnimationSpeed()

	public void	SetAnimationSpeed(string clipName, float speed)
	{
		if (_animation != null && !string.IsNullOrEmpty(clipName) && _animation.GetClip(clipName) != null)
		{
			_animation[clipName].speed = speed;
		}
	}	//	SetAnimationSpeed()

	public bool	IsPlaying(string clipName)
	{
		clipName = clipName ?? string.Empty;
		// Compares against the name of the last started clip, not against actual playback, so a
		// clip that has ended still reports true.
		return _currentClipName.Equals(clipName);
	}

	public bool	IsPlayingAttackAnimation()
	{
		// Attack-type clips count as attacks only when they were started through
		// PlayAttackAnimation or PlayRegenAnimation.
		return _currentClipAnimType == _AnimationType.Attack && !_treatAttackAnimationAsSkillAnimation;
	}	//	IsPlayingAttackAnimation()

	public bool	IsPlayingSkillAnimation()
	{
        return _currentClipAnimType == _AnimationType.Skill ||
            (_currentClipAnimType == _AnimationType.Attack && _treatAttackAnimationAsSkillAnimation);
	}	//	IsPlayingSkillAnimation()

	public bool	IsPlayingIdleAnimation()
	{
		return _currentClipAnimType == _AnimationType.Idle;
	}	//	IsPlayingIdleAnimation()

	public bool	IsPlayingWalkAnimation()
	{
		return _currentClipAnimType == _AnimationType.Walk;
	}	//	IsPlayingWalkAnimation()

	public void	SetIdleAnimation(int index = 0)		// 0: idle_01, 1: idle_02
	{
		// Out-of-range indexes are clamped, and a running idle is restarted so the change shows at
		// once.
		_idleAnimationIndex = Mathf.Clamp(index, 0, 1);

		if (IsPlayingIdleAnimation())
		{
			PlayIdleAnimation();
		}
	}	//	SetIdleAnimation()

	public void	Simulate(float dt)
	{
		if (_animation != null && _animation.GetClip(_currentClipName) != null)
		{
			AnimationState state = _animation[_currentClipName];
			// Replays the default clip, which _PlayAnimation set to the current one, then advances
			// it by scaled time: dt 0.5 at speed 2 moves the clip forward 1 s.
			_animation.Play();	//	reset playing

			state.time += dt * state.speed;
		}
	}	//	Simulate()

    //------------------------------------------------------------------------------------
    private struct _AttackMotionEffectInfo
    {
        public string                   clipName;
        public GameObject               effect;
        public ParticleSystem[]         particles;
        public float[]                  normalizedDelays;
    }
	
    public void InitAttackMotionEffects()
    {
        _attackMotionEffectInfoDict.Clear();

        if (_animation != null)
        {
            // Requires gameUnit and the Animation to be set; a later entry for the same clip name
            // replaces an earlier one.
            for (int i = 0, cnt = gameUnit.attackMotionEffectInfos.Length; i < cnt; ++i)
            {
                EvriViaUnit.AttackMotionEffectInfo effectInfo = gameUnit.attackMotionEffectInfos[i];
                float clipLength = GetAnimationLength(effectInfo.clipName);
                if (!string.IsNullOrEmpty(effectInfo.clipName) &&
                    clipLength > 0 &&
                    effectInfo.prefab != null)
                {
                    _AttackMotionEffectInfo info = new _AttackMotionEffectInfo();
                    info.clipName           = effectInfo.clipName;
                    info.effect             = effectInfo.prefab;
                    info.particles          = info.effect.GetComponentsInChildren<ParticleSystem>(true);
                    info.normalizedDelays   = new float[info.particles.Length];

                    for (int j = 0, cntPs = info.normalizedDelays.Length; j < cntPs; ++j)
                    {
                        // Stores delays relative to the clip: a 0.3 s startDelay on a 1.5 s clip
                        // becomes 0.2.
                        info.normalizedDelays[j]    = info.particles[j].startDelay / clipLength;
                    }
                    _attackMotionEffectInfoDict[effectInfo.clipName] = info;
                }
            }
        }
    }

	private void	_SelectAttackMotionEffect(string clipName)
	{
		// Any previous effect instance is destroyed after one second rather than at once.
		_ClearCurrentAttackMotionEffect(delayTime:1.0f);

		if (_attackMotionEffectInfoDict.ContainsKey(clipName))
		{
			_AttackMotionEffectInfo effectInfo = _attackMotionEffectInfoDict[clipName];
			GameObject effectObj = Object.Instantiate(effectInfo.effect);

			if (_attackMotionEffectDummy == null)
			{
				_attackMotionEffectDummy = new GameObject("_attackmotioneffect").transform;
				_attackMotionEffectDummy.parent               = gameUnit.cachedTransform;
				_attackMotionEffectDummy.localPosition        = Vector3.zero;
				_attackMotionEffectDummy.localRotation        = Quaternion.identity;
				_attackMotionEffectDummy.localScale           = Vector3.one;
			}

			effectObj.transform.parent = _attackMotionEffectDummy;
			effectObj.transform.localPosition = Vector3.zero;
			effectObj.transform.localRotation = Quaternion.identity;
			effectObj.transform.localScale = effectInfo.effect.transform.localScale;

			_currentAttackMotionEffect.clipName = effectInfo.clipName;
			_currentAttackMotionEffect.effect = effectObj;
			_currentAttackMotionEffect.particles = effectObj.GetComponentsInChildren<ParticleSystem>(true);

			// The delays are copied into a new array, so the cached template entry is never
			// changed.
			_currentAttackMotionEffect.normalizedDelays = new float[effectInfo.normalizedDelays.Length];
			System.Array.Copy(effectInfo.normalizedDelays, _currentAttackMotionEffect.normalizedDelays, effectInfo.normalizedDelays.Length);

			_SyncCurrentAttackMotionEffectTime();

			_currentAttackMotionEffectWaitTime = 0;

			for (int i = 0, cnt = _currentAttackMotionEffect.particles.Length; i < cnt; ++i)
			{
				ParticleSystem ps = _currentAttackMotionEffect.particles[i];
				// Every particle is stopped here and then started individually by
				// _SyncCurrentAttackMotionEffectTime as its delay passes.
				ps.Stop(true);
			}
		}
	}	//	_SelectAttackMotionEffect()

	private void	_SyncCurrentAttackMotionEffectTime()
	{
		if (_currentAttackMotionEffect.effect != null)
		{
			float clipLength = GetAnimationLength(_currentAttackMotionEffect.clipName);
			float animSpeed = GetAnimationSpeed(_currentAttackMotionEffect.clipName);
	
			for (int i = 0, cnt = _currentAttackMotionEffect.particles.Length; i < cnt; ++i)
			{
				ParticleSystem ps = _currentAttackMotionEffect.particles[i];
				// Only particles that have not yet started are considered, so each plays once per
				// effect instance.
				if (ps.isPlaying == false && ps.time < 0.0001f)
				{
					float normalizedWaitTime = _currentAttackMotionEffect.normalizedDelays[i];

					// Turns the stored fraction back into seconds at the current speed: 0.2 of a
					// 1.5 s clip at speed 2 gives 0.15 s.
					float actualWaitTime = normalizedWaitTime * clipLength / animSpeed;
					if (_currentAttackMotionEffectWaitTime >= actualWaitTime)
					{
						// startDelay is zeroed because the wait is already timed here; the
						// built-in delay would add to it.
						ps.startDelay = 0;
						ps.Play(false);
					}
				}
			}

			_currentAttackMotionEffectWaitTime += Time.deltaTime;
		}
	}	//	_SyncCurrentAttackMotionEffectTime()

	private void	_ClearCurrentAttackMotionEffect(float delayTime)
	{
		if (_currentAttackMotionEffect.effect != null)
		{
			// Only the effect reference is cleared; the other fields stay stale, but every reader
			// checks effect for null first.
			Object.Destroy(_currentAttackMotionEffect.effect, delayTime);
			_currentAttackMotionEffect.effect = null;
		}
	}	//	_ClearCurrentAttackMotionEffect()

    //------------------------------------------------------------------------------------
	public void	ResetEventDelegate()
	{
		// Clears only onStartPlay; subscribers to onHitStart are kept.
		onStartPlay = null;
	}	//	ResetEventDelegate()
}
