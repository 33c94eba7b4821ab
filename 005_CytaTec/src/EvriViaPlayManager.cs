/*
 * Runs one battle session in Unity. It keeps play, round and boss-phase clocks and a countdown
 * timer, and picks the global time scale every frame from the pause, slow-motion, cut-in, drag and
 * manual-control states. EasyTouch events record the touch state and a picked unit; drags then
 * flow through BeginDrag, Drag (fed every frame from Update) and EndDrag, which issue Move or
 * Attack orders and notify the controller. Manual unit control (BeginUnitControl to
 * _EndUnitControl) reuses the same touch path, slows time and limits picks to emphasised targets.
 * Cut-ins and victory sequences run as coroutines, and mode-specific rules are delegated to the
 * EvriViaMode given to Init.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class EvriViaPlayManager : MonoBehaviour {
    public const int TIME_LIMIT_DEFAULT = 90;
    public const int TIME_LIMIT_NORMAL = 60;
    public const int TIME_LIMIT_BOSS = 180;
    public const int TIME_LIMIT_RAID = 600;
    public const int TIME_LEFT_INFINITE = 100010000;
    public System.Action<EvriViaUnit> onUnitDragStart;        // 유닛 드래그 시작하면 호출
    /// <summary>
    /// The third argument tells whether the drag ended in an attack order; EndDrag passes it for
    /// both move drags and skill drags, including cancelled ones where it stays false.
    /// </summary>
    public System.Action<EvriViaUnit, EvriViaUnit, bool> onUnitDragEnd; // 유닛 드래그 끝나면 호출
    private float _playTime = 0;                // 게임플레이 중 소요된 시간 (초) - 일시정지 / 컷인 / 스킬차지는 계산에서 제외됨.
    private float _roundTime = 0;               // 각 라운드별 계산되는 시간 (웨이브별로 시작할때마다 0으로 리셋)
    private float _bossPhaseTime = 0;           // 보스 페이즈때 계산되는 시간. 페이즈 넘어갈때마다 0으로 리셋.
    /// <summary>
    /// Captured once when the class is first initialised; Update compares _touchUpPeriod against it
    /// to decide when a run of taps has lapsed.
    /// </summary>
    public static float DOUBLE_TOUCH_TIME = EasyTouch.GetDoubleTapTime();
    /// <summary>
    /// Set by Init; round resets, the timer, formations, effect pooling and map changes all
    /// delegate to it.
    /// </summary>
    public EvriViaMode mode { get; private set; }
    private Transform _moveArrowPrefab = null;
    private Transform _holdMoveArrowPrefab = null;
    private Transform _moveArrowHold = null;
    private Transform _selectMyUnitPrefab = null;
    private Transform _selectEnemyUnitPrefab = null;
    private Transform _selectMyUnitHealPrefab = null;
    private EvriViaBattleUICutIn _smallCutinEffect = null;
    private EvriViaBattleUICutIn _largeCutinEffect = null;
    private EvriViaTargetIndicator _dragIndicator;
    private EvriViaSkillIndicator _skillIndicator;
    /// <summary>
    /// Held as a SecureValue. The preferredTimeScale setter clamps it to 0..2, and it is the scale
    /// used whenever no other state overrides timeScale.
    /// </summary>
    private CytaTec.SecureValue _preferredTimeScale = new CytaTec.SecureValue(1.0f);
    /// <summary>
    /// Set on every touch start. On_Drag keeps retrying the drag start while the finger stays
    /// inside a small radius of the start point, and clears this once the finger leaves it.
    /// </summary>
    private bool _canDragNearAnyUnit;
    /// <summary>
    /// True while the current touch owns an active indicator; cleared on touch up. Update feeds
    /// positions to Drag, and _UpdateTimeScales slows time, only while this is set.
    /// </summary>
    private bool _draggedUnitOnTouch = false;
    private bool _ignoresAnyDragsOnTouch = false;
    /// <summary>
    /// Backing field of _pickUnit. _UpdateUnitControlPickedUnit writes it directly, bypassing the
    /// setter, so control-mode picks get only a highlight and no target marker.
    /// </summary>
    private EvriViaUnit __pickUnit;
    private bool _touchDown = false;
    /// <summary>
    /// Unscaled seconds since the last counted tap. Update stops advancing it once it reaches
    /// DOUBLE_TOUCH_TIME and then zeroes _touchUpCount, so only taps inside that window add up to a
    /// double tap.
    /// </summary>
    private float _touchUpPeriod;
    private int _touchUpCount = 0;
    /// <summary>
    /// Set by On_Drag during a touch so that the following touch up is not handled as a tap.
    /// </summary>
    private bool _touchDragged;
    private bool _pinch = false;
    /// <summary>
    /// Set by a pinch; the next first-finger touch up only clears it and issues no command.
    /// </summary>
    private bool _zoomed;
    /// <summary>
    /// Finger distance divided by the zoom at pinch start; zero means no baseline has been taken
    /// yet.
    /// </summary>
    private float _pinchStartTwoFingerDistance = 0;
    /// <summary>
    /// Scales that timeScale uses while the slow effect, a touch drag or manual control is active,
    /// respectively.
    /// </summary>
    private float _slowEffectTimeScale = 1f;
    private float _draggingTimeScale = 1f;
    private float _controlTimeScale = 1f;
    EvriViaParty _myParty = new EvriViaParty(EvriViaParty.Type.My);
    EvriViaParty _otherParty = new EvriViaParty(EvriViaParty.Type.Other);
    /// <summary>
    /// Filled by AddMeleeHero and AddRangeHero without duplicates; GetHerosBySelectedGroup returns
    /// these lists themselves for the melee and range groups.
    /// </summary>
    List<EvriViaUnit> _meleeHeros = new List<EvriViaUnit>();
    List<EvriViaUnit> _rangeHeros = new List<EvriViaUnit>();
    List<EvriViaUnit> _playerUnits = new List<EvriViaUnit>();
    /// <summary>
    /// CheckRoundClearCondition requires this list to be empty.
    /// </summary>
    List<EvriViaUnit> _clearCondtionUnits = new List<EvriViaUnit>(); // Round 클리어 조건 몬스터
    /// <summary>
    /// The cut-in coroutine runs on gameController rather than on this component, so _EndCutIn has
    /// to stop it there. _cutinInfo is non-null only while a cut-in is set up.
    /// </summary>
    private Coroutine _cutinCoroutine;
    private _CutInInfo _cutinInfo;

    /// <summary>
    /// One cut-in request, kept so that _EndCutIn can undo what _StartCutIn changed on the unit,
    /// the skill and the effect.
    /// </summary>
    class _CutInInfo {
        public EvriViaUnit gameUnit;
        public EvriViaSkillBase skill;
        public EvriViaBattleUICutIn cutinEffect;
        public float time;
    }

    #region 컨트롤 관련된 프로퍼티
    /// <summary>
    /// MoveAttack lets the player pick a unit or a ground point to move to or attack; Skill picks a
    /// target for _controlSkillId.
    /// </summary>
    public enum ControlType {
        None,
        MoveAttack,
        Skill,
    }
    EvriViaPlayManager.ControlType _controlType = ControlType.None;
    EvriViaUnit _controlUnit;
    int _controlSkillId;
    EvriViaUnit.TargetAreaInfo _controlSkillTargetArea;
    /// <summary>
    /// Rebuilt every frame by _UpdateUnitControlEmphasisTargets while controlling; only units in it
    /// can be picked or accepted as skill targets.
    /// </summary>
    List<EvriViaUnit> _controlEmphasisTargets = new List<EvriViaUnit>();
    #endregion

    #region 드래그 제어 프로퍼티
    public bool allowsSingleTapMove { get; set; }
    /// <summary>
    /// While true, On_DragStart, On_Drag and On_DragEnd ignore the touch. On_TouchUp resets it to
    /// false, and _WaitCutIn sets it when a cut-in cancels a drag, so the rest of that touch cannot
    /// start a new drag.
    /// </summary>
    public bool ignoresAnyDragsOnTouch
    {
        get
        {
            return _ignoresAnyDragsOnTouch;
        }
        set
        {
            _ignoresAnyDragsOnTouch = value; // 터치별로 유닛드래그를 무시하는 프로퍼티. 도달누적하여 함수의 진입에 사용하기 위하여 프로퍼티로 설정함.
        }

    }
    // 이동드래그 제어
    public bool limitsMoveDrag { get; set; }    // ture이면 _acceptedMoveDragUnits에 등록된 유닛들만 이동드래그 가능, false면 제어없음
    /// <summary>
    /// Unit ids checked by IsAllowedMoveDrag when limitsMoveDrag is on. The set itself is exposed,
    /// so callers fill and clear it directly.
    /// </summary>
    public HashSet<int> acceptedMoveDragUnits { get { return _acceptedMoveDragUnits; } }
    HashSet<int> _acceptedMoveDragUnits = new HashSet<int>();
    public bool limitsMoveDragEndPos { get; set; }  // ture이면 moveDragTargetPos에 근접한 위치에서만 드래그 가능, false면 제어없음. (특정구역 지정하게 식으로 사용)
    /// <summary>
    /// With limitsMoveDragEndPos set, EndDrag cancels a move drag whose end point is farther than
    /// moveDragTargetPosOffset from this position.
    /// </summary>
    public Vector3 moveDragTargetPos = Vector3.zero;
    public float moveDragTargetPosOffset = 1.666f;  // 여기서 말하는 위치의 오차를 의미합니다.
    public bool limitsMoveDragTargetUnits { get; set; } // ture이면 _acceptedMoveDragTargetUnits에 등록된 유닛들에만 이동드래그 가능, false면 제어없음. (특정 적에게 공격하게 만들기 식으로 사용)
    /// <summary>
    /// Checked against the drag target's id in EndDrag. While the limit is on, a drag that ends on
    /// ground with no target unit is also cancelled.
    /// </summary>
    public HashSet<int> acceptedMoveDragTargetUnits { get { return _acceptedMoveDragTargetUnits; } }
    HashSet<int> _acceptedMoveDragTargetUnits = new HashSet<int>();
    // 스킬드래그 제어
    public bool limitsSkillDrag
    {
        get;
        set;
    }
    public HashSet<int> acceptedSkillDragUnits { get { return _acceptedSkillDragUnits; } }
    HashSet<int> _acceptedSkillDragUnits = new HashSet<int>();
    #endregion

    #region 이벤트 처리 관련 프로퍼티
    Vector2 _touchStartPos = Vector2.zero;  // 터치 시작 위치.
    /// <summary>
    /// Touch input is accepted only when the option UI is closed, a battle or the tutorial is
    /// running, and no event, slow effect, ignore flag, pinch or cut-in is active. A missing UI
    /// manager counts as the option UI being closed.
    /// </summary>
    private bool _canReceiveTouchEvent
    {
        get
        {
            bool val = true;
            if (gameBattleUIManager != null) // uimanager가 세팅되지 않았거나 값이 없을 경우도 있어, checker 기여.
                val = !gameBattleUIManager.optionUI.isShowing;
            return val && (inBattle || Global.isTutorialMode) && !inEvent && !isRunningSlowEffect && !ignoresTouchEvent && !_pinch && !isPlayingCutIn;
        }
    }
    public bool canReceiveTouchEvent { get { return _canReceiveTouchEvent; } }
    /// <summary>
    /// Uses the same gating as touch input, but it needs inBattle even in the tutorial and does not
    /// exclude an ongoing pinch, so pinch updates keep arriving.
    /// </summary>
    private bool _canPinch
    {
        get
        {
            bool val = true;
            if (gameBattleUIManager != null) // uimanager가 세팅되지 않았거나 값이 없을 경우도 있어, checker 기여.
                val = !gameBattleUIManager.optionUI.isShowing;
            return val && inBattle && !inEvent && !isRunningSlowEffect && !ignoresTouchEvent && !isPlayingCutIn;
        }
    }
    #endregion

    #region 프로퍼티

    /// <summary>
    /// Every subsystem is reached through EvriViaController.sharedInstance, and each of these
    /// getters returns null when the controller is absent.
    /// </summary>
    public EvriViaController gameController { get { return EvriViaController.sharedInstance; } }
    public EvriViaBattleUIManager gameBattleUIManager { get { return gameController != null ? gameController.battleUIManager : null; } }
    public EvriViaDirector gameDirector { get { return gameController != null ? gameController.gameDirector : null; } }
    public EvriViaStageManager gameStageManager { get { return gameController != null ? gameController.stageManager : null; } }
    public int currentRound { get; set; }
    public int totalRound { get; set; }
    public int continueCount { get; set; }
    public bool isBossRound { get; set; }
    public bool inBattle { get; set; }
    public bool inBattleField { get; set; }
    public bool inEvent { get; set; }
    public bool isPlaying { get; set; }
    public bool paused { get; private set; }
    public bool isPlayingCutIn { get; private set; }
    public bool isSkillCharging { get; set; }
    public bool isRunningSlowEffect { get; set; }
    /// <summary>
    /// A drag counts only outside manual control. During control the skill indicator may be showing
    /// while this stays false, which keeps timeScale on _controlTimeScale.
    /// </summary>
    public bool isDragging { get { return !isControlling && (_dragIndicator != null && _dragIndicator.isActive || _skillIndicator != null && _skillIndicator.isActive); } }
    public EvriViaUnit draggingUnit
    {
        get
        {
            if (isControlling)
                return null;
            else if (_dragIndicator != null && _dragIndicator.isActive)
                return _dragIndicator.from;
            else if (_skillIndicator != null && _skillIndicator.isActive)
                return _skillIndicator.from;
            return null;
        }
    }
    public bool ignoresTouchEvent { get; set; }
    public bool isControlling { get; private set; }
    public float playTime { get { return _playTime; } }
    public float roundTime { get { return _roundTime; } }
    public float bossPhaseTime { get { return _bossPhaseTime; } }
    // 타이머
    public bool isTimerOn { get; set; } // 타이머 on off
    public float timerLeftTime { get; set; }// timer
    public float preferredTimeScale { get { return _preferredTimeScale.floatValue; } set { _preferredTimeScale.floatValue = Mathf.Clamp(value, 0.0f, 2.0f); } }
    /// <summary>
    /// Returns the scale of the first matching state in priority order. Example: paused while
    /// dragging gives 0, because paused is tested before dragging. A tutorial popup forces 0 even
    /// outside play, and while isPlaying is false the scale is 1 even if paused is set.
    /// </summary>
    public float timeScale {
        get {
            float scale = 0.0f;
            if(Global.gameMode == GameMode.Tutorial && EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.Popup))
                scale = 0;
            else if (!isPlaying)
                scale = 1.0f;
            else if (paused)
                scale = 0.0f;
            else if (isRunningSlowEffect)
                scale = _slowEffectTimeScale;
            else if (isPlayingCutIn)
                scale = 0.0f;
            else if (isDragging)
                scale = _draggingTimeScale;
            else if (isControlling)
                scale = _controlTimeScale;
            else
                scale = preferredTimeScale;

            return scale;
        }
    }
    /// <summary>
    /// Frame step for code that must keep running while Time.timeScale is 0, such as the cut-in
    /// loop. Normal play uses unscaled time capped at maximumDeltaTime and multiplied by
    /// preferredTimeScale, so it ignores the cut-in freeze. The slow effect, drags and control use
    /// Time.deltaTime, which already carries their reduced scale. Example: unscaled 0.05, cap 0.333
    /// and preferred 2 give 0.1.
    /// </summary>
    public float deltaTime {
        get {
            float dt = 0.0f;
            if (paused)
                dt = 0;
            else if (isRunningSlowEffect)
                dt = Time.deltaTime;
            else if (isDragging || isControlling) // dragging for replacing
                dt = Time.deltaTime;
            else {
                dt = Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime);
                dt *= preferredTimeScale;
            }
            return dt;
        }
    }
    public EvriViaParty myParty { get { return _myParty; } }
    public EvriViaParty otherParty { get { return _otherParty; } }
    public int heroCount { get; set; }
    public int heroDeadCount { get; set; }
    public int enemyCount { get; set; }
    public int enemyDeadCount { get; set; }
    public List<EvriViaUnit> meleeHeros { get { return _meleeHeros; } }
    public List<EvriViaUnit> rangeHeros { get { return _rangeHeros; } }
    public List<EvriViaUnit> playerUnits { get { return _playerUnits; } }
    public List<EvriViaUnit> clearConditionUnots {  get { return _clearCondtionUnits; } }
    public EvriViaTargetIndicator dragIndicator { get { return _dragIndicator; } }
    public EvriViaSkillIndicator skillIndicator { get { return _skillIndicator; } }
    #endregion

    /// <summary>
    /// Creates both indicators as standalone scene objects and instantiates the cut-in prefabs
    /// under a new "_Cutin" child of the first NGUI root. The large cut-in is loaded inside the
    /// same null check as the small one.
    /// </summary>
    public void Awake() {
        if(_dragIndicator == null) {
            GameObject go = new GameObject("_drag_indicator");
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            _dragIndicator = go.AddComponent<EvriViaTargetIndicator>();
            go.SetActive(false);
        }
        if(_skillIndicator == null) {
            GameObject go = new GameObject("_skill_indicator");
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            _skillIndicator = go.AddComponent<EvriViaSkillIndicator>();
            _skillIndicator.Hide();
        }

        // Needs at least one UIRoot registered in the scene when Awake runs.
        GameObject cutinRoot = NGUITools.AddChild(UIRoot.list[0].gameObject);
        cutinRoot.name = "_Cutin";
 
        if (_smallCutinEffect == null) {
            GameObject cutinPrefab = EvriViaResourceManager.Load<GameObject>("UI/BattleHeroSkillEffect/HeroSkillCutIn_new");
            if (cutinPrefab != null) {
                GameObject instance = NGUITools.AddChild(cutinRoot, cutinPrefab);
                // Deactivated right away so the effect stays hidden until a cut-in shows it.
                instance.SetActive(false);
                if (instance != null) {
                    _smallCutinEffect = instance.GetComponent<EvriViaBattleUICutIn>();
                }
            }

            cutinPrefab = EvriViaResourceManager.Load<GameObject>("UI/BattleHeroSkillEffect/HeroSkillCutIn");
            if (cutinPrefab != null)
            {
                GameObject instance = NGUITools.AddChild(cutinRoot, cutinPrefab);
                instance.SetActive(false);
                if (instance != null)
                {
                    _largeCutinEffect = instance.GetComponent<EvriViaBattleUICutIn>();
                }
            }
        }
    }

    /// <summary>
    /// The order matters. The time scale is applied first so that this frame's Time.deltaTime
    /// already reflects it. The clocks advance only in a live battle. Control state is refreshed
    /// before the drag position is pushed, so a control cancelled this frame gets no Drag call.
    /// </summary>
    public void Update () {
        // utilities
        _UpdateTimeScales();
        if (isPlaying && inBattle && !inEvent) {
            // Scaled Time.deltaTime, so the clocks stop while the scale is 0 (pause or cut-in) and
            // slow down during slow motion, drags and control.
            float dt = Time.deltaTime;
            _playTime += dt;
            _roundTime += dt;
            _bossPhaseTime += dt;
            _UpdateTimer(dt);  // 라운드 진행 타임
        }
        // Uses unscaled time so that double-tap timing works while the game is paused or slowed.
        // Example: with a 0.3 s window, a second tap 0.2 s later raises the count to 2 (hold),
        // while a tap 0.4 s later finds the count already reset to 0.
        if (_touchUpPeriod < DOUBLE_TOUCH_TIME) { // 무조건 계산, 시간 독립
            _touchUpPeriod += Time.unscaledDeltaTime;
            if( _touchUpPeriod >= DOUBLE_TOUCH_TIME )
                _touchUpCount = 0;
        }

        // input processings
        _UpdateUnitControl();
        // Drag is fed from the raw input position (first touch, else the mouse) every frame rather
        // than from EasyTouch drag events. In control mode this happens only while the finger is
        // down, so the skill indicator stays put after release.
        if (_draggedUnitOnTouch && isDragging || isControlling && _skillIndicator.isActive) {
            Vector3 pos = Input.mousePosition;
            if(Input.touchCount > 0)
                pos = (Vector3)Input.GetTouch(0).position;
            if (!isControlling || _touchDown)
                Drag(pos);
        }

        // Ends the pinch state as soon as fewer than two fingers remain.
        if(_pinch && Input.touchCount < 2)
            On_PinchEnd(null);
    }

    public void OnEnable () {
        _SubscribeEvent();
	}

    public void OnDisable() {
        _UnSubscribeEvent();
    }

	public void OnDestroy () {
        // _UpdateTimeScales writes Time.timeScale every frame, so the global scale is put back to
        // normal when this manager goes away.
        Time.timeScale = 1.0f;
        _UnSubscribeEvent();
    }

    /// <summary>
    /// On suspend, drops an in-progress pick and hides both indicators. The drag-end callbacks are
    /// not fired for this.
    /// </summary>
    public void OnApplicationPause(bool flag) {
        if(_pickUnit != null && flag) {
            _dragIndicator.to = null;
            _dragIndicator.gameObject.SetActive(false);
            _skillIndicator.Hide();
            _pickUnit = null;
        }
    }

    /// <summary>
    /// Assigning a different unit moves the target marker onto it, and assigning the same unit does
    /// nothing. The previous unit's marker is hidden here only when another unit replaces it.
    /// </summary>
    private EvriViaUnit _pickUnit {
        get {
            return __pickUnit;
        }
        set {
            if(__pickUnit == value)
                return;
            if(__pickUnit != null && value != null)
                __pickUnit.HideEffect("_playmanager_indicator_target");
            __pickUnit = value;
            if(__pickUnit != null) {
                GameObject prefab = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Indicator_Target");
                if(prefab != null) {
                    GameObject go = __pickUnit.ShowEffect("_playmanager_indicator_target", prefab, 1.5f, 1f, "HudPoint");
                    go.transform.rotation = Quaternion.identity;
                    // Markers on my-party units are tinted cyan; other units keep the prefab
                    // colour.
                    if(__pickUnit.IsMyParty()) {
                        Renderer rr = go.GetComponentInChildren<Renderer>();
                        if(rr != null)
                            rr.material.color = Color.cyan;
                    }
                }
            }
        }
    }

    #region 초기화 및 게임 중 트리거 이벤트
    /// <summary>
    /// Starts a session. It preloads indicator prefabs, where the two move arrows load
    /// asynchronously so MoveFormation skips the arrow until they arrive. It then clears state
    /// through GameOver, resets round and timing counters, lets the mode initialise and starts
    /// statistics recording.
    /// </summary>
    public void Init(EvriViaMode gameMode) {
        // preload
        if(_moveArrowPrefab == null)
            EvriViaResourceManager.LoadAsync<GameObject>("Eff_WhereChoice", (go) => { if(go != null) _moveArrowPrefab = go.transform; });
        if(_holdMoveArrowPrefab == null)
            EvriViaResourceManager.LoadAsync<GameObject>("Eff_WhereChoice_01", (go) => { if(go != null) _holdMoveArrowPrefab = go.transform; });
        if(_selectMyUnitPrefab == null)
            _selectMyUnitPrefab = EvriViaResourceManager.Load<Transform>("Prefabs/Adventure/Eff_Indicator_Select");
        if(_selectEnemyUnitPrefab == null)
            _selectEnemyUnitPrefab = EvriViaResourceManager.Load<Transform>("Prefabs/Adventure/Eff_Indicator_Select2");
        if(_selectMyUnitHealPrefab == null)
            _selectMyUnitHealPrefab = EvriViaResourceManager.Load<Transform>("Prefabs/Adventure/Eff_Indicator_Select_Healing");

        mode = gameMode;

        // GameOver is reused here to clear the playing, battle, event, timer and slow-effect flags
        // before the mode initialises; the boss-phase clock is not reset.
        this.GameOver();
        currentRound = 1;
        totalRound = 1;
        continueCount = 0;
        _playTime = 0.0f;
        _roundTime = 0.0f;

        // Single-tap moving is on unless the user setting asks for double-tap moves; in that case
        // _OnTap moves only on even tap counts.
        allowsSingleTapMove = !EvriViaUserSettings.doubleTapMove;

        mode.Init();

        // 전투 기록 시작
        EvriViaStatisticsManager.StartRecording();
    }

    public void Play() {
        if (paused) {
            paused = false;
            SoundManager.UnPause();
        }
    }

    /// <summary>
    /// Cancels any drag or manual control before setting paused, so no order comes from a gesture
    /// frozen mid-way. Sound pauses unless a scenario is playing.
    /// </summary>
    public void Pause() {
        if (!paused) {
            if (isDragging)
                EndDrag(true);
            if (isControlling)
                CancelUnitControl();

            paused = true;
            if (EvriViaScenarioUI.current == null || !EvriViaScenarioUI.current.isPlaying)
                SoundManager.Pause();
        }
    }

    public void Win()
    {
        if (mode != null)
        {
            mode.Win();
        }
    }
    public void Lose()
    {
        if (mode != null)
        {
            mode.Lose();
        }
    }

    /// <summary>
    /// Leaves the battle and resets only the round clock; play time and the counters are kept.
    /// </summary>
    public void Reset() {
        inBattle = false;
        inBattleField = false;
        _roundTime = 0.0f;
        if(mode != null)
            mode.Reset();
    }

    /// <summary>
    /// Re-enters the battle after a loss and counts the continue after the mode has handled it.
    /// </summary>
    public void Continue() {
        inBattle = true;
        inBattleField = true;
        if(mode != null)
            mode.Continue();
        continueCount++;
    }

    public void ChangeBossPhase() {
        _bossPhaseTime = 0.0f;
    }

    /// <summary>
    /// Neither result is clamped, so it turns negative if the dead count ever exceeds the total.
    /// </summary>
    public int GetAliveHeroCount() {
        return heroCount - heroDeadCount;
    }

    public int GetAliveEnemyCount() {
        return enemyCount - enemyDeadCount;
    }

    public void AddMeleeHero(EvriViaUnit heroUnit) {
        if(heroUnit != null && !meleeHeros.Contains(heroUnit))
            meleeHeros.Add(heroUnit);
    }

    public void AddRangeHero(EvriViaUnit heroUnit) {
        if(heroUnit != null && !rangeHeros.Contains(heroUnit))
            rangeHeros.Add(heroUnit);
    }

    /// <summary>
    /// The melee and range choices return the live lists, so callers must not modify them. All, and
    /// any other value, returns a new combined list with melee heroes first. Without a UI manager
    /// an empty list is returned.
    /// </summary>
    public List<EvriViaUnit> GetHerosBySelectedGroup() {
        List<EvriViaUnit> retList = null;
        if(gameBattleUIManager != null) {
            switch(EvriViaController.sharedInstance.battleUIManager.groupType) {
            case EvriViaBattleUIManager.UnitGroupType.MeleeUnit:
                retList = meleeHeros;
                break;
            case EvriViaBattleUIManager.UnitGroupType.RangeUnit:
                retList = rangeHeros;
                break;
            case EvriViaBattleUIManager.UnitGroupType.AllUnit:
            default:
                retList = new List<EvriViaUnit>();
                retList.AddRange(meleeHeros);
                retList.AddRange(rangeHeros);
                break;
            }
        }
        else
            retList = new List<EvriViaUnit>();

        return retList;
    }

    /// <summary>
    /// Flags the enemy with containClearCondition and adds it once; a null enemy or a duplicate is
    /// ignored.
    /// </summary>
    public void AddClearConditionUnits(EvriViaUnit enemy)
    {
        if (_clearCondtionUnits == null)
            ResetClearCondition();

        if(enemy != null)
        {
            if(!_clearCondtionUnits.Contains(enemy))
            {
                enemy.containClearCondition = true;
                _clearCondtionUnits.Add(enemy);
            }
        }
    }

    /// <summary>
    /// Removing a unit leaves its containClearCondition flag as it was.
    /// </summary>
    public void RemoveClearConditionUnits(EvriViaUnit enemy)
    {
        if (_clearCondtionUnits == null)
            ResetClearCondition();

        if(enemy != null)
        {
            if(_clearCondtionUnits.Contains(enemy))
            {
                _clearCondtionUnits.Remove(enemy);
            }
        }
    }

    /// <summary>
    /// A round is clear only when no condition units remain, at least one hero is alive and the
    /// wave manager reports it has finished. Example: two heroes alive and waves finished, but one
    /// listed boss still present, gives false.
    /// </summary>
    public bool CheckRoundClearCondition()
    {
        if (_clearCondtionUnits == null)
            ResetClearCondition();

        return (_clearCondtionUnits.Count <= 0 && GetAliveHeroCount() > 0 && gameController.waveManager.IsFinish());
    }

    /// <summary>
    /// Always ends with a fresh empty list; the other clear-condition methods call this when the
    /// list is null.
    /// </summary>
    public void ResetClearCondition()
    {
        if(_clearCondtionUnits != null)
            _clearCondtionUnits.Clear();
        _clearCondtionUnits = new List<EvriViaUnit>();
    }

    public void GameOver() {
        isPlaying = false;
        inBattle = false;
        inEvent = false;
        inBattleField = false;

        isTimerOn = false;
        isRunningSlowEffect = false;
    }
    #endregion

    #region 효과
    // 마지막 유닛이 죽을때 호출.
    public void BeatEnemySlowEffect(EvriViaUnit last, EvriViaUnit killer, Action<bool> handler = null) {
        if(isRunningSlowEffect) {
            if(handler != null)
                handler(false);
            return;
        }

        isRunningSlowEffect = true;
        StartCoroutine(_BeatEnemySlowEffect(last, killer, handler));
    }
    /// <summary>
    /// Waits a frame and for any scenario UI to close, drops the scale to 0.2, and outside Raid
    /// zooms and focuses the camera on the last unit. It then eases the scale back to 1 and clears
    /// the flag after another 0.5 s.
    /// </summary>
    IEnumerator _BeatEnemySlowEffect(EvriViaUnit last, EvriViaUnit killer, Action<bool> handler) {
        yield return null;
        EvriViaScenarioUI scenarioUI = EvriViaUIManager.Inst.GetUI<EvriViaScenarioUI>(EvriViaUIManager.Kind.Scenario);
        if(scenarioUI != null) {
            while(scenarioUI.isShowing) {
                yield return null;
            }
        }

        EvriViaDirector director = gameDirector;
        EvriViaDirectorCamera cameraMove = director != null ? director.cameraMove : null;

        // timeScale reads this while isRunningSlowEffect is set, so the world runs at a fifth of
        // normal speed.
        _slowEffectTimeScale = 0.2f;

        if(Global.gameMode != GameMode.Raid) {
            SoundManager.PlaySFX("Snd_SE_Battle_Finish");
            if(director != null) {
                // Bosses get the smaller zoom value, 1.75, instead of 2.25.
                cameraMove.Zoom(last.IsBoss() ? 1.75f : 2.25f);
                cameraMove.Focus(last.cachedTransform); // Center를 타겟으로 변경하면서 적 유닛의 높이만큼 이동하는거 막음.
                cameraMove.animationSpeed = 22f;    // 1/0.025
                director.Emphasize_End(last, killer); // 마지막 죽은 유닛과 죽인 영웅 우상단 켕춰 출력
            }

            // 월드보스 승덩 연출 시 카메라 회전 확인 및 수정
            var lookRotation = new Vector3(last.cachedTransform.forward.x, 0, last.cachedTransform.forward.z);
            var cameraRotation = new Vector3(cameraMove.transform.forward.x, 0, cameraMove.transform.forward.z);
            float angle = Vector3.Angle(lookRotation, cameraRotation);
            // 드래곤 85도 회전해야함. 고블린도 
            // -> 기존 카메라 대기시간(0.025) 동안 회전하다가 잘리는 현상으로 추측됨. -> 카메라 대기시간 늘림
            float time = 0f;
            // Counts scaled Time.deltaTime at the 0.2 scale, so these 0.4 s take about 2 real
            // seconds, and so does the WaitForSeconds that follows.
            while(time < 0.4f)
            {
                time += Time.deltaTime;
                yield return null;
            }
        }

        yield return new WaitForSeconds(0.4f);
        if(Global.gameMode != GameMode.Raid && cameraMove != null) {
            cameraMove.Zoom(1.3f);
            cameraMove.Focus(null);
            cameraMove.animationSpeed = 8;  // 1/0.125
        }

        // Raises the scale by 0.05 per step. WaitForSeconds uses scaled time, so the steps come
        // faster as the scale rises. From 0.2 it takes about 16 steps to reach 1, and the value is
        // then set to exactly 1 to remove float drift.
        while(_slowEffectTimeScale < 1.0f) {
            _slowEffectTimeScale += 0.05f;
            yield return new WaitForSeconds(0.01f);
        }
        _slowEffectTimeScale = 1f;

        if(Global.gameMode != GameMode.Raid && cameraMove != null) {
            cameraMove.animationSpeed = 1;  // 1/1
        }

        yield return new WaitForSeconds(0.5f);
        isRunningSlowEffect = false;
        if(handler != null)
            handler(true);
    }

    // 영웅 승리 포즈
    public void HeroWinPose(Action completionHandler) {
        // Poses only when a party member is alive; otherwise the completion runs at once. The
        // Galatea coroutine runs alongside it and only re-enables one map object.
        if(myParty.aliveCount > 0) {
            StartCoroutine(_HeroWinPose_Galatea());
            StartCoroutine(_HeroWinPose(completionHandler));
        }
        else if(completionHandler != null)
            completionHandler();
    }

    IEnumerator _HeroWinPose_Galatea() {
        yield return new WaitForSeconds(0.35f);
        // Only a map object whose name starts with this prefix gets its front wall re-enabled,
        // 0.35 s after the pose starts.
        if(gameStageManager.mapObject != null && gameStageManager.mapObject.name.StartsWith("St03_HolyGalatea")) {
            Transform wallFront = gameStageManager.mapObject.transform.Find("02_DFOBJ/wallfront");
            if(wallFront != null)
                wallFront.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Cancels the actions of every living hero and walks them into formation around a ground point
    /// under the camera target. It aims the camera at the first hero's slot and turns each hero to
    /// face the camera as it stops, then plays "win". It finishes after at least 2 more seconds or
    /// when the victory voice line ends.
    /// </summary>
    IEnumerator _HeroWinPose(Action completionHandler) {
        EvriViaDirectorCamera camMove = gameDirector.cameraMove;
        EvriViaUnit firstAliveMember = null;
        float firstExpectedMoveTime = 0f;
        Vector3 firstFormationPos = Vector3.zero;
        List<int> memberIdList = new List<int>();

        for(int i = 0, formationIdx = 0; i < myParty.members.Count; i++) {
            EvriViaUnit hero = myParty.members[i];
            if(hero.isAlive) {
                if(firstAliveMember == null)
                    firstAliveMember = hero;
                
                hero.SkillCancel();
                hero.CancelDebuff((EvriViaUnit.DebuffType)(-1));
                hero.HideHighlight();
                hero.Stop(true);

                Vector3 point = camMove.targetPosition;
                if(Global.gameMode == GameMode.Raid) {
                    point = gameStageManager.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_TWO);
                }

                Vector3 camCenterPos = camMove.center.position;
                Vector3 direction = (camCenterPos - point).normalized;
                // Slides the point along the line toward the camera centre until y is 0, so
                // formation slots are computed on the ground plane. Example: point y 3 and
                // direction y 0.5 subtract direction×6, which brings y to 0.
                if(point.y != 0.0f) {
                    if(direction.y != 0.0f)
                        point -= (direction / direction.y) * point.y;
                    else
                        point.y = 0.0f;
                }
                // Only the z part of the view direction is kept, so the formation is laid out
                // along the z axis.
                direction = new Vector3(0.0f, 0.0f, direction.z).normalized;
                Vector3 pos = gameStageManager.GetPlayerPosition(point, direction, Global.partyFormationId, formationIdx++);
                Vector3 prevPos = hero.cachedTransform.position;
                hero.Move(pos, false);
                if(firstAliveMember == hero) {
                    // Estimated walking time of the first hero, with speed floored at 1 so a zero
                    // or tiny speed cannot blow it up. Example: 6 units at speed 3 gives 2 s,
                    // which becomes the minimum wait below.
                    firstExpectedMoveTime = (prevPos - pos).magnitude / Mathf.Max(hero.movementSpeed, 1f);
                    firstFormationPos = pos;
                }
                memberIdList.Add(hero.infoId);
            }
        }

        // Picks a random living hero to speak. The upper bound of Random.Range with integers is
        // exclusive, so every index is valid when the list has entries. The voice suffix is 00 or
        // 01 with equal odds.
        int unitId = memberIdList[UnityEngine.Random.Range(0, memberIdList.Count)];
        AudioSource winVoice = GlobalFunc.PlayVoice(unitId, String.Format("Battle_Win_{0:00}", UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : 0));
        float winVoiceLength = winVoice != null && winVoice.clip != null ? winVoice.clip.length : 0f;

        Vector3 prevCameraTargetPos = camMove.target.position;
        Vector3 prevCameraCenterPos = camMove.center.position;
        if(prevCameraCenterPos.y > prevCameraTargetPos.y) // cameraTarget - cameraCenter 벡터는 항상 카메라 뷰 방향과 동일하여 사용한다 가정함. 목표지점을 검증해보고 낮은 경우 타겟 조정하여 카메라가 지평선 밑으로 깔리지 않게 조정.
        {
            Vector3 prevCameraDirectionVector = (prevCameraTargetPos - prevCameraCenterPos).normalized;
            // Moves the target along the view line until it sits one unit above the first
            // formation slot. Example: target y 5, slot y 0 and direction y -0.5 give an offset of
            // direction×8, which lowers the target by 4 to y 1. The camera distance is then
            // rescaled by the current zoom.
            Vector3 adjustPosVector = (-prevCameraDirectionVector / prevCameraDirectionVector.y) * (prevCameraTargetPos.y - firstFormationPos.y - 1);
            prevCameraTargetPos += adjustPosVector;
            float newCameraDistance = (prevCameraTargetPos - prevCameraCenterPos).magnitude * camMove.zoomValue;
            gameDirector.SetCameraPosition(prevCameraTargetPos);
            gameDirector.SetCameraDistance(newCameraDistance);
        }

        gameDirector.mainCamera.nearClipPlane = 0.1f;
        camMove.SetAngleYSwingRange(25f);
        camMove.autoRotateY = true;
        camMove.SetTargetPos(firstFormationPos + new Vector3(-1.5f, 1f, 0f), true);
        camMove.SetAngle(new Vector3(12f, 0f), true);
        camMove.SetDistance(7.15f, true);
        camMove.SetFOV(50f, true);

        // Tracks which heroes already got their turn tween, so each one is rotated and posed once.
        bool[] isRunningRotationTweens = new bool[myParty.members.Count];
        float waitTime = 0f;
        float minWaitTime = Mathf.Max(firstExpectedMoveTime, 1.25f);
        float maxWaitTime = 3f;
        // Loops for at least minWaitTime and at most 3 s, and stops early once no hero is moving.
        // The camera speed falls linearly and reaches 0.5 at minWaitTime. Example: minWaitTime 2
        // and waitTime 1 give 0.75.
        while(waitTime < maxWaitTime) {
            bool areHerosMoving = false;
            for(int i=0; i < myParty.members.Count; i++) {
                EvriViaUnit member = myParty.members[i];
                // Heroes count as stopped only after the first 0.1 s of waiting.
                if(member.isAlive && waitTime > 0.1f && !member.isMoving && !isRunningRotationTweens[i]) {
                    GoTweenConfig config = new GoTweenConfig();
                    config.rotation(Quaternion.LookRotation(Vector3.back));
                    config.setEaseType(GoEaseType.SineIn);
                    Go.to(member.cachedTransform, 0.25f, config);
                    isRunningRotationTweens[i] = true;
                    StartCoroutine(_HeroMemberWinPose(member, 0.25f));
                }
                areHerosMoving |= member.isMoving;
            }
            if(waitTime >= minWaitTime && !areHerosMoving)
                break;

            camMove.animationSpeed = 1f - waitTime / minWaitTime * 0.5f;
            waitTime += Time.deltaTime;
            yield return null;
        }

        // Holds for at least 2 s, or until the voice line would end plus 0.5 s. Example: a 4 s
        // line after 1.5 s of waiting gives 3 s.
        yield return new WaitForSeconds(Mathf.Max(2f, (winVoiceLength - waitTime) + 0.5f));

        if(completionHandler != null)
            completionHandler();
    }

    /// <summary>
    /// Starts the looping "win" animation just after the 0.25 s turn tween, with 0.05 s of slack.
    /// </summary>
    IEnumerator _HeroMemberWinPose(EvriViaUnit member, float waitTime) {
        yield return new WaitForSeconds(waitTime + 0.05f);
        if(member != null) {
            member.animator.PlayAnimation("win", WrapMode.Loop, true, false);
        }
    }

    /// <summary>
    /// Places up to four living heroes onto slots of the WinPoseDummy prefab behind a camera fade,
    /// hides living enemies and puts the camera at the prefab's campos transform. It reads
    /// transforms from the loaded asset without instantiating it.
    /// </summary>
    IEnumerator _HeroWinPose2(Action handler) {
        List<int> memberIdList = new List<int>();
        foreach(EvriViaUnit unit in myParty) {
            if(unit.isAlive) {
                memberIdList.Add(unit.infoId);
                unit.SkillCancel();
                unit.CancelDebuff((EvriViaUnit.DebuffType)(-1));
                unit.HideHighlight();
                unit.Stop(true);
            }
        }

        GameObject pos = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/WinPoseDummy");
        // Clamped to 1..4 to match the member1..member4 groups it looks up; with no living hero it
        // still uses member1.
        int aliveCount = Mathf.Clamp(myParty.aliveCount, 1, 4);

        Transform camPos = pos.transform.Find("campos");
        Transform memberDummy = pos.transform.Find(String.Format("member{0}", aliveCount));
        Transform[] unitPos = new Transform[aliveCount];

        if(aliveCount >= 1)
            unitPos[0] = memberDummy.transform.Find("pos1");
        if(aliveCount >= 2)
            unitPos[1] = memberDummy.transform.Find("pos2");
        if(aliveCount >= 3)
            unitPos[2] = memberDummy.transform.Find("pos3");
        if(aliveCount >= 4)
            unitPos[3] = memberDummy.transform.Find("pos4");

        yield return new WaitForSeconds(0.334f);

        GlobalFunc.GetInstance().CameraFadeOut();

        // Only living heroes take slots, and the loop stops once every slot is used.
        int idx = 0;
        foreach(EvriViaUnit unit in myParty) {
            if(idx >= unitPos.Length)
                break;
            if(unit.isAlive) {
                unit.Move(unitPos[idx].position, false);
                idx++;
            }                
        }
        gameDirector.CameraZoomBy(0.3f, 0.55f, CameraAnimGraphType.EaseOut, true, false);

        yield return new WaitForSeconds(0.675f);

        gameDirector.cameraMove.zoomValue = 1.0f;

        foreach(EvriViaUnit unit in otherParty ) {
            if(unit.isAlive)
                unit.cachedGameObject.SetActive(false);
        }

        idx = 0;
        foreach(EvriViaUnit unit in myParty) {
            if(idx >= unitPos.Length)
                break;

            if(unit.isAlive) {
                unit.Stop(true);
                unit.cachedTransform.position = unitPos[idx].position;
                unit.cachedTransform.rotation = unitPos[idx].rotation;
                unit.animator.PlayAnimation("win", WrapMode.Once, true, true);
                idx++;
            }
        }

        gameDirector.cameraMove.SetPlayEvent(true);
        gameDirector.cameraMove.camera.transform.position = camPos.position;
        gameDirector.cameraMove.camera.transform.rotation = camPos.rotation;

        int unitId = memberIdList[UnityEngine.Random.Range(0, memberIdList.Count)];
        AudioSource winVoice = GlobalFunc.PlayVoice(unitId, String.Format("Battle_Win_{0:00}", UnityEngine.Random.Range(0.0f, 1.0f) > 0.5f ? 1 : 0));
        float winVoiceLength = winVoice != null && winVoice.clip != null ? winVoice.clip.length : 0f;

        yield return null;

        GlobalFunc.GetInstance().CameraFadeIn();

        yield return new WaitForSeconds(Mathf.Max(2f, winVoiceLength));

        if(handler != null)
            handler();
    }

    /// <summary>
    /// Counts down only while the timer is on and time is left. Crossing zero clamps to 0 and calls
    /// mode.TimeOver once, because the entry check fails on later frames. Example: 0.01 s left with
    /// dt 0.016 ends at 0 and fires TimeOver.
    /// </summary>
    void _UpdateTimer(float dt) {
        // timer count down
        if(isTimerOn && timerLeftTime > 0.0f) {
            timerLeftTime -= dt;
            if(timerLeftTime <= 0.0f) {
                timerLeftTime = 0.0f;
                if(mode != null)
                    mode.TimeOver();
            }
        }
    }

    public void RemoveMoveArrowHold() {
        // Despawns the held arrow only if the pool still has it spawned, so it is never despawned
        // twice.
        if(_moveArrowHold != null && mode.effectPool.IsSpawned(_moveArrowHold))
            mode.effectPool.Despawn(_moveArrowHold);
    }

    /// <summary>
    /// Sends every living my-party hero of the selected group toward touchPos. With more than one
    /// living hero, each gets its own formation slot from the mode, and the slot index counts only
    /// heroes actually moved. Example: three living heroes with group All get slots 0, 1 and 2
    /// around the point.
    /// </summary>
    public void MoveFormation(Vector3 touchPos, bool hold = false, bool indicator = true) {
        if(indicator) {
            // 타겟지정 '선택'버튼이 눌렸을때면 하나씩 출력되도록 수정.
            RemoveMoveArrowHold();
            if(_moveArrowPrefab != null) {
                // A transient arrow that the pool takes back after 1 s.
                Transform trans = mode.effectPool.Spawn(_moveArrowPrefab, touchPos, Quaternion.identity);
                mode.effectPool.Despawn(trans, 1f);
            }
        }

        Vector3[] formations = null;
        // Slots are sized by the total living hero count, not by the group, so a smaller group
        // uses the first slots.
        if(GetAliveHeroCount() > 1) {
            formations = new Vector3[GetAliveHeroCount()];
            for(int i = 0, max=GetAliveHeroCount(); i < max; i++) {
                formations[i] = mode.VectorToFormationC(touchPos, i);
            }
        }

        List<EvriViaUnit> groupList = GetHerosBySelectedGroup();
        Vector3 posDest;
        for(int i = 0, formationIdx=0; i < groupList.Count; i++) {
            if(groupList[i] != null && groupList[i].isAlive && groupList[i].IsMyParty()) {

                if(GetAliveHeroCount() > 1) {
                    posDest = formations[formationIdx];
                    formationIdx++;
                }
                else
                    posDest = touchPos;

                groupList[i].isTouchAttack = false;
                groupList[i].isTouchMove = true;
                groupList[i].isHoldMove = hold;
                groupList[i].Move(posDest);
            }
        }
    }

    /// <summary>
    /// Pushes living units away from the centre of their bounding box until each is at least
    /// maxDistance from it on the ground plane; units already farther out stay put. Example: centre
    /// at the origin and a unit at (3,0,4) at distance 5 with maxDistance 8 move 3 further, to
    /// (4.8,0,6.4).
    /// </summary>
    public void SpreadFormation(List<EvriViaUnit> list, float maxDistance = 8f, bool hold = true) {
        if(list == null || list.Count == 0)
            return;

        // 타겟지정 '선택'버튼이 눌렸을때면 하나씩 출력되도록 수정.
        RemoveMoveArrowHold();

        // Bounds start from sentinels of ±100000 on x and z. y stays 0 on both, so the centre lies
        // on the ground.
        Vector3 min = new Vector3(100000f, 0f, 100000f);
        Vector3 max = new Vector3(-100000f, 0f, -100000f);
        Vector3 center = Vector3.zero;

        // 중심점위치 구하기
        for(int i = 0, iMax = list.Count; i < iMax; i++) {
            EvriViaUnit unit = list[i];
            if(unit != null && unit.isAlive) {
                Vector3 pos = unit.cachedTransform.position;
                if(min.x > pos.x) min.x = pos.x;
                if(max.x < pos.x) max.x = pos.x;
                if(min.z > pos.z) min.z = pos.z;
                if(max.z < pos.z) max.z = pos.z;
            }
        }
        center = (min + max) * 0.5f;

        // 중심점이 목표지점 
        for(int i = 0, iMax = list.Count; i < iMax; i++) {
            EvriViaUnit unit = list[i];
            if(unit != null && unit.isAlive) {
                Vector3 pos = unit.cachedTransform.position;
                pos.y = 0;

                Vector3 direction = pos - center;
                float distance = direction.magnitude;

                // A unit exactly at the centre has a zero direction, and normalized then returns
                // zero, so it is sent to its own position.
                if(distance < maxDistance) {
                    unit.isTouchAttack = false;
                    unit.isTouchMove = true;
                    unit.isHoldMove = hold;
                    unit.Move(pos + direction.normalized * (maxDistance - distance));
                }
            }
        }
    }

    /// <summary>
    /// Only clears isHoldMove on the living units in the list; no movement or attack order is
    /// issued.
    /// </summary>
    public void AttackFormation(List<EvriViaUnit> list) {
        if(list == null || list.Count == 0)
            return;

        // 타겟지정 '선택'버튼이 눌렸을때면 하나씩 출력되도록 수정.
        RemoveMoveArrowHold();

        for(int i = 0, iMax = list.Count; i < iMax; i++) {
            EvriViaUnit unit = list[i];
            if(unit != null && unit.isAlive) {
                unit.isHoldMove = false;
            }
        }
    }

    /// <summary>
    /// Cancels skills and stops every unit of both parties, alive or not.
    /// </summary>
    public void StopAllUnits() {
        // my party & other party
        foreach(EvriViaUnit unit in myParty) {
            unit.SkillCancel();
            unit.Stop(true);
        }
        foreach(EvriViaUnit unit in otherParty) {
            unit.SkillCancel();
            unit.Stop(true);
        }
    }
    #endregion

    #region 컷인 제어
    /// <summary>
    /// Maps the unit's element to a skill-start sound; an element not listed plays nothing.
    /// </summary>
    public void SkillButtonSFX(EvriViaUnit unit) {
        if(unit == null)
            return;

        string sfx = null;
        switch(unit.element) {
        case CytaTec.ElementType.Dark:
            sfx = "SND_Battle_Skill_Start_Dark_001";
            break;
        case CytaTec.ElementType.Earth:
            sfx = "SND_Battle_Skill_Start_Earth_001";
            break;
        case CytaTec.ElementType.Fire:
            sfx = "SND_Battle_Skill_Start_Fire_001";
            break;
        case CytaTec.ElementType.Light:
            sfx = "SND_Battle_Skill_Start_Light_001";
            break;
        case CytaTec.ElementType.Water:
            sfx = "SND_Battle_Skill_Start_Water_001";
            break;
        }

        if(sfx != null)
            SoundManager.PlaySFX(sfx);
    }

    /// <summary>
    /// Schedules a cut-in only during a battle, outside the slow effect, and when the small effect
    /// loaded; the return value tells whether one was scheduled. A zero time becomes 1 s. A cut-in
    /// still shown is ended first and its coroutine stopped. The user setting picks the large or
    /// small effect.
    /// </summary>
    public bool CutIn(EvriViaUnit gameUnit, EvriViaSkillBase skill, float time = 1.0f) {
        if(gameUnit == null || skill == null)
            return false;

        bool isCutinRender = EvriViaUserSettings.cutIn;
        if( Global.gameMode == GameMode.Tutorial)
            isCutinRender = true;

        if(inBattle && !isRunningSlowEffect) {
            int jobMask = (byte)(gameUnit.job);
                if(_smallCutinEffect != null) {
                    if(time == 0.0f) time = 1f;
                    if(_cutinInfo != null)
                        _EndCutIn(true);
                    _cutinCoroutine = gameController.StartCoroutine(_WaitCutIn(gameUnit, skill, EvriViaUserSettings.cutIn ? _largeCutinEffect : _smallCutinEffect, time));
                    return true;
                }
        }
        return false;
    }

    /// <summary>
    /// Waits out a pause, drops the cut-in if the battle ended meanwhile, and cancels any drag or
    /// control. It then shows the cut-in and advances the unit's skill effects and animator by hand
    /// each frame until time has passed. Time.timeScale is 0 the whole time, which is why effects
    /// are simulated manually here.
    /// </summary>
    IEnumerator _WaitCutIn(EvriViaUnit gameUnit, EvriViaSkillBase skill, EvriViaBattleUICutIn cutinEffect, float time) {
        while(paused) {
            yield return null;
        }
        if(!inBattle)
            yield break;

        // 드래그중일때만 취소되도록 수정
        if(isDragging) {
            EndDrag(true);
            _ignoresAnyDragsOnTouch = true;
        }
        if(isControlling)
            CancelUnitControl();

        _cutinInfo = new _CutInInfo();
        _cutinInfo.gameUnit = gameUnit;
        _cutinInfo.skill = skill;
        _cutinInfo.cutinEffect = cutinEffect;
        _cutinInfo.time = time;

        _StartCutIn(_cutinInfo);
        SoundManager.PlaySFX("SkillButton");

        float t = 0.0f;
        // Uses the manager's deltaTime, which is unscaled time times preferredTimeScale, so at
        // preferred scale 2 a 1 s cut-in lasts about half a real second.
        while(t < time) {
            float dt = deltaTime;
            t += dt;

            // 오브젝트 강제처리처리에 Animator를 포함시키려니 코드가 너무 난잡해져서 분할.
            // Emphasize로 출력되는 유닛만 콜백하도록 수정
            List<GameObject> effects = gameUnit.GetSkillEffects(skill.id);
            if(effects != null && effects.Count > 0) {
                gameDirector.Emphasize_Update(new EvriViaUnit[]{ gameUnit }, effects.ToArray());
                foreach(GameObject effect in effects) {
                    if(effect == null)
                        continue;
                    var ps = effect.GetComponentsInChildren<ParticleSystem>();
                    foreach(ParticleSystem p in ps) {
                        if(p != null && p.gameObject != null) {
                            // Simulate with restart false advances the particle system from its
                            // current state by dt.
                            p.Simulate(dt, true, false);
                        }
                    }
                    var particle = effect.GetComponent<ParticleSystem>();
                    if(particle != null && particle.gameObject != null) {
                        particle.Simulate(dt, true, false);
                    }

                    var anis = effect.GetComponentsInChildren<Animation>();
                    foreach(Animation ani in anis) {
                        // Each Animation is driven through its default clip's state: played, moved
                        // by dt times speed and sampled, so the pose updates while time is frozen.
                        // For Once and ClampForever the time is capped at 1.
                        AnimationState animState = ani[ani.clip.name];
                        ani.Play();
                        float newTime = animState.time + dt * animState.speed;
                        if(((animState.wrapMode == WrapMode.ClampForever || animState.wrapMode == WrapMode.Once)) && (newTime > 1))
                            newTime = 1;
                        animState.time = newTime;
                        ani.Sample();
                    }
                    var animation = effect.GetComponent<Animation>();
                    if(animation != null) {
                        AnimationState animState = animation[animation.clip.name];
                        animation.Play();
                        animState.time += dt * animState.speed;
                        animation.Sample();
                    }
                }
            }

            gameUnit.animator.Simulate(dt);

            yield return null;
        }

        _EndCutIn();
    }

    /// <summary>
    /// Runs only when _cutinInfo is already set, as _WaitCutIn does before calling. It exempts the
    /// unit from stun, clears its damage display, emphasises it for the cut-in time, and lets its
    /// skill ignore the time scale. It shows the effect, mirrors it for enemy casters and lowers
    /// the music. Finally it sets isPlayingCutIn, which drives timeScale to 0.
    /// </summary>
    void _StartCutIn(_CutInInfo cutinInfo) {
        if(_cutinInfo != null) {
            _cutinInfo = cutinInfo;

            EvriViaUnit gameUnit = _cutinInfo.gameUnit;
            EvriViaSkillBase skill = _cutinInfo.skill;
            EvriViaBattleUICutIn cutinEffect = _cutinInfo.cutinEffect;
            float time = _cutinInfo.time;

            if(gameUnit != null) {
                gameUnit.ignoresStun = true;
                EvriViaUnitDamageEffect damageEffect = gameUnit.GetComponent<EvriViaUnitDamageEffect>();
                if(damageEffect != null) {
                    damageEffect.Clear();
                }
                List<EvriViaUnit> preList = new List<EvriViaUnit>();
                preList.Add(gameUnit);
                gameDirector.Emphasize(preList.ToArray(), 0.0f, time);
            }
            if(skill != null) {
                skill.SetIgnoreTimeScale(true);
                if(skill.button != null)
                    skill.button.ShowToolTip(true);
            }
            if(cutinEffect != null && time > 0.0f) {
                cutinEffect.Show(gameUnit, skill, time);
                // Large type 작은 타입 구분없이 사용하는 것이 안정적으로 보여 강제 조정
                if(Global.gameMode == GameMode.Tutorial || EvriViaUserSettings.cutIn)
                {
                    // When the large effect has no unit texture, the small effect is shown in its
                    // place.
                    if (cutinEffect.textureUnit.mainTexture == null)
                    {
                        cutinEffect.Hide();
                        cutinEffect = _smallCutinEffect;
                        cutinEffect.Show(gameUnit, skill, time);
                    }
                }
            }

            if(cutinEffect != null && cutinEffect.transform.parent != null) {
                if(cutinEffect == _largeCutinEffect) {
                    // A negative x scale on the parent mirrors the large cut-in when the caster is
                    // not in my party.
                    if(gameUnit.GetParty(false) == _myParty)
                        cutinEffect.transform.parent.localScale = Vector3.one;
                    else
                        cutinEffect.transform.parent.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
                }
                else {
                    cutinEffect.transform.parent.localScale = Vector3.one;
                }
            }

            EvriViaController.sharedInstance.battleUIManager.ShowDefaultFrame(time < 1e-06f, true);
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider);
            float bgmVol = SoundManager.GetVolumeMusic();
            // Music drops to 70% of its current volume. _EndCutIn sets it from the user settings
            // (bgmVolume × 0.538, or 0 with music off) rather than from this saved value.
            SoundManager.SetVolumeMusic(bgmVol * 0.7f);

            isPlayingCutIn = true;
        }
    }

    /// <summary>
    /// Undoes _StartCutIn only while a cut-in is playing. It hides the effect, lets the unit be
    /// stunned again, restarts its skill particles in normal time and returns the skill to normal
    /// time scaling. It clears isPlayingCutIn before notifying the controller, so the controller
    /// already sees normal timing.
    /// </summary>
    void _EndCutIn(bool deleteCoroutine = false) {
        if(isPlayingCutIn) {
            EvriViaUnit gameUnit = null;
            EvriViaSkillBase skill = null;
            EvriViaBattleUICutIn cutinEffect = null;

            if(_cutinInfo != null) {
                 SoundManager.SetVolumeMusic(EvriViaUserSettings.bgmOn ? 
                EvriViaUserSettings.bgmVolume * 0.538f : 0.0f);
                EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);

                gameUnit = _cutinInfo.gameUnit;
                skill = _cutinInfo.skill;
                cutinEffect = _cutinInfo.cutinEffect;
                _cutinInfo = null;
            }
            if(cutinEffect != null) {
                cutinEffect.Hide();
            }
            if(gameUnit != null) {
                gameUnit.ignoresStun = false;
                
                List<GameObject> effects = gameUnit.GetSkillEffects(skill.id);
                foreach(GameObject effect in effects) {
                    if(effect == null)
                        continue;
                    var ps = effect.GetComponentsInChildren<ParticleSystem>();
                    foreach(ParticleSystem p in ps) {
                        if(p != null && p.gameObject != null) {
                            p.Play(true);
                        }
                    }
                }
            }
            if(skill != null) {
                skill.SetIgnoreTimeScale(false);
                if(skill.button != null)
                    skill.button.ShowToolTip(false, false, 2f);
            }
            // At the coroutine's own end deleteCoroutine is false, so the coroutine is not stopped
            // from inside itself and only the handle is cleared.
            if(_cutinCoroutine != null) {
                if(deleteCoroutine)
                    gameController.StopCoroutine(_cutinCoroutine);
                _cutinCoroutine = null;
            }

            EvriViaController.sharedInstance.battleUIManager.ShowDefaultFrame(true, true);

            isPlayingCutIn = false;
            if(gameUnit != null)
                gameController.OnEndCutIn(gameUnit, skill);
        }
    }
    #endregion

    #region 입력처리핸들러 부분
    /// <summary>
    /// While a touch drag is active, lowers the drag scale from the current Time.timeScale by three
    /// times the unscaled frame time, floored at 0.075. Example: at scale 1 with 1/60 s frames it
    /// drops 0.05 per frame and reaches the floor in about 19 frames. A unit charging a skill it
    /// can cancel keeps the previous value. Time.timeScale is then overwritten from timeScale every
    /// frame.
    /// </summary>
    void _UpdateTimeScales() {
        if(_draggedUnitOnTouch && isDragging) {
            if(draggingUnit == null || !draggingUnit.IsSkillCancelable() || !draggingUnit.IsSkillCharging())
                _draggingTimeScale = Mathf.Max(0.075f, Time.timeScale - Time.unscaledDeltaTime * 3);
        }
        Time.timeScale = timeScale;
    }

    /// <summary>
    /// Rejects an empty name and any call outside a battle; otherwise runs the transition
    /// coroutine.
    /// </summary>
    public void ChangeMap(string mapName, Action completionHandler = null) {
        if(string.IsNullOrEmpty(mapName)) {
            Debug.LogWarning("PlayManager.ChangeMap() : invalid map name. (null or empty)");
            return;
        }
        if(!inBattle) {
            Debug.Log("PlayManager.ChangeMap() : Couldn't change map while not battle");
            return;
        }
        StartCoroutine(_ChangeMap(mapName, completionHandler));
    }

    /// <summary>
    /// Leaves the battle and stops the timer so clocks and touch input freeze, hides the HUD and
    /// blocks input with a UI collider, and halts every living unit and hides its runes. It fades
    /// out, loads the map for currentRound and fades in, then restores the battle, timer, runes and
    /// HUD. Each wait is 0.5 s of scaled time.
    /// </summary>
    IEnumerator _ChangeMap(string mapName, Action completionHandler) {
        inBattle = false;
        isTimerOn = false;
        gameBattleUIManager.Hide();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_UICollider);
        RemoveMoveArrowHold();
        foreach(EvriViaUnit unit in myParty) {
            if(unit.isAlive) {
                mode.HideUnitRunes(unit);
                unit.isHoldMove = false;
                unit.SkillCancel();
                unit.Stop(true);
            }
        }
        foreach(EvriViaUnit unit in otherParty) {
            if(unit.isAlive) {
                mode.HideUnitRunes(unit);
                unit.SkillCancel();
                unit.Stop(true);
            }
        }
        yield return new WaitForSeconds(0.5f);
        GlobalFunc.GetInstance().CameraFadeOut(0.25f);
        yield return new WaitForSeconds(0.5f);
        // The map loads while the screen is faded out.
        gameStageManager.Load(mapName, currentRound);
        GlobalFunc.GetInstance().CameraFadeIn(0.25f);
        yield return new WaitForSeconds(0.5f);
        inBattle = true;
        isTimerOn = true;
        foreach(EvriViaUnit unit in myParty) {
            if(unit.isAlive)
                mode.ShowUnitRunes(unit, EvriViaParty.Type.My);
        }
        foreach(EvriViaUnit unit in otherParty) {
            if(unit.isAlive)
                mode.ShowUnitRunes(unit, EvriViaParty.Type.Other);
        }
        gameBattleUIManager.Show();
        EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Common_UICollider);

        if(completionHandler != null)
            completionHandler();
    }

    void _SubscribeEvent() {
        // In level-editor mode no touch handlers are attached. OnEnable subscribes, and OnDisable
        // and OnDestroy both unsubscribe; removing a handler that is not attached leaves a C#
        // event unchanged.
        if(Global.isLevelEditorMode)
            return;
        EasyTouch.On_TouchStart += On_TouchStart;
        EasyTouch.On_TouchUp += On_TouchUp;
        EasyTouch.On_DragStart += On_DragStart;
        EasyTouch.On_Drag += On_Drag;
        EasyTouch.On_DragEnd += On_DragEnd;
    }
    void _UnSubscribeEvent() {
        if(Global.isLevelEditorMode)
            return;
        EasyTouch.On_TouchStart -= On_TouchStart;
        EasyTouch.On_TouchUp -= On_TouchUp;
        EasyTouch.On_DragStart -= On_DragStart;
        EasyTouch.On_Drag -= On_Drag;
        EasyTouch.On_DragEnd -= On_DragEnd;
    }

    /// <summary>
    /// Accepts only the first finger and ignores a start while touch is blocked, a skill is
    /// charging or a touch is already down. It records the start point and reopens the near-start
    /// drag window. Unless a drag is already owned, it picks the unit under the finger and
    /// highlights it, red for enemies and cyan for allies.
    /// </summary>
    void On_TouchStart(Gesture gesture) {
        if(!_canReceiveTouchEvent || gesture.fingerIndex != 0 || isSkillCharging)
            return;

        if(_touchDown)
            return;

        _touchDown = true;
        _touchStartPos = gesture.position;
        _canDragNearAnyUnit = true;
        if(!_draggedUnitOnTouch) {
            EvriViaUnit pickUnit = _GetPickUnit(gesture);
            if(pickUnit != null && pickUnit.isAlive &&
               // 입력 중간에 On_TouchStart가 다시 들어오는 안드로이드/에디터 버그 대응.
               _pickUnit == null) 
            {
                if(_pickUnit != null)
                    _pickUnit.HideHighlight();
                _pickUnit = pickUnit;
                if(pickUnit.GetParty(false).type == EvriViaParty.Type.Other)
                    pickUnit.ShowHighlight(Color.red);
                else if(pickUnit.GetParty(false).type == EvriViaParty.Type.My)
                    pickUnit.ShowHighlight(Color.cyan);
            }
        }
    }

    /// <summary>
    /// Casts against mask 24576, sorts the hits nearest first and chooses one unit. An enemy behind
    /// the first ally replaces it unless another ally is hit in between, and the first enemy hit
    /// ends the search. Example: ally at 2 and enemy at 5 gives the enemy; ally, ally, enemy gives
    /// the first ally. My-party minions are skipped outside control. During control, once a
    /// non-emphasised unit is chosen, later hits are ignored.
    /// </summary>
    private EvriViaUnit _GetPickUnit(Gesture gesture) {
        EvriViaUnit first = null;
        if(Camera.main == null) {
            return first;
        }
        Ray ray = Camera.main.ScreenPointToRay(gesture.position);
        RaycastHit[] allHits = Physics.RaycastAll(ray, float.PositiveInfinity, 24576);
        // RaycastAll returns hits in no guaranteed order, so they are sorted by distance.
        Array.Sort(allHits, (RaycastHit a, RaycastHit b) => { return a.distance.CompareTo(b.distance); });

        for(int k = 0; k < allHits.Length; k++) {
            RaycastHit hit = allHits[k];
            EvriViaUnit gameUnit = hit.collider != null ? hit.collider.GetComponent<EvriViaUnit>() : null;
            if(gameUnit != null) {
                if(isControlling && first != null && !_controlEmphasisTargets.Contains(first)) {
                    continue;
                }

                if(gameUnit.GetParty(false).type == EvriViaParty.Type.My) {
                    if(!isControlling && gameUnit.IsMinion())
                        continue;
                    if(first == null) {
                        first = gameUnit;
                    }
                    else
                        break;
                }
                else if(first == null) {
                    first = gameUnit;
                }
                else if(first.GetParty(false).type == EvriViaParty.Type.My) {
                    first = gameUnit;
                }
                else
                    break;
            }
        }
        return first;
    }

    /// <summary>
    /// Ends a first-finger touch: clears the pick highlight and the drag-ignore flag, then decides
    /// what the release means. Ending a drag or a pinch zoom does nothing more, and a release while
    /// touch is blocked resets the tap count. Otherwise an attackable unit under the finger gets an
    /// attack order and may end control, and any other release that did not drag counts as a tap.
    /// </summary>
    void On_TouchUp(Gesture gesture) {
        if(!_touchDown || gesture.fingerIndex != 0)
            return;

        _touchDown = false;
        EvriViaUnit gameUnit = _pickUnit;
        if(_pickUnit != null) {
            _pickUnit.HideHighlight();
            _pickUnit = null;
        }

        _ignoresAnyDragsOnTouch = false;

        if(_draggedUnitOnTouch) {
            // Dragging
            _draggedUnitOnTouch = false;
        }
        else if(_zoomed) {
            // 줌이 되었을때 멈추기만 하자.
            _zoomed = false;
        }
        else if(!_canReceiveTouchEvent) {
            _touchUpPeriod = 0f;
            _touchUpCount = 0;
        }
        // 타겟지정일때는 아구 단순히 클릭한 적으로 타겟을 지정.
        else {
            if(gameUnit == null)
                gameUnit = gesture.GetCurrentPickedObject() != null ? gesture.GetCurrentPickedObject().GetComponent<EvriViaUnit>() : null;

            // A unit is attackable when it is an enemy that is not charmed while move drags are
            // not limited, or when a controlled unit may attack its own party. Example: tapping a
            // charmed enemy falls through to the tap path.
            if(gameUnit != null && 
                (gameUnit.IsOtherParty() && !gameUnit.isCharmed && !limitsMoveDrag || _controlUnit != null && _controlUnit.canAttackMyParty)) 
            {
                if(_controlUnit == null) {
                    List<EvriViaUnit> group = GetHerosBySelectedGroup();
                    for(int i = 0, max = group.Count; i < max; i++) {
                        if(group[i] != null && group[i].isAlive && group[i].IsMyParty()) {
                            if(gameUnit != null) {
                                group[i].Stop();
                                group[i].isTouchAttack = true;
                                group[i].isTouchMove = false;
                                group[i].isHoldMove = false;
                                group[i].Attack(gameUnit);
                                RemoveMoveArrowHold();
                            }
                            else {
                                group[i].isTouchAttack = false;
                            }
                        }
                    }
                }
                else if(_controlUnit.isAlive) {
                    if(gameUnit != null) {
                        _controlUnit.Stop();
                        _controlUnit.isTouchAttack = true;
                        _controlUnit.isTouchMove = false;
                        _controlUnit.isHoldMove = false;
                        // In skill control the unit is only flagged here; the skill order goes out
                        // through _EndUnitControl.
                        if(_controlType != ControlType.Skill)
                            _controlUnit.Attack(gameUnit);
                        RemoveMoveArrowHold();
                    }
                    else {
                        _controlUnit.isTouchAttack = false;
                    }
                }

                if(gameUnit != null && gameUnit.party.type == EvriViaParty.Type.Other && gameBattleUIManager != null)
                    gameBattleUIManager.ShowUnitTopHUD(!gameUnit.isInvincible ? gameUnit : null);

                if(gameController != null)
                    gameController.OnTapUnit(gameUnit);
                // Control ends with the tapped unit as target, aimed at the skill indicator's
                // point when it is showing. While isResurrection is set, only a dead unit ends it.
                if(isControlling) {
                    Vector3 toPos = gameUnit.cachedTransform.position;
                    if(_skillIndicator.isActive)
                        toPos = _skillIndicator.toPos;
                    if(isResurrection) {
                        if(!gameUnit.isAlive)
                            _EndUnitControl(gameUnit, toPos);
                    }
                    else {
                        _EndUnitControl(gameUnit, toPos);
                    }
                }
            }
            else if(!_touchDragged) {
                // Counts consecutive taps, and an even count means a double tap and hold. A battle
                // UI overrides this with its own hold-move choice. Example: a second tap inside
                // the window gives count 2 and hold true.
                _touchUpPeriod = 0f;
                ++_touchUpCount;
                bool hold = (_touchUpCount % 2) == 0;
                if(gameBattleUIManager != null)
                    hold = gameBattleUIManager.isHoldMove;
                _OnTap(gesture, gameUnit, hold);
            }
        }
        _touchDragged = false;

        if(_pickUnit != null)
            gameController.OnTapUnit(_pickUnit);

        // The select marker appears on whichever unit was picked, whether the release was a tap,
        // an attack or the end of a drag.
        _ShowSelectIndicator(gameUnit);
    }

    /// <summary>
    /// Handles a tap on empty ground or on a my-party unit, and ignores it while move drags are
    /// limited or when it lands outside the ResolutionManager play area. A tapped own unit is
    /// reported and can end control. Otherwise the ground point under the finger either ends
    /// control or moves the formation.
    /// </summary>
    void _OnTap(Gesture gesture, EvriViaUnit pickUnit, bool hold) {
        // 터치이동제어가 있을 때는 대기하자.
        if(limitsMoveDrag)
            return;

        // 적 클릭은 처리하지 않으므로 넘어감.
        if(pickUnit == null || pickUnit.IsMyParty()) {
            // 눌린곳이 UI라...
            if(gesture.position.x < ResolutionManager.xMin || gesture.position.x > ResolutionManager.xMax ||
                gesture.position.y < ResolutionManager.yMin || gesture.position.y > ResolutionManager.yMax)
                return;

            if(pickUnit != null) {
                if(gameController != null) {
                    gameController.OnTapUnit(pickUnit);
                }
                if(isControlling) {
                    _EndUnitControl(pickUnit, pickUnit.cachedTransform.position);
                }
            }
            else {
                // 유닛은 물리적분리해서 제어중이며 유닛이 아닌 터치물리에 맞은녀석을 우선.
                RaycastHit _hit = new RaycastHit();
                if(Camera.main != null) {
                    Ray ray = Camera.main.ScreenPointToRay(gesture.position);
                    // Mask -2049 is used as given, and only colliders without a unit count. The
                    // first one outside layer 10 is kept, and a layer-10 hit is used only when
                    // nothing else qualifies.
                    RaycastHit[] allHits = Physics.RaycastAll(ray, float.PositiveInfinity, -2049);
                    foreach(RaycastHit hit in allHits) {
                        if(hit.collider != null && hit.collider.GetComponent<EvriViaUnit>() == null) {
                            if(_hit.collider == null || _hit.collider.gameObject.layer == 10)
                                _hit = hit;
                        }
                    }
                }

                if(_hit.collider != null) {

                    Vector3 toPos = _hit.point;

                    if(isControlling) {
                        // A skill control with no indicator showing is ended as cancelled instead
                        // of being cast at the tapped point.
                        _EndUnitControl(null, toPos, _controlType == ControlType.Skill && !_skillIndicator.isActive);
                    }
                    else {
                        // Example: with double-tap moving, the first tap (count 1) only reports
                        // the position, and the second (count 2) moves the formation.
                        if(allowsSingleTapMove || _touchUpCount % 2 == 0)
                            MoveFormation(toPos, hold);
                        if(gameController != null)
                            gameController.OnTapPos(toPos);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays a one-shot selection marker on the unit, scaled like its select rune, or like its
    /// party rune doubled when that rune's name contains "Boss", and lifts it slightly. Allies get
    /// the healing marker only when heal is passed.
    /// </summary>
    void _ShowSelectIndicator(EvriViaUnit pickUnit, bool heal = false) {
        if(pickUnit == null)
            return;

        Transform indicatorPrefab = null;
        if(pickUnit.IsMyParty()) {
            if(heal)
                indicatorPrefab = _selectMyUnitHealPrefab;
            else
                indicatorPrefab = _selectMyUnitPrefab;
        }
        else
            indicatorPrefab = _selectEnemyUnitPrefab;

        GameObject go = pickUnit.ShowInstantEffect(indicatorPrefab.gameObject, 1f, 1f, "Effect");
        if(go != null) {
            if(pickUnit.selectRune != null)
                go.transform.localScale = pickUnit.selectRune.transform.localScale;
            else if(pickUnit.partyRune != null)
                go.transform.localScale = pickUnit.partyRune.transform.localScale * (pickUnit.partyRune.name.Contains("Boss") ? 2f : 1f);
            go.transform.localPosition += Vector3.up * 0.07f;
        }
    }

    void On_DragStart(Gesture gesture) {
        // Drag events are ignored unless they belong to the first finger of an accepted touch, and
        // they are ignored during control, where Update drives Drag instead.
        if(!_touchDown || gesture.fingerIndex != 0 || _ignoresAnyDragsOnTouch || isControlling)
            return;
        BeginDrag(_pickUnit);
    }

    /// <summary>
    /// Marks the touch as dragged. While the finger stays within a small radius of where it went
    /// down, it keeps retrying BeginDrag with the picked unit until a drag is active. The threshold
    /// is the larger of 1.5 times EasyTouch's stationary tolerance and 4% of the screen diagonal.
    /// Example: 1920×1080 has a diagonal of about 2203 px, giving about 88 px.
    /// </summary>
    void On_Drag(Gesture gesture) {
        if(!_touchDown || gesture.fingerIndex != 0 || _ignoresAnyDragsOnTouch || isControlling)
            return;

        _touchDragged = true;

        if(_canDragNearAnyUnit) {
            float distance = (gesture.position - _touchStartPos).magnitude;
            float dragThreshold = Mathf.Max(EasyTouch.GetStationaryTolerance() * 1.5f,
                                    Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) * 0.040f);
            if(distance < dragThreshold && _canReceiveTouchEvent && !isDragging) {
                On_DragStart(gesture);
            }
            else {
                _canDragNearAnyUnit = false;
            }
        }
    }

    void On_DragEnd(Gesture gesture) {
        if(!_touchDown || gesture.fingerIndex != 0 || _ignoresAnyDragsOnTouch || isControlling)
            return;
        EndDrag();
    }

    /// <summary>
    /// Starts a move drag (indicator from the unit to its own position) or a skill drag (skill
    /// indicator with targetInfo). The unit must be alive, allowed by the drag limits, and not busy
    /// with a skill it cannot cancel; otherwise that indicator is hidden. _draggedUnitOnTouch
    /// follows whether the indicator ended up active, which is what lets Update feed Drag. Calls
    /// during control are ignored.
    /// </summary>
    public void BeginDrag(EvriViaUnit unit, bool isSkill = false, EvriViaUnit.TargetAreaInfo targetInfo = new EvriViaUnit.TargetAreaInfo()) {
        if(isControlling)
            return;

        if(!isSkill) {
            if(unit != null && unit.isAlive && IsAllowedMoveDrag(unit) && (unit.GetCurrentSkillID() == 0 || unit.IsSkillCancelable())) {
                _dragIndicator.from = unit;
                _dragIndicator.to = null;
                _dragIndicator.toPos = unit.cachedTransform.position;
                if(!_dragIndicator.isActive) {
                    _dragIndicator.isActive = true;
                    _dragIndicator.transform.localScale = Vector3.one;
                }

                if(onUnitDragStart != null)
                    onUnitDragStart(_dragIndicator.from);
                if(gameController != null)
                    gameController.OnDragUnitStart(_dragIndicator.from, false);
            }
            else {
                _dragIndicator.isActive = false;
            }

            _draggedUnitOnTouch = _dragIndicator.isActive;
        }
        else {
            if(unit != null && unit.isAlive && IsAllowedSkillDrag(unit) && (unit.GetCurrentSkillID() == 0 || unit.IsSkillCancelable())) {
                if(!_skillIndicator.isActive)
                    _skillIndicator.Show(unit, targetInfo);
                if(onUnitDragStart != null)
                    onUnitDragStart(_skillIndicator.from);
                if(gameController != null)
                    gameController.OnDragUnitStart(_skillIndicator.from, true);
            }
            else {
                _skillIndicator.Hide();
            }

            // Skill 드래그의 경우 Indicator를 생성할 유닛이 무효한 상황에서는 스킬 드래그의 시작을 무효화 시킨다.
            // 실제로 BeginDrag를 호출한 코드 모두 드래그 시작에 해당 조건을 미리 필터링 하지만, 혹시모를 버그를 방지하여 루틴을 작성.
            _draggedUnitOnTouch = _skillIndicator.isActive;
        }
    }

    /// <summary>
    /// Retargets the active indicator from a screen position. Any frame where the point leaves the
    /// screen, touch becomes blocked, the dragging unit dies or leaves my party, or it starts a
    /// skill it cannot cancel, ends the drag as cancelled. A move drag also cancels when its target
    /// unit has died.
    /// </summary>
    public void Drag(Vector3 screenPos) {
        if(_dragIndicator != null && _dragIndicator.isActive) {

            EvriViaUnit from = _dragIndicator.from;
            EvriViaUnit to = _dragIndicator.to;

            if(screenPos.x >= 0 && screenPos.x <= Screen.width && screenPos.y >= 0 && screenPos.y <= Screen.height && Camera.main != null && _canReceiveTouchEvent && from.isAlive && from.IsMyParty()) {
                if(from.GetCurrentSkillID() == 0 || from.IsSkillCancelable()) {
                    if(to == null || to.isAlive) {
                        Ray ray = Camera.main.ScreenPointToRay(screenPos);
                        RaycastHit hit;
                        // Mask -2053 is used as given. When the dragging unit may not attack its
                        // own party, the 16384 bit is toggled off so those colliders are not hit.
                        int mask = -2053;
                        if (!from.canAttackMyParty) {
                            mask ^= 16384;
                        }
                        if(Physics.Raycast(ray, out hit, float.PositiveInfinity, mask)) {
                            EvriViaUnit newTo = hit.collider != null ? hit.collider.GetComponent<EvriViaUnit>() : null;
                            if(to != null && to != newTo)
                                to.HideHighlight();
                            // A unit under the finger becomes the target while toPos keeps its
                            // last ground value. A ground hit only moves toPos and leaves an
                            // earlier unit target in place.
                            if(newTo != null)
                                _dragIndicator.to = newTo;
                            else
                                _dragIndicator.toPos = hit.point;
                        }
                    }
                    else {
                        EndDrag(true); // 캔슬조건 다가옴!!!
                    }
                }
                else {
                    EndDrag(true);
                }
            }
            else {
                EndDrag(true);
            }
        }
        else if(_skillIndicator != null && _skillIndicator.isActive) {
            EvriViaUnit from = _skillIndicator.from;
            EvriViaUnit to = _skillIndicator.to;

            if(screenPos.x >= 0 && screenPos.x <= Screen.width && screenPos.y >= 0 && screenPos.y <= Screen.height && _canReceiveTouchEvent && from != null && from.isAlive && from.isMovable && from.IsMyParty()) {
                if(from.GetCurrentSkillID() == 0 || from.IsSkillCancelable()) {

                    // 전체 대상이면서 위치 지정 스킬. 로드퀘스트 보스.
                    if(_skillIndicator.targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position ) {
                        Ray ray = Camera.main.ScreenPointToRay(screenPos);
                        int mask = -2053;
                        // Takes the first layer-10 hit that RaycastAll returns for the target
                        // point.
                        RaycastHit[] hits = Physics.RaycastAll(ray, float.PositiveInfinity, mask);
                        foreach(RaycastHit hit in hits) {
                            if(hit.collider.gameObject.layer == 10) {
                                _skillIndicator.toPos = hit.point;
                                break;
                            }
                        }
                    }
                    else {
                        Ray ray = Camera.main.ScreenPointToRay(screenPos);
                        RaycastHit hit;
                        int mask = -2053;

                        // 모든나서라, 자기자신과 위치지정.
                        if(_skillIndicator.targetInfo.area == EvriViaUnit.TargetAreaInfo.Area.All || 
                            _skillIndicator.targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position || _skillIndicator.targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Self) 
                        {
                            // Area All, Position and Self targeting toggle off the 24576 bits so
                            // the ray ignores those colliders; Ally and Enemy each toggle off one
                            // of those bits instead.
                            mask ^= 24576;
                        }
                        // 아군
                        else if(_skillIndicator.targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Ally) {
                            mask ^= 8192;
                        }
                        else if(_skillIndicator.targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Enemy) {
                            mask ^= 16384;
                        }
                        if(Physics.Raycast(ray, out hit, float.PositiveInfinity, mask)) {
                            EvriViaUnit newTo = hit.collider != null ? hit.collider.GetComponent<EvriViaUnit>() : null;
                            if(to != null && to != newTo)
                                to.HideHighlight();
                            if(newTo != null) {
                                _skillIndicator.to = newTo;
                            }
                            else {
                                // Unlike move drags, a ground hit clears the skill target.
                                _skillIndicator.to = null;
                                _skillIndicator.toPos = hit.point;
                            }
                        }
                    }

                    _skillIndicator.Refresh();
                }
                else {
                    EndDrag(true); // 캔슬조건 다가옴!!!
                }
            }
            else {
                EndDrag(true);
            }
        }
    }

    /// <summary>
    /// Finishes whichever indicator is active and returns a skill position. It returns
    /// EvriViaSkillBase.defaultPosition when nothing was aimed, its negation after a move-drag
    /// attack, or the skill indicator's point when a skill drag had targets or was Position or
    /// Self. A cancel skips the orders but still hides the indicator and fires onUnitDragEnd and
    /// the controller's OnDragEndUnit.
    /// </summary>
    public Vector3 EndDrag(bool cancel = false) {
        Vector3 retSkillPos = EvriViaSkillBase.defaultPosition;
        if(_dragIndicator != null && _dragIndicator.isActive) {

            EvriViaUnit from = _dragIndicator.from;
            EvriViaUnit to = _dragIndicator.to;
            bool hadAttacked = false;

            // The end-position and target-unit limits turn an otherwise valid drag into a cancel.
            // Example: target at the origin with offset 1.666 accepts a drop at (1,0,1), 1.41
            // away, and cancels one at (2,0,0).
            if (limitsMoveDragEndPos) {
                if ((_dragIndicator.toPos - moveDragTargetPos).magnitude > moveDragTargetPosOffset)
                    cancel = true;
            }
            if (limitsMoveDragTargetUnits) {
                if (_dragIndicator.to == null || !_acceptedMoveDragTargetUnits.Contains(_dragIndicator.to.id))
                    cancel = true;
            }

            if(from != null && from.isAlive && from.IsMyParty() && !cancel) {
                bool isHoldMove = false;
                if(gameBattleUIManager != null)
                    isHoldMove = gameBattleUIManager.isHoldMove; 
                from.isHoldMove = isHoldMove;
                if(to != null && to.isAlive) { // cancel조건이 드래그 이후 발생한경우는 to유닛을 검사해야함.
                    if((to.IsOtherParty() || from.canAttackMyParty) && !to.isCharmed) { //상대팀이거나 강제공격지정일 때
                        from.isTouchAttack = true;
                        from.isTouchMove = false;
                        from.Attack(to);
                        hadAttacked = true;
                        if(gameBattleUIManager != null)
                            gameBattleUIManager.ShowUnitTopHUD(to);
                        retSkillPos = EvriViaSkillBase.defaultPosition * -1f;

                        _ShowSelectIndicator(to, true);
                    }
                    else {
                        // 공격불가면 적과 간격두기가 유지되도록
                        Vector3 direction = (from.cachedTransform.position - to.cachedTransform.position);
                        // Example: target at the origin and dragging unit at (0,0,5) send it to
                        // (0,0,1.25), on its own side of the target.
                        Vector3 dest = to.cachedTransform.position + (direction.normalized) * (1.25f * 1.0f);
                        from.isTouchMove = true;
                        from.Move(dest);
                    }
                }
                else {
                    from.isTouchMove = true;
                    from.Move(_dragIndicator.toPos);
                }
            }
            _dragIndicator.gameObject.SetActive(false);
            if(onUnitDragEnd != null)
                onUnitDragEnd(from, to, hadAttacked);
            EvriViaController.sharedInstance.OnDragEndUnit(cancel, from, to, _dragIndicator.toPos);

            return retSkillPos;
        }
        else if(_skillIndicator != null && _skillIndicator.isActive) {
            EvriViaUnit from = _skillIndicator.from;
            EvriViaUnit to = _skillIndicator.to;

            bool hadAttacked = false;
            if(from.isAlive && from.isMovable && from.IsMyParty()) {
                // A cancelable skill charge is stopped before anything else, even when the drag is
                // cancelled.
                if(from.IsSkillCharging() && from.IsSkillCancelable()) {
                    from.Stop(false);
                }
                if(!cancel) {
                    bool isHoldMove = false;
                    if(gameBattleUIManager != null)
                        isHoldMove = gameBattleUIManager.isHoldMove;
                    from.isHoldMove = isHoldMove;
                    // An attack or a positional result needs at least one indicator target, or a
                    // Position or Self skill. Otherwise the unit only moves to the point, unless
                    // it was charging a skill it could cancel.
                    if(skillIndicator.targets.Count > 0 || _skillIndicator.targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Position || _skillIndicator.targetInfo.target == EvriViaUnit.TargetAreaInfo.Target.Self) {
                        if(to != null && !to.isCharmed) { // 적이라면 Attack
                            from.Attack(to);
                            hadAttacked = true;
                            if(gameBattleUIManager != null)
                                gameBattleUIManager.ShowUnitTopHUD(to);
                        }

                        retSkillPos = _skillIndicator.toPos;
                    }
                        
                    else if(!from.IsSkillCharging() || !from.IsSkillCancelable()) { // 이동용 스킬이 발동될때가 있을 수 있으므로
                        from.Move(_skillIndicator.toPos);
                    }
                }
            }
            _skillIndicator.Hide();
            if(onUnitDragEnd != null)
                onUnitDragEnd(from, to, hadAttacked);
            EvriViaController.sharedInstance.OnDragEndUnit(cancel, from, to, _skillIndicator.toPos);
        }
        return retSkillPos;
    }

    public EvriViaUnit GetCurrentDraggingUnit() {
        return _dragIndicator != null && _dragIndicator.isActive ? _dragIndicator.from : null; 
    }

    /// <summary>
    /// Only my-party units pass, and with limitsMoveDrag set the id must also be in
    /// acceptedMoveDragUnits. Example: limit on with an empty set blocks every move drag.
    /// </summary>
    public bool IsAllowedMoveDrag(EvriViaUnit unit) {
        return unit.IsMyParty() && (!limitsMoveDrag || _acceptedMoveDragUnits.Contains(unit.id));
    }
    public bool IsAllowedSkillDrag(EvriViaUnit unit) {
        return unit.IsMyParty() && (!limitsSkillDrag || _acceptedSkillDragUnits.Contains(unit.id));
    }

    /// <summary>
    /// Zooms by the ratio of the current finger distance to a baseline taken at pinch start,
    /// divided by the zoom then so zooming continues from the current level. The ratio is clamped
    /// to 1..2, or 1..3 in Raid. Example: 200 px at zoom 1.5 stores 133.3, and spreading to 300 px
    /// gives 2.25, clamped to 2. A scenario or camera animation ends the pinch. When pinching is
    /// not allowed and a baseline exists, zoom snaps back to 1.
    /// </summary>
    public void On_Pinch(Gesture gesture) {
        if(EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.Scenario)) {
            if(_pinch)
                On_PinchEnd(gesture);
            return;
        }

        EvriViaDirector director = gameDirector;
        EvriViaDirectorCamera cameraMove = director.cameraMove;
        if(_canPinch && gameDirector != null) {
            if(cameraMove.isPlayingCameraAnim) {
                if(_pinch)
                    On_PinchEnd(gesture);
                return;
            }
            _pinch = true;
            _zoomed = true;
            if(_pinchStartTwoFingerDistance == 0) {
                _pinchStartTwoFingerDistance = (gesture.twoFingerDistance / director.cameraMove.zoomValue);
            }
            else {
                float current = gesture.twoFingerDistance;
                float zoomValue = current / _pinchStartTwoFingerDistance;

                float MAX_ZOOM = 2.0f;
                if(Global.gameMode == GameMode.Raid)
                    MAX_ZOOM = 3.0f;

                if(zoomValue > MAX_ZOOM) zoomValue = MAX_ZOOM;
                else if(zoomValue < 1.0f) zoomValue = 1.0f;
                director.cameraMove.Zoom(zoomValue, false);
            }
        }
        else if(_pinchStartTwoFingerDistance != 0 && !cameraMove.isPlayingCameraAnim) {
            _pinchStartTwoFingerDistance = 0;
            director.cameraMove.Zoom(1.0f, false);
        }
    }

    public void On_PinchEnd(Gesture gesture) {
        _pinch = false;
        _pinchStartTwoFingerDistance = 0;
    }
    #endregion

    #region 수동 조종 처리부 부분

    public ControlType controlType { get { return _controlType; } }
    public int controlSkillId { get { return _controlSkillId; } }
    public bool isResurrection { get; private set; }
    public EvriViaUnit.TargetAreaInfo controlSkillTargetArea { get { return _controlSkillTargetArea; } }


    /// <summary>
    /// Skill-targeting entry. It stores the target area, starts control and keeps the skill id only
    /// on success; isResurrection is set to the inverse of hideUI. For anything but MoveAttack it
    /// also hides the default frame and shows the target prompt with the area info.
    /// </summary>
    public bool BeginUnitControl(ControlType controlType, EvriViaUnit gameUnit, int skillId, EvriViaUnit.TargetAreaInfo info, bool hideUI) {
        _controlSkillTargetArea = info;

        bool ret = BeginUnitControl(controlType, gameUnit);
        _controlSkillId = ret ? skillId : 0;
        isResurrection = !hideUI;

        if(ret && controlType != ControlType.MoveAttack) {
            EvriViaSkillBase skill = gameController.triggerManager.GetSkill(gameUnit.id, skillId);
                EvriViaController.sharedInstance.battleUIManager.ShowDefaultFrame(false, hideUI);
                gameBattleUIManager.ShowSelectTargetMessage(true, info);
        }
        return ret;
    }

    /// <summary>
    /// Refuses control while touch is blocked, another control is active, a unit is being dragged,
    /// the unit is null or the type is None. Otherwise it records the unit and type, clears the
    /// skill id (the other overload sets it afterwards) and turns on tutorial-style emphasis.
    /// </summary>
    public bool BeginUnitControl(ControlType controlType, EvriViaUnit gameUnit) {
        if(!canReceiveTouchEvent) {
            if(Global.useDebugLog)
                Debug.LogWarning("PlayManager.BeginUnitControl() : can't control unless play manager can receive touch events.");
            return false;
        }
        if(isControlling) {
            if(Global.useDebugLog)
                Debug.LogWarning(String.Format("PlayManager.BeginUnitControl() : unit({0}) is already being controlled.", _controlUnit.name));
            return false;
        }
        if(draggingUnit != null) {
            if(Global.useDebugLog)
                Debug.LogWarning(String.Format("PlayManager.BeginUnitControl() : can't control unit while dragging. unit({0}) is already being dragged.", draggingUnit.name));
            return false;
        }
        if(gameUnit == null) {
            if(Global.useDebugLog)
                Debug.LogWarning("PlayManager.BeginUnitControl() : game unit is null.");
            return false;
        }
        if(controlType == ControlType.None) {
            if(Global.useDebugLog)
                Debug.LogWarning("PlayManager.BeginUnitControl() : control type is not specified.");
            return false;
        }

        isControlling = true;
        _controlUnit = gameUnit;
        _controlType = controlType;
        _controlSkillId = 0;

        gameDirector.Emphasize_Tutorial_On();
        if(controlType == ControlType.MoveAttack) {
            // MoveAttack shows the target prompt with a flag for Priest units and hides the
            // default frame.
            gameBattleUIManager.ShowSelectTargetMessage(true, gameUnit.job == CytaTec.JobType.Priest);
            EvriViaController.sharedInstance.battleUIManager.ShowDefaultFrame(false, true);
        }
        return true;
    }

    public void CancelUnitControl() {
        // When not controlling, this only restores the default frame.
        _EndUnitControl(null, EvriViaSkillBase.defaultPosition, true);
    }

    public void EndUnitControl(EvriViaUnit pickUnit, Vector3 toPos, bool cancel = false) {
        _EndUnitControl(pickUnit, toPos, cancel);
    }
    
    /// <summary>
    /// For Skill control, checks the pick and reports the result to the controller. A target is
    /// rejected when no unit was picked for a single-unit skill, the unit is not emphasised, or an
    /// Enemy-target skill picked its own caster. Self and Position skills always report no unit.
    /// The frame is restored here for cancels and MoveAttack, but not for a successful skill.
    /// </summary>
    void _EndUnitControl(EvriViaUnit pickUnit, Vector3 toPos, bool cancel = false) {
        EvriViaController.sharedInstance.battleUIManager.unitHUD.ShowTargetHUD(false, true, true, true);
        if(!isControlling) {
            EvriViaController.sharedInstance.battleUIManager.ShowDefaultFrame(true, true);
            return;
        }

        isControlling = false;
        EvriViaController.sharedInstance.battleUIManager.unitHUD.ShowTargetHUD(false, true, true, true);
        gameDirector.Emphasize_Tutorial_Off();
        gameBattleUIManager.ShowSelectTargetMessage(false);

        if(EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.battleUIManager != null && _controlType == ControlType.Skill) {
            _skillIndicator.Hide();
            // 유효한 타겟이 없는 경우 캔슬
            if(pickUnit == null && _controlSkillTargetArea.target != EvriViaUnit.TargetAreaInfo.Target.Self && _controlSkillTargetArea.target != EvriViaUnit.TargetAreaInfo.Target.Position && _controlSkillTargetArea.area != EvriViaUnit.TargetAreaInfo.Area.All) {
                if(Global.useDebugLog)
                    Debug.LogWarning("PlayManager.EndUnitControl() : target is invalid (pickUnit is null but skill target is not single or position). skill will be canceled.");
                cancel = true;
            }
                // 유효한 유닛이지만 강조되는 유닛이 아닌경우 캔슬
            else if(pickUnit != null) {
                if(_controlSkillTargetArea.target != EvriViaUnit.TargetAreaInfo.Target.Self && _controlSkillTargetArea.target != EvriViaUnit.TargetAreaInfo.Target.Position && !_controlEmphasisTargets.Contains(pickUnit)) {
                    if(Global.useDebugLog)
                        Debug.LogWarning("PlayManager.EndUnitControl() : target is invalid. skill will be canceled.");
                    cancel = true;
                }
                    // 단일에 본인대상인데 자기자신일 경우도 무효화
                else if(pickUnit == _controlUnit && _controlSkillTargetArea.target == EvriViaUnit.TargetAreaInfo.Target.Enemy) {
                    if(Global.useDebugLog)
                        Debug.LogWarning("PlayManager.EndUnitControl() : target is invalid. skill will be canceled.");
                    cancel = true;
                }
            }
        }
        if(_controlType == ControlType.Skill ) {
            if(_controlSkillTargetArea.target == EvriViaUnit.TargetAreaInfo.Target.Self ||
                _controlSkillTargetArea.target == EvriViaUnit.TargetAreaInfo.Target.Position) {
                pickUnit = null;
            }
        }

        if(cancel || _controlType == ControlType.MoveAttack) {
            EvriViaController.sharedInstance.battleUIManager.ShowDefaultFrame(true, true);
        }

        if(gameController != null) {
            // The target array holds at most one unit.
            List<EvriViaUnit> to = new List<EvriViaUnit>();
            if(pickUnit != null)
                to.Add(pickUnit);
            gameController.OnEndUnitControl(cancel, _controlUnit, _controlType, to.ToArray(), toPos, _controlSkillId);
        }
        // Control state is cleared only after the controller call, so the callback still sees the
        // control type and skill id through the properties.
        _controlUnit = null;
        _controlType = ControlType.None;
        _controlSkillId = 0; 
    }

    /// <summary>
    /// Runs from Update before drag handling. Control is cancelled when the unit is gone, dead or
    /// no longer controllable, the battle ended, an event started, or the game is paused outside
    /// the tutorial. Otherwise time runs at 0.075 and the emphasis list, skill indicator and pick
    /// are refreshed in that order, so picking uses this frame's targets.
    /// </summary>
    void _UpdateUnitControl() {
        if(isControlling) {
            if(_controlUnit == null || !_controlUnit.isAlive || !_controlUnit.canControl || !inBattle || inEvent || (paused && Global.gameMode != GameMode.Tutorial)) {
                CancelUnitControl();
                return;
            }

            _controlTimeScale = 0.075f;

            _UpdateUnitControlEmphasisTargets();
            _UpdateUnitControlSkillIndicator();
            _UpdateUnitControlPickedUnit();
        }
    }

    /// <summary>
    /// Rebuilds the pickable set each frame. MoveAttack takes living non-invincible enemies, plus
    /// living allies other than the controlled unit when it may attack its own party. For Skill,
    /// area All and single Self end control at once. Other skills add the caster, every ally
    /// whether alive or not for Ally-party skills, and non-invincible enemies for Enemy-party
    /// skills.
    /// </summary>
    void _UpdateUnitControlEmphasisTargets() {
        _controlEmphasisTargets.Clear();
        if(_controlType == ControlType.MoveAttack) {
            foreach(EvriViaUnit unit in otherParty) {
                if(unit.isAlive && !unit.isInvincible) {
                    _controlEmphasisTargets.Add(unit);
                }
            }
            if(_controlUnit.canAttackMyParty) {
                foreach(EvriViaUnit unit in myParty) {
                    if(unit.isAlive && unit != _controlUnit) {
                        _controlEmphasisTargets.Add(unit);
                    }
                }
            }

            if(EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.battleUIManager != null) {
                EvriViaController.sharedInstance.battleUIManager.unitHUD.ShowTargetHUD(true, _controlUnit.job == CytaTec.JobType.Priest);
            }
        }
        else if(_controlType == ControlType.Skill) {

            bool friend = _controlSkillTargetArea.party == EvriViaUnit.TargetAreaInfo.Party.Ally;
            bool enemy = _controlSkillTargetArea.party == EvriViaUnit.TargetAreaInfo.Party.Enemy;
            if(EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.battleUIManager != null) {
                EvriViaController.sharedInstance.battleUIManager.unitHUD.ShowTargetHUD(true, friend, enemy, _controlSkillTargetArea.target != EvriViaUnit.TargetAreaInfo.Target.Self);
            }

            // 광역인경우는 반응 없이 현재 동작 Cancel
            if(_controlSkillTargetArea.area == EvriViaUnit.TargetAreaInfo.Area.All) {
                // Area All needs no target, so control ends here and is reported as not cancelled,
                // with no unit and the default position.
                _EndUnitControl(null, EvriViaSkillBase.defaultPosition);
            }
            // 자기강조만하고 종료
            else if(_controlSkillTargetArea.target == EvriViaUnit.TargetAreaInfo.Target.Self && _controlSkillTargetArea.area == EvriViaUnit.TargetAreaInfo.Area.Single) {
                _EndUnitControl(null, EvriViaSkillBase.defaultPosition);
            }
            else
                _controlEmphasisTargets.Add(_controlUnit);

            if(friend) {
                foreach(EvriViaUnit unit in myParty) {
                        _controlEmphasisTargets.Add(unit);
                }
            }
            if(enemy) {
                foreach(EvriViaUnit unit in otherParty) {
                    if(!unit.isInvincible) {
                        _controlEmphasisTargets.Add(unit);
                    }
                }
            }
        }

        // The skill indicator object is passed as an extra emphasised object only while it is
        // showing.
        gameDirector.Emphasize_Tutorial_Update(_controlEmphasisTargets, new GameObject[] { _skillIndicator.isActive ? _skillIndicator.cachedGameObject : null });
    }

    /// <summary>
    /// While the finger is down, the indicator is shown if missing, and Drag then moves it. After
    /// release, Self skills keep it pointed one unit in front of the caster and other skills hide
    /// it.
    /// </summary>
    void _UpdateUnitControlSkillIndicator() {
        bool initSkillIndicator = false;
        if(_controlType == ControlType.Skill) {
            if(_touchDown) {    // 조이스틱 클릭중이면 항상 스킬 표시만 하면 되므로.
                if(!_skillIndicator.isActive && _controlUnit != null) {
                    initSkillIndicator = true;
                }
            }
            else {
                if(_controlSkillTargetArea.target == EvriViaUnit.TargetAreaInfo.Target.Self) {
                    if(!_skillIndicator.isActive) {
                        initSkillIndicator = true;
                    }
                    else {
                        _skillIndicator.toPos = _controlUnit.cachedTransform.position + _controlUnit.cachedTransform.forward;
                        _skillIndicator.Refresh();
                    }
                }
                else {
                    if(_skillIndicator.isActive)
                        _skillIndicator.Hide();
                }
            }
        }

        if(initSkillIndicator) {
            _skillIndicator.Show(_controlUnit, _controlSkillTargetArea);
            _skillIndicator.toPos = _controlUnit.cachedTransform.position + _controlUnit.cachedTransform.forward;
        }
    }

    /// <summary>
    /// Runs only while touching. MoveAttack follows the object under finger 0 and highlights it
    /// only when it is an emphasised unit, writing the backing field so no target marker is
    /// spawned. Skill control mirrors the skill indicator's target.
    /// </summary>
    void _UpdateUnitControlPickedUnit() {
        if(!_touchDown)
            return;

        if(_controlType == ControlType.MoveAttack) {
            GameObject pickedObject = EasyTouch.GetCurrentPickedObject(0);
            if(pickedObject != null) {
                EvriViaUnit pickedUnit = pickedObject.GetComponent<EvriViaUnit>();
                if(pickedUnit != null && !_controlEmphasisTargets.Contains(pickedUnit)) // 조종불가유닛이면서 강조유닛이 아니면 무시
                    pickedUnit = null;
                if(pickedUnit != __pickUnit) {
                    if(__pickUnit != null) {
                        __pickUnit.HideHighlight();
                    }
                    __pickUnit = pickedUnit;
                    if(__pickUnit != null) {
                        __pickUnit.ShowHighlight(__pickUnit.GetParty(false) == _myParty ? Color.cyan : Color.red);
                    }
                }
            }
            else if(__pickUnit != null) {
                __pickUnit.HideHighlight();
                __pickUnit = null;
            }
        }
        else if(_controlType == ControlType.Skill) {
            __pickUnit = skillIndicator.to;
        }
    }
    #endregion
}
