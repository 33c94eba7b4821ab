using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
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
            .Last(g => g.activeInHierarchy && (g.name == path || PathOf(g).EndsWith("/" + path)));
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
}
