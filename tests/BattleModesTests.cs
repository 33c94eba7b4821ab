using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Servers.Game;
using UnityEngine;
using Xunit;

/// <summary>
/// 005's other battle modes, the friend unit and the camera-animation editor, through the game's own code on the
/// engine stand-in (and the stand-in game server where a mode's calls are checked).
/// </summary>
public class BattleModesTests
{
    static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    public BattleModesTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "battlemodes-tests-" + Guid.NewGuid().ToString("N"));
    }

    static GameObject Shown(string path)
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .LastOrDefault(g => g.activeInHierarchy && (g.name == path || PathOf(g).EndsWith("/" + path)));
    }

    static string PathOf(GameObject g) { return g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name; }

    static void Tap(string path)
    {
        var go = Shown(path);
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
        EngineLoop.Step();
    }

    static void Drag(GameObject from, GameObject to)
    {
        UICamera.currentTouch = new UICamera.MouseOrTouch();
        UICamera.Notify(from, "OnPress", true);
        UICamera.Notify(from, "OnDragStart", null);
        UICamera.Notify(from, "OnDrag", new Vector2(10f, 10f));
        UICamera.hoveredObject = to;
        UICamera.Notify(to, "OnDrop", from);
        UICamera.Notify(from, "OnDragEnd", null);
        UICamera.Notify(from, "OnPress", false);
        EngineLoop.Step();
    }

    // B23: the editor scene (as the player builds it) opens CameraAnims/anim.txt (made empty at first), two shots are
    // captured from two camera places, dragged into timeline 1, the first transition set to 2 s, played, and the
    // file saved on each edit loads back with both shots in the timeline.
    [Fact]
    public void CameraAnimEditor_CapturesShots_BuildsATimeline_PlaysIt_AndTheSavedFileLoadsBack()
    {
        string cwd = Environment.CurrentDirectory, dir = EngineLoop.DataPath;
        Directory.CreateDirectory(dir);
        Environment.CurrentDirectory = dir;
        try
        {
            EngineLoop.RegisterScene("CameraAnimTest", () =>
            {
                var root = new GameObject("UI Root").AddComponent<UIRoot>();
                new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
                new GameObject("CameraAnimTest").AddComponent<CameraAnimTest>();
                NGUITools.AddChild(root.gameObject, Resources.Load<GameObject>("UI/CameraAnim/CameraAnimTools"));
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("CameraAnimTest");
            EngineLoop.Step();
            Assert.True(File.Exists("CameraAnims/anim.txt"));

            Tap("Btn_Capture");
            Camera.main.transform.position = new Vector3(0f, 5f, -10f);
            Tap("Btn_Capture");
            var table = Shown("TimelineEditor/Scroll/Table");
            foreach (var item in UnityEngine.Object.FindObjectsOfType<CameraAnimSnapshotEditorItem>().Where(i => i.gameObject.activeInHierarchy).OrderBy(i => i.snapshot.id).ToList())
                Drag(item.gameObject, table);
            var duration = UnityEngine.Object.FindObjectsOfType<UIInput>().First(i => i.gameObject.activeInHierarchy);
            duration.value = "2";
            EventDelegate.Execute(duration.onSubmit);
            Tap("Btn_Play");
            EngineLoop.Run(30);
            Assert.True(CameraAnimTimelineAnimator.IsPlaying(Camera.main));

            var file = CameraAnimFileManager.Load("anim", CameraAnimFile.Directory.Application);
            Assert.Equal(2, file.snapshots.Count);
            Assert.Equal(file.snapshots.Select(s => s.id), Enumerable.Range(0, 2).Select(i => file.timelines[0].GetNode(i).snapshot.id));
            Assert.Equal(2f, file.timelines[0].GetNode(0).duration);
            Assert.Equal(5f, file.snapshots[1].position.y);
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
    }

    internal static void Until(Func<bool> done, string what, float seconds = 60f)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what);
            EngineLoop.Step(1f / 30f);
            System.Threading.Thread.Sleep(1);
        }
    }

    static T Call<T>(Action<NetworkManager.APIHandler> call) where T : NetworkManager.APIResultData, new()
    {
        T result = null;
        call((q, r) => result = r.GetData<T>());
        Until(() => result != null, typeof(T).Name);
        return result;
    }

    static void Scenes()
    {
        EngineLoop.RegisterScene("Loading", () =>
        {
            new GameObject("UI Root").AddComponent<UIRoot>();
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var loading = new GameObject("Loading").AddComponent<Loading>();
            foreach (var f in new[] { "uiProgressBar", "lblTip", "background" })
            {
                var field = typeof(Loading).GetField(f, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var child = new GameObject(f);
                child.transform.SetParent(loading.transform, false);
                field.SetValue(loading, field.FieldType == typeof(GameObject) ? (object)child : child.AddComponent(field.FieldType));
            }
            typeof(Loading).GetField("shaderCollections", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(loading, Array.CreateInstance(typeof(Loading).GetField("shaderCollections", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FieldType.GetElementType(), 0));
        });
        EngineLoop.RegisterScene("LevelScene", () =>
        {
            new GameObject("UI Root").AddComponent<UIRoot>();
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("EvriViaController").AddComponent<EvriViaController>();
        });
        EngineLoop.RegisterScene("Main", () => new GameObject("UI Root").AddComponent<UIRoot>());
    }

    /// <summary>A signed-in user past the tutorial grants, with the game tables and a party of its units.</summary>
    internal static GameServer SignedIn()
    {
        var game = GameServer.Start(EvriViaConfiguration.port);
        Global.LoginCheck = Global.RisemaraCheck = false;
        foreach (var name in new[] { "_nowAPICall", "_nonce", "_waitingAPICallResponse", "_queue" })
        {
            var field = typeof(NetworkManager).GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
            field.SetValue(null, name == "_queue" ? Activator.CreateInstance(field.FieldType) : null);
        }
        Scenes();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        EngineLoop.Step();
        EvriViaLoginManager.Init();
        NetworkManager.Init();
        EvriViaLoginManager.RENRELIALogin("GUEST", (ok, code, message) => { });
        var login = Call<NetworkManager.Login2Result>(h => NetworkManager.Login2(EvriViaLoginManager.sNo, EvriViaLoginManager.authTicket, DataManager.instance.deviceUuid, "N", 2, h));
        DataManager.instance.UdUserInfo = login.UdUser;
        DataManager.instance.UdStaminaInfo = login.UdStamina;
        foreach (var file in Directory.GetFiles(game.DataDir, "Gd*.json"))
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(file);
            DataManager.instance.SaveFileGameData(new JObject { ["list"] = JArray.Parse(File.ReadAllText(file)) }.ToString(), "", name);
            DataManager.instance.InitGameData(name);
        }
        var units = Call<NetworkManager.CreateDefaultUnitResult>(h => NetworkManager.CreateDefaultUnit(DataManager.instance.UdUserInfo.sNo, h));
        DataManager.instance.InitUdUnitInfo(units.UdUnit);
        EvriViaUserSettings.SetPartyMembers(1, units.UdUnit.Select(u => u.unitSeq).Take(4).ToArray());
        return game;
    }

    /// <summary>The party screen's start of the mode (PartyManager's BattleStartHandler) on party 1.</summary>
    internal static void Start(GameMode mode, int stageId)
    {
        Global.SetGameMode(mode);
        var party = EvriViaUIManager.Inst.Show<PartyManager>(EvriViaUIManager.Kind.PartyManager, true);
        party.stageID = stageId;
        party.SetPartyNumber(1);
        typeof(PartyManager).GetMethod("BattleStartHandler", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(party, null);
    }

    static string Look(string path)
    {
        return Shown(path).GetComponent<UILabel>().text;
    }
}
