/*
 * Loads UI prefabs by enum kind, caches the instances, and tracks which are showing in two ordered
 * stacks: one for default-layer screens and one for popups. Show(Kind) takes the kind from the
 * cache or loads it through a list of candidate resource paths, pushes default-layer UIs onto the
 * screen stack, and then calls the UI's own Show, which is expected to reach Show(EvriViaUI). That
 * method activates the object, stacks popups behind a fade background and requests the camera
 * blur. Hide(EvriViaUI) reverses those steps and releases the blur once both stacks are empty,
 * using a request counter shared with outside callers. Escape goes to the playing scenario, then
 * the front popup, then the front screen, and otherwise to a per-scene fallback chosen in Init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvriViaUIManager : MonoBehaviour
{
    #region ENUM
    /// <summary>
    /// Chosen by Init from the active scene's name and used by Update only when Escape finds no
    /// scenario, popup or screen to go back from.
    /// </summary>
    private enum NoUIFallback
    {
        None, Quit, GoToMain, GoTown, GameOption
    }
    /// <summary>
    /// Each member's name drives prefab lookup: _GetUIPathCandidates splits ToString() on
    /// underscores, so Mission_MissionClear is searched first at UI/Mission/Mission_MissionClear.
    /// Members after None have implicit values, so inserting one renumbers every member that
    /// follows it.
    /// </summary>
    public enum Kind
    {
        #region 없으면 추가할것 //True 도 false도 아닌
        /// <summary>
        /// Returned by GetFrontUIKind when there is no front screen or it is not in the cache.
        /// </summary>
        None =0,
        #endregion

        #region 큰넘들(미리 부를수 있는넘들)
        Shop,
        Shop_Item,
        Inventory,
        Inventory_InvenSide,
        Book,
        Quest,
        Raid ,

        Mission,
        Mission_MissionClear,
        Mission_MissionMenu,

        FriendsManagement,
        Gacha,
        Dimension, 
        
        Dimension_Shop,
        Dimension_StageInfo,
        DailyDungeon,
        #endregion

        #region 팝업
        /// <summary>
        /// Show and ShowAsync throw for this kind. ShowPopup loads a fresh instance for it on every
        /// call, and IsShowing reads it as "any popup is stacked".
        /// </summary>
        Popup,
        FadePopup,
        Popup_RankUPPopup,
        Popup_NickName,
        PopUp_AgeValidation,

        Popup_AccountMapping,
        Popup_AccountError,
        #endregion

        #region 내부 구성품
        HeroSide,
        HeroManagementList,
        Panel_Center,
        Panel_Center_L2,
        Battle_Stage,
        BattleResult_Win,
        BattleResult_Lose,
        BattleResult,
        BattleResult_GetReward,
        Battle_Win,
        Battle_Lose,

        Battle_DamageInfo,
        Battle_SubQuestClear,
        Battle_FriendPopup,

        PartyManager,
        PartyManager_PartyManagerEdit,
        PartyManager_ChangeFormation,

        Common_LoadingIndicator,
        Common_FadeBackground,
        Common_Fade,
        Common_FPS,
        Common_Informations,

        Obj_ItemUpgrade,
        Obj_CraftItem,
        HeroUpgrade,
        SubStageInfo,

        Chat,
        Chat_ChattingTest,

        Post,
        Post_PopUp,

        Obj_Clear,
        Battle_Result_BossDungeon,
        WorldMapStageObj,
        Obj_WorldButton,
        Obj_WorldStageLabel,
        Obj_PopUpEnterConfirm,
        Obj_PopupAttendanceCheck,

        Town,
        Common_CommonTop,
        CommonTopAdventure,
        /// <summary>
        /// The GoTown fallback checks whether this kind is showing and, if so, offers to quit
        /// instead of navigating.
        /// </summary>
        Login, 
        Login_AccountLinkage,

        Common_UserInfo,
        Option_UserOption,
        Option,

        Scenario,
        Menu,
        Notice,
        Booster,

        SpecialStage,
        SpecialStage_BossDungeon,
        SpecialStage_ClassDungeon,
        SpecialStage_EventDungeon,
        SpecialStage_JewelDungeon,

        SpecialStage_UsingTicketPopUp,
        PopUpInfo,
        BreakThroughLimit,

        TownInfo,
        TownMainBtn,
        SpeechBubble_Event,

        Make,
        Obj_ConsumPopUp,
        
        HeroInfo,

        HeroDic_HeroInformation,
        Obj_EquipItem,
        Obj_ItemRefinement,
        HeroSell,
        HeroEnhanced,
        
        DungeonRanking,
        HeroSkill,
        
        Obj_ItemUpgradeSelect,

        HeroInfo_ConsumPopUp,

        Popup_UnitInven,
        UnitBook,
        ToolTip,
        ToolTip_Skill,

        Obj_PopupTip,

        SPDungeon,
        Obj_PopupOpenContents,

        Obj_UpgradeDirection,
        Obj_RewardPopup,

        EventDungeonCategory,EventDungeon,

        Popup_CompleteReward,
        ToolTip_Material,
        Obj_BuildComplete,
        Obj_UpgradeComplete,

        Common_UICollider,
        /// <summary>
        /// The only kind in _persistentUIKinds, so it is the only UI that MakeUIPersistent carries
        /// across scene loads.
        /// </summary>
        Common_Push,

        Arena_Lobby,
        Arena_PartyEdit,
        Arena_StartIntro,
        Arena_Result,
        Arena_DamageInfo,
        Arena_RewardPopup,
        #endregion
       
        #region 제일 아래에 END
        END
        #endregion
    }
	#endregion

    #region Private 변수들
    private static EvriViaUIManager _instance;
    /// <summary>
    /// Lazily creates a hidden GameObject carrying this component and runs Init once. After
    /// OnDestroy clears _instance, the next access builds a fresh manager.
    /// </summary>
    static public EvriViaUIManager Inst
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("EvriViaUIManager") { hideFlags = HideFlags.HideInHierarchy }.AddComponent<EvriViaUIManager>();
                _instance.Init();              
            }
            return _instance;
        }
    }
    // consider better alternative(if needed) whem multiple UIRoot exists for supporting resolutions
    // WARNING: this mechanism will not work on scene changed or major change. better add more flags for check these things.
    private bool _initialized;
    /// <summary>
    /// Records whether the most recent Init ran with forceInit.
    /// </summary>
    private bool _calledExplicitInitInThisScene;

    /// <summary>
    /// Scene name captured by Init; ShowLoadingIndicator compares it with "Loading".
    /// </summary>
    private string _levelName = string.Empty;
    private NoUIFallback _noUIFallback;
    /// <summary>
    /// Instances by kind, filled by Show, ShowAsync and Init, and emptied by a forced Init. Entries
    /// stay after Hide, so the next Show reuses the same object.
    /// </summary>
    private Dictionary<Kind, EvriViaUI> _dict = new Dictionary<Kind, EvriViaUI>();

    /// <summary>
    /// Ordered stack whose last element is the front UI. Show moves an existing entry to the top,
    /// so each UI appears at most once.
    /// </summary>
    private class LayerInfo
    {
        private List<EvriViaUI> _stack = new List<EvriViaUI>();

        public List<EvriViaUI> stack
        {
            get { return _stack; }
        }

        public int depth
        {
            get { return _stack.Count; }
        }

        public EvriViaUI GetFrontUI()
        {
            // An empty stack yields null, which lets Update fall through to the next Escape
            // handler.
            return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
        }

        public void Show(EvriViaUI ui)
        {
            if (ui == null) return;

            // Re-showing brings the UI to the front: with [A, B], Show(A) gives [B, A].
            if (_stack.Contains(ui))
            {
                _stack.Remove(ui);
            }
            _stack.Add(ui);
        }

        /// <summary>
        /// Returns false when the UI was not in the stack; Hide(EvriViaUI) uses that result to avoid
        /// releasing blur for a UI that never took a blur request.
        /// </summary>
        public bool Hide(EvriViaUI ui)
        {
            return _stack.Remove(ui);
        }
    }

    /// <summary>
    /// Default-layer screens, pushed by Show(Kind) and ShowAsync. Init replaces it with an empty
    /// stack.
    /// </summary>
    private LayerInfo _layer = new LayerInfo();
    /// <summary>
    /// Popup-layer UIs, pushed inside Show(EvriViaUI). Their count also drives panel depth and
    /// sorting order.
    /// </summary>
    private LayerInfo _popupLayer = new LayerInfo();

    private UIRoot _uiRoot;
    /// <summary>
    /// The single blur fade in progress. A new request stops it before starting the opposite fade.
    /// </summary>
    private Coroutine _blurCoroutine;
    /// <summary>
    /// True while this manager holds one of the counted blur requests. This makes the manager add
    /// at most one request however many UIs it shows.
    /// </summary>
    private bool _isBlurringInUIManager;
    /// <summary>
    /// Outstanding blur requests from this manager and from outside callers. The fade-in starts on
    /// the 0→1 transition and the fade-out on the transition back to 0.
    /// </summary>
    private int _requestedShowingBlurCount;
    #endregion

    #region persistence UIs

    /// <summary>
    /// Static so it outlives a destroyed manager. MakeUIPersistent fills it, and the next Init
    /// moves the entries back into _dict and clears it.
    /// </summary>
    private static Dictionary<Kind, EvriViaUI> _persistentUIs = new Dictionary<Kind, EvriViaUI>();
    private static HashSet<Kind>_persistentUIKinds = new HashSet<Kind>(new Kind[]
    {
        Kind.Common_Push
    });


    /// <summary>
    /// Created once and kept through scene loads with DontDestroyOnLoad. Parked persistent UIs are
    /// parented to it.
    /// </summary>
    static private GameObject _persistentContainer;
    #endregion

    /// <summary>
    /// Raised only when Show(EvriViaUI) turns an inactive object active, so re-showing a visible UI
    /// does not raise it again.
    /// </summary>
    public static event System.Action<Kind, EvriViaUI> onShow;
    /// <summary>
    /// Raised only when Hide(EvriViaUI) deactivates an active object, and not while the manager is
    /// being destroyed.
    /// </summary>
    public static event System.Action<Kind, EvriViaUI> onHide;

    public bool isDestroying { get; private set; }

    #region 버튼에 대한 라이트 라이팅 처리
    private Light _lightUI;
    public Light LightUI
    {
        get
        {
            if (_lightUI == null)
            {
                // Instantiated on first access and disabled. If loading or the cast fails, null is
                // returned and the next access tries again.
                GameObject go = Instantiate(Resources.Load("UI/Directional Light_un")) as GameObject;
                if (go != null)
                {
                    _lightUI = go.GetComponent<Light>();
                    _lightUI.enabled = false;
                }
            }
            return _lightUI;
        }
        set { _lightUI = value; }
    }
	#endregion

    #region Unity methods
    /// <summary>
    /// A second manager placed in a scene removes only its component. Its GameObject is left in
    /// place.
    /// </summary>
    public void Start()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }
    }

    /// <summary>
    /// Sets isDestroying first, so the Hide calls below skip events, popup destruction,
    /// fade-background updates and the blur release.
    /// </summary>
    public void OnDestroy()
    {
        if (_instance == this)
        {
            isDestroying = true;

            //Hide all non-persistent UI for preventing bug.
            foreach (Kind kind in _dict.Keys)
            {
                // Persistent kinds are skipped so they stay visible while they move to the next
                // scene.
                if (_dict[kind] != null && _dict[kind].isShowing && (_persistentUIKinds.Contains(kind) == false))
                {
                    _dict[kind].Hide();
                }
            }

            _instance = null;
        }
    }

    /// <summary>
    /// Toggled by _ShowTouchEffect. A call made while it is set only clears it.
    /// </summary>
    private bool play = false;

    // Update is called once per frame
    public void Update()
    {
        // Q shows the arena lobby through the singleton.
        if (Input.GetKeyDown(KeyCode.Q))
        {
            Inst.Show(Kind.Arena_Lobby);
        }

        // Escape is handled in priority order: an active scenario, then the front popup, then the
        // front screen, then the scene fallback.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape is ignored while the loading indicator is showing or a level is loading.
            if (IsShowing(Kind.Common_LoadingIndicator))
                return;

            if (Application.isLoadingLevel)
                return;

            if (EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isPlaying)
            {
                EvriViaScenarioUI.current.Back();
            }
            else if (_popupLayer.GetFrontUI() != null)
            {
                _popupLayer.GetFrontUI().Back();               
                
            }
            else if (_layer.GetFrontUI() != null)
            {
                _layer.GetFrontUI().Back();
            }
            else
            {
                // The value is set per scene by Init, so the same key quits, changes scene or
                // pauses, depending on where it is pressed.
                switch (_noUIFallback)
                {
                    case NoUIFallback.Quit:
                        // Asks for confirmation first. Only the yes handler quits, and no has no
                        // handler.
                        Inst.ShowPopup(LocalizationManager.GT_Etc("351"),
                                        LocalizationManager.GT_Etc("yes"),
                                        result => { _QuitGame(); },
                                        LocalizationManager.GT_Etc("no"),
                                        null);
                        break;

                    case NoUIFallback.GoToMain:
                        // Leaves for the Main scene through the Loading scene in Quest mode.
                        SceneManager.NextScene("Main", "Loading", null, null, GameMode.Quest);
						break;

					case NoUIFallback.GoTown:
                        // On the login screen Escape offers to quit. Elsewhere it steps back
                        // through the world map one level per press: unfocus the map, then switch
                        // 2D to 3D, then go to town. It does nothing while the map is tweening or
                        // when there is no world map controller.
                        if (IsShowing(Kind.Login))
                        {
                            Inst.ShowPopup(LocalizationManager.GT_Etc("351"),
                                      LocalizationManager.GT_Etc("yes"),
                                      result => { _QuitGame(); },
                                      LocalizationManager.GT_Etc("no"),
                                      null);
                        }

                        else
                        {
                            EvriViaMain main = EvriViaMain.instance;
                            EvriViaWorldMapController wornaldMapController = EvriViaWorldMapController.sharedInstance;

                            if (wornaldMapController != null)
                            {
                                if (wornaldMapController.worldMap2D.IsTween)
                                    return;

                                if (wornaldMapController.worldMap2D.IsFocus)
                                {
                                    wornaldMapController.worldMap2D.SetFocusMap(true);
                                }
                                else if (wornaldMapController.viewMode == EvriViaWorldMapController.ViewMode.World2D)
                                {
                                    wornaldMapController.ChangeView(EvriViaWorldMapController.ViewMode.World3D, 0);
                                }
                                else if (main != null)
                                {
                                    main.GoTown();
                                }
                            }
                            

                        }
                        break;

					case NoUIFallback.GameOption:
						// Pauses only a running, unpaused game, so Escape while paused does
						// nothing here.
						if (EvriViaController.sharedInstance != null
							&& EvriViaController.sharedInstance.playManager.isPlaying
							&& !EvriViaController.sharedInstance.playManager.paused)
						{
							EvriViaController.sharedInstance.Pause();
						}
						break;

					default:
						break;
				}
			}
		}
    }

	#endregion

	/// <summary>
	/// 입력 지점 표시
	/// </summary>
	private void _ShowTouchEffect()
	{
        // && binds tighter than ||, so the call returns when there is neither a touch nor a click,
        // or when play is still set from the previous call. As a result, input on two calls in a
        // row plays the effect only on the first.
        if (Input.touchCount == 0 && Input.GetMouseButtonDown(0) == false ||  play)
        {
            play = false;
            return;
           
        }
        play = true;

        // The particle system is created once under the object named "UI Root" and reused
        // afterwards.
        if (_touchEffect == null)
        {
            GameObject effectPrefab = EvriViaResourceManager.Load<GameObject>("Eff_Touch");
            GameObject uiRootObject = GameObject.Find("UI Root");
            _touchEffect = NGUITools.AddChild(uiRootObject, effectPrefab).GetComponent<ParticleSystem>();
        }

		Vector2 position = Vector2.zero;
		// With a mouse click and no touch, position stays zero, the screen's lower-left corner.
		if (Input.touchCount > 0) position = Input.GetTouch(0).position;

		Vector3 touchPoint = position;

		// Converts screen pixels to UI-root local space: origin at the screen centre, scaled by
		// width/1280. At 1920×1080 a touch at (1920,1080) gives origin (960,540), ratio 1.5 and
		// local position (640,360).
		Vector3 origin = new Vector3(ResolutionManager.width, ResolutionManager.height) * 0.5f;
		float ratio = ResolutionManager.width / 1280f;
		_touchEffect.transform.localPosition = (touchPoint - origin) / ratio;

		_touchEffect.Play();
	}
	private ParticleSystem _touchEffect;

	/// <summary>
	/// Runs its body once, unless forceInit is true. A forced call rebuilds the manager's state for
	/// the current scene: it empties the cache and both stacks without destroying their objects,
	/// finds the UIRoot, picks the Escape fallback, seeds the blur counter, finds the camera, and
	/// re-adopts parked persistent UIs.
	/// </summary>
	public void Init(bool forceInit = false)
    {
        if (_initialized && forceInit == false)
            return;

        _calledExplicitInitInThisScene = forceInit;
        _initialized = true;

        // Stops pending loads and blur fades, so their callbacks cannot push UIs into the state
        // being rebuilt.
        StopAllCoroutines();

        _dict.Clear();
        _layer = new LayerInfo();
        _popupLayer = new LayerInfo();
        

        if (_uiRoot != null)
        {
            _uiRoot = null;
        }
		_uiRoot = FindObjectOfType<UIRoot>();
        


        string levelName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        // Only exact names map to Main, Town and World. Any name containing "Game" or "LevelScene"
        // pauses, so a scene called "BattleGame" gets GameOption.
        if (levelName.Equals("Main"))
        {
            _noUIFallback = NoUIFallback.GoTown;
        }
        else if (levelName.Equals("Town"))
        {
            _noUIFallback = NoUIFallback.Quit;
        }
        else if (levelName.Equals("World"))
        {
            _noUIFallback = NoUIFallback.GoToMain;
        }
        else if (levelName.Contains("Game") || levelName.Contains("LevelScene"))
        {
            _noUIFallback = NoUIFallback.GameOption;
        }
        else
        {
            _noUIFallback = NoUIFallback.None;
        }
        _levelName = levelName;

        _isBlurringInUIManager = false;
        // Counts a blur already enabled on the main camera as one held request. The manager's own
        // request then goes from 1 to 2 without restarting the fade-in, and its release goes back
        // to 1, which leaves the blur on.
        _requestedShowingBlurCount = (Camera.main != null && Camera.main.GetComponent<EvriViaBlurEffect>() != null && Camera.main.GetComponent<EvriViaBlurEffect>().enabled)? 1 : 0;

        // Tries Camera.main, then objects named "Main Camera" or "Camera", then any camera whose
        // name contains "main". The result may still be null, and the blur then falls back to
        // Camera.main.
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            GameObject go = GameObject.Find("Main Camera");
            if (go == null)
                go = GameObject.Find("Camera");
            mainCamera = go != null ? go.GetComponent<Camera>() : null;
            if (mainCamera == null)
            {
                Camera[] cameras = FindObjectsOfType<Camera>();
                for (int i = 0; i < cameras.Length; i++)
                {
                    if (cameras[i].name.ToLower().Contains("main"))
                    {
                        mainCamera = cameras[i];
                        break;
                    }
                }
            }
        }

        // Turns multi-touch off on every registered NGUI UICamera.
        for (int i = 0; i < UICamera.list.size; i++)
        {
            UICamera.list[i].allowMultiTouch = false;
        }

        // make persistent UIManager
        if (_persistentContainer == null)
        {
            _persistentContainer = new GameObject("_uimanager_persistent");
            DontDestroyOnLoad(_persistentContainer);
        }

		// Moves the persistent container to the new root's position.
		if (_uiRoot != null)
		{
			_persistentContainer.transform.position = _uiRoot.transform.position;
		}

        // Registers parked UIs in the cache and re-parents them under the new root, so _uiRoot
        // must be set whenever any UI is parked. Destroyed entries are dropped by the Clear that
        // follows.
        foreach(Kind key in _persistentUIs.Keys)
        {
            if (_persistentUIs[key] != null && _persistentUIs[key].gameObject != null)
            {
                _dict[key] = _persistentUIs[key];
                _dict[key].transform.parent = _uiRoot.transform;
            }
        }
        _persistentUIs.Clear();
    }

    /// <summary>
    /// Call before a scene change. It moves each cached persistent kind under the container so the
    /// scene unload does not destroy it.
    /// </summary>
    public void MakeUIPersistent()
    {
        foreach(Kind key in _persistentUIKinds)
        {
            if (_dict.ContainsKey(key))
            {
                _persistentUIs[key] = _dict[key];
                _persistentUIs[key].transform.parent = _persistentContainer.transform;
            }
        }
    }

    /// <summary>
    /// Hides every active default-layer UI, logging the cache size and each hidden name as errors.
    /// Popups are left alone.
    /// </summary>
    public void AllHide()
    {
        Debug.LogError(_dict.Count);

        foreach(var kv in _dict)
        {
            if (kv.Value.layer != EvriViaUI.Layer.Default)
            {
                continue;
            }

            if (kv.Value.gameObject.activeSelf)
            {
                 Debug.LogError(kv.Value.name);
                 kv.Value.Hide();
            }
        }
    }


    public void DismissAllPopups()
    {
        // Works on a copy because each Hide removes the UI from _popupLayer.stack, and changing
        // the list during enumeration would throw.
        List<EvriViaUI> uis = new List<EvriViaUI>(_popupLayer.stack);
        foreach (EvriViaUI ui in uis)
        {

            ui.Hide();
        }
    }

    /// <summary>
    /// Closes only the front popup. The fade background then moves behind the next one through
    /// Hide(EvriViaUI).
    /// </summary>
    public void DismissPopup()
    {
        EvriViaUI ui = _popupLayer.GetFrontUI();
        if (ui != null)
        {
            ui.Hide();
        }
    }

    #region Show Overloads

    /// <summary>
    /// Show a UI of Global UI prefabs.
    /// </summary>
    /// <param name="kind">Kind.</param>
    /// <param name="isInit">If set to <c>true</c>.</param>
    public EvriViaUI Show(Kind kind, bool isInit = true)
    {
        // Plain popups are built per message by ShowPopup and never cached under this kind.
        if (kind == Kind.Popup)
            throw new System.InvalidOperationException("Popup window doesn't support. Use ShowPopup() instead.");

        EvriViaUI ui = null;
        if (_dict.ContainsKey(kind))
        {
            ui = _dict[kind];
        }
        else
        {
            // Load does not cache, so only a successful load is stored. A failed kind is tried
            // again on every call.
            ui = Load(kind);
            if (ui != null)
            {
                _dict[kind] = ui;
            }
        }

        if (ui != null)
        {
            // Only Default-layer UIs are stacked here; popups join their stack inside
            // Show(EvriViaUI), which ui.Show() is expected to reach.
            if (ui.layer == EvriViaUI.Layer.Default)
            {
                // Pushed before ui.Show(), so the depth check in Show(EvriViaUI) already sees a
                // non-empty stack and requests the blur.
                _layer.Show(ui);
            }

           

            // Passing false re-shows the UI with the data it already holds.
            if (isInit)
            {
                ui.InitData();
            }
            ui.Show();
        }

        return ui;
    }



    public T Show<T>(Kind kind, bool isInit = true) where T : EvriViaUI
    {
        // The as cast returns null when the UI is not a T, even if it was shown.
        return Show(kind, isInit) as T;
    }

    /// <summary>
    /// Call callback function if show is finish.
    /// </summary>
    /// <param name="kind">Kind.</param>
    public void ShowAsync(Kind kind, System.Action<EvriViaUI> completionHandler = null)
    {
        if (kind == Kind.Popup)
            throw new System.InvalidOperationException("Popup window doesn't support. Use ShowPopup() instead.");

        if (_dict.ContainsKey(kind) && _dict[kind] != null)
        {
            EvriViaUI ui = _dict[kind];
            if (ui.layer == EvriViaUI.Layer.Default)
            {
                _layer.Show(ui);
            }
            ui.InitData();
            ui.Show();
            if (completionHandler != null)
            {
                completionHandler(_dict[kind]);
            }
        }
        else
        {
            ShowLoadingIndicator();

            LoadAsync(kind, ui =>
            {
                if (ui != null)
                {
                    // Add would throw on a duplicate key, for example when two ShowAsync calls for
                    // the same kind were both loading. The first instance stays cached.
                    if (!_dict.ContainsKey(kind))
                    {
                        _dict.Add(kind, ui);
                    }
                    if (ui.layer == EvriViaUI.Layer.Default)
                    {
                        _layer.Show(ui);
                    }
                    ui.InitData();
                    // The indicator is hidden before ui.Show(), so its own Hide does not run after
                    // the new UI joins the stacks.
                    HideLoadingIndicator();
                    ui.Show();
                    if (completionHandler != null)
                    {
                        completionHandler(ui);
                    }
                }
                else
                {
                    HideLoadingIndicator();
                    if (Global.useDebugLog == true)
                    {
                        Debug.LogWarning("Could not load UI \"" + kind + "\"!");
                    }

                    if (completionHandler != null)
                    {
                        completionHandler(null);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Does nothing for a kind that was never loaded.
    /// </summary>
    public void Hide(Kind kind)
    {
        if (_dict.ContainsKey(kind))
        {
            _dict[kind].Hide();
        }
    }

    /// <summary>
    /// Show UI instance directly.
    /// </summary>
    /// <param name="ui">User interface.</param>
    public void Show(EvriViaUI ui)
    {
        if (ui != null)
        {
            if (ui.gameObject.activeInHierarchy == false)
            {
                ui.gameObject.SetActive(true);

                if (onShow != null)
                {
                    onShow(ui.kind, ui);
                }
            }

            // for popup only
            if (ui.layer == EvriViaUI.Layer.Popup)
            {
                Vector3 localPosition = ui.transform.localPosition;
				localPosition.z = -2500f;
				ui.transform.localPosition = localPosition;

				_popupLayer.Show(ui);

                UIPanel panel = ui.GetComponent<UIPanel>();
                // Adds the stack depth to the panel's current depth: a panel at depth 10 shown as
                // the second popup becomes 12. Because it adds, each re-show of a cached popup
                // raises its depth further.
                panel.depth += _popupLayer.depth;
                if (panel.renderQueue == UIPanel.RenderQueue.StartAt)
                {
                    panel.sortingOrder = _popupLayer.depth;   
                }

                // Shows the shared fade background through Show(Kind), which caches it, and places
                // it one depth below the popup so it sits directly behind it.
                EvriViaUIFadeBackground background = (EvriViaUIFadeBackground)Show(Kind.Common_FadeBackground); 
                background.panel.depth = panel.depth - 1;
            }

            // The flag keeps repeated shows from raising the counter. It is cleared only when Hide
            // empties both stacks.
            if (_layer.depth > 0 || _popupLayer.depth > 0)
            {
                if (_isBlurringInUIManager == false)
                {
                    _isBlurringInUIManager = true;
                    RequestShowBlurEffect();
                }
            }
        }
    }

    /// <summary>
    /// Hide UI instance.
    /// </summary>
    /// <param name="ui">User interface.</param>
    public void Hide(EvriViaUI ui)
    {
        if (ui != null)
        {
            // Stays false when the UI was not stacked, so hiding an unstacked UI never releases a
            // blur request this manager did not take for it.
            bool removed = false;

            if (ui.gameObject.activeSelf)
            {
                ui.gameObject.SetActive(false);

                if (isDestroying == false && onHide != null)
                {
                    onHide(ui.kind, ui);
                }
            }

            if (ui.layer == EvriViaUI.Layer.Popup)
            {
				removed = _popupLayer.Hide(ui);
                // Skipped during destruction, because Show(Kind) here could load and cache new
                // objects while OnDestroy is iterating _dict.
                if (isDestroying == false)
                {
                    // Only plain EvriViaUIPopup instances are destroyed on hide, since ShowPopup
                    // loads a new one each time. Other popup kinds stay cached.
                    if (ui.GetType().Equals(typeof(EvriViaUIPopup)))
                        Destroy(ui.gameObject);

                    // Closing the last popup hides the background. Otherwise the background moves
                    // one depth below the new front popup: a front at depth 11 puts it at 10.
                    if (_popupLayer.depth == 0)
                    {
                        // 팝업만 있고 팝업 닫을 때
                        Hide(Kind.Common_FadeBackground);
                    }
                    else
                    {
                        EvriViaUI popUpFront = _popupLayer.GetFrontUI();
                        EvriViaUIFadeBackground background = (EvriViaUIFadeBackground)Show(Kind.Common_FadeBackground);
                        background.panel.depth = popUpFront.GetComponent<UIPanel>().depth - 1;
                    }
                }
            }
            else
            {
				removed = _layer.Hide(ui);
            }

            // Releases the manager's single request only when this call emptied the last stack.
            if (isDestroying == false && 
                _layer.depth == 0 &&
                _popupLayer.depth == 0&&
                removed == true)
            {
                RequestHideBlurEffect();
                _isBlurringInUIManager = false;
            }
        }
    }

    /// <summary>
    /// The first path that loads wins. The instance is added inactive under the UI root, named
    /// after its kind, and returned without being cached; null means no path loaded or the prefab
    /// has no EvriViaUI.
    /// </summary>
    public EvriViaUI Load(Kind kind)
    {
		EvriViaUI ui = null;
		List<string> pathCandidates = _GetUIPathCandidates(kind);

		GameObject go = null;
		for(int i = 0, n = pathCandidates.Count; i < n; i++)
		{
			go = EvriViaResourceManager.Load<GameObject>(pathCandidates[i]);
			if (go != null)
				break;
		}

        if (go != null)
        {
			GameObject uiGameObject = NGUITools.AddChild(_uiRoot.gameObject, go);
            uiGameObject.name = kind.ToString();
            uiGameObject.SetActive(false);
            ui = uiGameObject.GetComponent<EvriViaUI>();
            if (ui != null)
            {
                ui.kind = kind;
            }
        }
        return ui;
    }

    /// <summary>
    /// Asynchronous load.
    /// Call callback function when load is finish.
    /// </summary>
    /// <param name="kind">Kind.</param>
    /// <param name="completionHandler">Completion handler.</param>
    public void LoadAsync(Kind kind, System.Action<EvriViaUI> completionHandler)
    {
        StartCoroutine(_LoadAsync(kind, completionHandler));
    }
 
    /// <summary>
    /// Tries one candidate at a time and yields frames until its callback clears loading. It stops
    /// at the first prefab that loads, and calls the handler with null when all fail.
    /// </summary>
    private IEnumerator _LoadAsync(Kind kind, System.Action<EvriViaUI> completionHandler)
    {
        GameObject prefab = null;
        EvriViaUI ui = null;
        List<string> candidates = _GetUIPathCandidates(kind);
        int idx = 0;

        while (prefab == null && idx < candidates.Count)
        {
            bool loading = true;
            EvriViaResourceManager.LoadAsync<GameObject>(candidates[idx++], go => 
            {
                loading = false;
                prefab = go;
            });
            while (loading)
            {
                yield return null;
            }
        }

        if (prefab != null)
        {
            GameObject go = NGUITools.AddChild(_uiRoot.gameObject, prefab);
            go.name = kind.ToString();
            go.SetActive(false);
            ui = go.GetComponent<EvriViaUI>();
            if (ui != null)
            {
                ui.kind = kind;
            }
        }

        if (completionHandler != null)
        {
            completionHandler(ui);
        }
    }

    /// <summary>
    /// Builds the search order for a kind. For Battle_Result_BossDungeon it gives
    /// UI/Battle/Battle_Result_BossDungeon, UI/Battle/BattleResult and UI/Battle/Result, then
    /// UI/Battle_Result_BossDungeon/Battle_Result_BossDungeon, UI/Battle_Result_BossDungeon, and
    /// then the fixed folders. Tokens after the second are ignored. A kind without an underscore
    /// such as Shop lists UI/Shop/Shop twice.
    /// </summary>
    private List<string> _GetUIPathCandidates(Kind kind)
    {
		List<string> candidates = new List<string>();

        string[] kindToken = kind.ToString().Split('_');

        // UI + (UI의 Category) + "/" + kind
        candidates.Add(string.Format("UI/{0}/{1}", kindToken[0], kind));

        if (kindToken.Length > 1)
        {
            // UI + (UI의 Category) + "/" + (UI의 Category) +(UI의 뒷부분)
            candidates.Add(string.Format("UI/{0}/{0}{1}", kindToken[0], kindToken[1]));
        }

        if (kindToken.Length > 1)
        {
            // UI + (UI의Category + "/" + (UI의 뒷부분)
            candidates.Add(string.Format("UI/{0}/{1}", kindToken[0], kindToken[1]));
        }

        // UI + (UI의 kind)+ "/" + (UI의 kind)
        candidates.Add(string.Format("UI/{0}/{1}", kind, kind));
        // UI + (UI의)
        candidates.Add(string.Format("UI/{0}", kind));

        candidates.Add(string.Format("UI/WorldMap/{0}", kind));
        candidates.Add(string.Format("UI/Common/{0}", kind));
        candidates.Add(string.Format("UI/Strength/{0}", kind));
        candidates.Add(string.Format("UI/Quest/{0}", kind));
        candidates.Add(string.Format("UI/Panel_Center/{0}", kind));
        candidates.Add(string.Format("UI/HeroManagement/{0}", kind));

        candidates.Add(string.Format("UI/Town/{0}", kind));
        candidates.Add(string.Format("UI/Inventory/{0}", kind));
        candidates.Add(string.Format("UI/SpecialStage/{0}", kind));
        candidates.Add(string.Format("UI/Battle/{0}", kind));
        return candidates;
    }

    /// <summary>
    /// Returns the cached instance, shown or hidden. It never loads, so it returns null until the
    /// kind has been shown once.
    /// </summary>
    public EvriViaUI GetUI(Kind kind)
    {
        if (_dict.ContainsKey(kind))
        {
            return _dict[kind];
        }
        return null;
    }

    public T GetUI<T>(Kind kind) where T : EvriViaUI
    {
        T ret = null;
        if (_dict.ContainsKey(kind))
        {
            // The direct cast throws InvalidCastException on a type mismatch, unlike the null
            // returned by Show<T>.
            ret = (T)_dict[kind];
        }
        return ret;
    }

    /// <summary>
    /// Reads activeSelf, so a UI under an inactive parent still counts as active.
    /// </summary>
    public bool GetActiveUI(Kind kind)
    {
        EvriViaUI ui = GetUI(kind);
        if (ui != null)
        {
            if (ui.gameObject.activeSelf)
            {
                return true;
            }
        }
        return false;
    }

    public EvriViaUI GetFrontUI()
    {
        return _layer.GetFrontUI();
    }

    public EvriViaUI GetFrontUI(EvriViaUI.Layer layer)
    {
        if (layer == EvriViaUI.Layer.Popup)
        {
            return _popupLayer.GetFrontUI();
        }
        else
        {
            return _layer.GetFrontUI();
        }
    }
    /// <summary>
    /// Finds the front screen's kind by scanning the cache for that instance. It returns None when
    /// the stack is empty or the instance is not cached.
    /// </summary>
    public Kind GetFrontUIKind()
    {
        EvriViaUI ui = _layer.GetFrontUI(); 
        if (ui != null)
        {
            foreach (var kv in _dict)
            {
                if (kv.Value == ui)
                {
                    return kv.Key;
                }
            }
        }
        return Kind.None;
    }

    /// <summary>
    /// UI가 보이고 있는지 확인
    /// </summary>
    /// <param name="kind">UI의 Kind</param>
    /// <returns>UI가 보이고 있으면 True</returns>
    public bool IsShowing(Kind kind)
    {
        // Plain popups are not cached, so the popup stack answers for this kind.
        if (kind == Kind.Popup)
        {
            return _popupLayer.depth > 0;
        }
        else
        {
            EvriViaUI ui = GetUI(kind);
            return ui != null && ui.isShowing == true;
        }
    }
    #endregion

    #region Blur Related
    /// <summary>
    /// Set by Init. The blur coroutine prefers it and falls back to Camera.main.
    /// </summary>
    public UnityEngine.Camera mainCamera { get; set; }

    /// <summary>
    /// Only the 0→1 request starts the fade-in, stopping any fade-out in progress. Later requests
    /// only count: 0→1 fades in, 1→2 changes nothing.
    /// </summary>
    public void RequestShowBlurEffect()
    {
        if(_requestedShowingBlurCount == 0)
        {
            if (_blurCoroutine != null)
            {
                StopCoroutine(_blurCoroutine);
                _blurCoroutine = null;
            }
            _blurCoroutine = StartCoroutine(_ShowBlurEffect(true));
        }
        _requestedShowingBlurCount++;
    }

    /// <summary>
    /// Passing ignoresCounting drops all requests at once. The fade-out starts only when the count
    /// reaches zero and this object is active, since a coroutine cannot start on an inactive
    /// object. A call with the count already at zero changes nothing.
    /// </summary>
    public void RequestHideBlurEffect(bool ignoresCounting = false)
    {
        if (_requestedShowingBlurCount > 0)
        {
            
            if (ignoresCounting)
            {
                _requestedShowingBlurCount = 0;
            }
            else
            {
                _requestedShowingBlurCount--;
            }

            if (_requestedShowingBlurCount == 0)
            {
                if (_blurCoroutine != null)
                {
                    StopCoroutine(_blurCoroutine);
                    _blurCoroutine = null;
                }

                if (gameObject.activeSelf)
                {
                    _blurCoroutine = StartCoroutine(_ShowBlurEffect(false));
                }
            }
        }
    }

    private IEnumerator _ShowBlurEffect(bool flag)
    {
        // Waits one frame before touching the camera. In the Town scene it ends without changing
        // the blur.
        yield return null;

        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("Town"))
            yield break;

        Camera cam = mainCamera ?? Camera.main;
        if (cam != null && cam.gameObject.layer != 8)
        {
            EvriViaBlurEffect blur = cam.GetComponent<EvriViaBlurEffect>();
            if (blur == null)
            {
                // A newly added component starts at the opposite end of the fade, so the fade runs
                // its full range.
                blur = cam.gameObject.AddComponent<EvriViaBlurEffect>();
                blur.opacity = flag ? 0f : 1f;
            }

            blur.enabled = true;
            blur.blurSize = 6f;
            while (true)
            {
                if (flag)
                {
                    // Changes opacity by 6 per unscaled second, so a full fade takes about a sixth
                    // of a second even when Time.timeScale is 0. At 60 fps each step is 0.1, about
                    // 10 frames.
                    blur.opacity = Mathf.Min(1f, blur.opacity + Time.unscaledDeltaTime * 6f);
                }
                else
                {
                    blur.opacity = Mathf.Max(0f, blur.opacity - Time.unscaledDeltaTime * 6f);
                }
                if ((flag && blur.opacity >= 1f) || (flag == false && blur.opacity <= 0f))
                {
                    break;
                }

                yield return null;
            }

            if (flag == false)
            {
                // The component is disabled only after the fade-out completes. A fade-in started
                // during the fade-out stops this coroutine first.
                blur.enabled = false;
            }
        }

        // Clears the handle after the fade completes.
        _blurCoroutine = null;
    }
	#endregion

	#region Popup
	/// <summary>
	/// While true, ShowPopup shows nothing and returns null, and the string overloads drop their
	/// messages without telling the caller.
	/// </summary>
	public bool dismissPopup { get; set; }

    public EvriViaUIPopup ShowPopup(EvriViaUIPopup.Info info)
    {
        if(dismissPopup)
        {
            return null;
        }

        // Loads a new instance on every call without caching it. Hide destroys it, because its
        // type is exactly EvriViaUIPopup.
        EvriViaUIPopup popup = (EvriViaUIPopup)Load(Kind.Popup);
        if (popup != null)
        {
            popup.info = info;
            popup.Show();
        }
        return popup;
    }

    /// <summary>
    /// One-button popup built from OneButtonDefault. A null title or handler is passed through as
    /// given.
    /// </summary>
    public void ShowPopup(string message, string okTitle = null, System.Action<EvriViaUIPopup.Result> okHandler = null)
    {
        var info = EvriViaUIPopup.Info.OneButtonDefault;
        info.message = message;
        info.okTitle = okTitle;
        info.okHandler = okHandler;
        info.buttonType = EvriViaUIPopup.ButtonType.One;
        ShowPopup(info);
    }
	/// <summary>
	/// Two-button popup built from TwoButtonDefault. Update's quit prompts use it with a null
	/// cancel handler.
	/// </summary>
	public void ShowPopup(string message, string okTitle, System.Action<EvriViaUIPopup.Result> okHandler, string cancelTitle, System.Action<EvriViaUIPopup.Result> cancelHandler = null)
    {
        var info = EvriViaUIPopup.Info.TwoButtonDefault;
        info.message = message;
        info.okTitle = okTitle;
        info.okHandler = okHandler;
        info.cancelTitle = cancelTitle;
        info.cancelHandler = cancelHandler;
        info.buttonType = EvriViaUIPopup.ButtonType.Two;
        ShowPopup(info);
    }
    #endregion

    #region Fade Popup
    public void ShowFadePopup(string message)
    {
        // Shows the popup first so the instance exists and is cached, then sets its message and
        // moves it along z.
        Show(Kind.FadePopup);
        EvriViaUIFadePopup fadePopup = (EvriViaUIFadePopup)GetUI(Kind.FadePopup);
        fadePopup.message = message;

        Vector3 localPosition = fadePopup.transform.localPosition;
        localPosition.z = -1975f;
        fadePopup.transform.localPosition = localPosition;
    }
    #endregion

    #region PressPopup
    public void ShowPressPopup(GameObject go, string title, string explan = null, string comment = null)
    {
        // The cast accepts null, so a failed load is caught by the null check below.
        EvriViaInfoPopup popup = (EvriViaInfoPopup)Show(Kind.PopUpInfo);
        if (popup != null)
        {
            popup.ShowUI(go, title, explan, comment);
        }
    }

    /// <summary>
    /// Hides the cached instance if there is one. It never loads.
    /// </summary>
    public void HidePressPopup()
    {
        EvriViaInfoPopup popup = (EvriViaInfoPopup)GetUI(Kind.PopUpInfo);
        if (popup != null)
        {
            popup.Hide();
        }
    }
    #endregion

    #region Loading Indicator
    public void ShowLoadingIndicator()
    {
        // Suppressed in the Loading scene, whose name Init stores in _levelName.
        if (!_levelName.Equals("Loading"))
            Show(Kind.Common_LoadingIndicator);
    }

    public void HideLoadingIndicator()
    {
        Hide(Kind.Common_LoadingIndicator);
    }
    #endregion

    #region Common_Push
    public void ShowPushNotification(string message)
    {
        // Common_Push is the persistent kind, so the same instance is reused across scenes once
        // MakeUIPersistent and Init have carried it over.
        var push = this.Show<EvriViaUIPushNotification>(Kind.Common_Push);
        push.Set(message);
    }
    #endregion

    #region Quit Game
    private void _QuitGame()
    {
        // Used by the yes button of both quit prompts in Update.
        Application.Quit();
    }
    #endregion
}
