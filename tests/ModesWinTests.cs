using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Servers.Game;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// The battle modes played to their end by the fight itself, through their views, against the stand-in servers: a user
/// past the tutorial (its three starting units) logs in, lands on the world map, and each battle is fought by the units'
/// own AI on the stage the battle scene loads.
/// </summary>
public class ModesWinTests : OnServers
{
    readonly GameServer.User user;

    public ModesWinTests() : base("modeswin", "Main")
    {
        BattleModesTests.Scenes(false);
        user = SignUpPastTutorial("Winner01");
        user.Info["userRank"] = 5;
        try
        {
            LoginToWorldMap();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>The party screen's start, with the three starting units put in the party by its edit.</summary>
    static void StartWithPartyOfThree()
    {
        Tap("PartyManager/Btn_PartyEdit");
        PartyTests.PutInParty("PartyManager_PartyManagerEdit", 0, 1, 2);
        Tap("PartyManage/Btn_Close");
        Until(() => UnityEngine.Object.FindObjectOfType<PartyManager>()._nowNumMembers == 3, "the party bar");
        Tap("PartyManager/Btn_Start");
    }

    /// <summary>The win screen's world map button, tapped until it answers (once the screen's animation has ended), and the
    /// map's guide to Town read.</summary>
    static void ToWorldMap()
    {
        bool guide = false;
        Until(() =>
        {
            var button = Shown("Battle_Win/Btn_WorldMap");
            if (button != null)
                UICamera.Notify(button, "OnClick", null);
            var next = Shown("Scenario/Next");
            if (next != null && Shown("Grid_Content/Obj_Intrusion") != null)
            {
                UICamera.Notify(next, "OnClick", null);
                guide = true;
            }
            return guide;
        }, "the world map and its guide");
    }

    /// <summary>The battle's own fight, until the mode's end call reaches the server.</summary>
    EvriViaPlayManager Fought(string end)
    {
        Until(() => EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager.mode != null, "the battle");
        var play = EvriViaController.sharedInstance.playManager;
        Until(() => game.Calls.Contains(end), end);
        return play;
    }

    // Knight Trial's first stage is won by the starting party's fight: the clear call pays the row's gold and the win
    // screen names the dungeon.
    [Fact]
    public void Daily_FirstStage_IsWonByTheFight_AndItsRewardsLand()
    {
        Tap("Grid_Content/Btn_Special");
        Tap("SPDungeon/ScrollView/Grid/0_1");
        Tap("SPDungeon/Btn_Enter");
        StartWithPartyOfThree();
        var play = Fought("DailyDungeon/ClearedDailyDungeon2");
        Assert.All(play.otherParty.members, m => Assert.False(m.isAlive));
        Until(() => Shown("Battle_Win/Label_StageName") != null, "the win screen");
        Assert.Equal(LocalizationManager.GT_Stage("daily_10"), Text("Battle_Win/Label_StageName"));
        Assert.Equal(300, (long)user.Info["userGold"]);
    }

    // Agnios (raid list row 1) is beaten by the starting party: ClearedRaid ends the raid under way and pays the list
    // row's gold, which the win screen shows.
    [Fact]
    public void Raid_FirstBoss_IsBeatenByTheFight_AndItsGoldLands()
    {
        Tap("Grid_Content/Btn_Raid");
        Tap("Raid/Panel_BossInfo/Obj_Buttons/Bottom/Obj_Button_Enter");
        StartWithPartyOfThree();
        Fought("Raid/ClearedRaid");
        Until(() => Shown("Battle_Win/UserInfo/Label_Gold") != null && Text("Battle_Win/UserInfo/Label_Gold") == "500", "the win screen's gold");
        Assert.Equal(500, (long)user.Info["userGold"]);
        Assert.Null(user.Data["UdRaid"]);
    }

    // Rift I is cleared by the fight (its units' HP kept), and back on the world map its chest pays the stage's gold.
    [Fact]
    public void Dimension_FirstStage_IsClearedByTheFight_AndItsChestPays()
    {
        Tap("Grid_Content/Btn_Dimension");
        Tap("Dimension/ScrollView/stage_01");
        StartWithPartyOfThree();
        Fought("Dimension/ClearedDimension");
        Assert.Equal(3, user.List("UdDimensionUnit").Count);
        ToWorldMap();
        Tap("Grid_Content/Btn_Dimension");
        Tap("stage_01/Btn_Treasure");
        Until(() => game.Calls.Contains("Dimension/RewardDimension") && DataManager.instance.UdDimensionInfo.dimensionId == 3, "the chest");
        Assert.Equal(400, (long)user.Info["userGold"]);
    }

    // A match against another user's arena party: both sides' units reach each other and hit (each is attacking at some
    // time), and the fight decides it at the time-over: the fuller party's HP wins, ClearedArena adds to the score.
    [Fact]
    public void Arena_BothPartiesFight_AndTheFightDecidesTheMatch()
    {
        var rival = game.SignUp("rival");
        rival.Info["nickname"] = "Rival";
        rival.List("UdUnit").Add(new JObject { ["unitSeq"] = 7, ["unitId"] = 101001, ["unitLevel"] = 1, ["unitGrade"] = 1 });
        rival.Info["userDelegateUnit"] = 7;
        rival.Data["UdArenaParty"] = new JObject { ["partyId"] = 6, ["formationId"] = 1, ["unitSeq01"] = 7 };
        Tap("Grid_Content/Btn_Arena");
        Tap("Arena_Lobby/Btn_Enter");
        PartyTests.PutInParty("Arena_PartyEdit", 0, 1, 2);
        Tap("Arena_PartyEdit/Btn_StartArena");
        Until(() => EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager.mode != null, "the match");
        var play = EvriViaController.sharedInstance.playManager;
        var attacked = new System.Collections.Generic.HashSet<EvriViaUnit>();
        Until(() =>
        {
            attacked.UnionWith(play.myParty.members.Concat(play.otherParty.members).Where(u => u.isAttacking));
            return attacked.Count == 4;
        }, "every unit attacking");
        Until(() => game.Calls.Contains("Arena/ClearedArena"), "the match's end");
        Until(() => Shown("Arena_Result/Label_AddScore") != null, "the arena result");
        Assert.Equal("(+10)", Text("Arena_Result/Label_AddScore"));
    }

    // The event's first episode is fought against its monster group and won: the complete popup names it, and its clear
    // opens the second episode, which the event list then starts (its story played and cleared).
    [Fact]
    public void EventQuest_FirstEpisodeWon_NamesIt_AndOpensTheSecond()
    {
        Tap("Grid_Content/Btn_EventDungeon");
        Tap("EventDungeonCategory/ScrollView/Grid/000");
        Tap("EventDungeon/ScrollView/Grid/000");
        Tap("EventDungeon/Btn_Enter");
        StartWithPartyOfThree();
        Tap("Scenario/Next");   // the round's line (GdScenarioSetting) before the fight
        var play = Fought("EventDungeon/ClearedEventDungeon");
        Assert.Equal(new[] { 991001, 991002 }, play.otherParty.members.Select(m => DataManager.instance.GetGdNpcOfUnit(m).id));
        Until(() => Shown("Popup_CompleteReward/Label_Message") != null, "the complete popup");
        Assert.Equal("祭りを襲う者たち" + LocalizationManager.GT_Etc("eventdungeon_complete"), Text("Popup_CompleteReward/Label_Message"));
        Tap("Popup_CompleteReward/Btn_OK");
        ToWorldMap();
        Tap("Grid_Content/Btn_EventDungeon");
        Tap("EventDungeonCategory/ScrollView/Grid/000");
        Tap("EventDungeon/ScrollView/Grid/001");
        Tap("EventDungeon/Btn_Enter");
        Tap("Scenario/Next");
        Until(() => game.Calls.Count(c => c == "EventDungeon/ClearedEventDungeon") == 2, "the second episode's clear");
        Assert.Equal(2, user.List("UdEventDungeon").Count(r => (int)r["clearType"] == 3));
    }

    // Two users: the host loses a quest, so the first level's boss intrudes on it (the invited user, with no point, has
    // none of its own), and invites its friend. The invited user accepts on the world map's button, fights the host's
    // boss (the damage comes off the shared HP), and once the host has finished it, is rewarded by mail.
    [Fact]
    public void Intrusion_InviteAccepted_TheHostsBossFought_AndRewarded()
    {
        var host = game.SignUp("host");
        host.Info["nickname"] = "Host";
        host.List("UdFriend").Add(new JObject { ["friendSNo"] = user.SNo });
        Func<string, JObject> hostCalls = call => { using (var web = new WebClient()) return JObject.Parse(web.DownloadString(string.Format("http://127.0.0.1:{0}/{1}", game.Port, call))); };
        hostCalls("Quest/FailedQuest?sNo=host");
        var boss = (JObject)hostCalls("Intrusion/ListIntrusion?sNo=host")["UdIntrusion"][0];
        Until(() => Shown("Obj_Intrusion/Label_Percent")?.GetComponent<UILabel>().text == "0%", "no boss of its own");
        hostCalls("Intrusion/InviteIntrusion?sNo=host&inviteType=1&uuid=" + boss["uuid"]);

        Until(() => Shown("Obj_Intrusion/Label_Enter")?.GetComponent<UILabel>().text == LocalizationManager.GT_Etc("intrusion_invited"), "the invite on the button");
        Tap("Grid_Content/Obj_Intrusion");
        Tap("Obj_PopUpEnterConfirm/Btn_Enter");
        Until(() => Shown("Obj_Intrusion/Label_Percent")?.GetComponent<UILabel>().text == "MAX", "the host's boss on the button");
        Tap("Grid_Content/Obj_Intrusion");
        StartWithPartyOfThree();
        Fought("Intrusion/EndIntrusion");
        var intrusion = (JObject)host.List("UdIntrusion").Single();
        int score = (int)user.List("UdIntrusionMember").Single()["score"];
        Assert.True(score > 0);
        Assert.Equal(600 - score, (int)intrusion["currentHp"]);

        var fight = hostCalls("Intrusion/StartIntrusion?sNo=host&uuid=" + boss["uuid"]);
        hostCalls("Intrusion/EndIntrusion?sNo=host&uuid=" + boss["uuid"] + "&battleUuid=" + fight["UdIntrusionMember"]["battleUuid"] + "&damageScore=" + (600 - score));
        ToWorldMap();
        Tap("Obj_Intrusion/Btn_Reward");
        Until(() => Shown("Obj_IntrusionReward/Label_Contribution") != null, "the reward popup");
        Assert.Equal(string.Format("{0} ({1:F1}%)", score, score / 6f), Text("Obj_IntrusionReward/Label_Contribution"));
        Assert.Equal(300, (int)user.List("UdMail").OfType<JObject>().Single(m => ((string)m["uuid"]).StartsWith("intrusion-"))["mailGold"]);
    }
}
