/*
 * On start, calls Init(true) on the EvriViaUIManager singleton.
 */
using UnityEngine;

public class CameraAnimTest : MonoBehaviour
{
	void Start()
	{
		EvriViaUIManager.Inst.Init(true);
	}
}
