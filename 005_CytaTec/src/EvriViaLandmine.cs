using System.Collections;
using UnityEngine;

/// <summary>
/// Mine made by TriggerAction.CreateLandmine. It arms after startDelay and stays armed for life
/// seconds; the first living unit of the attack's party within radius sets it off, and explosionDelay
/// later it blasts everything of that party within radius (skill damage, hit effect, burst buff,
/// knockback, shake). A mine nobody steps on goes without exploding.
/// </summary>
public class EvriViaLandmine : MonoBehaviour {
	private EvriViaUnit _owner;
	private EvriViaUnit.SkillAttackInfo _attackInfo;
	private float _radius;
	private float _startDelay;
	private float _life;
	private float _explosionDelay;
	private string _explosionEffect;
	private string _hitEffect;
	private int _buffId;
	private int _buffLevel;

	private float _knockBackDuration;
	private float _knockBackFlightTime;
	private float _knockBackDistance;
	private float _knockBackHeight;
	private bool _knockBackLayBack;

	private float _shakeDuration;
	private float _shakeScale;

	public void Set(EvriViaUnit owner, EvriViaUnit.SkillAttackInfo attackInfo, float radius, float startDelay, float life, float explosionDelay, string explosionEffect, string hitEffect, int buffId, int buffLevel) {
		_owner = owner;
		_attackInfo = attackInfo;
		_radius = radius;
		_startDelay = startDelay;
		_life = life;
		_explosionDelay = explosionDelay;
		_explosionEffect = explosionEffect;
		_hitEffect = hitEffect;
		_buffId = buffId;
		_buffLevel = buffLevel;

		StartCoroutine(_Arm());
	}

	public void SetKnockBack(float duration, float flightTime, float distance, float height, bool layBack) {
		_knockBackDuration = duration;
		_knockBackFlightTime = flightTime;
		_knockBackDistance = distance;
		_knockBackHeight = height;
		_knockBackLayBack = layBack;
	}

	public void SetShake(float duration, float scale) {
		_shakeDuration = duration;
		_shakeScale = scale;
	}

	private IEnumerator _Arm() {
		yield return new WaitForSeconds(_startDelay);

		for (float t = 0f; t < _life; t += Time.deltaTime) {
			if (_owner != null && _IsStepped()) {
				yield return new WaitForSeconds(_explosionDelay);

				EvriViaRockslide.Hit(_owner, _attackInfo, transform.position, _radius, _explosionEffect, _hitEffect, _buffId, _buffLevel,
					_knockBackDuration, _knockBackFlightTime, _knockBackDistance, _knockBackHeight, _knockBackLayBack, _shakeDuration, _shakeScale);
				break;
			}
			yield return null;
		}

		Destroy(gameObject);
	}

	private bool _IsStepped() {
		foreach (EvriViaUnit u in EvriViaRockslide.GetPartyUnits(_owner, _attackInfo.targetArea.party)) {
			Vector3 delta = u.cachedTransform.position - transform.position;
			if (u.isAlive && new Vector2(delta.x, delta.z).sqrMagnitude <= _radius * _radius) {
				return true;
			}
		}
		return false;
	}
}
