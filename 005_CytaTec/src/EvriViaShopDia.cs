using UnityEngine;

/// <summary>
/// Diamond shop tab with no behaviour beyond the EvriViaUI base.
/// </summary>
public class EvriViaShopDia : EvriViaUI
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
