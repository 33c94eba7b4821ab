/*
 * Plays per-enemy voices and camera shakes from the Global.sfxTriggerData table, keyed by the
 * unit's model name with any "(Clone)" suffix removed. Start finds the sibling EvriViaUnit and,
 * only when the name has an entry, subscribes to the animator's onStartPlay and the unit's onHit.
 * Each clip start schedules one delayed voice per SfxInfo entry. A hit cancels pending voices and
 * starts the shake list of the entry matching the current clip.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EvriViaEnemySFXManager : MonoBehaviour
{
	private EvriViaUnitSFX _unitSFX;
	private EvriViaUnit _unit = null;

	/// <summary>
	/// Running shake coroutines, stopped and cleared before each new set so shakes from successive
	/// hits replace rather than stack.
	/// </summary>
	private List<Coroutine> listShakeRoutine = new List<Coroutine>();
	private List<Coroutine> listSfxRoutine = new List<Coroutine>();

	/// <summary>
	/// Table key, left empty when the unit has no entry; in that case no handlers are subscribed.
	/// </summary>
	private string id = string.Empty;

	public void StopCoroutineAll()
	{
		StopCoroutineShake();
		StopCoroutineSfx();
	}

	public void StopCoroutineShake()
	{
		for (int i = 0; i < listShakeRoutine.Count; i++)
		{
			StopCoroutine(listShakeRoutine[i]);
		}
		listShakeRoutine.Clear();
	}

	public void StopCoroutineSfx()
	{
		for (int i = 0; i < listSfxRoutine.Count; i++)
		{
			StopCoroutine(listSfxRoutine[i]);
		}
		listSfxRoutine.Clear();
	}

	public void Start()
	{
		var unit = transform.GetComponent<EvriViaUnit>();
		if (unit == null)
		{
			return;
		}

		var name = unit.model.name;
		// Unity names instantiated copies like "Orc(Clone)", so this trims to "Orc" to share the
		// prefab's entry.
		var index = name.IndexOf("(Clone)");

		if (index != -1)
		{
			name = name.Remove(index);
		}

		if (Global.sfxTriggerData.ContainsKey(name))
		{
			id = name;
			_unit = unit;
			_unit.animator.onStartPlay += _OnStartPlaySfx;
			_unit.onHit += delegate ()
			{
				var enemySfxTrigger = Global.sfxTriggerData[id];

				SoundManager.PlaySFX("SR_Eff5_ShoulderTackle");

				for (int i = 0; i < enemySfxTrigger.listSfxInfo.Count; i++)
				{
					// Only the first entry whose clipName equals the playing clip supplies shakes;
					// the break ends the search.
					if (enemySfxTrigger.listSfxInfo[i].clipName.Equals(_unit.animator.currentClip.name))
					{
						StopCoroutineSfx();

						_OnStartPlayShake(enemySfxTrigger.listSfxInfo[i].listShake);
						break;
					}
				}
			};
		}
	
	}

	private void _OnStartPlayShake(List<EvriViaSfx.Shake> list)
	{
		StopCoroutineShake();

		for (int i = 0; i < list.Count; i++)
		{
			listShakeRoutine.Add(StartCoroutine(_PlayShake(list[i])));
		}
	}

	private IEnumerator _PlayShake(EvriViaSfx.Shake shake)
	{
		yield return new WaitForSeconds(shake.delay);
		EvriViaController.sharedInstance.gameDirector.Shake(shake.duration, shake.scale);
	}

	private void _OnStartPlaySfx(string clipName)
	{
		var sfxTrigger = Global.sfxTriggerData[id];
		var listSfxInfo = sfxTrigger.listSfxInfo;

		for (int i = 0; i < listSfxInfo.Count; i++)
		{
			// Every entry is scheduled whatever its clipName; _PlaySFX filters by clip only after
			// the delay.
			listSfxRoutine.Add(StartCoroutine(_PlaySFX(listSfxInfo[i])));
		}
	}

	private IEnumerator _PlaySFX(EvriViaSfx.SfxInfo sfxData)
	{
		yield return new WaitForSeconds(sfxData.delay);

		// Checked after the wait, so a voice is skipped if the animator has moved to another clip
		// in the meantime.
		if (_unit != null && _unit.animator.currentClip.name.Equals(sfxData.clipName))
		{
			GlobalFunc.PlayVoice(sfxData.sfxName);
		}
	}
}
