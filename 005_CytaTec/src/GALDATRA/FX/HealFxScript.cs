/*
 * Sends the HealFx object from this object's position toward target, steering it gradually and
 * moving it forward at speed. When it arrives, it stops its particle emission and deactivates this
 * object. Activate reparents and reactivates HealFx and adds a child used only to compute the
 * look-at rotation. Update turns and moves HealFx each frame and starts EndHeal once it is near
 * the target.
 */
using UnityEngine;
using System.Collections;

namespace GALDATRA.FX{

public class HealFxScript : MonoBehaviour {

	public Transform target;
	public GameObject HealFx;
	public float speed;
	GameObject lookAtTemp;
	float spendTime;
	float dist;
	public float lookAtAccel = 1f;
	
	void OnEnable(){
		Activate();
	}
	
	public void  Activate(Transform tgt = null){
		if(tgt != null) target = tgt;
		
		HealFx.transform.parent = transform;
		HealFx.transform.localPosition = Vector3.zero;
	
		HealFx.SetActive(true);
		
		lookAtTemp = new GameObject("LookAt");
		lookAtTemp.transform.parent = HealFx.transform;
		lookAtTemp.transform.localPosition = Vector3.zero;
		
		spendTime = 0f;
	}
	
	void Update(){
		if(HealFx == null) return;
		
		lookAtTemp.transform.LookAt(target);
		// spendTime grows by lookAtAccel per second, so with lookAtAccel 1 the rotation reaches
		// the target direction after about one second.
		HealFx.transform.rotation = Quaternion.Lerp(HealFx.transform.rotation,
													lookAtTemp.transform.rotation,
													spendTime);
		HealFx.transform.Translate( 0f, 0, speed * Time.deltaTime);
		
		spendTime += Time.deltaTime * lookAtAccel;
		
		dist = (HealFx.transform.position - target.position).sqrMagnitude;
		
		if(dist < 0.1f){
			StartCoroutine(EndHeal());
		}
		
	}

	
	IEnumerator EndHeal(){
		ParticleSystem.EmissionModule parEm00 = HealFx.transform.GetChild(0).GetComponent<ParticleSystem>().emission;
		ParticleSystem.MinMaxCurve parRate00 = parEm00.rate;
		float Mi = 0f;
		parRate00.constantMin = Mi;
		parRate00.constantMax = Mi;
		parEm00.rate = parRate00;
		
		ParticleSystem.EmissionModule parEm01 = HealFx.transform.GetChild(1).GetComponent<ParticleSystem>().emission;
		ParticleSystem.MinMaxCurve parRate01 = parEm01.rate;
		 Mi = 0f;
		parRate01.constantMin = Mi;
		parRate01.constantMax = Mi;
		parEm01.rate = parRate01;

		yield return new WaitForSeconds(1f);
		gameObject.SetActive(false);
	}
}
}
