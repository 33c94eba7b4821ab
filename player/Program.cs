// The start: does the engine's part of starting the built game. Sets the data and Resources folders, registers the
// scene table (which root objects and components each scene holds, with the inspector fields their code
// dereferences set to blank objects), loads "Splash" and runs frames until Application.Quit or the frame count.
//   mono Player.exe [--frames N | --seconds S] [--fast] [--data DIR] [--resources DIR]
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
        string data = null, resources = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[++i]); break;
                case "--seconds": frames = (int)Math.Ceiling(float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture) / dt); break;
                case "--fast": fast = true; break;
                case "--data": data = args[++i]; break;
                case "--resources": resources = args[++i]; break;
                default: Console.Error.WriteLine("usage: Player.exe [--frames N | --seconds S] [--fast] [--data DIR] [--resources DIR]"); return 2;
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

        UnityEngine.SceneManagement.SceneManager.LoadScene("Splash");
        var clock = Stopwatch.StartNew();
        int run = 0;
        for (; run < frames && !EngineLoop.QuitRequested; run++)
        {
            EngineLoop.Step(dt);
            if (!fast)
            {
                var ahead = (run + 1) * dt * 1000 - clock.ElapsedMilliseconds;
                if (ahead > 0) System.Threading.Thread.Sleep((int)ahead);
            }
        }
        Console.WriteLine("player: " + run + " frames, scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + (EngineLoop.QuitRequested ? ", quit" : ""));
        return _failed ? 1 : 0;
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
