using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
#if UNITY_EDITOR
using UnityEditor;
#endif

public partial class EvriViaDirectorCamera : MonoBehaviour, ICameraAnimTimelineAnimatorEventHandler {
    //--------------------------------------------------------------------------------
    // Instance -> State
    //--------------------------------------------------------------------------------
    private Camera _camera = null;
    public Camera camera {
        get {
            if (_camera == null) {
                _camera = GetComponent<Camera>();
            }
            return _camera;
        }
    }

    public Transform target { get; private set; }   // 키값을 이용해서 부드럽게 움직여주는 타겟의 위치.
    public Transform center { get; private set; }   // 회전의 중앙이 되는 요소. center - (-z) - cam
    public Vector3 position {
        get { return _position; }
        set {
            if (float.IsNaN(value.x)) {
                return;
            }

            _position = value;
            targetPosition = value;
            if (target != null) {
                target.position = _position;
            }
        }
    }

    public float distance {
        get { return _distance; }
        set {
            _distance = value;
            targetDistance = value;
            _Apply();
        }
    }
    public Vector3 angle {
        get { return _angle; }
        private set {
            _angle = value;
            _targetAngle = angle;
            _Apply();
        }
    }

    public float fov {
        get { return _fov; }
        set {
            _fov = Mathf.Clamp(value, 1.0f, 160.0f);
            _targetFov = _fov;
            _Apply();
        }
    }

    public float zoomValue {
        get { return _zoomValue; }
        set {
            _zoomValue = Mathf.Clamp(value, 0.25f, 16.0f);
            _targetZoom = _zoomValue;
            _Apply();
        }
    }

    public Transform focus { get; private set; }     // null 혹은 null이 아니면서 active일때만 타겟을 움직이지 않고 포커싱.
    public Vector3 focusOffset { get; private set; }
    public Vector3 targetPosition { get; set; }   // 카메라의 타겟 쪽 위치를 키값을 이용해서 부드럽게 그쪽으로 이동
    public float targetDistance { get; set; }
    public Vector3 targetAngle {
        get { return _targetAngle; }
        set { _targetAngle = value; }
    }
    public float targetFov {
        get { return _targetFov; }
        set { _targetFov = Mathf.Clamp(value, 1.0f, 160.0f); }
    }
    public float targetZoom {
        get { return _targetZoom; }
        set { _targetZoom = Mathf.Clamp(value, 0.25f, 16.0f); }
    }

    public bool autoRotateY { get; set; }
    public bool autoFocusBattle { get; set; }

    public bool isShaking { get; private set; }
    public float animationSpeed {
        get { return _animationSpeed; }
        set { _animationSpeed = Mathf.Clamp(value, 0.0f, 10000.0f); }
    }

    public bool isPlayingCameraAnim {
        get { return _isPlayingCameraAnim; }
    }

    public bool ignoresTimeScale {
        get; set;
    }

    //--------------------------------------------------------------------------------
    // Private
    //--------------------------------------------------------------------------------

    private Vector3 _position = new Vector3(float.PositiveInfinity, 0.0f, 0.0f);    // 무한대를 대입한 이유는 Init 시 target.position을 position으로 대입하기 위함.
    private Vector3 _angle = Vector3.zero;  // 각도 값
    private float _distance = 0.0f;         // center - (-z) - cam 의 거리 값
    private float _zoomValue = 1.0f;        // cam의 Zoom 값
    private float _fov = 0.0f;              // cam의 시야각 값

    private Vector3 _targetAngle = Vector3.zero;    // 회전 시 부드럽게 움직이다가 그 목표값
    private float _targetZoom = 1.0f;               // 줌 시 부드럽게 움직이다가 그 목표값
    private float _targetFov = 0.0f;                // FOV 조절 시 부드럽게 움직이다가 그 목표값
    private float _animationSpeed = 1.0f;           // targetXXX 값들을 현재값으로 이동할 때 사용하는 Lerp의 변수 속도 값

    private Transform _cachedTransform = null;
    private bool _isPlayingCameraAnim = false;

    private float _shakeTime = 0.0f;
    private float _currentShakeTime = 0.0f;
    private float _shakeScale = 0.2f;               // currentShakeTime ~ shakeTime 까지 서서히 0 단계로
    private Vector3 _lastShakeOffset = Vector3.zero;

    private float _autoRotateYAngle = 0.0f;
    private float _autoRotateYSign = 1.0f;
    private float _autoRotateYRange = 20.0f;

    private bool _focusAnimate = false;
    private bool _playEvent = false;

    public EvriViaAITest aiTest;

