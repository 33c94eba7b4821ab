/*
 * Checks several small components by building them in code and stepping engine frames: a noise-map
 * generator and its display, a frames-per-second counter, a camera letterboxing manager, a
 * blink-and-scale effect and a pair of UDT client and server test components. The constructor
 * resets the engine loop, points resources at the game's Resources folder next to the tests folder
 * and gives each test a fresh temporary data path. Dispose restores the static screen size, which
 * the letterbox theory changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GALDATRA.FX;
using UdtUnity;
using UnityEngine;
using Xunit;

/// <summary>
/// 005's small components on the engine stand-in: the noise-map preview, the FPS counter, the letterbox, one FX script and
/// the UDT test scenes.
/// </summary>
public class RemainingTests : IDisposable
{
    /// <summary>
    /// CallerFilePath fills self with this source file's path at compile time, so Root is the tests
    /// folder's parent whatever the working directory.
    /// </summary>
    static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    public RemainingTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");   // Configuration, read by the user settings
        // A new GUID per test instance keeps settings saved by one test out of another.
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "remaining-tests-" + Guid.NewGuid().ToString("N"));
    }

    public void Dispose() { Screen.width = 1280; Screen.height = 720; }   // Screen is static: put the default size back

    static Material Mat() { return new Material(Shader.Find("Particles/Additive")); }

    [Fact]
    public void MapGenerator_DrawsNoiseMapIntoDisplayTexture_SameInputSameMap()
    {
        var plane = new GameObject("plane");
        var rend = plane.AddComponent<MeshRenderer>();
        rend.sharedMaterial = Mat();
        var display = plane.AddComponent<MapDisplay>();
        display.textureRender = rend;
        display.isApplyResize = true;
        var gen = new GameObject("gen").AddComponent<MapGenerator>();
        gen.mapWith = 8; gen.mapHight = 4; gen.noiseScale = 2.5f;

        EngineLoop.Step();                               // MapGenerator.Start draws the map

        var tex = (Texture2D)rend.sharedMaterial.mainTexture;
        // The same call generates the expected values; each pixel's red channel must match them to
        // 4 decimal places, then the map must repeat, vary, lie in 0..1, and a noise scale of 0
        // must give no NaN or infinity.
        float[,] map = Noise.GenerateNoiseMap(8, 4, 2.5f);
        Assert.Equal((8, 4), (tex.width, tex.height));
        // isApplyResize scales the plane to (width, 1, height), here (8, 1, 4).
        Assert.Equal(new Vector3(8, 1, 4), plane.transform.localScale);
        for (int y = 0; y < 4; y++)
            for (int x = 0; x < 8; x++)
                Assert.Equal(map[x, y], tex.GetPixel(x, y).r, 4);
        Assert.Equal(map.Cast<float>(), Noise.GenerateNoiseMap(8, 4, 2.5f).Cast<float>());
        Assert.True(map.Cast<float>().Distinct().Count() > 1 && map.Cast<float>().All(v => v >= 0f && v <= 1f));
        Assert.All(Noise.GenerateNoiseMap(3, 3, 0f).Cast<float>(), v => Assert.False(float.IsNaN(v) || float.IsInfinity(v)));
    }

    [Fact]
    public void FPSCheck_CountsFramesPerSecondWindow()
    {
        Assert.Equal(0, FPSCheck.current);               // first read creates the counter; no window yet
        EngineLoop.Run(17, 1f / 16f);                    // 16 frames fill the first second, the 17th reports
        Assert.Equal(16, FPSCheck.current);
        EngineLoop.Run(31, 1f / 32f);                    // one 1/16 frame + 30 frames of 1/32 fill the next second
        Assert.Equal(31, FPSCheck.current);
    }

    [Theory]
    [InlineData(2400, 1080, 1280, 576, 0.1f, 0f)]       // wide: capped to width 1280, bars left and right
    [InlineData(1024, 768, 1024, 768, 0f, 0.125f)]      // 4:3: bars top and bottom
    [InlineData(1280, 720, 1280, 720, 0f, 0f)]          // 16:9 fits: full screen, no backing camera
    public void ResolutionManager_LetterboxesCameras(int w, int h, int endW, int endH, float x, float y)
    {
        // The manager works in AddComponent with no frame stepped. Example: 2400x1080 is capped to
        // width 1280, so the height is 1080*1280/2400 = 576; a 16:9 view at that height is 1024
        // wide, leaving bars of (1 - 1024/1280)/2 = 0.1. For 1024x768, a 16:9 view is 576 high, so
        // the bars are (1 - 576/768)/2 = 0.125.
        Screen.width = w; Screen.height = h;
        var cam = new GameObject("cam").AddComponent<Camera>();
        var root = new GameObject("ui").AddComponent<UIRoot>();
        root.fitWidth = true; root.fitHeight = false;

        new GameObject("rm").AddComponent<ResolutionManager>();

        Assert.Equal((endW, endH), (Screen.width, Screen.height));
        Assert.Equal(x, cam.rect.x, 3);
        Assert.Equal(y, cam.rect.y, 3);
        Assert.Equal(1f - 2f * x, cam.rect.width, 3);
        Assert.Equal(1f - 2f * y, cam.rect.height, 3);
        // The UI root ends fitting height, not width, in every case.
        Assert.Equal((false, true), (root.fitWidth, root.fitHeight));
        // A black backing camera at depth -1000 exists exactly when there are bars.
        Assert.Equal(x + y > 0f, Camera.allCameras.Any(c => c.depth == -1000 && c.backgroundColor == Color.black));
    }

    static (GameObject, BlinkScaleScript, Material) Blink(bool fade)
    {
        var go = new GameObject("fx");
        // Kept inactive while the fields are set, so OnEnable at activation sees the finished
        // setup.
        go.SetActive(false);
        var shared = Mat();
        shared.SetColor("_TintColor", Color.white);
        go.AddComponent<MeshRenderer>().sharedMaterial = shared;
        var fx = go.AddComponent<BlinkScaleScript>();
        // Linear 0-to-1 curves with speed 1 and scale 2 give a scale of 2t: frames of 0.25 s yield
        // 0.5, 1, 1.5 and 2, where the one-time pulse then stays.
        fx.aCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        fx.alphaCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        fx.blinkSpeed = 1f; fx.blinkScale = 2f;
        fx.isJustOneTime = true; fx.isFadeMat = fade;
        go.SetActive(true);                              // OnEnable builds the update chain from the fields
        return (go, fx, shared);
    }

    [Fact]
    public void BlinkScale_PulsesAlongCurve_ThenPinsAtBlinkScale()
    {
        var (go, _, _) = Blink(false);
        var scales = Enumerable.Range(0, 4).Select(_ => { EngineLoop.Step(0.25f); return go.transform.localScale.x; }).ToArray();
        Assert.Equal(new[] { 0.5f, 1f, 1.5f, 2f }, scales.Select(v => (float)Math.Round(v, 4)));
    }

    [Fact]
    public void BlinkScale_Fade_ClearsOwnMaterialTint_AndStopsScaling()
    {
        var (go, _, shared) = Blink(true);
        EngineLoop.Run(3, 0.25f);
        // Renderer.material hands back a per-renderer copy, so fading clears the copy's tint while
        // the shared material stays white.
        var own = go.GetComponent<Renderer>().material;
        Assert.NotSame(shared, own);
        Assert.Equal(new Color(0f, 0f, 0f, 0f), own.GetColor("_TintColor"));
        Assert.Equal(Color.white, shared.GetColor("_TintColor"));
        float scale = go.transform.localScale.x;
        // Four more frames leave the scale unchanged once the fade has run.
        EngineLoop.Run(4, 0.25f);
        Assert.Equal(scale, go.transform.localScale.x);
    }

    // The UDT test scenes' components, made as the player's table makes them: the client's greeting goes through the
    // wrapper and the native stand-in (stubs/udt) to the echo server, and comes back.
    [Fact]
    public void UdtScenes_TheServerEchoesTheClientsGreeting()
    {
        var log = new StringWriter();
        // The synchronized writer, and the lock taken on it in logged, let the log be read while
        // writes may come from other threads.
        TextWriter console = Console.Out, sync = TextWriter.Synchronized(log);
        Func<string, bool> logged = line => { lock (sync) return log.ToString().Contains(line); };
        Console.SetOut(sync);
        try
        {
            var server = new GameObject("UdtServerTest").AddComponent<UdtServerTest>();
            server.af = UDTAddressFamily.UDT_AF_INET;
            server.domain = "127.0.0.1";
            server.port = 9988;
            // The client is created only after the server logs its listen, so it connects to a
            // port already listening.
            OnScreen.Until(() => logged("server listen : 0"), "the server's listen");
            var client = new GameObject("UdtClientTest").AddComponent<UdtClientTest>();
            OnScreen.Until(() => logged("client read : 젤나가 맙소사 이거싀 UDT란 말잉가"), "the greeting echoed");
            Assert.True(logged("server read : 256"));

            // Destroying both objects should close the server, whose close line ends the test.
            UnityEngine.Object.Destroy(client.gameObject);
            UnityEngine.Object.Destroy(server.gameObject);
            OnScreen.Until(() => logged("server close :"), "the server's end");
        }
        finally
        {
            // Console is restored even when a wait fails, so later tests keep their output.
            Console.SetOut(console);
        }
    }
}
