/*
 * Repeatedly adds offset to the main texture offset of its own or a child renderer, waiting speed
 * seconds between steps, for as long as the object is alive.
 */
using System.Collections;

using UnityEngine;

public class EvriViaEffectTextureAnimation : MonoBehaviour {

	public Vector2 offset = Vector2.zero;
	public float speed = 0f;
	
	private Renderer _renderer;

	void Start () {
		_renderer = GetComponent<Renderer>();
		
		if( null == _renderer ) {
			_renderer = GetComponentInChildren<Renderer>();
		}
		
		if(null != _renderer)
		{
			StartCoroutine(Repeat());
		}
	}
	
	IEnumerator Repeat()
	{
		while (true)
		{
			// Reading material gives this renderer its own copy, so other objects using the
			// material are not shifted.
			_renderer.material.mainTextureOffset += offset;
			yield return new WaitForSeconds(speed);
		}
	}
}