    //--------------------------------------------------------------------------------
    // Init
    //--------------------------------------------------------------------------------
    public virtual void Awake() {
        if (camera == null) {
            Debug.LogError("EvriViaDirectorCamera.Awake() : Invalid operation. This script should be attached to the camera!");
            Destroy(this);
            return;
        }
        _Init();
    }

    private void _Init() {
        _cachedTransform = camera.transform;
        _FindDefaultTarget();

        // distance
        if (_distance == 0.0f) {
            _distance = Vector3.Distance(target.position, center.position);
        }
        if (targetDistance == 0.0f) {
            targetDistance = _distance;
        }

        // position
        if (_position.x == float.PositiveInfinity) {
            _position = target.position;
        }
        else {
            target.position = _position;
        }
        targetPosition = _position;

        // fov
        if (_fov == 0.0f) {
            _fov = camera.fieldOfView;
        }
        if (_targetFov == 0.0f) {
            _targetFov = _fov;
        }
    }

    public Vector3 autoFocusScreenDiv = new Vector3(1.4f, 1.4f);
    public Vector3 autoFocusScreenOffset = new Vector3(-100.0f, 10.0f);

    private void _FindDefaultTarget() {
        if (target == null) {
            Transform parent = _cachedTransform.parent;
            if (parent != null && parent.name.StartsWith("CameraTarget")) {
                target = parent;
            }
            else {
                GameObject targetObject = new GameObject(string.Format("CameraTarget_{0}", name));
                target = targetObject.transform;
                _cachedTransform.parent = target;
            }

            center = new GameObject("center").transform;
            center.parent = target;
            center.position = _cachedTransform.position;
            center.rotation = _cachedTransform.rotation;
            center.localScale = Vector3.one;
            _cachedTransform.parent = center;
        }
    }

    //--------------------------------------------------------------------------------
    // Update
    //--------------------------------------------------------------------------------


