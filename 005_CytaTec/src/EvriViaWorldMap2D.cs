/*
 * Drives the 2D world map view: pans the camera by touch drags, turns a tap on a zone name panel
 * into a switch to the 3D view of that zone, and zooms between an overview and a focused view.
 * Init subscribes the EasyTouch handlers that OnDestroy removes. Drag handlers only set
 * _cameraDrag; Update clamps that target and eases camRoot toward it every frame. SetWorldMap and
 * SetWorldMapTween enter the overview with _isForcus true, SetFocusMap leaves it, and the tweens
 * they start are kept in _tween so the next transition destroys them first.
 */
using UnityEngine;

public class EvriViaWorldMap2D : EvriViaWorldMapBase
{
    /// <summary>
    /// Bounds for the camera target in camRoot local units: x stays within plus or minus maxWidth
    /// (widened by fVal while dragging) and y within plus or minus maxHeight.
    /// </summary>
    public int maxWidth = 11;
    public int maxHeight = 5;

    public UIPanel _panelStage;

    public MeshRenderer _renderPlane;

    public GameObject _goText;

    public GameObject _stormy;

    Vector3 _cameraDrag = Vector3.zero;
    /// <summary>
    /// True while the overview is up; it blocks drags and makes the next tap zoom in.
    /// </summary>
    private bool _isForcus;

    private GameObject _worldMapEffect;

    private GameObject _draggingObject;
    /// <summary>
    /// Extra horizontal slack, 1 during a drag and 0 otherwise; e.g. with maxWidth 11 a drag can
    /// pull x to 12, and after release Update clamps the target back to 11 and eases the camera
    /// there.
    /// </summary>
    private float fVal;

    //카메라 잠금
    private bool isCameraLock = false;

    public enum State
    {
        ZoomOut,
        ZoomIn,
        End
    }

    private State _nowState;

    /// <summary>
    /// Lerp rate per second used by Update; a larger value reaches the target sooner.
    /// </summary>
    private float workSpeed = 5.0f;

    private float _zoomDuration = 0.5f;

    public Vector3 CameraDrag { get { return _cameraDrag; } set { _cameraDrag = value; } }

    public bool IsFocus { get { return _isForcus; } set { _isForcus = value; } }

    private bool _isTween = false;
    public bool IsTween { get { return _isTween; } }

    System.Collections.Generic.List<GoTween> _tween = new System.Collections.Generic.List<GoTween>();

    /// <summary>
    /// Destroys and forgets every stored tween, so a new zoom never runs alongside an old one.
    /// </summary>
    void ClearTween()
    {
        for (int i = 0; i < _tween.Count; i++)
        {
            _tween[i].destroy();
        }
        _tween.Clear();
    }

    void OnDestroy()
    {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_DragStart -= On_DragStart;
        EasyTouch.On_DragEnd -= On_DragEnd;
    }

    /// <summary>
    /// Must run before taps or drags work; clearing touchCameras first makes EasyTouch pick objects
    /// through this map's mainCamera alone.
    /// </summary>
    public void Init()
    {
        _LoadWorldMapEffect();

        EasyTouch.On_SimpleTap += On_SimpleTap;
        EasyTouch.On_Drag += On_Drag;
        EasyTouch.On_DragStart += On_DragStart;
        EasyTouch.On_DragEnd += On_DragEnd;

        EasyTouch.instance.touchCameras.Clear();
        EasyTouch.AddCamera(mainCamera, false);
    }

    private void _LoadWorldMapEffect()
    {
        // The effect is created once; later calls keep the existing one.
        if (_worldMapEffect != null)
        {
            return;
        }

        var prefab = EvriViaResourceManager.Load<GameObject>("UI/ETC/MapEffect");
        if (prefab != null)
        {
            _worldMapEffect = Instantiate(prefab);
            _worldMapEffect.name = "MapEffect";
            // The position is set while the object has no parent, so it is a world position, and
            // assigning the parent afterwards keeps that world position.
            _worldMapEffect.transform.localPosition = new Vector3(-2.5f, -11.5f, -6f);
            _worldMapEffect.transform.parent = transform;
        }
    }
    
