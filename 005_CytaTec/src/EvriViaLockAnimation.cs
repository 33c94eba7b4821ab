/*
 * Plays a looping idle animation and an occasional "event" clip. The idle starts at a random
 * offset, then every 10 to 39 seconds the event clip plays once before idle resumes.
 */
using UnityEngine;
using System.Collections;

public class EvriViaLockAnimation : MonoBehaviour
{
	private void Start()
	{
		gameObject.GetComponent<Animation>().Play("idle_01");
		
		gameObject.GetComponent<Animation>()["idle_01"].time = Random.Range(0f, gameObject.GetComponent<Animation>()["event"].length * 100) / 100;

		StartCoroutine(AniCoroutine());
	}
	
	private IEnumerator AniCoroutine()
	{
		while(true)
		{
			// The integer overload excludes 40, so the wait is 10 to 39 whole seconds.
			int random = Random.Range(10, 40);

			yield return new WaitForSeconds(random);

			float aniLength = gameObject.GetComponent<Animation>()["event"].length;

			gameObject.GetComponent<Animation>().Play("event");

			yield return new WaitForSeconds(aniLength);

			gameObject.GetComponent<Animation>().Play("idle_01");
		}
	}
}
