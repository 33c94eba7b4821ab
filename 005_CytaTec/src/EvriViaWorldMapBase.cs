/*
 * Shared references each world map view needs: camera, camera root, stage parent, leader unit.
 */
using UnityEngine;

public class EvriViaWorldMapBase : MonoBehaviour
{
    public Camera mainCamera;
    public Transform camRoot;
	public Transform normalStageParent;

	public GameObject leaderUnitGO
	{
		get;
		set;
	}
}
