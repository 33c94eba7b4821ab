/*
 * Hides every child on enable, then activates them one at a time as elapsed time passes each entry
 * in objShowTime. Once every child is shown and the current threshold is passed again, it
 * deactivates its own object.
 */
using UnityEngine;

namespace GALDATRA.FX{
public class FxShowTimeController : MonoBehaviour {

	public GameObject [] childObjs;
	int cLength;
	public float[] objShowTime;

	int nextTimeNum;
	float spendTime;
	float nextTime;
	
	void OnEnable () {
		cLength = childObjs.Length;
		
		for(int i = 0 ; i < childObjs.Length; i++){
			childObjs[i].SetActive(false);
		}
		
		nextTimeNum = 0;
		spendTime = 0f;
		// objShowTime needs at least one entry, read here as the first threshold.
		nextTime = objShowTime[nextTimeNum];
	}
	
	// Update is called once per frame
	void Update () {
		if(nextTime <= spendTime ){
			if(nextTimeNum < cLength ) childObjs[nextTimeNum].SetActive(true);
			else {
				this.gameObject.SetActive(false);
				return;
			}
			Debug.Log("nextTimeNum :: " + nextTimeNum);

			nextTimeNum++;
			if(nextTimeNum < objShowTime.Length) nextTime = objShowTime[nextTimeNum];
		}
		
		spendTime += Time.deltaTime;
	}
}
}
