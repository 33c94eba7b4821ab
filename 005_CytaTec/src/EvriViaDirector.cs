using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// 게임 전체의 연출을 담당하는 클래스.(카메라 연출 포함)
/// </summary>
public class EvriViaDirector : MonoBehaviour
{
	// main camera
	public Camera mainCamera;

	// sub camera
	public Camera subCamera;

	// 카메라 이동 제어 변수
	EvriViaDirectorCamera _cameraMove;

	// 카메라가 유닛을 따라가는 타이머
	float _cameraFollowTime = 0f;

	// 카메라가 유닛을 따라가는 시간
	float _cameraFollowDuration = 0f;

	// 카메라가 유닛을 따라가고 있는중인지 여부
	bool _cameraIsFollowing = false;

	// 유닛 강조 효과 (스킬시전)
	EvriViaUnitEmphasisEffect _emphasisSkillEffect = null;

	// 유닛 강조 효과 (튜토리얼)
	EvriViaUnitEmphasisEffect _emphasisTutorialEffect = null;

	// 카메라 줌 연출
	EvriViaCameraAnimation _cameraZoomAnimation = new EvriViaCameraAnimation();

	// 카메라 회전 연출
	EvriViaCameraAnimation _cameraRotateAnimation = new EvriViaCameraAnimation();

	/// <summary>
	/// 현재 전투중인지의 여부.
	/// </summary>
	public bool inBattle
	{
		get
		{
			if (EvriViaController.sharedInstance != null)
				return EvriViaController.sharedInstance.playManager.inBattle;

			return false;
		}
	}

	/// <summary>
	/// 전투시 자동으로 카메라 포커싱을 할 것인지 여부.
	/// </summary>
	public bool autoFocusBattle { get; set; }

	/// <summary>
	/// 카메라 컴포넌트 접근자.
	/// </summary>
	public EvriViaDirectorCamera cameraMove
	{
		get
		{
			if (_cameraMove == null)
			{
				if (mainCamera == null)
					mainCamera = Camera.main;

				// Created on first use, so the camera component exists even if it was not added to
				// the camera in the scene.
				_cameraMove = mainCamera.GetComponent<EvriViaDirectorCamera>();
				if (_cameraMove == null)
					_cameraMove = mainCamera.gameObject.AddComponent<EvriViaDirectorCamera>();
			}
			return _cameraMove;
		}
	}

	/// <summary>
	/// 초기화.
	/// </summary>
	public void Awake()
	{
		if (mainCamera == null)
			mainCamera = Camera.main;

		autoFocusBattle = true;
	}

	public void Update()
	{
		// Auto focus only applies during battle, so leaving battle turns it off on the next frame
		// even while autoFocusBattle stays true.
		cameraMove.autoFocusBattle = (inBattle && autoFocusBattle);

		var dt = Time.deltaTime;
		var udt = Time.unscaledDeltaTime;

		// Zoom, rotation and look-at are updated in this order each frame; the last SetPlayEvent
		// call made in a frame decides its value.
		_UpdateCameraZoom(dt, udt);
		_UpdateCameraRotate(dt, udt);
		_UpdateCameraLookAt(dt, udt);
	}

	/// <summary>
	/// 카메라 애니메이션 재생.
	/// </summary>
	/// <param name="fileName">파일 이름.</param>
	/// <param name="timelineIdx">타임라인 인덱스.</param>
	/// <param name="isLocal">로컬 좌표 여부.</param>
	/// <param name="speed">속도.</param>
	public void PlayCameraAnim(string fileName, int timelineIdx, bool isLocal = false, float speed = 1f, bool ignoresTimeScale = false)
	{
		cameraMove.PlayCameraAnim(fileName, timelineIdx, isLocal, speed, ignoresTimeScale);
	}

	/// <summary>
	/// 카메라 애니메이션 정지.
	/// </summary>
	public void StopCameraAnim(float delay = 0f)
	{
		cameraMove.StopCameraAnim(delay);
	}

	/// <summary>
	/// 화면 흔들림 효과 실행.
	/// </summary>
	/// <param name="duration">지속시간.</param>
	/// <param name="scale">흔들림 크기.</param>
	public void Shake(float duration, float scale = 0.2f)
	{
		cameraMove.Shake(duration, scale);
	}

