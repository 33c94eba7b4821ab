/*
 * Each press of the Up Arrow key spawns and activates a new copy of the Heal object.
 */
using UnityEngine;

public class TestSpwanObj : MonoBehaviour {

	public GameObject Heal;
	GameObject GO;
	
	void Update () {
		if(Input.GetKeyDown(KeyCode.UpArrow)){
			GO = Object.Instantiate(Heal) as GameObject;
			GO.SetActive(true);
		}
	}
}
