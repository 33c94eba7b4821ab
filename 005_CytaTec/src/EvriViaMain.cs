/*
 * Boots the title scene and routes the player into the game. Awake initializes services and the
 * title music and shows the login UI when Global.LoginCheck is false or Global.RisemaraCheck is
 * set; otherwise it calls LoadingEnd at once. Start, on that same path, waits briefly and then
 * shows the login or runs the Risemara step. LoadingEnd picks the next scene from tutorial
 * progress or, when the scene is entered again, builds the world map here. The static handlers,
 * hooked once through Global.actionStart and the UI manager's show and hide events, start tutorial
 * scenarios the first time content or a UI opens.
 */
using System.Collections;
using UnityEngine;

public class EvriViaMain : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null whenever no EvriViaMain is alive.
    /// </summary>
    private static EvriViaMain _instance;

    public static EvriViaMain instance
    {
        get { return _instance; }
    }
    
    /// <summary>
    /// Filled only on the re-entry path of LoadingEnd, from the instantiated map's WorldMap child;
    /// it stays null on the first-entry path or when the prefab, child or component is missing.
    /// </summary>
    public EvriViaWorldMapController worldMapController;

    public void Awake()
    {
        _instance = this;
        
		// LoginCheck stays false until LoadingEnd sets it, and _GoSceneDelayed sets RisemaraCheck
		// before the tutorial battle, so either case rebuilds the same setup as a fresh launch;
		// LoadingEnd clears RisemaraCheck again.
		if (Global.LoginCheck == false || Global.RisemaraCheck)
        {
			Loom.Initialize();
			EvriViaUIManager.Inst.Init();
            LocalizationManager.Init(false);		
			
            // Settings are loaded before the sound block below, which reads bgmOn, bgmVolume,
            // sfxOn and sfxVolume from them.
            EvriViaUserSettings.Load();
            EvriViaAppTracker.Init();
            
            //=== Login
            EvriViaLoginManager.Init();

            //=== IAP
            EvriViaIAPHelper.Init();

            //=== Network
            NetworkManager.Init();

            DataManager DM = DataManager.instance;
            
            //=== Initial Sound
            {
                // A Title connection is built from Resources only when the sound manager has none
                // yet, so entering this scene again reuses the existing one; if the clip is
                // missing nothing is registered.
                if (SoundManager.GetSoundConnectionForThisLevel("Title") == null)
                {
                    var clip = Resources.Load<AudioClip>("Sound/BGM/Title");

                    if (clip != null)
                    {
                        var soundConnect = SoundManager.CreateSoundConnection("Title", clip);
                        SoundManager.ReplaceSoundConnection(soundConnect);
                    }
                }

                // Music is scaled by 0.538 and effects by 1, and a switched-off channel gets
                // volume 0; e.g. bgmVolume 0.5 with bgmOn gives a music volume of 0.269.
                SoundManager.SetVolumeMusic(EvriViaUserSettings.bgmOn ? EvriViaUserSettings.bgmVolume * 0.538f : 0f);
                SoundManager.SetVolumeSFX(EvriViaUserSettings.sfxOn ? EvriViaUserSettings.sfxVolume * 1f : 0f);
			}

            // The Login UI is created here so that Start, _ShowLogin and _Risemara can fetch it
            // with GetUI later.
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Login);
        }
		else
		{
			// On a later visit all the setup above is skipped and LoadingEnd runs straight from
			// Awake, before Start.
			LoadingEnd();
		}
    }
    
    void OnDestroy()
    {
        _instance = null;
    }

    /// <summary>
    /// Runs after Awake, so the Login UI already exists; when Awake took the LoadingEnd path the
    /// condition is false and this coroutine ends without doing anything.
    /// </summary>
    public IEnumerator Start()
    {
		if (Global.LoginCheck == false || Global.RisemaraCheck)
		{
	        //=== RENRELIA
	        EvriViaLoginManager.InitRENRELIA();
			
			SoundConnection currentConnect = SoundManager.GetCurrentSoundConnection();

            // Title is restarted only when there is no current connection or it belongs to another
            // level, so a Title track already playing continues without a restart.
            if (currentConnect == null || currentConnect.level.Equals("Title") == false)
			{
				SoundManager.PlayConnection("Title", false, 0);	
			}
            
            yield return new WaitForSeconds(0.333f);
			
			// Risemara(리저렉션 리부트)용 처리
			if (Global.RisemaraCheck)
			{
				// When this scene runs again after the tutorial battle, RisemaraCheck is set and
				// LoginCheck is already true, so this ends in the login UI's Risemara call.
				_Risemara();
			}
			else
			{
                // Login 관련 에셋 번들 로딩 처리
                EvriViaResourceManager.LoadAssetBundleAsync("Gameplay/Localization", null, (bool ab) =>
                {
                    // Runs in the asset-bundle callback, so the localization asset loads only
                    // after the Gameplay/Localization bundle has finished; the bool argument is
                    // not read and the login is shown either way.
                    LocalizationManager.LoadLocalizationAsset();

                    _ShowLogin();
                });
			}
		}
    }
    
    /// <summary>
    /// Fetches the Login UI created in Awake, hides its loading state and shows the login form;
    /// nothing happens if the UI is absent.
    /// </summary>
    private void _ShowLogin()
    {
        var ui = EvriViaUIManager.Inst.GetUI<EvriViaLoginUI>(EvriViaUIManager.Kind.Login);
        if (ui != null)
        {
            ui.HideLoading();
            ui.ShowLogin(true);
        }
    }
    
    /// <summary>
    /// With LoginCheck still false the normal login is shown; otherwise the login UI's own Risemara
    /// step takes over.
    /// </summary>
    private void _Risemara()
    {
        if (Global.LoginCheck == false)
        {
            _ShowLogin();
		}
		else
		{
            var ui = EvriViaUIManager.Inst.GetUI<EvriViaLoginUI>(EvriViaUIManager.Kind.Login);
            if (ui != null)
                ui.Risemara();
		}
    }
    

    /// <summary>
    /// Called from Awake on re-entry and public for other callers: it resets sound settings, hooks
    /// the tutorial handlers once, then either routes a first entry into the tutorial battle, World
    /// or Town, or rebuilds the world map in this scene; app tracking starts in both cases.
    /// </summary>
    public void LoadingEnd()
    {
        // Crossfade and level-load settings are reset on every call, before any scene change
        // below.
        SoundManager.SetCrossDuration(3f);
        SoundManager.SetIgnoreLevelLoad(false);

        // Global.actionStart doubles as a once-only guard: the handlers are attached only while it
        // is null, so later calls do not add the onShow and onHide handlers twice. They are
        // static, so they stay valid after this object is destroyed.
        if (Global.actionStart == null)
        {
            Global.actionStart = _OnPreOpenNewContents;

            EvriViaUIManager.onShow += _OnOpenNewContentsUI;
            EvriViaUIManager.onHide += _OnHideUI;
        }
		
        // First-entry path: the flags are switched before routing, so the next load of this scene
        // goes through the re-entry branch.
        if (Global.LoginCheck == false || Global.RisemaraCheck)
        {
			Global.LoginCheck = true;
			Global.RisemaraCheck = false;
            
			// Players who have not finished the gacha are sent to the tutorial battle with auto
			// skill and double speed switched off.
			if (DataManager.instance.UdUserInfo.IsCompletedGacha() == false)
			{
                EvriViaUserSettings.skillAuto = false;
                EvriViaUserSettings.speed2x = false;
				_GoScene("TutorialBattle");
			}
            else
            {
                // statusTutorial limits saved settings: step 17 or lower turns auto skill off and
                // 15 or lower also turns double speed off; e.g. step 16 disables only auto skill
                // and keeps speed2x as saved.
                int step = DataManager.instance.UdUserInfo.statusTutorial;
                
                if (step <= 17)
                {
                    EvriViaUserSettings.skillAuto = false;
                }
                
                if (step <= 15)
                {
                    EvriViaUserSettings.speed2x = false;
                }
                
                // && binds tighter than ||, so this reads as step 13 to 18, or Quest1_6 done while
                // TownEquip is not; e.g. step 20 with Quest1_6 done and TownEquip pending goes to
                // the world map, while step 12 with both done goes to Town.
                if (step == 14 ||
                    step == 13 ||
                    step == 15 ||
                    step == 16 ||
                    step == 17 ||
                    step == 18 ||
                    DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Quest1_6) &&
                        DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.TownEquip) == false)
				{
					GoWorld();
				}
				else
				{
					GoTown();
				}                
            }
        }
        else//로그인 후 다시 처음부터 시작
        {
			// Re-entry path: the login UI is hidden and the world map is built inside this scene
			// instead of loading another one.
			EvriViaUIManager.Inst.Hide(EvriViaUIManager.Kind.Login);

            // 월드맵 (Init에서 위치를 맞춰주나, Tween으로 움직이기 때문에 먼저 객체 생성)
            GameObject worldMap = EvriViaResourceManager.Load("LevelScene/World_Map:WorldObj") as GameObject;
            if (worldMap != null)
            {
                // The loaded prefab reference is replaced by its instance; the controller is
                // looked up on the child named WorldMap and initialized at once, and any missing
                // piece leaves worldMapController unset.
                worldMap = Instantiate(worldMap);

                var map = worldMap.transform.FindChild("WorldMap");
                if (map != null)
                {
                    worldMapController = map.GetComponent<EvriViaWorldMapController>();

                    if (worldMapController != null)
                    {
                        worldMapController.Init();
                    }
                }
            }

			// Coming from Town, a full white fade is shown at alpha 1 and then hidden after a 0.5
			// second delay, so the map appears out of white.
			if (Global.prevSceneName.Equals("Town"))
			{
                var ui = (EvriViaUIFade)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_Fade, true);
                ui.color = Color.white;
                ui.alpha = 1f;
                ui.delay = 0.5f;
                ui.Hide();
            }
        }

        EvriViaAppTracker.StartTracking();
    }

    public void GoTown()
    {
        _GoScene("Town");
    }

    /// <summary>
    /// Loads the scene named Main; Town and Main go through the same fade and delayed switch.
    /// </summary>
    public void GoWorld()
    {
        _GoScene("Main");
    }

    /// <summary>
    /// A loading indicator covers the asynchronous load of the fade UI; once that is ready the
    /// indicator is hidden, the fade set to white and the switch started as a coroutine on this
    /// object, so destroying this object before then stops it.
    /// </summary>
    private void _GoScene(string sceneName)
    {
        EvriViaUIManager.Inst.ShowLoadingIndicator();

        EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Common_Fade, ui =>
        {
            EvriViaUIManager.Inst.HideLoadingIndicator();

            var fade = (EvriViaUIFade)ui;
            fade.color = Color.white;
			
            StartCoroutine(_GoSceneDelayed(sceneName));
        });
    }

    private IEnumerator _GoSceneDelayed(string sceneName)
    {
        var fade = EvriViaUIManager.Inst.GetUI<EvriViaUIFade>(EvriViaUIManager.Kind.Common_Fade);
        // Delay is zeroed so the wait below equals the fade duration alone; e.g. a 0.5 second
        // duration waits 0.5 seconds, letting the screen reach white before the scene changes.
        fade.delay = 0;
        fade.Show();

        yield return new WaitForSeconds(fade.delay + fade.duration);

        if (sceneName.Equals("TutorialBattle"))
        {
            // Set before leaving so that, when this scene runs again, Awake and Start take the
            // first-entry path and end in _Risemara.
            Global.RisemaraCheck = true;

            GlobalFunc.GoTutorialBattle();
        }
        else
        {
            // The scene name is passed twice, and Quest mode is used for both Town and Main.
            SceneManager.NextScene(sceneName, sceneName, null, null, GameMode.Quest);
        }
    }
    
    /// <summary>
    /// Installed as Global.actionStart; maps newly opened content to an opening scenario and ends
    /// by calling Global.actionEnd, so the caller's flow continues after the scenario ends, at once
    /// if the script fails to load, or right away when the content has no script.
    /// </summary>
    private static void _OnPreOpenNewContents(OpenContents content)
    {
        string scriptName = null;
            
        switch (content)
        {
            case OpenContents.Chatting:
                scriptName = "tutorial_23_chat";
                break;;
            case OpenContents.SpDungeon:
                scriptName = "tutorial_31_special";
                break;;
            case OpenContents.Dimension:
                scriptName = "tutorial_32_dimension";
                break;;
            case OpenContents.Intrusion:
                scriptName = "tutorial_33_(1)";
                break;;
            case OpenContents.BossDungeon:
                scriptName = "tutorial_35_BD";
                break;;
            case OpenContents.Raid:
                scriptName = "tutorial_36_Raid";
                break;

            default:
                break;;
        }
            
        if (string.IsNullOrEmpty(scriptName) == false)
        {
            // dele OnComplete 대신, onClickEnd2 사용(오프닝 화면 열기전에 완료 처리가 일어날 수 있음)
            EvriViaScenarioUI.Show(scriptName, load =>
            {
                // A failed load also calls actionEnd, so content whose script does not load still
                // continues.
                if (load == false)
                {
                    if (Global.actionEnd != null)
                        Global.actionEnd();
                }
            }, end =>
            {
                if (Global.actionEnd != null)
                    Global.actionEnd();
            });
        }
        else
        {
            if (Global.actionEnd != null)
                Global.actionEnd();
        }
    }
    
    /// <summary>
    /// Hooked to EvriViaUIManager.onShow: when a UI whose tutorial flag is not yet completed opens,
    /// it plays that flag's scenario with the skip button disabled and, for some flags, opens a
    /// guide page when the scenario ends.
    /// </summary>
    private static void _OnOpenNewContentsUI(EvriViaUIManager.Kind kind, EvriViaUI ui)
    {
        var flags = _GetTutorialFlags(kind, ui);
        
        // None means the UI has no tutorial, and a completed flag is never replayed.
        if (flags == TutorialFlags.None || DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(flags))
        {
            return;
        }
        
        // While the main tutorial is unfinished, a running tutorial script takes priority and this
        // conditional one is not started; it can still play on a later open.
        if (DataManager.instance.UdUserInfo.IsCompletedTutorial() == false &&
            EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript)
        {
            return;
        }
        
        string scriptName = null;
            
        // Flags without a case here, such as Potion, leave scriptName null and nothing is shown;
        // Potion is played from _OnHideUI instead.
        switch (flags)
        {
            case TutorialFlags.TownClassBuild:
                scriptName = "tutorial_24_build";
                break;;
            case TutorialFlags.TownArmory:
                scriptName = "tutorial_29_bulid(2)";
                break;;
            case TutorialFlags.EquipEnchant:
                scriptName = "tutorial_21_Equip(2)";
                break;;
            case TutorialFlags.EquipTemper:
                scriptName = "tutorial_22_Equip(3)";
                break;;
            case TutorialFlags.UnitSkill:
                scriptName = "tutorial_26_skill";
                break;;
            case TutorialFlags.UnitUpgrade:
                scriptName = "tutorial_27_unit(2)";
                break;;
            case TutorialFlags.EquipMake:
                scriptName = "tutorial_28_Equip(4)";
                break;;
            case TutorialFlags.TownMaterial:
                scriptName = "tutorial_30_guide";
                break;;
            case TutorialFlags.Chat:
                scriptName = "tutorial_23_chat2";
                break;;
            case TutorialFlags.SPDungeon:
                scriptName = "tutorial_31_special2";
                break;;
            case TutorialFlags.Dimension:
                scriptName = "tutorial_32_dimension2";
                break;;
            case TutorialFlags.Intrusion2:
                scriptName = "tutorial_34_intrusion2";
                break;;
            case TutorialFlags.BossDungeon:
                scriptName = "tutorial_35_BD2";
                break;;
            case TutorialFlags.Raid:
                scriptName = "tutorial_36_Raid2";
                break;
        }
            
        if (string.IsNullOrEmpty(scriptName) == false)
        {
            EvriViaScenarioUI.Show(scriptName, load =>
            {
                EvriViaScenarioUI.current.disablesSkipButton = true;
            }, end =>
            {
                // When the scenario ends, a guide page opens in the RENRELIA web view with a
                // localized title, only for flags given a url below; the others end without one.
                string url = null;

                switch (flags)
                {
                    case TutorialFlags.EquipEnchant:
                        break;;
                    case TutorialFlags.EquipTemper:
                        url = "http://game.guide.example/info/detail?docid=10069293";
                        break;;
                    case TutorialFlags.TownClassBuild:
                        break;;
                    case TutorialFlags.UnitEnchant:
                        url = "http://game.guide.example/info/detail?docid=10069288";
                        break;;
                    case TutorialFlags.UnitSkill:
                        url = "http://game.guide.example/info/detail?docid=10086237";
                        break;
                    case TutorialFlags.UnitUpgrade:
                        url = "http://game.guide.example/info/detail?docid=10069291";
                        break;
                    case TutorialFlags.EquipMake:
                        url = "http://game.guide.example/info/detail?docid=10069292";
                        break;
                    case TutorialFlags.TownArmory:
                        break;
                    case TutorialFlags.TownMaterial:
                        break;
                    case TutorialFlags.SPDungeon:
                        url = "http://game.guide.example/info/detail?docid=10067788&page=2"; // dungeon
                        break;
                    case TutorialFlags.Dimension:
                        url = "http://game.guide.example/info/detail?docid=10067781&page=2"; // dungeon
                        break;
                    case TutorialFlags.Intrusion1:
                    case TutorialFlags.Intrusion2:
                        break;
                    case TutorialFlags.BossDungeon:
                        url = "http://game.guide.example/info/detail?docid=10067782&page=2"; // boss dungeon
                        break;
                    case TutorialFlags.Raid:
                        break;
                    case TutorialFlags.Chat:
                        break;
                    case TutorialFlags.Potion:
                        break;
                    case TutorialFlags.EXPBooster:
                        break;
                }
                
                if (string.IsNullOrEmpty(url) == false)
                {
					GlobalFunc.ShowRENRELIAWebView(url, LocalizationManager.GT_Etc("menu_notification_webview"));
                }
            });
        }
    }
    
    /// <summary>
    /// Hooked to EvriViaUIManager.onHide with the same two guards as the show handler; only Potion
    /// has a script, so the potion tutorial plays when the shop closes, and its end callback does
    /// nothing.
    /// </summary>
    private static void _OnHideUI(EvriViaUIManager.Kind kind, EvriViaUI ui)
    {
        var flags = _GetTutorialFlags(kind, ui);
        
        if (flags == TutorialFlags.None || DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(flags))
        {
            return;
        }
        
        if (DataManager.instance.UdUserInfo.IsCompletedTutorial() == false &&
            EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.isTutorialScript)
        {
            return;
        }
        
        string scriptName = null;
            
        switch (flags)
        {
            case TutorialFlags.Potion:
                scriptName = "tutorial_37_potion";
                break;
        }
            
        if (string.IsNullOrEmpty(scriptName) == false)
        {
            EvriViaScenarioUI.Show(scriptName, load =>
            {
                EvriViaScenarioUI.current.disablesSkipButton = true;
            }, end =>
            {
                
            });
        }
    }
    
    /// <summary>
    /// Maps a shown or hidden UI to the tutorial flag it may trigger, or None. Most kinds map
    /// directly; Shop and Kind.None depend on live state, so the same UI can give different flags
    /// over time.
    /// </summary>
    private static TutorialFlags _GetTutorialFlags(EvriViaUIManager.Kind kind, EvriViaUI ui)
    {
        switch (kind)
        {
            case EvriViaUIManager.Kind.Obj_ItemUpgradeSelect:
                return TutorialFlags.EquipEnchant;
            case EvriViaUIManager.Kind.Obj_ItemRefinement:
                return TutorialFlags.EquipTemper;
            case EvriViaUIManager.Kind.HeroSkill:
                return TutorialFlags.UnitSkill;
            case EvriViaUIManager.Kind.HeroUpgrade: // 모든 캐릭터 승급이 가능한 상태 ==> 모든 캐릭터 승급 (이슈성)
                return TutorialFlags.UnitUpgrade;
            case EvriViaUIManager.Kind.Obj_CraftItem:
                return TutorialFlags.EquipMake;
            case EvriViaUIManager.Kind.ToolTip_Material:
                return TutorialFlags.TownMaterial;
            case EvriViaUIManager.Kind.Shop:
            {
                EvriViaShop shop = (EvriViaShop)ui;
                // Potion is returned only when all of these hold: Item or Hero tab open, Potion
                // not yet completed, unitGambleCount at least 2, the active scene name contains
                // Town and the Post UI is not showing; any failure falls through to None.
                if (shop.currentTab == EvriViaShop.TabType.Item ||
                    shop.currentTab == EvriViaShop.TabType.Hero)
                {
                    if (DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Potion) == false &&
                        DataManager.instance.UdUserInfo.unitGambleCount >= 2)
                    {
						UnityEngine.SceneManagement.Scene curScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
						
                        if (curScene.name.Contains("Town") == true && EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.Post) == false)
                        {
                            return TutorialFlags.Potion;
                        }
                    }
                }
            }
            break;
            case EvriViaUIManager.Kind.Chat:
                return TutorialFlags.Chat;
            case EvriViaUIManager.Kind.Raid:
                return TutorialFlags.Raid;
            case EvriViaUIManager.Kind.SpecialStage_BossDungeon:
                return TutorialFlags.BossDungeon;
            case EvriViaUIManager.Kind.Dimension:
                return TutorialFlags.Dimension;
            case EvriViaUIManager.Kind.SPDungeon:
                return TutorialFlags.SPDungeon;
            
            //전투 셋팅화면 후 다음 순서로 넘어가지 않는 부분 처리
            case EvriViaUIManager.Kind.None:
                // UIs opened without a kind are told apart by their exact runtime type;
                // Type.Equals does not match a subclass.
                System.Type type = ui.GetType();
                if (type.Equals(typeof(EvriViaBuildShop)))
                {
                    var user = DataManager.instance.UdUserInfo;

                    // Class build is checked before armory, so when both are unlocked and pending,
                    // TownClassBuild is returned first and TownArmory only on a later open after
                    // that flag is completed.
                    if (user.IsCompletedConditionalTutorial(TutorialFlags.TownClassBuild) == false)
                    {
                        var info = DataManager.instance.GdTownStructureLimitInfo[1080010];

                        // A structure qualifies once userRank reaches its playerLimitRank; e.g. a
                        // limit of 5 accepts rank 5 and rejects rank 4.
                        if (user.userRank >= info.playerLimitRank)
                        {
                            return TutorialFlags.TownClassBuild;
                        }
                    }

                    if (user.IsCompletedConditionalTutorial(TutorialFlags.TownArmory) == false)
                    {
                        var infoArmory = DataManager.instance.GdTownStructureLimitInfo[1070010];

                        if (user.userRank >= infoArmory.playerLimitRank)
                        {
                            return TutorialFlags.TownArmory;
                        }
                    }
                }
                else if (type.Equals(typeof(EvriViaSubStageInfo_StageInfo)))
                {
                    // Intrusion2 needs the Intrusion game mode, a user rank at or above entry 2's
                    // limitedRank, and an intrusion record whose sNo is set and equals the user's
                    // own.
                    if (Global.gameMode == GameMode.Intrusion)
                    {
                        var info = DataManager.instance.GdDungeonLimitedRankInfo[2];//침공
                        if (info.limitedRank <= DataManager.instance.UdUserInfo.userRank)
                        {
                            var intrusion = DataManager.instance.UdIntrusionInfo;
                            if (string.IsNullOrEmpty(intrusion.sNo) == false &&
                                intrusion.sNo.Equals(DataManager.instance.UdUserInfo.sNo) &&
                                DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.Intrusion2) == false)
                            {
                                return TutorialFlags.Intrusion2;
                            }
                        }
                    }
                }
                break;
        }
        return TutorialFlags.None;
    }
}
