/*
 * Runs the town scene on a 50-column tile grid. It reads per-tile unlock levels from the TileMap
 * text resource and keeps occupancy in _map, where index = row * Width + column. Tiles are named
 * elsewhere by six-digit keys: three row digits, then three column digits. Each owned structure
 * gets one GameObject under _goBuildParent, registered in _dicUserObj by structure sequence. Input
 * arrives through EasyTouch handlers, subscribed only after a three-second intro, and _nowState
 * routes it to map panning (moving _vCamDrag, which UpdateDrag eases _tCam toward) or to dragging
 * a structure under placement. Placement follows a fixed order: OnClickStructureBuild or
 * OnClickMoveBtn parents the model under _goParent and spawns one mark cube per footprint tile,
 * DragObject snaps and recolors them, and a tap on Sprite_OK validates every mark and sends the
 * last mark's key to the Town UI, whose server callbacks update objects and tiles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

#region TownMgr
/// <summary>
/// Awake opens the town HUD screens. Start loads the tile table, caches the UI camera and the pan
/// target, and starts the intro coroutine. OnDestroy removes the EasyTouch handlers that coroutine
/// adds.
/// </summary>
public class TownMgr : MonoBehaviour
{
    #region Value
    /// <summary>
    /// Row stride of _map and of every key-to-index conversion in this class: index = row * Width +
    /// column.
    /// </summary>
    private const int Width = 50;//가로타일 수
    private const int Height = 50;//세로타일 수
    /// <summary>
    /// Edge length of one tile in world units, used by WorldToKeyValue and for mark spacing.
    /// </summary>
    private const int Size = 1;//타일 하나의 크기

    /// <summary>
    /// Scale given to the build-in-progress model when a structure's prefab cannot be loaded.
    /// </summary>
    private const float ObjScale = 0.26f;
    private const float MinCamAngleX = 0;

    /// <summary>
    /// Lower bound on world x in GetMinMaxCheck; since x = column - 25, it keeps snapped columns at
    /// 19 or more.
    /// </summary>
    private const int MinObjPosX = -6; //최소값이 제한되어야함.

    /// <summary>
    /// -1 means nothing is focused; InitVariables resets it, and GetBuildingInfo falls back to it
    /// when called with 0.
    /// </summary>
    private long _nowFocusSeq = -1;             //선택한 오브젝트의 시퀀스
    /// <summary>
    /// During a new build this is the wrapper object holding the Obj model under _goParent; during
    /// a move it is the existing building's object.
    /// </summary>
    public GameObject _goNowObj = null;         //현대 선택된 건물 오브젝트
    /// <summary>
    /// Parent of all placed structures; CreateStructure, BuyTownStructure, MoveCancel and
    /// InitVariables put objects here.
    /// </summary>
    public GameObject _goBuildParent = null;    //배치된 구조물들의 부모
    /// <summary>
    /// Snapped to grid positions while dragging; the object being placed and its mark cubes are its
    /// children, so they move together.
    /// </summary>
    public GameObject _goParent = null;         //건설중인 오브젝트 부모 (배치될 오브젝트)
    /// <summary>
    /// Its first child becomes _tCam, the pan target that UpdateDrag eases every frame.
    /// </summary>
    public Transform viewTf = null;
    /// <summary>
    /// Cleared while the focus-in tween runs, which makes taps and further focus calls return
    /// early.
    /// </summary>
    public bool playTween = true;
    /// <summary>
    /// Keyed by six-digit tile key and filled from the TileMap resource; any tile missing here is
    /// never buildable.
    /// </summary>
    private Dictionary<string, stTownTileInfo> _dicTileOpenInfo = new Dictionary<string, stTownTileInfo>(); //Tile Info.
    /// <summary>
    /// Keyed by structure sequence; each object is also named with that sequence, which
    /// On_SimpleTap parses back from a tapped model's parent.
    /// </summary>
    private Dictionary<long, GameObject> _dicUserObj = new Dictionary<long, GameObject>();         // 가지고 있는 구조물들을 담은 Dic
    /// <summary>
    /// Linear 0 to 1 curve used as the easing for both focus tweens.
    /// </summary>
    public AnimationCurve _aniCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));


    public GameObject _goAirShip = null;
    /// <summary>
    /// Its active state marks a placement or move in progress; the default tap branch cancels that
    /// work when it is active.
    /// </summary>
    public GameObject _goMakeBtn = null;  //Tmp.

    /// <summary>
    /// Passed to EvriViaUIRaid.CheckAllowedRaid before the raid screen may open.
    /// </summary>
    public int raidId;
    public bool townZoomIn;
    /// <summary>
    /// Drag mode chosen by On_DragStart and read by On_Drag.
    /// </summary>
    public State _nowState;
    /// <summary>
    /// Footprint and prefab data of the structure being placed or moved; DragObject, CreateMark and
    /// MakeBuildRequest read it.
    /// </summary>
    private GdTownStructure _structureInfo;
    /// <summary>
    /// Used by GetPickGo so that taps and drags over UI colliders are not applied to the world.
    /// </summary>
    private Camera _uiCam;

    #endregion

    public long NowFocusSeq
    {
        get { return _nowFocusSeq; }
    }

    #region Properties
    #region Map
    /// <summary>
    /// One entry per tile, indexed row * Width + column; isUse 1 marks a tile taken and objID holds
    /// the owning sequence as text.
    /// </summary>
    private stMap[] _map = new stMap[Width * Height];//맵배치정보 (임시)
    #endregion

    #region Mark
    /// <summary>
    /// Mark cubes currently shown, one per footprint tile, in row-major order; each is named with
    /// its tile key, and the last one holds the footprint's lowest row and column, which is the
    /// position sent to the server.
    /// </summary>
    private List<GameObject> _listMark = new List<GameObject>();
    /// <summary>
    /// Deactivated mark cubes kept for reuse by CreateMark.
    /// </summary>
    private List<GameObject> _listMarkTemp = new List<GameObject>();
    #endregion

    #region Botton
    /// <summary>
    /// True for a new purchase; OnClickStorageObj sets it false so confirming places a stored
    /// structure instead.
    /// </summary>
    private bool _isBuild = true; //건축이냐 이전이냐.
    #endregion

    #region Color
    private Color _colorOk = Color.green;
    private Color _colorNo = Color.red;
    #endregion

    #region Grid
    public GameObject GoTown
    {
        get
        {
            if (_goTown == null)
            {
                _goTown = GameObject.Find("TownIsland");
                if (_goTown == null)
                {
                    Debug.LogError("Find Error!");
                }
            }
            return _goTown;
        }
        set { _goTown = value; }
    }
    #endregion
    #region Position
    /// <summary>
    /// Saved by OnClickMoveBtn and restored by MoveCancel.
    /// </summary>
    private Vector3 _vObjPosTemp = Vector3.zero;     //시작시 건물의 위치를 임시로 가지고 있는 녀석
    #endregion

    #region FirstCam
    #region Color
    /// <summary>
    /// SetGrid compares the end color against this value to decide whether to hide the grid.
    /// </summary>
    private Color _colorAlpha = new Color(1, 1, 1, 0);
    private Color _colorNormal = new Color(1, 1, 1, 1);
    #endregion
    #endregion

    #region TouchCam
    /// <summary>
    /// Setting the level updates scene dressing and the visible grid sections before storing the
    /// value that IsMake reads to decide which tiles are unlocked.
    /// </summary>
    public int TownHallLevel
    {
        get { return _townHallLevel; }
        set
        {
            GameObject go = GoTown;
            Transform tf = null;
            GameObject child = null;

            // For each level from 2 up to the new value, hides every active child of the island
            // child named after that level; for value 3 that means the children of "2" and "3". A
            // missing level child is logged and skipped.
            for (int i = 2; i <= value; i++)
            {
                tf = go.transform.FindChild(i.ToString());
                if (tf == null)
                {
                    Debug.LogError("FindError!");
                    continue;
                }

                for (int j = 0; j < tf.childCount; j++)
                {
                    child = tf.GetChild(j).gameObject;

                    if (child.activeSelf == true)
                    {
                        child.SetActive(false);
                    }
                }
            }

            Transform tf2 = null;

            // Grid children whose names parse as integers are shown up to the level and hidden
            // above it. Level 3 shows "1" to "3" and hides "4"; non-numeric names are left alone.
            tf = GoGrid.transform;
            int indexer = 0;
            for (int i = 0; i < tf.childCount; i++)
            {
                tf2 = tf.GetChild(i);
                if (int.TryParse(tf2.name, out indexer) == false)
                {
                    continue;
                }

                if (indexer > value)
                {
                    tf2.gameObject.SetActive(false);
                }
                else
                {
                    tf2.gameObject.SetActive(true);
                }
            }

            _townHallLevel = value;
        }
    }
    /// <summary>
    /// Resolved once: the island is found by name and its grid7x7 child becomes the cached value;
    /// if that child is missing, the getter logs and returns null.
    /// </summary>
    public GameObject GoGrid
    {
        get
        {
            if (_goGrid == null)
            {
                _goGrid = GameObject.Find("TownIsland");

                Transform tf = _goGrid.transform.FindChild("grid7x7");

                if (tf == null)
                {
                    Debug.LogError("find error!");
                    return null;
                }

                _goGrid = tf.gameObject;
            }
            return _goGrid;
        }
    }

    private GameObject _goTown;
    private GameObject _goGrid;

    /// <summary>
    /// IsMake accepts a tile only if its open level is at most this value minus one.
    /// </summary>
    public int _townHallLevel; //타운홀 레벨
    #endregion

    #region CameraForZoom
    /// <summary>
    /// Re-read from Camera.main on every access rather than cached.
    /// </summary>
    private Camera _mainCamera
    {
        get { return Camera.main; }
    }
    /// <summary>
    /// Null when the scene has no main camera, so callers reaching the camera transform through it
    /// must have one.
    /// </summary>
    private Transform _mainCamTf
    {
        get
        {
            if (Camera.main == null)
            {
                return null;
            }
            else
            {
                return Camera.main.transform;
            }
        }
    }
    #endregion
    #region Obj_Info
    /// <summary>
    /// A seq of 0 means the currently focused structure. An unregistered sequence is logged and
    /// returns null; otherwise the TownBuildingInfo on the structure's object is returned.
    /// </summary>
    public TownBuildingInfo GetBuildingInfo(long seq = 0)
    {
        GameObject go = null;
        if (seq == 0)
        {
            seq = _nowFocusSeq;
        }

        if (_dicUserObj.TryGetValue(seq, out go) == false)
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", seq));
            return null;
        }
        TownBuildingInfo tBuilding = go.GetComponent<TownBuildingInfo>();
        return tBuilding;
    }
    #endregion
    #region Highlight

    private GameObject _goHighlight = null; //Focus가 지정된 Highlight 오브젝트 (아이템 업그레이드 할때 보여줄 오브젝트)
    #endregion
    #region CameraSetting
    #region FirstCam

    /// <summary>
    /// Found by the object name FirstCam the first time EnableFirstCam runs.
    /// </summary>
    private Camera _camFirst;
    /// <summary>
    /// Outline width given to a highlight component when EnableHighlight first adds it.
    /// </summary>
    private float outline = 0.1f;
    /// <summary>
    /// Added to a structure's position by FocusStrcture: 1.5 units left and 1 forward.
    /// </summary>
    private Vector3 _vfocusAddValue = new Vector3(-1.5f, 0, 1);
    #endregion
    #region SecondCam
    /// <summary>
    /// Pan target moved by UpdateDrag; taken from viewTf's first child in Start.
    /// </summary>
    private Transform _tCam;
    /// <summary>
    /// Zoom limits on the camera's local z: -80 is farthest out, -34 closest in.
    /// </summary>
    public int zoomInMin = -80;
    public int zoomInMax = -34;
    public float fVal = 0;
    /// <summary>
    /// Half-size of the square the pan target may move in; x may also exceed it by fVal.
    /// </summary>
    public float MaxCameraRange = 35;
    private Material _mat;
    /// <summary>
    /// Fraction factor per second for easing _tCam toward _vCamDrag.
    /// </summary>
    private float _camSpeed = 11;

    /// <summary>
    /// Collider size given to every structure model created here, centred 0.15 units up.
    /// </summary>
    private Vector3 _vColliderSize = new Vector3(1f, 0.3f, 1f);
    /// <summary>
    /// Pan target on the ground; written by drags, taps and focus calls and clamped in UpdateDrag.
    /// </summary>
    public Vector3 _vCamDrag = Vector3.zero;
    #endregion
    #endregion
    #region Appear

    /// <summary>
    /// True until AddTouchEvent finishes its delay; until then taps, drags, Update and the CamDrag
    /// setter do nothing.
    /// </summary>
    bool _isAppear = true;
    #endregion
    #region Layer
    /// <summary>
    /// Layer given to the structure under placement and to its mark cubes.
    /// </summary>
    private int FirstLayerIdx = 18;
    #endregion
    #region Obj Position
    /// <summary>
    /// Extra offset added to the pan target in OnClickStructure.
    /// </summary>
    public Vector3 _vPos = new Vector3(3f, 0, 3f);
    /// <summary>
    /// Last screen position used for map panning; On_Drag replaces it after each step.
    /// </summary>
    private Vector3 _vPickTemp = Vector3.zero;
    /// <summary>
    /// Pan step per drag event while a structure drag sits near a screen edge.
    /// </summary>
    public float cameraDragSpeed = 0.25f; //카메라 이동속드
    /// <summary>
    /// Width in pixels of the screen-edge band that triggers edge panning during a structure drag.
    /// </summary>
    public float _panningPos = 100;
    /// <summary>
    /// Camera z and finger distance captured when a pinch starts; later frames scale from these.
    /// </summary>
    private float _zoomStartZ = 0;
    private float _zoomStartDist = 0;
    private bool _animation = false; //구조물 배치시 애니메이션 중인지 아닌지 체크하는 변수
    /// <summary>
    /// Previous progress value, compared by ChangeProgress with _lastProgress.
    /// </summary>
    private float _currentProgress = -1;
    private float _lastProgress=0;
    /// <summary>
    /// Target camera z that Zoom() eases toward each frame; wheel, pinch and focus-out write it.
    /// </summary>
    private float _zoomValue = -50;
    public float _zoomSpeed = 10;
    public float _zoomTestValue = 0.2f;
    /// <summary>
    /// Zoom target set when building starts or a structure is focused; Update clamps it into
    /// [zoomInMin, zoomInMax], so -30 ends as -34.
    /// </summary>
    public float _buildZoominValue = -30;
    /// <summary>
    /// Dead band around the zoom target inside which Zoom() stops moving the camera.
    /// </summary>
    public float epsilon = 0.1f;
    /// <summary>
    /// Camera position saved when focus-in begins; focus-out returns to its z, and Vector3.zero
    /// means no focus-in has run.
    /// </summary>
    Vector3 _prePosition = Vector3.zero;
    /// <summary>
    /// Tilt in degrees of the focused close-up, also the lower clamp in _GetProgress.
    /// </summary>
    float _zoomAngle = -32f; //화면 확대시 기본 각도
    /// <summary>
    /// Live tween handles; focus-in and focus-out each cancel the other.
    /// </summary>
    GoTween _tweenFocusIn;
    GoTween _tweenFocusOut;
    GoTweenConfig _configFocusIn;
    float focusInTime = 0.4f;

    GoTweenConfig _configFocusOut;
    bool _focus = false; //포커스가 되었는지 않되었는지 알기위한 플래그변수
    /// <summary>
    /// True from the end of focus-in until focus-out completes; blocks the easing in Zoom().
    /// </summary>
    bool _isCurrentFocus = false;
    #endregion

    #endregion

    #region Override
    #region TownHall
    #endregion

    #region Airship
    #endregion

    /// <summary>
    /// True while the town build tutorial scenario runs; blocks NPC taps, cancel and free taps,
    /// wheel and pinch zoom, and fixes where new structures start.
    /// </summary>
    private bool IsTownTutorial
    {
        get;
        set;
    }
    #endregion

    #region Function

    /// <summary>
    /// Current highlighted structure; assigning it toggles outlines on the old and new objects.
    /// </summary>
    private GameObject GoHighlight
    {
        get
        {
            return _goHighlight;
        }
        set
        {
            // Assigning the object already highlighted does nothing. A different object turns its
            // outline on and the previous one's off, while null just turns the previous one off.
            if(value == _goHighlight && _goHighlight != null)
            {
                return;
            }
            //start
            if (value != null)
            {
                EnableHighlight(value, true);
                EnableHighlight(_goHighlight, false);

                EnableFirstCam(false);
            }
            else if (value == null) //end
            { //null이 들어오면 해당오브젝트를 비활성화
                EnableHighlight(_goHighlight, false);

                EnableFirstCam(true);
            }

            _goHighlight = value;
        }
    }

    /// <summary>
    /// Adds the highlight component on first use with the configured outline width, then only
    /// toggles its enabled flag. Null is ignored, which lets GoHighlight pass an empty previous
    /// highlight.
    /// </summary>
    private void EnableHighlight(GameObject go, bool isEnable)
    {
        if (go == null)
        {
            return;
        }

        EvriViaHighlightingEffect highlight = go.GetComponent<EvriViaHighlightingEffect>();

        if (highlight == null)
        {
            highlight = go.AddComponent<EvriViaHighlightingEffect>();
            highlight.outline = outline;
        }
        highlight.enabled = isEnable;
    }

    /// <summary>
    /// Looks up and caches the camera on the object named FirstCam the first time it is needed.
    /// </summary>
    private void EnableFirstCam(bool isActive)
    {
        if (_camFirst == null)
        {
            var findCam = GameObject.Find("FirstCam");
            if (findCam != null)
            {
                _camFirst = findCam.GetComponent<Camera>();
            }
        }
    }

    public Vector3 CamDrag
    {
        get 
        {
            return _vCamDrag;
        }

        // Writes are dropped during the intro, so FocusStrcture cannot move the view before input
        // is live.
        set 
        {
            if (_isAppear == true)
                return;

            _vCamDrag = value;
        }
    }

    public bool IsAppear
    {
        get { return _isAppear; }
        set { _isAppear = value; }
    }

    #region Unity Func
    /// <summary>
    /// Stamps a vSize x hSize footprint starting at mainIndex, stepping Width per row. For
    /// mainIndex 634 (row 12, column 34) and a 2x2 structure it writes 634, 635, 684 and 685. isUse
    /// 1 marks tiles taken and 0 frees them.
    /// </summary>
    void SetTile(GdTownStructure gdTownStructure, long structureSeq, int mainIndex, sbyte isUse)
    {
        for (int v = 0; v < gdTownStructure.vSize; v++)
        {
            for (int h = 0; h < gdTownStructure.hSize; h++)
            {
                _map[mainIndex + v * Width + h] = new stMap(structureSeq.ToString(), isUse);
            }
        }
    }

    /// <summary>
    /// Takes a position stored as an integer, so leading zeros are gone: 12034 is padded to
    /// "012034", giving row 12, column 34 and mainIndex 634.
    /// </summary>
    void SetTile(GdTownStructure gdTownStructure, long structureSeq, string position, sbyte isUse)
    {
        string keyValue = string.Empty;
        for (int i = position.Length; i < 6; i++)
        {
            keyValue += "0";
        }
        position = keyValue + position;

        // Remove(3, 3) keeps the first three digits (row) and Remove(0, 3) keeps the last three
        // (column); every key parser in this class splits keys this way.
        keyValue = position.Remove(3, 3);
        int indexY = Convert.ToInt32(keyValue);
        keyValue = position.Remove(0, 3);
        int indexX = Convert.ToInt32(keyValue);
        int mainIndex = indexY * Width + indexX;

        SetTile(gdTownStructure, structureSeq, mainIndex, isUse);
    }

    /// <summary>
    /// Mirrors the four subscriptions made at the end of AddTouchEvent, so the static EasyTouch
    /// events stop calling this component after it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_DragStart -= On_DragStart;
        EasyTouch.On_DragEnd -= On_DragEnd;

    }

    /// <summary>
    /// Fades in from white only when arriving from the Main scene, then opens the town, town
    /// button, top bar and user info screens before the start UI helper runs.
    /// </summary>
    void Awake()
    {
        if (Global.prevSceneName.Equals("Main") == true)
        {
            EvriViaUIFade fade = (EvriViaUIFade)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_Fade, true);
            fade.color = Color.white;
            fade.delay = 0.5f;
            fade.alpha = 1f;
            fade.Hide();
        }

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Town, true);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.TownMainBtn, true);

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_CommonTop, true);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UserInfo, true);
        GlobalFunc.GetInstance().ShowStartUI();
    }

    /// <summary>
    /// InitLoadTile runs first so the unlock table exists before any placement check. EasyTouch's
    /// camera list is then reset to just the main camera, so gestures pick world objects.
    /// </summary>
    void Start()
    {
        InitLoadTile(); //Server Load
        _uiCam = GameObject.Find("UI Root/Camera").GetComponent<Camera>();
        StartCoroutine(AddTouchEvent());
        // viewTf must be assigned and have a child before Start, because UpdateDrag moves this
        // transform every frame.
        _tCam = viewTf.transform.GetChild(0);
        EasyTouch.instance.touchCameras.Clear();
        EasyTouch.AddCamera(Camera.main);

        SoundManager.PlaySFX("Snd_SE_Town_Enter");
    }

    /// <summary>
    /// Intro sequence. A full-screen collider screen blocks the UI for three seconds; then input
    /// handlers are attached, the attendance popup or the tutorial and mission flow is chosen, and
    /// the notice page may open. Finally _isAppear is cleared, which unlocks taps, drags, Update
    /// and CamDrag.
    /// </summary>
    IEnumerator AddTouchEvent()
    {
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider);

        bool completedTutorial = DataManager.instance.UdUserInfo.IsCompletedTutorial();
        // Users who have not finished the tutorial get the town button banner hidden;
        // _Tutorial_TownBuild shows it again when its scenario ends.
        if (completedTutorial == false)
        {
            var mainBtn = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn);
            if (mainBtn != null)
            {
                if (mainBtn.banner != null)
                {
                    mainBtn.banner.SetActive(false);
                }
            }
        }

        yield return new WaitForSeconds(3);
        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);

        //zoom in 활성화.
        townZoomIn = true;
        // The zoom target starts at the camera's current z so the first Update does not ease the
        // camera away from its scene position.
        if (_mainCamTf != null)
        {
            _zoomValue = _mainCamTf.localPosition.z;
        }
        EasyTouch.On_SimpleTap += On_SimpleTap;
        EasyTouch.On_Drag += On_Drag;
        EasyTouch.On_DragStart += On_DragStart;
        EasyTouch.On_DragEnd += On_DragEnd;

        // When attendance is due, the tutorial and mission flow runs later from the attendance
        // popup's close callback; otherwise it runs now.
        if (Global.showAttention)
        {
            _ShowAttendanceCheck();
        }
        else
        {
            _OnCloseAttendanceCheck();
        }

        _ShowNoticeWebView();
        
        _isAppear = false;

        yield break;
    }

    /// <summary>
    /// The global close callback is set only when none is registered, so an existing handler is
    /// kept.
    /// </summary>
    private void _ShowAttendanceCheck()
    {
        if (Global.actionCloseAttendanceCheck == null)
        {
            Global.actionCloseAttendanceCheck = _OnCloseAttendanceCheck;
        }
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_PopupAttendanceCheck);
    }

    /// <summary>
    /// A tutorial scenario takes priority; the mission clear screen opens only when
    /// _CheckTutorialScenario starts none.
    /// </summary>
    private void _OnCloseAttendanceCheck()
    {
        if (!_CheckTutorialScenario())
        {
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
        }
    }

    /// <summary>
    /// Shown at most once per launch: the global flag is cleared before the page opens, and only
    /// users who have completed the tutorial see it.
    /// </summary>
    private void _ShowNoticeWebView()
    {
        if (DataManager.instance.UdUserInfo.IsCompletedTutorial() && Global.showsNoticeWebViewOnLaunching)
        {
            Global.showsNoticeWebViewOnLaunching = false;
            GlobalFunc.ShowRENRELIAWebView("https://game.example/notice/list", LocalizationManager.GT_Etc("menu_notification_webview", false));
        }
    }
    #region Tutorial Scenario
    /// <summary>
    /// Returns true when it has started a scenario. For users past the main tutorial, the checks
    /// run in a fixed order and the first match wins: EXP booster, then the equipment tutorial once
    /// Quest1_6 is done, then potion after two or more unit gambles, then unit enchant at rank 5 or
    /// above. Otherwise statusTutorial 12 to 15 starts the town scenario and 18 the town build
    /// scenario.
    /// </summary>
    private bool _CheckTutorialScenario()
    {
        UdUser userInfo = DataManager.instance.UdUserInfo;
        if (userInfo.IsCompletedTutorial() == true)
        {
            if (Global.isTutorialEXPBooster == true)
            {
                _Tutorial_EXPBooster2();
                return true;
            }
            //일정 퀘스트를 닫고 장비강화 튜토리얼.
            if (DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6) &&
                DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.TownEquip) == false)
            {
                _Tutorial_TownEquip();
                return true;
            }
            if (userInfo.IsCompletedConditionalTutorial(TutorialFlags.Potion) == false && userInfo.unitGambleCount >= 2)
            {
                _Tutorial_Potion();
                return true;
            }
            if (userInfo.IsCompletedConditionalTutorial(TutorialFlags.UnitEnchant) == false && userInfo.userRank >= 5)
            {
                _Tutorial_UnitEnchant();
                return true;
            }
        }
        else
        {
            int statusTutorial = DataManager.instance.UdUserInfo.statusTutorial;
            if (statusTutorial == 12 || statusTutorial == 13 ||
                statusTutorial == 14 || statusTutorial == 15)
            {
                _Tutorial_Town();
                return true;
            }
            else if (statusTutorial == 18)
            {
                _Tutorial_TownBuild();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Moves the skip button 76 units down once the scenario loads. When the end callback reports
    /// false, it opens the quest screen through the town main button's inner button, cast to
    /// EvriViaTownMain.
    /// </summary>
    void _Tutorial_Town()
    {
        EvriViaScenarioUI.Show("Tutorial_8_Town", (bool load) =>
        {
            EvriViaScenarioUI.current.skipButton.transform.localPosition += Vector3.down * 76;
        }, (bool end) =>
       {
           if (end == false)
           {
               var ui = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn);
               if (ui != null)
               {
                   if (ui._uiButton != null)
                   {
                       EvriViaTownMain uiQuest = (EvriViaTownMain)ui._uiButton;
                       if (uiQuest != null)
                       {
                           uiQuest.GoQuest();
                       }
                   }
               }
           }
       }
        );
    }

    /// <summary>
    /// 마을 건물 첫 접근
    /// </summary>
    void _Tutorial_TownBuild()
    {
        // Runs without a skip button and with IsTownTutorial set for its whole length. When it
        // ends, attendance is queried from the server, and only a response code of "0" updates
        // showAttention; an isAttention of "Y" also stores the attendance data and flags new mail.
        EvriViaScenarioUI.Show("tutorial_18_town_build", (bool load) =>
        {
            EvriViaScenarioUI.current.disablesSkipButton = true;

            IsTownTutorial = true;
        }, (bool end) =>
        {
            IsTownTutorial = false;

            NetworkManager.CheckAttention(DataManager.instance.UdUserInfo.sNo, (NetworkManager.APIRequest req, NetworkManager.APIResponse res) => {
                NetworkManager.CheckAttentionResult attentionInfo = res.GetData<NetworkManager.CheckAttentionResult>();
                if (attentionInfo.Code.Equals("0") == true)
                {
                    Global.showAttention = (attentionInfo.isAttention ?? string.Empty).Equals("Y");

                    if (Global.showAttention)
                    {
                        DataManager.instance.UdAttentionInfo = attentionInfo.UdAttention;
                        Global.NewMail = true;
                    }
                }

                // Restores the banner hidden in AddTouchEvent, then continues like the normal
                // intro: attendance popup or mission clear, then the notice page.
                var ui = EvriViaUIManager.Inst.GetUI<EvriViaTownMainBtn>(EvriViaUIManager.Kind.TownMainBtn);
                if(ui != null)
                {
                    if (ui.banner != null)
                    {
                        ui.banner.SetActive(true);
                    }
                }

                if (Global.showAttention)
                {
                    _ShowAttendanceCheck();
                }
                else
                {
                    EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
                }

                _ShowNoticeWebView();
            });
        });
    }

    /// <summary>
    /// Equipment tutorial without a skip button; its end reports tutorial completion to the app
    /// tracker and opens mission clear and a notice page.
    /// </summary>
    void _Tutorial_TownEquip()
    {
        EvriViaScenarioUI.Show("tutorial_20_Equip(1)", delegate (bool load)
        {
            EvriViaScenarioUI.current.disablesSkipButton = true;

        }, delegate (bool end)
        {
            EvriViaAppTracker.TraceTutorialComplete();

            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
            GlobalFunc.ShowRENRELIAWebView("http://game.example/notice/detail?docid=10067699&page=2", LocalizationManager.GT_Etc("menu_notification_webview", false));
        });
    }

    /// <summary>
    /// Unit enchant tutorial without a skip button; its end opens mission clear and a notice page.
    /// </summary>
    void _Tutorial_UnitEnchant()
    {
        EvriViaScenarioUI.Show("tutorial_25_unit(1)", delegate (bool load)
        {
            EvriViaScenarioUI.current.disablesSkipButton = true;

        }, delegate (bool end)
        {
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
            GlobalFunc.ShowRENRELIAWebView("http://game.example/notice/detail?docid=10069288", LocalizationManager.GT_Etc("menu_notification_webview", false));
        });
    }

    /// <summary>
    /// Potion tutorial without a skip button; its end opens mission clear.
    /// </summary>
    void _Tutorial_Potion()
    {
        EvriViaScenarioUI.Show("tutorial_37_potion", delegate (bool load)
        {
            EvriViaScenarioUI.current.disablesSkipButton = true;

        }, delegate (bool end)
        {
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionClear);
        });
    }

    /// <summary>
    /// Picks one of two scenarios by whether both the EXP and gold boosters are zero; only the
    /// second one's end callback clears isTutorialEXPBooster.
    /// </summary>
    void _Tutorial_EXPBooster2()
    {
        UdBooster boosterInfo = DataManager.instance.UdBoosterInfo;
        if (boosterInfo.expBooster == 0 && boosterInfo.goldBooster == 0)
        {
            EvriViaScenarioUI.Show("tutorial_38_buster2", delegate (bool load)
            {
                EvriViaScenarioUI.current.disablesSkipButton = true;
            }, delegate (bool end)
            {
            });
        }
        else
        {
            EvriViaScenarioUI.Show("tutorial_38_buster4", delegate (bool load)
            {
                EvriViaScenarioUI.current.disablesSkipButton = true;
            }, delegate (bool end)
            {
                Global.isTutorialEXPBooster = false;
            });
        }
    }
    #endregion Tutorial Scenario

    /// <summary>
    /// 채팅 실패에 대한 팝업을 띄우며, 호출.
    /// </summary>
    private void _ConnectChatServer()
    {
        // Initializes chat and, unless already logged in, sends a LOGIN message. A null reply
        // while the connection is up opens a two-button popup: OK retries by calling this method
        // again and cancel quits the application. Both buttons share one handler that branches on
        // the result.
        EvriViaChatManager.Init(delegate (bool success)
        {
            if (EvriViaChatManager.login == true)
            {
                return;
            }

            BravelyChronicle.SendMessage msg = EvriViaChatManager.NewSendMessage(BravelyChronicle.Method.LOGIN);

            EvriViaChatManager.Send(msg, delegate (BravelyChronicle.SendMessage sp, BravelyChronicle.ReturnMessage rp)
            {
                if (EvriViaChatManager.connected == true && rp == null) //커넥션부터가 안붙은 상황은 팝업 딜레이가 있어서 그렇지 않은 조건 추가함.
                {
                    /* 인터넷 OR PN서버 이상*/
                 
                    EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;
                    info.cancelTitle = LocalizationManager.GT_Etc("Quit", false);
                    info.message = LocalizationManager.GT_Etc("chat_login_failed", false);
                    info.okTitle = LocalizationManager.GT_Etc("Retry", false);
                    info.okHandler = info.cancelHandler = delegate (EvriViaUIPopup.Result resPopup)
                    {
                        if (resPopup.result == true)
                        {
                            _ConnectChatServer();
                        }
                        else
                        {
                            Application.Quit();
                        }
                    };
                    EvriViaUIManager.Inst.ShowPopup(info);
                }
            });

        });
    }
    #endregion

    /// <summary>
    /// 건물 architecture 레이어 셋팅
    /// </summary>
    /// <param name="tParent"></param>
    /// <param name="layer"></param>
    void SetLayer(Transform tParent, int layer)
    {
        // Depth-first walk that sets the layer on every descendant; the root is not changed, so
        // callers also set tParent.gameObject.layer themselves.
        Transform tTemp = null;
        for (int i = 0; i < tParent.childCount; i++)
        {
            tTemp = tParent.GetChild(i);
            tTemp.gameObject.layer = layer;
            if (tTemp.childCount != 0)
            {
                SetLayer(tTemp, layer);
            }
        }
    }

    /// <summary>
    /// Sets box colliders on every registered structure except one named ignoreIdx ("0" by
    /// default). The object under placement keeps its collider on, so CreateMark's call with false
    /// leaves only that object pickable, which lets On_DragStart tell a structure drag from a map
    /// drag.
    /// </summary>
    void SetObjCollider(bool isEnable, int ignoreIdx = 0)
    {
        string ignoreIdxValue = ignoreIdx.ToString();
        TownBuildingInfo tBuilding = null;
        foreach (KeyValuePair<long, GameObject> temp in _dicUserObj)
        {
            if(temp.Value.name == ignoreIdxValue)
            {
                continue;
            }

            tBuilding = temp.Value.GetComponent<TownBuildingInfo>();

            if (_goNowObj != null)
            {
                if (temp.Value == _goNowObj)
                {
                    if (tBuilding != null)
                    {
                        tBuilding.EnableBoxCollider(true);
                    }
                }
                else
                {
                    if (tBuilding != null)
                    {
                        tBuilding.EnableBoxCollider(isEnable);
                    }
                }
            }
            else
            {
                if (tBuilding != null)
                {
                    tBuilding.EnableBoxCollider(isEnable);
                }
            }
        }
    }

    /// <summary>
    /// Tap routing. It returns early during the intro, on multi-touch, while a focus tween holds
    /// playTween false, and when the tap hits a collider seen by the UI camera. Otherwise: no world
    /// pick closes the sub UI, an NPC opens its unit and is focused, a lock prop shows the unlock
    /// popup, and any other object's name selects the action.
    /// </summary>
    void On_SimpleTap(Gesture gesture)
    {
        if (_isAppear == true)
        {
            return;
        }

        if (Input.touchCount > 1)
        {
            return;
        }

        if (playTween == false)
        {
            return;
        }

        EvriViaTownMgr ui = EvriViaUIManager.Inst.GetUI<EvriViaTownMgr>(EvriViaUIManager.Kind.Town);

        Vector3 screenPosition = Input.mousePosition;
        if (Input.touchCount > 0)
        {
            screenPosition = Input.GetTouch(0).position;
        }

        // Checked against the UI camera first so that a tap on an NGUI control is not also applied
        // to the world.
        GameObject sub = GetPickGo(_uiCam, screenPosition);
        if (sub != null)
        {
            return;
        }

        // Get the gameobject on which the mouse click pressed
        GameObject mainGo = gesture.pickedObject;
        if (mainGo == null)
        {
            ui.ShowSubUI(EvriViaTownMgr.KIND.End);
            return;
        }

        if (mainGo.tag.Equals("NPC") == true)
        {
            if (IsTownTutorial)
            {
                return;
            }

            EvriViaTownRoaming script = mainGo.GetComponent<EvriViaTownRoaming>();
            if (script == null)
            {
                Debug.LogError("Null!!");
                return;
            }

            script.OnClickUnit();
            PlayFocusAnimation(true);
            // The pan target is set 1.5 units left and 1.5 forward of the NPC.
            _vCamDrag = mainGo.transform.localPosition + Vector3.left * 1.5f + Vector3.forward * 1.5f;
        }
        else if (mainGo.name == "Props_Lock01") //lockprops.
        {
            if (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript)
            {
                return;
            }

            SoundManager.PlaySFX("Snd_UI_Button_Click");

            Transform tfParent = mainGo.transform.parent;
            // The lock prop's parent name is inserted into the localized unlock-level text.
            EvriViaUIManager.Inst.ShowPopup(string.Format(LocalizationManager.GT_Etc("town_open_level", false), tfParent.name),
                null, null);
        }
        else
        {
            UdTown udTownInfo;
            // Tells a move apart from a new build: only structures already on the server have an
            // entry under the focused sequence, while a new build has _nowFocusSeq -1 after
            // InitVariables.
            bool isExist = DataManager.instance.UdTownInfo.TryGetValue(_nowFocusSeq, out udTownInfo);

            switch (mainGo.name)
            {
                case "AirShip001":
                    SoundManager.PlaySFX("Snd_UI_Button_Click");
                    break;

                // The raid screen opens only when CheckAllowedRaid accepts raidId.
                case "RaidGate001":
                    SoundManager.PlaySFX("Snd_UI_Button_Click");
                    GdDungeonLimitedRank gdlimitedInfo = DataManager.instance.GdDungeonLimitedRankInfo[(int)EvriViaQuest.MAIN_LIMIT_TYPE.RAID];
                    int limitedRank = gdlimitedInfo.limitedRank;

                    if (EvriViaUIRaid.CheckAllowedRaid(raidId) == true)
                    {
                        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Raid);
                    }
                    break;

                case "Sprite_OK"://타운위치변경, 또는 건설
                    if (isExist) //위치변경 보정을 해줘야함... GoParent는 건물의 위치 하지만 실제 디비에 올라가는 위치는 오브젝트의 위치임.
                    {
                        //작업을 시작한다.
                        MoveTownStructure();
                    }
                    else
                    {
                        //작업을 시작한다.
                        MakeBuildRequest();
                    }

                    break;

                case "Sprite_Cancle":
                    if (IsTownTutorial)
                    {
                        return;
                    }

                    SoundManager.PlaySFX("Snd_UI_Button_Click");

                    // Cancelling a move restores the original position and tiles; cancelling a new
                    // build destroys the unsaved object.
                    if (isExist)
                    {
                        MoveCancel(udTownInfo);
                    }
                    else //건물건축임
                    {
                        InitVariables(true);
                    }
                    break;

                default:
                    if (IsTownTutorial)
                    {
                        return;
                    }

                    // A tap elsewhere first cancels any placement in progress, judged by the
                    // confirm button being active.
                    _nowState = State.None;

                    if (_goMakeBtn.activeSelf == true)
                    {
                        if (isExist)
                        {
                            MoveCancel(udTownInfo);
                        }
                        else //신축이면...
                        {
                            InitVariables(true);
                        }
                    }

                    // Structure models sit under an object named by sequence, so the parent name
                    // is parsed. A non-numeric name falls back to 0, which matches only if a
                    // structure with sequence 0 is registered.
                    long key = 0;
                    if (mainGo.transform.parent != null)
                    {
                        if (long.TryParse(mainGo.transform.parent.name, out key) == false)
                        {
                            key = 0;
                        }

                        if (_dicUserObj.ContainsKey(key) == true)
                        {
                            SoundManager.PlaySFX("Snd_SE_Town_Build_Zoom");

                            _nowFocusSeq = key;

                            TownBuildingInfo tBuilding =
                                mainGo.transform.parent.GetComponent<TownBuildingInfo>();

                            if (tBuilding.ClickBuilding() == true)
                            {
                                SoundManager.PlaySFX("Snd_UI_Button_Click");
                            }
                            return;
                        }
                    }

                    // The tap hit something that is not a registered structure: close the sub UI
                    // and tween the camera back out.
                    ui.ShowSubUI(EvriViaTownMgr.KIND.End);
                    PlayFocusAnimation(false);
                    break;
            }
        }     
    }

    /// <summary>
    /// Highlights the focused structure, sets the pan target 1.5 left and 1.5 forward of it plus
    /// _vPos, and starts the focus-in tween. action runs when the tween completes, or at once if a
    /// focus-in tween already exists. An unregistered sequence is logged and nothing happens.
    /// </summary>
    public void OnClickStructure(Action action)
    {
        GameObject go = null;

        if(_dicUserObj.TryGetValue(_nowFocusSeq, out go) == false)
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", _nowFocusSeq));
            return;
        }

        GoHighlight = go;

        //Tween Value
        _vCamDrag = go.transform.localPosition + Vector3.left * 1.5f + Vector3.forward * 1.5f + _vPos;
        PlayFocusAnimation(true, action);
    }

    /// <summary>
    /// Chooses the drag mode when a drag begins. Drags starting over the UI do nothing, and any
    /// other start closes the sub UI and focuses out. Pressing the model under placement drags the
    /// structure; anything else, including empty space, pans the map from the current screen
    /// position.
    /// </summary>
    void On_DragStart(Gesture gesture)
    {
        if (_isAppear == true)
        {
            return;
        }

        if (Input.touchCount > 1)
        {
            return;
        }

        Vector3 screenPosition = Input.mousePosition;
        if (Input.touchCount > 0)
        {
            screenPosition = Input.GetTouch(0).position;
        }
        GameObject sub = GetPickGo(_uiCam, screenPosition);
        if (sub != null)
        {
            return;
        }

        PlayFocusAnimation(false);
        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        ((EvriViaTownMgr)ui).ShowSubUI(EvriViaTownMgr.KIND.End);

        GameObject mainGo = gesture.pickedObject;
        if (mainGo == null)
        {
            _nowState = State.DragMap;
            _vPickTemp = screenPosition;
            return;
        }

        // Placement colliders sit on the Obj child, so comparing its parent with _goNowObj checks
        // whether the press landed on the wrapper being placed.
        if (mainGo.tag.Equals("WorldMap") == true)
        {
            //드래그 할 때 선택된 구조물이 현재 선택된 구조물과 다르다면 맵 드래그.
            if (_goNowObj == mainGo.transform.parent.gameObject)
            {
                //만약 같다면 구조물 드래그
                _nowState = State.DragObj;
            }
            else
            {
                _nowState = State.DragMap;
                _vPickTemp = screenPosition;
            }
        }
        else
        {
            _nowState = State.DragMap;
            _vPickTemp = screenPosition;
        }
    }

    //카메라 드래그 기능 및 오브젝트 배치 변경 기능 종합.
    //현재 드래그중인 녀석이 옮길 녀석인지 아니면 카메라 드래그인지 판단하여
    //움직일 캐릭터라면 캐릭터를 움직여주고 아니라면 카메라 드래그 시켜준다.
    void On_Drag(Gesture gesture)
    {
        // Both modes ignore input during the intro and on multi-touch; State.None, set at drag
        // end, makes this do nothing.
        if (_isAppear == true)
        {
            return;
        }

        if (Input.touchCount > 1)
        {
            return;
        }

        switch (_nowState)
        {
            case State.DragMap:
                // Raycasts the previous and current pointer positions onto layer 9 and moves the
                // pan target by their difference with y removed, so the ground under the pointer
                // stays put. Previous hit (2,0,3) and current (1,0,5) add (1,0,-2). A missed ray
                // counts as the origin.
                if (Input.mousePosition != _vPickTemp)
                {
                    var prePosition = GetPickGround(Camera.main, _vPickTemp);
                    var currentPosition = GetPickGround(Camera.main, Input.mousePosition);
                    _vPickTemp = Input.mousePosition;
                    var delta = prePosition - currentPosition;
                    delta.y = 0;
                    _vCamDrag += delta;
                }
                break;
            case State.DragObj:
                DragObject();
                break;
        }
    }

    /// <summary>
    /// Moves the structure under placement with the pointer: pans near screen edges, snaps
    /// _goParent to the tile under the pointer, renames each mark to its tile key and colors all
    /// marks. It needs _structureInfo and one mark per footprint tile, both prepared before
    /// CreateMark runs.
    /// </summary>
    private void DragObject()
    {
        if (_goNowObj == null)
        {
            Debug.LogError("error!");
            return;
        }

        //사용자 첵!
        // Get the gameobject on which the mouse click pressed
        Vector3 mPos = Input.mousePosition;
        if (Input.touchCount > 0)
        {
            mPos = Input.GetTouch(0).position;
        }

        // Edge panning moves diagonally in world space. With _panningPos 100 and cameraDragSpeed
        // 0.25, a pointer within 100 pixels of the left edge shifts the target by (-0.25, 0,
        // -0.25) per drag event, and corners add two offsets.
        if (mPos.x < _panningPos)  //화면 왼쪽 구석으로 마우스 이동시.
        {
            _vCamDrag += (Vector3.left + Vector3.back) * cameraDragSpeed;
        }
        if (mPos.x > Screen.width - _panningPos) //화면 오른쪽 구석으로 마우스 이동시
        {
            _vCamDrag += (Vector3.right + Vector3.forward) * cameraDragSpeed;
        }
        if (mPos.y < _panningPos) //화면 아래쪽 구석으로 마우스 이동시
        {
            _vCamDrag += (Vector3.right + Vector3.back) * cameraDragSpeed;
        }
        if (mPos.y > Screen.height - _panningPos) //화면 위쪽 구석으로 마우스 이동시
        {
            _vCamDrag += (Vector3.left + Vector3.forward) * cameraDragSpeed;
        }

        //현재 마우스가 찍는 위치의 그리드 값을 가지고온다.
        string keyValue = GetKeyValue(mPos);
        // The key comes from the ground-plane hit clamped by GetMinMaxCheck, so it is always six
        // digits and splits safely below.
        Vector3 pos = GetPosition(keyValue);

        string tempValue = string.Empty;
        tempValue = keyValue.Remove(0, 3);
        int indexX = Convert.ToInt32(tempValue);
        tempValue = keyValue.Remove(3, 3);
        int indexY = Convert.ToInt32(tempValue);

        // Moving the parent carries the model and every mark with it; only the mark names and
        // colors need updating afterwards.
        _goParent.transform.localPosition = pos;

        int listIndexer = 0;
        bool isMakeOk = true;
        for (int v = 0; v < _structureInfo.vSize; v++)
        {
            for (int h = 0; h < _structureInfo.hSize; h++)
            {
                //마크에 키값 넣고
                listIndexer = v * _structureInfo.hSize + h;
                // The footprint extends toward lower rows and columns from the pointer tile. For
                // key "020030" and a 2x2 structure the marks become 020030, 020029, 019030 and
                // 019029, and the last is the footprint's lowest row and column.
                tempValue = string.Format("{0:000}{1:000}", indexY - v, indexX - h);
                _listMark[listIndexer].name = tempValue;

                //현재 마크의 위치가 건축이 가능한지 체크
                Color markColor = IsMake(tempValue) ? Color.white : Color.red;

                if (IsMake(tempValue) == false)
                {
                    if (isMakeOk == true)
                    {
                        isMakeOk = false;
                    }
                }
            }
        }

        //하나라도 이존재 하는 타일이 있다면 전부 색상 변경
        for(int i = 0; i < _listMark.Count; i++)
        {
            // Colors are all-or-nothing: one blocked tile turns every mark red.
            _listMark[i].GetComponent<Renderer>().material.color = isMakeOk ? _colorOk : _colorNo;
        }

    }

    /// <summary>
    /// Ends any drag mode, so later drag events do nothing until a new drag start.
    /// </summary>
    void On_DragEnd(Gesture gesture)
    {
        if (_isAppear == true)
        {
            return;
        }

        if (Input.touchCount > 1)
        {
            return;
        }

        _nowState = State.None;
    }
    /// <summary>
    /// Builds a structure from server data. Its position is an integer key of its lowest row and
    /// column; padded, it gives the map index for SetTile and a key for its highest row and column,
    /// which GetPosition turns into the object's place. Position 12034 with vSize 2 and hSize 3
    /// gives mainIndex 634 and key "013036", placed at (11, 0, 12). Registering a sequence twice
    /// throws.
    /// </summary>
    public void CreateStructure(UdTown townInfo, UdTownStructure udTownStructure)
    {
        GdTownStructure gdInfo = DataManager.instance.GdTownStructureInfo[udTownStructure.structureId];
        GdTownLevelUp gdLevelUp = DataManager.instance.GdTownLevelUpInfo[udTownStructure.structureId];

        string position = townInfo.position.ToString();

        string keyValue = string.Empty;
        string positionKey = string.Empty;
        int indexX;
        int indexY;

        int mainIndex = 0;
        for(int i = position.Length; i < 6; i++)
        {
            keyValue += "0";
        }
        position = keyValue + position;

        keyValue = position.Remove(3, 3);
        indexY = Convert.ToInt32(keyValue);
        mainIndex = indexY * Width;
        indexY = indexY + (gdInfo.vSize - 1);
        positionKey = string.Format("{0:000}", indexY);

        keyValue = position.Remove(0, 3);
        indexX = Convert.ToInt32(keyValue);
        mainIndex += indexX;
        indexX = indexX + (gdInfo.hSize - 1);
        positionKey += string.Format("{0:000}", indexX);

        SetTile(gdInfo, townInfo.structureSeq, mainIndex, 1);
        GameObject go = new GameObject(townInfo.structureSeq.ToString());
        go.transform.parent = _goBuildParent.transform;

        go.transform.localPosition = GetPosition(positionKey);
        // Town hall structures, where structureId / 1000 equals TownHallID, ignore the grid and
        // use a fixed position.
        if (EvriViaTownMgr.TownHallID == udTownStructure.structureId / 1000)
        {
            go.transform.localPosition = new Vector3(-22f, 1.5f, -3f);
        }
        go.tag = "WorldMap";
        GameObject sub = go;

        _dicUserObj.Add(townInfo.structureSeq, sub);

        // A level-1 structure whose build end time has passed but is not marked constructed is
        // completed through the Town UI right away; endBuildUpTime must parse as a DateTime or
        // this throws.
        System.DateTime dateTime = DateTime.Parse(townInfo.endBuildUpTime);
        if (dateTime < EvriViaUserPointManager.dateTime && gdInfo.structureLevel == 1 && udTownStructure.isConstruct == "0")
        {
            EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
            ((EvriViaTownMgr)ui).CompleteBuildUpTownStructure(townInfo.position, townInfo.structureSeq, null);
        }

        TownBuildingInfo tBuilding = sub.GetComponent<TownBuildingInfo>();
        if(tBuilding == null)
        {
            tBuilding = sub.AddComponent<TownBuildingInfo>();
        }
        tBuilding._structureSeq = townInfo.structureSeq;
        tBuilding.Init(3);
    }
    #endregion

    #region TownStructure_UI
    /// <summary>
    /// Points the pan target at a registered structure plus _vfocusAddValue and sets the zoom
    /// target to _buildZoominValue; the sequence must be registered.
    /// </summary>
    public void FocusStrcture(long structureSeq)
    {
        CamDrag = GetBuildingInfo(structureSeq).transform.localPosition + _vfocusAddValue;
        _zoomValue = _buildZoominValue;
    }
    #endregion

    #region Init Load
    /// <summary>
    /// tile을 Asset Folder에서 불러들임.
    /// </summary>
    private void InitLoadTile()
    {
        // Each non-blank line is a tile key and an open level separated by a tab, such as
        // "012034\t2"; lines with fewer than two fields are skipped. A duplicate key makes
        // Dictionary.Add throw and a non-numeric level makes Convert.ToInt32 throw, stopping the
        // load.
        TextAsset tile = Resources.Load("TileMap") as TextAsset;
        string[] tempText = tile.text.Split('\n');
        string[] splitText = null;
        int openLevel = 0;

        for (int i = 0; i < tempText.Length; i++)
        {
            if(tempText[i].Equals(string.Empty))
            {
                continue;
            }

            splitText = tempText[i].Split('\t');

            if(splitText.Length < 2)
            {
                continue;
            }

            openLevel = Convert.ToInt32(splitText[1]);
            _dicTileOpenInfo.Add(splitText[0], new stTownTileInfo(openLevel));
        }
    }
    #endregion
    #region Clear
    /// <summary>
    /// Ends a placement or move. isDestroy destroys _goNowObj outright; otherwise an unsaved object
    /// (no TownBuildingInfo) is destroyed and a registered building goes back under _goBuildParent.
    /// Marks are cleared while _goNowObj is still set, because DeleteMark resets its collider, and
    /// Unity delays Destroy to the end of the frame so the object is still reachable there.
    /// </summary>
    public void InitVariables(bool isDestroy = false)
    {
        if (isDestroy)
        {
            Destroy(_goNowObj);
        }
        else if (_goNowObj != null)
        {
            TownBuildingInfo temp = _goNowObj.GetComponent<TownBuildingInfo>();
            if (temp == null)
            {
                Destroy(_goNowObj);
            }
            else
            {
                _goNowObj.transform.parent = _goBuildParent.transform;
            }
        }

        DeleteMark();
        _goNowObj = null;
        _nowFocusSeq = -1;
        _nowState = State.None;

        if (_goMakeBtn)
        {
            _goMakeBtn.SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// 오브젝트 선택시 그리드가 하얗게 나오기 처리
    /// </summary>
    /// <param name="colorStart"></param>
    /// <param name="colorEnd"></param>
    void SetGrid(Color colorStart, Color colorEnd)
    {
        // Only colorEnd matters: ending at the transparent color hides the grid, and anything else
        // shows it.
        bool isActive = true;

        if (colorEnd == _colorAlpha) //마지막 컬러가 알파면 비활성화
        {
            isActive = false;
        }

        GoGrid.SetActive(isActive);//그리드 활성화
    }

    #region CreateMark
    /// <summary>
    /// Starts a placement view for a vsize x hsize footprint. Small structures get a wider collider
    /// so they are easier to grab: with vsize 1 and box size 1, x and z become 1*2+1 = 3, and with
    /// vsize 2 they become 2; DeleteMark sets them back to 1. Other colliders are switched off, the
    /// grid is shown, and one cube per tile comes from the pool or is created.
    /// </summary>
    void CreateMark(int vsize, int hsize)
    {
        if (_goNowObj != null)
        {
            //건축물 콜라이더 가져옴.
            Transform tfCol = _goNowObj.transform.FindChild("Obj");
            BoxCollider box = tfCol.GetComponent<BoxCollider>();
            Vector3 vec = box.size;
            if (vsize < 3)
            {
                box.size = new Vector3(vec.x * Math.Abs(3 - vsize) + 1, vec.y, vec.z * Math.Abs(3 - vsize) + 1);
            }
            else
            {
                box.size = vec;
            }
        }
        else
        {
            Debug.LogError("Error!");
        }

        SetObjCollider(false);

        if (GoGrid.gameObject.activeSelf == false)
        {
            GoGrid.SetActive(true);
        }

        SetGrid(_colorAlpha, _colorNormal);

        GameObject nTemp = null;

        // The anchor tile is read back from _goParent, so callers must position _goParent first.
        string keyValue = WorldToKeyValue(_goParent.transform.localPosition);
        Vector3 position = GetPosition(keyValue);
        Vector3 vAddValue = new Vector3(0.5f, 0, -0.5f);
        string strTemp = string.Empty;
        strTemp = keyValue.Remove(0, 3);
        int indexX = Convert.ToInt32(strTemp);
        strTemp = keyValue.Remove(3, 3);
        int indexY = Convert.ToInt32(strTemp);
        int listIndexer;

        bool isMakeOk = true;
        if (_mat == null)
        {
            _mat = Resources.Load("TownProfabs/Material/TownMarkMat") as Material;
        }

        for (int v = 0; v < vsize; v++)
        {
            for (int h = 0; h < hsize; h++)
            {
                if (_listMarkTemp.Count == 0)
                {
                    nTemp = GameObject.CreatePrimitive(PrimitiveType.Cube);
                }
                else
                {
                    nTemp = _listMarkTemp[_listMarkTemp.Count - 1];
                    _listMarkTemp.RemoveAt(_listMarkTemp.Count - 1);
                }

                nTemp.SetActive(true);
                nTemp.transform.parent = _goParent.transform;

                _listMark.Add(nTemp);

                nTemp.transform.localScale = new Vector3(1, 0.1f, 1);
                // Cubes step left per column and forward per row, matching the decreasing column
                // and row in their names; the (0.5, 0, -0.5) offset centres each cube on its tile,
                // since GetPosition returns a tile corner.
                nTemp.transform.localPosition = Vector3.left * h * Size + Vector3.forward * v * Size + vAddValue;
                nTemp.transform.localEulerAngles = Vector3.zero;

                listIndexer = v * _structureInfo.hSize + h;

                strTemp = string.Format("{0:000}{1:000}", indexY - v, indexX - h);
                nTemp.name = strTemp;

                //현재 마크의 위치가 건축이 가능한지 체크
                if (IsMake(strTemp) == false)
                {
                    if (isMakeOk == true)
                    {
                        isMakeOk = false;
                    }
                }
            }
        }

        MeshRenderer mTemp = null;
        // Every mark goes on the placement layer. Reading material after assigning _mat gives each
        // renderer its own copy, so tinting marks does not alter the shared asset.
        for (int i = 0; i < _listMark.Count; i++)
        {    
            _listMark[i].layer = FirstLayerIdx;
            mTemp = _listMark[i].GetComponent<MeshRenderer>();
            mTemp.material = _mat;
            mTemp.material.color = isMakeOk ? _colorOk : _colorNo;
        }
    }

    /// <summary>
    /// 마크 지우기
    /// </summary>
    void DeleteMark()
    {
        // Does nothing when no marks exist. Otherwise it sets the placement object's collider x
        // and z back to 1, hides the grid, re-enables all structure colliders and moves the cubes,
        // deactivated, into the pool for CreateMark.
        if (_listMark.Count == 0)
        {
            return;
        }

        if (_goNowObj != null)
        {
            //건축물 콜라이더 가져옴.
            Transform tfCol = _goNowObj.transform.FindChild("Obj");
            BoxCollider box = tfCol.GetComponent<BoxCollider>();
            Vector3 vec = box.size;
            box.size = new Vector3(1, vec.y, 1);
        }
        else
        {
            Debug.LogError("Error!");
        }

        SetGrid(_colorNormal, _colorAlpha);
        
        SetObjCollider(true);

        for (int i = 0; i < _listMark.Count; i++)
        {
            _listMark[i].SetActive(false);
            _listMarkTemp.Add(_listMark[i]);
        }

        _listMark.Clear();
    }
    #endregion

    #region Zoom
    /// <summary>
    /// Adds a force to the camera position with z clamped to [zoomInMin, zoomInMax]. An existing
    /// focus-in tween is cancelled instead, and nothing happens while a tween is running.
    /// </summary>
    void Zoom(Vector3 force)
    {
        if (_tweenFocusIn != null)
        {
            PlayFocusAnimation(false);
            return;
        }

        if (_animation == true)
        {
            return;
        }


        Vector3 position = _mainCamTf.localPosition + force;

        position.z = Mathf.Clamp(position.z, zoomInMin, zoomInMax);

        Vector3 localEulers = _mainCamTf.localEulerAngles;

        _mainCamTf.localEulerAngles = localEulers ;
        _mainCamTf.localPosition = position;
    }

    /// <summary>
    /// Value computed in the latest Update; callers can ask ChangeProgress whether it moved.
    /// </summary>
    public float GetProgress()
    {
        return _lastProgress;
    }

    /// <summary>
    /// Combines zoom and tilt into one number and keeps the previous one for ChangeProgress. The z
    /// share is (z - zoomInMin) / 46 clamped to 0..1, and the tilt adds (angle / -32) * 1.8 with
    /// angle clamped to -32..0. z -57 at angle 0 gives 0.5, and the focus pose (z -17, angle -32)
    /// gives 1 + 1.8 = 2.8.
    /// </summary>
    float _GetProgress()
    {
        _currentProgress = _lastProgress;

        Vector3 position = _mainCamTf.localPosition;
        float x = _mainCamTf.localEulerAngles.x;

        //포지션 Z
        int n = Mathf.Abs(zoomInMax - zoomInMin);
        float xx = position.z - zoomInMin;
        float v = Mathf.Clamp(xx / n, 0, 1);

        //음수 보정
        if (x > 0)
        {
            // localEulerAngles reports 0..360, so 328 becomes -32 here.
            x -= 360;
        }
        //ANGLE X
        float angle = Mathf.Clamp(x, _zoomAngle, 0);


        return v + (angle / _zoomAngle) * 1.8f;
    }

    public bool ChangeProgress()
    {
        return _currentProgress != _lastProgress;
    }
    /// <summary>
    /// 카메라 줌기능 체크
    /// </summary>
    void Update()
    {
        // Per frame: eases the pan target, reads wheel and pinch input only when no front UI is
        // open and no tutorial runs, eases toward the zoom target, updates progress, then clamps
        // the target into [zoomInMin, zoomInMax] for the next frame.
        if (_isAppear == true)
        {
            return;
        }

        UpdateDrag();

        if (_mainCamera == null)
        {
            return;
        }

        if (Input.GetAxisRaw("Mouse ScrollWheel") != 0 && EvriViaUIManager.Inst.GetFrontUI() == null)
        {
            if (IsTownTutorial)
            {
                return;
            }

            PlayFocusAnimation(false);

            Vector3 pos = _mainCamTf.localPosition;
            // One wheel step of 0.1 moves the target 5 units; the Town UI is hidden while zooming.
            _zoomValue += Input.GetAxisRaw("Mouse ScrollWheel") * 50;

            EvriViaUIManager.Inst.GetUI<EvriViaTownMgr>(EvriViaUIManager.Kind.Town).Hide();
        }
        // Pinch with two fingers, or hold Alt and the right mouse button to pinch with a mouse.
        if ((Input.touchCount == 2 && EvriViaUIManager.Inst.GetFrontUI() == null) || (Input.GetMouseButton(1) && Input.GetKey(KeyCode.LeftAlt) && EvriViaUIManager.Inst.GetFrontUI() == null))
        {
            if (IsTownTutorial)
            {
                return;
            }

            Vector3 currentNormal = Vector3.right;
            float dzoom = 0f;

            bool isZoomData = false;

            //actual value computing
            Vector3 curPos1;
            Vector3 curPos2;

            if (Input.touchCount > 0)
            {
                Touch t1 = Input.GetTouch(0);
                Touch t2 = Input.GetTouch(1);

                curPos1 = t1.position;
                curPos2 = t2.position;

                // On touch, a new baseline is taken whenever either finger has just landed.
                isZoomData = (t1.phase == TouchPhase.Began || t2.phase == TouchPhase.Began);
            }
            else
            {
                curPos1 = Input.mousePosition;
                // The mouse path mirrors the cursor through the screen centre, so the distance
                // grows as the cursor moves away from the centre; its baseline is taken only while
                // _zoomStartZ is 0.
                curPos2 = new Vector3(Screen.width - curPos1.x, Screen.height - curPos1.y);
                isZoomData = (_zoomStartZ == 0);
            }

            dzoom = (curPos2 - curPos1).magnitude;
            if (isZoomData == true)
            {
                _zoomStartZ = _mainCamTf.localPosition.z;
                _zoomStartDist = dzoom;
            }

            // Scales the starting z by the inverse distance ratio: starting at -60 and spreading
            // from 200 to 300 pixels gives -60 / 1.5 = -40, closer in, before clamping.
            Zoom(_zoomStartZ, dzoom / _zoomStartDist);

            EvriViaUIManager.Inst.GetUI<EvriViaTownMgr>(EvriViaUIManager.Kind.Town).Hide();
        }

        Zoom();

        // Recomputed after zooming so GetProgress reflects this frame's camera.
        _lastProgress = _GetProgress();

        //Zoom Limit 조건.
        if (_zoomValue < zoomInMin)
        {
            _zoomValue = zoomInMin;
        }
        if (_zoomValue > zoomInMax)
        {
            _zoomValue = zoomInMax;
        }
    }

    /// <summary>
    /// Eases the camera toward (0, 0, _zoomValue) by deltaTime * _zoomSpeed of the gap each frame,
    /// about a sixth at 60 fps with speed 10, which also pulls x and y to 0. It stops within
    /// epsilon of the target z, while a focus close-up holds, and while a tween runs, so it never
    /// fights the tween.
    /// </summary>
    void Zoom()
    {
        Vector3 position = _mainCamTf.localPosition;
        if (_zoomValue - epsilon < position.z && position.z < _zoomValue + epsilon)
        {
            return;
        }

        if (_isCurrentFocus == true)
        {
            return;
        }

        if(_animation == true)
        {
            return;
        }

        position = Vector3.Lerp(position, Vector3.forward * _zoomValue, Time.deltaTime * _zoomSpeed);
        Vector3 localEulers = _mainCamTf.localEulerAngles;

        _mainCamTf.localEulerAngles = localEulers;
        _mainCamTf.localPosition = position;
    }

    /// <summary>
    /// Sets z directly from the pinch and copies it into _zoomValue so the easing in Zoom() does
    /// not pull the camera back.
    /// </summary>
    void Zoom(float startValue, float zoom)
    {
        if (_tweenFocusIn != null)
        {
            PlayFocusAnimation(false);
            return;
        }

        if (_animation == true)
        {
            return;
        }

        Vector3 position = _mainCamTf.localPosition;

        position.z = Mathf.Clamp(startValue / zoom, zoomInMin, zoomInMax);

        _zoomValue = position.z;

        Vector3 localEulers = _mainCamTf.localEulerAngles;

        _mainCamTf.localEulerAngles = localEulers;
        _mainCamTf.localPosition = position;
    }
    #endregion

    /// <summary>
    /// Clamps the pan target to ±MaxCameraRange on z and ±(MaxCameraRange + fVal) on x, then moves
    /// _tCam deltaTime * _camSpeed of the way there; at 60 fps with speed 11 that is about 18% per
    /// frame.
    /// </summary>
    void UpdateDrag()
    {
        //제한 체크 //이동 한도 체크
        if (_vCamDrag.x > MaxCameraRange + fVal)
        {
            _vCamDrag = new Vector3(MaxCameraRange + fVal, _vCamDrag.y, _vCamDrag.z);
        }
        if (_vCamDrag.x < -MaxCameraRange - fVal)
        {
            _vCamDrag = new Vector3(-MaxCameraRange - fVal, _vCamDrag.y, _vCamDrag.z);
        }
        if (_vCamDrag.z < -MaxCameraRange)
        {
            _vCamDrag = new Vector3(_vCamDrag.x, _vCamDrag.y, -MaxCameraRange);
        }
        if (_vCamDrag.z > MaxCameraRange)
        {
            _vCamDrag = new Vector3(_vCamDrag.x, _vCamDrag.y, MaxCameraRange);
        }

        float dist = Vector3.Distance(_tCam.localPosition, _vCamDrag);
        _tCam.localPosition = Vector3.Lerp(_tCam.localPosition, _vCamDrag, Time.deltaTime * _camSpeed);
    }

    /// <summary>
    /// 건물 이전 취소
    /// </summary>
    public void MoveCancel(UdTown udTown = null)
    {
        // Undoes a move. Without a move in progress nothing happens, and with no server record for
        // the focused sequence it falls back to InitVariables. Otherwise marks are cleared while
        // _goNowObj is still set, the building returns to the build parent at the position saved
        // by OnClickMoveBtn, and its stored tiles are marked taken again, since OnClickMoveBtn
        // freed them.
        if (_goNowObj == null)
        {
            return;
        }

        if (udTown == null && DataManager.instance.UdTownInfo.TryGetValue(_nowFocusSeq, out udTown) == false)
        {
            InitVariables(false);
            return;
        }
        DeleteMark();

        _goNowObj.layer = 0;
        SetLayer(_goNowObj.transform, 0);

        _goNowObj.transform.parent = _goBuildParent.transform;
        _goNowObj.transform.localPosition = _vObjPosTemp;
        _goNowObj = null;

        _goMakeBtn.SetActive(false);

        string tempValue = string.Empty;
        string position = string.Empty;

        int indexX;
        int indexY;
        int mainIndex;
        EvriViaTownMgr ui = EvriViaUIManager.Inst.GetUI<EvriViaTownMgr>(EvriViaUIManager.Kind.Town);

        UdTownStructure tTownStructure;
        if(DataManager.instance.udTownStructureInfo.TryGetValue(udTown.structureSeq, out tTownStructure) == false)
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", udTown.structureSeq));
            return;
        }
        GdTownStructure gdTownStructure = DataManager.instance.GdTownStructureInfo[tTownStructure.structureId];

        int tempPosition = 0;
        string tempKeyValue = string.Empty;
        // The Town UI supplies the stored tile key for this sequence, which is split into row and
        // column like every other key.
        ui.GetStrctureIDPosition(udTown.structureSeq, ref tempPosition, ref tempKeyValue);
        position = tempKeyValue;
        tempValue = position.Remove(0, 3);
        indexX = Convert.ToInt32(tempValue);

        tempValue = position.Remove(3, 3);
        indexY = Convert.ToInt32(tempValue);

        mainIndex = indexY * Width + indexX;
        SetTile(gdTownStructure, udTown.structureSeq, mainIndex, 1);

        ui.ShowSubUI(EvriViaTownMgr.KIND.End);
    }

    /// <summary>
    /// 이전
    /// </summary>
    void MoveTownStructure()
    {
        // Sends a move only when every mark is buildable; the last mark's name (lowest row and
        // column) goes out as an integer, so "019029" becomes 19029.
        if (IsMake() == false)
        {
            return;
        }

        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        ((EvriViaTownMgr)ui).MoveTownStructure(System.Convert.ToInt32(_listMark[_listMark.Count - 1].name), _nowFocusSeq);
    }

    /// <summary>
    /// 구매요청
    /// </summary>
    void MakeBuildRequest()
    {
        // Same validation as MoveTownStructure; a new purchase sends the structure id, while a
        // structure placed from storage sends the focused sequence, and _isBuild chooses which.
        if (IsMake() == false)
        {
            return;
        }

        if (_isBuild == true)
        {
            EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
            ((EvriViaTownMgr)ui).BuyTownStructure(System.Convert.ToInt32(_listMark[_listMark.Count - 1].name), _structureInfo.id);
        }
        else
        {
            EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
            ((EvriViaTownMgr)ui).BuildUpTownStructure(System.Convert.ToInt32(_listMark[_listMark.Count - 1].name), _nowFocusSeq);
        }
    }

    /// <summary>
    /// 건축물 설치 검사
    /// </summary>
    /// <returns></returns>
    bool IsMake()
    {
        // True only if every mark passes IsMake(key, row, column); with no marks it returns true.
        int x;
        int y;
        int pos;
        string temp = string.Empty;
        List<int> sharpList = new List<int>();
        for (int i = 0; i < _listMark.Count; i++)
        {
            temp = _listMark[i].name.Remove(0, 3);
            x = Convert.ToInt32(temp);

            temp = _listMark[i].name.Remove(3, 3);
            y = Convert.ToInt32(temp);

            pos = y * Width + x;
            sharpList.Add(pos);

            if (IsMake(_listMark[i].name, y, x) == false)
            {
                return false;
            }
        }

        return true;
    }

    #region Build
    #region Server
    /// <summary>
    /// 구매 처리
    /// </summary>
    /// <param name="udTown"></param>
    public void BuyTownStructure(UdTownStructure udTownStructure, UdTown udTown)
    {
        // Server reply to a purchase or storage placement. The wrapper is renamed to the sequence,
        // moved under the build parent, put back on layer 0, registered if new and given a
        // TownBuildingInfo, and its footprint is marked taken from the last mark. InitVariables
        // runs last because it clears the marks, and the added TownBuildingInfo makes it keep the
        // object.
        _goNowObj.name = udTownStructure.structureSeq.ToString();

        _goNowObj.transform.parent = _goBuildParent.transform;

        _goNowObj.layer = 0;
        SetLayer(_goNowObj.transform, 0);

        if (_dicUserObj.ContainsKey(udTown.structureSeq) == false)
        {
            _dicUserObj.Add(udTown.structureSeq, _goNowObj);
        }

        GdTownStructure gdInfo = DataManager.instance.GdTownStructureInfo[udTownStructure.structureId];

        TownBuildingInfo tBuilding = _goNowObj.GetComponent<TownBuildingInfo>();
        if(tBuilding == null)
        {
            tBuilding = _goNowObj.AddComponent<TownBuildingInfo>();
        }
        tBuilding._structureSeq = udTownStructure.structureSeq;
        tBuilding.Init(0);

        string tempKey = string.Empty;
        string tempKeyValue = string.Empty;
        tempKeyValue = _listMark[_listMark.Count - 1].name;

        tempKey = tempKeyValue.Remove(0, 3);
        int indexX = Convert.ToInt32(tempKey);

        tempKey = tempKeyValue.Remove(3, 3);
        int indexY = Convert.ToInt32(tempKey);

        int mainIndex = indexY * Width + indexX;
        SetTile(gdInfo, udTown.structureSeq, mainIndex, 1);

        InitVariables();
    }

    /// <summary>
    /// 건물 지우기 (창고에 저장)
    /// </summary>
    public void StorageTownStructure(GdTownStructure gdTownStructure, int position, long structureSeq)
    {
        // Removes a structure sent to storage: the object is destroyed and unregistered, and its
        // footprint is freed using the integer position key.
        if (_dicUserObj.ContainsKey(structureSeq) == false)
        {
            Debug.LogError(string.Format("KeyValue Error {0}", structureSeq));
            return;
        }

        Destroy(_dicUserObj[structureSeq]);
        _dicUserObj.Remove(structureSeq);

        SetTile(gdTownStructure, structureSeq, position.ToString(), 0);
    }

    /// <summary>
    /// 금화 수급 애니메이션
    /// </summary>
    /// <param name="structureSeq"></param>
    public void GainResourceTownStructure(long structureSeq)
    {
        // Plays the pickup effect over a structure, creating the GoldEffect child the first time,
        // 2 units up, scaled 0.02 and tilted. Gold and point use fixed icons and sounds, while
        // other items use Ui_Ac_ plus the item icon name. The effect must contain Sprite_Gold_01
        // to Sprite_Gold_05, which all get the icon before the animation plays.
        GameObject goParent = null;
        if (_dicUserObj.TryGetValue(structureSeq, out goParent) == false)
        {
            Debug.LogError("KeyValue Error!");
            return;
        }

        Transform tfEffect = goParent.transform.FindChild("GoldEffect");

        if (tfEffect == null)
        {
            GameObject go = NGUITools.AddChild(goParent, EvriViaResourceManager.Load("UI/Town/GoldEffect") as GameObject);
            go.transform.localPosition = Vector3.up * 2;
            go.transform.localScale = Vector3.one * 0.02f;
            go.transform.localEulerAngles = new Vector3(45, -45, 0);
            go.name = "GoldEffect";
            tfEffect = go.transform;
        }

        if (tfEffect.gameObject.activeSelf == false)
        {
            tfEffect.gameObject.SetActive(true);
        }

        UdTownStructure udTownStructure;
        if(DataManager.instance.udTownStructureInfo.TryGetValue(structureSeq, out udTownStructure) == false)
        {
            Debug.LogError("KeyValue Error!");
            return;
        }

        GdTownStructureAbility ability =
            DataManager.instance.GdTownStructureAbilityInfo[udTownStructure.structureId];

        string key = string.Empty;
        GdItem item = DataManager.instance.GdItemInfo[ability.productionResourceType];
        switch (ability.productionResourceType)
        {
            case (int)TOWN_RESOURCE.GOLD:
                key = "Ui_Nb_GoldEffect";
                SoundManager.PlaySFX("Coin");
                break;

            case (int)TOWN_RESOURCE.POINT:
                key = "Ui_Nb_Icon_Loco";
                SoundManager.PlaySFX("Snd_SE_Get_Stone_02");
                break;

            default:
                key = string.Format("Ui_Ac_{0}", item.iconName);
                switch (item.itemType)
                {
                    case (byte)ITEM_TYPE.CHAR_SOUL_STONE:
                        SoundManager.PlaySFX("Snd_SE_Get_Stone_01");
                        break;
                    default:
                        SoundManager.PlaySFX("Pong");
                        break;
                }
                break;
        }

        Transform child = null;
        UISprite sprite = null;
        for (int i = 0; i < 5; i++)
        {
            child = tfEffect.FindChild(string.Format("Sprite_Gold_0{0}", i + 1));
            sprite = child.GetComponent<UISprite>();
            sprite.spriteName = key;
        }

        tfEffect.GetComponent<Animation>().Play();
    }
    #endregion

    /// <summary>
    /// 해당 KeyValue 건축물을 배치할 수 있는지 테이블 셋팅에 따라 결과값 반환.
    /// </summary>
    /// <param name="keyValue">타일키값.</param>
    /// <returns></returns>
    private bool IsMake(string keyValue, int indexY = -1, int indexX = -1) 
    {
        // A tile is buildable when it is in the tile table, its open level is not -1 and at most
        // town hall level - 1, and _map has it free. At town hall level 3, tiles with open level
        // 0, 1 or 2 pass. Passing row and column skips parsing the key.
        if (_dicTileOpenInfo.ContainsKey(keyValue) == true)
        {
            if (_dicTileOpenInfo[keyValue].openLevel == -1)
            {
                return false;
            }

            if (_dicTileOpenInfo[keyValue].openLevel > _townHallLevel - 1) //타운홀 레벨 - 1 이어야 맞음
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        int mainIndex = 0;

        if (indexY == -1 || indexX == -1)
        {
            string temp = keyValue.Remove(0, 3);
            indexX = Convert.ToInt32(temp);

            temp = keyValue.Remove(3, 3);
            indexY = Convert.ToInt32(temp);
        }

        mainIndex = indexY * Width;
        mainIndex = mainIndex + indexX;

        //isUse가 0이면 빈타일임.(실제로개체 없음, 환경오브젝트는 배치 불가능, 나중에 확장시 변경)
        if (_map[mainIndex].isUse == 1)
        {
            return false;
        }

        return true;
    }

    //건물 변경.
    public void ChangeModel(long structureSeq, int nextStructureID)
    {
        // Swaps a registered structure's Obj model for the model of nextStructureID, looked up in
        // a folder chosen by structure type. A missing prefab is logged and replaced by the
        // build-in-progress model at no offset; otherwise SetPlusPos centres it on the footprint.
        // A ground Area child is created or resized to hSize x vSize when groundEnable is 1.
        GameObject goStructure = null;

        if(_dicUserObj.ContainsKey(structureSeq) == false)
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", structureSeq));
            return;
        }

        goStructure = _dicUserObj[structureSeq];

        Transform child = goStructure.transform.FindChild("Obj");
        if(child != null)
        {
            Destroy(child.gameObject);
        }

        GdTownStructure gdStructrueInfo = DataManager.instance.GdTownStructureInfo[nextStructureID];
        string folder = string.Empty;

        switch(gdStructrueInfo.structureType)
        {
            case (int)TOWN_STRUCTURE_TYPE.EVENT:
                folder = "Town/Event";
                break;
            case (int)TOWN_STRUCTURE_TYPE.DECO:
                folder = "Town/Inven_Deco";
                break;
            default:
                folder = "Town/Inven_Building";
                break;
        }
        // "Town/Event:1021007"
        GameObject wTemp = EvriViaResourceManager.Load(string.Format("{0}:{1}", folder, gdStructrueInfo.structureObjName)) as GameObject; //태그는 world이여야함.

        GameObject obj = null;
        Vector3 value = Vector3.zero;
        if (wTemp == null)
        {
            Debug.LogError(gdStructrueInfo.structureObjName);
            wTemp = EvriViaResourceManager.Load("Town/Inven_Building/buildInProgress") as GameObject; //임시방편으로 건설 중.
        }
        else
        {
            value = SetPlusPos(gdStructrueInfo);
        }

        obj = NGUITools.AddChild(goStructure, wTemp);
        obj.SetActive(true);
        obj.transform.localScale = Vector3.one * gdStructrueInfo.hSize;
        obj.transform.localPosition = value;
        obj.tag = "WorldMap";
        obj.name = "Obj";

        //Collider여부 확인.
        BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
        if (boxCollider == null)
        {
            boxCollider = obj.AddComponent<BoxCollider>();
        }
        boxCollider.center = (Vector3.up * 0.15f);
        boxCollider.size = _vColliderSize;

        Animation ani1 = obj.GetComponentInChildren<Animation>();
        if (ani1 != null)
        {
            AnimationClip clip1 = ani1.clip;
            if (clip1 != null)
            {
                string temp = clip1.name;
                // Starts the clip at a random time within its length so idle animations of
                // neighbouring buildings are out of step.
                ani1[temp].time = UnityEngine.Random.Range(0f, clip1.length * 1000f) / 1000f;
            }
        }


        if (gdStructrueInfo.groundEnable == 1)
        {
            child = goStructure.transform.FindChild("Area");
            if (child == null)
            {
                wTemp = EvriViaResourceManager.Load("Town/Common:Area") as GameObject;
                obj = NGUITools.AddChild(goStructure, wTemp);
                obj.name = "Area";
                child = obj.transform;
            }
            child.localScale = new Vector3(gdStructrueInfo.hSize, 1, gdStructrueInfo.vSize);
            child.localPosition = value + Vector3.up * 0.03f;
        }
    }


    /// <summary>
    /// Offset that centres a model on its footprint relative to the anchor tile corner: x = -hSize
    /// / 2 + 1 and z = vSize / 2 - 1. A 3x3 structure gets (-0.5, 0, 0.5) and a 1x1 gets (0.5, 0,
    /// -0.5), the same offset a single mark uses.
    /// </summary>
    private Vector3 SetPlusPos(GdTownStructure gdTownStructure)
    {
        Vector3 value = Vector3.zero;
        float tempX = gdTownStructure.hSize * -0.5f + Size; //1은 타일 1칸 사이즈 임. 현재는 고정값.
        float tempZ = gdTownStructure.vSize * 0.5f + -Size;
        value = new Vector3(tempX, 0, tempZ);
        return value;
    }

    /// <summary>
    /// Places a structure from storage: runs the new-build setup, then clears _isBuild so
    /// confirming calls BuildUpTownStructure, focuses the stored sequence and names the wrapper
    /// after it.
    /// </summary>
    public void OnClickStorageObj(int structureId, long structureSeq)
    {
        OnClickStructureBuild(structureId);
        _isBuild = false;
        _nowFocusSeq = structureSeq;
        _goNowObj.name = structureSeq.ToString();
    }

    /// <summary>
    /// 신축(부모에 구조물 생성)
    /// </summary>
    /// <param name="structureId">구조물 아이디.</param>
    public void OnClickStructureBuild(int structureId)
    {
        // Starts placing a new structure: sets the build zoom target, cancels any move in progress
        // and resets state. The wrapper starts at the ground point under the screen centre,
        // clamped and truncated to whole units, or at (3, 0, -6) during the tutorial. The model
        // gets the placement layer and a collider, _goNowObj then points at the wrapper, marks are
        // created and the Town UI steps back.
        _zoomValue = _buildZoominValue;
        _isBuild = true;

        if (_goNowObj != null && _goNowObj.GetComponent<TownBuildingInfo>() != null)
        {
            MoveCancel();
        }
        InitVariables();
        _goMakeBtn.SetActive(true);

        Vector3 pos = ScreenToWorldPos(new Vector3(Screen.width / 2f, Screen.height / 2f, 1));
        pos = GetMinMaxCheck(pos);

        //Tutorial 예외 처리.
        if (IsTownTutorial == true)
        {
            pos = new Vector3(3, 0, -6);
        }

        // Casting truncates toward zero, so (3.7, 0, -2.4) becomes (3, 0, -2).
        _goParent.transform.localPosition = new Vector3((int)pos.x, (int)pos.y, (int)pos.z);
        
        _structureInfo = DataManager.instance.GdTownStructureInfo[structureId];

        string folder = string.Empty;
        switch (_structureInfo.structureType)
        {
            case (int)TOWN_STRUCTURE_TYPE.EVENT:
                folder = "Town/Event";
                break;
            case (int)TOWN_STRUCTURE_TYPE.DECO:
                folder = "Town/Inven_Deco";
                break;
            default:
                folder = "Town/Inven_Building";
                break;
        }
        GameObject wTemp = EvriViaResourceManager.Load(string.Format("{0}:{1}", folder, _structureInfo.structureObjName)) as GameObject; //태그는 world이여야함.

        float tempX = 1;
        pos = Vector3.zero;
        if (wTemp == null)
        {
            tempX = ObjScale;
            Debug.LogError(_structureInfo.structureObjName);
            wTemp = EvriViaResourceManager.Load("Town/Inven_Building:buildInProgress") as GameObject; //임시방편으로 건설 중.
        }
        else
        {
            pos = SetPlusPos(_structureInfo);
        }


        GameObject go = new GameObject();
        go.tag = "WorldMap";
        go.transform.parent = _goParent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localEulerAngles = Vector3.zero;

        _goNowObj = NGUITools.AddChild(go, wTemp);
        _goNowObj.name = "Obj";
        _goNowObj.tag = "WorldMap";
        _goNowObj.transform.localScale = Vector3.one * tempX;
        _goNowObj.transform.localPosition = pos;
        _goNowObj.transform.localScale = Vector3.one * _structureInfo.hSize;
        _goNowObj.SetActive(true);
        _goNowObj.layer = FirstLayerIdx; // architecture Layer 셋팅.


        SetLayer(_goNowObj.transform, FirstLayerIdx); //기하학 레이어 설정.

        //Collider여부 확인.
        BoxCollider boxCollider = _goNowObj.GetComponent<BoxCollider>();
        if (boxCollider == null)
        {
            boxCollider = _goNowObj.AddComponent<BoxCollider>();
        }
        boxCollider.center = Vector3.up * 0.15f;
        boxCollider.size = _vColliderSize;

        // From here on _goNowObj is the wrapper, not the model; On_DragStart compares picked
        // parents with it, and later steps rename and reparent it.
        _goNowObj = go; //부모를 잡아준다.

        CreateMark(_structureInfo.vSize, _structureInfo.hSize);

        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        ui.Back();
    }

    /// <summary>
    /// 구조물 위치 변경
    /// </summary>
    public void OnClickMoveBtn()
    {
        // Starts moving the focused structure. Its stored key and id come from the Town UI, and
        // the building is moved under _goParent at its current position, which is saved for
        // MoveCancel, and switched to the placement layer. Its tiles are freed so its own
        // footprint counts as open while dragging, then marks are created.
        if (_nowFocusSeq == -1)
        {
            Debug.LogError("Error!");
            return;
        }

        _goMakeBtn.SetActive(true);
        int temp = 0;
        string tempValue = string.Empty;

        EvriViaUI ui = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Town);
        ((EvriViaTownMgr)ui).GetStrctureIDPosition(_nowFocusSeq, ref temp, ref tempValue);
        ((EvriViaTownMgr)ui).ShowSubUI(EvriViaTownMgr.KIND.End);

        _structureInfo = DataManager.instance.GdTownStructureInfo[temp];

        _goNowObj = _dicUserObj[_nowFocusSeq];
        _vObjPosTemp = _goNowObj.transform.localPosition;

        _goParent.transform.localPosition = _goNowObj.transform.localPosition;
        _goNowObj.transform.parent = _goParent.transform;
        _goNowObj.transform.localPosition = Vector3.zero;

        _goNowObj.layer = FirstLayerIdx;
        SetLayer(_goNowObj.transform, FirstLayerIdx);

        int indexY;
        int indexX;
        int strTemp;

        string keyTemp = string.Empty;
        keyTemp = tempValue.Remove(0, 3);
        indexX = Convert.ToInt32(keyTemp);

        keyTemp = tempValue.Remove(3, 3);
        indexY = Convert.ToInt32(keyTemp);

        strTemp = indexY * Width + indexX;

        for (int v = 0; v < _structureInfo.vSize; v++)
        {
            for (int h = 0; h < _structureInfo.hSize; h++)
            {
                _map[strTemp + v * Width + h].isUse = 0;
                _map[strTemp + v * Width + h].objID = string.Empty;
            }
        }

        CreateMark(_structureInfo.vSize, _structureInfo.hSize);

    }

    /// <summary>
    /// 이전시 필요한. 기존타일비우기 처리
    /// </summary>
    /// <param name="seq"></param>

    public void DestoryObj(long seq, GdTownStructure gdTownStructure, string position) // 기존타일 비우기
    {
        // Same as StorageTownStructure but with a string position key, which SetTile pads and
        // splits.
        GameObject go = null;
        if (_dicUserObj.TryGetValue(seq, out go) == false)
        {
            Debug.LogError(string.Format("KeyValue Error! {0}", seq));
            return;
        }

        Destroy(go);
        _dicUserObj.Remove(seq);

        SetTile(gdTownStructure, seq, position, 0);
    }

    #region TweenPlay
    /// <summary>
    /// Camera focus tweens, skipped while playTween is false. Focus in cancels any focus-out, then
    /// builds a 0.4 second tween to local (0, -9, -17) tilted -32 degrees; if a focus-in tween
    /// already exists, action runs at once. Focus out clears the highlight, cancels focus-in and,
    /// if a start pose was saved, tweens back to its z.
    /// </summary>
    public void PlayFocusAnimation(bool focus = true, Action action = null)
    {
        if (playTween == false)
        {
            return;
        }

        if (focus == true)
        {
            if (_tweenFocusOut != null)
            {
                Go.removeTween(_tweenFocusOut);
                _tweenFocusOut = null;
            }

            //포지션 조정(위)
            //로테이션 조정(앞)
            if (_configFocusIn == null || _tweenFocusIn == null)
            {
                Vector3 vLocalPos = new Vector3(0, -9, -17);
                Vector3 vLocalEu = new Vector3(_zoomAngle, 0, 0);
                _configFocusIn = new GoTweenConfig()
                    .localPosition(vLocalPos)
                    .localRotation(Quaternion.Euler(vLocalEu))
                    .setEaseCurve(_aniCurve)
                    .onBegin(delegate (AbstractGoTween obj)
                    {
                        _prePosition = _mainCamTf.localPosition;

                        // Angles above 0 are shifted negative so a tilt of 350 tweens to -32
                        // through -10 rather than the long way round.
                        if (_mainCamTf.localEulerAngles.x > 0)
                        {
                            _mainCamTf.localEulerAngles -= Vector3.right * 360;
                        }

                        _animation = true;
                        // Taps and further focus calls are ignored until completion sets playTween
                        // back.
                        playTween = false;
                    })
                    .onComplete(delegate (AbstractGoTween obj)
                    {
                        _mainCamTf.localEulerAngles = new Vector3(-32, 0, 0);

                        _animation = false;

                        if (action != null)
                        {
                            action();
                        }

                        playTween = true;
                        // Holding _isCurrentFocus stops Zoom() from easing the camera out of the
                        // close-up.
                        _isCurrentFocus = true;
                    });
                _tweenFocusIn = Go.to(_mainCamTf, focusInTime, _configFocusIn);
            }
            else
            {
                if (action != null)
                {
                    action();
                }
            }
        }
        else
        {
            GoHighlight = null;

            if (_tweenFocusIn != null)
            {
                Go.removeTween(_tweenFocusIn);
                _tweenFocusIn = null;
            }

            if (_tweenFocusOut == null)
            {
                // A zero _prePosition means no focus-in has begun, so there is no pose to return
                // to.
                if (_prePosition != Vector3.zero)
                {
                    _prePosition.y = _prePosition.x = 0;

                    // The zoom target is set to the saved z so Zoom() holds that distance after
                    // the tween; the camera's x and y go back to 0.
                    _zoomValue = _prePosition.z;
                    Vector3 vLocalPos = _prePosition;
                    Vector3 vLocalEu = Vector3.right * 360;

                    _configFocusOut = new GoTweenConfig()
                        .localPosition(vLocalPos)
                        .localEulerAngles(vLocalEu)
                        .setEaseCurve(_aniCurve)
                        .onBegin(delegate (AbstractGoTween obj)
                        {
                            _animation = true;
                        })
                        .onComplete(delegate (AbstractGoTween obj)
                        {
                            if (_mainCamTf != null)
                            {
                                _mainCamTf.localEulerAngles = Vector3.zero;
                            }

                            _animation = false;

                            if (action != null)
                            {
                                action();
                            }

                            _isCurrentFocus = false;
                        });
                    if (_mainCamTf != null)
                    {
                        _tweenFocusOut = Go.to(_mainCamTf, focusInTime, _configFocusOut);
                    }
                }
            }
        }

        _focus = focus;
    }
    #endregion TweenPlay

    #region Position & KeyValue Methods
    /// <summary>
    /// Converts a tile key to the tile's corner position: x = column - 25, z = 25 - row, and y =
    /// 1.5 for columns below 15; shorter keys are zero-padded first. "013036" gives (11, 0, 12) and
    /// "010005" gives (-20, 1.5, 15).
    /// </summary>
    private Vector3 GetPosition(string keyValue)
    {
        string keyTemp = string.Empty;
        for (int i = keyValue.Length; i < 6; i++)
        {
            keyTemp += "0";
        }
        keyValue = keyTemp + keyValue;

        string tempValue;
        string temp = string.Empty;
        tempValue = keyValue.Remove(0, 3);
        temp = keyValue.Remove(3, 3);
        float tempPosX = Convert.ToSingle(tempValue);
        float tempPosY = Convert.ToSingle(temp);
        Vector3 position = Vector3.zero;
        position.x = Convert.ToSingle(tempValue) - 25;
        position.z = -Convert.ToSingle(temp) + 25;

        if (tempPosX < 15)
        {
            position.y = 1.5f;
        }

        return position;
    }

    /// <summary>
    /// Maps a screen point to the key of the tile under it on the ground plane.
    /// </summary>
    private string GetKeyValue(Vector3 screenPos)
    {
        Vector3 hit = ScreenToWorldPos(screenPos);
        return WorldToKeyValue(hit);
    }

    /// <summary>
    /// Keeps a world point inside the buildable area: x from -6 to 24.9 and z from -24.9 to 24.9;
    /// the 0.1 margin keeps the point within column and row 49.
    /// </summary>
    Vector3 GetMinMaxCheck(Vector3 vPos)
    {
        float vMaxPosZ = 25f; //최대 x = 25;
        float vMaxPosX = 25f; //최대 z = 25;

        float epsilonValue = 0.1f;

        if (vPos.x > vMaxPosZ - epsilonValue) { vPos.x = vMaxPosZ - epsilonValue; }
        if (vPos.x < MinObjPosX) { vPos.x = MinObjPosX; }
        if (vPos.z > vMaxPosX - epsilonValue) { vPos.z = vMaxPosX - epsilonValue; }
        if (vPos.z < -vMaxPosX + epsilonValue) { vPos.z = -vMaxPosX + epsilonValue; }
        return vPos;
    }

    /// <summary>
    /// World 좌표를 map key 값으로 리턴
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    private string WorldToKeyValue(Vector3 pos)
    {
        // Clamps the point, then finds column = floor(x + 25) and row = floor(25 - z) by scanning
        // the 50 one-unit cells. (3.4, 0, -2.7) gives column 28 and row 27, key "027028".
        float tempPos = 0;
        int indexX = 0;
        int indexY = 0;
        string keyValue = string.Empty;

        pos = GetMinMaxCheck(pos);

        tempPos = pos.x + 25; //최대 x = 25;
        for (int i = 0; i < Width; i++)
        {
            if (i * Size <= tempPos && tempPos < (i + 1) * Size)
            {
                indexX = i;
                break;
            }
        }

        tempPos = -pos.z + 25; //최대 z = 25;
        for (int i = 0; i < Width; i++)
        {
            if (i * Size <= tempPos && tempPos < (i + 1) * Size)
            {
                indexY = i;
                break;
            }
        }

        if(0 > indexX || indexX > Width)
        {
            return keyValue;
        }
        if(0 > indexY || indexY > Width)
        {
            return keyValue;
        }

        keyValue = string.Format("{0:000}{1:000}", indexY, indexX);

        return keyValue;
    }

    /// <summary>
    /// 스크린 좌표를 World 좌표로 리턴
    /// </summary>
    /// <param name="screenPos"></param>
    /// <returns></returns>
    private Vector3 ScreenToWorldPos(Vector3 screenPos)
    {
        // Intersects the screen ray with the y = 0 plane; a ray parallel to the plane or pointing
        // away from it yields Vector3.zero.
        Vector3 hit = Vector3.zero;

        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        Plane xz = new Plane(Vector3.up, Vector3.zero);

        float enter;
        Vector2 tempMPos = Vector2.zero;

        if (xz.Raycast(ray, out enter))
        {
            hit = ray.GetPoint(enter);
        }
        return hit;
    }

    /// <summary>
    /// 카메라가 필요한 데이터(입력 파라미터)에 맞는 GameObject를 반환합니다.
    /// </summary>
    /// <param name="camera"></param>
    /// <returns></returns>
    GameObject GetPickGo(Camera camera, Vector3 screenPos)
    {
        // Returns the first collider within 300 units along the given camera's ray, on any layer,
        // or null when there is no main camera or no hit.
        if (Camera.main)
        {
            RaycastHit hitInfo;

            Ray ray = camera.ScreenPointToRay(screenPos);
            if (Physics.Raycast(ray, out hitInfo, 300))
            {
                return hitInfo.collider.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// IsWorldObject 확인 후 World일 경우 화면의 좌표값 반환
    /// </summary>
    /// <param name="camera"></param>
    /// <returns></returns>
    Vector3 GetPickGround(Camera camera, Vector3 screenPos)
    {
        // Same raycast limited to layer 9, returning the hit point, or Vector3.zero when nothing
        // is hit.
        if (Camera.main)
        {
            RaycastHit hitInfo;
            Ray ray = camera.ScreenPointToRay(screenPos);
            if (Physics.Raycast(ray, out hitInfo, 300, 1 << 9))
            {
                return hitInfo.point;
            }
        }
        return Vector3.zero;
    }
    #endregion
    #endregion

    /// <summary>
    /// Drag mode kept in _nowState: On_DragStart picks DragObj or DragMap, On_Drag acts on it, and
    /// drag end, cancel and taps reset it to None.
    /// </summary>
    public enum State
    {
        None = 0,
        DragObj = 1,
        DragMap = 2,
        End = 3,
    }
}
#endregion
