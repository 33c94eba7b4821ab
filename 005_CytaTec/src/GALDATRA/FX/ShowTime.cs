/*
 * Drives the colour, alpha or Y scale of a set of renderers along two curves over lifeTime
 * seconds, then deactivates its object and restores the recorded colours. Activation captures each
 * renderer's scale and the starting colour of every named property, then adds the enabled handlers
 * to deleUpdate. Update evaluates both curves at normalized time and invokes that delegate.
 * Colours are written to sharedMaterial, so every renderer using the same material sees the
 * change.
 */
using UnityEngine;

namespace GALDATRA.FX{
public class ShowTime : MonoBehaviour {

	public AnimationCurve aCurve;
	public AnimationCurve sCurve;
	public Renderer[] rend;
	public string[] propertyName;
	public float lifeTime;

	int rendCnt;
	int propertyCnt;
	float cVal;
	float sVal;
	float spendTime;
	System.Collections.Generic.List<Color> clrList = new System.Collections.Generic.List<Color>();
	System.Collections.Generic.List<Vector3> scaleList = new System.Collections.Generic.List<Vector3>();
	public bool isChangeColor;
	public bool isChangeAlpha;
	public bool isScale;
	Dele deleUpdate;
	Dele deleDisable;
	
	void OnEnable(){
		Activation();
	}
	
	void Activation(){
		rendCnt = rend.Length;
		propertyCnt = propertyName.Length;
		spendTime = 0f;
		
		for(int i = 0; i < rendCnt; i++){
			scaleList.Add(rend[i].transform.localScale);
			for(int j = 0; j < propertyCnt; j++){
				clrList.Add(rend[i].sharedMaterial.GetColor(propertyName[j]));
			}
		}

		if(isChangeColor) deleUpdate += ChangeColorU;
		if(isChangeAlpha) deleUpdate += ChangeAlphaU;
		if(isScale) deleUpdate += ChangeScaleU;
		//디졀이블로 재설정해주는 작업.
		deleDisable += DeleDisable;
		
		
		cVal = aCurve.Evaluate(spendTime);
		sVal = sCurve.Evaluate(spendTime);
		deleUpdate();
	}
	
	void Update () {
		cVal = aCurve.Evaluate(spendTime);
		sVal = sCurve.Evaluate(spendTime);
		deleUpdate();
		
		if(spendTime >= 1f) gameObject.SetActive(false);
		
		// Dividing by lifeTime normalizes time: with lifeTime 2, spendTime reaches 1 after 2 s.
		spendTime += Time.deltaTime / lifeTime;
	}

	void ChangeColorU(){
		for(int i = 0; i < rendCnt; i++){
			for(int j = 0; j < propertyCnt; j++){
				// clrList is a flat list ordered renderer by renderer: with 3 properties, property
				// 2 of renderer 1 sits at 1*3+2 = 5.
				Color tempClr = clrList [i * propertyCnt + j] * cVal;
				rend[i].sharedMaterial.SetColor(propertyName[j],tempClr);
			}
			
		}
	}

	void ChangeAlphaU(){
		for(int i = 0; i < rendCnt; i++){
			for(int j = 0; j < propertyCnt; j++){
				Color tempClr = clrList [i * propertyCnt + j] ;
				rend[i].sharedMaterial.SetColor(propertyName[j], new Color(tempClr.r, tempClr.g, tempClr.b, cVal ));
			}
			
		}
	}

	void ChangeScaleU(){
		for(int i = 0; i < rendCnt; i++){
			
			rend[i].transform.localScale = new Vector3(scaleList[i].x, scaleList[i].y * sVal, scaleList[i].z);
		}
	}
	
	void OnDisable(){
		deleDisable();
	}
	
	void DeleDisable(){
		for(int i = 0; i < rendCnt; i++){
			for(int j = 0; j < propertyCnt; j++){
				rend[i].sharedMaterial.SetColor(propertyName[j], clrList[i * propertyCnt + j]);
			}
		}
	}
}
}
