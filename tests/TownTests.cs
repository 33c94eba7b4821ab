/*
 * Plays the town as a player would, against a game server started per test. The constructor gives
 * that server a user with a town hall and two gold mines, gives the client's DataManager the same
 * user, every game table from the server's data folder and the town's building bundle, then builds
 * a Town scene from bare named objects and waits for the town to appear. Tests press NGUI buttons
 * through UICamera, touch and drag buildings through EasyTouch events, and wait with Until until
 * the server's call log and records and the client's labels and data agree. The helpers find
 * objects by name or path suffix, so every step depends on the game's object names. Dispose
 * destroys TownMgr before the reset so its EasyTouch handlers are removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Servers.Game;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// The town (005's TownMgr and EvriViaTownMgr) entered by a user past the tutorial, against the stand-in game server
/// started here: its views tapped as a finger would, its buildings touched through EasyTouch.
/// </summary>
public class TownTests : IDisposable
{
    /// <summary>
    /// The same value is given to the server's sign-up and to the client's UdUser.
    /// </summary>
    const string SNo = "town-tests";
    readonly GameServer game;
    readonly GameServer.User user;

    public TownTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "town-tests-" + Guid.NewGuid().ToString("N"));
        NewLaunch.Reset();
        // The server listens on the port the client's configuration uses.
        game = GameServer.Start(EvriViaConfiguration.port);
        user = game.SignUp(SNo);
        user.Info["statusTutorial"] = UdUser.TUTORIAL_COMPLETE;
        user.Info["statusTutorial2"] = -1L;
        user.Info["userGold"] = 800;
        // Structure 901 is built ("1") and its build time is long over; the upgrade test raises it
        // to 1010002 and the constructor waits for its model.
        user.List("UdTownStructure").Add(new JObject { ["structureSeq"] = 901, ["structureId"] = 1010001, ["nextStructureId"] = 0, ["isConstruct"] = "1" });
        user.List("UdTown").Add(new JObject { ["structureSeq"] = 901, ["position"] = "10010", ["endBuildUpTime"] = "2020-01-01T00:00:00", ["lastGainTime"] = "" });
        // two gold mines: 902 full since long ago, 903 not producing yet
        foreach (var seq in new[] { 902, 903 })
        {
            user.List("UdTownStructure").Add(new JObject { ["structureSeq"] = seq, ["structureId"] = 1020001, ["nextStructureId"] = 0, ["isConstruct"] = "1" });
            // 902's last gain lies long in the past, so its bubble is full for the collect test;
            // 903's lies a day ahead, so it has nothing to collect and is free to be moved.
            user.List("UdTown").Add(new JObject { ["structureSeq"] = seq, ["position"] = seq == 902 ? "20030" : "22030", ["endBuildUpTime"] = "2020-01-01T00:00:00",
                ["lastGainTime"] = seq == 902 ? "2020-01-01T00:00:00" : DateTime.Now.AddDays(1).ToString("yyyy-MM-dd'T'HH:mm:ss") });
        }

        // what the login leaves: the user, the game tables, the town's model bundle
        var dm = DataManager.instance;
        // Gold 800 here is what the top bar shows at the start.
        dm.UdUserInfo = new UdUser { sNo = SNo, nickname = "Towner", userRank = 3, userGold = 800, statusTutorial = UdUser.TUTORIAL_COMPLETE, statusTutorial2 = -1 };
        Directory.CreateDirectory(Path.Combine(EngineLoop.DataPath, "GameData"));
        foreach (var file in Directory.GetFiles(game.DataDir, "Gd*.json"))
        {
            var table = Path.GetFileNameWithoutExtension(file);
            // Each server file holds a bare JSON array; wrapping it as {"list":...} matches the
            // cached table format, and InitGameData then loads the table from that cache, so
            // saving must come first.
            dm.SaveFileGameData("{\"list\":" + File.ReadAllText(file) + "}", null, table);
            dm.InitGameData(table);
        }
        var models = new JObject();
        // The bundle is a JSON object that maps each file name in the Cdn's Town/Inven_Building
        // folder to that file's text.
        foreach (var file in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(game.DataDir), "..", "Cdn", "Bundles", "Town", "Inven_Building")))
            models[Path.GetFileName(file)] = File.ReadAllText(file);
        var bundleFile = Path.Combine(EngineLoop.DataPath, "Inven_Building.bin");
        File.WriteAllText(bundleFile, models.ToString());
        var www = new WWW("file://" + bundleFile);
        Until(() => www.isDone, "the bundle");
        // _assetBundleDict is private and static, so it is reached by reflection; the bundle goes
        // in under "Town/Inven_Building".
        var bundles = (System.Collections.IDictionary)typeof(EvriViaResourceManager).GetField("_assetBundleDict", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        bundles["Town/Inven_Building"] = www.assetBundle;

        // the Town scene's roots, as the player's scene table holds them
        EngineLoop.RegisterScene("Town", () =>
        {
            var root = new GameObject("UI Root").AddComponent<UIRoot>();
            new GameObject("Camera").AddComponent<Camera>().transform.SetParent(root.transform, false);
            root.transform.position = new Vector3(0f, -1000f, 0f);
            new GameObject("ObjResource").transform.SetParent(root.transform, false);
            var dummy = new GameObject("Camera Dummy");
            var holder = new GameObject("GameObject");
            holder.transform.SetParent(dummy.transform, false);
            // The holder tilts the main camera 50° and 45°, and Swipe turns world positions into
            // screen points through that view.
            holder.transform.localRotation = Quaternion.Euler(50f, 45f, 0f);
            // The MainCamera tag is what makes Camera.main return this camera.
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>().transform.SetParent(holder.transform, false);
            new GameObject("grid7x7").transform.SetParent(new GameObject("TownIsland").transform, false);
            new GameObject("A_").AddComponent<AstarPath>();
            var town = new GameObject("TownMgr").AddComponent<TownMgr>();
            town._goBuildParent = new GameObject("_goBuildParent");
            town._goParent = new GameObject("_goParent");
            town._goMakeBtn = new GameObject("_goMakeBtn");
            town._goMakeBtn.transform.SetParent(town._goParent.transform, false);
            new GameObject("Sprite_OK").transform.SetParent(town._goMakeBtn.transform, false);
            // The make button starts hidden; the move test waits for it to hide again.
            town._goMakeBtn.SetActive(false);
            town.viewTf = dummy.transform;
        });
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        // The constructor returns only once the town hall's model is under _goBuildParent and
        // townZoomIn is set.
        Until(() => GameObject.Find("_goBuildParent/901/Obj") != null && Town.townZoomIn, "the town");
    }

    public void Dispose()
    {
        // TownMgr leaves EasyTouch's static events in its OnDestroy
        UnityEngine.Object.Destroy(Town.gameObject);
        // One step lets the destroy take effect, so OnDestroy runs before Reset clears the loop.
        EngineLoop.Step();
        EngineLoop.Reset();
        game.Dispose();
    }

    static TownMgr Town { get { return GameObject.Find("TownMgr").GetComponent<TownMgr>(); } }

    static GameObject Shown(string path)
    {
        // Only active objects count, matched by exact name or by a path ending after a slash, so
        // both "Sprite_OK" and "Popup/OK" work; when several match, the last one in
        // FindObjectsOfType's order wins.
        return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .LastOrDefault(go => go.activeInHierarchy && (go.name == path || PathOf(go.transform).EndsWith("/" + path)));
    }

    static void Tap(string path)
    {
        // Ten frames of 1/30 s, a third of a second, let panels and tweens settle before the
        // button is looked up.
        for (int i = 0; i < 10; i++) EngineLoop.Step(1f / 30f);
        GameObject go = null;
        Until(() => (go = Shown(path)) != null, path);
        // UICamera.Notify sends NGUI's OnClick straight to the object, as a click on it would.
        UICamera.Notify(go, "OnClick", null);
    }

    static void Touch(string path)
    {
        GameObject go = null;
        Until(() => (go = Shown(path)) != null, path);
        // Unlike Tap, no frames are stepped first; the building receives the simple tap with
        // itself as the picked object.
        EasyTouch.RaiseEvent(EasyTouch.EvtType.On_SimpleTap, new Gesture { pickedObject = go });
    }

    /// <summary>A finger dragging the object to the screen point, as EasyTouch reports it with the pointer.</summary>
    static void Swipe(string path, Vector2 to)
    {
        GameObject go = null;
        Until(() => (go = Shown(path)) != null, path);
        var gesture = new Gesture { pickedObject = go, position = Camera.main.WorldToScreenPoint(go.transform.position) };
        Input.SetMousePosition(gesture.position);
        EasyTouch.RaiseEvent(EasyTouch.EvtType.On_DragStart, gesture);
        // The same gesture moves to the target: the drag and its end arrive together in one frame.
        Input.SetMousePosition(gesture.position = to);
        EasyTouch.RaiseEvent(EasyTouch.EvtType.On_Drag, gesture);
        EasyTouch.RaiseEvent(EasyTouch.EvtType.On_DragEnd, gesture);
    }

    /// <summary>
    /// The label's text is formatted, so 1100 appears as "1,100".
    /// </summary>
    static string GoldShown() { return Shown("Common_CommonTop/Gold/Label").GetComponent<UILabel>().text; }

    [Fact]
    public void Build_ShopCellThenOk_BuysTheBuilding_AndTheGoldShownDrops_ThenItFinishesWhenItsTimeIsUp()
    {
        Assert.Equal("800", GoldShown());
        Tap("TownMainBtn/Bot/Btn_Build");
        Tap("1020001/Obj_ButtonConstruction1");
        Touch("Sprite_OK");
        // 800 to 300: the gold mine costs 500 here.
        Until(() => game.Calls.Contains("Town/BuyTownStructure") && GoldShown() == "300", "the gold after the purchase");

        // New structures get sequence numbers above 1000 on the server, apart from the seeded 901
        // to 903.
        var bought = user.List("UdTownStructure").OfType<JObject>().Single(s => (int)s["structureSeq"] > 1000);
        // "0" marks the bought building as still under construction.
        Assert.Equal("0", (string)bought["isConstruct"]);
        Assert.True(DataManager.instance.UdTownInfo.ContainsKey((long)bought["structureSeq"]));
        Assert.NotNull(GameObject.Find("_goBuildParent/" + bought["structureSeq"] + "/Obj"));

        // its time (5 s) passes: the gauge asks the server to finish it
        Row(user.List("UdTown"), (long)bought["structureSeq"])["endBuildUpTime"] = "2020-01-01T00:00:00";
        Until(() => game.Calls.Contains("Town/CompleteBuildUpTownStructure") && DataManager.instance.udTownStructureInfo[(long)bought["structureSeq"]].isConstruct == "1", "the finished building");
    }

    [Fact]
    public void Build_TheServerSaysNotYetDone_TheGaugeAsksAgainUntilItIs()
    {
        Tap("TownMainBtn/Bot/Btn_Build");
        Tap("1020001/Obj_ButtonConstruction1");
        Touch("Sprite_OK");
        Until(() => game.Calls.Contains("Town/BuyTownStructure"), "the purchase");
        var seq = (long)user.List("UdTownStructure").OfType<JObject>().Single(s => (int)s["structureSeq"] > 1000)["structureSeq"];
        Until(() => DataManager.instance.UdTownInfo.ContainsKey(seq), "the building");

        // the server's end is 3 s later than the one the client counts to
        Row(user.List("UdTown"), seq)["endBuildUpTime"] = DateTime.Now.AddSeconds(8).ToString("yyyy-MM-dd'T'HH:mm:ss");
        Until(() => DataManager.instance.udTownStructureInfo[seq].isConstruct == "1", "the finished building");
        Assert.True(game.Calls.Count(c => c == "Town/CompleteBuildUpTownStructure") > 1);
    }

    [Fact]
    public void Build_WithTooLittleGold_IsRefusedWithItsPopup_AndNothingIsBuilt()
    {
        Tap("TownMainBtn/Bot/Btn_Build");
        Tap("1040001/Obj_ButtonConstruction1");
        Touch("Sprite_OK");
        Until(() => Shown("Popup/Message") != null, "the refusal popup");

        Assert.Contains("1006", Shown("Popup/Message").GetComponent<UILabel>().text);
        Assert.Equal("800", GoldShown());
        // Three structures on both sides: nothing was added by the refused purchase.
        Assert.Equal(3, user.List("UdTownStructure").Count);
        Assert.Equal(3, DataManager.instance.UdTownInfo.Count);
    }

    [Fact]
    public void TownHall_UpgradeFromItsPanel_TakesGoldAndMaterial_ThenATouchFinishesIt()
    {
        // Gold is set on the server and on the client so both start at 1200.
        user.Info["userGold"] = 1200;
        var dm = DataManager.instance;
        dm.UdUserInfo.userGold = 1200;
        dm.UdItemInfo[100301] = new UdItem { itemId = 100301, itemCount = 10 };
        Touch("901/Obj");
        Tap("Normal/Button/Obj_2_UP");
        Tap("Upgrade/Obj_UPGradeButton");
        Until(() => game.Calls.Contains("Town/LevelUpTownStructure") && dm.udTownStructureInfo[901].nextStructureId == 1010002, "the level-up");
        // 1200 − 1000 = 200 gold and 10 − 1 = 9 of item 100301; isConstruct goes back to "0" while
        // upgrading.
        Assert.Equal(("0", 200L, 9L), ((string)user.List("UdTownStructure")[0]["isConstruct"], (long)user.Info["userGold"], (long)user.List("UdItem").First(i => (int)i["itemId"] == 100301)["itemCount"]));
        Until(() => GoldShown() == "200", "the gold shown after the level-up");

        // its time (5 s) passes
        user.List("UdTown")[0]["endBuildUpTime"] = "2020-01-01T00:00:00";
        // 240 frames of 1/30 s make eight seconds, past the five-second upgrade.
        for (int i = 0; i < 240; i++) EngineLoop.Step(1f / 30f);
        Touch("901/Obj");
        Until(() => Town.TownHallLevel == 2, "the town hall's level 2");
        Assert.Equal(1010002, (int)user.List("UdTownStructure")[0]["structureId"]);
    }

    static string Shows(string path) { return Shown(path).GetComponent<UILabel>().text; }

    [Fact]
    public void Collect_TheBubbleOfAFullMine_AddsItsGold()
    {
        Tap("902/Widget/Sprite_Bubble");
        // 800 plus the mine's 300 gives 1,100; the server's gold agrees and the bubble is gone.
        Until(() => GoldShown() == "1,100", "the gold after collecting");
        Assert.Equal(1100, (long)user.Info["userGold"]);
        Assert.Null(Shown("902/Widget/Sprite_Bubble"));
    }

    [Fact]
    public void Construction_SpeededUpWithDia_OrCancelled()
    {
        user.Info["userGold"] = DataManager.instance.UdUserInfo.userGold = 5000;
        user.Info["userDiaBonus"] = DataManager.instance.UdUserInfo.userDiaBonus = 100;
        Tap("TownMainBtn/Bot/Btn_Build");
        Tap("1030001/Obj_ButtonConstruction1");
        Touch("Sprite_OK");
        // The first structure bought in this test gets sequence 1001, the second 1002.
        Until(() => DataManager.instance.UdTownInfo.ContainsKey(1001), "the first lumber mill");
        Touch("1001/Obj");
        Until(() => Shown("BuildUp/Label_Cost") != null, "the construction's options");
        Assert.Equal("12", Shows("BuildUp/Label_Cost"));
        Tap("BuildUp/Button/Obj_Pass");
        // The speed-up costs 12 dia: 100 − 12 leaves 88.
        Until(() => Shown("Common_CommonTop/Loco/Label") != null && Shows("Common_CommonTop/Loco/Label") == "88", "the dia after the speed-up");
        Assert.Equal("1", (string)user.List("UdTownStructure").OfType<JObject>().Single(r => (int)r["structureSeq"] == 1001)["isConstruct"]);

        Tap("TownMainBtn/Bot/Btn_Build");
        Tap("1030001/Obj_ButtonConstruction1");
        Touch("Sprite_OK");
        Until(() => DataManager.instance.UdTownInfo.ContainsKey(1002), "the second lumber mill");
        Touch("1002/Obj");
        Tap("BuildUp/Button/Obj_Cancle");
        Tap("Popup/OK");
        // Cancelling removes the client record, the server's row and the model.
        Until(() => !DataManager.instance.UdTownInfo.ContainsKey(1002), "the cancel");
        Assert.Null(Row(user.List("UdTownStructure"), 1002));
        Assert.Null(GameObject.Find("_goBuildParent/1002"));
    }

    /// <summary>
    /// Returns the row with that structureSeq, or null when there is none.
    /// </summary>
    static JObject Row(JArray rows, long seq) { return rows.OfType<JObject>().FirstOrDefault(r => (long)r["structureSeq"] == seq); }

    [Fact]
    public void Move_DraggedToAnotherTile_ThenStorage_ThenBuildingItAgainFromStorage()
    {
        Touch("903/Obj");
        Tap("Normal/Button/Obj_3_Move");
        // The building is dragged to screen point (500, 200); Sprite_OK confirms the new place.
        Swipe("903/Obj", new Vector2(500f, 200f));
        Touch("Sprite_OK");
        // The move is done when the make button hides again.
        Until(() => game.Calls.Contains("Town/MoveTownStructure") && Shown("_goMakeBtn") == null, "the move");
        Assert.NotEqual("22030", (string)Row(user.List("UdTown"), 903)["position"]);
        Assert.Equal((string)Row(user.List("UdTown"), 903)["position"], DataManager.instance.UdTownInfo[903].position);

        Touch("903/Obj");
        Tap("Normal/Button/Obj_4_Storage");
        Tap("Popup/OK");
        Until(() => GameObject.Find("_goBuildParent/903") == null, "the storage");
        // After storage the structure has no UdTown row, so it has no place in the town.
        Assert.Null(Row(user.List("UdTown"), 903));

        Tap("TownMainBtn/Bot/Btn_Build");
        Tap("Tabs/Tab_Storage");
        // Storage cells are named by structure id and sequence, so 903 keeps its sequence when
        // built again.
        Tap("1020001_903/Obj_ButtonConstruction2");
        Touch("Sprite_OK");
        Until(() => GameObject.Find("_goBuildParent/903/Obj") != null, "the building from storage");
        Assert.Equal((string)Row(user.List("UdTown"), 903)["position"], DataManager.instance.UdTownInfo[903].position);
    }

    [Fact]
    public void Attendance_TheCalendarShowsTheDays_AndItsTabsTurnThePage()
    {
        Tap("TownMainBtn/Bot/Btn_Attention");
        Until(() => Shown("Tabs/Tab1/Cell7/Label_Date") != null, "the first week");
        // The first week's seven cells are labelled 1 to 7.
        Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7" }, Enumerable.Range(1, 7).Select(i => Shows("Tabs/Tab1/Cell" + i + "/Label_Date")));
        Tap("TabButtons/Button2");
        Assert.NotNull(Shown("Obj_PopupAttendanceCheck/Tabs/Tab2"));
        // Only the chosen tab is active.
        Assert.Null(Shown("Obj_PopupAttendanceCheck/Tabs/Tab1"));
    }

    [Fact]
    public void FlyIn_ItsButton_SendsTheCameraAlongTheSplineUnderTheCloud_ToItsLastPoint()
    {
        var cam = Camera.main.gameObject;
        var fly = cam.AddComponent<CamMove.Path>();
        fly.path = new[] { Vector3.zero, new Vector3(10f, 8f, -10f), new Vector3(2f, 3f, 4f) }.Select(p => new GameObject("Point") { transform = { position = p } }.transform).ToArray();
        fly.cloud = new GameObject("cloud");
        fly.cloud.SetActive(false);
        // The BoxCollider makes the button clickable; CamMove.UI is given the camera to fly.
        new GameObject("Btn_FlyIn", typeof(BoxCollider)).AddComponent<CamMove.UI>().cam = cam;
        Tap("Btn_FlyIn");
        EngineLoop.Step(1f / 30f);
        // One frame after the tap the cloud is on and the button is hidden.
        Assert.True(fly.cloud.activeSelf && Shown("Btn_FlyIn") == null);
        Until(() => cam.transform.position.y > 1f, "the camera on its way");
        Until(() => !fly.cloud.activeSelf, "the end of the flight");
        // The flight ends within 0.5 of the path's last point.
        Assert.True(Vector3.Distance(new Vector3(2f, 3f, 4f), cam.transform.position) < 0.5f);
    }
}
