/*
 * Runs a timed damage zone. A caller configures it with SetDamage and the optional setters, then
 * SetActive(true) starts a coroutine that hides the effects, waits a delay and shows them. It then
 * lets Update fire damage ticks, stops the effects and may destroy the object. On each tick the
 * zone either briefly enables a trigger collider so OnTriggerEnter hits units carrying the target
 * tag, or, when it sits on its enemy target, asks the owner for targets directly. Hits apply
 * damage, an optional buff and knockback. A round change hides the zone, and the round-reset event
 * destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaDamageArea : MonoBehaviour
{
	/// <summary>
	/// Round captured when the sequence starts; Update hides the zone once the play manager's round
	/// is higher.
	/// </summary>
	private int _currentRound;
	
	private float _life;
	private float _delay;
	/// <summary>
	/// _currentTime counts seconds since ticking began, _count is the number of ticks fired, and
	/// _maxCount is the tick total SetDamage derives from duration, delay and tick.
	/// </summary>
	private float _currentTime;
	private float _count;
	private float _maxCount;
	/// <summary>
	/// SetDamage divides collider sizes by this so sizes given in world units stay right on a
	/// scaled object; only the x axis is read.
	/// </summary>
	private float _scale = 1;

	private EvriViaUnit _owner;
	private EvriViaUnit _target;
	
	private float _damage;
	private float _trueDamage;
	
	private CytaTec.ElementType _elementType;
	private CytaTec.AttackType _attackType;

	private int _buffId = 0;
	private int _buffLevel = 1;

	/// <summary>
	/// Seconds between ticks; tick n fires once _currentTime reaches n * _tick + _delay.
	/// </summary>
	private float _tick = 1f;

	public bool isSetDamage
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Counts only hits made through the trigger path since the last SetActive(true); the
	/// FindTargets path never adds to it.
	/// </summary>
	public int hitCount
	{
		get;
		private set;
	}
	
	/// <summary>
	/// Filled once by Init from the direct children: children with a ParticleSystem go here, all
	/// others go to effects.
	/// </summary>
	public List<ParticleSystem> particles = new List<ParticleSystem>();
	public List<GameObject> effects = new List<GameObject>();
	
	private bool _isInitialized;
	private float _sectorAngle;
	
	private bool _updateStart;
	
	public bool stopImmediately = false;

	/// <summary>
	/// Tag a collider must carry to be hit, set by SetDamage from the owner's side and the sign of
	/// the damage.
	/// </summary>
	private string _targetParty = string.Empty;
	
	/// <summary>
	/// Units already hit in the current tick window; cleared when the window closes so the next
	/// tick can hit them again.
	/// </summary>
	private List<EvriViaUnit> _hitUnits = new List<EvriViaUnit>();
	/// <summary>
	/// True when hits come from trigger contacts; false makes Update fetch targets through the
	/// owner instead.
	/// </summary>
	private bool _checkCollider = true;

	private EvriViaUnit.SkillAttackInfo _attackInfo = new EvriViaUnit.SkillAttackInfo();

	private GameObject _explosionEffect;
	
	private float _knockBackDuration = 0;
	private float _knockBackDistance = 0;
	private float _knockBackHeight = 0;
	private float _knockBackFlightTime = 0;
	private bool _knockBackLayBack = false;
	
	private float _shakeDuration = 0;
	private float _shakeScale = 0;

	private float _innerRadius = 0;

	private bool _autoDestroy = false;

	private Collider _collider;
	private float _speed = 0;

	private Vector3 _direction = Vector3.zero;

	public bool checkBehindObject = false;

	private AudioSource audioSource;

	/// <summary>
	/// Seconds left in the current tick window during which the collider stays enabled.
	/// </summary>
	private float _term;

	/// <summary>
	/// Kept so the handler added to onRoundReset is the same one removed at the end of the sequence
	/// or inside the handler.
	/// </summary>
	private EvriViaController.RoundEventDeleagte _roundResetDelegate;
	private GameObject _gameObject;

	// called when hit
	private void OnTriggerEnter(Collider collider)
	{
		// With the collider path off, contacts are ignored and Update does the hitting.
		if(_checkCollider == false)
		{
			return;
		}

		if(collider.gameObject.tag.Equals(_targetParty))
		{
			var target = collider.GetComponent<EvriViaUnit>();

			if(target != null && target.Equals(base.transform.parent))
			{
				Debug.Log(string.Empty);
			}

			if(target != null)
			{
				if(_CheckInArea(target))
				{
					// When checkBehindObject is set, units flagged behindObject are skipped.
					if(!checkBehindObject || !target.behindObject)
					{
						// A unit that re-enters while the collider is still on in the same tick is
						// not hit again.
						if(_hitUnits.Contains(target))
						{
							return;
						}

						++hitCount;

						target.SkillDamage(_owner, _damage, _trueDamage, _attackType, _elementType);
		
		
		                if (_buffId != 0 ) {
		                    target.AddBuff(_buffId,_buffLevel, _owner, 1);
						}
		
		
						if(_knockBackDuration > 0)
						{
							// Knockback pushes away from the zone's position and runs only when
							// SetKnockBack gave a positive duration.
							target.ccManager.Knockback(_owner, transform.position, _knockBackDistance, _knockBackHeight, _knockBackDuration, _knockBackFlightTime, _knockBackLayBack);
						}

						_hitUnits.Add(target);
					}
				}
			}
		}
		else if(collider.gameObject.name.Contains("AgniosStone"))
		{
			// A collider without the target tag whose name contains AgniosStone has its first
			// child particle system played and removed 0.6 seconds later.
			var particle = collider.gameObject.GetComponentInChildren<ParticleSystem>();
			if(particle != null)
			{
				particle.Play();
				GameObject.Destroy(particle.gameObject, 0.6f);
			}
		}
	}
	
	private void Start()
	{
		Init();
		
		SetActive(false, 0f, 0f, 0f, false);

		isSetDamage = false;
		
		_updateStart = false;
	}
	
	/// <summary>
	/// The child scan and scale capture run once, guarded by _isInitialized; the sound check and
	/// the checkBehindObject reset below run on every call.
	/// </summary>
	private void Init()
	{
		if(!_isInitialized)
		{
			int count = transform.childCount;
			for(int i = 0; i < count; ++i)
			{
				var child = transform.GetChild(i);
				
				if(child.GetComponent<ParticleSystem>() != null)
				{
					particles.Add(child.GetComponent<ParticleSystem>());
				}
				else
				{
					effects.Add(child.gameObject);
				}
			}

			_scale = transform.localScale.x;
			
			_isInitialized = true;
		}

		if(gameObject.name.Contains("Eff1_HellBlaze"))
		{
			// The returned source is kept so _SetActive(false) can stop it.
			audioSource = SoundManager.PlaySFX("SND_Agnios_Skill_04", true, 0f, float.MaxValue, float.MaxValue);
		}
		checkBehindObject = false;
	}

	private void OnEnable()
	{
		// OnEnable can run before Start; _SetActive then calls Init itself, so the zone starts
		// hidden either way.
		SetActive(false, 0f, 0f, 0f, false);
	}
	
	void Update()
	{
		// Nothing ticks until ActionSequence has waited out its delay and set _updateStart.
		if(!_updateStart) return;

		if(_speed > 0)
		{
			transform.position += _direction * _speed * Time.deltaTime;
		}

		if(_life > 0)
		{
			// Example with tick 0.5 and delay 0.2: ticks fall at 0.2, 0.7, 1.2 and so on.
			if(_currentTime >= _count * _tick + _delay)
			{
				++_count;

				// Opens a 0.1 second window in which the collider stays on before the else branch
				// turns it off.
				_term = 0.1f;
	
				// check area
				if(_checkCollider)
				{
					if(_collider != null)
					{
						_collider.enabled = true;
					}
				}
				else
				{
					// This path needs an owner and a nonzero totalDamage in the attack info from
					// the SkillAttackInfo overload of SetDamage, and it does not consult
					// _hitUnits.
					if(_owner != null && _attackInfo.totalDamage != 0)
					{
						var targets = _owner.FindTargets(_attackInfo.targetArea);
						
						foreach(var target in targets)
						{
							target.SkillDamage(_owner, _attackInfo);
							

	                        if (_buffId != 0 ) {
	                            target.AddBuff(_buffId, _buffLevel, _owner, 1);
							}
	
							if(_knockBackDuration > 0)
							{
								target.ccManager.Knockback(_owner, transform.position, _knockBackDistance, _knockBackHeight, _knockBackDuration, _knockBackFlightTime, _knockBackLayBack);
							}

							_hitUnits.Add(target);
						}
					}
				}

				if(_explosionEffect != null)
				{
					_explosionEffect.SetActive(true);
				}
				
				if(_shakeDuration > 0)
				{
					EvriViaController.sharedInstance.gameDirector.Shake(_shakeDuration, _shakeScale);
				}
			}
			else
			{
				// Between ticks the window counts down; when it runs out, the collider is disabled
				// and _hitUnits emptied.
				if(_term > 0)
				{
					_term -= Time.deltaTime;
				}

				if(_collider != null && _collider.enabled && _term <= 0)
				{
					_collider.enabled = false;
					_hitUnits.Clear();
				}
			}
			
			// Ticking ends only when enough ticks fired and the life has passed. Example: duration
			// 3, delay 1, tick 0.5 gives _maxCount 5 with ticks at 1.0 to 3.0, so it ends on the
			// first frame after _currentTime passes 3.
			if( _count >= _maxCount && _currentTime > _life)
			{
				_life = 0f;
				
				if(_collider != null)
				{
					_collider.enabled = false;
				}

				_updateStart = false;
			}

			// 라운드 변경 되었는데도 남아있는경우
			if(_currentRound < EvriViaController.sharedInstance.playManager.currentRound)
			{
				_SetActive(false, false);
			}

			// Time advances after the checks, so when _delay is 0 the first tick sees _currentTime
			// 0 and fires at once.
			_currentTime += Time.deltaTime;
			
		}
	}
	
	public void SetSectorAngle(float angle)
	{
		// Values outside the open range 0 to 360 keep the previous angle; 0 and 360 both mean no
		// sector limit in _CheckInArea.
		if(angle > 0 && angle < 360)
		{
			_sectorAngle = angle;
		}
	}

	public void SetBuff(int buffId, int buffLevel)
	{
		_buffId = buffId;
		_buffLevel = buffLevel;
	}
	
	/// <summary>
	/// Must run before SetActive(true), since Update and OnTriggerEnter read _owner, the damage
	/// values and _targetParty set here.
	/// </summary>
	public void SetDamage(EvriViaUnit unit, float damage, float trueDamage, CytaTec.AttackType attackType, CytaTec.ElementType elementType, float duration = 0f, float tick = 0f, float delay = 0f, EvriViaUnit target = null, string explosionEffect = null )
	{
		_owner = unit;
		_damage = damage;
		
		_trueDamage = trueDamage;
		
		_attackType = attackType;
		_elementType = elementType;
		
		_life = duration;
		
		// A tick of 0 is replaced in both the stored tick and the local copy used for the count,
		// which gives a count of about one.
		if(tick == 0)
		{
			tick = float.MaxValue;
		}
		_tick = tick;
		
		_delay = delay;
		
		isSetDamage = true;
	
		// count for tick
		_maxCount = (duration - delay) / tick + 1f;
		
		_target = target;
		
		// Negative damage points the tag at the owner's own side; other damage points it at the
		// opposing side.
		if(_owner.IsMyParty())
		{
			_targetParty = damage < 0.0f ? "Player" : "Enemy";
		}
		else
		{
			_targetParty = damage < 0.0f ? "Enemy" : "Player";
		}
		
		if(!string.IsNullOrEmpty(explosionEffect))
		{
			// The named prefab is parented at the zone's origin and kept hidden until a tick shows
			// it.
			_explosionEffect = GameObject.Instantiate(EvriViaResourceManager.Load <GameObject>(explosionEffect)) as GameObject;
			
			if(_explosionEffect != null)
			{
				_explosionEffect.transform.parent = transform;
				_explosionEffect.transform.localPosition = Vector3.zero;
				_explosionEffect.transform.localScale = Vector3.one;
				_explosionEffect.SetActive(false);
			}
		}
		
		_checkCollider = true;
		
		// When the zone is parented to its enemy target itself, the collider path is turned off
		// and Update hits through FindTargets. The test reads _attackInfo as it stands, which the
		// other overload sets before calling here.
		if(target != null && transform.parent != null && _attackInfo.targetArea.party == EvriViaUnit.TargetAreaInfo.Party.Enemy && _owner.party != _target.party)
		{
			_checkCollider = !transform.parent.Equals(target.transform);
		}
	}

	public void SetDamage(EvriViaUnit unit, EvriViaUnit.SkillAttackInfo attackInfo, float duration = 0f, float tick = 0f, float delay = 0f, EvriViaUnit target = null, string explosionEffect = null)
	{
		// Stored first because the inner SetDamage reads _attackInfo.targetArea when choosing the
		// hit path.
		_attackInfo = attackInfo;
		
		SetDamage(unit, attackInfo.damage, attackInfo.trueDamage, attackInfo.attackType, attackInfo.elementType, duration, tick, delay, target, explosionEffect);

		// A collider is built only when none exists; an existing one keeps its shape, and the size
		// values, inner radius included, are then ignored.
		if(transform.GetComponent<Collider>() == null)
		{
			if(attackInfo.targetArea.area == EvriViaUnit.TargetAreaInfo.Area.Circle)
			{
				SphereCollider collider = gameObject.GetComponent<SphereCollider>();
				if(collider == null)
				{
					collider = gameObject.AddComponent<SphereCollider>();
				}
				
				collider.isTrigger = true;
				// Keeps the world radius at sizeValue1: sizeValue1 4 on a zone scaled 2 gives a
				// local radius of 2.
				collider.radius = attackInfo.targetArea.sizeValue1 / _scale;
				
				// _CheckInArea excludes units closer than this, turning the circle into a ring.
				_innerRadius = attackInfo.targetArea.sizeValue2;
			}
			else if(attackInfo.targetArea.area == EvriViaUnit.TargetAreaInfo.Area.Arc)
			{
				SphereCollider collider = gameObject.GetComponent<SphereCollider>();
				if(collider == null)
				{
					collider = gameObject.AddComponent<SphereCollider>();
				}
				
				collider.isTrigger = true;
				collider.radius = attackInfo.targetArea.sizeValue1 / _scale;
				
				// The sphere covers the full circle; the sector limit is applied per unit by
				// _CheckInArea.
				SetSectorAngle(attackInfo.targetArea.sizeValue2);
			}
			else if(attackInfo.targetArea.area == EvriViaUnit.TargetAreaInfo.Area.Rectangle)
			{
				BoxCollider collider = gameObject.GetComponent<BoxCollider>();
				if(collider == null)
				{
					collider = gameObject.AddComponent<BoxCollider>();
				}
				
				collider.isTrigger = true;
				collider.size = new Vector3(attackInfo.targetArea.sizeValue1 / _scale, 1f, attackInfo.targetArea.sizeValue2 / _scale);
				// The center moves forward by half the depth so the box starts at the zone and
				// extends along its forward axis, and up 0.5 so its one-unit height sits above the
				// origin.
				collider.center = new Vector3(0f, 0.5f, attackInfo.targetArea.sizeValue2 / 2f / _scale);
			}
			else if(attackInfo.targetArea.area == EvriViaUnit.TargetAreaInfo.Area.All)
			{
				SphereCollider collider = gameObject.GetComponent<SphereCollider>();
				if(collider == null)
				{
					collider = gameObject.AddComponent<SphereCollider>();
				}
				
				collider.isTrigger = true;
				// Fixed local radius, not divided by _scale.
				collider.radius = 50f;
			}
		}
		
		_collider = transform.GetComponent<Collider>();
		
		// Layer 2 is Unity's built-in Ignore Raycast layer.
		gameObject.layer = 2;
	}
	
	// init params
	public void SetActive(bool active, float life = 0f, float delay = 0f, float scale = 0f, bool autoDestroy = false)
	{
		// Resetting the counter and clock lets a reused zone tick from the start.
		_count = 0;
		_currentTime = 0;
		
		// A scale of 0 keeps the current scale; a new one is applied uniformly and used by any
		// later SetDamage sizing.
		if(scale > 0f && _scale != scale)
		{
			_scale = scale;
			transform.localScale = Vector3.one * _scale;
		}
		
		if(active)
		{
			// These life and delay values drive the coroutine and are separate from the tick delay
			// given to SetDamage.
			StartCoroutine(ActionSequence(life, delay));
			
			hitCount = 0;
			
			_autoDestroy = autoDestroy;
		}
		else
		{
			_SetActive(false, false);
		}
	}
	
	public void Destroy()
	{
		_SetActive(false, true);
	}
	
	public void SetKnockBack(float duration, float flightTIme, float distance, float height, bool layBack)
	{
		_knockBackDuration = duration;
		_knockBackFlightTime = flightTIme;
		_knockBackDistance = distance;
		_knockBackHeight = height;
		_knockBackLayBack = layBack;
	}
	
	public void SetShake(float duration, float scale)
	{
		_shakeDuration = duration;
		_shakeScale = scale;
	}
	
	public void SetMove(Vector3 direction, float speed)
	{
		_direction = direction;
		_speed = speed;
	}

	private bool _CheckInArea(EvriViaUnit unit)
	{
		// With an inner radius, the test is only the distance from the zone and the sector angle
		// is not checked.
		if(_innerRadius > 0)
		{
			// check inner radius
			Vector3 targetPosition = unit.cachedTransform.position;
			Vector3 delta = targetPosition - transform.position;
			
			return delta.magnitude >= _innerRadius;
			
		}
		
		if(_sectorAngle == 0 || _sectorAngle == 360)
		{
			// Not use fan
			return true;
		}
		
		//check sector
		Vector2 meToEnemy = new Vector2(unit.cachedTransform.position.x - transform.position.x, unit.cachedTransform.position.z - transform.position.z);
		Vector2 parentForward = new Vector2(transform.forward.x, transform.forward.z);
		
		// Measured on the XZ plane around the zone's forward axis: an angle of 90 accepts units
		// within 45 degrees either side.
		bool result = Vector2.Angle(parentForward, meToEnemy.normalized) <= _sectorAngle * 0.5f;
		
		return result;
	}

	private void _SetActive(bool active, bool immediately = false)
	{
		if(!_isInitialized)
		{
			Init();
		}
		
		if(_collider != null)
		{
			// With a tick delay the collider starts off, and Update turns it on at the first tick.
			_collider.enabled = _delay == 0f && active;
		}
		
		if(particles.Count > 0)
		{
			foreach(var particle in particles)
			{
				if(active)
				{
					particle.Play(true);
				}
				else
				{
					particle.Stop();
				}

				// Without an immediate stop, particles only stop emitting and their objects stay
				// active so live particles can finish.
				if(immediately || stopImmediately)
				{
					particle.gameObject.SetActive(active);
				}
			}
		}
		if(effects.Count > 0)
		{
			foreach(var effect in effects)
			{
				if(effect != null)
				{
					effect.SetActive(active);
				}
			}
		}

		_hitUnits = new List<EvriViaUnit>();

		if(!active && audioSource != null)
		{
			SoundManager.StopSFXObject(audioSource);
		}
	}
	
	public EvriViaAreaIndicator ShowIndicator(EvriViaUnit.TargetAreaInfo targetInfo, float time = 3f, float yOffset = 0.0f)
	{
		EvriViaAreaIndicator indicator = null;
		
		GameObject go = new GameObject("_indicator");
		// With time 0 or less the indicator object is never scheduled for removal.
		if(time > 0f)
		{
			Destroy(go, time);
		}
		
		switch(targetInfo.area)
		{
		case EvriViaUnit.TargetAreaInfo.Area.Circle:
			indicator = go.AddComponent<EvriViaCircleIndicator2>();
			(indicator as EvriViaCircleIndicator2).showsAxis = true;
			(indicator as EvriViaCircleIndicator2).rotateAxis = true;
			break;
		case EvriViaUnit.TargetAreaInfo.Area.Rectangle:
			indicator = go.AddComponent<EvriViaRectangleIndicator>();
			break;
		// Single ignores the given sizes and draws a fixed 1.25 circle; All replaces only
		// sizeValue1 with 80.
		case EvriViaUnit.TargetAreaInfo.Area.Single:
			indicator = go.AddComponent<EvriViaCircleIndicator>();
			(indicator as EvriViaCircleIndicator).type = EvriViaCircleIndicator.Type.Single;
			targetInfo.sizeValue1 = 1.25f;
			targetInfo.sizeValue2 = 0.0f;
			break;
		case EvriViaUnit.TargetAreaInfo.Area.Arc:
			indicator = go.AddComponent<EvriViaArcIndicator2>();
			break;
		case EvriViaUnit.TargetAreaInfo.Area.All:
			indicator = go.AddComponent<EvriViaCircleIndicator>();
			(indicator as EvriViaCircleIndicator).type = EvriViaCircleIndicator.Type.All;
			targetInfo.sizeValue1 = 80f;
			break;
		}
		
		
		// For an area the switch does not handle, the method returns null and the empty object
		// remains.
		if(indicator != null)
		{
			indicator.Set(targetInfo.sizeValue1, targetInfo.sizeValue2);
			
			indicator.transform.parent = transform;
			indicator.transform.localPosition = Vector3.zero + new Vector3(0.0f, yOffset);
			indicator.transform.localEulerAngles = Vector3.zero;
			indicator.transform.localScale = Vector3.one;
			
			if(_owner != null)
			{
				// Party type 0 draws cyan and any other type draws red; with no owner the
				// indicator's default color stays.
				if(_owner.party.type == 0)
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

	IEnumerator ActionSequence(float duration, float delay = 0f)
	{
		// Everything is hidden first, particle objects included, so a reused zone stays invisible
		// during the delay.
		_SetActive(false, true);
		
		// save current round for the round change
		_currentRound = EvriViaController.sharedInstance.playManager.currentRound;
		
		
		_roundResetDelegate = _OnRoundReset;
		_gameObject = gameObject;

		EvriViaController.sharedInstance.onRoundReset += _roundResetDelegate;
		
		_hitUnits = new List<EvriViaUnit>();

		// Ticking in Update starts only after this wait, on top of the tick delay from SetDamage.
		yield return new WaitForSeconds(delay);
		
		_SetActive(true, true);
		
		_updateStart = true;
		
		yield return new WaitForSeconds(duration);
	
		// Particles stop emitting but stay active; the one-second wait lets them fade before any
		// destroy.
		_SetActive(false);

		yield return new WaitForSeconds(1f);

		// The object is destroyed when no EvriViaUnit is found on it or above it, or when
		// autoDestroy was requested; otherwise it remains.
		if(GetComponentInParent<EvriViaUnit>() == null || _autoDestroy)
		{
			EvriViaController.sharedInstance.onRoundReset -= _roundResetDelegate;
			
			if(_gameObject != null )
			{
				GameObject.Destroy(_gameObject);
				_gameObject = null;
			}
		}
	}
	
	// remove gameObject when round changed
	private void _OnRoundReset(int currentRound)
	{
		// Unsubscribes first so it runs once, then destroys the object without waiting for the
		// sequence to finish.
		EvriViaController.sharedInstance.onRoundReset -= _roundResetDelegate;
		
		if(_gameObject != null )
		{
			GameObject.Destroy(_gameObject);
			_gameObject = null;
		}
	}
}
