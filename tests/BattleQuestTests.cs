using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static BattleModesTests;

/// <summary>
/// Battle I: quest 1-1 started from the party screen (as BattleModesTests start the other modes) on the stand-in game
/// server, ended by the quest mode's own Win or by the pause menu's give-up, through the game's code.
/// </summary>
public class BattleQuestTests
{
    public BattleQuestTests()
    {
        OnScreen.NewEngine("battlequest");
    }

    // B1, B21: the quest won sends ClearedQuest; its gold and rank EXP are paid (10 EXP is rank 2 in GdUserRankExp),
    // the stamina filled on the rank-up, the answer is applied, the result screen shows the stage and its gauge opens the rank-up popup.
    [Fact]
    public void Quest_Cleared_PaysTheRewards_RaisesTheRank_AndTheResultShowsThem()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            Start(GameMode.Quest, 100101);
            End(true);
            Until(() => game.Calls.Contains("Quest/ClearedQuest") && Shown("BattleResult/Btn_WorldMap") != null, "the clear and the win screen");
            Assert.Equal(100, (long)user.Info["userGold"]);
            Assert.Equal(2, (long)user.Info["userRank"]);
            Assert.Equal(2, DataManager.instance.UdUserInfo.userRank);
            Assert.Equal(52, DataManager.instance.UdStaminaInfo.staminaPoint);     // the rank-up fills it to rank 2's max
            Assert.Equal("Gate Watch", Look("BattleResult/StageName"));
            Until(() => Shown("Popup_RankUPPopup/Btn_OK") != null, "the rank-up popup");
        }
    }

    // T24: the EXP booster used (UseBoosterItem: x2 for an hour) doubles the clear's rank and unit EXP: 20 EXP is rank 3.
    [Fact]
    public void Quest_ClearedWhileTheExpBoosterRuns_PaysDoubleExp()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            user.List("UdParty").Add(new JObject { ["partyId"] = 1, ["unitSeq01"] = user.List("UdUnit")[0]["unitSeq"] });
            bool used = false;
            NetworkManager.UseBoosterItem(user.SNo, 100401, (q, r) => used = true);
            Until(() => used, "the booster");
            Start(GameMode.Quest, 100101);
            End(true);
            Until(() => game.Calls.Contains("Quest/ClearedQuest") && Shown("BattleResult/Btn_WorldMap") != null, "the clear and the win screen");
            Assert.Equal((20L, 100L, 100L), ((long)user.Info["userExp"], (long)user.Info["userGold"], (long)user.List("UdUnit")[0]["unitExp"]));
            Assert.Equal(3, DataManager.instance.UdUserInfo.userRank);
        }
    }

    // A clear's unit EXP goes to the party the start named (party 1: the first four of the user's six units), not to the others.
    [Fact]
    public void Quest_Cleared_GivesUnitExpToThePartysUnitsOnly()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            var units = user.List("UdUnit");
            user.List("UdParty").Add(new JObject(new JProperty("partyId", 1), Enumerable.Range(0, 4).Select(i => new JProperty("unitSeq0" + (i + 1), units[i]["unitSeq"]))));
            Start(GameMode.Quest, 100101);
            End(true);
            Until(() => game.Calls.Contains("Quest/ClearedQuest"), "the clear");
            Assert.Equal(new[] { 50L, 50L, 50L, 50L, 0L, 0L }, units.Select(unit => (long)unit["unitExp"]));
        }
    }

    // B19, B20: pause → give up sends FailedQuest, the lose screen names the continue's price, and continuing pays it
    // in dia (ContinueQuest) and takes the battle up again.
    [Fact]
    public void Quest_GivenUp_FailsIt_AndContinuingPaysTheDia()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            Start(GameMode.Quest, 100101);
            Until(() => EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager.mode != null, "the battle");
            EngineLoop.Run(60);
            foreach (var button in new[] { "Container/Pause", "Option/Btn_GiveUp", "Popup/OK" })
            {
                Until(() => Shown(button) != null, button);
                Tap(button);
            }
            Until(() => game.Calls.Contains("Quest/FailedQuest") && Shown("BattleResult/Lose/Btn_Continue") != null, "the lose screen");
            // the result's buttons answer once its animation has ended
            Until(() => { Tap("BattleResult/Lose/Btn_Continue"); return Shown("Popup/OK") != null; }, "the continue popup");
            Tap("Popup/OK");
            Until(() => game.Calls.Contains("Quest/ContinueQuest"), "the continue");
            Assert.Equal(90, (long)user.Info["userDiaBonus"]);
        }
    }

    // A quest lost (no cleared result) still runs the result chain to its end: the loss is the first level's one
    // humiliation point, so the lose screen's intrusion check finds the boss that now intrudes and shows its alert.
    [Fact]
    public void Quest_Lost_TheLoseScreenAlertsTheIntrudingBoss()
    {
        using (var game = SignedIn())
        {
            Start(GameMode.Quest, 100101);
            End(false);
            Until(() => game.Calls.Contains("Quest/FailedQuest") && Shown("BattleResult/Lose/Btn_Continue") != null, "the lose screen");
            Until(() => Shown("BattleResult/IntrusionAlert") != null, "the intrusion alert");
            Assert.NotEqual(0, DataManager.instance.UdIntrusionInfo.bossId);
        }
    }

    // B20: Normal 1-1 (difficultyType 2, a quest that may be replayed) won, the result offers retry; its wired button
    // opens the quest panel again and the party screen's start sends the second StartQuest.
    [Fact]
    public void NormalQuest_Cleared_RetryStartsItAgain()
    {
        using (var game = SignedIn())
        {
            Start(GameMode.Quest, 110101);
            End(true);
            Until(() => game.Calls.Contains("Quest/ClearedQuest") && Shown("BattleResult/Win/Btn_Retry") != null, "the retry button");
            Until(() => Shown("Popup_RankUPPopup/Btn_OK") != null, "the rank-up popup");
            Tap("Popup_RankUPPopup/Btn_OK");
            Until(() => { Tap("BattleResult/Win/Btn_Retry"); return Shown("Obj_QuestInfo/Btn_Enter") != null; }, "the quest panel");
            Tap("Obj_QuestInfo/Btn_Enter");
            Until(() => Shown("PartyManager/Btn_Start") != null, "the party screen");
            Tap("PartyManager/Btn_Start");
            Until(() => game.Calls.Count(c => c == "Quest/StartQuest") == 2, "the second start");
        }
    }

    // B20: a start refused for stamina (1032) opens the shop's stamina tab; its sale is paid in dia and the stamina
    // comes back in UdStamina.
    [Fact]
    public void StaminaShort_TheShopSellsStaminaForDia()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            EvriViaIAPHelper.Init();    // as EvriViaMain starts it: the shop fills its tabs once the store's products are loaded
            Start(GameMode.Quest, 100102);
            Until(() => Shown("Popup/OK") != null, "the stamina popup");
            Tap("Popup/OK");
            Until(() => Shown("Stamina/Scroll/Grid/Obj_ShopItemCell") != null, "the stamina tab");
            Tap("Stamina/Scroll/Grid/Obj_ShopItemCell");
            Tap("Popup/OK");
            Until(() => game.Calls.Contains("Store/BuyItem") && DataManager.instance.UdStaminaInfo.staminaPoint == 130, "the stamina bought");
            Assert.Equal(70, (long)user.Info["userDiaBonus"]);
            // the purchase's mission lists answered: a call left under way would hold the next test's calls
            Until(() => game.Calls.Contains("Mission/ListMissionPeriod") && UnitsTests.NetworkManagerIdle(), "the mission lists");
        }
    }
}
