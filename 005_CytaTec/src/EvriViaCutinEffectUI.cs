/*
 * Holds a cut-in effect's particle system, hero-image texture and skill-name label. Init records
 * this GameObject and fills any reference left unset by searching the children; the hero image is
 * found by its child path.
 */
using UnityEngine;


public class EvriViaCutinEffectUI : MonoBehaviour
{
	public ParticleSystem ps;
	public UITexture heroImageTex;
	public UILabel skillNameLabel;

	public GameObject go;


	public void Init()
	{
		go = this.gameObject;
		if( ps == null )
		{
			ps = GetComponentInChildren<ParticleSystem>();
		}

		if( heroImageTex == null )
		{
			Transform _tf = transform.Find( "Texture_HeroImage" );
			if( _tf != null )
			{
				heroImageTex = _tf.GetComponent<UITexture>();
			}
		}

		if( skillNameLabel == null )
		{
			skillNameLabel = GetComponentInChildren<UILabel>();
		}
	}
}
