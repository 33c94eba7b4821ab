using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Falling rock made by TriggerAction.CreateRockslide. It waits startDelay, falls from height onto
/// its position in fallingTime, hits the attack's party within the attack area's radius (skill
/// damage, burst buff, knockback, shake) and lies there for waitingTime before it goes.
/// </summary>
public class EvriViaRockslide : MonoBehaviour {
	private EvriViaUnit _owner;
	private EvriViaUnit.SkillAttackInfo _attackInfo;
	private float _height;
	private float _startDelay;
	private float _fallingTime;
	private float _waitingTime;
	private string _explosionEffect;
	private int _buffId;
	private int _buffLevel;

	private float _knockBackDuration;
	private float _knockBackFlightTime;
	private float _knockBackDistance;
	private float _knockBackHeight;
	private bool _knockBackLayBack;

	private float _shakeDuration;
	private float _shakeScale;

	public void Set(EvriViaUnit owner, EvriViaUnit.SkillAttackInfo attackInfo, float height, float startDelay, float fallingTime, float waitingTime, string explosionEffect, int buffId, int buffLevel) {
		_owner = owner;
		_attackInfo = attackInfo;
		_height = height;
		_startDelay = startDelay;
		_fallingTime = fallingTime;
		_waitingTime = waitingTime;
		_explosionEffect = explosionEffect;
		_buffId = buffId;
		_buffLevel = buffLevel;

		StartCoroutine(_Fall());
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

	private IEnumerator _Fall() {
		Vector3 ground = transform.position;
		transform.position = ground + Vector3.up * _height;

		yield return new WaitForSeconds(_startDelay);

		for (float t = 0f; t < _fallingTime; t += Time.deltaTime) {
			transform.position = ground + Vector3.up * (_height * (1f - t / _fallingTime));
			yield return null;
		}
		transform.position = ground;

		Hit(_owner, _attackInfo, ground, _attackInfo.targetArea.sizeValue1, _explosionEffect, null, _buffId, _buffLevel,
			_knockBackDuration, _knockBackFlightTime, _knockBackDistance, _knockBackHeight, _knockBackLayBack, _shakeDuration, _shakeScale);

		yield return new WaitForSeconds(_waitingTime);

		Destroy(gameObject);
	}

	/// <summary>
	/// The blast shared with EvriViaLandmine: every living unit of the attack's party (the owner's
	/// own for Ally, the opposing one for Enemy) within radius of center on the xz plane is hit.
	/// Returns the units hit.
	/// </summary>
	public static List<EvriViaUnit> Hit(EvriViaUnit owner, EvriViaUnit.SkillAttackInfo attackInfo, Vector3 center, float radius, string explosionEffect, string hitEffect, int buffId, int buffLevel,
		float knockBackDuration, float knockBackFlightTime, float knockBackDistance, float knockBackHeight, bool knockBackLayBack, float shakeDuration, float shakeScale) {
		List<EvriViaUnit> hits = new List<EvriViaUnit>();

		if (!string.IsNullOrEmpty(explosionEffect)) {
			GameObject prefab = EvriViaResourceManager.Load<GameObject>(explosionEffect);
			if (prefab != null) {
				GameObject effect = Instantiate(prefab, center, Quaternion.identity) as GameObject;
				Destroy(effect, 3f);
			}
		}

		if (shakeDuration > 0f) {
			EvriViaController.sharedInstance.gameDirector.Shake(shakeDuration, shakeScale);
		}

		if (owner == null) {
			return hits;
		}

		foreach (EvriViaUnit u in GetPartyUnits(owner, attackInfo.targetArea.party)) {
			Vector3 delta = u.cachedTransform.position - center;
			if (u.isAlive && new Vector2(delta.x, delta.z).sqrMagnitude <= radius * radius) {
				hits.Add(u);
			}
		}

		foreach (EvriViaUnit u in hits) {
			u.SkillDamage(owner, attackInfo);
			if (buffId != 0) {
				u.AddBuff(buffId, buffLevel, owner, 1);
			}
			if (knockBackDuration > 0f) {
				u.ccManager.Knockback(owner, center, knockBackDistance, knockBackHeight, knockBackDuration, knockBackFlightTime, knockBackLayBack);
			}
			if (!string.IsNullOrEmpty(hitEffect)) {
				u.ShowInstantEffect(hitEffect, 1f, 1f, "Effect");
			}
		}

		return hits;
	}

	/// <summary>
	/// A copy of the members of the owner's party (Ally) or of the party facing it (Enemy).
	/// </summary>
	public static List<EvriViaUnit> GetPartyUnits(EvriViaUnit owner, EvriViaUnit.TargetAreaInfo.Party party) {
		EvriViaPlayManager playManager = EvriViaController.sharedInstance.playManager;
		bool mine = owner.IsMyParty() == (party == EvriViaUnit.TargetAreaInfo.Party.Ally);
		return new List<EvriViaUnit>((mine ? playManager.myParty : playManager.otherParty).members);
	}
}
