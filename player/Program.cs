// The start: does the engine's part of starting the built game. Sets the data and Resources folders, registers the
// scene table (which root objects and components each scene holds, with the inspector fields their code
// dereferences set to blank objects), loads "Splash" (or --scene NAME, as the editor plays one scene) and runs frames
// until Application.Quit, the frame count, or the end of a failed taps file.
//   mono Player.exe [--frames N | --seconds S] [--fast] [--data DIR] [--resources DIR] [--scene NAME]
//                   [--taps FILE | --login [--nickname NAME]]
// --taps FILE: the touches of a player, one a line (Taps.cs). --login: the taps of a new user logging in: the start
// button, the nickname popup (NAME, default "Player01") and the download confirmation; a returning user gets the first.
// Game components are looked up by name in the Game assembly, so a scene whose script is still out of the build is
// reported ("cannot build scene ...") instead of failing the player's own build.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Program
{
    static readonly Assembly Game = typeof(EngineLoop).Assembly;
    static bool _failed;

    static int Main(string[] args)
    {
        const float dt = 1f / 30f;
        int frames = 600;
        bool fast = false;
        string data = null, resources = null, nickname = null, scene = "Splash", tapsFile = null;
        bool login = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--seconds": frames = (int)Math.Ceiling(float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture) / dt); break;
                case "--fast": fast = true; break;
                case "--data": data = args[++i]; break;
                case "--resources": resources = args[++i]; break;
                case "--login": login = true; break;
                case "--nickname": nickname = args[++i]; break;
                case "--scene": scene = args[++i]; break;
                case "--taps": tapsFile = args[++i]; break;
                default: Console.Error.WriteLine("usage: Player.exe [--frames N | --seconds S] [--fast] [--data DIR] [--resources DIR] [--scene NAME] [--taps FILE | --login [--nickname NAME]]"); return 2;
            }
        }
        var exeDir = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetEntryAssembly().Location));
        EngineLoop.Reset();
        EngineLoop.DataPath = Path.GetFullPath(data ?? Path.Combine(exeDir, "data"));
        EngineLoop.ResourcesRoot = resources != null ? Path.GetFullPath(resources) : FindResources(exeDir) ?? FindResources(Environment.CurrentDirectory);
        Console.WriteLine("player: data " + EngineLoop.DataPath + ", resources " + (EngineLoop.ResourcesRoot ?? "(not found)"));

        EngineLoop.RegisterScene("Splash", () =>
        {
            var splash = Make("Splash", "Splash");
            if (splash == null) return;
            Blank(splash, "drametorLogo");
            Blank(splash, "beltelinLogo");
        });
        EngineLoop.RegisterScene("Main", () =>
        {
            Make("UI Root", "UIRoot");
            var cam = Make("Main Camera", "UnityEngine.Camera");
            if (cam != null) cam.gameObject.tag = "MainCamera";
            Make("EvriViaMain", "EvriViaMain");
        });
        EngineLoop.RegisterScene("Loading", () =>
        {
            Make("UI Root", "UIRoot");
            var cam = Make("Main Camera", "UnityEngine.Camera");
            if (cam != null) cam.gameObject.tag = "MainCamera";
            var loading = Make("Loading", "Loading");
            if (loading == null) return;
            Blank(loading, "uiProgressBar");
            Blank(loading, "lblTip");
            Blank(loading, "background");
            Empty(loading, "shaderCollections");
        });
        Action battle = () =>
        {
            Make("UI Root", "UIRoot");
            var cam = Make("Main Camera", "UnityEngine.Camera");
            if (cam != null) cam.gameObject.tag = "MainCamera";
            Make("EvriViaController", "EvriViaController");
        };
        EngineLoop.RegisterScene("TutorialBattle", battle);
        // every stage: SceneManager.NextScene sends each to LevelScene through Loading
        EngineLoop.RegisterScene("LevelScene", battle);
        // the prologue, loaded additively during a new user's first download (EvriViaLoginUI._PrologueStart)
        EngineLoop.RegisterScene("TutorialPrologue", () =>
        {
            var prologue = Make("TutorialPrologue", "EvriViaTutorialPrologue");
            if (prologue == null) return;
            foreach (var field in new[] { "SM1", "SM2", "SM3", "S5", "SM2_Effect", "SM1_Black2", "SM2_Black2", "SM3_Black2", "cam" }) Blank(prologue, field);
        });
        // the town shown inside the tutorial battle, loaded additively (EvriViaModeTutorial._S2)
        EngineLoop.RegisterScene("TownTutorial", () =>
        {
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        });
        // the world map's roots; the game itself never loads "World": Loading turns it into Main, whose EvriViaMain
        // instantiates the map (WorldObj/WorldMap) and calls its controller's Init
        EngineLoop.RegisterScene("World", () =>
        {
            Make("UI Root", "UIRoot");
            var cam = Make("Main Camera", "UnityEngine.Camera");
            if (cam != null) cam.gameObject.tag = "MainCamera";
            var world = new GameObject("WorldObj");
            var map = Make("WorldMap", "EvriViaWorldMapController");
            if (map == null) return;
            map.transform.SetParent(world.transform, false);
            foreach (var field in new[] { "worldMap2D", "worldMap3D" })
            {
                Blank(map, field);
                var view = (Component)map.GetType().GetField(field).GetValue(map);
                foreach (var part in new[] { "mainCamera", "camRoot", "normalStageParent" }) Blank(view, part);
            }
            // the map opens in 3D (EvriViaWorldMapController.ChangeView)
            ((Component)map.GetType().GetField("worldMap2D").GetValue(map)).gameObject.SetActive(false);
        });
        EngineLoop.RegisterScene("CameraAnimTest", () =>
        {
            var root = Make("UI Root", "UIRoot");
            var cam = Make("Main Camera", "UnityEngine.Camera");
            if (cam != null) cam.gameObject.tag = "MainCamera";
            Make("CameraAnimTest", "CameraAnimTest");
            if (root != null) NGUITools.AddChild(root.gameObject, Resources.Load<GameObject>("UI/CameraAnim/CameraAnimTools"));
        });
        EngineLoop.RegisterScene("Town", () =>
        {
            var root = Make("UI Root", "UIRoot");
            if (root != null) new GameObject("Camera").AddComponent<Camera>().transform.SetParent(root.transform, false);
            var dummy = new GameObject("Camera Dummy");
            var holder = new GameObject("GameObject");
            holder.transform.SetParent(dummy.transform, false);
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.transform.SetParent(holder.transform, false);
            new GameObject("TownIsland");
            var town = Make("TownMgr", "TownMgr");
            if (town == null) return;
            Blank(town, "_goBuildParent");
            Blank(town, "_goParent");
            var view = new GameObject("View");
            new GameObject("Target").transform.SetParent(view.transform, false);
            town.GetType().GetField("viewTf").SetValue(town, view.transform);
        });

        Taps taps = tapsFile != null ? new Taps(File.ReadAllLines(tapsFile)) : login ? Taps.Login(nickname ?? "Player01") : null;
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        var clock = Stopwatch.StartNew();
        int run = 0;
        for (; run < frames && !EngineLoop.QuitRequested && (taps == null || !taps.Failed); run++)
        {
            EngineLoop.Step(dt);
            if (taps != null) taps.Frame(dt);
            if (!fast)
            {
                var ahead = (run + 1) * dt * 1000 - clock.ElapsedMilliseconds;
                if (ahead > 0) System.Threading.Thread.Sleep((int)ahead);
            }
        }
        Console.WriteLine("player: " + run + " frames, scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + (EngineLoop.QuitRequested ? ", quit" : ""));
        // the app ends here, with the game's own threads (chat connection, loaders) still running
        bool tapsLeft = taps != null && !taps.Done && !taps.Failed;
        if (tapsLeft) Console.WriteLine("taps: not done when the run ended: " + taps.Pending);
        Environment.Exit(_failed || (taps != null && !taps.Done) ? 1 : 0);
        return 0;
    }

    static string FindResources(string dir)
    {
        for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
        {
            var p = Path.Combine(d.FullName, "005_CytaTec", "Resources");
            if (Directory.Exists(p)) return p;
        }
        return null;
    }

    /// <summary>A root object holding the named component; null (and the reason printed) when the type is not built.</summary>
    static Component Make(string objectName, string typeName)
    {
        var type = Game.GetType(typeName);
        if (type == null || !typeof(Component).IsAssignableFrom(type))
        {
            _failed = true;
            Console.WriteLine("player: cannot build scene '" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "': component " + typeName +
                              " is not in the Game assembly (its source file is still out of the build)");
            return null;
        }
        return new GameObject(objectName).AddComponent(type);
    }

    /// <summary>Sets an array inspector field of a component to an empty array.</summary>
    static void Empty(Component owner, string field)
    {
        var f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        f.SetValue(owner, Array.CreateInstance(f.FieldType.GetElementType(), 0));
    }

    /// <summary>Sets an inspector field of a component to a blank child object carrying a component of the field's type.</summary>
    static void Blank(Component owner, string field)
    {
        var f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var type = f.FieldType;
        if (type.IsAbstract) type = Game.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract);
        var child = new GameObject(field);
        child.transform.SetParent(owner.transform, false);
        f.SetValue(owner, type == typeof(GameObject) ? (object)child : child.AddComponent(type));
    }
}
