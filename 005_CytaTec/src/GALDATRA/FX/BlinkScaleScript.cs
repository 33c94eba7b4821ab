/*
 * Pulses an object's uniform scale along a curve each frame. It can also stop after one cycle and
 * fade the material's _TintColor to transparent black. OnEnable builds a multicast delegate from
 * the flags, and Update invokes it. Handlers remove themselves or each other from that delegate to
 * end a phase, so the set of running steps shrinks over time.
 */
using UnityEngine;

namespace GALDATRA.FX{
public class BlinkScaleScript : MonoBehaviour {

	public AnimationCurve aCurve;
	public AnimationCurve alphaCurve;
	[Range(0f,5f)]
	public float blinkSpeed;
	[Range(0f,30f)]
	public float blinkScale = 1f;
	
	Transform thisT;
	float value;
	Material thisMat;
	Color tintColor;
	Color changeColor;
	Color fadeColor = new Color(0f,0f,0f,0f);
	float fadeColorValue;

	public float speedValue;
	public bool isJustOneTime;
	public bool isFadeMat;
	UpdateDel uDel;

	void OnEnable(){
		thisT = transform;

		// NonUpdate is added first and never removed, so uDel stays callable after every other
		// handler has dropped out.
		uDel = NonUpdate;
		uDel += JustScaleUpdate;
		if(isJustOneTime){
			uDel += OneTimeUpdate;
			if(isFadeMat){
				uDel += FadeMat;
				uDel += FadeCheck;
			}
		}
			
		
		
		
		
		speedValue = 0f;
		fadeColorValue = 0f;
		thisMat = GetComponent<Renderer>().material;
		if(tintColor == new Color(0f,0f,0f,0f)) tintColor = thisMat.GetColor("_TintColor");
	}
	
	// Update is called once per frame
	void Update () {
		uDel();
	}

	void NonUpdate(){}

	void JustScaleUpdate(){
		speedValue += Time.deltaTime * blinkSpeed;
		// The phase wraps to [0,1): with blinkSpeed 2, after 0.75 s speedValue is 1.5, so the
		// curve is read at 0.5.
		value = aCurve.Evaluate(speedValue % 1f) * blinkScale;
		thisT.localScale = new Vector3(value,value,value);
	}

	void FadeCheck(){
		if(speedValue == 0.5f) uDel += FadeMat;
	}

	void FadeMat(){
		changeColor = Color.Lerp(tintColor, fadeColor, alphaCurve.Evaluate(fadeColorValue));
		thisMat.SetColor("_TintColor",changeColor); 
		
		
		if(fadeColorValue >= 1f){
			uDel -= JustScaleUpdate;
			uDel -= FadeCheck;
			uDel -= FadeMat;
			return;
		}

		fadeColorValue += Time.deltaTime * blinkSpeed * 2f;
	}

	void OneTimeUpdate(){
		if(speedValue >= 1f){
			thisT.localScale = new Vector3(blinkScale,blinkScale,blinkScale);
			speedValue = 0f;
			fadeColorValue = 0f;
			speedValue = 0f;
			if(!isFadeMat) uDel -= JustScaleUpdate;
			uDel -= OneTimeUpdate;
		}
	}
}
}
