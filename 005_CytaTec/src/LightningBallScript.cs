/*
 * Animates the lightning children of lightningPool: each spins by speedRot degrees per second, and
 * every delayTime seconds its main texture offset jumps. Awake caches the children and their
 * starting pose and UV offset. OnEnable records them again, gives each child an immediate UV jump
 * and picks a random direction for the following jumps. OnDisable puts back the recorded pose and
 * offset.
 */
using UnityEngine;

public class LightningBallScript : MonoBehaviour {

	public Transform lightningPool;			// 번개 부모.
	public float delayTime = 0.3f;			// UV를 움직이는 속도.
	
	private Transform[] lightningT;
	private int lightningCnt;
	
	private Vector3[] lightningPos;
	private Vector3[] lightningRot;
	private Vector2[] lightningUvOffset;
	
	/// <summary>
	/// Base step of one UV jump, multiplied by the direction and a random factor of 1 to 3. For
	/// example, direction -1 and factor 3 give (-1.5, -0.75).
	/// </summary>
	private Vector2 offsetDist = new Vector2(0.5f, 0.25f);
		// UV 이동 방향.
	private int offsetDir = 1;		
		// 회전 스피드.
	public Vector3 speedRot = new Vector3(0,0,10);
	
	private float spendTime;
	
	void Awake(){
		
		lightningCnt = lightningPool.childCount;
		
		// Transformの初期化.
		lightningT = new Transform[lightningCnt];
		for(int a = 0; a < lightningCnt; a++){
			lightningT[a] = lightningPool.GetChild(a);
		}
		
		// 만일을 위해 첫 위치 회전 위치, 값을 보관해 둔다.
		lightningPos = new Vector3[lightningCnt];
		lightningRot = new Vector3[lightningCnt];
		lightningUvOffset = new Vector2[lightningCnt];
		for(int a = 0; a < lightningCnt; a++){
			lightningPos[a] = lightningT[a].localPosition;
			lightningRot[a] = lightningT[a].eulerAngles;
			lightningUvOffset[a] = lightningT[a].GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
		}
		
	}
	
	void OnEnable(){
		lightningCnt = lightningT.Length;
		
		// 만일을 위해 첫 위치 회전 위치, 값을 보관해 둔다.
		lightningPos = new Vector3[lightningCnt];
		lightningRot = new Vector3[lightningCnt];
		for(int a = 0; a < lightningCnt; a++){
			lightningPos[a] = lightningT[a].localPosition;
			lightningRot[a] = lightningT[a].eulerAngles;
			lightningUvOffset[a] = lightningT[a].GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
			
			// UVを動かす.
			int uvCoeff = UnityEngine.Random.Range(1, 4);
			Vector2 offsetLerp = lightningT[a].GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
			lightningT[a].GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offsetLerp + offsetDist * offsetDir * uvCoeff);
		}
		
		// Draws a new direction, +1 or -1 with equal odds; it is used by the jumps made in Update.
		offsetDir = UnityEngine.Random.Range(0,100);
		if (offsetDir < 50) {
			offsetDir = 1;
		}else{
			offsetDir = -1;
		}
	}
	
	void OnDisable(){
		
		// 회전 및 위치를 되돌린다.
		for(int a = 0; a < lightningCnt; a++){
			lightningT[a].localPosition = lightningPos[a];
			lightningT[a].eulerAngles = lightningRot[a];
			lightningT[a].GetComponent<Renderer>().material.SetTextureOffset("_MainTex", lightningUvOffset[a]);
		}
	}
	
	void Update(){
		// 일정 시간마다 UV를 오프셋.
		if(spendTime > delayTime){
			spendTime = 0;
			for(int a = 0; a < lightningCnt; a++){
				int uvCoeff = UnityEngine.Random.Range(1, 4);
				Vector2 offsetLerp = lightningT[a].GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
				lightningT[a].GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offsetLerp + offsetDist * offsetDir * uvCoeff);
			}
		}
		spendTime += Time.deltaTime;
		
		// 회전.
		for (int a = 0; a < lightningCnt; a++) {
			lightningT[a].eulerAngles += speedRot * Time.deltaTime;
		}
	}
}
