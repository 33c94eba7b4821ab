using CytaTec;
using UnityEngine;

/// <summary>
/// Second battle mode, declared with no behaviour beyond EvriViaMode.
/// </summary>
public class EvriViaModePVP : EvriViaMode
{
	public EvriViaModePVP()
	{
	}
}
