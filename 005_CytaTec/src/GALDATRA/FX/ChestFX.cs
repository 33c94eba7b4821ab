/*
 * Hides a set of parent objects for a delay, then fades the _TintColor of each child renderer from
 * startColor back to that child's own starting tint. OnStart records every child's original tint
 * and sets it to black. DelayUpdate hides the parents for delayTime seconds, reactivates them and
 * adds Update01 to the per-frame delegate. Update01 lerps the colours until its progress reaches
 * 1, then removes itself.
 */
using UnityEngine;
using System.Collections;

namespace GALDATRA.FX{

public class ChestFx : MonoBehaviour {
	
	[System.Serializable]
	public struct ShaderCon{
		public int cCount;
		public System.Collections.Generic.List<Renderer> oRenderer;
		public System.Collections.Generic.List<Color> defaultColor;
	}
	
	public Transform[] controlObject;
	ShaderCon[] cShader;
	int cObjCnt;
	public Color startColor;
	public float colorChageSpeed;
	float spendTime;
	public int delayTime;
	
	UpdateDel updateDel;
	
	delegate void UpdateDel();
	
	bool isShow;

	void Start(){
		
		OnStart();
		// An empty handler keeps updateDel callable, so Update can run before DelayUpdate adds
		// Update01.
		updateDel += delegate(){};
		
		StartCoroutine(DelayUpdate());
	}
	
	void OnStart(){
		
		cObjCnt = controlObject.Length;
		
		
		cShader = new ShaderCon[cObjCnt];
		
		
		for(int i = 0; i < cObjCnt; i++){
			Transform tempParent = controlObject[i];
			int tempChildCnt = tempParent.childCount;
			cShader[i].oRenderer = new System.Collections.Generic.List<Renderer>();
			cShader[i].defaultColor = new System.Collections.Generic.List<Color>();
			
			cShader[i].cCount = tempChildCnt;
			for(int j =0; j < tempChildCnt; j++){
				// Each child is expected to carry a Renderer; its tint is stored before being set
				// to black.
				Renderer tempChildr = tempParent.GetChild(j).GetComponent<Renderer>();
				cShader[i].oRenderer.Add(tempChildr);
				cShader[i].defaultColor.Add(tempChildr.material.GetColor("_TintColor"));
				cShader[i].oRenderer[j].material.SetColor("_TintColor",Color.black);
			}
		}
		
	}

	
	void Update () {
		updateDel();
	}

	
	IEnumerator DelayUpdate(){
		isShow = false;
		for(int i = 0; i < cObjCnt; i++){
			controlObject[i].gameObject.SetActive(false);
		}

		yield return new WaitForSeconds(delayTime);
		for(int i = 0; i < cObjCnt; i++){
			controlObject[i].gameObject.SetActive(true);
		}

		isShow = true;
		updateDel += Update01;
	}
	

	void Update01(){
		if(!isShow) return;
		
		for(int i = 0; i < cObjCnt; i++){
			for(int j = 0; j < cShader[i].cCount; j++){
				Color tempColor = Color.Lerp(startColor, cShader[i].defaultColor[j],spendTime);
				cShader[i].oRenderer[j].material.SetColor("_TintColor",tempColor);
			}
		}
		
		if(spendTime >= 1f){
			updateDel -= Update01;
			updateDel += delegate(){};
		}else{
			// With colorChageSpeed 0.5 the fade takes about 2 s, and the final pass at spendTime
			// >= 1 lands exactly on the stored tint.
			spendTime += Time.deltaTime * colorChageSpeed;
		}
	}
	
}
}
