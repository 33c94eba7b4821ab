using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Servers.Game;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// The world map's boss dungeon, party slots, quest panel and stamina, through their views, against the stand-in
/// servers: a user past the tutorial with three units in its first party logs in and lands on the world map.
/// </summary>
public class PartyWorldTests : OnServers
{
    readonly GameServer.User user;

    /// <summary>
    /// Loading is registered because a quest start switches to it and the panel test loads it
    /// directly.
    /// </summary>
    public PartyWorldTests() : base("partyworld", "Main", "Loading")
    {
        user = SignUpPastTutorial("World01");
        // Slot 2 holds 502 here, which the drag test later expects to read as 0.
        user.List("UdParty").Add(new JObject { ["partyId"] = 1, ["formationId"] = 1, ["unitSeq01"] = 501, ["unitSeq02"] = 502, ["unitSeq03"] = 503 });
    }

    [Fact]
    public void BossDungeon_ListsEachBoss_RanksTheUserInItsOwnDifficultyOnly()
    {
        LoginToWorldMap();
        Tap("Grid_Content/Btn_Boss");
        Until(() => Shown("Panel_BossList/ScrollView/Grid/002/Label_Name") != null, "the boss list");
        // Rows 000 to 002 must carry the names of NPCs 990191 to 990193 in that order.
        Assert.Equal(new[] { 990191, 990192, 990193 }.Select(id => LocalizationManager.GT_Npc(id)), new[] { "000", "001", "002" }.Select(n => Text("Panel_BossList/ScrollView/Grid/" + n + "/Label_Name")));

        Tap("SpecialStage_BossDungeon/Tab_Ranking");
        Until(() => Shown("Panel_Ranking/ScrollView/Grid/0000000/Label_UserName") != null, "the easy top 100");
        // The signed-up user is the only one with a score, so it holds the easy list's first row.
        Assert.Equal("World01", Text("0000000/Label_UserName"));
        Tap("Panel_Ranking/Tab_Normal");
        // The Normal tab makes a second ListTop100Boss call, and the wait also needs the easy
        // list's row gone before the user's rank is read.
        Until(() => game.Calls.Count(c => c == "Boss/ListTop100Boss") == 2 && Shown("Panel_Ranking/ScrollView/Grid/0000000/Label_UserName") == null, "the normal top 100");
        Assert.Equal("-", Text("Panel_Ranking/Label_MyRanking"));
    }

    [Fact]
    public void PartySlot_DraggedOutOfTheParty_LeavesItOnTheServer()
    {
        LoginToWorldMap();
        Tap("StageIdx_1001");
        Tap("item(#000100101)");
        Tap("Obj_QuestInfo/Btn_Enter");
        Tap("PartyManager/Btn_PartyEdit");
        // Dropping slot 2's hero on the hero list empties that slot.
        Drag("PartyManage/Obj_PartySlot2/Obj_HeroSlot_S", "HeroList/ScrollView/Grid/Obj_HeroSlot_L_000");
        Tap("PartyManage/Btn_Close");
        // Closing the edit sends ModifyParty; the server's record is read only after that call
        // arrives.
        Until(() => game.Calls.Contains("Party/ModifyParty"), "the party sent");

        var party = (JObject)user.List("UdParty")[0];
        Assert.Equal((501L, 0L, 503L), ((long)party["unitSeq01"], (long)party["unitSeq02"], (long)party["unitSeq03"]));
    }

    [Fact]
    public void QuestPanel_RewardLabelsCountUpToTheQuestsGoldAndExp()
    {
        LoginToWorldMap();
        Tap("StageIdx_1001");
        Tap("item(#000100101)");
        // The labels count up over frames, so an early read would see a partial value.
        Until(() => Text("Obj_QuestInfo/Label_Gold") == "100", "the gold counted up");

        Assert.Equal("50", Text("Obj_QuestInfo/Label_Exp"));
    }

    // A stage info screen with a panel depth moves its nested panels' queues up to it, each keeping its place among them.
    [Fact]
    public void StageInfo_WithAPanelDepth_KeepsItsPanelsInTheirOrder()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
        EngineLoop.Step();
        var info = new GameObject("SubStageInfo").AddComponent<EvriViaSubStageInfo>();
        var back = new GameObject("Back").AddComponent<UIPanel>();
        var front = new GameObject("Front").AddComponent<UIPanel>();
        back.transform.SetParent(info.transform, false);
        front.transform.SetParent(back.transform, false);
        front.startingRenderQueue = 3001;
        info.panelDepth = 4000;
        info.InitData();
        // The outer panel starts at 3000 and the inner at 3001; after the move the outer is at
        // 4000 and the inner keeps its offset of 1, giving 4001.
        Assert.Equal((4000, 4001), (back.startingRenderQueue, front.startingRenderQueue));
    }

    [Fact]
    public void Stamina_CountedUpByTheServerAsTheClientCounts_AStartTakesTheCountedPoints()
    {
        // rank 7, 3 points, the last point 400 s ago: two points (180 s each) have come since, and quest 1-1 takes 5
        user.Info["userRank"] = 7;
        user.Data["UdStamina"]["staminaPoint"] = 3;
        user.Data["UdStamina"]["staminaTime"] = DateTime.Now.AddSeconds(-400).ToString("yyyy-MM-dd'T'HH:mm:ss");
        LoginToWorldMap();
        // The label shows 5, the stored 3 plus the 2 points counted since.
        Assert.Equal(("5", "62"), (Text("CommonTopAdventure/Stamina/Label_Stamina"), Text("CommonTopAdventure/Stamina/Label_Max")));
        Tap("StageIdx_1001");
        Tap("item(#000100101)");
        Tap("Obj_QuestInfo/Btn_Enter");
        Tap("PartyManager/Btn_Start");
        // Stamina is read only once the start has led to the Loading scene.
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the battle's loading");

        // The quest's cost of 5 is taken from the 5 counted points, leaving 0.
        Assert.Equal(0, (int)user.Data["UdStamina"]["staminaPoint"]);
    }
}
