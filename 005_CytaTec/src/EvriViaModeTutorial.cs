/*
 * Runs the tutorial battle mode as a chain of scripted scenes and keeps the player's server-side
 * tutorial status in step with it. Init sets up the camera and battle UI, then _StartTutorial uses
 * the stored status to pick the battle scenario, the narration scenario or the gacha step. The
 * scenario UI's skip and end callbacks raise a target status, and _ChangeStatusTutorial walks the
 * server status up to that target one request at a time, guarded by a single in-flight flag that
 * _TutorialGacha2 waits on. The public _S coroutines are the staged scenes and share the camera,
 * tweens, spawned effects and both parties. Each hands control back through helper.NextScript,
 * most of them only if helper.scene still holds their scene number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the scene state that the steps pass to each other: the scripted bastet actor, the teleport
/// effect and its looping audio, and the tweens a step may need to stop before it starts its own.
/// </summary>
public class EvriViaModeTutorial : EvriViaMode
{
    /// <summary>
    /// Unit 1 is the hero built by _CreateCharis, and units 2 to 4 are the colleagues built by
    /// _CreateColleague. All four come from Global.TUTORIAL_UNIT_ID, so that array needs at least
    /// four entries when this class is first used.
    /// </summary>
    public static readonly int UNIT_1_ID = Global.TUTORIAL_UNIT_ID[0];
    public static readonly int UNIT_2_ID = Global.TUTORIAL_UNIT_ID[1];
    public static readonly int UNIT_3_ID = Global.TUTORIAL_UNIT_ID[2];
    public static readonly int UNIT_4_ID = Global.TUTORIAL_UNIT_ID[3];

    /// <summary>
    /// Used twice: for the scripted actor made by _CreateBastet_1, which never joins a party, and
    /// for the enemy that fights in _S9.
    /// </summary>
    public static readonly int NPC_BASTET_ID = 990102;
    /// <summary>
    /// Enemy ids for round 1 and round 2, indexed in step with helper.ep1 and helper.ep2. A zero
    /// entry leaves that spawn point empty. _CreateMonsterRound1 reads Global.TUTORIAL_NPC_ID
    /// directly, which is the same array.
    /// </summary>
    public static readonly int[] NPC_ID = Global.TUTORIAL_NPC_ID;
    public static readonly int[] NPC_ID_2 = Global.TUTORIAL_NPC_ID_2;

    /// <summary>
    /// Found once in Init. Holds the scene objects, the waypoints and the script runner whose
    /// NextScript each step calls when it is done.
    /// </summary>
    public EvriViaModeTutorial_Helper helper;

    /// <summary>
    /// Length in seconds of most camera fades. Several steps wait FADE_TIME plus 0.5 or 2 s so the
    /// fade has finished before the script moves on.
    /// </summary>
    public const float FADE_TIME = 3f;

    /// <summary>
    /// Scripted enemy actor. _CreateBastet_1 creates it once and reuses it while it is non-null. It
    /// is set back to null whenever it is destroyed, so the next call makes a fresh one.
    /// </summary>
    public GameObject bastet;

    /// <summary>
    /// Teleport effect and looping audio for the enemy arrivals in _S4_1 and _S5. Later steps
    /// destroy or stop them if they are still set, so a skipped step does not leave them behind.
    /// </summary>
    public GameObject teleport;
    public AudioSource teleportAudio;

    /// <summary>
    /// Captured from the scenario's skip button when the battle scenario loads.
    /// </summary>
    private Vector3 _skipBtnPos;

    public override void Init()
    {
        base.Init();

        helper = FindObjectOfType<EvriViaModeTutorial_Helper>();

        // Camera event mode is turned on here and turned off again in _S4_3 and _S9.
        gameDirector.SetCameraMoveEnable(true);
        gameDirector.cameraMove.SetPlayEvent(true);

        // Auto focus stays off during the cutscenes. The battle steps switch it on around
        // BattleStart, and _S5 and _S10_1 switch it off again.
        gameDirector.autoFocusBattle = false;
        gameDirector.SetCameraRotation(0f, 0f);
        gameDirector.SetCameraPosition(Vector3.zero);
        gameDirector.SetCameraDistance(0f);
        gameDirector.SetCameraFOV(18f);

        // Three rounds: the first enemy wave in _S4_3, the second wave in _S6_2 and the bastet
        // fight in _S9. currentRound is incremented before each of the later two.
        gamePlayManager.totalRound = 3;

        // Auto, speed and pause controls are hidden for the whole mode. The battle steps also
        // disable the pause button each time the UI is shown.
        gameBattleUIManager.showsAutoAttackToggle = false;
        gameBattleUIManager.showsAutoToggle = false;
        gameBattleUIManager.showsSpeed2xToggle = false;
        gameBattleUIManager.showsPauseButton = false;

        _StartTutorial();
    }

    #region Tutorial Status
    /// <summary>
    /// Target tutorial status the client wants the server to reach. _ChangeStatusTutorial compares
    /// it with the stored status after every successful response.
    /// </summary>
    private int _currentStatus;
    /// <summary>
    /// True while a status request is in flight. It is set before sending and cleared only by a
    /// successful response, so at most one request runs at a time.
    /// </summary>
    private bool _changeStatusTutorial;
    /// <summary>
    /// Resumes at the stage matching the stored status. Below 9 plays the battle scenario, 9 goes
    /// to narration, 10 goes to the gacha step, and 11 or more falls through to the battle scenario
    /// again. For example, a stored 6 starts _TutorialBattle, and _OnTutorialBattlePlay then jumps
    /// to tag 6.
    /// </summary>
    private void _StartTutorial()
    {
        int status = DataManager.instance.UdUserInfo.statusTutorial;

        // Seeds the target with the stored value, so _ChangeStatusTutorial sends nothing until a
        // skip point or the scenario end raises it.
        _currentStatus = status;

        if (status < 9)
        {
            StartCoroutine(_TutorialBattle());
        }
        else if (status < 10)
        {
            StartCoroutine(_TutorialNarration());
        }
        else if (status < 11)
        {
            StartCoroutine(_TutorialGacha2());
        }
        else
        {
            StartCoroutine(_TutorialBattle());
        }
    }

    #region Scenario Tutorial

    /// <summary>
    /// Loads battle music and sound effects, then shows the scenario. The load callback wires up
    /// the skip and play handlers. The end callback hides the closing scenes, raises the target to
    /// 9 and starts narration.
    /// </summary>
    private IEnumerator _TutorialBattle()
    {
        GlobalFunc.SetBGMBattleResources();
        GlobalFunc.InitSFXsInAssetBundle("Sound/Battle");

        yield return null;
        EvriViaScenarioUI.Show("Tutorial_3_Battle",
            delegate(bool load)
            {
                // Skip button text key; the narration scenario uses the same key.
                EvriViaScenarioUI.current.skipMsgKey = "353";
                EvriViaScenarioUI.current.enablesSkipButtonOnHideScript = true;
                _skipBtnPos = EvriViaScenarioUI.current.skipButton.transform.localPosition;
                // Each skip point reports its tag as the new target status, so the server status
                // follows the player through the scenario.
                EvriViaScenarioUI.current.SetScenarioSkipPointHandler(_OnTutorialBattleSkip);
                EvriViaScenarioUI.current.SetScenarioPlayHandler(_OnTutorialBattlePlay);

            },
            delegate(bool endScript)
            {
                // Hides the three closing scene objects whatever step the scenario ended on, and
                // stops the helper's coroutine before the narration scenario starts.
                helper.scene11.gameObject.SetActive(false);
                helper.scene12.gameObject.SetActive(false);
                helper.scene13.gameObject.SetActive(false);
                helper.EndCoroutine();

                // Status 9 is the value _StartTutorial maps to narration, so a restart after this
                // point resumes there.
                _SetCurrentStatus(9);
                StartCoroutine(_TutorialNarration());
            }
            );
    }
    /// <summary>
    /// Called when the scenario starts playing. A saved status from 2 to 8 jumps straight to that
    /// tag, so a saved 4 resumes at tag 4. Any other value plays from the start.
    /// </summary>
    private void _OnTutorialBattlePlay()
    {
        int status = _currentStatus;
        if (status > 1 && status < 9)
            EvriViaScenarioUI.current.Skip(status, true);
    }
    /// <summary>
    /// tag is the scenario's skip point id and is used unchanged as the new target status.
    /// </summary>
    private void _OnTutorialBattleSkip(int tag)
    {
        Debug.Log("skipped to tag " + tag);

        _SetCurrentStatus(tag);
    }

    /// <summary>
    /// Sets the target and starts the request chain. Calling it while a request is in flight only
    /// moves the target, and the pending response's call into _ChangeStatusTutorial picks up the
    /// new value.
    /// </summary>
    private void _SetCurrentStatus(int newStatus)
    {
        _currentStatus = newStatus;
        _ChangeStatusTutorial();
    }
    /// <summary>
    /// Steps the server status towards _currentStatus one request at a time. Status 2, 4 and 6 each
    /// call a setup API whose response writes 3, 5 or 7. Any other status calls
    /// ChangeStatusTutorial and takes the status the server returns. Each successful response
    /// clears the flag and calls back in here. Example: stored 2 with target 5 sends
    /// CreateDefaultUnit, then ChangeStatusTutorial from 3, then InitTownStructure once the status
    /// is 4, and stops at 5.
    /// </summary>
    private void _ChangeStatusTutorial()
    {
        UdUser user = DataManager.instance.UdUserInfo;

        // An empty sNo, or a stored status already at or above the target, ends the chain here.
        if (string.IsNullOrEmpty(user.sNo) || user.statusTutorial >= _currentStatus)
            return;

        // A call that arrives while a request is in flight does nothing; the response's own call
        // continues the chain.
        if (!_changeStatusTutorial)
        {
            _changeStatusTutorial = true;
            if (user.statusTutorial == 2)
            {
                NetworkManager.CreateDefaultUnit(user.sNo, _CreateDefaultUnitResponse);
            }
            else if (user.statusTutorial == 4)
            {
                NetworkManager.InitTownStructure(user.sNo, _InitTownStructureResponse);
            }
            else if (user.statusTutorial == 6)
            {
                NetworkManager.CreateDefaultGold(user.sNo, _CreateDefaultGoldResponse);
            }
            else
            {
                NetworkManager.ChangeStatusTutorial(user.sNo, user.statusTutorial, _ChangeStatusTutorialResponse);
            }
        }
    }
    /// <summary>
    /// On code "0", stores the status the server returned and continues the chain. Any other code
    /// goes to NetworkManager.APIError.
    /// </summary>
    private void _ChangeStatusTutorialResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.ChangeStatusTutorialResult ret = res.GetData<NetworkManager.ChangeStatusTutorialResult>();

        if (ret.Code.Equals("0"))
        {
            DataManager.instance.UdUserInfo.statusTutorial = ret.statusTutorial;
            _changeStatusTutorial = false;
            _ChangeStatusTutorial();
        }
        else
        {
            NetworkManager.APIError(ret.Code);
        }
    }

    /// <summary>
    /// Success moves the status to 3. It also installs the leader unit, the delegate unit and the
    /// unit list returned with the default unit.
    /// </summary>
    private void _CreateDefaultUnitResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.CreateDefaultUnitResult ret = res.GetData<NetworkManager.CreateDefaultUnitResult>();

        if (ret.Code.Equals("0"))
        {
            DataManager.instance.UdUserInfo.statusTutorial = 3;
            DataManager.instance.UdUserInfo.userLeaderUnit = ret.userLeaderUnit;
            DataManager.instance.UdUserInfo.userDelegateUnit = ret.userDelegateUnit;

            DataManager.instance.InitUdUnitInfo(ret.UdUnit);

            _changeStatusTutorial = false;
            _ChangeStatusTutorial();
        }
        else
        {
            NetworkManager.APIError(ret.Code);
        }
    }
    /// <summary>
    /// Success moves the status to 5; nothing else from the result is stored.
    /// </summary>
    private void _InitTownStructureResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.InitTownStructureResult ret = res.GetData<NetworkManager.InitTownStructureResult>();

        if (ret.Code.Equals("0"))
        {
            DataManager.instance.UdUserInfo.statusTutorial = 5;

            _changeStatusTutorial = false;
            _ChangeStatusTutorial();
        }
        else
        {
            NetworkManager.APIError(ret.Code);
        }
    }
    /// <summary>
    /// Success moves the status to 7 and replaces the user's gold with the remaining amount the
    /// server reports.
    /// </summary>
    private void _CreateDefaultGoldResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
    {
        NetworkManager.CreateDefaultGoldResult ret = res.GetData<NetworkManager.CreateDefaultGoldResult>();

        if (ret.Code.Equals("0"))
        {
            DataManager.instance.UdUserInfo.statusTutorial = 7;
            DataManager.instance.UdUserInfo.userGold = ret.remainUserGold;

            _changeStatusTutorial = false;
            _ChangeStatusTutorial();
        }
        else
        {
            NetworkManager.APIError(ret.Code);
        }
    }
    #endregion

    /// <summary>
    /// Half a second after the battle scenario ends, shows the narration scenario with both
    /// handlers cleared, so its skip points no longer change the target status. Its end raises the
    /// target to 10 and starts the gacha step.
    /// </summary>
    private IEnumerator _TutorialNarration()
    {
        yield return new WaitForSeconds(0.5f);
        EvriViaScenarioUI.Show("Tutorial_4_Narration",
            load =>
            {
                // load is checked before touching EvriViaScenarioUI.current; the connection sound
                // plays either way.
                if (load)
                {
                    EvriViaScenarioUI.current.skipMsgKey = "353";
                    EvriViaScenarioUI.current.SetScenarioSkipPointHandler(null);
                    EvriViaScenarioUI.current.SetScenarioPlayHandler(null);
                }
                SoundManager.PlayConnection("Tutorial_1");
            },
            delegate(bool endScript)
            {
                EvriViaScenarioUI sui = EvriViaUIManager.Inst.GetUI<EvriViaScenarioUI>(EvriViaUIManager.Kind.Scenario);

                helper.EndCoroutine();
                // Status 10 is the value _StartTutorial maps to _TutorialGacha2.
                _SetCurrentStatus(10);

                StartCoroutine(_TutorialGacha2());
            }
            );
    }


    /// <summary>
    /// Enables the main camera with a culling mask of 0, so it renders no layers. Then it waits
    /// under a loading indicator until no status request is in flight. Users who have not finished
    /// the gacha get the EvriViaTutorialGacha component on the helper object. Everyone else goes to
    /// the Main scene in Quest mode through the Loading scene.
    /// </summary>
    private IEnumerator _TutorialGacha2()
    {
        GlobalFunc.GetInstance().CameraFadeInit(0f);
        gameDirector.mainCamera.enabled = true;
        gameDirector.mainCamera.cullingMask = 0;

        EvriViaUIManager.Inst.ShowLoadingIndicator();
        // Polls once per frame. The chain started by _SetCurrentStatus(10) clears this flag after
        // its last successful response.
        while (_changeStatusTutorial)
        {
            yield return null;
        }

        EvriViaUIManager.Inst.HideLoadingIndicator();

        UdUser user = DataManager.instance.UdUserInfo;
        if (!user.IsCompletedGacha())
        {
            helper.gameObject.AddComponent<EvriViaTutorialGacha>();

            SoundManager.StopMusic();
        }
        else
        {
            SceneManager.NextScene("Main", "Loading", null, null, GameMode.Quest);
        }
    }
    #endregion

    /// <summary>
    /// Attaches the main camera to the ani1 animation at half speed, fades in and grows the sphere
    /// particles over 5.5 s. After 5 s it fades out while the shake grows, then calls NextScript.
    /// </summary>
    public IEnumerator _S1()
    {
        yield return new WaitForSeconds(0.5f);
        helper.ani1.SetActive(true);
        Animation anim = helper.ani1.GetComponent<Animation>();
        // Clip "01" runs at half speed, so it takes twice its authored length.
        anim["01"].speed = 0.5f;
        Transform tf = helper.ani1.transform;

        // Parenting with zeroed local position, rotation and scale makes the camera follow the
        // animated object exactly. Later steps do the same for ani2 to ani4, then reparent to
        // cameraMove.center.
        gameDirector.mainCamera.transform.parent = tf;
        gameDirector.mainCamera.transform.localPosition = Vector3.zero;
        gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        gameDirector.mainCamera.transform.localScale = Vector3.one;

        yield return null;

        EvriViaScenarioUI.current.skipButton.gameObject.SetActive(true);

        SoundManager.PlayConnection("BattleRaid", false, 0);

        GlobalFunc.GetInstance().CameraFadeIn(FADE_TIME, 0f, null);

        helper.sphereParticleSize = 0f;
        // Stored so _S3 can remove it before starting its own tween on the same property.
        // Otherwise two tweens would drive SphereParticleSize at once.
        _sphereSizeTween = Go.to(helper, 5.5f, new GoTweenConfig().floatProp("SphereParticleSize", 0.75f));

        // Together the two waits give 3 s of fade-in plus a 2 s hold before the fade-out starts.
        yield return new WaitForSeconds(FADE_TIME);

        yield return new WaitForSeconds(2f);

        GlobalFunc.GetInstance().CameraFadeOut(FADE_TIME, 0f, null);

        // Shakes in 0.25 s steps while the 3 s fade-out runs. time goes 0.25, 0.5 … 3.0, giving 12
        // calls whose second argument grows as 0.1 × time, from 0.025 to 0.3. _SetCameraRound1
        // calls StopShaking later.
        float time = 0f;
        while (time < FADE_TIME)
        {
            time += 0.25f;
            gameDirector.Shake(9999f, 0.1f * time);
            yield return new WaitForSeconds(0.25f);
        }

        helper.NextScript();
    }
    /// <summary>
    /// Tweens kept so a later step can remove them before starting a replacement, or during
    /// cleanup. They are the sphere size (_S1, _S3), the camera FOV (_S4_1, _S4_2), the teleport
    /// volume (_S4_1, _S5) and the camera glide of _S4_2.
    /// </summary>
    private AbstractGoTween _sphereSizeTween;
    private AbstractGoTween _camRound1FOVTween;
    private AbstractGoTween _teleportAudioTween;
    private AbstractGoTween _camRound1StartTween;
    /// <summary>
    /// Latest explosion instance. It is also scheduled for a timed Destroy; _S3 and _S4_3 destroy
    /// it early or drop the reference.
    /// </summary>
    private GameObject _explosion;
    /// <summary>
    /// Battle-scene lightmaps, saved by _S2_1 before the town scene loads and put back by _S3.
    /// </summary>
    private LightmapData[] prevLightmap;
    /// <summary>
    /// Bastet's walk and turn tweens from _S4_3. Each removes itself on completion, and
    /// _DestroyBastet or _S8_1 removes whatever is left.
    /// </summary>
    private List<AbstractGoTween> _bastetR1Tweens = new List<AbstractGoTween>();

    /// <summary>
    /// Switches to the town scene. It freezes the sphere's group-100 UI tweens at their end state,
    /// clears the battle lightmaps and loads TownTutorial additively. It then hides the battle map,
    /// sphere and camera, makes the town scene active, fades in and shakes the town camera.
    /// </summary>
    public IEnumerator _S2_1()
    {
        helper.scene = 2;

        GlobalFunc.GetInstance().CameraFadeInit(1f);

        gameDirector.mainCamera.transform.parent = gameDirector.cameraMove.center;
        gameDirector.mainCamera.transform.localPosition = Vector3.zero;
        gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        gameDirector.mainCamera.transform.localScale = Vector3.one;

        // Sample(1f, true) puts each group-100 tweener at its final value, and disabling it keeps
        // it there while the sphere is hidden.
        UITweener[] tweens = helper.sphere.transform.parent.GetComponentsInChildren<UITweener>();
        foreach (UITweener tween in tweens)
        {
            if (tween.tweenGroup == 100)
            {
                tween.Sample(1f, true);
                tween.enabled = false;
            }
        }

        // Saved before clearing so _S3 can restore them.
        prevLightmap = LightmapSettings.lightmaps;

        LightmapSettings.lightmaps = new LightmapData[0];

        // The additive load keeps the battle scene and this mode loaded. Yielding the operation
        // resumes once the load is done.
        AsyncOperation ar = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("TownTutorial", LoadSceneMode.Additive);
        yield return ar;

        ResolutionManager.Refresh();

        SoundManager.PlayConnection("Town");

        gameStageManager.mapObject.SetActive(false);
        helper.sphere.transform.parent.gameObject.SetActive(false);
        gameDirector.mainCamera.gameObject.SetActive(false);

        // The active scene decides which lighting settings apply and where new objects are
        // created. _S3 switches back to TutorialBattle.
        UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("TownTutorial"));

        GlobalFunc.GetInstance().CameraFadeIn(FADE_TIME, 0f, null);

        yield return new WaitForSeconds(1f);

        GoTweenConfig shakeConfig = new GoTweenConfig().shake(new Vector3(0.45f, 0.45f, 0f), GoShakeType.Position).setUpdateType(GoUpdateType.LateUpdate);

        // Camera.main cannot be the battle camera here, because its object was just deactivated.
        // The 1.5 s position shake runs in LateUpdate.
        Go.to(Camera.main.transform, 1.5f, shakeConfig);

        yield return new WaitForSeconds(2f);

        helper.NextScript();
    }
    /// <summary>
    /// Fades out over FADE_TIME and advances once the fade is done.
    /// </summary>
    public IEnumerator _S2_2()
    {
        GlobalFunc.GetInstance().CameraFadeOut(FADE_TIME, 0f, null);

        yield return new WaitForSeconds(FADE_TIME);

        helper.NextScript();
    }

    /// <summary>
    /// Returns to the battle scene and plays the sphere's overload. A 6 s build-up of shake and
    /// particle size ends in a white flash with the first explosion. The shot then cuts to ani3,
    /// where bastet appears, the hero is created hidden, and a second explosion plays before the
    /// voice line.
    /// </summary>
    public IEnumerator _S3()
    {
        GlobalFunc.GetInstance().CameraFadeInit(1f);

        // Switches back and unloads the town scene only while the town scene is active. Running
        // this step without _S2_1 therefore leaves the scenes and lightmaps untouched.
        if (!UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.Equals("TutorialBattle"))
        {
            UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("TutorialBattle"));
            UnityEngine.SceneManagement.SceneManager.UnloadScene("TownTutorial");
            // Restores the array saved in _S2_1.
            LightmapSettings.lightmaps = prevLightmap;
        }

        SoundManager.PlayConnection("BattleRaid", false, 0);

        // Undoes the hiding done in _S2_1.
        gameStageManager.mapObject.SetActive(true);
        helper.sphere.transform.parent.gameObject.SetActive(true);
        gameDirector.mainCamera.gameObject.SetActive(true);
        helper.ani1.SetActive(false);
        helper.ani2.SetActive(true);

        Animation anim = helper.ani2.GetComponent<Animation>();
        Transform tf = helper.ani2.transform;

        gameDirector.mainCamera.transform.parent = tf;
        gameDirector.mainCamera.transform.localPosition = Vector3.zero;
        gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        gameDirector.mainCamera.transform.localScale = Vector3.one;

        GlobalFunc.GetInstance().CameraFadeIn(FADE_TIME, 0f, null);

        gameDirector.Shake(9999f, 0.3f);

        helper.scene = 3;
        // Sphere shake starts at 0.175 and tweens to 0.325 over 6 s, alongside a size tween from
        // 0.8 to 1.1. The old size tween from _S1 is removed first, so only one tween drives that
        // property.
        helper.sphereShake = 0.175f;
        helper.sphereParticleSize = 0.8f;

        Go.to(helper, 6f, new GoTweenConfig().floatProp("SphereShake", 0.325f));

        if (_sphereSizeTween != null)
        {
            Go.removeTween(_sphereSizeTween);
            _sphereSizeTween = null;
        }

        _sphereSizeTween = Go.to(helper, 6f, new GoTweenConfig().floatProp("SphereParticleSize", 1.1f));

        // Waits out the 6 s build-up.
        yield return new WaitForSeconds(6f);

        helper.sphereParticleEnabled = false;
        gameDirector.Shake(0.25f, 0.3f);

        // The explosion copies the sphere's position, rotation and scale, and is removed after
        // 1.25 s.
        if (helper.sphereExplosion != null)
        {
            _explosion = Instantiate(helper.sphereExplosion) as GameObject;
            _explosion.transform.position = helper.sphere.transform.position;
            _explosion.transform.rotation = helper.sphere.transform.rotation;
            _explosion.transform.localScale = helper.sphere.transform.localScale;

            Destroy(_explosion, 1.25f);
        }

        // The fade colour becomes white for this flash; _S4_1 and later steps set it back to
        // black.
        GlobalFunc.GetInstance().camfade.color = Color.white;
        GlobalFunc.GetInstance().CameraFadeInit(0f);
        GlobalFunc.GetInstance().CameraFadeOut(0.5f, 0f, null);

        yield return new WaitForSeconds(1.25f);

        gameDirector.SetCameraFOV(22f);
        // Unlike _S2_1, this disables every tweener under the sphere parent, not only group 100,
        // before the sphere is moved to its new local position for the ani3 shot.
        UITweener[] tweens = helper.sphere.transform.parent.GetComponentsInChildren<UITweener>();
        foreach (UITweener tween in tweens)
        {
            tween.enabled = false;
        }
        helper.sphere.transform.parent.localPosition = new Vector3(0f, 9f, 24f);
        helper.sphereParticleEnabled = true;

        // The timed Destroy and the wait above are both 1.25 s, so the instance may or may not
        // still exist. It is destroyed here either way.
        if (_explosion != null)
        {
            Destroy(_explosion);
            _explosion = null;
        }

        yield return null;

        helper.ani2.SetActive(false);
        helper.ani3.SetActive(true);

        anim = helper.ani3.GetComponent<Animation>();
        anim["03_01"].speed = 1f;
        tf = helper.ani3.transform;

        gameDirector.mainCamera.transform.parent = tf;
        gameDirector.mainCamera.transform.localPosition = Vector3.zero;
        gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        gameDirector.mainCamera.transform.localScale = Vector3.one;

        // appearAction true plays bastet's appear clip, then loops idle. The hero is placed at
        // h1[0] and hidden below until _S4_1 shows it and walks it along h1.
        _CreateBastet_1(true);
        _CreateCharis(true);

        myParty.members[0].cachedGameObject.SetActive(false);

        yield return null;

        GlobalFunc.GetInstance().CameraFadeIn(0.75f, 0f, null);

        yield return new WaitForSeconds(0.35f);

        if (helper.sphereExplosion != null)
        {
            _explosion = Instantiate(helper.sphereExplosion) as GameObject;
            _explosion.transform.position = helper.sphere.transform.position;
            _explosion.transform.rotation = helper.sphere.transform.rotation;
            _explosion.transform.localScale = helper.sphere.transform.localScale;

            Destroy(_explosion, 2.1f);
        }

        helper.sphereParticleEnabled = false;

        yield return new WaitForSeconds(1.8f);

        GlobalFunc.PlayVoice("Voice_00031_Ignis_Battle_Attack_02");

        // Clearing the field leaves this instance to its 2.1 s timed Destroy.
        _explosion = null;

        yield return new WaitForSeconds(1f);

        helper.NextScript();
    }

    /// <summary>
    /// Walks the hero along h1[1] to h1[3] while the camera rides ani4 and narrows its FOV. It
    /// opens a teleport at the centre of the round 1 spawn points with rising looped audio, and
    /// spawns the round 1 enemies after 3.5 s. It then removes the teleport and pops an exclamation
    /// mark above the hero.
    /// </summary>
    public IEnumerator _S4_1()
    {
        helper.scene = 4;

        helper.ani3.SetActive(false);
        helper.ani4.SetActive(true);

        Animation anim = helper.ani4.GetComponent<Animation>();
        anim["03_02"].speed = 1f;
        Transform animTf = helper.ani4.transform;

        gameDirector.mainCamera.transform.parent = animTf;
        gameDirector.mainCamera.transform.localPosition = Vector3.zero;
        gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        gameDirector.mainCamera.transform.localScale = Vector3.one;

        if (_camRound1FOVTween != null)
        {
            Go.removeTween(_camRound1FOVTween);
            _camRound1FOVTween = null;
        }

        // FOV jumps to 26, holds for 1 s, then tweens to 20 over 3 s. The chain is kept in
        // _camRound1FOVTween so _S4_2 and _S4_3 can cancel it.
        gameDirector.mainCamera.fieldOfView = 26f;

        GoTweenChain fovChain = new GoTweenChain();
        fovChain.appendDelay(1f);
        fovChain.append(Go.to(gameDirector.mainCamera, 3f, new GoTweenConfig().floatProp("fieldOfView", 20f)));
        fovChain.play();

        _camRound1FOVTween = fovChain;

        GlobalFunc.GetInstance().camfade.color = Color.black;
        GlobalFunc.GetInstance().CameraFadeInit(0f);

        // Bastet from _S3 is reused, or created if absent, and switched to plain idle with a
        // shadow. _CreateCharis(true) puts the hero back at h1[0] before it is shown and sent on.
        _CreateBastet_1(false);
        _CreateCharis(true);

        EvriViaUnit charis = myParty.members[0];
        charis.cachedGameObject.SetActive(true);
        charis.Move(helper.h1[1].position, false);

        yield return new WaitForSeconds(0.6f);

        // The teleport sits at the average of the ep1 spawn positions and is flattened to a thin
        // column by its 0.01 x and z scale.
        Vector3 enemyCenterPos = Vector3.zero;
        foreach (var tf in helper.ep1)
        {
            if (tf != null)
                enemyCenterPos += tf.position;
        }
        enemyCenterPos /= (float)helper.ep1.Length;

        teleport = Instantiate(EvriViaResourceManager.Load<GameObject>("Eff_Teleport")) as GameObject;
        teleport.transform.position = enemyCenterPos;
        teleport.transform.localScale = new Vector3(0.01f, 0.8f, 0.01f);

        charis.Move(helper.h1[2].position, false);

        yield return new WaitForSeconds(0.7f);

        // Looping sound whose volume is tweened to 1 over 2 s. The null check covers PlaySFX
        // returning no source.
        teleportAudio = SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Magiccircle", true, 0f, float.MaxValue, float.MaxValue, default(Vector3), null);
        if (teleportAudio != null)
            _teleportAudioTween = Go.to(teleportAudio, 2f, new GoTweenConfig().floatProp("volume", 1f));

        charis.Move(helper.h1[3].position, false);

        yield return new WaitForSeconds(3.5f);

        // The 2 s volume tween has finished by now, so the field is simply replaced by the fade
        // down to 0.25 over 1 s.
        _CreateMonsterRound1(true);
        SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Ballenter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null);
        if (teleportAudio != null)
            _teleportAudioTween = Go.to(teleportAudio, 1f, new GoTweenConfig().floatProp("volume", 0.25f));

        yield return new WaitForSeconds(1f);

        // Removes the teleport effects after the enemies land. _S4_3 and _S8_1 repeat these same
        // checks.
        if (_teleportAudioTween != null)
        {
            Go.removeTween(_teleportAudioTween);
            _teleportAudioTween = null;
        }

        if (teleportAudio != null)
        {
            SoundManager.StopSFXObject(teleportAudio);
            teleportAudio = null;
        }

        if (teleport != null)
        {
            Destroy(teleport);
            teleport = null;
        }

        yield return new WaitForSeconds(0.5f);

        // The mark is parented to the first of hudPoint, attackPoint or the unit's own transform
        // that is not null, and is destroyed after 2 s.
        GameObject mark = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Mark!");
        if (mark != null)
        {
            GameObject objMark = Instantiate(mark) as GameObject;
            objMark.transform.parent = charis.hudPoint ?? charis.attackPoint ?? charis.cachedTransform;
            objMark.transform.localPosition = Vector3.zero;
            objMark.transform.localRotation = Quaternion.identity;

            Destroy(objMark, 2f);
        }

        helper.NextScript();
    }
    /// <summary>
    /// Snaps the cast to their battle spots and glides the camera from the ani4 pose to the battle
    /// view. _SetCameraRound1(true) sets the rig's centre, angle and distance without moving the
    /// camera. The camera is then reparented, and its local pose tweens to zero while FOV tweens to
    /// camBattleFOV, both over 1.4 s.
    /// </summary>
    public IEnumerator _S4_2()
    {
        helper.scene = 4;

        GlobalFunc.GetInstance().camfade.color = Color.black;
        GlobalFunc.GetInstance().CameraFadeInit(0f);

        _CreateBastet_1(false);
        _CreateCharis(false);
        _CreateMonsterRound1(false);
        _SetCameraRound1(true);

        // Reparenting keeps the camera's world pose, which becomes the start point of the 1.4 s
        // glide.
        gameDirector.mainCamera.transform.parent = gameDirector.cameraMove.center;

        _camRound1StartTween = Go.to(gameDirector.mainCamera.transform, 1.4f, new GoTweenConfig().localPosition(Vector3.zero).localRotation(Vector3.zero).setEaseType(GoEaseType.QuadInOut));

        if (_camRound1FOVTween != null)
        {
            Go.removeTween(_camRound1FOVTween);
            _camRound1FOVTween = null;
        }

        _camRound1FOVTween = Go.to(gameDirector.mainCamera, 1.4f, new GoTweenConfig().floatProp("fieldOfView", gameStageManager.camBattleFOV).setEaseType(GoEaseType.QuadInOut));

        // 1.5 s lets both 1.4 s tweens finish before advancing.
        yield return new WaitForSeconds(1.5f);

        helper.NextScript();
    }
    /// <summary>
    /// Starts round 1. It stops every tween, sound and effect the earlier steps may have left, and
    /// snaps the camera and cast to their battle positions. It then sends bastet walking off, sets
    /// up the battle UI and aggro, and calls BattleStart.
    /// </summary>
    public IEnumerator _S4_3()
    {
        GlobalFunc.GetInstance().camfade.color = Color.black;
        GlobalFunc.GetInstance().CameraFadeInit(0f);

        if (_camRound1FOVTween != null)
        {
            Go.removeTween(_camRound1FOVTween);
            _camRound1FOVTween = null;
        }

        if (_camRound1StartTween != null)
        {
            Go.removeTween(_camRound1StartTween);
            _camRound1StartTween = null;
        }

        if (_teleportAudioTween != null)
        {
            Go.removeTween(_teleportAudioTween);
            _teleportAudioTween = null;
        }

        if (teleportAudio != null)
        {
            SoundManager.StopSFXObject(teleportAudio);
            teleportAudio = null;
        }

        if (teleport != null)
        {
            Destroy(teleport);
            teleport = null;
        }

        if (_explosion != null)
        {
            Destroy(_explosion);
            _explosion = null;
        }

        gameDirector.mainCamera.transform.parent = gameDirector.cameraMove.center;
        gameDirector.mainCamera.transform.localPosition = Vector3.zero;
        gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        gameDirector.mainCamera.transform.localScale = Vector3.one;

        // Camera event mode, switched on in Init, is turned off from here.
        gameDirector.cameraMove.SetPlayEvent(false);

        helper.scene = 4;

        // The sphere is hidden, and UpdateSphere(true) runs with particles already disabled.
        helper.sphere.SetActive(false);

        helper.sphereParticleEnabled = false;
        helper.UpdateSphere(true);

        _CreateBastet_1(false);
        _CreateMonsterRound1(false);
        _CreateCharis(false);
        _SetCameraRound1(false);

        // The hero's attack speed input is pinned to 1 for round 1. _S5 restores the table value
        // for UNIT_1_ID.
        myParty.members[0].statInfo.inputs[CytaTec.StatType.AttackSpeed] = 1;
        myParty.members[0].CalculateTotalStats();

        yield return new WaitForSeconds(0.333f);

        // Bastet turns within 0.25 s to face along eb1→eb2 and walks to eb2 over 8 s.
        // _DestroyBastet, started on the helper rather than on this mode, removes the tweens and
        // the actor at 4.5 s, before the walk completes.
        if (bastet != null)
        {
            Animation anim = bastet.GetComponent<Animation>();
            anim["walk"].wrapMode = WrapMode.Loop;
            anim.CrossFade("walk", 0.1f);

            _bastetR1Tweens.Add(Go.to(bastet.transform, 8f, new GoTweenConfig().
                position(helper.eb2.position).
                onComplete(t =>
                {
                    _bastetR1Tweens.Remove(t);
                })));
            _bastetR1Tweens.Add(Go.to(bastet.transform, 0.25f, new GoTweenConfig().
                rotation(Quaternion.LookRotation(helper.eb2.position - helper.eb1.position)).
                onComplete(t =>
                {
                    _bastetR1Tweens.Remove(t);
                })));

            helper.StartCoroutine(_DestroyBastet(4.5f));
        }

        yield return new WaitForSeconds(1f);

        gameDirector.autoFocusBattle = true;
        gameBattleUIManager.InitUnitSlots(myParty.members);
        gameBattleUIManager.InitUnitStateHUD();
        gameBattleUIManager.pauseButton.isEnabled = false;

        gameBattleUIManager.Show();
        gameBattleUIManager.ShowUnitTopHUD(otherParty.firstAliveMember);

        gameAggroManager.Init();
        // With at least two enemies, the hero gets 10000 aggro toward the second one, members[1].
        // With fewer enemies, or no aggro component on either unit, nothing is added.
        if (myParty.members[0].aggro != null && otherParty.Count > 1 && otherParty.members[1].aggro != null)
        {
            myParty.members[0].aggro.AddAggro(otherParty.members[1], 10000f);
        }

        BattleStart();

        SoundManager.PlayConnection("LevelScene", false, 0);
        GlobalFunc.PlayVoice("Voice_00001_Charis_Battle_Skill_01");

        // Round 1 runs for 4 s before the script moves on.
        yield return new WaitForSeconds(4f);

        helper.NextScript();
    }
    /// <summary>
    /// After time seconds, removes any walk or turn tweens still listed and destroys bastet. The
    /// list is copied to an array first, so the loop does not iterate the list it then clears.
    /// </summary>
    private IEnumerator _DestroyBastet(float time)
    {
        yield return new WaitForSeconds(time);

        if (_bastetR1Tweens.Count > 0)
        {
            AbstractGoTween[] arr = _bastetR1Tweens.ToArray();
            foreach (AbstractGoTween t in arr)
            {
                Go.removeTween(t);
            }
            _bastetR1Tweens.Clear();
        }

        if (bastet != null)
        {
            Destroy(bastet);
            bastet = null;
        }
    }

    /// <summary>
    /// Ends round 1 and brings in round 2. It restores the hero's attack speed, removes every
    /// enemy, and moves the hero off the last h1 waypoint if it stands within 2 units of it. It
    /// then stops the heroes' AI, opens a teleport at the ep2 centre and spawns the round 2 enemies
    /// after 3 s.
    /// </summary>
    public IEnumerator _S5()
    {
        GlobalFunc.GetInstance().CameraFadeInit(0f);

        helper.scene = 5;

        myParty.members[0].statInfo.inputs[CytaTec.StatType.AttackSpeed] = DataManager.instance.GdUnitInfo[UNIT_1_ID].attackSpeed;
        myParty.members[0].CalculateTotalStats();

        gameAggroManager.Reset();

        // Copied before RemoveAllUnits, so the removed units can still be iterated to drop their
        // UI delegates and destroy their objects.
        List<EvriViaUnit> prevMembers = new List<EvriViaUnit>(otherParty.members);
        otherParty.RemoveAllUnits();
        foreach (EvriViaUnit unit in prevMembers)
        {
            gameBattleUIManager.RemoveDelegate(unit);
            Destroy(unit.cachedGameObject);
        }

        // Bastet may already be destroyed by its 4.5 s timer. If not, it is only hidden here;
        // _S8_1 destroys it.
        if (bastet != null)
        {
            (bastet as GameObject).gameObject.SetActive(false);
        }

        // Example: a hero 1.5 units from the last h1 point walks to h2_0; one 3 units away stays
        // put.
        if ((helper.h1[helper.h1.Length - 1].position - myParty.members[0].cachedTransform.position).magnitude <= 2f)
        {
            myParty.members[0].Move(helper.h2_0.position, false);
        }

        gameDirector.autoFocusBattle = false;

        gameBattleUIManager.HideUnitTopHUD();
        gameBattleUIManager.HideUnitStateHUD();

        EndRound();
        gamePlayManager.inBattle = true;

        gameDirector.cameraMove.SetDistance(35f, true);

        foreach (EvriViaUnit unit in myParty.members)
        {
            unit.GetComponent<EvriViaAI>().StopAI();
        }

        // Same centre-and-teleport sequence as _S4_1, here over ep2, with the volume rising over 1
        // s instead of 2.
        Vector3 centerPos = Vector3.zero;
        foreach (var p in helper.ep2)
            centerPos += p.position;
        centerPos /= (float)helper.ep2.Length;

        teleport = Instantiate(EvriViaResourceManager.Load<GameObject>("Eff_Teleport")) as GameObject;
        teleport.transform.position = centerPos;
        teleport.transform.localScale = new Vector3(0.01f, 0.8f, 0.01f);

        teleportAudio = SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Magiccircle", true, 0f, float.MaxValue, float.MaxValue, default(Vector3), null);
        if (teleportAudio != null)
            _teleportAudioTween = Go.to(teleportAudio, 1f, new GoTweenConfig().floatProp("volume", 1f));

        yield return new WaitForSeconds(3f);

        _CreateMonsterRound2(true);
        SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Ballenter", false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null);
        if (teleportAudio != null)
            _teleportAudioTween = Go.to(teleportAudio, 1f, new GoTweenConfig().floatProp("volume", 0.25f));

        yield return new WaitForSeconds(1f);

        if (_teleportAudioTween != null)
        {
            Go.removeTween(_teleportAudioTween);
            _teleportAudioTween = null;
        }

        if (teleportAudio != null)
        {
            SoundManager.StopSFXObject(teleportAudio);
            teleportAudio = null;
        }

        if (teleport != null)
        {
            Destroy(teleport);
            teleport = null;
        }

        yield return new WaitForSeconds(1f);

        helper.NextScript();
    }

    /// <summary>
    /// Spawns the round 2 wave only when no enemy is alive, so the repeat calls from _S6_1 and
    /// _S6_2 keep the existing wave. A zero id skips its slot, but the index still advances,
    /// keeping NPC_ID_2[i] paired with ep2[i]. Each unit faces the hero's last h1 spot with its nav
    /// mesh component off. It is held by a Durable crowd control, with AI stopped and Attack(null),
    /// until _S6_2 releases it.
    /// </summary>
    private void _CreateMonsterRound2(bool move)
    {
        if (otherParty.aliveCount == 0)
        {
            for (int i = 0, cnt = NPC_ID_2.Length; i < cnt; i++)
            {
                int npcId = NPC_ID_2[i];
                if (npcId == 0) continue;

                Vector3 pos = helper.ep2[i].position;

                GdNpc gdNpc = DataManager.instance.GdNpcInfo[npcId];

                EvriViaUnit unit = EvriViaObjectMaker.MakeNPCUnit(gdNpc, 1);
                if (unit != null)
                {
                    unit.cachedTransform.position = pos;
                    unit.cachedTransform.LookAt(helper.h1[helper.h1.Length - 1]);

                    unit.enablesNavMeshComponent = false;

                    // move plays the 2 s recall effect for the arrival; otherwise the effect is
                    // hidden.
                    if (move)
                    {
                        unit.ShowEffect("Fx_recall", null, 2f);
                    }
                    else
                    {
                        unit.HideEffect("Fx_recall");
                    }

                    unit.StartCrowdControl(EvriViaUnit.CrowdControlType.Durable);

                    unit.GetComponent<EvriViaAI>().StopAI();
                    unit.Attack(null);

                    AddUnit(unit, EvriViaParty.Type.Other);
                }
            }
        }
    }
    /// <summary>
    /// Builds units 2 to 4 only when the hero is the only party member. It then either walks each
    /// from h2_1[i] to h2_2[i] (move), or snaps it to h2_2[i] facing eb3 in scene 9 and eb1
    /// otherwise. The positioning loop reads members[1] to members[3], so it expects all three to
    /// exist.
    /// </summary>
    private void _CreateColleague(bool move)
    {
        int[] unitId = new int[] {
            UNIT_2_ID,
            UNIT_3_ID,
            UNIT_4_ID
        };

        if (myParty.Count == 1)
        {
            for (int i = 0; i < unitId.Length; i++)
            {
                GdUnit gdUnit = DataManager.instance.GdUnitInfo[unitId[i]];

                // Level 1 hero built from the table's base stats, truncated to int, with the
                // negated unit id as its sequence and skill 2 at level 1. _CreateCharis builds the
                // hero the same way.
                EvriViaUnit unit = EvriViaObjectMaker.MakeHeroUnit(
                new UdUnit()
                {
                    unitId = gdUnit.id,
                    unitSeq = -gdUnit.id,
                    unitLevel = 1,
                    unitStr = (int)gdUnit.unitStr,
                    unitDex = (int)gdUnit.unitDex,
                    unitInt = (int)gdUnit.unitInt,
                    unitCon = (int)gdUnit.unitCon,
                    skill02Lv = 1
                });

                if (unit != null)
                {
                    // Colleagues start held by a Durable crowd control with AI stopped. _S6_2
                    // starts their AI, and _S9_2 ends the hold for every party member.
                    unit.StartCrowdControl(EvriViaUnit.CrowdControlType.Durable);

                    unit.GetComponent<EvriViaAI>().StopAI();
                    unit.Attack(null);
                    unit.buryOnDead = false;
                    AddUnit(unit, EvriViaParty.Type.My);
                }
            }

            // The counts are set after adding, so heroCount covers the hero plus the new
            // colleagues, e.g. 4.
            gamePlayManager.heroCount = myParty.Count;
            gamePlayManager.heroDeadCount = 0;

            gameBattleUIManager.InitUnitSlots(myParty.members);
        }

        for (int i = 0; i < unitId.Length; i++)
        {
            EvriViaUnit unit = myParty.members[i + 1];

            if (move)
            {
                unit.cachedTransform.position = helper.h2_1[i].position;

                unit.Move(helper.h2_2[i].position, false);
            }
            else
            {
                unit.Stop();
                unit.cachedTransform.position = helper.h2_2[i].position;
                if (helper.scene == 9)
                {
                    unit.LookAt(helper.eb3);
                }
                else
                {
                    unit.LookAt(helper.eb1);
                }
            }
        }
    }

    /// <summary>
    /// Walks the colleagues in beside the held round 2 wave and blocks input on every hero slot.
    /// Slots are deactivated, and the colliders under both skill slots stay disabled until _S6_2
    /// turns them back on.
    /// </summary>
    public IEnumerator _S6_1()
    {
        GlobalFunc.GetInstance().CameraFadeInit(0f);

        helper.scene = 6;

        _CreateColleague(true);
        _CreateMonsterRound2(false);

        foreach (var unit in myParty.members)
        {
            var slot = unit.GetSlot();
            if (slot != null)
            {
                slot.SetActive(false);
                if (slot.skillSlot1 != null)
                    slot.skillSlot1.GetComponentInChildren<Collider>().enabled = false;
                if (slot.skillSlot2 != null)
                    slot.skillSlot2.GetComponentInChildren<Collider>().enabled = false;
            }
        }

        yield return new WaitForSeconds(2.5f);

        // Advances only if helper.scene is still 6, so a scene change made elsewhere during the
        // wait stops this step from calling NextScript. The later steps use the same check with
        // their own scene number.
        if (helper.scene == 6)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Starts round 2. It snaps the colleagues and the wave in place, releases the hero, starts
    /// every hero's AI and re-enables their slots. It frees each enemy and sets it on the hero,
    /// then advances the round and calls BattleStart.
    /// </summary>
    public IEnumerator _S6_2()
    {
        helper.scene = 6;

        _CreateColleague(false);
        _CreateMonsterRound2(false);

        if (teleport != null)
        {
            Destroy(teleport);
            teleport = null;
        }

        myParty.members[0].EndCrowdControl(EvriViaUnit.CrowdControlType.Durable, true);

        foreach (var unit in myParty.members)
        {
            unit.GetComponent<EvriViaAI>().StartAI();

            var slot = unit.GetSlot();
            if (slot != null)
            {
                slot.SetActive(true);
                slot.SetActiveSkillSlot(true);
                if (slot.skillSlot1 != null)
                    slot.skillSlot1.GetComponentInChildren<Collider>().enabled = true;
                if (slot.skillSlot2 != null)
                    slot.skillSlot2.GetComponentInChildren<Collider>().enabled = true;
            }
        }
        foreach (var unit in otherParty.members)
        {
            unit.EndCrowdControl(EvriViaUnit.CrowdControlType.Durable, true);
            // Every enemy targets members[0], the hero.
            unit.Attack(myParty.members[0]);
        }

        // The round counter goes up before Reset; _S9 does the same for round 3.
        gamePlayManager.currentRound++;
        gamePlayManager.Reset();

        gameDirector.autoFocusBattle = true;

        gameBattleUIManager.pauseButton.isEnabled = false;

        gameBattleUIManager.Show();
        gameBattleUIManager.ShowUnitTopHUD(otherParty.firstAliveMember);
        gameBattleUIManager.InitUnitStateHUD();
        gameAggroManager.Init();

        BattleStart();

        yield return new WaitForSeconds(4f);

        if (helper.scene == 6)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Holds the hero again with a Durable crowd control, then advances after one frame.
    /// </summary>
    public IEnumerator _S6_3()
    {
        myParty.members[0].StartCrowdControl(EvriViaUnit.CrowdControlType.Durable);

        yield return null;

        if (helper.scene == 6)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Clears every hero's attack with Attack(null), then advances after one frame.
    /// </summary>
    public IEnumerator _S6_4()
    {
        helper.scene = 6;
        foreach (var unit in myParty.members)
        {
            unit.Attack(null);
        }

        yield return null;

        if (helper.scene == 6)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Cancels any unit control or drag and hides the battle UI. If a battle is running, it
    /// unpauses and ends the round, then moves the formation to (0, 0, 14) and fades out.
    /// </summary>
    public IEnumerator _S6_5()
    {
        if (gamePlayManager.isControlling) gamePlayManager.CancelUnitControl();
        if (gamePlayManager.isDragging) gamePlayManager.EndDrag(true);

        gameBattleUIManager.Hide();

        if (gamePlayManager.inBattle)
        {
            if (gamePlayManager.paused) gamePlayManager.Play();

            EndRound();
        }

        gamePlayManager.MoveFormation(new Vector3(0f, 0f, 14f), false, true);

        SoundManager.StopMusic();

        GlobalFunc.GetInstance().CameraFadeOut(FADE_TIME, 0f, null);

        // FADE_TIME + 0.5 = 3.5 s, covering the 3 s fade-out.
        yield return new WaitForSeconds(FADE_TIME + 0.5f);

        if (helper.scene == 6)
        {
            helper.NextScript();
        }
    }

    /// <summary>
    /// Cuts to scene 8 with the battle camera disabled. It snaps the heroes, removes bastet and its
    /// tweens, ends any running battle and clears the teleport leftovers and every enemy. It then
    /// hides the battle UI and shows helper.scene8 for 5 s.
    /// </summary>
    public IEnumerator _S8_1()
    {
        GlobalFunc.GetInstance().CameraFadeInit(0f);
        gameDirector.mainCamera.enabled = false;

        _CreateCharis(false);
        _CreateColleague(false);

        // Same teardown as _DestroyBastet, for when bastet still exists at this point.
        if (_bastetR1Tweens.Count > 0)
        {
            AbstractGoTween[] arr = _bastetR1Tweens.ToArray();
            foreach (AbstractGoTween t in arr)
            {
                Go.removeTween(t);
            }
            _bastetR1Tweens.Clear();
        }

        if (bastet != null)
        {
            Destroy(bastet);
            bastet = null;
        }

        if (gamePlayManager.isControlling) gamePlayManager.CancelUnitControl();
        if (gamePlayManager.isDragging) gamePlayManager.EndDrag(true);

        if (gamePlayManager.inBattle)
        {
            if (gamePlayManager.paused) gamePlayManager.Play();

            EndRound();
        }

        if (_teleportAudioTween != null)
        {
            Go.removeTween(_teleportAudioTween);
            _teleportAudioTween = null;
        }

        if (teleportAudio != null)
        {
            SoundManager.StopSFXObject(teleportAudio);
            teleportAudio = null;
        }

        if (teleport != null)
        {
            Destroy(teleport);
            teleport = null;
        }

        SoundManager.PlayConnection("BattleRaid", false, 0);

        gameAggroManager.Reset();

        List<EvriViaUnit> prevMembers = new List<EvriViaUnit>(otherParty.members);
        otherParty.RemoveAllUnits();
        foreach (EvriViaUnit unit in prevMembers)
        {
            gameBattleUIManager.RemoveDelegate(unit);
            Destroy(unit.cachedGameObject);
        }

        gameBattleUIManager.HideUnitTopHUD();
        gameBattleUIManager.HideUnitStateHUD();
        gameBattleUIManager.Hide();

        helper.scene = 8;

        helper.scene8.gameObject.SetActive(true);

        ResolutionManager.Refresh();

        yield return new WaitForSeconds(FADE_TIME + 2f);

        if (helper.scene == 8)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Shows the scene 8 black overlay and advances after FADE_TIME.
    /// </summary>
    public IEnumerator _S8_2()
    {
        helper.scene8_black2.SetActive(true);

        yield return new WaitForSeconds(FADE_TIME);

        if (helper.scene == 8)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Sets up round 3 against bastet. It re-enables the camera and places each hero at h3[i]
    /// facing eb1 on layer 14, with AI and slots on and the hold re-applied. It spawns bastet as an
    /// enemy at eb3 and centres the camera on all units. After the fade-in it starts the round and
    /// sends every hero at bastet.
    /// </summary>
    public IEnumerator _S9()
    {
        GlobalFunc.GetInstance().CameraFadeInit(1f);

        helper.scene8.gameObject.SetActive(false);
        gameDirector.mainCamera.enabled = true;

        // Set before _CreateCharis and _CreateColleague run, because both read scene 9 to decide
        // to face eb3.
        helper.scene = 9;

        if (gamePlayManager.isControlling) gamePlayManager.CancelUnitControl();
        if (gamePlayManager.isDragging) gamePlayManager.EndDrag(true);

        _CreateCharis(false);
        _CreateColleague(false);

        _SetCameraRound1(false);
        gameDirector.cameraMove.SetPlayEvent(false);
        gameDirector.mainCamera.nearClipPlane = 1f;

        // Needs one h3 point per hero.
        for (int i = 0; i < myParty.Count; i++)
        {
            EvriViaUnit unit = myParty.members[i];

            unit.cachedTransform.position = helper.h3[i].position;
            unit.cachedTransform.LookAt(helper.eb1);
            unit.cachedGameObject.layer = 14;

            unit.GetComponent<EvriViaAI>().StartAI();

            var slot = unit.GetSlot();
            if (slot != null)
            {
                slot.SetActive(true);
                slot.SetActiveSkillSlot(true);
                if (slot.skillSlot1 != null)
                    slot.skillSlot1.GetComponentInChildren<Collider>().enabled = true;
                if (slot.skillSlot2 != null)
                    slot.skillSlot2.GetComponentInChildren<Collider>().enabled = true;
            }

            // The hold is ended and started again here; _S9_2 ends it so the heroes can fight.
            unit.EndCrowdControl(EvriViaUnit.CrowdControlType.Durable, true);
            unit.StartCrowdControl(EvriViaUnit.CrowdControlType.Durable);
        }

        // Unlike the scripted actor from _CreateBastet_1, this bastet joins the enemy party.
        GdNpc gdNpc = DataManager.instance.GdNpcInfo[NPC_BASTET_ID];

        {
            EvriViaUnit unit = EvriViaObjectMaker.MakeNPCUnit(gdNpc, 10);
            unit.cachedTransform.position = helper.eb3.position;
            unit.cachedTransform.LookAt(helper.h1[helper.h1.Length - 1]);

            AddUnit(unit, EvriViaParty.Type.Other);
        }

        // The camera centre is the mean of all unit positions; four heroes plus bastet give the
        // sum divided by 5.
        Vector3 cameraPos = Vector3.zero;
        foreach (EvriViaUnit unit in myParty.members)
        {
            cameraPos += unit.cachedTransform.position;
        }
        foreach (EvriViaUnit unit in otherParty.members)
        {
            cameraPos += unit.cachedTransform.position;
        }
        cameraPos /= (float)(myParty.Count + otherParty.Count);
        gameDirector.SetCameraPosition(cameraPos);
        gameDirector.SetCameraDistance(30f);

        yield return null;

        SoundManager.PlayConnection("LevelScene", false, 0);

        GlobalFunc.GetInstance().CameraFadeIn(FADE_TIME, 0f, null);

        yield return new WaitForSeconds(FADE_TIME + 0.5f);

        gamePlayManager.currentRound++;
        gamePlayManager.Reset();

        gameDirector.autoFocusBattle = true;
        gameBattleUIManager.InitUnitSlots(myParty.members);
        gameBattleUIManager.pauseButton.isEnabled = false;

        gameBattleUIManager.Show();
        gameBattleUIManager.ShowUnitTopHUD(otherParty.firstAliveMember);
        gameBattleUIManager.InitUnitStateHUD();
        gameAggroManager.Init();

        BattleStart();

        // otherParty.members[0] is bastet, the only enemy after _S8_1 removed the rest.
        foreach (EvriViaUnit unit in myParty.members)
            unit.Attack(otherParty.members[0]);

        if (helper.scene == 9)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Releases every hero's hold, then advances after a frame.
    /// </summary>
    public IEnumerator _S9_2()
    {
        foreach (EvriViaUnit unit in myParty.members)
            unit.EndCrowdControl(EvriViaUnit.CrowdControlType.Durable, true);

        yield return null;

        if (helper.scene == 9)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Hides the battle UI and fades out, advancing 3.5 s later.
    /// </summary>
    public IEnumerator _S9_3()
    {
        gameBattleUIManager.Hide();

        GlobalFunc.GetInstance().CameraFadeOut(FADE_TIME, 0f, null);

        yield return new WaitForSeconds(FADE_TIME + 0.5f);

        if (helper.scene == 9)
        {
            helper.NextScript();
        }
    }

    /// <summary>
    /// Tears the battle down. It ends any running round, cancels the skills of living units and
    /// destroys every unit of both parties. It then hides the UI and shows the helper's mode9
    /// sequence under a camera that renders nothing, for 5 s.
    /// </summary>
    public IEnumerator _S10_1()
    {
        helper.scene = 10;

        gameDirector.autoFocusBattle = false;

        if (gamePlayManager.isControlling) gamePlayManager.CancelUnitControl();
        if (gamePlayManager.isDragging) gamePlayManager.EndDrag(true);

        if (gamePlayManager.inBattle)
        {
            if (gamePlayManager.paused) gamePlayManager.Play();

            EndRound();
        }

        foreach (EvriViaUnit unit in myParty.members)
        {
            if (unit.isAlive)
                unit.SkillCancel();
        }
        foreach (EvriViaUnit unit in otherParty.members)
        {
            if (unit.isAlive)
                unit.SkillCancel();
        }

        gameAggroManager.Reset();

        List<EvriViaUnit> prevMembers = new List<EvriViaUnit>(myParty.members);
        myParty.RemoveAllUnits();
        foreach (EvriViaUnit unit in prevMembers)
        {
            gameBattleUIManager.RemoveDelegate(unit);
            Destroy(unit.cachedGameObject);
        }

        prevMembers = new List<EvriViaUnit>(otherParty.members);
        otherParty.RemoveAllUnits();
        foreach (EvriViaUnit unit in prevMembers)
        {
            gameBattleUIManager.RemoveDelegate(unit);
            Destroy(unit.cachedGameObject);
        }

        gameBattleUIManager.HideUnitTopHUD();
        gameBattleUIManager.HideUnitStateHUD();
        gameBattleUIManager.Hide(false);

        EndRound();

        SoundManager.PlayConnection("BattleRaid", false, 0);

        GlobalFunc.GetInstance().CameraFadeInit(0f);

        helper.Mode9();

        gameDirector.mainCamera.enabled = true;
        // As in _TutorialGacha2, a culling mask of 0 renders no layers.
        gameDirector.mainCamera.cullingMask = 0;

        ResolutionManager.Refresh();

        yield return new WaitForSeconds(FADE_TIME + 2f);

        if (helper.scene == 10)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Turns on the mode9 black overlay, waits FADE_TIME, then hides mode9.
    /// </summary>
    public IEnumerator _S10_6()
    {
        helper.mode9_black4.SetActive(true);

        yield return new WaitForSeconds(FADE_TIME);

        helper.mode9.gameObject.SetActive(false);

        if (helper.scene == 10)
        {
            helper.NextScript();
        }
    }

    /// <summary>
    /// Swaps mode9 for scene11 under the same blank camera, starts the battle music and advances
    /// after 2 s.
    /// </summary>
    public IEnumerator _S11_1()
    {
        helper.scene = 11;

        helper.mode9.gameObject.SetActive(false);
        helper.scene11.gameObject.SetActive(true);

        GlobalFunc.GetInstance().CameraFadeInit(0f);

        gameDirector.mainCamera.enabled = true;
        gameDirector.mainCamera.cullingMask = 0;

        ResolutionManager.Refresh();

        SoundManager.PlayConnection("BattleRaid", false, 0);

        yield return new WaitForSeconds(2f);

        if (helper.scene == 11)
        {
            helper.NextScript();
        }
    }

    /// <summary>
    /// Stops the music and advances after 2 s.
    /// </summary>
    public IEnumerator _S11_6()
    {
        SoundManager.StopMusic();

        yield return new WaitForSeconds(2f);

        if (helper.scene == 11)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// Swaps scene11 for scene12. helper.scene stays 11, which is the value checked before
    /// advancing.
    /// </summary>
    public IEnumerator _S11_7()
    {
        SoundManager.StopMusic();

        helper.scene11.gameObject.SetActive(false);
        helper.scene12.gameObject.SetActive(true);

        ResolutionManager.Refresh();

        yield return null;

        if (helper.scene == 11)
        {
            helper.NextScript();
        }
    }

    /// <summary>
    /// Swaps scene12 for scene13 with its black overlay off, blanks the camera and advances after
    /// half of FADE_TIME, 1.5 s.
    /// </summary>
    public IEnumerator _S13_1()
    {
        helper.scene = 13;

        helper.scene12.gameObject.SetActive(false);
        helper.scene13.SetActive(true);
        helper.scene13_black.SetActive(false);

        GlobalFunc.GetInstance().CameraFadeInit(0f);

        gameDirector.mainCamera.enabled = true;
        gameDirector.mainCamera.cullingMask = 0;

        ResolutionManager.Refresh();

        yield return new WaitForSeconds(FADE_TIME * 0.5f);

        if (helper.scene == 13)
        {
            helper.NextScript();
        }
    }
    /// <summary>
    /// The music is stopped while the cross duration is 5 s, and the previous duration is put back
    /// straight after. Then the black overlay goes on, and scene13 is hidden 2 s later.
    /// </summary>
    public IEnumerator _S13_2()
    {
        float cross = SoundManager.GetCrossDuration();
        SoundManager.SetCrossDuration(5f);
        SoundManager.StopMusic();
        SoundManager.SetCrossDuration(cross);

        helper.scene13_black.SetActive(true);

        yield return new WaitForSeconds(2f);

        helper.scene13.SetActive(false);

        if (helper.scene == 13)
        {
            helper.NextScript();
        }
    }

    #region Internal Funcs

    /// <summary>
    /// Aims the camera rig at the mean position of every unit in both parties, at the stage's
    /// battle angle and a distance of 40, and stops any shake. Example: a hero at (0, 0, 0) and
    /// enemies at (3, 0, 6), (6, 0, 6) and (9, 0, 6) give (18, 0, 18) / 4 = (4.5, 0, 4.5). With
    /// move false, the FOV is set and the camera snapped to the rig centre at once; with move true,
    /// the caller tweens the camera, as _S4_2 does.
    /// </summary>
    private void _SetCameraRound1(bool move)
    {
        Vector3 center = Vector3.zero;

        foreach (EvriViaUnit unit in myParty.members)
        {
            center += unit.cachedTransform.position;
        }
        foreach (EvriViaUnit unit in otherParty.members)
        {
            center += unit.cachedTransform.position;
        }
        center /= (float)(myParty.Count + otherParty.Count);

        gameDirector.SetCameraMoveEnable(true);
        gameDirector.SetCameraRotation(gameStageManager.camBattleAngle);
        gameDirector.SetCameraPosition(center);
        gameDirector.SetCameraDistance(40f);

        gameDirector.StopShaking();

        if (!move)
        {
            gameDirector.SetCameraFOV(gameStageManager.camBattleFOV);
            gameDirector.mainCamera.transform.parent = gameDirector.cameraMove.center;
            gameDirector.mainCamera.transform.localPosition = Vector3.zero;
            gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        }
    }
    /// <summary>
    /// Creates the scripted bastet only when none exists, at eb1 facing the last h1 waypoint.
    /// appearAction true plays appear, then queues a looping idle_01. False loops idle_01 straight
    /// away and adds a shadow component the first time.
    /// </summary>
    private void _CreateBastet_1(bool appearAction)
    {
        if (bastet == null)
        {
            GdNpc gdNpc = DataManager.instance.GdNpcInfo[NPC_BASTET_ID];

            Vector3 pos = helper.eb1.position;

            bastet = EvriViaObjectMaker.MakeEnemy(gdNpc, null);

            bastet.transform.position = pos;
            bastet.transform.LookAt(helper.h1[helper.h1.Length - 1]);
        }

        Animation anim = bastet.GetComponent<Animation>();
        if (anim != null)
        {
            if (appearAction)
            {
                anim.Play("appear");
                anim["idle_01"].wrapMode = WrapMode.Loop;
                anim.PlayQueued("idle_01");
            }
            else
            {
                anim["idle_01"].wrapMode = WrapMode.Loop;
                anim.Play("idle_01");
            }
        }

        //shadow
        if (appearAction == false)
        {
            FS_ShadowSimple shadow = bastet.GetComponent<FS_ShadowSimple>();
            // The GetComponent check keeps repeat calls from adding a second shadow.
            if (shadow == null)
            {
                shadow = bastet.AddComponent<FS_ShadowSimple>();
                shadow.maxProjectionDistance = 10.0f;
                shadow.shadowHoverHeight = 0.1f;
                shadow.layerMask = LayerMask.GetMask("Default", "WorldMap", "Adventure");
                shadow.girth = 2f;
            }
        }
    }

    /// <summary>
    /// Builds the hero only when the party is empty, so later calls reuse members[0]. move puts it
    /// at h1[0], the start of the walk in _S4_1. Otherwise it is stopped at the last h1 point,
    /// facing eb3 in scene 9 and eb1 otherwise.
    /// </summary>
    private void _CreateCharis(bool move)
    {
        if (myParty.Count == 0)
        {
            GdUnit gdUnit = DataManager.instance.GdUnitInfo[UNIT_1_ID];

            EvriViaUnit unit = EvriViaObjectMaker.MakeHeroUnit(
                new UdUnit()
                {
                    unitId = gdUnit.id,
                    unitSeq = -gdUnit.id,
                    unitLevel = 1,
                    unitStr = (int)gdUnit.unitStr,
                    unitDex = (int)gdUnit.unitDex,
                    unitInt = (int)gdUnit.unitInt,
                    unitCon = (int)gdUnit.unitCon,
                    skill02Lv = 1
                });

            if (unit != null)
            {
                unit.buryOnDead = false;
                AddUnit(unit, EvriViaParty.Type.My);
            }

            // The counts are reset right after creation; heroCount becomes 1 here and grows when
            // _CreateColleague adds the others.
            gamePlayManager.heroCount = myParty.Count;
            gamePlayManager.heroDeadCount = 0;
        }

        EvriViaUnit charis = myParty.members[0];

        if (move)
        {
            charis.cachedTransform.position = helper.h1[0].position;
        }
        else
        {
            charis.Stop();
            charis.cachedTransform.position = helper.h1[helper.h1.Length - 1].position;
            if (helper.scene == 9)
            {
                charis.cachedTransform.LookAt(helper.eb3);
            }
            else
            {
                charis.cachedTransform.LookAt(helper.eb1);
            }
        }
    }

    /// <summary>
    /// Spawns the round 1 wave only when no enemy is alive, so the calls from _S4_2 and _S4_3 keep
    /// the wave spawned in _S4_1. A zero id leaves its ep1 slot empty. Each unit is placed at its
    /// spawn point facing the hero's last h1 spot, with its nav mesh off and a 1 s position tween
    /// to that same point. It joins the enemy party before its recall effect is shown or hidden.
    /// </summary>
    private void _CreateMonsterRound1(bool move)
    {
        if (otherParty.aliveCount == 0)
        {
            for (int i = 0, cnt = Global.TUTORIAL_NPC_ID.Length; i < cnt; i++)
            {
                int npcId = Global.TUTORIAL_NPC_ID[i];
                if (npcId == 0) continue;

                GdNpc gdNpc = DataManager.instance.GdNpcInfo[npcId];

                Vector3 pos = helper.ep1[i].position;

                EvriViaUnit unit = EvriViaObjectMaker.MakeNPCUnit(gdNpc, 1);
                if (unit != null)
                {
                    unit.cachedTransform.position = pos;
                    unit.cachedTransform.LookAt(helper.h1[helper.h1.Length - 1]);
                    unit.enablesNavMeshComponent = false;
                    Go.to(unit.cachedTransform, 1f, new GoTweenConfig().position(pos));

                    AddUnit(unit, EvriViaParty.Type.Other);

                    if (move)
                    {
                        unit.ShowEffect("Fx_recall", null, 2f);
                    }
                    else
                    {
                        unit.HideEffect("Fx_recall");
                    }
                }
            }
        }
    }

    #endregion
}