    private void _ProcessAutoFocusBattle(float dt) {
        if (autoFocusBattle == true && focus == null) {
            EvriViaController controller = EvriViaController.sharedInstance;
            if (controller == null) {
                _ProcessAutoFocusBattleForTest(dt);
                return;
            }
            EvriViaStageManager stageManager = controller.stageManager;
            float camBattleDist = stageManager.camBattleDist;

		    if (_isPlayingCameraAnim == false) {
			    EvriViaPlayManager playManager = controller.playManager;
			    if (playManager.inBattle == true && playManager.isRunningSlowEffect == false) {
                    Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				    Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

					List<EvriViaUnit> units = new List<EvriViaUnit>();
					units.AddRange(EvriViaController.sharedInstance.playManager.GetHerosBySelectedGroup());

                    EvriViaParty party = EvriViaController.sharedInstance.playManager.otherParty;
					for(int n = 0, count = party.members.Count; n < count; ++n) {
						if(party.members[n].isAlive == true) {
						    units.Add(party.members[n]);
						}
                    }

				    if (units.Count > 0) {
                        int unitCount = 0;
                        Vector3 camLookAt = camera.transform.forward;
                        Vector3 camPosition = camera.transform.position;

						for(int n = 0; n < units.Count; ++n) {
                            EvriViaUnit unit = units[n];

                            if (unit.isAlive == true) {
                                Vector3 unitPosition = unit.cachedTransform.position;
                                unitPosition.y = Mathf.Clamp(unitPosition.y, 0.0f, 5.0f);
                                Vector3 unitPosToCam = unitPosition - camPosition;
                                float dot = Vector3.Dot(camLookAt, unitPosToCam);
                                if (dot <= 0.0f) {
                                    Vector3 pushForward = dot * -camLookAt * 1.1f;
                                    unitPosition += pushForward;
                                }

								Vector3 screenPoint = camera.WorldToScreenPoint(unitPosition);
								screenPoint.x = Mathf.Clamp(screenPoint.x, -2560, 3840);
								screenPoint.y = Mathf.Clamp(screenPoint.y, -1440, 2160);
								screenPoint.z = distance;
								screenPoint.x += autoFocusScreenOffset.x;
								screenPoint.y += autoFocusScreenOffset.y;
								vMin = Vector3.Min(screenPoint, vMin);
								vMax = Vector3.Max(screenPoint, vMax);
								++unitCount;
                            }
						}

						if (unitCount > 0) {
							float x = Mathf.Abs(vMax.x - vMin.x) / Screen.width * autoFocusScreenDiv.x;
							float y = Mathf.Abs(vMax.y - vMin.y) / Screen.height * autoFocusScreenDiv.y;
							float r = Mathf.Max(x, y);
							r = r / _zoomValue;

                            float distance = Mathf.Max(camBattleDist * 0.8f, 20.0f, this.distance * r);
							Vector3 centerScreenPoint = (vMin + vMax) * 0.5f;
							Vector3 centerWorldPoint = camera.ScreenToWorldPoint(centerScreenPoint);
                            Vector3 camAngle = (center.position - target.position).normalized;
							if (camAngle.y != 0.0f) {
								camAngle /= camAngle.y;
							} else {
                                camAngle = Vector3.up;
                            }
							centerWorldPoint += camAngle * (targetPosition.y - centerWorldPoint.y);

                            SetTargetPos(centerWorldPoint);
							SetDistance(distance);
						}
				    }
			    }
            }
		}
	}

	
	private void _ProcessAutoFocusBattleForTest(float dt) {
        if (autoFocusBattle == true && focus == null) {
            if (aiTest == null) {
                return;
            }

            EvriViaStageManager stageManager = aiTest.stageManager;
            float camBattleDist = stageManager.camBattleDist;

		    if (_isPlayingCameraAnim == false) {
				float vMinX = float.MaxValue;
				float vMaxX = float.MinValue;
				float vMinY = float.MaxValue;
				float vMaxY = float.MinValue;

				List<EvriViaUnit> units = new List<EvriViaUnit>();
				units.AddRange(aiTest.myUnits);
				for(int n = 0, count = units.Count; n < count; ++n) {
					EvriViaUnit unit = units[n];
					if(unit != null && unit.tracingReason >= EvriViaUnit.TracingReason.Attack && unit.tracingTarget != null && units.Contains(unit.tracingTarget) == false) {
						units.Add(unit.tracingTarget);
					}
				}

				if (units.Count > 0) {
					int unitCount = 0;
					for(int n = 0; n < units.Count; ++n) {
						EvriViaUnit unit = units[n];
						if (unit.isAlive == true) {
							Vector3 unitPosition = unit.cachedTransform.position;
							unitPosition.y = Mathf.Clamp(unitPosition.y, 0.0f, 5.0f);
							Vector3 screenPoint = camera.WorldToScreenPoint(unitPosition);
							vMinX = Mathf.Min(screenPoint.x, vMinX);
							vMaxX = Mathf.Max(screenPoint.x, vMaxX);
							vMinY = Mathf.Min(screenPoint.y, vMinY);
							vMaxY = Mathf.Max(screenPoint.y, vMaxY);
							++unitCount;
						}
					}

					if (unitCount > 0) {
						float x = Mathf.Abs(vMaxX - vMinX) / (Screen.width * 0.7f);
						float y = Mathf.Abs(vMaxY - vMinY) / (Screen.height * 0.6f);
						float r = Mathf.Max(x, y);
						r = r / _zoomValue;

                        float distance = Mathf.Max(camBattleDist * 0.8f, 25.0f, this.distance * r);
						float xc = (vMinX * 0.85f + vMaxX) * 0.5f;
						float yc = (vMinY + vMaxY * 1.08f) * 0.5f;
						Vector3 c = camera.ScreenToWorldPoint(new Vector3(xc, yc, distance));
                        Vector3 camAngle = (center.position - target.position).normalized;
						if (camAngle.y != 0.0f) {
							camAngle /= camAngle.y;
						} else {
                            camAngle = Vector3.up;
                        }
                        c += camAngle * (targetPosition.y - c.y);

                        SetTargetPos(c);
						SetDistance(distance);
					}
				}
            }
		}
	}
    

