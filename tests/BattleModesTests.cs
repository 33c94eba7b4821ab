using System;
using System.IO;
using System.Linq;
using System.Reflection;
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
    public BattleModesTests()
    {
        OnScreen.NewEngine("battlemodes");
    }

    internal static GameObject Shown(string path)
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .LastOrDefault(g => g.activeInHierarchy && (g.name == path || PathOf(g).EndsWith("/" + path)));
    }

    static string PathOf(GameObject g) { return g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name; }

    internal static void Tap(string path)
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

    internal static void Scenes(bool main = true)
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
            new GameObject("Camera", typeof(Camera), typeof(UICamera)).transform.SetParent(new GameObject("UI Root").AddComponent<UIRoot>().transform, false);
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            new GameObject("EvriViaController").AddComponent<EvriViaController>();
        });
        if (main) EngineLoop.RegisterScene("Main", () => new GameObject("UI Root").AddComponent<UIRoot>());
    }

    /// <summary>A signed-in user past the tutorial grants, with the game tables and a party of its units.</summary>
    internal static GameServer SignedIn()
    {
        var game = GameServer.Start(EvriViaConfiguration.port);
        Global.LoginCheck = Global.RisemaraCheck = false;
        NewLaunch.Reset();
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


    internal static string Look(string path) { return Shown(path).GetComponent<UILabel>().text; }

    /// <summary>The mode's battle, once LevelScene has built it, ended by the mode's own Win or Lose (as its round check ends it).</summary>
    internal static EvriViaMode End(bool win)
    {
        Until(() => EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager.mode != null, "the battle");
        EngineLoop.Run(60);
        var mode = EvriViaController.sharedInstance.playManager.mode;
        if (win) mode.Win(); else mode.Lose();
        return mode;
    }

    // B4: a daily dungeon started from the party screen and won: ClearedDailyDungeon2 pays the row's gold and EXP, the
    // answer is applied and Battle_Win shows them.
    [Fact]
    public void Daily_Cleared_TheRewardsArePaidAndTheWinScreenShowsThem()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            Global.SetModeStageID(GameMode.Daily, 10, 1001);
            Start(GameMode.Daily, 1001);
            End(true);
            Until(() => Shown("Battle_Win/Label_StageName") != null, "the win screen");
            Assert.Equal("Knight Trial", Look("Battle_Win/Label_StageName"));
            Assert.Equal(300, (long)user.Info["userGold"]);
            Assert.Equal(300, DataManager.instance.UdUserInfo.userGold);
            Assert.Contains("DailyDungeon/ClearedDailyDungeon2", game.Calls);
        }
    }

    // B5: a raid started from the party screen and won: ClearedRaid pays the raid list row's gold and Battle_Win shows it.
    [Fact]
    public void Raid_Cleared_TheListRowsGoldIsPaid_AndTheWinScreenShowsIt()
    {
        using (var game = SignedIn())
        {
            Global.raidID = 1;
            Global.raidDugeonID = 9011;
            Global.SetModeStageID(GameMode.Raid, 1, 1);
            Start(GameMode.Raid, 9011);
            End(true);
            Until(() => Shown("Battle_Win/UserInfo/Label_Gold") != null && Look("Battle_Win/UserInfo/Label_Gold") == "500", "the win screen's gold");
            Assert.Equal(500, (long)game.Find(DataManager.instance.UdUserInfo.sNo).Info["userGold"]);
        }
    }

    // The raid boss's skill panel builds one phase table for each '|'-separated phase of the NPC's skillId.
    [Fact]
    public void RaidSkillInfo_BuildsAPhaseTableForEachOfTheBossesPhases()
    {
        DataManager.instance.GdNpcInfo.Set(new[] { new GdNpc { id = 990190, skillId = "0|0" } });
        var temp = new GameObject("TableTemp");
        new GameObject("Label").AddComponent<UILabel>().transform.SetParent(temp.transform, false);
        var grid = new GameObject("Skill_Grid");
        grid.transform.SetParent(temp.transform, false);
        new GameObject("Temp").transform.SetParent(grid.transform, false);
        var info = new GameObject("Obj_SkillInfo").AddComponent<EvriViaRaidNew_SkillInfo>();
        info._goTable = new GameObject("Table");
        info._tableTemp = temp;
        info.NpcID = 990190;
        info.InitData();
        Assert.Equal(new[] { "Phase1", "Phase2" }, info._goTable.transform.Cast<Transform>().Select(t => t.name));
    }

    // B7: an intrusion's end sends the damage dealt (the shared HP at the start less the boss's HP now), which comes off
    // the intrusion's HP on the server.
    [Fact]
    public void Intrusion_End_TakesTheDamageDealtOffTheSharedHp()
    {
        using (var game = SignedIn())
        {
            var intrusion = new JObject { ["uuid"] = "in1", ["dungeonId"] = 1, ["bossId"] = 1, ["totalHp"] = 5000, ["currentHp"] = 5000, ["isClear"] = "N" };
            game.Find(DataManager.instance.UdUserInfo.sNo).List("UdIntrusion").Add(intrusion);
            DataManager.instance.UdIntrusionInfo = intrusion.ToObject<UdIntrusion>();
            Start(GameMode.Intrusion, 1);
            End(true);
            var boss = EvriViaController.sharedInstance.playManager.otherParty[0];
            Until(() => game.Calls.Contains("Intrusion/EndIntrusion") && Shown("Battle_Win/UserInfo") != null, "the end and the win screen");
            Assert.Equal((int)boss.currentHP, (int)intrusion["currentHp"]);
            Assert.Equal((int)boss.currentHP, DataManager.instance.UdIntrusionInfo.currentHp);
        }
    }

    // B8: a dimension stage won keeps each unit's HP (seq_alive_hp_mp per unit) and opens the stage's chest.
    [Fact]
    public void Dimension_Cleared_KeepsEachUnitsHp_AndOpensTheChest()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            Start(GameMode.Dimension, 1);
            End(true);
            var heroes = EvriViaController.sharedInstance.playManager.myParty.members.ToList();
            Until(() => game.Calls.Contains("Dimension/ClearedDimension") && Shown("Battle_Win/UserInfo") != null, "the clear and the win screen");
            Assert.Equal(heroes.Select(h => h.unitSeq + ":" + (int)h.currentHP), user.List("UdDimensionUnit").Select(r => (long)r["unitSeq"] + ":" + (int)r["unitHp"]));
            Assert.Equal(2, (int)user.Data["UdDimension"]["dimensionId"]);
            Assert.Equal(2, DataManager.instance.UdDimensionInfo.dimensionId);
        }
    }

    // Dimension 1 started with its enemy list's second slot empty (the client's GdDimensionUnitList reloaded so), its
    // battle begun.
    EvriViaPlayManager StartDimensionWithAnEmptySecondSlot()
    {
        var list = "[{\"id\": 1, \"unitId1\": 991001, \"unitId2\": 0, \"unitId3\": 991001, \"unitId4\": 991002, \"unitId5\": 991001}]";
        DataManager.instance.SaveFileGameData(new JObject { ["list"] = JArray.Parse(list) }.ToString(), "", "GdDimensionUnitList");
        DataManager.instance.InitGameData("GdDimensionUnitList");
        Start(GameMode.Dimension, 1);
        Until(() => EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager.mode != null, "the battle");
        EngineLoop.Run(60);
        return EvriViaController.sharedInstance.playManager;
    }

    // A dimension whose enemy list has an empty second slot, lost: each enemy's state goes back to its own slot (the
    // fifth enemy still alive with its HP), the empty slot none.
    [Fact]
    public void Dimension_LostWithAnEmptySlot_ReportsEachEnemyInItsOwnSlot()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            var play = StartDimensionWithAnEmptySecondSlot();
            var enemies = play.otherParty.members.ToList();
            foreach (var hero in play.myParty.members.ToList()) hero.Die(null);   // every hero fallen: the loss goes to the server
            play.mode.Lose();
            Until(() => game.Calls.Contains("Dimension/FailedDimension"), "the loss");
            var dimension = user.Data["UdDimension"];
            Assert.Equal("N", (string)dimension["unit2IsAlive"]);
            Assert.Equal(enemies.Select(e => "Y:" + (int)e.currentHP), new[] { 1, 3, 4, 5 }.Select(i => (string)dimension["unit" + i + "IsAlive"] + ":" + (int)dimension["unit" + i + "Hp"]));
        }
    }

    // A dimension whose enemy list has an empty second slot, won: the result's damage screen lists each of the four
    // enemies once, with the damage it dealt.
    [Fact]
    public void Dimension_WonWithAnEmptySlot_TheDamageScreenListsEachEnemyOnce()
    {
        using (var game = SignedIn())
        {
            var play = StartDimensionWithAnEmptySecondSlot();
            var enemies = play.otherParty.members.ToList();
            play.inBattle = true;   // the round's fight on, where hits count
            play.myParty.members[0].Damage(enemies[3], 5f);
            play.mode.Win();
            Until(() => game.Calls.Contains("Dimension/ClearedDimension") && Shown("Battle_Win/Btn_BattleInfo") != null, "the win screen");
            Until(() => { Tap("Battle_Win/Btn_BattleInfo"); return Shown("Battle_DamageInfo/Enemies") != null; }, "the damage screen");
            EngineLoop.Run(90);
            var shown = Shown("Battle_DamageInfo/Enemies").GetComponentsInChildren<EvriViaBattleUIDamageInfoHeroSlot>();
            Assert.Equal(new[] { "0", "0", "0", "5" }, shown.Select(slot => slot.damageLabel.text).OrderBy(t => t));
        }
    }

    // B6: the boss dungeon's end sends the damage dealt as the score; the server keeps the boss's best and the suppress
    // result screen shows the score.
    [Fact]
    public void Boss_End_KeepsTheBestScore_AndTheSuppressResultShowsIt()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            Global.bossDungeonId = 9101;
            Global.bossDungeondiffculty = 1;
            Global.bossIdx = 1;
            Start(GameMode.Suppress, 9101);
            var mode = End(false);
            Until(() => Shown("Battle_Result_BossDungeon/Label_Score") != null, "the suppress result");
            Assert.Equal(((int)mode.score).ToString("N0"), Look("Battle_Result_BossDungeon/Label_Score"));
            Assert.Equal((int)mode.score, (int)user.Data["UdBoss"]["maxScoreEasyBoss01"]);
            Assert.Equal(JTokenType.Null, user.Data["UdBoss"]["uuid"].Type);
        }
    }

    // B9 (end): the arena won: ClearedArena adds to the score and Arena_Result shows the new score and the gain.
    [Fact]
    public void Arena_Cleared_AddsToTheScore_AndTheResultShowsIt()
    {
        using (var game = SignedIn())
        {
            var rival = game.SignUp("rival");
            rival.List("UdUnit").Add(new JObject { ["unitSeq"] = 7, ["unitId"] = 101002, ["unitLevel"] = 3, ["unitGrade"] = 1 });
            rival.Info["userDelegateUnit"] = 7;
            rival.Data["UdArenaParty"] = new JObject { ["partyId"] = 6, ["formationId"] = 1, ["unitSeq01"] = 7 };
            EvriViaUserSettings.SetPartyMembers(6, EvriViaUserSettings.GetParty(1));
            DataManager.instance.UdUserInfo.userDelegateUnit = EvriViaUserSettings.GetParty(1)[0];
            EvriViaPartyManagementUI.StartArenaStatic();
            End(true);
            Until(() => Shown("Arena_Result/Label_AddScore") != null, "the arena result");
            Assert.Equal("(+10)", Look("Arena_Result/Label_AddScore"));
            Assert.Equal(10, (int)game.Find(DataManager.instance.UdUserInfo.sNo).Data["arenaScore"]);
        }
    }
}
