// The start: does the engine's part of starting the built game. Sets the data and Resources folders, registers the
// scene table (which root objects and components each scene holds, with the inspector fields their code
// dereferences set to blank objects), loads "Splash" (or --scene NAME, as the editor plays one scene) and runs frames
// until Application.Quit, the frame count, or the end of a failed taps file.
//   mono Player.exe [--frames N | --seconds S] [--fast] [--data DIR] [--resources DIR] [--scene NAME]
//                   [--taps FILE | --login [--nickname NAME]] [--launching URL]
// --taps FILE: the touches of a player, one a line (Taps.cs). --login: the taps of a new user logging in: the start
// button, the nickname popup (NAME, default "Player01") and the download confirmation; a returning user gets the first.
// --launching URL: the launching stand-in (default http://127.0.0.1:18083/lh), where 002's zone addresses point.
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
        string launching = "http://127.0.0.1:18083/lh";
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
                case "--launching": launching = args[++i]; break;
                default: Console.Error.WriteLine("usage: Player.exe [--frames N | --seconds S] [--fast] [--data DIR] [--resources DIR] [--scene NAME] [--taps FILE | --login [--nickname NAME]] [--launching URL]"); return 2;
            }
        }
        var exeDir = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetEntryAssembly().Location));
        EngineLoop.Reset();
        EngineLoop.DataPath = Path.GetFullPath(data ?? Path.Combine(exeDir, "data"));
        EngineLoop.ResourcesRoot = resources != null ? Path.GetFullPath(resources) : FindResources(exeDir) ?? FindResources(Environment.CurrentDirectory);
        Console.WriteLine("player: data " + EngineLoop.DataPath + ", resources " + (EngineLoop.ResourcesRoot ?? "(not found)"));

        EngineLoop.RegisterScene("Splash", () =>
        {
            Make("ResolutionManager", "ResolutionManager");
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
            // the platform plug-in's object: its inspector settings, and the SDK's zone addresses (launch servers and
            // token refresh) pointed at the launching stand-in
            EVDANO.Renrelia.RENRELIAUnityPlugin.GameNo = 10427;
            EVDANO.Renrelia.RENRELIAUnityPlugin.GameId = "game";
            foreach (var f in Game.GetType("CaldaNix.Internal.OrangeGameInfo").GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.Name.StartsWith("DOMAIN_")))
                f.SetValue(null, launching + (f.Name.StartsWith("DOMAIN_KIWI_") ? "/identifier/token/refresh" : ""));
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
            var uiRoot = Make("UI Root", "UIRoot");
            // the UI camera (the HUDs place themselves through UICamera.list[0])
            if (uiRoot != null) new GameObject("Camera", typeof(Camera), typeof(UICamera)).transform.SetParent(uiRoot.transform, false);
            var cam = Make("Main Camera", "UnityEngine.Camera");
            if (cam != null) cam.gameObject.tag = "MainCamera";
            // the camera's zoom-in clip that a boss round without a boss's own camera clip plays
            if (cam != null) cam.gameObject.AddComponent<Animation>().AddClip(new AnimationClip { name = "appearmob" }, "appearmob");
            Make("EvriViaController", "EvriViaController");
        };
        EngineLoop.RegisterScene("TutorialBattle", () => { battle(); TutorialHelper(); });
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
        EngineLoop.RegisterScene("Town", () =>
        {
            var root = Make("UI Root", "UIRoot");
            // the UI camera as NGUI makes it: orthographic, a half screen height one unit (the root's scale), near plane -10
            var uiCam = root != null ? new GameObject("Camera", typeof(Camera), typeof(UICamera)).GetComponent<Camera>() : null;
            if (uiCam != null) { uiCam.orthographic = true; uiCam.orthographicSize = 1f; uiCam.nearClipPlane = -10f; uiCam.transform.SetParent(root.transform, false); }
            // the UI sits away from the town, so that the UI camera's rays (TownMgr.GetPickGo) meet no building
            if (root != null) root.transform.position = new Vector3(0f, -1000f, 0f);
            var dummy = new GameObject("Camera Dummy");
            var holder = new GameObject("GameObject");
            holder.transform.SetParent(dummy.transform, false);
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.transform.SetParent(holder.transform, false);
            var island = new GameObject("TownIsland");
            new GameObject("grid7x7").transform.SetParent(island.transform, false);
            // the island's part that a level-2 town hall opens (TownMgr.TownHallLevel)
            new GameObject("2").transform.SetParent(island.transform, false);
            if (root != null) new GameObject("ObjResource").transform.SetParent(root.transform, false);
            var nodes = new GameObject("NodesNew");
            nodes.transform.SetParent(Make("A_", "AstarPath").transform, false);
            // the roaming heroes' waypoints (EvriViaTownRoaming: more of them than the four heroes)
            foreach (var p in new[] { new Vector3(0f, 0f, 0f), new Vector3(8f, 0f, 8f), new Vector3(16f, 0f, 0f), new Vector3(8f, 0f, -8f), new Vector3(0f, 0f, -16f), new Vector3(16f, 0f, -16f) })
                new GameObject("Node") { transform = { parent = nodes.transform, localPosition = p } };
            var town = Make("TownMgr", "TownMgr");
            if (town == null) return;
            Blank(town, "_goBuildParent");
            Blank(town, "_goParent");
            Blank(town, "_goMakeBtn");
            var makeBtn = (GameObject)town.GetType().GetField("_goMakeBtn").GetValue(town);
            makeBtn.transform.SetParent(((GameObject)town.GetType().GetField("_goParent").GetValue(town)).transform, false);
            new GameObject("Sprite_OK").transform.SetParent(makeBtn.transform, false);
            new GameObject("Sprite_Cancle").transform.SetParent(makeBtn.transform, false);
            makeBtn.SetActive(false);
            // the pan target (viewTf's first child) carries the camera, which looks down at it
            holder.transform.localRotation = Quaternion.Euler(50f, 45f, 0f);
            town.GetType().GetField("viewTf").SetValue(town, dummy.transform);
            // the camera's fly-in (CamMove): a button sets the camera off along a closed spline from its place
            var fly = cam.AddComponent(Game.GetType("CamMove.Path"));
            fly.GetType().GetField("path").SetValue(fly, new[] { Vector3.zero, new Vector3(10f, 8f, -10f), Vector3.zero }.Select(p => new GameObject("Point") { transform = { position = p } }.transform).ToArray());
            Blank(fly, "cloud");
            ((GameObject)fly.GetType().GetField("cloud").GetValue(fly)).SetActive(false);
            var flyButton = new GameObject("Btn_FlyIn", typeof(BoxCollider));
            if (root != null) flyButton.transform.SetParent(root.transform, false);
            var flyUi = flyButton.AddComponent(Game.GetType("CamMove.UI"));
            flyUi.GetType().GetField("cam").SetValue(flyUi, cam);
        });

        DeveloperScenes();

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
        // a quit asked between frames (by a tap) ends with the next frame, as Unity ends the frame it came in
        // (OnApplicationQuit, then every object destroyed)
        if (EngineLoop.QuitRequested) EngineLoop.Step(dt);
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

    /// <summary>The tutorial battle's scene helper (EvriViaModeTutorial_Helper): the heroes' (h*) and enemies' (e*) marks,
    /// the sphere under its own parent, the camera rigs ani1-ani4 with the clips the steps play, the scene animators.</summary>
    static void TutorialHelper()
    {
        var helper = Make("TutorialHelper", "EvriViaModeTutorial_Helper");
        if (helper == null) return;
        var sphereRoot = new GameObject("SphereRoot");
        sphereRoot.transform.SetParent(helper.transform, false);
        foreach (var f in helper.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            var z = f.Name.StartsWith("e") ? 4f : -4f;
            if (f.FieldType.IsArray && f.FieldType.GetElementType() == typeof(Transform))
                f.SetValue(helper, Enumerable.Range(0, 5).Select(i => Mark(helper, f.Name + "_" + i, new Vector3(i * 1.5f - 3f, 0f, z + i * 0.5f))).ToArray());
            else if (f.FieldType == typeof(Transform)) f.SetValue(helper, Mark(helper, f.Name, new Vector3(0f, 0f, z + 4f)));
            else if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) Blank(helper, f.Name);
        }
        ((GameObject)helper.GetType().GetField("sphere").GetValue(helper)).transform.SetParent(sphereRoot.transform, false);
        foreach (var rig in new[] { "ani1:01", "ani2:02", "ani3:03_01", "ani4:03_02" })
        {
            var parts = rig.Split(':');
            ((GameObject)helper.GetType().GetField(parts[0]).GetValue(helper)).AddComponent<Animation>().AddClip(new AnimationClip { name = parts[1] }, parts[1]);
        }
    }

    static Transform Mark(Component owner, string name, Vector3 position)
    {
        var mark = new GameObject(name).transform;
        mark.SetParent(owner.transform, false);
        mark.localPosition = position;
        return mark;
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

    /// <summary>
    /// The developer scenes (the editor's test scenes), each under its component's name, started with --scene NAME: the
    /// component's object with the inspector fields its code dereferences, and the camera or UI root it looks up.
    /// </summary>
    static void DeveloperScenes()
    {
        EngineLoop.RegisterScene("ChattingUI", ChattingScene);
        EngineLoop.RegisterScene("EvriViaTestLoader", () =>
        {
            var root = Make("UI Root", "UIRoot");
            MainCamera();
            var loader = (MonoBehaviour)Make("EvriViaTestLoader", "EvriViaTestLoader");
            loader.transform.SetParent(root.transform, false);
            Blank(loader, "stageIndexInput");
            var input = (UIInput)loader.GetType().GetField("stageIndexInput").GetValue(loader);
            input.gameObject.AddComponent<BoxCollider>();
            input.onSubmit.Add(new EventDelegate(loader, "SubmitStageIndex"));
            Blank(loader, "startButton");
            var start = (UIButton)loader.GetType().GetField("startButton").GetValue(loader);
            start.gameObject.AddComponent<BoxCollider>();
            new GameObject("Label").AddComponent<UILabel>().transform.SetParent(start.transform, false);
            var toggles = new[] { "Quest", "Raid" }.Select(mode =>
            {
                var toggle = new GameObject(mode).AddComponent<UIToggle>();
                toggle.transform.SetParent(loader.transform, false);
                toggle.gameObject.AddComponent<BoxCollider>();
                toggle.group = 1;
                toggle.startsActive = mode == "Quest";
                var change = new EventDelegate(loader, "ToggleGameMode");
                change.parameters[0].obj = toggle;
                toggle.onChange.Add(change);
                return toggle;
            }).ToArray();
            Set(loader, "toggles", toggles);
            // the editor's asset database: the game-data bundles the login loads, from the device's downloaded copies
            Game.GetType("EvriViaResourceManager").GetMethod("LoadAssetBundlesAsync").Invoke(null, new object[] { new[] { "Gameplay/Localization", "Gameplay/SkillTriggerData", "Gameplay/Formation" }, null, null });
        });
        // the camera-animation editor: the tools panel (its snapshot and timeline editors) under the UI root
        EngineLoop.RegisterScene("CameraAnimTest", () =>
        {
            var root = Make("UI Root", "UIRoot");
            MainCamera();
            Make("CameraAnimTest", "CameraAnimTest");
            if (root != null) NGUITools.AddChild(root.gameObject, Resources.Load<GameObject>("UI/CameraAnim/CameraAnimTools"));
        });
        EngineLoop.RegisterScene("CameraHoleTest", () =>
        {
            MainCamera();
            var test = Make("CameraHoleTest", "CameraHoleTest");
            Set(test, "circleTex", new Texture2D(64, 64));
            Set(test, "shader", Shader.Find("Unlit/Texture"));
            Blank(test, "r");
            Blank(test, "holeEffect");
            var hole = (Component)test.GetType().GetField("holeEffect").GetValue(test);
            Set(hole, "circleTex", new Texture2D(64, 64));
            Set(hole, "rectTex", new Texture2D(64, 64));
        });
        EngineLoop.RegisterScene("DecryptTest", () => Set(Make("DecryptTest", "DecryptTest"), "text", Resources.Load<TextAsset>("DecryptTest")));
        EngineLoop.RegisterScene("EvriViaDirectorTest", () =>
        {
            var cam = MainCamera();
            Make(cam.gameObject, "EvriViaDirectorCamera");
            var test = Make("EvriViaDirectorTest", "EvriViaDirector");
            Make(test.gameObject, "EvriViaDirectorTest");
        });
        foreach (var name in new[] { "GameDataLoadTest", "MapNameTest", "SecureValueTest", "LowFPSTest" })
            EngineLoop.RegisterScene(name, () => Make(name, name));
        // the UDT echo server at the address UdtClientTest connects to (UdtClientTest2's address form is IMGUI, which the
        // engine stand-in neither draws nor takes input for, so it is not in the table)
        EngineLoop.RegisterScene("UdtServerTest", () =>
        {
            var server = Make("UdtServerTest", "UdtServerTest");
            Set(server, "af", UdtUnity.UDTAddressFamily.UDT_AF_INET);
            Set(server, "domain", "127.0.0.1");
            Set(server, "port", 9988);
        });
        EngineLoop.RegisterScene("UdtClientTest", () => Make("UdtClientTest", "UdtClientTest"));
        EngineLoop.RegisterScene("TestSpwanObj", () =>
        {
            var heal = new GameObject("Heal");
            heal.SetActive(false);
            Set(Make("TestSpwanObj", "TestSpwanObj"), "Heal", heal);
        });
        EngineLoop.RegisterScene("TutorialCameraTest", () =>
        {
            var cam = MainCamera();
            Set(Make(cam.gameObject, "TutorialCameraTest"), "target", new GameObject("Target") { transform = { position = new Vector3(10, 0, 10) } }.transform);
        });
        EngineLoop.RegisterScene("testtrail", () =>
        {
            var go = new GameObject("testtrail");
            Make(go, "AnimationController");
            Blank(Make(go, "testtrail"), "trail");
        });
        EngineLoop.RegisterScene("MapGenerator", () =>
        {
            MainCamera();
            var display = Make("MapDisplay", "MapDisplay");
            Blank(display, "textureRender");
            ((Renderer)display.GetType().GetField("textureRender").GetValue(display)).sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            var map = Make("MapGenerator", "MapGenerator");
            Set(map, "mapWith", 16);
            Set(map, "mapHight", 16);
            Set(map, "noiseScale", 4f);
        });
    }

    /// <summary>The debug chat window (ChattingUI, UIManager.Kind.Chat_ChattingTest), which nothing in the game opens: the
    /// title scene's objects with the window in its UI root, usable once the login has connected the chat.</summary>
    static void ChattingScene()
    {
        var root = Make("UI Root", "UIRoot");
        MainCamera();
        Make("EvriViaMain", "EvriViaMain");
        var view = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/Chat/Chat_ChattingTest"));
        view.name = "Chat_ChattingTest";
        view.transform.SetParent(root.transform, false);
    }

    static Camera MainCamera()
    {
        var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        return cam;
    }

    /// <summary>The named game component added to an object of the scene.</summary>
    static Component Make(GameObject go, string typeName)
    {
        return go.AddComponent(Game.GetType(typeName));
    }

    /// <summary>Sets an inspector field of a component to an asset or value.</summary>
    static void Set(Component owner, string field, object value)
    {
        owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);
    }
}