    private void _ProcessMoving(float dt) {
        Quaternion rotationX = Quaternion.Euler(_angle.x, 0.0f, 0.0f);
        Quaternion rotationY = Quaternion.Euler(0.0f, _angle.y + _autoRotateYAngle, 0.0f);
        float dt2 = dt * 2.0f * _animationSpeed;

        // lerp distance
        _distance = Mathf.Lerp(_distance, targetDistance, dt2);

        // lerp angle
        _angle = Quaternion.Slerp(Quaternion.Euler(_angle), Quaternion.Euler(_targetAngle), dt2).eulerAngles;

        // lerp fov
        _fov = Mathf.Lerp(_fov, _targetFov, dt2);

        // auto rotate y swing
        if (autoRotateY) {
            _autoRotateYAngle += _autoRotateYSign * _autoRotateYRange * dt * 0.1f;
            if (_autoRotateYAngle > _autoRotateYRange) {
                _autoRotateYAngle = _autoRotateYRange;
                _autoRotateYSign = -1.0f;
            }
            else if (_autoRotateYAngle < -_autoRotateYRange) {
                _autoRotateYAngle = -_autoRotateYRange;
                _autoRotateYSign = 1.0f;
            }
        }

        // focus animation
        if (focus != null) {
            Vector3 focusPosition = focus.position + focusOffset;

            // animate
            if (_focusAnimate) {
                target.position = Vector3.Lerp(target.position, focusPosition, dt2);
            }
            else {
                target.position = focusPosition;
            }
        }
        // lerp position
        else {
            target.position = Vector3.Lerp(target.position, targetPosition, dt2);
        }

        // lerp angle y
        target.rotation = Quaternion.Slerp(target.rotation, rotationY, dt2);

        // set distance solution y angle
        center.localPosition = rotationX * new Vector3(0.0f, 0.0f, -distance / _zoomValue);
        center.localRotation = Quaternion.Slerp(center.localRotation, rotationX, dt2);  // lerp rotation x

        // lerp offset to zero
        _cachedTransform.localPosition -= _lastShakeOffset;
        if (_cachedTransform.localPosition != Vector3.zero) {
            _cachedTransform.localPosition = Vector3.Lerp(_cachedTransform.localPosition, Vector3.zero, dt2);
        }
        if (_cachedTransform.localRotation != Quaternion.identity) {
            _cachedTransform.localRotation = Quaternion.Slerp(_cachedTransform.localRotation, Quaternion.identity, dt2);
        }

        // set fov
        camera.fieldOfView = _fov;
    }

    private void _ProcessShaking(float dt) {
        if (isShaking == true) {
            if (_currentShakeTime < _shakeTime) {
                float scale = (_shakeTime - _currentShakeTime) / _shakeTime;

                if (dt > 0.0f) {
                    Vector3 offset = _lastShakeOffset;
                    offset.x = (UnityEngine.Random.value - 0.5f) * _shakeScale * 0.8f * scale;
                    offset.y = (UnityEngine.Random.value - 0.5f) * _shakeScale * 0.8f * scale;
                    _lastShakeOffset = offset;
                    _cachedTransform.localPosition += offset;
                }
                else {
                    _lastShakeOffset = Vector3.zero;
                }

                _currentShakeTime += dt;
            }
            else {
                _lastShakeOffset = Vector3.zero;
                isShaking = false;
            }
        }
        else {
            _lastShakeOffset = Vector3.zero;
        }
    }

    public virtual void LateUpdate() {
        if (_isPlayingCameraAnim == false && _playEvent == false) {
            float dt = _deltaTime;

            EvriViaController controller = EvriViaController.sharedInstance;
            if (controller == null || (controller.battleUIManager != null && controller.battleUIManager.optionUI.isShowing == false)) {
                _ProcessAutoFocusBattle(dt);
                _ProcessMoving(dt);
                _ProcessShaking(dt);
            }
        }
    }

    //--------------------------------------------------------------------------------
    // Public
    //--------------------------------------------------------------------------------

    public void Shake(float duration, float scale = 0.2f) {
        if (isShaking == false ||
            (isShaking == true && (_shakeTime - _currentShakeTime) <= duration)) {
            isShaking = true;
            _shakeTime = duration;
            _currentShakeTime = 0.0f;
            _shakeScale = scale;
        }
    }

    public void StopShaking() {
        isShaking = false;
        _shakeTime = 0.0f;
        _currentShakeTime = 0.0f;
        _shakeScale = 0.0f;
    }

    public void SetTarget(GameObject go, bool animate = true) {
        if (go != null) {
            SetTargetPos(go.transform.position, animate);
        }
    }

    public void SetTarget(Transform tf, bool animate = true) {
        if (tf != null) {
            SetTargetPos(tf.position, animate);
        }
    }

    public void SetDistance(float newDistance, bool animate = true) {
        if (animate) {
            targetDistance = newDistance;
        }
        else {
            distance = newDistance;
        }
    }

    public void SetTargetPos(Vector3 newPos, bool animate = true) {
        if (animate) {
            targetPosition = newPos;
        }
        else {
            position = newPos;
        }
    }

    public void SetAngleX(float newAngleX, bool animate = true) {
        _targetAngle.x = newAngleX;
        if (animate == false) {
            _angle.x = _targetAngle.x = newAngleX;
            _Apply();
        }
    }

    public void SetAngleY(float newAngleY, bool animate = true) {
        _targetAngle.y = newAngleY;
        if (animate == false) {
            _angle.y = _targetAngle.y = newAngleY;
            _Apply();
        }
    }

    public void SetAngle(Vector3 newAngle, bool animate = true) {
        SetAngleX(newAngle.x, animate);
        SetAngleY(newAngle.y, animate);
    }

