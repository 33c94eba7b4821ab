/*
 * Moves this object along the waypoints under pathPool. OnEnable collects the waypoints and shows
 * child 0. OnStart places the object on the first waypoint and, after delayTime, adds Update01 to
 * the per-frame delegate. Update01 pushes the object along the path over movingTime seconds with
 * an adjustable ease. When progress reaches 1, complete fires: it sends a message, shows the
 * explosion, hides child 0, advances the spell image, calls onComplete and plays an impact sound
 * chosen by the object's name.
 */
using UnityEngine;
using System.Collections;

public class PathITween : MonoBehaviour {
	public Transform pathPool;
	public Transform[] path;
	private float spendTime;
	public float delayTime = 1;
	public float movingTime = 4;
	private float inOutTime;
	private float inOutTime0;
	private float inOutTime1;
	public AwakeningScript aScript;
	public string methordNameAfterCompleted = "CamShake";
	public GameObject Explosion;
	
	public float moreEdgeCurve;
	
	
	public SpellImageScript SiScript;
	
	public System.Action onComplete;
	
	private System.Action UpdateDel;
	
	private const float PI = Mathf.PI;
	private const float PI_4 = 0.7853982f;
	private float mLerp0;
	private float mLerp1;
	
	void OnEnable(){
		this.spendTime = 0;
		this.inOutTime = 0;
		this.inOutTime0 = 0;
		this.inOutTime1 = 0;
		this.gameObject.transform.GetChild (0).gameObject.SetActive (true);
		
		// Caps moreEdgeCurve at 10, the full weight of the eased curve in Update01.
		if (this.moreEdgeCurve > 10) {
			this.moreEdgeCurve = 10;
		}
		
		path = new Transform[pathPool.childCount];
		
		for (int i = 0; i < pathPool.childCount; i++) {
			path[i] = pathPool.GetChild(i);
		}
		UpdateDel = UpdateNone;
		StartCoroutine(
			OnStart()
			);
	}
	
	IEnumerator OnStart(){
		this.gameObject.transform.position = this.path [0].position;
		yield return new WaitForSeconds (this.delayTime);
		UpdateDel += Update01;
	}
	
	void tween(){
		// ease:上がって戻って来る記載を見つけられなかったため、カスタム関数を使用.
		iTween.MoveTo(this.gameObject, iTween.Hash(
			"path"				, this.path,
			"time"				, this.movingTime,
			"orienttopath"		, true,
			"looktime"			, 0.6,
			"easetype"			, "easeInCubic",
			"oncomplete"		, "complete"
			));
	}
	
	void Update(){
		UpdateDel ();
	}
	
	void UpdateNone(){}
	
	// 1: 이동 연출
	void Update01(){
		// 이동 연출
		spendTime += Time.deltaTime * (1/movingTime);
		
		inOutTime0 = spendTime;
		// A cubic ease-in-out of linear time; it equals 0 at time 0, 0.5 at time 0.5 and 1 at time
		// 1.
		inOutTime1 = Mathf.Pow((spendTime - 0.5f) * 2, 3) + 1;
		inOutTime1 *= 0.5f;
		// Blends linear and eased progress with weight moreEdgeCurve/10. For example, with
		// spendTime 0.25 and moreEdgeCurve 4: (0.25 * 6 + 0.4375 * 4) * 0.1 = 0.325.
		inOutTime = (inOutTime0 * (10 - this.moreEdgeCurve) + inOutTime1 * this.moreEdgeCurve) * 0.1f;
		
		if (this.inOutTime >= 1) {
			this.complete();
			// Removing Update01 leaves only UpdateNone, so complete runs once per enable.
			UpdateDel -= Update01;
		}else{
			iTween.PutOnPath(
				this.gameObject,
				this.path,
				this.inOutTime
				);
		}
	}
	
	// 2: 확산 연출.
	void complete(){
		aScript.SendMessage (methordNameAfterCompleted);
		
		Explosion.SetActive(true);
		
		this.gameObject.transform.GetChild (0).gameObject.SetActive (false);
		
		SiScript.NextImage ();
		
		// コールバック。
		if (this.onComplete != null) {
			this.onComplete();
		}
		
		if (this.name.Contains("01")) {
			SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Ballimpact001");
		} else if (this.name.Contains("02")) {
			SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Ballimpact002");
		} else if (this.name.Contains("03")) {
			SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Ballimpact003");
		}
	}
}
