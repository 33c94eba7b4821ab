/*
 * Drives the world map and the screens reached from it with taps and drags, then checks two
 * things: the server's record of the user (user.Info, user.Data, user.List) and the client's
 * DataManager and Global state. Before every test the constructor signs up a user, seeds its gold
 * and an intrusion point, and logs in to the world map. Most tests take the same path: open a
 * stage's info, fill the party with PutInParty, and close the edit with CloseEdit so that the
 * party the server answered is in place. They then tap Start and wait for the Loading scene.
 * Assertions on game.Calls check which server APIs ran and in what order.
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
/// The world map, stage select, party and formation screens and the battle starts, through their views, against the
/// stand-in servers: a user past the tutorial logs in and lands on the world map.
/// </summary>
public class PartyTests : OnServers
{
    /// <summary>
    /// The server's record of the signed-up user; tests edit it before a screen asks for it and
    /// read it back after the client's requests.
    /// </summary>
    readonly GameServer.User user;

    public PartyTests() : base("party", "Main", "Loading")
    {
        user = SignUpPastTutorial("Party01");
        // Gold arithmetic used by the tests: the formation upgrade leaves 2500 (500 paid), and the
        // dimension chest leaves 3400 (400 paid).
        user.Info["userGold"] = 3000;
        // This one point is what makes the intrusion button show "MAX" in the intrusion test.
        user.Info["intrusionPoint"] = 1;    // a quest lost: the first level's boss intrudes at the world map's first list
        try
        {
            // Login runs inside the try because a constructor that throws returns no instance, so
            // nothing else would ever dispose what the base constructor set up.
            LoginToWorldMap();
        }
        catch
        {
            // Releases the base's setup before the failure propagates.
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Blocks until the server's call log holds the given API path; the path doubles as Until's
    /// label.
    /// </summary>
    void Wait(string api) { Until(() => game.Calls.Contains(api), api); }

    /// <summary>
    /// Taps stage 1001, then the quest's list item, then Enter. The item name is "#000" plus the
    /// quest id, so "100101" taps "item(#000100101)". Only quests listed under stage 1001 can be
    /// opened this way.
    /// </summary>
    void OpenQuest(string quest)
    {
        Tap("StageIdx_1001");
        Tap("item(#000" + quest + ")");
        Tap("Obj_QuestInfo/Btn_Enter");
    }

    /// <summary>
    /// Each listed cell is dragged onto the party slot matching its position among the arguments:
    /// PutInParty(root, 0, 1) drags Obj_HeroSlot_L_000 to Obj_PartySlot1 and Obj_HeroSlot_L_001 to
    /// Obj_PartySlot2.
    /// </summary>
    internal static void PutInParty(string root, params int[] cells)
    {
        for (int i = 0; i < cells.Length; i++)
            Drag(root + "/HeroList/ScrollView/Grid/Obj_HeroSlot_L_00" + cells[i], root + "/PartyManage/Obj_PartySlot" + (i + 1) + "/Sprite_IconFrame");
    }

    /// <summary>The party edit closed, and the party bar showing the party the server answered.</summary>
    void CloseEdit(int members)
    {
        // Closing the edit is what sends the party; the wait on _nowNumMembers keeps later
        // assertions from reading the bar before the answer is applied.
        Tap("PartyManage/Btn_Close");
        Until(() => UnityEngine.Object.FindObjectOfType<PartyManager>()._nowNumMembers == members, "the party bar's members");
    }

    [Fact]
    public void StageSelect_QuestAndParty_StartQuestTakesStaminaAndLoadsTheBattle()
    {
        // The labels are compared with the localized texts, so the test holds in any language the
        // LocalizationManager loads.
        Assert.Equal(LocalizationManager.GT_Stage("zone_1"), Text("Obj_WorldStageLabel/Label_Zone"));
        Assert.Equal(LocalizationManager.GT_Stage("stage_1001"), Text("StageIdx_1001/Sprite_Back/Label_StageNumber"));
        OpenQuest("100101");
        Assert.Equal(LocalizationManager.GT_Stage("quest_100101"), Text("Panel_StageInfo/Label_Name"));
        // The quest costs 5 stamina; the user starts at 30 (the refused-start test shows 30
        // untouched), so a start leaves 25.
        Assert.Equal("-5", Text("PartyManager/Btn_Start/Label_Stamina"));
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0);
        CloseEdit(1);
        Tap("PartyManager/Btn_Start");
        // Reaching the Loading scene means the start request was answered and the battle's scene
        // change began.
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the battle's loading");

        Assert.Equal("LevelScene", Loading.nextSceneName);
        Assert.Equal((GameMode.Quest, 100101), (Global.gameMode, Global.GetModeStageID(GameMode.Quest)));
        Assert.False(string.IsNullOrEmpty(Global.stageUUID));
        // 30 - 5 = 25, checked on the server's record and again on the client's copy so both agree
        // after the start.
        Assert.Equal(25, (int)user.Data["UdStamina"]["staminaPoint"]);
        Assert.Equal(25, DataManager.instance.UdStaminaInfo.staminaPoint);
    }

    [Fact]
    public void PartyEdit_DraggedUnitsAreSavedForAllFivePartiesOnClose()
    {
        OpenQuest("100101");
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0, 1);
        CloseEdit(2);

        // Only party 1 was edited, yet the server then holds five UdParty rows, so closing the
        // edit sends every party.
        var party = (JObject)user.List("UdParty")[0];
        // GetParty reads the client's saved members for party 1; the server's party must match
        // those unit numbers, with the third slot 0.
        var members = EvriViaUserSettings.GetParty(1);
        Assert.Equal((1, members[0], members[1], 0L), ((int)party["partyId"], (long)party["unitSeq01"], (long)party["unitSeq02"], (long)party["unitSeq03"]));
        Assert.Equal(5, user.List("UdParty").Count);
        // Counts only active hero slots under the bottom bar, so the bar shows the two members
        // just placed.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<EvriViaHeroSlot>().Count(s => s.gameObject.activeInHierarchy && PathOf(s.transform).Contains("PartyManager/Obj_Bottom")));
    }

    [Fact]
    public void Formation_ChosenAndUpgraded_GoldPaidAndTheChoiceSent()
    {
        OpenQuest("100101");
        Tap("PartyManager/Btn_PartyEdit");
        // The formation list opens from inside the party edit, and the choice is only sent once
        // both screens are closed.
        Tap("PartyManage/Btn_Formation");
        // Formation 2 is chosen, while formation 1 is the one upgraded next, so the test checks
        // the choice and the upgrade separately.
        Tap("Grid/#0000002");
        Tap("Grid/#0000001/Btn_Upgrade");
        Assert.Equal("2", Text("UpgradePopup/Obj_After/Label_FormationLevel/Label_Value"));
        Tap("UpgradePopup/Btn_Confirm");
        // The grid label changes from Lv.1 to "Lv.2/30" only once the upgrade's answer arrives.
        Until(() => Text("Grid/#0000001/Label_Level") == "Lv.2/30", "the level shown");
        Tap("PartyManager_ChangeFormation/Btn_Close");
        Tap("PartyManage/Btn_Close");
        // The chosen formation reaches the server through Party/ModifyParty when the party edit
        // closes.
        Wait("Party/ModifyParty");

        // Level 2 and 3000 - 500 = 2500 gold on the server, with the client's gold checked below.
        Assert.Equal((2, 2500L), ((int)user.List("UdFormation")[0]["formationLevel"], (long)user.Info["userGold"]));
        Assert.Equal(2, (int)user.List("UdParty")[0]["formationId"]);
        Assert.Equal(2500, DataManager.instance.UdUserInfo.userGold);
    }

    [Fact]
    public void Formation_ListWithAFormationNotOwned_StillOpensTheOwnedOnesUpgrade()
    {
        // Drops formation 2 from the client's owned list before the screen builds, so the grid
        // holds an entry the user doesn't own.
        DataManager.instance.UdFormationInfo.Remove(2);
        OpenQuest("100101");
        Tap("PartyManager/Btn_PartyEdit");
        Tap("PartyManage/Btn_Formation");
        Tap("Grid/#0000001/Btn_Upgrade");

        Assert.Equal("2", Text("UpgradePopup/Obj_After/Label_FormationLevel/Label_Value"));
    }

    [Fact]
    public void PartyEdit_HeroDraggedOutAndDroppedOnNothing_LeavesTheParty()
    {
        OpenQuest("100101");
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0, 1);
        // Advances one frame after the drags before the slot views are searched.
        EngineLoop.Step(1f / 30f);
        var hero = UnityEngine.Object.FindObjectsOfType<EvriViaPartyManagementUIPartyManageSlot>()
            .Single(s => s.gameObject.activeInHierarchy && s.slotNumber == 1 && PathOf(s.transform).Contains("PartyManager_PartyManagerEdit")).gameObject;
        // NGUI events are sent straight to slot 1's hero: press, drag 400 px down, and release
        // over no hovered object, so the drop finds no target.
        UICamera.Notify(hero, "OnPress", true);
        UICamera.Notify(hero, "OnDragStart", null);
        UICamera.Notify(hero, "OnDrag", new Vector2(0f, -400f));
        UICamera.hoveredObject = null;
        UICamera.Notify(hero, "OnDragEnd", null);
        UICamera.Notify(hero, "OnPress", false);
        // Two heroes were placed and one dragged out, so the bar must show 1 member.
        CloseEdit(1);

        // Slot 1 of party 1 now holds 0, meaning it is empty.
        Assert.Equal(0L, EvriViaUserSettings.GetParty(1)[0]);
    }

    [Fact]
    public void Arena_ShowsTheRanking_ClaimsTheRewardOnce_AndStartsAMatch()
    {
        Tap("Grid_Content/Btn_Arena");
        // The ranking loads from the server, so its first row is awaited before being read.
        Until(() => Shown("Grid/Obj_Cell_000/Label_UserName") != null, "the ranking");
        Assert.Equal("Party01", Text("Grid/Obj_Cell_000/Label_UserName"));
        Tap("Arena_Lobby/Btn_Reward");
        Wait("Arena/RewardArena");
        Tap("Popup/OK");
        // A second tap on the reward must be refused on the client with the arena_reward_error
        // popup.
        Tap("Arena_Lobby/Btn_Reward");
        Assert.Equal(LocalizationManager.GT_Etc("arena_reward_error"), Text("Popup/Message"));
        Tap("Popup/OK");
        // The single claim left one mail worth 5000 gold, its uuid being "reward2-" plus the
        // user's SNo.
        Assert.Equal(5000, (int)user.List("UdMail").OfType<JObject>().Single(m => (string)m["uuid"] == "reward2-" + user.SNo)["mailGold"]);

        Tap("Arena_Lobby/Btn_Enter");
        PutInParty("Arena_PartyEdit", 2);
        Tap("Arena_PartyEdit/Btn_StartArena");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the match's loading");

        Assert.Equal(("LevelScene", GameMode.Arena), (Loading.nextSceneName, Global.gameMode));
        // Apart from ContentArena, the only Arena calls are reward, party change and start, in
        // that order. This proves the second reward tap never reached the server.
        Assert.Equal(new[] { "Arena/RewardArena", "Arena/ModifyArenaParty", "Arena/StartArena" }, game.Calls.Where(c => c.StartsWith("Arena/") && c != "Arena/ContentArena"));
        Assert.Equal(4, (int)user.Data["UdStamina"]["arenaPoint"]);
    }

    [Fact]
    public void DailyDungeon_CellToStageInfo_StartCountsThePlayAndLoadsTheBattle()
    {
        Tap("Grid_Content/Btn_Special");
        Tap("SPDungeon/ScrollView/Grid/0_1");
        // The dungeon's play count reads 0 of 3 before the start.
        Assert.Equal("0/3", Text("0_1/Obj_Count/Label_Count"));
        Tap("SPDungeon/Btn_Enter");
        Assert.Equal(LocalizationManager.GT_Stage("daily_10"), Text("Panel_StageInfo/Label_Name"));
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0);
        CloseEdit(1);
        Tap("PartyManager/Btn_Start");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the battle's loading");

        Assert.Equal(("LevelScene", GameMode.Daily, 1001), (Loading.nextSceneName, Global.gameMode, Global.dailyDungeonID));
        var played = (JObject)user.List("UdDailyDungeonSchedule").Single();
        // The start counts one play under the schedule's uuid, which becomes the stage UUID, and
        // leaves 24 stamina: 6 taken from 30.
        Assert.Equal((1, (string)played["uuid"], 24), ((int)played["playCount"], Global.stageUUID, (int)user.Data["UdStamina"]["staminaPoint"]));
    }

    [Fact]
    public void Raid_BossInfoEnterToParty_StartRaidLoadsTheBattle()
    {
        Tap("Grid_Content/Btn_Raid");
        // The boss info is built from the ContentRaid answer, so its Enter button is only tapped
        // after that call.
        Wait("Raid/ContentRaid");
        Tap("Raid/Panel_BossInfo/Obj_Buttons/Bottom/Obj_Button_Enter");
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0);
        CloseEdit(1);
        Tap("PartyManager/Btn_Start");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the battle's loading");

        Assert.Equal(("LevelScene", GameMode.Raid, 1), (Loading.nextSceneName, Global.gameMode, Global.GetModeStageID(GameMode.Raid)));
        // The raid's uuid from the client data is the stage UUID; the raid id is checked against
        // 9011.
        Assert.Equal((DataManager.instance.UdRaid.uuid, 9011), (Global.stageUUID, DataManager.instance.UdRaid.raidId));
        // 30 - 22 = 8 stamina taken by the raid start.
        Assert.Equal(22, (int)user.Data["UdStamina"]["staminaPoint"]);
    }

    [Fact]
    public void BossDungeon_RewardOnce_RankingTab_AndEnterStartsTheBoss()
    {
        Tap("Grid_Content/Btn_Boss");
        Tap("Obj_Reward/Btn_Reward");
        // The reward popup's OK is only tapped after the RewardBoss call has been made.
        Wait("Boss/RewardBoss");
        Tap("Popup/OK");
        Tap("SpecialStage_BossDungeon/Tab_Ranking");
        Until(() => Shown("Panel_Ranking/ScrollView/Grid/0000000/Label_UserName") != null, "the top 100");
        // The user is first in the easy top 100, being its only player.
        Assert.Equal("Party01", Text("0000000/Label_UserName"));
        Tap("SpecialStage_BossDungeon/Tab_BossList");
        Tap("Obj_RightInfo_BossList/Btn_Enter");
        // No hero has entered yet, so the count reads 0 of 5.
        Assert.Equal("0/5", Text("Obj_HeroEnter/Label_Count"));
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0);
        CloseEdit(1);
        Tap("PartyManager/Btn_Start");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the battle's loading");

        Assert.Equal(("LevelScene", GameMode.Suppress, 9101), (Loading.nextSceneName, Global.gameMode, Global.bossdungeonListId));
        // One easy play is counted, both per boss and in total, and 10 stamina is taken (30 to
        // 20).
        Assert.Equal((1, 1, 20), ((int)user.Data["UdBoss"]["playEasyBoss01"], (int)user.Data["UdBoss"]["totalPlayEasyBoss"], (int)user.Data["UdStamina"]["staminaPoint"]));
        // The earlier reward claim produced one 2000-gold mail with uuid "reward1-" plus SNo.
        Assert.Equal(2000, (int)user.List("UdMail").OfType<JObject>().Single(m => (string)m["uuid"] == "reward1-" + user.SNo)["mailGold"]);
    }

    [Fact]
    public void Dimension_StageInfoShowsTheEnemies_ItsOwnPartyStartsTheStage()
    {
        Tap("Grid_Content/Btn_Dimension");
        Tap("Dimension/ScrollView/stage_01");
        Assert.Equal(LocalizationManager.GT_Stage("dimension_1"), Text("Dimension_StageInfo/Label_StageName"));
        // Enemy slot 5's level is read from the stage info built for dimension 1.
        Assert.Equal("10", Text("Obj_Slot5/Obj_EnemySlot/Label_Level"));
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0);
        CloseEdit(1);
        Tap("PartyManager/Btn_Start");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the battle's loading");

        Assert.Equal(("LevelScene", GameMode.Dimension, 1), (Loading.nextSceneName, Global.gameMode, Global.GetModeStageID(GameMode.Dimension)));
        Assert.Equal((string)user.Data["UdDimension"]["uuid"], Global.stageUUID);
        // The dimension party is kept by the client in its own party number and is not sent with
        // ModifyParty. Its first member must be set after the start.
        Assert.DoesNotContain("Party/ModifyParty", game.Calls);
        Assert.NotEqual(0L, EvriViaUserSettings.GetParty(EvriViaUserSettings.PARTY_NUMBER_DIMENISON)[0]);
    }

    [Fact]
    public void Dimension_ChestOfAClearedStage_PaysItsGoldAndOpensTheNext()
    {
        Tap("Grid_Content/Btn_Dimension");
        Wait("Dimension/ContentDimension");
        // Edits the server's dimensionId after the first content answer, then closes and reopens
        // the screen so it is rebuilt from the changed record with stage 1 cleared.
        user.Data["UdDimension"]["dimensionId"] = 2;
        Tap("Dimension/Btn_Close");
        Tap("Grid_Content/Btn_Dimension");
        Tap("stage_01/Btn_Treasure");
        Wait("Dimension/RewardDimension");
        // The client's dimensionId moving from 2 to 3 shows the next stage opened.
        Until(() => DataManager.instance.UdDimensionInfo.dimensionId == 3, "the next stage");

        // 3000 + 400 chest gold.
        Assert.Equal(3400L, (long)user.Info["userGold"]);
    }

    [Fact]
    public void EventDungeon_CategoryToEpisode_EnterStartsTheEventQuest()
    {
        Tap("Grid_Content/Btn_EventDungeon");
        Tap("EventDungeonCategory/ScrollView/Grid/000");
        // Opening category 000 lists episode quest_300101 as its first row.
        Assert.Equal(LocalizationManager.GT_Stage("quest_300101"), Text("EventDungeon/ScrollView/Grid/000/Label_Title"));
        Tap("EventDungeon/ScrollView/Grid/000");
        Tap("EventDungeon/Btn_Enter");
        Assert.Equal(LocalizationManager.GT_Stage("quest_300101"), Text("Panel_StageInfo/Label_Name"));
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0);
        CloseEdit(1);
        Tap("PartyManager/Btn_Start");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the battle's loading");

        Assert.Equal(("LevelScene", GameMode.EventDungeon, 300101), (Loading.nextSceneName, Global.gameMode, Global.GetModeStageID(GameMode.EventDungeon)));
        // 30 - 4 = 26 stamina for the event quest.
        Assert.Equal(26, (int)user.Data["UdStamina"]["staminaPoint"]);
    }

    [Fact]
    public void EventDungeon_StoryEpisode_PlaysItsScenario_ClearsAndShowsTheCompletePopup()
    {
        Tap("Grid_Content/Btn_EventDungeon");
        // Category 001's first episode is a story: Enter plays its scenario and clears it with no
        // battle.
        Tap("EventDungeonCategory/ScrollView/Grid/001");
        Tap("EventDungeon/ScrollView/Grid/000");
        Tap("EventDungeon/Btn_Enter");
        Tap("Scenario/Next");
        Until(() => Shown("Popup_CompleteReward/Label_Message") != null, "the complete popup");

        Assert.Equal("灯籠の夜" + LocalizationManager.GT_Etc("eventdungeon_complete"), Text("Popup_CompleteReward/Label_Message"));
        // Besides ContentEventDungeon, only a start and a clear are called, in that order.
        Assert.Equal(new[] { "EventDungeon/StartEventDungeon", "EventDungeon/ClearedEventDungeon" }, game.Calls.Where(c => c.StartsWith("EventDungeon/") && c != "EventDungeon/ContentEventDungeon"));
        Tap("Popup_CompleteReward/Btn_OK");
        // Confirms OK closes the popup rather than leaving it up.
        Until(() => Shown("Popup_CompleteReward/Label_Message") == null, "the popup closed");
    }

    [Fact]
    public void Intrusion_TheButtonShowsTheBoss_OpensItsStageInfo_InvitesAndStarts()
    {
        // the first level's boss (its one point) intrudes at the world map button's first list
        Until(() => Shown("Obj_Intrusion/Label_Percent")?.GetComponent<UILabel>().text == "MAX", "the boss on the button");
        Tap("Grid_Content/Obj_Intrusion");
        Until(() => Shown("Obj_IntrusionInfo/Label_Percent") != null, "the intrusion's stage info");
        // The intrusion boss's health reads full in the stage info.
        Assert.Equal("600/600 (100%)", Text("Obj_IntrusionInfo/Label_Percent"));
        Tap("Obj_IntrusionInfo/Btn_Notify");
        Tap("Obj_NotifyPopup/Btn_All");
        // Inviting everyone must reach the server before the confirmation popup's OK is tapped.
        Wait("Intrusion/InviteIntrusion");
        Tap("Popup/OK");
        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0);
        CloseEdit(1);
        Tap("PartyManager/Btn_Start");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading", "the battle's loading");

        var intrusion = (JObject)user.List("UdIntrusion").Single();
        Assert.Equal(("LevelScene", GameMode.Intrusion, (string)intrusion["uuid"]), (Loading.nextSceneName, Global.gameMode, Global.stageUUID));
        // One member is recorded for the intrusion, the one that started it, and its boss id is
        // checked against 990190.
        Assert.Equal((990190, 1), ((int)intrusion["bossId"], user.List("UdIntrusionMember").Count));
    }

    [Fact]
    public void Start_RefusedWithItsPopup_ForAnEmptyPartyAndForTooLittleStamina()
    {
        OpenQuest("100102");
        // The party is still empty here, so the start is refused on the client with popup 1004,
        // and StartQuest must not be called.
        Tap("PartyManager/Btn_Start");
        Assert.Equal(LocalizationManager.GT_Etc("1004"), Text("Popup/Message"));
        Tap("Popup/OK");
        Assert.DoesNotContain("Quest/StartQuest", game.Calls);

        Tap("PartyManager/Btn_PartyEdit");
        PutInParty("PartyManager_PartyManagerEdit", 0);
        CloseEdit(1);
        Tap("PartyManager/Btn_Start");
        // With one hero placed, the start is refused for stamina; the popup has a Cancel button.
        Until(() => Shown("Popup/Cancel") != null, "the stamina popup");

        Assert.Equal(LocalizationManager.GT_Etc("net_1032"), Text("Popup/Message"));
        // The server keeps all 30 stamina and the scene stays on Main.
        Assert.Equal(30, (int)user.Data["UdStamina"]["staminaPoint"]);
        Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ScenarioStage_StartsAndClearsTheQuest_OpeningTheNextZone()
    {
        Tap("StageIdx_1002");
        // Tapping stage 1002 plays its story instead of opening a quest list; each Next advances
        // one line.
        Tap("Scenario/Next");   // the stage's story (stage_1002), two lines
        Tap("Scenario/Next");
        Wait("Quest/ClearedQuest");
        // The clear is applied on the client once the highest zone played becomes 2.
        Until(() => DataManager.instance.UdMaxPlayedInfo.zoneId == 2, "the clear applied");

        Assert.Equal(new[] { "Quest/StartQuest", "Quest/ClearedQuest" }, game.Calls.Where(c => c.StartsWith("Quest/") && c != "Quest/InfoQuest"));
        // Quest 100201 is stored with clear type 3, and the highest quest played moves on to
        // 200101.
        Assert.Equal(3, DataManager.instance.GetUdQuest(100201).clearType);
        Assert.Equal(200101, DataManager.instance.UdMaxPlayedInfo.questId);
    }
}