    public void SetAngleYSwingRange(float val) {
        _autoRotateYRange = val;
    }
    public void SetFOV(float newFov, bool animate = true) {
        if (animate) {
            targetFov = newFov;
        }
        else {
            fov = newFov;
        }
    }

    public void Zoom(float newZoomValue, bool animate = true) {
        if (animate) {
            targetZoom = newZoomValue;
        }
        else {
            zoomValue = newZoomValue;
        }

        _zoomValue = newZoomValue;
    }

    public void Focus(Transform tf, bool animate = true, Vector3 offset = default(Vector3)) {
        focus = tf;
        focusOffset = offset;
        _focusAnimate = animate;
    }

    private void _Apply() {
        if (target == null || center == null) {
            _Init();
        }
        Quaternion rotationX = Quaternion.Euler(_angle.x, 0.0f, 0.0f);
        Quaternion rotationY = Quaternion.Euler(0.0f, _angle.y + _autoRotateYAngle, 0.0f);

        // set rotation y
        target.rotation = rotationY;

        // set angle x / distance / zoom
        center.localPosition = rotationX * new Vector3(0.0f, 0.0f, -distance / _zoomValue);
        center.localRotation = rotationX;

        // set fov
        camera.fieldOfView = _fov;
    }

    public void PlayCameraAnim(string fileName, int timelineIdx, bool isLocal = false, float speed = 1.0f, bool ignoresTimeScale = false) {
        CameraAnimFile animFile = CameraAnimFileManager.Load(fileName, CameraAnimFile.Directory.Resources);
        if (animFile == null) {
            animFile = CameraAnimFileManager.Load(fileName, CameraAnimFile.Directory.Application);
        }
        if (animFile != null) {
            CameraAnimTimeline timeline = animFile.timelines.Count > timelineIdx ? animFile.timelines[timelineIdx] : null;
            if (timeline != null) {
                CameraAnimTimelineAnimator.AnimationProperties props = new CameraAnimTimelineAnimator.AnimationProperties();
                props.speed = speed;
                props.parent = isLocal ? target : null;
                props.ignoresTimeScale = ignoresTimeScale;
                CameraAnimTimelineAnimator.Play(camera, timeline, props);
            }
            else {
                Debug.LogError(string.Format("Director.PlayCameraAnim({0}, {1}) : Couldn't load timeline.", fileName, timelineIdx));
            }
        }
        else {
            Debug.LogError(string.Format("Director.PlayCameraAnim({0}, {1}) : Couldn't load animation file.", fileName, timelineIdx));
        }
    }

    public void StopCameraAnim(float delay = 0.0f) {
        if (delay > 0.00001f) {
            StartCoroutine(_StopCameraAnimDelayed(delay));
        }
        else {
            CameraAnimTimelineAnimator.Stop(camera);
        }
    }

    private IEnumerator _StopCameraAnimDelayed(float delay) {
        yield return new WaitForSeconds(delay);
        CameraAnimTimelineAnimator.Stop(camera);
    }

    public void SetPlayEvent(bool val) {
        _playEvent = val;
    }
}


public partial class EvriViaDirectorCamera : MonoBehaviour, ICameraAnimTimelineAnimatorEventHandler {
    //--------------------------------------------------------------------------------
    // Delegate methods
    //--------------------------------------------------------------------------------
    public virtual void OnEnable() {
        CameraAnimTimelineAnimator.AddEventHandler(this);
    }

    public virtual void OnDisable() {
        CameraAnimTimelineAnimator.RemoveEventHandler(this);
    }

    private float _deltaTime {
        get {
            float dt = 0.0f;
            if (ignoresTimeScale) {
                dt = Mathf.Min(Time.maximumDeltaTime, Time.unscaledDeltaTime);
            }
            else {
                dt = Time.deltaTime;
            }
            return dt;
        }
    }

    public virtual void OnTimelineStartPlaying(Camera targetCamera, CameraAnimTimeline timeline) {
        if (targetCamera == camera) {
            _isPlayingCameraAnim = true;
        }
    }

    public void OnTimelineAnimationUpdate(Camera targetCamera, CameraAnimTimeline timeline, float progress) {
        if (targetCamera == camera) {
            if (_playEvent == false) {
                _ProcessShaking(_deltaTime);
            }
            _fov = targetCamera.fieldOfView;
        }
    }

    public virtual void OnTimelineStopPlaying(Camera targetCamera, CameraAnimTimeline timeline, bool isComplete) {
        if (targetCamera == camera) {
            _isPlayingCameraAnim = false;
        }
    }
}
