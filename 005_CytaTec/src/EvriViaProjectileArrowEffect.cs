/*
 * On arrival, hides the arrow object and parents the trail under this effect so the trail stays
 * visible.
 */
using UnityEngine;


public class EvriViaProjectileArrowEffect : MonoBehaviour
{
	public GameObject arrow;
	public GameObject trail;

	public void OnArrival()
	{
		if(trail != null)
		{
			if(trail.transform.parent != this)
			{
				trail.transform.parent = transform;
			}
		}

		if(arrow != null)
		{
			arrow.SetActive(false);
		}

	}
}
