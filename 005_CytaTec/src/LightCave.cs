/*
 * Plays a gacha lightning-ball sequence: Run starts looping audio, rebuilds the ball pool and
 * launches each ball in turn toward a single end point, then calls the finish callback. OnStart
 * clones ballCnt hidden balls under ballPool, records the base positions of the shake targets and
 * the ball start points, waits, and then hands off to BallMoving1. BallMoving1 starts one
 * BallMoving2 per ball, spaced ballShowIntervalTime apart. Each BallMoving2 flies its ball, then
 * lights one glow and one ring from their pools. LateUpdate jitters the shake targets every frame.
 * Set should come before Run so the new count and callback are used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightCave : MonoBehaviour {

	public Transform[] shakeObj;

	/// <summary>
	/// Stays 0 until OnStart has run, so LateUpdate moves nothing before the first Run.
	/// </summary>
	private int shakeObjCnt;
	/// <summary>
	/// Base positions of the shake targets; LateUpdate always offsets from these rather than from
	/// the current position, so the shaking never drifts.
	/// </summary>
	private Vector3[] camPos;
	private float xVal, yVal, zVal;

	public Transform ballPool;	// 볼パック。
	public Transform lightningBall;	// 볼프랩。
	public Transform targetStartPool;	// 방해타겟의 시작위치。
	private Vector3[] targetStart;
	public Transform targetEndT;	// 방해타겟의 끝위치。
	public Vector3[] ballScale;	// 볼 크기 변경。하아→상。
	public float ballFirstDellayTime = 1;	// 첫 볼 연출까지의 대기 시간。
	public float ballShowIntervalTime = 0.5f;	// 볼 연출 간격 시간。
	public float ballSpeed = 1;	// 볼 이동 속도。
	public int ballRot = 30;
	public Vector3 bumpValue;
	public string texName;
	public int ballCnt;	// 가챠 튜닝。
	public List<int> ballColorList = new List<int>();	// 색 일람。
	public Transform exporeGlowPool;
	public Transform exporeRingPool;

	public float showSpeed;
	public GameObject nextFx;
	public GameObject nextBg;
	private AudioSource _audio;
	private System.Action _onFinish;

	IEnumerator OnStart(){

		if (_audio != null) {
			_audio.Stop();
		}
		_audio = SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Wormhole", true);

		// Old balls are cleared first because BallMoving2 finds each ball by its child index under
		// ballPool.
		NGUITools.DestroyChildren(ballPool);
		
		// lightCave off.
		nextFx.SetActive (false);
		nextBg.SetActive (false);
		
		// 볼 작성。
		Transform Go01 = null;
		for (int i = 0; i < ballCnt; i++) {
			// Clones start hidden and are named with a two-digit index, e.g. lightningBall03 for i
			// = 3.
			Go01 = (Instantiate(lightningBall)).transform;
			Go01.parent = ballPool;
			Go01.name = "lightningBall" + i.ToString("00");
			Go01.gameObject.SetActive(false);
		}
		
		// 진동 대상 설정。
		shakeObjCnt = shakeObj.Length;
		camPos = new Vector3[shakeObjCnt];
		for (int i = 0; i < shakeObjCnt; i++) {
			camPos[i] = shakeObj[i].position;
		}
		
		// 방해 대상 작성。
		targetStart = new Vector3[targetStartPool.childCount];
		for (int i = 0; i < targetStartPool.childCount; i++) {
			targetStart[i] = targetStartPool.GetChild(i).position;
		}
		
		// 볼이 나오기까지의 딜레이 비트。
		yield return new WaitForSeconds (ballFirstDellayTime);
		StartCoroutine (BallMoving1 ());
	}

	// 볼 이동 연출。
	IEnumerator BallMoving1(){
		yield return new WaitForSeconds(ballShowIntervalTime);
		for (int i = 0; i < ballCnt; i++) {
			StartCoroutine(BallMoving2(i));
			yield return new WaitForSeconds(ballShowIntervalTime);
		}
	}
	
	// 볼 이동 연출。
	IEnumerator BallMoving2(int ballCntI){
		Transform ball = null;
		
		// 활성화。
		ball = ballPool.GetChild(ballCntI);
		ball.gameObject.SetActive(true);
		// A random start point is taken from the targetStartPool children recorded in OnStart, so
		// that pool needs at least one child.
		Vector3 startPos = targetStart[UnityEngine.Random.Range(0, targetStart.Length)];
		
		// 돌림.
		ball.eulerAngles = new Vector3(0,0,UnityEngine.Random.Range(0, 360));
		Vector3 ballRotFirst = ball.eulerAngles;// 回転始め.
		
		// Gives a 50/50 chance of spinning clockwise or counter-clockwise by ballRot degrees.
		int rotDir1 = UnityEngine.Random.Range(0, 100);
		int	rotDir2 = 1;
		if(rotDir1 < 50){
			rotDir2 = -1;
		}
		
		Vector3 ballRotEnd = ball.eulerAngles + new Vector3(0,0,ballRot) * rotDir2;// 回転終わり.
		SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Ballmove");

		float spendTime = 0;
		// spendTime is flight progress from 0 to 1, so with ballSpeed 2 a flight lasts about 0.5
		// s. ballScale must hold at least two entries, the start and end scale.
		while (spendTime < 1) {
			ball.position = Vector3.Lerp(startPos, targetEndT.position, spendTime);
			ball.eulerAngles = Vector3.Lerp(ballRotFirst, ballRotEnd, spendTime);
			ball.localScale = Vector3.Lerp(ballScale[0], ballScale[1], spendTime);
			
			yield return null;
			spendTime += Time.deltaTime * ballSpeed;
		}
		
		ball.gameObject.SetActive (false);
		SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Ballenter");
		
		// Only the first inactive glow is switched on, one per arriving ball; if every glow is
		// already active, none is added.
		for(int a = 0; a < exporeGlowPool.childCount; a++){
			if(exporeGlowPool.GetChild(a).gameObject.activeSelf == false){
				exporeGlowPool.GetChild(a).gameObject.SetActive(true);
				break;
			}
		}
		
		for(int a = 0; a < exporeRingPool.childCount; a++){
			if(exporeRingPool.GetChild(a).gameObject.activeSelf == false){
				exporeRingPool.GetChild(a).gameObject.SetActive(true);
				break;
			}
		}
		
		// Only the ball with the highest index ends the sequence; every flight takes the same
		// time, so it is normally the last to arrive.
		if (ballCntI + 1 == ballCnt) {
			StartCoroutine (EndChange ());
		}
	}
	
	IEnumerator EndChange(){
		yield return new WaitForSeconds (0.3f);
		
		// 종료 커맨드.
		if (_onFinish != null) {
			_onFinish ();
		}
	}
	
	void LateUpdate(){
		for (int a = 0; a < shakeObjCnt; a++) {
			// Each axis gets a fresh random offset within ±bumpValue every frame, e.g. bumpValue.x
			// 0.1 gives an x offset between -0.1 and 0.1.
			xVal = UnityEngine.Random.Range(-bumpValue.x, bumpValue.x);
			yVal = UnityEngine.Random.Range(-bumpValue.y, bumpValue.y);
			zVal = UnityEngine.Random.Range(-bumpValue.z, bumpValue.z);
			
			shakeObj [a].position = camPos [a] + new Vector3 (xVal, yVal, zVal);
		}
	}
	
	/// <summary>
	/// Stopping coroutines first cancels any flights still running from an earlier Run before the
	/// sequence restarts.
	/// </summary>
	public void Run(){
		StopAllCoroutines();
		gameObject.SetActive(true);
		StartCoroutine(OnStart());
	}
	public void Stop(){
		// Shows the follow-up background, hides this effect, cancels all pending flights and
		// silences the looping sound.
		nextBg.SetActive(true);
		gameObject.SetActive(false);
		StopAllCoroutines();

		if (_audio != null) {
			_audio.Stop();
		}

	}
	
	public void OnDisable(){
		Stop();
	}

	/// <summary>
	/// Set user specified gacha list, with ordered colors.
	/// </summary>
	/// <param name="gachaList">Specified gacha list.</param>
	/// <param name="onFinish">Callback invoked after the lightning effect.</param>
	public void Set(List<int> gachaList, System.Action onFinish){
		// A null or empty list keeps the previous colour list and ball count; a non-empty list is
		// stored by reference and sets the number of balls.
		this._onFinish = onFinish;
		
		if(gachaList != null && gachaList.Count > 0){
			ballColorList = gachaList;
			ballCnt = gachaList.Count;
		}
	}
}