	/// <summary>
	/// 화면 흔들림 효과 중지.
	/// </summary>
	public void StopShaking()
	{
		cameraMove.StopShaking();
	}


	/// <summary>
	/// 유닛을 강조(스킬 연출)
	/// </summary>
	/// <param name="units">유닛들.</param>
	/// <param name="multiplier">색 농도</param>
	/// <param name="duration">강조 지속시간.</param>
	/// <param name="fade">페이드 유무.</param>
	public void Emphasize(EvriViaUnit[] units, float multiplier = 0f, float duration = 1f, bool fade = true)
	{
		// A duration of exactly 0 is the off switch: it disables the existing effect and ignores
		// the other arguments.
		if (duration == 0f)
		{
			if (_emphasisSkillEffect != null)
				_emphasisSkillEffect.enabled = false;
			return;
		}

		if (units == null)
			return;

		if (_emphasisSkillEffect == null)
		{
			_emphasisSkillEffect = mainCamera.gameObject.AddComponent<EvriViaUnitEmphasisEffect>();
		}

		_emphasisSkillEffect.targetUnits.Clear();
		for (int i = 0, cnt = units.Length; i < cnt; i++)
		{
			// Each element must be non-null here, unlike the update methods, which skip null or
			// dead units.
			_emphasisSkillEffect.targetUnits.Add(units[i].cachedGameObject);
		}

		_emphasisSkillEffect.targetCamera = mainCamera;
		// Any positive multiplier gives a fully opaque black background; 0 or less falls back to
		// multiplier 1 with 75% alpha.
		if (multiplier > 0f)
		{
			_emphasisSkillEffect.multiplier = multiplier;
			_emphasisSkillEffect.backgroundColor = Color.black;
		}
		else
		{
			_emphasisSkillEffect.multiplier = 1f;
			_emphasisSkillEffect.backgroundColor = new Color(0f, 0f, 0f, 0.75f);
		}

		_emphasisSkillEffect.duration = duration;
		_emphasisSkillEffect.fade = fade;
		// Skill emphasis draws in front of the ground; kill emphasis sets this to false.
		_emphasisSkillEffect.rendersGroundDepth = true; // at front of ground
		_emphasisSkillEffect.Refresh();

		if (EvriViaController.sharedInstance != null)
			EvriViaController.sharedInstance.playManager.SkillButtonSFX(units[0]);
	}

	/// <summary>
	/// 유닛을 강조(스킬 연출)
	/// </summary>
	/// <param name="unit">유닛.</param>
	/// <param name="multiplier">색 농도</param>
	/// <param name="duration">강조 지속시간.</param>
	/// <param name="fade">페이드 유무.</param>
	public void Emphasize(EvriViaUnit unit, float multiplier = 0f, float duration = 1f, bool fade = true)
	{
		if (duration == 0f)
		{
			if (_emphasisSkillEffect != null)
				_emphasisSkillEffect.enabled = false;
			return;
		}

		if (_emphasisSkillEffect == null)
		{
			_emphasisSkillEffect = mainCamera.gameObject.AddComponent<EvriViaUnitEmphasisEffect>();
		}

		_emphasisSkillEffect.targetUnits.Clear();
		_emphasisSkillEffect.targetUnits.Add(unit.cachedGameObject);

		_emphasisSkillEffect.targetCamera = mainCamera;
		if (multiplier > 0f)
		{
			_emphasisSkillEffect.multiplier = multiplier;
			_emphasisSkillEffect.backgroundColor = Color.black;
		}
		else
		{
			_emphasisSkillEffect.multiplier = 1f;
			_emphasisSkillEffect.backgroundColor = new Color(0f, 0f, 0f, 0.75f);
		}
		_emphasisSkillEffect.duration = duration;
		_emphasisSkillEffect.fade = fade;
		_emphasisSkillEffect.rendersGroundDepth = true; // at front of ground
		_emphasisSkillEffect.Refresh();

		if (EvriViaController.sharedInstance != null)
			EvriViaController.sharedInstance.playManager.SkillButtonSFX(unit);
	}

