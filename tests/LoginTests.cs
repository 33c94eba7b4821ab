/*
 * Walks the login as a player would, through Main, Loading and then Town or the tutorial, by
 * tapping the UI that is shown and stepping frames, against the servers OnServers starts. Each
 * test reads the game server's Calls to check which requests were made and in what order, and its
 * user records to check what was stored. TapStart and DownloadAndEnter take a fresh device from
 * the start button through the download popup and prologue to a scene change. SignIn and CountMail
 * instead call NetworkManager directly to test signed requests, nonce reset and retry.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Servers.Game;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// 005's login and its NetworkManager jobs through the game's own code on the engine stand-in, against the stand-in
/// game, chat and CDN servers started here on the loopback ports the Configuration names.
/// </summary>
public class LoginTests : OnServers
{
    public LoginTests() : base("login", "Main", "Loading", "Town") { }

    static T Shown<T>() where T : Component
    {
        // Only objects active in the hierarchy count, so a popup that is built but hidden reads as
        // not shown; with none, the result is null and Until keeps waiting.
        return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
    }

    static EvriViaUIPopup Popup() { return Shown<EvriViaUIPopup>(); }

    /// <summary>A finger's tap on a view's object, as NGUI's camera delivers it: the editor-wired handlers run.</summary>
    static void Tap(Component on)
    {
        // Press, release, then click, the order in which a real tap arrives, so a handler wired to
        // any of the three runs.
        UICamera.Notify(on.gameObject, "OnPress", true);
        UICamera.Notify(on.gameObject, "OnPress", false);
        UICamera.Notify(on.gameObject, "OnClick", null);
    }

    /// <summary>Main loaded and the start button shown, then tapped.</summary>
    static EvriViaLoginUI TapStart()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        EvriViaLoginUI login = null;
        // The wait lasts until every collider under the start button is enabled, so the tap lands
        // only once the button takes input.
        Until(() => (login = Shown<EvriViaLoginUI>()) != null && login.objGameStart.GetComponentsInChildren<Collider>().All(c => c.enabled), "the start button");
        Tap(login.objGameStart.transform);
        return login;
    }

    /// <summary>Taps through the download confirmation (every fresh data folder downloads the bundles) up to LoadingEnd's scene change.</summary>
    static void DownloadAndEnter(string scene)
    {
        Until(() => Popup() != null, "the download popup");
        // The localized download title on the OK button tells this popup apart from others, such
        // as the retry popup.
        Assert.Equal(LocalizationManager.GT_Etc("download"), Popup().info.okTitle);
        Tap(Popup().okButton);
        // a device's first download plays the prologue, read through to its end
        Until(() =>
        {
            var prologue = EvriViaScenarioUI.current;
            // The prologue comes only with a first download, so Next is tapped only while one is
            // playing, and the wait ends on the scene change either way.
            if (prologue != null && prologue.isPlaying)
                Tap(prologue.transform.Find("Next"));
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == scene;
        }, "scene " + scene);
        Assert.True(Global.LoginCheck);
        // A bundle file under persistentDataPath shows that the download wrote into this test's
        // data folder.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "GameAssets", "UI", "A_AtlasCH.bin")));
    }

    [Fact]
    public void NewUser_LogsInNamesItselfAndGoesToTheTutorialBattle()
    {
        TapStart();
        EvriViaUINicknamePopup nick = null;
        Until(() => (nick = Shown<EvriViaUINicknamePopup>()) != null, "the nickname popup");
        nick.input.value = "Hero01";
        Tap(nick.okButton);
        DownloadAndEnter("Loading");

        Assert.Equal("TutorialBattle", Loading.nextSceneName);
        // The first three calls in order are the version check, Login2 and the game data tables,
        // and the nickname call comes last.
        Assert.Equal(new[] { "GameData/GetVersion", "User/Login2", "GameData/ListGameData" }, game.Calls.Take(3));
        Assert.Equal("User/CreateNickname", game.Calls.Last());
        var user = game.Find(EvriViaLoginManager.sNo);
        Assert.Equal(("Hero01", 1), ((string)user.Info["nickname"], (int)user.Info["statusTutorial"]));
        Assert.Equal("Hero01", DataManager.instance.UdUserInfo.nickname);
        // A nonzero id for that entry shows that ListGameData filled GdUnitInfo.
        Assert.True(DataManager.instance.GdUnitInfo[900001].id != 0);
    }

    [Fact]
    public void ReturningUser_LoadsTheUserDataAndGoesToTown()
    {
        // Derived as the login derives it, the device id lower-cased with dashes removed, so the
        // record made here is the one the login finds.
        var sNo = SystemInfo.deviceUniqueIdentifier.ToLower().Replace("-", "");
        var known = game.SignUp(sNo);
        known.Info["nickname"] = "Back01";
        // A completed tutorial sends the login to Town instead of TutorialBattle.
        known.Info["statusTutorial"] = UdUser.TUTORIAL_COMPLETE;
        known.List("UdUnit").Add(new Newtonsoft.Json.Linq.JObject { ["unitSeq"] = 7, ["unitId"] = 101001, ["unitLevel"] = 3 });

        TapStart();
        DownloadAndEnter("Town");

        // Skip(2) passes the two calls that start every login, GetVersion and Login2; the next 13
        // are the user data loads in the order the client makes them.
        Assert.Equal(new[] { "User/CheckAttention", "Mail/CountMail", "Unit/ListUnit", "Equip/ListEquip", "Item/ListItem", "Item/ListScroll",
            "Item/ListBoosterItem", "Quest/InfoQuest", "Town/ListTownStructure", "Town/ListTown", "Formation/ListFormation",
            "Mission/ListMissionGeneral", "Mission/ListMissionPeriod" }, game.Calls.Skip(2).Take(13));
        Assert.DoesNotContain("User/CreateNickname", game.Calls);
        Assert.Equal(("Back01", 3), (DataManager.instance.UdUserInfo.nickname, DataManager.instance.UdUnitInfo[7].unitLevel));
        Assert.True(Global.NewMail);
    }

    [Fact]
    public void Maintenance_StopsTheLoginWithItsPopup()
    {
        game.Maintenance = "Back at noon";
        var login = TapStart();
        Until(() => Popup() != null, "the maintenance popup");

        Assert.Equal("Back at noon", Popup().info.message);
        // Only GetVersion reached the server, so Login2 was never sent.
        Assert.Equal(new[] { "GameData/GetVersion" }, game.Calls);
        Tap(Popup().okButton);
        Until(() => login.objGameStart.GetComponentsInChildren<Collider>().All(c => c.enabled), "the start button again");
        // Tapping OK restored the start button without sending anything more.
        Assert.Equal(new[] { "GameData/GetVersion" }, game.Calls);
    }

    /// <summary>Signed in as the login module does, with the nonce Login2 hands out.</summary>
    void SignIn()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
        EngineLoop.Step();
        EvriViaLoginManager.Init();
        NetworkManager.Init();
        // The callback is ignored; the call is made for the sNo and authTicket it sets, which
        // Login2 uses next.
        EvriViaLoginManager.RENRELIALogin("GUEST", (ok, code, message) => { });
        bool done = false;
        NetworkManager.Login2(EvriViaLoginManager.sNo, EvriViaLoginManager.authTicket, DataManager.instance.deviceUuid, "N", 2, (q, r) => done = true);
        Until(() => done, "Login2");
        Assert.False(string.IsNullOrEmpty(NetworkManager.nonce));
    }

    string CountMail()
    {
        string code = null;
        // A string that stays null until the answer comes, so Until can wait on it.
        NetworkManager.CountMail(EvriViaLoginManager.sNo, (q, r) => code = r.GetData<NetworkManager.CountMailResult>().Code);
        Until(() => code != null, "CountMail");
        return code;
    }

    [Fact]
    public void SignedRequest_IsAnsweredAndAStaleNonceIsResetAndReplayed()
    {
        SignIn();
        var first = NetworkManager.nonce;
        Assert.Equal("0", CountMail());
        Assert.NotEqual(first, NetworkManager.nonce);       // each answer hands out the next one
        // The server now refuses the current nonce, so the next CountMail goes through the reset
        // path.
        game.ExpireNonces();
        Assert.Equal("0", CountMail());
        // The refused CountMail is followed by ResetNonce and the same CountMail again, all inside
        // one helper call, which returns the replayed answer's code.
        Assert.Equal(new[] { "User/Login2", "Mail/CountMail", "Mail/CountMail", "User/ResetNonce", "Mail/CountMail" }, game.Calls);
    }

    [Fact]
    public void FailedRequest_ShowsTheRetryPopup_AndRetrySendsItAgain()
    {
        SignIn();
        game.Unavailable = true;
        string code = null;
        NetworkManager.CountMail(EvriViaLoginManager.sNo, (q, r) => code = r.GetData<NetworkManager.CountMailResult>().Code);
        Until(() => Popup() != null, "the retry popup");
        // While the server is unavailable, the failed CountMail ends in the retry popup with the
        // net_200 message.
        Assert.Equal(LocalizationManager.GT_Etc("net_200"), Popup().info.message);

        game.Unavailable = false;
        Tap(Popup().okButton);
        Until(() => code != null, "the call sent again");
        Assert.Equal("0", code);
        // Only one CountMail is in Calls, the one sent on Retry; the failed attempt left no entry.
        Assert.Equal(new[] { "User/Login2", "Mail/CountMail" }, game.Calls);
    }
}
