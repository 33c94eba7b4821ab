using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EVDANO.Renrelia;
using Servers.Game;
using Servers.Launching;
using UnityEngine;
using Xunit;
using static BattleModesTests;

/// <summary>
/// The tutorial after its gacha (the scenarios that move statusTutorial on, step 12 to 19) and the resume after a pause
/// (NetworkManager's resume-retry and back-to-title popups), a screen's guide played once, through the game's code against
/// the stand-in servers.
/// </summary>
public class TutorialTests : IDisposable
{
    public TutorialTests()
    {
        OnScreen.NewEngine("tutorial");
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(OnScreen.Root(), "005_CytaTec", "Resources");
        EvriViaAssetCache.RemoveCachedAsset(string.Empty, "Configuration");
        var type = typeof(EvriViaConfiguration);
        type.GetField("_form", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Activator.CreateInstance(type.GetNestedType("_Form", BindingFlags.NonPublic)));
        type.GetField("_load", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        // the language as a launch has it (Korean), until the next start loads the tables and sets the user's
        typeof(LocalizationManager).GetField("bLoaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        LocalizationManager.currentLanguage = "Kr";
    }

    /// <summary>The scenarios' bundle as a login's download leaves it (blank: the scenarios are read from Resources).</summary>
    static void ScenarioBundle()
    {
        var file = Path.Combine(EngineLoop.DataPath, "Scenario.bin");
        File.WriteAllText(file, "{}");
        var www = new WWW("file://" + file);
        Until(() => www.isDone, "the bundle");
        var bundles = (System.Collections.IDictionary)typeof(EvriViaResourceManager).GetField("_assetBundleDict", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        bundles["Scenario/Scenario"] = www.assetBundle;
    }

    // The lines as the screen shows them: in Korean, the language kept until a start (EvriViaMain) sets the user's.
    static bool Says(string path, string text) { return Shown(path) != null && Look(path) == text; }

    // Step 15: quest won, the result (after its rank-up popup) plays tutorial_10_battle_10102, whose Next sends the step.
    [Fact]
    public void QuestWonAtStep15_TheResultPlaysItsTutorial_WhoseNextMovesTheUserTo16()
    {
        using (var game = SignedIn())
        {
            ScenarioBundle();
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            user.Info["statusTutorial"] = DataManager.instance.UdUserInfo.statusTutorial = 15;
            Start(GameMode.Quest, 100101);
            End(true);
            Until(() => Shown("Popup_RankUPPopup/Btn_OK") != null, "the rank-up popup");
            Tap("Popup_RankUPPopup/Btn_OK");
            Until(() => Says("Scenario/Frame/Script", "잘 싸웠어! 다음 퀘스트가 월드맵에서 기다리고 있어."), "the result's tutorial");
            Tap("Scenario/Next");
            Until(() => DataManager.instance.UdUserInfo.statusTutorial == 16, "step 16");
            Assert.Equal(16, (int)user.Info["statusTutorial"]);
        }
    }

    // The step command runs only at its own step: the party scenario shown again at 15 sends nothing.
    [Fact]
    public void PartyScenario_MovesStep14On_ButNotAgainAt15()
    {
        using (var game = SignedIn())
        {
            ScenarioBundle();
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            user.Info["statusTutorial"] = DataManager.instance.UdUserInfo.statusTutorial = 14;
            for (int i = 0; i < 2; i++)
            {
                EvriViaScenarioUI.Show("tutorial_9_partyset_2", null, null);
                Until(() => Says("Scenario/Frame/Script", "퀘스트 전에 파티를 골라 두자."), "the party scenario");
                Tap("Scenario/Next");
                Until(() => Shown("Scenario/Next") == null && DataManager.instance.UdUserInfo.statusTutorial == 15, "the scenario's end");
            }
            Assert.Equal(15, (int)user.Info["statusTutorial"]);
            Assert.Single(game.Calls.FindAll(c => c == "User/ChangeStatusTutorial"));
        }
    }

    /// <summary>The stand-in servers and the player's scenes (Main holding EvriViaMain, whose start hooks the guides to the screens).</summary>
    sealed class Started : OnServers
    {
        public Started() : base("tutorial-guides", "Main", "Loading") { }
        public GameServer.User User(string nickname) { return SignUpPastTutorial(nickname); }
        public void Login() { LoginToWorldMap(); }
    }

    // A screen's guide: the daily screen's first open plays tutorial_31_special2, whose last step saves the SPDungeon flag
    // on the server; the second open plays none.
    [Fact]
    public void DailyScreen_FirstOpenPlaysItsGuide_AndSavesItsFlag_TheSecondPlaysNone()
    {
        using (var start = new Started())
        {
            var user = start.User("Guide01");
            start.Login();
            OnScreen.Tap("Grid_Content/Btn_Special");
            OnScreen.Until(() => Says("Scenario/Frame/Script", "今日開いているスペシャルダンジョンだよ。タブからダンジョンを選んで挑戦しよう。"), "the daily screen's guide");
            OnScreen.Tap("Scenario/Next");
            long flag = 1L << (int)TutorialFlags.SPDungeon;
            OnScreen.Until(() => ((long)user.Info["statusTutorial2"] & flag) != 0 && DataManager.instance.UdUserInfo.IsCompletedConditionalTutorial(TutorialFlags.SPDungeon), "the flag saved");
            OnScreen.Tap("SPDungeon/Btn_Close");
            OnScreen.Until(() => OnScreen.Shown("SPDungeon/Btn_Close") == null, "the daily screen closed");
            OnScreen.Tap("Grid_Content/Btn_Special");
            OnScreen.Until(() => OnScreen.Shown("SPDungeon/Btn_Close") != null, "the daily screen again");
            EngineLoop.Run(30);
            Assert.Null(OnScreen.Shown("Scenario/Next"));
        }
    }

    // The crafting screen's rune tapped (after the screen's own guide): its tooltip names it in the user's language and shows
    // its GdShortCut row's shortcuts (1 the class dungeon, 6 the store).
    [Fact]
    public void CraftMaterial_TapShowsItsTooltip_WithItsNameAndShortcuts()
    {
        using (var start = new Started())
        {
            start.User("Guide02");
            start.Login();
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Inventory_InvenSide);
            OnScreen.Tap("Inventory_InvenSide/Btn_Make");
            OnScreen.Tap("Scenario/Next");
            OnScreen.Tap("Obj_EquipInfo/Grid_Material/100201");
            var tooltip = EvriViaUIManager.Inst.GetUI<EvriViaTooltipMaterial>(EvriViaUIManager.Kind.ToolTip_Material);
            OnScreen.Until(() => tooltip.goButton.Any(b => b.activeSelf), "the shortcuts");
            Assert.Equal("ルーン", OnScreen.Text("ToolTip_Material/Label_ItemName"));
            Assert.Equal(new[] { "Btn_ClassDungeon", "Btn_Store" }, tooltip.goButton.Where(b => b.activeSelf).Select(b => b.name));
        }
    }

    /// <summary>A user past the tutorial signed in through the RENRELIA module (a HangameJP_* Configuration) and part 002.</summary>
    internal static void SignedInThroughRenrelia(LaunchingServer launching)
    {
        string resources = Path.Combine(EngineLoop.DataPath, "Resources");
        Directory.CreateDirectory(resources);
        File.WriteAllText(Path.Combine(resources, "Configuration.json"),
            File.ReadAllText(Path.Combine(EngineLoop.ResourcesRoot, "Configuration.json")).Replace("Beltelin_InServer", "HangameJP_BetaServer"));
        string shipped = EngineLoop.ResourcesRoot;
        EngineLoop.ResourcesRoot = resources;
        Assert.StartsWith("HangameJP", EvriViaConfiguration.server.ToString());     // read once and kept: the views come from the shipped folder
        EngineLoop.ResourcesRoot = shipped;
        EngineLoop.RegisterScene("Town", () => new GameObject("UI Root").AddComponent<UIRoot>());
        EngineLoop.RegisterScene("Main", () => new GameObject("UI Root").AddComponent<UIRoot>());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        EngineLoop.Step();
        RENRELIAUnityPlugin.GameNo = 10427;
        RENRELIAUnityPlugin.GameId = "game";
        PlatformTests.SetZoneAddress("DOMAIN_LH_REAL_TOAST", launching.Address);
        EvriViaLoginManager.Init();
        NetworkManager.Init();
        Assert.True(EvriViaLoginManager.InitRENRELIA());
        bool ready = false, signedIn = false;
        EvriViaLoginManager.InitRENRELIAService(() => ready = true);
        Assert.True(PlatformTests.RunUntil(() => ready));
        EvriViaLoginManager.RENRELIALogin("", (ok, code, msg) => signedIn = ok);
        RENRELIAUtil.PendingJogaWebView.onResult(RENRELIAUtil.RENRELIAJogaResult.RENRELIA_JOGA_AGREED);
        Assert.True(PlatformTests.RunUntil(() => signedIn));
        PlatformTests.AwaitLoginReport(launching);
        DataManager.instance.UdUserInfo = new UdUser { sNo = EvriViaLoginManager.sNo, statusTutorial = UdUser.TUTORIAL_COMPLETE };
    }

    /// <summary>The app paused and back: the module's resume signs in again, which waits out the core's timeout when the launch server is down.</summary>
    static void PauseAndResume()
    {
        EvriViaLoginManager.sharedInstance.OnApplicationPause(true);
        EvriViaLoginManager.sharedInstance.OnApplicationPause(false);
        Assert.True(PlatformTests.RunUntil(() => !EvriViaLoginManager.isResuming, 0.05f));
        // the failed sign-in's report goes on to the unreachable collector (then kept in the dump file) before a retry
        Assert.True(PlatformTests.RunUntil(() => File.Exists(Path.Combine(Application.persistentDataPath, "RENRELIALog.txt"))));
        EngineLoop.Run(10);
    }

    // S14: the launch server down at the resume: the retry popup, with back to title as the tutorial is done; its retry
    // once the server is back resumes the session; down again, back to title confirmed logs out and loads Main (the title).
    [Fact]
    public void Resume_WithTheLaunchServerDown_RetriesOnceItIsBack_OrGoesBackToTheTitle()
    {
        var launching = PlatformTests.StartServer();
        int port = new Uri(launching.Address).Port;
        SignedInThroughRenrelia(launching);
        launching.Dispose();

        PauseAndResume();
        Assert.True(EvriViaLoginManager.resumeFailed);
        Until(() => Shown("Popup_AccountError/Cancel") != null, "the retry popup");
        Assert.Equal(LocalizationManager.GT_Etc("login_back_title"), Look("Popup_AccountError/Cancel/Label"));
        using (var back = LaunchingServer.Start(port))
        {
            Tap("Popup_AccountError/OK");
            Assert.True(PlatformTests.RunUntil(() => !EvriViaLoginManager.isResuming));
            Assert.False(EvriViaLoginManager.resumeFailed);
            Assert.True(RENRELIACore.IsLoggedIn);
            PlatformTests.AwaitLoginReport(back);
        }

        PauseAndResume();
        Until(() => Shown("Popup_AccountError/Cancel") != null, "the retry popup");
        Tap("Popup_AccountError/Cancel");
        Until(() => Says("Popup/Message", LocalizationManager.GT_Etc("login_back_title_confirm")), "the confirmation");
        Tap("Popup/OK");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Main", "the title scene");
        Assert.Equal(string.Empty, EvriViaLoginManager.sNo);
    }
}
