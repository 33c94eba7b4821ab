using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;
using static BattleModesTests;

/// <summary>
/// Battle I: quest 1-1 started from the party screen (as BattleModesTests start the other modes) on the stand-in game
/// server, ended by the quest mode's own Win or by the pause menu's give-up, through the game's code.
/// </summary>
public class BattleQuestTests
{
    static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    public BattleQuestTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "battlequest-tests-" + Guid.NewGuid().ToString("N"));
    }

    // B1, B21: the quest won sends ClearedQuest; its gold and rank EXP are paid (10 EXP is rank 2 in GdUserRankExp),
    // the answer is applied, the result screen shows the stage and its gauge opens the rank-up popup.
    [Fact]
    public void Quest_Cleared_PaysTheRewards_RaisesTheRank_AndTheResultShowsThem()
    {
        using (var game = SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            Start(GameMode.Quest, 100101);
            End(true);
            Until(() => game.Calls.Contains("Quest/ClearedQuest") && Shown("BattleResult/Win/Btn_WorldMap") != null, "the clear and the win screen");
            Assert.Equal(100, (long)user.Info["userGold"]);
            Assert.Equal(2, (long)user.Info["userRank"]);
            Assert.Equal(2, DataManager.instance.UdUserInfo.userRank);
            Assert.Equal("Gate Watch", Look("BattleResult/StageName"));
            Until(() => Shown("Popup_RankUPPopup/Btn_OK") != null, "the rank-up popup");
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
}
