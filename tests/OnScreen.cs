using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Servers.Cdn;
using Servers.Chat;
using Servers.Game;
using UnityEngine;
using Xunit;

/// <summary>What the area tests share with the player's taps: the engine stepped until a thing shows, a shown object
/// found by the end of its path, and a finger's tap as NGUI's camera delivers it.</summary>
static class OnScreen
{
    public static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    /// <summary>The engine as a new launch of the app has it: the project's resources, a data folder of its own, the
    /// game's static state reset.</summary>
    public static void NewEngine(string name)
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), name + "-tests-" + Guid.NewGuid().ToString("N"));
        NewLaunch.Reset();
    }

    public static void Until(Func<bool> done, string what)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out waiting for " + what);
            EngineLoop.Step(1f / 30f);
            Thread.Sleep(2);
        }
    }

    public static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

    /// <summary>The newest shown object (its collider, if any, on) whose path ends with the given one, as the player's taps find it.</summary>
    public static GameObject Shown(string path)
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.activeInHierarchy && ("/" + PathOf(t)).EndsWith("/" + path)
                && (t.GetComponent<Collider>() == null || t.GetComponent<Collider>().enabled))
            .Select(t => t.gameObject).LastOrDefault();
    }

    public static string Text(string path) { return Shown(path).GetComponent<UILabel>().text; }

    /// <summary>A finger's tap, once the object shows and no touch blocker covers it: OnPress, OnClick as NGUI's camera delivers them.</summary>
    public static void Tap(string path)
    {
        GameObject go = null;
        Until(() => (go = Shown(path)) != null && !UICamera.IsCovered(go), path);
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
        EngineLoop.Step(1f / 30f);
    }

    /// <summary>NGUI's drag and drop of one object onto another, the drag's move in screen pixels as the player's taps give it.</summary>
    public static void Drag(string from, string to)
    {
        GameObject a = null, b = null;
        Until(() => (a = Shown(from)) != null && (b = Shown(to)) != null, from + " and " + to);
        var root = NGUITools.FindInParents<UIRoot>(a);
        UICamera.Notify(a, "OnPress", true);
        UICamera.Notify(a, "OnDragStart", null);
        UICamera.Notify(a, "OnDrag", (Vector2)root.transform.InverseTransformVector(b.transform.position - a.transform.position) / root.pixelSizeAdjustment);
        UICamera.hoveredObject = b;
        UICamera.Notify(b, "OnDrop", a);
        UICamera.Notify(a, "OnDragEnd", null);
        UICamera.Notify(a, "OnPress", false);
        UICamera.hoveredObject = null;
    }
}

/// <summary>A test class's stand-in game, chat and CDN servers on the loopback ports the Configuration names, the
/// engine and the game's static state as a new launch has them, and the scenes' roots as the player builds them.</summary>
public abstract class OnServers : IDisposable
{
    protected readonly GameServer game;
    protected readonly ChatServer chat;
    protected readonly CdnServer cdn;

    protected OnServers(string name, params string[] scenes)
    {
        OnScreen.NewEngine(name);
        try
        {
            game = GameServer.Start(EvriViaConfiguration.port);
            chat = ChatServer.Start(EvriViaConfiguration.chatPort);
            cdn = CdnServer.Start(int.Parse(EvriViaConfiguration.cdn.Split(':')[1]));
        }
        catch
        {
            Dispose();
            throw;
        }
        Global.LoginCheck = Global.RisemaraCheck = false;
        foreach (var scene in scenes)
            EngineLoop.RegisterScene(scene, () =>
            {
                new GameObject("UI Root").AddComponent<UIRoot>();
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                if (scene == "Main") new GameObject("EvriViaMain").AddComponent<EvriViaMain>();
            });
    }

    /// <summary>A user past the tutorial, with the quest to stage 1-6 done and the town's equip lesson not (its login ends on
    /// the world map), holding three starting units.</summary>
    protected GameServer.User SignUpPastTutorial(string nickname)
    {
        var user = game.SignUp(SystemInfo.deviceUniqueIdentifier.ToLower().Replace("-", ""));
        user.Info["nickname"] = nickname;
        user.Info["statusTutorial"] = UdUser.TUTORIAL_COMPLETE;
        user.Info["statusTutorial2"] = 1L << (int)TutorialFlags.Quest1_6;
        for (int i = 1; i <= 3; i++)
            user.List("UdUnit").Add(new Newtonsoft.Json.Linq.JObject { ["unitSeq"] = 500 + i, ["unitId"] = 101000 + i, ["unitGrade"] = 1, ["unitLevel"] = 1 });
        user.Info["userDelegateUnit"] = user.Info["userLeaderUnit"] = 501;
        return user;
    }

    /// <summary>The app started and the user logged in to the world map; a new device plays the prologue during its first
    /// download: read through.</summary>
    protected void LoginToWorldMap()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        OnScreen.Tap("Login/GameStart");
        OnScreen.Tap("Popup/OK");
        bool guide = false;   // the world map's guide to Town (tutorial_19_gotown2), read on the map while TownEquip is open
        OnScreen.Until(() =>
        {
            var next = OnScreen.Shown("Scenario/Next");
            if (next != null)
            {
                guide = OnScreen.Shown("StageIdx_1001") != null;
                UICamera.Notify(next, "OnClick", null);
            }
            return guide;
        }, "the world map's stages and its guide");
    }

    public void Dispose()
    {
        EvriViaChatManager.Cleanup(true);
        EngineLoop.Reset();
        game?.Dispose();
        chat?.Dispose();
        cdn?.Dispose();
    }
}