    void On_SimpleTap(Gesture gesture)
    {
        // In the overview any tap zooms in instead of selecting a zone.
        if (_nowState == State.ZoomOut)
        {
            if (_isForcus == true)
            {
                SetFocusMap();
                return;
            }
        }

        GameObject _gameObject = gesture.GetCurrentPickedObject();

        if (_gameObject == null || _gameObject.CompareTag("MainNamePanel") == false)
        {
            return;
        }

        SoundManager.PlaySFX("Click");

        // The zone id is the part of the parent's name after the last underscore; e.g.
        // worldmap_stage_1_7 gives 7. A name without an underscore is kept whole, and a value that
        // is not a number does nothing beyond the click sound.
        string str = _gameObject.transform.parent.name;
        int index = str.LastIndexOf('_');
        string zoneId = str.Remove(0, index + 1);

        var ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_WorldButton);
        if (ui == null)
        {
            return;
        }

        int num = 0;

        if (int.TryParse(zoneId, out num))
        {
            EvriViaWorldMapController.sharedInstance.ChangeView(EvriViaWorldMapController.ViewMode.World3D, num);
            SoundManager.StopSFXObject(_stormy);
        }
    }

    void On_DragStart(Gesture gesture)
    {
        if (_isForcus)
        {
            return;
        }

        // Drags are ignored in the overview and during a zoom tween, and only start on objects
        // tagged WorldMap or MainNamePanel.
        if (_isTween)
            return;


        GameObject dragObject = gesture.GetCurrentPickedObject();
        if (dragObject != null)
        {
            if (dragObject.CompareTag("WorldMap") || dragObject.CompareTag("MainNamePanel"))
            {
                _draggingObject = dragObject;
                // gesture 이벤트가 On_Drag() 호출없이 바로 On_DragEnd() 호출될 수 있음 :: 7.1 버전 타겟팅
                _cameraDrag = camRoot.localPosition - new Vector3(gesture.swipeVector.x, gesture.swipeVector.y, 0f) * 0.15f;
                fVal = 1f;
            }
        }
    }

    void On_Drag(Gesture gesture)
    {
        if (_draggingObject != null)
        {
            // Only a drag begun by On_DragStart on a valid object moves the target.
            _cameraDrag = camRoot.localPosition - new Vector3(gesture.swipeVector.x, gesture.swipeVector.y, 0f) * 0.15f;
        }
    }

    void On_DragEnd(Gesture gesture)
    {
        _draggingObject = null;
        fVal = 0f;
    }

    void Update()
    {

        if (isCameraLock == false)
        {
            // Each frame closes a fraction deltaTime times workSpeed of the remaining distance;
            // e.g. about 0.083 at 60 fps, so the camera eases in rather than jumping.
            float speed = Time.deltaTime * workSpeed;
            if (_cameraDrag.x > maxWidth + fVal)
            {
                _cameraDrag = new Vector3((float)maxWidth + fVal, (float)_cameraDrag.y, (float)_cameraDrag.z);
            }


            if (_cameraDrag.x < -maxWidth - fVal)
            {
                _cameraDrag = new Vector3(-maxWidth - fVal, (float)_cameraDrag.y, (float)_cameraDrag.z);
            }



            // Vertical bounds get no drag slack.
            if (_cameraDrag.y < -maxHeight)
            {
                _cameraDrag = new Vector3((float)_cameraDrag.x, (float)-maxHeight, (float)_cameraDrag.z);
            }


            if (_cameraDrag.y > maxHeight)
            {
                _cameraDrag = new Vector3((float)_cameraDrag.x, (float)maxHeight, (float)_cameraDrag.z);
            }


            camRoot.localPosition = Vector3.Lerp(camRoot.localPosition, _cameraDrag, speed);
        }
    }

    /// <summary>
    /// Instant overview without tweens; unlike the tweened version it sizes Camera.main and hides
    /// the first UIRoot's panel.
    /// </summary>
    public void SetWorldMap()
    {
        _isForcus = true;
        _cameraDrag = Vector3.zero;
        camRoot.localPosition = _cameraDrag;
        _panelStage.alpha = 0;

        UIRoot.list[0].GetComponent<UIPanel>().alpha = 0;

        if (leaderUnitGO != null)
        {
            leaderUnitGO.SetActive(false);
        }

        Camera.main.orthographicSize = 13.5f;
    }

    /// <summary>
    /// Tweened overview: the zoom starts at 10 and grows to 13.5 over duration while the plane
    /// fades in from transparent; on completion the 2D camera clears to a solid color and the
    /// controller's 3D camera is disabled.
    /// </summary>
    public void SetWorldMapTween(float duration)
    {
        ClearTween();
        if (leaderUnitGO != null)
        {
            leaderUnitGO.SetActive(false);
        }

        _isForcus = true;
        _isTween = true;

        _cameraDrag = Vector3.zero;
        camRoot.localPosition = _cameraDrag;
        _panelStage.alpha = 0;

        mainCamera.orthographicSize = 10f;

        var tweenConfig = new GoTweenConfig();
        tweenConfig.floatProp("orthographicSize", 13.5f);
        tweenConfig.onComplete(
            t =>
            {
                EvriViaWorldMapController.sharedInstance.worldMap2D.mainCamera.clearFlags = CameraClearFlags.SolidColor;
                EvriViaWorldMapController.sharedInstance.worldMap3D.mainCamera.enabled = false;
            });

        _tween.Add(Go.to(mainCamera, duration, tweenConfig));

        _renderPlane.material.color = new Color(1f, 1f, 1f, 0f);
        tweenConfig = new GoTweenConfig();
        tweenConfig.colorProp("color", new Color(1, 1, 1, 1));
        _tween.Add(Go.to(_renderPlane.material, duration, tweenConfig));

        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.CommonTopAdventure);
        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UserInfo);
        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Obj_WorldButton);

        _goText.SetActive(true);
    }

    /// <summary>
    /// Leaves the overview: restores the plane, HUD and leader unit, and starts a looping
    /// positional sound on _stormy.
    /// </summary>
    public void SetFocusMap(bool tween = true)
    {
        ClearTween();
        SoundManager.PlaySFX("Snd_SE_Chapter_Select", false, 0, float.MaxValue, float.MaxValue);

        if (_stormy == null)
        {
            // When not assigned, _stormy is looked up under the MapEffect object that
            // _LoadWorldMapEffect creates.
            _stormy = transform.FindChild("MapEffect/BCloud").gameObject;
        }

        if (_stormy != null)
        {
            AudioSource source = SoundManager.PlaySFX(_stormy, "Snd_SE_Worldmap_Lighting", true, 0, float.MaxValue, float.MaxValue);
            // Fully 3D sound heard between 2 and 80 units, so its loudness depends on the distance
            // to the listener.
            source.spatialBlend = 1.0f;
            source.minDistance = 2;
            source.maxDistance = 80;
        }

        _renderPlane.material.color = Color.white;
        _isForcus = false;
        // _isTween stays true until OnComplete, which blocks drags during the zoom.
        _isTween = true;
        _panelStage.alpha = 1;

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.CommonTopAdventure);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UserInfo);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_WorldButton);


        if (leaderUnitGO != null)
        {
            leaderUnitGO.SetActive(true);
        }

        if (tween == true)
        {
            mainCamera.orthographicSize = 13.5f;

            var tweenConfig = new GoTweenConfig();
            // Zooms from 13.5 to 5 over _zoomDuration (0.5 seconds); OnComplete(true) then clears
            // _isTween and activates the world button.
            tweenConfig.floatProp("orthographicSize", 5f);
            tweenConfig.onComplete(action => OnComplete(true));

            _tween.Add(Go.to(mainCamera, _zoomDuration, tweenConfig));

            // The camera target moves to the current zone's stage object, so Update pans there
            // while the zoom runs.
            Transform parent = normalStageParent.FindChild(string.Format("worldmap_stage_1_{0}", EvriViaWorldMapController.zoneId));
            _cameraDrag = parent.transform.position;
        }
        else
        {
            // Without a tween the zoom snaps at once and drags are allowed immediately.
            mainCamera.orthographicSize = 5f;
            _isTween = false;
        }

        _goText.SetActive(false);
    }

    void OnComplete(bool isActive)
    {
        _isTween = false;
        EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Obj_WorldButton).SetActive(isActive);
    }

}
