/*
 * Flashes a unit's materials when it takes positive damage. Over `duration` seconds it drives the
 * shader value `_Hit_Value` and tints `_Diffuse_Color` toward `effectColor`. `Refresh` binds to
 * the EvriViaUnit on the same object and subscribes to `onDamage`. It then gives each renderer its
 * own material instances, recording the shared originals as the tint base. `Update` evaluates the
 * flash curve while animating, and `Cleanup` unsubscribes and restores the recorded materials.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaUnitDamageEffect : MonoBehaviour 
{
	public const float HIT_VALUE_MIN = 1;
	public const float HIT_VALUE_MAX = 3;

	[Range(0.1f, 5)]
	public float duration = 0.5f;
	public Color effectColor = Color.white;
	
	/// <summary>
	/// Diffuse texture per material name; the first material seen with a given name wins.
	/// </summary>
	private Dictionary<string, Texture> _defaultTextures = new Dictionary<string, Texture>();

    private EvriViaUnit _unit;
    private Renderer[] _renderers;
    /// <summary>
    /// Flat list of original materials in renderer-then-slot order; `_Set` and `Cleanup` walk the
    /// renderers in the same order with a running index to match them.
    /// </summary>
    private Material[] _originalMaterials;

    private float _currentTime;
    private bool _animate;
    
    public static Texture unitFreezing = null;

    public void Start()
	{
        if (_unit == null)
        {
            Refresh();
        }
    }

	public void Update()
    {
        if (_animate)
        {
            float value = 0;

            // For the first sixth a sine rises to 1 at duration / 6, then a Gaussian decays. At t
            // = duration the exponent is (5/6 × 1.2)² × 6 = 6, so the value is about 0.0025.
            if (_currentTime < duration * 0.1666f)
            {
                value = Mathf.Sin(Mathf.PI * 3.0f * _currentTime / duration);
            }
            else if (_currentTime < duration)
            {
                value = Mathf.Exp(-Mathf.Pow(((_currentTime - 0.16666f * duration) / duration) * 1.2f, 2) * 6);
            }
            else
            {
                value = 0;
            }

            // Maps the curve from 0..1 to a hit value of 1..3.
            float m = Mathf.Lerp(HIT_VALUE_MIN, HIT_VALUE_MAX, value);

			_Set(m);

            // The last frame applies the value for t ≥ duration (0, so the minimum) and then
            // stops.
            if (_currentTime >= duration)
            {
                _animate = false;
            }
            else
            {
                _currentTime += Time.deltaTime;
            }
        }
    }

    public void OnDestroy()
    {
        Cleanup();
    }

    public void Refresh()
    {
		EvriViaUnit unit = base.GetComponent<EvriViaUnit> ();
		
		// Rebinds only when the unit component differs, so repeated calls leave existing instances
		// alone.
		if(unit != _unit)
		{
			Cleanup ();

	        _unit = base.GetComponent<EvriViaUnit>();

	        if (_unit != null)
			{
				_unit.onDamage += OnDamage;

	            _renderers = base.GetComponentsInChildren<Renderer>();
	            
	            List<Material> list = new List<Material>();

	            for (int i = 0; i < _renderers.Length; i++)
	            {
	                list.AddRange(_renderers[i].sharedMaterials);

	                // The shared materials were recorded just above; reading `materials` creates
	                // per-renderer copies that this effect can modify.
	                Material[] instances = _renderers[i].materials;
					_renderers[i].materials = instances;
					
					if(_defaultTextures == null)
					{
						_defaultTextures = new Dictionary<string, Texture>();
					}
					
					foreach(Material material in instances)
					{
						if(!_defaultTextures.ContainsKey(material.name))
						{
							if(material.HasProperty("_Diffuse"))
							{
		                   		_defaultTextures.Add(material.name, material.GetTexture("_Diffuse"));
							}
						}
					}
	            }

	            _originalMaterials = list.ToArray();
	        }

	        _Set(HIT_VALUE_MIN);
		}
    }

    public void Clear()
    {
        _animate = false;
        _currentTime = 0.0f;
        _Set(HIT_VALUE_MIN);
    }

    /// <summary>
    /// Unsubscribes, destroys the renderers' current materials and puts the originals back by the
    /// same running index.
    /// </summary>
    public void Cleanup()
    {
        if(_unit != null)
        {
			_unit.onDamage -= OnDamage;
        }
        
        if(_renderers != null)
        {
            int index = 0;

            for(int i = 0; i < _renderers.Length; ++i)
            {
                Renderer renderer = _renderers[i];

                if(renderer != null)
                {
                    Material[] sharedMaterials = renderer.sharedMaterials;
                    for(int j = 0; j < sharedMaterials.Length; ++j)
                    {
                        Material material = sharedMaterials[j];

                        if(material != null)
                        {
							Destroy(material);
                        }

						sharedMaterials[j] = _originalMaterials[index++];
                    }

                    renderer.sharedMaterials = sharedMaterials;
                }
            }

            _renderers = null;
            _originalMaterials = null;
        }
    }
    
    public void SetDefalut()
    {
		ChangeTexture ();
    }

	public void SetFrozen()
	{
		ChangeTexture (unitFreezing);
	}
    
    public void ChangeTexture(Texture texture = null)
    {
    }

	public void OnDamage(EvriViaUnit from, CytaTec.DamageInfo damage)
	{
		// Only positive damage starts the flash, and a new hit restarts it from zero.
		if(damage.damage > 0)
		{
	        _animate = true;
	        _currentTime = 0;
		}
	}

	private void _Set(float hitValue)
	{
		int index = 0;

		for(int j = 0; j < _renderers.Length; ++j)
		{
            Renderer renderer = _renderers[j];

            if(renderer != null)
            {
                Material[] materials = _renderers[j].sharedMaterials;

                for(int i = 0; i < materials.Length; ++i)
                {
                    Material material = materials[i];
                    Material orgMaterial = _originalMaterials != null && _originalMaterials.Length > index ? _originalMaterials[index] : null;
                    index++;

                    if(material.HasProperty("_Hit_Value"))
                    {
                        material.SetFloat("_Hit_Value", hitValue);
                    }

                    if(orgMaterial != null && material.HasProperty("_Diffuse_Color") && orgMaterial.HasProperty("_Diffuse_Color"))
                    {
                        // The tint fraction is (hitValue − 1) × 0.5: a hit value of 1 keeps the
                        // original color, 2 blends halfway and 3 gives `effectColor`.
                        material.SetColor("_Diffuse_Color", Color.Lerp(orgMaterial.GetColor("_Diffuse_Color"), effectColor, (hitValue - HIT_VALUE_MIN) * 0.5f));
                    }
                }
            }
        }
    }
}