	/// <summary>
	/// 유닛 강조 업데이트.
	/// </summary>
	/// <param name="units">유닛들.</param>
	public void Emphasize_Update(EvriViaUnit[] units, GameObject[] gos)
	{
		// Requires an earlier Emphasize or Emphasize_End call, since the effect is only created
		// there.
		_emphasisSkillEffect.targetUnits.Clear();
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null && units[i].isAlive)
				_emphasisSkillEffect.targetUnits.Add(units[i].cachedGameObject);
		}

		// 이펙트도 추가.
		for (int i = 0; i < gos.Length; i++)
		{
			if (gos [i] != null)
				_emphasisSkillEffect.targetUnits.Add (gos [i]);
		}
	}

	/// <summary>
	/// Kill emphasis: the dead unit and optional killer stay visible for 4 seconds over a 95% dark
	/// background. Fade is not set here, so it keeps its previous value.
	/// </summary>
	public void Emphasize_End(EvriViaUnit unit, EvriViaUnit killer)
	{
		if (_emphasisSkillEffect == null)
		{
			_emphasisSkillEffect = mainCamera.gameObject.AddComponent<EvriViaUnitEmphasisEffect>();
		}

		_emphasisSkillEffect.targetUnits.Clear();
		_emphasisSkillEffect.targetUnits.Add(unit.cachedGameObject);

		if (killer != null)
			_emphasisSkillEffect.targetUnits.Add(killer.cachedGameObject);

		_emphasisSkillEffect.targetCamera = mainCamera;
		_emphasisSkillEffect.multiplier = 1f;
		_emphasisSkillEffect.duration = 4f;
		_emphasisSkillEffect.backgroundColor = new Color (0f, 0f, 0f, 0.95f);
		_emphasisSkillEffect.rendersGroundDepth = false;
		_emphasisSkillEffect.Refresh();
	}

	/// <summary>
	/// 튜토리얼 강조 효과 켜기.
	/// </summary>
	/// <param name="units">유닛들.</param>
	public void Emphasize_Tutorial_On(params EvriViaUnit[] units)
	{
		EvriViaPlayManager _pm = EvriViaController.sharedInstance.playManager;

		if (_emphasisTutorialEffect == null)
		{
			_emphasisTutorialEffect = mainCamera.gameObject.AddComponent<EvriViaUnitEmphasisEffect>();
		}
		// The drag indicator and attack rune are added here but Emphasize_Tutorial_Update clears
		// the list right after, so they only stay if passed again in gos.
		_emphasisTutorialEffect.targetUnits.Add(_pm.dragIndicator.gameObject);
		_emphasisTutorialEffect.targetUnits.Add(_pm.dragIndicator.attackRune);
		_emphasisTutorialEffect.targetCamera = mainCamera;
		_emphasisTutorialEffect.multiplier = 1f;
		// Depth 100 orders the tutorial overlay apart from the skill effect, which keeps the
		// default depth.
		_emphasisTutorialEffect.depth = 100;
		// A duration of -1 keeps the tutorial effect on until Emphasize_Tutorial_Off.
		_emphasisTutorialEffect.duration = -1;
		_emphasisTutorialEffect.backgroundColor = new Color(0f, 0f, 0f, 0.78431372549019607843137254901961f); // 200 -> 78.431372549019607843137254901961% change
		_emphasisTutorialEffect.Refresh();

		Emphasize_Tutorial_Update(units);
	}

	/// <summary>
	/// 튜토리얼 강조 효과 끄기.
	/// </summary>
	public void Emphasize_Tutorial_Off()
	{
		if (_emphasisTutorialEffect != null)
		{
			_emphasisTutorialEffect.enabled = false;
		}
	}

	/// <summary>
	/// 튜토리얼용 유닛 강조 업데이트.
	/// </summary>
	/// <param name="units">유닛들.</param>
	public void Emphasize_Tutorial_Update(params EvriViaUnit[] units)
	{
		// Requires Emphasize_Tutorial_On to have created the effect first.
		_emphasisTutorialEffect.targetUnits.Clear();
		for (int i = 0; i < units.Length; i++)
		{
			if (units[i] != null && units[i].isAlive)
				_emphasisTutorialEffect.targetUnits.Add(units[i].cachedGameObject);
		}
	}

	/// <summary>
	/// 튜토리얼용 유닛 강조 업데이트.
	/// </summary>
	/// <param name="units">유닛들.</param>
	public void Emphasize_Tutorial_Update(List<EvriViaUnit> units, params GameObject[] gos)
	{
		_emphasisTutorialEffect.targetUnits.Clear();
		for (int i = 0; i < units.Count; i++)
		{
			if (units[i] != null && units[i].isAlive)
				_emphasisTutorialEffect.targetUnits.Add(units[i].cachedGameObject);
		}

		// A params array with no arguments is empty, so this loop is skipped when no extra objects
		// are given.
		if (gos != null && gos.Length > 0)
		{
			for (int i = 0; i < gos.Length; i++)
			{
				if (gos[i] != null)
					_emphasisTutorialEffect.targetUnits.Add(gos[i]);
			}
		}
	}

	/// <summary>
	/// 카메라 움직임 가능 여부.
	/// </summary>
	public void SetCameraMoveEnable(bool enable = true)
	{
		cameraMove.enabled = enable;
	}

	/// <summary>
	/// 전투 승리시 카메라 연출
	/// </summary>
	public void SetCameraBattleWin()
	{
		// The victory framing snaps immediately and then swings automatically within 25 degrees
		// around Y.
		cameraMove.SetAngle(new Vector3(12f, 0.0f), true);
		cameraMove.SetDistance(7.15f, true);
		cameraMove.SetAngleYSwingRange(25f);
		cameraMove.SetFOV(50f, true);
		cameraMove.autoRotateY = true;
	}

	/// <summary>
	/// 배틀 시작 연출.
	/// </summary>
	public void SetCameraStartBattle()
	{
		// Position, distance and angle ease in while FOV snaps, so the battle frame starts at its
		// final FOV.
		cameraMove.SetTargetPos(EvriViaController.sharedInstance.stageManager.camBattlePos, false);
		cameraMove.SetFOV(EvriViaController.sharedInstance.stageManager.camBattleFOV, true);
		cameraMove.SetDistance(EvriViaController.sharedInstance.stageManager.camBattleDist, false);
		cameraMove.SetAngle(EvriViaController.sharedInstance.stageManager.camBattleAngle, false);
		cameraMove.SetAngleYSwingRange(20f);
	}

	/// <summary>
	/// 배틀 끝난 후 카메라를 원상복구 시킴.
	/// </summary>
	public void SetCameraDefault()
	{
		cameraMove.SetTargetPos(EvriViaController.sharedInstance.stageManager.camStartPos, false);
		// The default view uses a fixed FOV of 10 rather than a value from the stage manager,
		// unlike position, distance and angle.
		cameraMove.SetFOV(10f, true);
		cameraMove.SetDistance(EvriViaController.sharedInstance.stageManager.camStartDist, false);
		cameraMove.SetAngle(EvriViaController.sharedInstance.stageManager.camStartAngle, false);
	}

	/// <summary>
	/// 카메라 포커싱 타겟 변경.
	/// </summary>
	public void SetCameraTarget(GameObject target, float duration = 0)
	{
		SetCameraTarget(target.transform, duration);
	}

	/// <summary>
	/// 카메라 포커싱 타겟 변경.
	/// </summary>
	public void SetCameraTarget(Transform target, float duration = 0)
	{
		// A new target restarts the follow timer, which replaces any follow still running.
		_cameraFollowTime = 0;
		_cameraFollowDuration = duration;
		_cameraIsFollowing = true;

		cameraMove.Focus(target, false);
	}

	/// <summary>
	/// 카메라 포커싱 타겟 접근자.
	/// </summary>
	public Transform GetCameraTarget()
	{
		return cameraMove.target;
	}

	/// <summary>
	/// 카메라 포지션 변경.
	/// </summary>
	/// <param name="x">X 좌표</param>
	/// <param name="z">Z 좌표</param>
	public void SetCameraPosition(float x, float z)
	{
		// Moves the focus target directly, with y forced to 0, and skips the smoothing used by
		// SetTargetPos.
		cameraMove.target.transform.position = new Vector3(x, 0f, z);
	}

	/// <summary>
	/// 카메라 포지션 변경.
	/// </summary>
	/// <param name="position">카메라 포지션.</param>
	public void SetCameraPosition(Vector3 position)
	{
		cameraMove.SetTargetPos(position, false);
	}

	/// <summary>
	/// 카메라 거리 변경.
	/// </summary>
	public void SetCameraDistance(float dist)
	{
		cameraMove.SetDistance(dist, false);
	}

	/// <summary>
	/// 카메라 FOV Value 변경.
	/// </summary>
	public void SetCameraFOV(float fov)
	{
		cameraMove.SetFOV(fov, false);
	}

	/// <summary>
	/// 카메라 회전 변경.
	/// </summary>
	public void SetCameraRotation(float x, float y)
	{
		SetCameraRotation(new Vector2(x, y));
	}

	/// <summary>
	/// 카메라 회전 변경.
	/// </summary>
	public void SetCameraRotation(Vector2 angle)
	{
		cameraMove.SetAngle(angle, false);
	}

	/// <summary>
	/// 카메라 회전 변경.
	/// </summary>
	public void SetCameraRotation(Vector3 angle)
	{
		cameraMove.SetAngle(angle, false);
	}

	/// <summary>
	/// 카메라 회전 애니메이션.
	/// </summary>
	/// <param name="angle">각도</param>
	/// <param name="duration">지속시간</param>
	/// <param name="graphType">애니메이션 종류</param>
	public void CameraRotateBy(float angle, float duration, CameraAnimGraphType graphType = CameraAnimGraphType.Linear, bool forced = true, bool ignoresTimeScale = false)
	{
		if (_cameraRotateAnimation == null)
			_cameraRotateAnimation = new EvriViaCameraAnimation();

		// Without forced, a running animation is left alone and the new request is dropped rather
		// than queued.
		if (!_cameraRotateAnimation.IsRun() || forced)
		{
			// The delta is negated when passed in, so a positive angle turns the other way from
			// cameraMove's Y angle; CameraRotateTo relies on this by passing current minus target.
			_cameraRotateAnimation.Init(cameraMove.angle.y, -angle, duration, graphType, ignoresTimeScale);
			_cameraRotateAnimation.Start();
		}
	}

	/// <summary>
	/// 카메라 회전 애니메이션.
	/// </summary>
	/// <param name="targetAngle">타겟각도</param>
	/// <param name="duration">지속시간</param>
	/// <param name="graphType">애니메이션 종류</param>
	public void CameraRotateTo(float targetAngle, float duration, CameraAnimGraphType graphType = CameraAnimGraphType.Linear, bool forced = true, bool ignoresTimeScale = false)
	{
		CameraRotateBy(cameraMove.angle.y - targetAngle, duration, graphType, forced, ignoresTimeScale);
	}

	/// <summary>
	/// 카메라 줌 애니메이션.
	/// </summary>
	/// <param name="distance">거리</param>
	/// <param name="duration">지속시간</param>
	/// <param name="graphType">애니메이션 종류</param>
	public void CameraZoomBy(float distance, float duration, CameraAnimGraphType graphType = CameraAnimGraphType.Linear, bool forced = true, bool ignoresTimeScale = false)
	{
		if (_cameraZoomAnimation == null)
			_cameraZoomAnimation = new EvriViaCameraAnimation();

		if (!_cameraZoomAnimation.IsRun() || forced)
		{
			// Clamps the step so the resulting distance never goes below zero; from distance 5 a
			// request of -8 becomes -5.
			if (cameraMove.distance + distance < 0f)
			{
				// negative distance..
				distance = -cameraMove.distance;
			}

			// The animation starts from zoomValue but the clamp above is measured against
			// distance, so both must stay in step for the clamp to hold.
			_cameraZoomAnimation.Init(cameraMove.zoomValue, distance, duration, graphType, ignoresTimeScale);
			_cameraZoomAnimation.Start();

			// Marks the camera as playing an event so it does not override the zoom; the per-frame
			// update clears this once pos reaches 1.
			cameraMove.SetPlayEvent(true);
		}
	}

	/// <summary>
	/// 카메라 줌 애니메이션.
	/// </summary>
	/// <param name="targetDistance">타겟거리</param>
	/// <param name="duration">지속시간</param>
	/// <param name="graphType">애니메이션 종류</param>
	public void CameraZoomTo(float targetDistance, float duration, CameraAnimGraphType graphType = CameraAnimGraphType.Linear, bool forced = true, bool ignoresTimeScale = false)
	{
		CameraZoomBy(targetDistance - cameraMove.distance, duration, graphType, forced, ignoresTimeScale);
	}

	/// <summary>
	/// 스르륵 가로 변경.
	/// </summary>
	public void SmoothToValueX(float value, float duration)
	{
		// GoKit tweens the property by its name string, so the tween depends on the name
		// mainCamRotValueX matching a float property on this component.
		Go.to(this, duration, new GoTweenConfig().floatProp("mainCamRotValueX", value, false).setEaseType(GoEaseType.Linear));
	}

	/// <summary>
	/// 스르륵 세로 변경.
	/// </summary>
	public void SmoothToValueY(float value, float duration)
	{
		Go.to(this, duration, new GoTweenConfig().floatProp("mainCamRotValueY", value, false).setEaseType(GoEaseType.Linear));
	}

	/// <summary>
	/// 카메라 건너뛰기 업데이트.
	/// </summary>
	/// <param name="dt">delta timeregular time</param>
	/// <param name="udt">delta timescale independent time</param>
	float _UpdateCameraLookAt(float dt, float udt)
	{
		// A duration of 0 or less means follow indefinitely; the target stays until something else
		// refocuses the camera.
		if (_cameraIsFollowing && _cameraFollowDuration > 0f)
		{
			float pos = 0f;

			// 전투시에는 Time.timeScale을 사용하기 때문에 dt 대신 udt를 사용함.
			_cameraFollowTime += udt;
			// With 2s duration, after 0.5s unscaled pos is 0.25, and follow ends on the first
			// frame it reaches 1, even if that frame overshoots past the duration.
			pos = _cameraFollowTime / _cameraFollowDuration;
			if (pos >= 1.0f)
			{
				_cameraFollowTime = 0f;
				_cameraFollowDuration = 0f;
				_cameraIsFollowing = false;

				// Focusing null hands the camera back to its own targeting once the timed follow
				// ends.
				cameraMove.Focus(null, true);

				Debug.Log ("fin.");
			}

			return pos;
		}
		return 0f;
	}

	/// <summary>
	/// 카메라 회전 업데이트.
	/// </summary>
	/// <param name="dt">delta timeregular time</param>
	/// <param name="udt">delta timescale independent time</param>
	float _UpdateCameraRotate(float dt, float udt)
	{
		if (_cameraRotateAnimation.IsRun())
		{
			float df = _cameraRotateAnimation.ignoresTimeScale ? udt : dt;
			float pos = _cameraRotateAnimation.Update(df);

			cameraMove.SetAngleY(_cameraRotateAnimation.GetValue(), true);

			// Rotation and zoom both write SetPlayEvent each frame; zoom runs first in Update, so
			// rotation's value wins when both are active.
			cameraMove.SetPlayEvent(pos < 1f);

			return pos;
		}

		return 0f;
	}

	/// <summary>
	/// 카메라 줌 업데이트.
	/// </summary>
	/// <param name="dt">delta timeregular time</param>
	/// <param name="udt">delta timescale independent time</param>
	float _UpdateCameraZoom(float dt, float udt)
	{
		if (_cameraZoomAnimation.IsRun())
		{
			float df = _cameraZoomAnimation.ignoresTimeScale ? udt : dt;
			float pos = _cameraZoomAnimation.Update(df);

			// Copies the animation's time mode so the camera's own smoothing advances on the same
			// clock as the zoom.
			cameraMove.ignoresTimeScale = _cameraZoomAnimation.ignoresTimeScale;
			cameraMove.Zoom(_cameraZoomAnimation.GetValue(), false);
			cameraMove.SetPlayEvent(pos < 1f);

			return pos;
		}

		return 0f;
	}
}
