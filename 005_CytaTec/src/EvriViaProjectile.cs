/*
 * Flies a pooled projectile from a launch point toward a target position and, on arrival, applies
 * damage, buffs, airborne knock-ups, camera shake and burst effects. Callers take an instance from
 * Spawn, configure it with Set and/or SetDestination, then call Reset to place it, activate it and
 * take the first step. LateUpdate calls Mover each frame until arrival. On arrival NextChain may
 * retarget to the nearest living unit of the target's party; otherwise Arrival and _HideOrDestroy
 * end the flight. Instances with a tail effect return to the static _unused stack after one
 * second, and the rest are destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaProjectile : MonoBehaviour
{
	public enum TargetType
	{
		Single,
		Multiple,
	}

	/// <summary>
	/// A NaN x marks "no launch position set"; Reset replaces it with the source's attackPoint, or
	/// with x = 0 when there is no source.
	/// </summary>
	public static Vector3 DEFAULT_POS = new Vector3(float.NaN, 0f, 0f);

	public EvriViaUnit from;

	/// <summary>
	/// 발제 위치.
	/// </summary>
	public Vector3 fromPos
	{
		get; set;
	}

	/// <summary>
	/// 착탄 위치.
	/// </summary>
	public Vector3 toPos
	{
		get; set;
	}

	public EvriViaUnit to;
	public float speed = 15.0f;
	public float rotationSpeed = 5.0f;
	public float targetRadius = 1.0f;

	public TargetType targetType = TargetType.Single;

	/// <summary>
	/// With zero, the flight ends on arrival. With a positive value, the projectile keeps moving
	/// and ends once _currentTime reaches this many seconds, arrived or not.
	/// </summary>
	public float duration = 0.0f;

	public UnityEngine.GameObject launchEffectPrefab;

	GameObject _shotEffectPrefab;

	public UnityEngine.GameObject shotEffectPrefab
	{ 
		get
		{ 
			return _shotEffectPrefab;
		}
		set
		{
			_shotEffectPrefab = value;

			if(_shotEffect != null)
			{
				if(_shotEffectPrefab == null || _shotEffectPrefab != null && !_shotEffectPrefab.name.Equals(_shotEffect))
				{
					Destroy(_shotEffect);
				}
			}

			// Each non-null assignment instantiates a new child effect at the projectile's origin
			// with unit scale.
			if(_shotEffectPrefab != null)
			{
				_shotEffect = Instantiate(_shotEffectPrefab) as GameObject;
				_shotEffect.transform.parent = transform;
				_shotEffect.transform.localPosition = Vector3.zero;
				_shotEffect.transform.localRotation = Quaternion.identity;
				_shotEffect.transform.localScale = Vector3.one;
			}
		}
	}

	public UnityEngine.GameObject burstEffectPrefab;

	/// <summary>
	/// Total number of targets a flight may strike, including the first; NextChain retargets only
	/// while the hit count is below it, so 1 means no chaining.
	/// </summary>
	public int chainCount = 1;
	/// <summary>
	/// Maximum horizontal distance from the current target to the next chain target; zero or less
	/// removes the limit.
	/// </summary>
	public float chainRange = 4f;
	public bool chainAcceptsDuplicate = false;
	public float chainAdditiveDamage = 0f;

	/// <summary>
	/// 타격당한 대상을 공중으로 띄우는 시간.
	/// </summary>
	public float airborneDuration = 0f;

	/// <summary>
	/// 타격당한 대상을 공중으로 띄우는 시간. 도달 소요시간.
	/// </summary>
	public float airborneFlightTime = 0f;

	/// <summary>
	/// 타격당한 대상을 공중으로 띄우는 높이. 높이가 낮아도 최대 경로는 보정됨.
	/// </summary>
	public float airborneHeight = 0f;

	/// <summary>
	/// 타격당한 대상을 공중으로 띄우는 거리.
	/// </summary>
	public float airborneLength = 0f;

	/// <summary>
	/// 타격당한 대상을 공중으로 띄우는동안 원본 모델의 애니메이션 정지 여부.
	/// </summary>
	public bool airborneAnimation = false;

	public int buffId;
	public int buffLevel = 1;

	public bool isGM = true;

	public float shakeDuration = 0f;
	public float shakeScale = 0f;

	public EvriViaUnit.SkillAttackInfo skillAttackInfo;

	private List<string> sfxList = new List<string>();
	private Transform _cachedTransform;
	private GameObject _shotEffect;
	private float _currentTime;

	/// <summary>
	/// 목표 지점에 도달했는가?
	/// </summary>
	private bool _arrived;
	/// <summary>
	/// 눈에 보인 유닛에 한 번씩 타격을 입힌 횟수를 세기 위한 변수
	/// </summary>
	private int _chain;

	public System.Action<EvriViaUnit> onHit;
	/// <summary>
	/// Units struck during this flight. It blocks repeat hits in Multiple mode and, unless
	/// chainAcceptsDuplicate is set, repeat chain targets.
	/// </summary>
	HashSet<EvriViaUnit> _hitUnits = new HashSet<EvriViaUnit>();
	/// <summary>
	/// Called with target, chain index and chainAdditiveDamage on each arrival, or with (null, 0,
	/// 0) when a timed flight expires before arriving.
	/// </summary>
	public System.Action<EvriViaUnit, int, float> onArrival;

	public List<EvriViaUnit> targets = new List<EvriViaUnit>();

	void OnEnable()
	{
		if(_cachedTransform == null)
			_cachedTransform = gameObject.transform;
	}

    private void LateUpdate()
    {
		// A timed projectile keeps moving after it has arrived until its duration runs out.
		if(!_arrived || (duration > 0f && _currentTime < duration))
		{
			// A single-target projectile follows a moving target by refreshing toPos every frame.
			if(to != null && targetType == TargetType.Single && isGM)
			{
				this.toPos = to.hitPoint.position + to.hitPointOffset;
			}

			Mover();

			if(duration > 0f)
			{
				// Advances the timed projectile's clock once per frame.
				_currentTime += Time.deltaTime;

				if(_currentTime >= duration)
				{
					if(!_arrived)
					{
						_arrived = true;

						if(onArrival != null)
							onArrival(null, 0, 0f);
					}

					_HideOrDestroy();
				}
			}
		}
    }

	void OnDestroy()
	{
		// _unused is static, so destroying any instance empties the pool for every projectile.
		_unused.Clear();
	}

	void OnDrawGizmos()
	{
		Gizmos.color = new Color(1, 0, 0, 0.25f);
		Gizmos.DrawSphere(transform.position, targetRadius);
	}

	static Transform _parent = null;
	public static Transform parent
	{
		get
		{
			if (_parent == null)
			{
				// Created lazily; Unity's null check makes a new root if the previous one was
				// destroyed.
				_parent = new GameObject("_projectiles").transform;
			}
			return _parent;
		}
	}

	static Transform _burstParent = null;
	public static Transform burstParent
	{
		get
		{
			if(_burstParent == null)
			{
				_burstParent = new GameObject("burst").transform;
				_burstParent.parent = parent;
			}

			return _burstParent;
		}
	}

	/// <summary>
	/// Hidden projectiles pushed by _Hide and popped by Spawn.
	/// </summary>
	static Stack<EvriViaProjectile> _unused = new Stack<EvriViaProjectile>();
	/// <summary>
	/// Returns an inactive projectile with most fields set back to defaults; the caller configures
	/// it and must call Reset to activate it.
	/// </summary>
	public static EvriViaProjectile Spawn()
	{
		EvriViaProjectile p = null;

		if(_unused.Count > 0)
		{
			p = _unused.Pop();
		}
		else
		{
			var obj = new GameObject("projectile");
			p = obj.AddComponent<EvriViaProjectile>();
			obj.SetActive(false);

			p.transform.parent = parent;
		}

		p.from = null;
		p.to = null;

		p.fromPos = DEFAULT_POS;
		p.toPos = Vector3.zero;

		p.speed = 15.0f;
		p.rotationSpeed = 5.0f;
		p.targetRadius = 1.0f;

		p.targetType = TargetType.Single;

		p.duration = 0f;

		if(p.targets == null)
			p.targets = new List<EvriViaUnit>();
		p.targets.Clear();

		p.skillAttackInfo = new EvriViaUnit.SkillAttackInfo();

		p.onHit = null;
		p.onArrival = null;

		p.chainCount = 1;
		p.chainRange = 4f;
		p.chainAcceptsDuplicate = false;
		p.chainAdditiveDamage = 0f;

		p.airborneDuration = 0f;
		p.airborneHeight = 0f;
		p.airborneLength = 0f;
		p.airborneAnimation = false;

		p._chain = 0;

		p.buffId = 0;
		p.buffLevel = 1;

		p.isGM = true;

		return p;
	}

	/// <summary>
	/// 발제 위치와 '방향'과 속력, 지속 시간을 설정.
	/// </summary>
	/// <param name="newFromPos"></param>
	/// <param name="direction"></param>
	/// <param name="newSpeed"></param>
	/// <param name="newDuration"></param>
	public void SetDestination(Vector3 newFromPos, Vector3 direction, float newSpeed, float newDuration)
	{
		this.fromPos = newFromPos;

		// Each component of direction is multiplied by the matching component of the source's
		// forward vector, not rotated into it; e.g. (1,0,1) times forward (0,0,1) gives (0,0,1).
		Vector3 newDestination = direction;
		if(from != null)
		{
			var fromForward = from.cachedTransform.forward;
			newDestination.x *= fromForward.x;
			newDestination.y *= fromForward.y;
			newDestination.z *= fromForward.z;
		}

		// The endpoint lies at speed times duration along that vector: speed 10 for 0.5 s along
		// (0,0,1) puts toPos 5 units ahead.
		this.toPos = this.fromPos + newDestination * newSpeed * newDuration;
		this.speed = newSpeed;
		this.duration = newDuration;
	}

	public void Set(EvriViaUnit from, EvriViaUnit to, EvriViaUnit.ProjectileInfo info)
	{
		this.from = from;
		this.to = to;
		this.launchEffectPrefab = info.launchEffectPrefab;
		// Assigning through the property instantiates the shot effect as a child at once.
		this.shotEffectPrefab = info.shotEffectPrefab;
		this.burstEffectPrefab = info.burstEffectPrefab;
		this.speed = info.speed;
		this.rotationSpeed = info.rotationSpeed;
		this.chainCount = info.chainCount;
		this.chainRange = info.chainRange;
		this.chainAcceptsDuplicate = info.chainAcceptsDuplicate;
		this.chainAdditiveDamage = info.chainAdditiveDamage;
		this.airborneDuration = info.airborneDuration;
		this.airborneFlightTime = info.airborneFlightTime;
		this.airborneHeight = info.airborneHeight;
		this.airborneLength = info.airborneLength;
		this.airborneAnimation = info.airborneAnimation;
		this.shakeDuration = info.shakeDuration;
		this.shakeScale = info.shakeScale;

		this.buffId = info.buffId;
		this.buffLevel = info.buffLevel;
		this.isGM = info.isGM;
	}

	/// <summary>
	/// Call after configuration. Resolves fromPos and toPos from the units, seeds targets with to
	/// when the list is empty, faces toPos, activates the object and moves one step.
	/// </summary>
	public void Reset()
	{
		if(_shotEffect != null)
		{
			var ps = _shotEffect.GetComponentsInChildren<ParticleSystem>();
            for( int i = 0; i < ps.Length; ++i )
            {
                ps[i].Play();
            }
		}

		_arrived = false;

		_currentTime = 0f;

		if(from != null)
		{
			// 발제지점 설정.
			if(float.IsNaN(fromPos.x))
				fromPos = from.attackPoint.position;
		}
		else
		{
			if(float.IsNaN(fromPos.x))
				fromPos = new Vector3(0f, fromPos.y, fromPos.z);
		}

		if(to != null)
		{
			toPos = to.hitPoint.position + to.hitPointOffset;

			if(targets.Count == 0)
				targets.Add(to);
		}

		// Clears hits left from an earlier flight of a pooled instance.
		_hitUnits.Clear();

		_cachedTransform.position = fromPos;
		_cachedTransform.rotation = Quaternion.LookRotation(toPos - fromPos);

		if(launchEffectPrefab != null)
		{
			GameObject effect = Instantiate(launchEffectPrefab) as GameObject;
			effect.transform.parent = burstParent;
			effect.transform.position = fromPos;
			effect.transform.forward = (toPos - fromPos).normalized;
			effect.transform.localScale = Vector3.one;

			Destroy(effect, 3f);
		}

		gameObject.SetActive(true);
		Mover();
	}

	void OnArrival()
	{
		if(onArrival != null)
			onArrival(to, _chain, chainAdditiveDamage);

		// 공중으로 띄우기
		_Airborne();
		_Shake();

		if(skillAttackInfo.totalDamage != 0 && from != null && to != null && _hitUnits.Contains(to) == false)
		{
			from.SkillAttack(skillAttackInfo, to);
		}
		else if(buffId > 0 && to != null)
		{
			to.AddBuff(buffId, buffLevel, from, 1);
		}

		_BurstEffect(to, toPos);

		if(!NextChain())
		{
			_arrived = true;

			Arrival();
		}
	}

	void Mover()
	{
		Vector3 dir = Vector3.zero;

		dir = toPos - _cachedTransform.position;
		float length = dir.magnitude;

		// Moves only while more than 0.01 units away. Each frame advances by at most speed *
		// deltaTime, capped at the remaining length so it stops on toPos.
		if (length > 0.01f) // 이동은 발제 후 일정 거리까지 이동한다.
		{
			dir /= length;

			// Far from the target it snaps to face it; within one frame's step it turns gradually
			// at rotationSpeed.
			if(length > speed * Time.deltaTime)
				_cachedTransform.rotation = Quaternion.LookRotation(dir);
			else
				_cachedTransform.rotation = Quaternion.Lerp(_cachedTransform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * rotationSpeed);

			// The step follows the current facing, so while turning it may not point straight at
			// toPos.
			_cachedTransform.position += _cachedTransform.forward * Mathf.Min(length, speed * Time.deltaTime);
		}

		if(targetType == TargetType.Multiple)
		{
			for(int i = 0; i < targets.Count; i++)
			{
				EvriViaUnit arrivedTarget = targets[i];
				if(arrivedTarget == null)
					continue;

				// Null or destroyed entries in targets are skipped before the target is read.
				Vector3 destPos = arrivedTarget.hitPoint.position + arrivedTarget.hitPointOffset;

				Vector3 origin = _cachedTransform.position;
				// The hit test is horizontal only; both heights are zeroed before comparing with
				// targetRadius.
				destPos.y = origin.y = 0f;

				// Through _hitUnits, each target is struck at most once per flight, and only while
				// alive.
				if(arrivedTarget != null && _hitUnits.Contains(arrivedTarget) == false && arrivedTarget.isAlive && (origin - destPos).sqrMagnitude <= targetRadius * targetRadius)
				{
					//	임팩트 이펙트.
					_BurstEffect(arrivedTarget, destPos);

					// 소리효과.
					SoundEffect();

					// 스킬공격.
					if(skillAttackInfo.totalDamage != 0 && from != null )
					{
						from.SkillAttack(skillAttackInfo, arrivedTarget);
					}
					else if(buffId > 0 && to != null)
					{
						arrivedTarget.AddBuff(buffId, buffLevel, from, 1);
					}
					if(onHit != null)
					{
						onHit(arrivedTarget);
					}

					// 대상으로 한번 표적
					_hitUnits.Add(arrivedTarget);
				}
			}
		}

		// 도착지점에서 해당 반경 거리 이내에 있다면 처리.
		if (!_arrived)
		{
			// Unlike the flat Multiple-target test, arrival uses full 3D distance: with
			// targetRadius 1, a projectile 0.8 units from toPos has arrived.
			if((_cachedTransform.position - toPos).sqrMagnitude <= targetRadius * targetRadius)
			{
				// 도착 이벤트 처리.
				if(onArrival != null)
					onArrival(to, _chain, chainAdditiveDamage);

				// 공중으로 띄우기
				_Airborne();
				_Shake();

				// 스킬공격이면
				if(skillAttackInfo.totalDamage != 0 && from != null && _hitUnits.Contains(to) == false)
				{
					var info = skillAttackInfo;
					// Position-targeted skills centre their area on the impact point.
					if(info.target == EvriViaUnit.TargetAreaInfo.Target.Position)
						info.targetArea.position = toPos;

					// 단일 타겟 공격인 경우
					if(to != null && info.targetArea.area == EvriViaUnit.TargetAreaInfo.Area.Single)
					{
						from.SkillAttack(info, to);

						// A skill with no buff of its own still applies the projectile's buff to
						// the single target.
						if(info.buffId == 0 && buffId != 0)
							to.AddBuff(buffId, buffLevel, from, 1);
					}
					// 광역 공격
					else
					{
						from.SkillAttack(info);
					}
				}
				// 버프면
				else if(buffId != 0 && to != null)
				{
					to.AddBuff(buffId, buffLevel, from, 1);
				}
				

				// 임팩트 이펙트 재생.
				_BurstEffect(isGM ? to : null, toPos);

				// 물체가 도달하면 파괴
				if(!NextChain())
				{
					_arrived = true;

					Arrival();
				}
			}
		}


	}

	void _Airborne()
	{
		if(from != null)
		{
			if(airborneDuration > 0f)
			{
				// 스킬
				if(skillAttackInfo.totalDamage != 0 && skillAttackInfo.area != EvriViaUnit.TargetAreaInfo.Area.Single)
				{
					var skillInfo = skillAttackInfo;
					if(skillInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position)
						skillInfo.targetArea.position = toPos;

					var tempTargets = from.FindTargets(skillInfo.targetArea);

					foreach(var target in tempTargets)
					{
						Vector3 orthogonal = (target.cachedTransform.position - toPos).normalized;
						// y is zeroed after normalising, so a unit above or below toPos gets a
						// horizontal push shorter than airborneLength.
						orthogonal.y = 0;

						var toAirbornePos = target.cachedTransform.position + orthogonal * airborneLength;

						target.ccManager.Airborne(from, toAirbornePos, airborneHeight, airborneDuration, airborneFlightTime, airborneAnimation);
					}
				}
				// 일반
				else if(to != null)
				{
					Vector3 forward = _cachedTransform.forward;
					forward.y = 0f;

					var toAirbornePos = to.cachedTransform.position + forward * airborneLength;
					// 스킬로 변경이 불가능 하다.
					to.ccManager.Airborne(from, toAirbornePos, airborneHeight, airborneDuration, airborneFlightTime, airborneAnimation);
				}
			}
		}
	}

	void _Shake()
	{
		// A shake needs both values to be positive.
		if(shakeDuration > 0f && shakeScale > 0f)
			EvriViaController.sharedInstance.gameDirector.Shake(shakeDuration, shakeScale);
	}

	/// <summary>
	/// Counts the current hit and records to in _hitUnits. While _chain is below chainCount, it
	/// picks the living unit of to's party horizontally nearest to to. With chainCount 3, the third
	/// hit makes _chain 3 and the method returns false. It returns true only when a new target is
	/// set, and may leave to null.
	/// </summary>
	public bool NextChain()
	{
		bool result = false;

		_chain++;

		_hitUnits.Add(to);

		if((chainCount > 0 && _chain < chainCount) && to != null)
		{
			var candidates = EvriViaUnit.GetList(to.GetParty(false).type);
			EvriViaUnit nearestNewTo = null;
			float minDistance = float.MaxValue;

			foreach(var target in candidates)
			{
				// 타격 당하지 않은 대상
				if(target.isAlive && target != to)
				{
					if(chainAcceptsDuplicate || _hitUnits.Contains(target) == false)
					{
						Vector3 toPos = to.cachedTransform.position;
						Vector3 candidate = target.cachedTransform.position;

						toPos.y = candidate.y = 0;

						if((toPos - candidate).sqrMagnitude < minDistance)
						{
							minDistance = (toPos - candidate).sqrMagnitude;
							nearestNewTo = target;
						}
					}
				}
			}

			// The comparison uses squared distances: chainRange 4 rejects a candidate 5 units
			// away, since 25 > 16.
			if(chainRange > 0 && minDistance > chainRange * chainRange)
				nearestNewTo = null;

			to = nearestNewTo;

			if(to != null)
				result = true;
		}

		return result;
	}

	public void Arrival()
	{
		if(to != null && targetType == TargetType.Single)
		{
			SoundEffect();
		}

		// Timed projectiles are not ended here; LateUpdate hides or destroys them when their
		// duration runs out.
		if(duration < 0.0000001f)
		{
			_HideOrDestroy();
		}
	}

	/// <summary>
	/// A shot effect with an arrow component or any particle system counts as a tail. Its object
	/// returns to the pool after one second; without one, the object is destroyed and never pooled.
	/// </summary>
	void _HideOrDestroy()
	{
		bool hasTail = false;
		if(_shotEffect)
		{
			var arrow = _shotEffect.GetComponent<EvriViaProjectileArrowEffect>();

			if(arrow)
			{
				arrow.OnArrival();

				hasTail = true;
			}
			else
			{
				var ps = _shotEffect.GetComponentsInChildren<ParticleSystem>();
				hasTail = ps.Length > 0;

				// 트레일이 지워지지 않았다면...
				for (int i = 0; i < ps.Length; i++)
				{
					// Systems whose name contains "trail" keep playing so the trail can fade; all
					// others stop and stop rendering.
					if(ps[i].name.ToLower().Contains("trail") == false)
					{
						ps[i].Stop();

						var psr = ps[i].GetComponent<ParticleSystemRenderer>();
						if(psr != null)
							psr.enabled = false;
					}
				}

			}
		}

		if(hasTail)
		{
			// Invoked by method name, so renaming _Hide breaks this without a compile error.
			Invoke("_Hide", 1.0f);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void _Hide()
	{
		gameObject.SetActive(false);
		_unused.Push(this);
	}

	void _BurstEffect(EvriViaUnit unit, Vector3 defaultPos)
	{
		if(burstEffectPrefab != null)
		{
			Vector3 pos = defaultPos;
			// The burst position falls back from the unit's hitPoint, to a direct child named
			// "Effect", to the unit's own transform.
			if(unit != null)
			{
				var tr = unit.hitPoint;
				if(tr == null)
					tr = unit.cachedTransform.Find("Effect");
				if(tr == null)
					tr = unit.cachedTransform;
				pos = tr.position;
			}

			var go = Instantiate(burstEffectPrefab) as GameObject;
			go.transform.parent = burstParent;
			go.transform.position = pos;
			// Burst effects remove themselves after two seconds.
			Destroy(go, 2f);
		}
	}

	void SoundEffect()
	{
		sfxList.Clear();

		if (sfxList.Count > 0)
		{
			int i = UnityEngine.Random.Range(0, sfxList.Count);
			SoundManager.PlaySFX(sfxList[i]);
		}
	}
}
