/*
 * Runs the game's platform-facing wrappers, for login, purchase and tracking, inside a fresh
 * engine loop whose only scene is "Town" with a UI Root. Each test gets its own temporary
 * DataPath. Dispose resets the loop, restores the resources root and reloads the configuration, so
 * a test that swaps Configuration.json can't affect the next one. The login test borrows
 * PlatformTests' server and waiting helpers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using com.adjust.sdk;
using EVDANO.Renrelia;
using Servers.Game;
using Servers.Launching;
using Toast.Analytics;
using UnityEngine;
using Xunit;

/// <summary>
/// 005's callers of the platform plugin: the RENRELIA login module through the facade and part 002 to the
/// stand-in launch server, the billing stand-in, and the analytics and attribution stand-ins.
/// </summary>
public class PlatformFacadeTests : IDisposable
{
    /// <summary>
    /// CallerFilePath supplies this source file's path, so Root is the directory above the tests
    /// folder wherever the tests run.
    /// </summary>
    static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    public PlatformFacadeTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        // A new GUID per instance keeps tests from sharing written files.
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "platform-facade-tests-" + Guid.NewGuid().ToString("N"));
        EngineLoop.RegisterScene("Town", () => new GameObject("UI Root").AddComponent<UIRoot>());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        // One step runs the scene load before the test starts.
        EngineLoop.Step();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        ReloadConfiguration();
    }

    /// <summary>
    /// The Configuration is read once and kept, its text cached too once the asset cache is on: this makes
    /// the next read take the file again.
    /// </summary>
    internal static void ReloadConfiguration()
    {
        // The asset cache is cleared as well, or the reload would get the cached text back.
        EvriViaAssetCache.RemoveCachedAsset(string.Empty, "Configuration");
        var type = typeof(EvriViaConfiguration);
        // Replaces the static _form with a fresh instance of the nested _Form, so no setting from
        // the previous read remains.
        type.GetField("_form", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Activator.CreateInstance(type.GetNestedType("_Form", BindingFlags.NonPublic)));
        // With _load false, the next access reads the file again.
        type.GetField("_load", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
    }

    [Fact]
    public void HangameServer_SelectsRenreliaModule_WhichLogsInAsGuestThrough002()
    {
        // a Configuration naming the JP beta server, as a build for it ships
        string resources = Path.Combine(EngineLoop.DataPath, "Resources");
        Directory.CreateDirectory(resources);
        // The copied Configuration differs only in the server name, which decides the login module
        // chosen.
        File.WriteAllText(Path.Combine(resources, "Configuration.json"),
            File.ReadAllText(Path.Combine(EngineLoop.ResourcesRoot, "Configuration.json")).Replace("Beltelin_InServer", "HangameJP_BetaServer"));
        EngineLoop.ResourcesRoot = resources;
        // The reload must follow the root change, or the configuration already read would stay in
        // use.
        ReloadConfiguration();
        RENRELIAUnityPlugin.GameNo = 10427;     // the plugin's settings asset
        RENRELIAUnityPlugin.GameId = "game";
        using (LaunchingServer server = PlatformTests.StartServer())
        {
            // The zone address the plugin uses is pointed at the local server.
            PlatformTests.SetZoneAddress("DOMAIN_LH_REAL_TOAST", server.Address);

            EvriViaLoginManager.Init();
            Assert.True(EvriViaLoginManager.InitRENRELIA());
            bool serviceReady = false;
            EvriViaLoginManager.InitRENRELIAService(() => serviceReady = true);
            Assert.True(PlatformTests.RunUntil(() => serviceReady));

            bool? success = null;
            EvriViaLoginManager.RENRELIALogin("", (ok, code, msg) => success = ok);
            // The login waits on the terms web view; answering it as agreed lets the login go on.
            RENRELIAUtil.PendingJogaWebView.onResult(RENRELIAUtil.RENRELIAJogaResult.RENRELIA_JOGA_AGREED);     // the user agrees to the terms
            Assert.True(PlatformTests.RunUntil(() => success != null));
            PlatformTests.AwaitLoginReport(server);

            Assert.True(success.Value);
            Assert.True(RENRELIACore.IsLoggedIn);
            // The ticket's third '^' field names the server session; its member number must be the
            // login's sNo.
            Assert.Equal(server.Session(EvriViaLoginManager.authTicket.Split('^')[2]).MemberNo.ToString(), EvriViaLoginManager.sNo);
            Assert.Equal("GUEST", EvriViaLoginManager.loginType);
        }
    }

    [Fact]
    public void Purchase_EndsUnpaid_AndSendsNoBuyDia()
    {
        // The game server listens on the port the configuration names, so the purchase's requests
        // would reach it.
        using (GameServer game = GameServer.Start(EvriViaConfiguration.port))
        {
            EvriViaIAPHelper.Init();
            EvriViaIAPHelper.Purchase(new GdStoreDia { itemId = "dia_20" });
            // One second of wall time is stepped, since the purchase answer comes asynchronously.
            for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 1000; Thread.Sleep(5))
                EngineLoop.Step();

            Assert.Equal(LocalizationManager.GT_Etc("shop_error_buy"), UnityEngine.Object.FindObjectOfType<EvriViaUIPopup>().messageLabel.text);
            // An unpaid purchase must show the buy error and never ask the game server for
            // diamonds.
            Assert.DoesNotContain("Store/BuyDia", game.Calls);
        }
    }

    [Fact]
    public void AppTracker_InitAndLevelUp_ReachAnalyticsAndAttribution()
    {
        EvriViaAppTracker.Init();
        // A step runs between Init and StartTracking.
        EngineLoop.Step();
        EvriViaAppTracker.StartTracking();
        EvriViaAppTracker.TraceLevelUp(10);

        Assert.Equal(EvriViaConfiguration.toastAppKey, GameAnalytics.AppKey);
        Assert.Equal("traceLevelUp(10)", GameAnalytics.Calls[GameAnalytics.Calls.Count - 1]);
        // Reaching level 10 sends the rank-10 event token to attribution, the last event recorded.
        Assert.Equal("ADJUST_EVENT_TOKEN_RANK_10", Adjust.Events[Adjust.Events.Count - 1].EventToken);
    }
}
