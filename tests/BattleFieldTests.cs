using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static BattleModesTests;

/// <summary>
/// Battle I on the field: the Rampart Night quest (GdQuest 300301, the event stage 3003's, its own stage
/// St01_Gateway01_N01a) started from the party screen on the stand-in game server: the battle UI's formation button, the
/// battle's statistics on the result's damage screen, the stage's own map settings.
/// </summary>
public class BattleFieldTests
{
    public BattleFieldTests()
    {
        OnScreen.NewEngine("battlefield");
    }

    /// <summary>The Rampart Night quest started from the party screen, its battle built (stage, units, battle UI).</summary>
    static EvriViaPlayManager Started()
    {
        Start(GameMode.Quest, 300301);
        Until(() => EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager.mode != null, "the battle");
        EngineLoop.Run(30);
        return EvriViaController.sharedInstance.playManager;
    }

    /// <summary>The round's fight on as the quest mode's _BattleStart puts it: the battle UI shown, the play manager in
    /// battle (the mode's own way there waits on the effect bundles a login downloads, which these tests don't).</summary>
    static EvriViaPlayManager Fighting()
    {
        var play = Started();
        EvriViaController.sharedInstance.battleUIManager.Show();
        play.inBattle = true;
        return play;
    }

    // The auto-attack toggle off holds the heroes where they are sent (a drag, a tap); the formation button for the
    // attack lets them fight again.
    [Fact]
    public void AttackFormationButton_EndsTheHold()
    {
        using (var game = SignedIn())
        {
            var heroes = Fighting().myParty.members;
            Tap("Container/AutoAttack");
            if (!heroes[0].isHoldMove) Tap("Container/AutoAttack");   // the round's start shows it on; before that it shows off
            Assert.All(heroes, h => Assert.True(h.isHoldMove));
            Tap("Container/Btn_AttackFormation");
            Assert.All(heroes, h => Assert.False(h.isHoldMove));
        }
    }

    // B25: hits in the battle (EvriViaUnit.Damage, as a swing lands) are recorded per unit, dealt and taken; after the
    // clear the result's damage button opens Battle_DamageInfo showing each hero's recorded damage.
    [Fact]
    public void DamageInfo_AfterTheClear_ShowsTheDamageRecordedPerHero()
    {
        using (var game = SignedIn())
        {
            var play = Started();
            var heroes = play.myParty.members;
            var enemy = play.otherParty.members[0];
            play.inBattle = true;   // the round's fight on (EvriViaMode.BattleStart), where hits count
            enemy.Damage(heroes[1], 7f);
            enemy.Damage(heroes[0], 3f);
            Assert.Equal((7d, 10d), (EvriViaStatisticsManager.GetUnitData(heroes[1]).damageDealt, EvriViaStatisticsManager.GetUnitData(enemy).damageTaken));
            play.mode.Win();
            Until(() => game.Calls.Contains("Quest/ClearedQuest") && Shown("Win/Btn_BattleInfo") != null, "the win screen");
            // the result's buttons answer once its animation has ended, after the rank-up popup (the quest's 10 EXP: rank 2)
            Until(() => Shown("Popup_RankUPPopup/Btn_OK") != null, "the rank-up popup");
            Tap("Popup_RankUPPopup/Btn_OK");
            Until(() => { Tap("Win/Btn_BattleInfo"); return Shown("Battle_DamageInfo/Heroes") != null; }, "the damage screen");
            EngineLoop.Run(90);
            var shown = Shown("Battle_DamageInfo/Heroes").GetComponentsInChildren<EvriViaBattleUIDamageInfoHeroSlot>();
            Assert.Equal(heroes.Take(play.heroCount).Select(h => Mathf.RoundToInt((float)EvriViaStatisticsManager.GetUnitData(h).damageDealt).ToString()).OrderBy(t => t),
                         shown.Select(slot => slot.damageLabel.text).OrderBy(t => t));
            Assert.Contains("7", shown.Select(slot => slot.damageLabel.text));
            Assert.Contains("3", shown.Select(slot => slot.damageLabel.text));
        }
    }

    // B26: the quest's battleStage names its own stage; its map settings file places the spawn points on its start
    // points and gives its way points and enemy positions.
    [Fact]
    public void StageMapSettings_TheQuestsOwnStage_LoadedWithItsPositions()
    {
        using (var game = SignedIn())
        {
            Started();
            var stage = EvriViaController.sharedInstance.stageManager;
            Assert.Equal("St01_Gateway01_N01a", stage.mapName);
            Assert.Equal((new Vector3(-8, 0, 14), new Vector3(8, 0, 14), new Vector3(0, 0, 20)),
                         (stage.heroDefaultPosition.localPosition, stage.enemyDefaultPosition.localPosition, stage.bossAppearPosition.localPosition));
            Assert.Equal(new Vector3(0, 0, 2), stage.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_ONE));
            Assert.Equal(new Vector3(5, 0, 12), stage.mapSettings.GetEnemyPosition(1));
        }
    }

    // A stage name with no map of its own fails the load (the controller's popup then goes back to the world map).
    [Fact]
    public void StageLoad_AStageWithoutItsMap_Fails()
    {
        var stage = new GameObject("stage").AddComponent<EvriViaStageManager>();
        Assert.Throws<EvriViaStageManager.StageLoadException>(() => stage.Load("St09_Nowhere01_N01a", 1));
    }
}
