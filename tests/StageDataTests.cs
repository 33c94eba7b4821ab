using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Servers.Cdn;
using Servers.Game;
using UnityEngine;
using Xunit;
using static BattleModesTests;

/// <summary>
/// The stages' own data: the tutorial's round lines, the boss round of Gate Breach (100102) with its lines and its
/// goblin waves, the party's buff and the goblins' stun, each from the quest's start on the party screen (the stand-in
/// game server, the bundles a login downloads) through the game's own code.
/// </summary>
public class StageDataTests
{
    public StageDataTests()
    {
        OnScreen.NewEngine("stagedata");
    }

    /// <summary>A user past the tutorial with the bundles a login downloads from the stand-in CDN and loads: the effects
    /// the battle's start spawns, the formations and the skills and buffs (read as the login reads them), the scenarios
    /// (blank: read from Resources).</summary>
    static GameServer Ready()
    {
        var game = SignedIn();
        using (CdnServer.Start(int.Parse(EvriViaConfiguration.cdn.Split(':')[1])))
        using (var web = new WebClient())
            foreach (var name in new[] { "Gameplay/Effect", "Gameplay/Formation", "Gameplay/SkillTriggerData", "Scenario/Scenario" })
            {
                var file = Path.Combine(Application.persistentDataPath, "GameAssets", Path.GetDirectoryName(name), "A_" + Path.GetFileName(name) + ".bin");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                web.DownloadFile(string.Format("http://{0}/1/Android/{1}.bin", EvriViaConfiguration.cdn, name), file);
                bool loaded = false;
                EvriViaResourceManager.LoadAssetBundleAsync(name, null, ok => loaded = ok);
                Until(() => loaded, name);
            }
        foreach (var text in EvriViaResourceManager.LoadAllAssetsFromAssetBundle<TextAsset>("Gameplay/SkillTriggerData"))
            DataManager.instance.InitSkillTriggerData(MiniJSON.Json.Deserialize(text.text) as Dictionary<string, object>);
        DataManager.instance.InitFormationData(MiniJSON.Json.Deserialize(EvriViaResourceManager.Load<TextAsset>("Gameplay/Formation:Formation").text) as Dictionary<string, object>);
        // the login's tables in the server's order (by name), the waves before the quests that name them
        DataManager.instance.InitGameData("GdQuest");
        return game;
    }

    static EvriViaPlayManager Play() { return EvriViaController.sharedInstance.playManager; }

    // The lines as the screen shows them: in Korean, the language kept until a start (EvriViaMain) sets the user's.
    static bool Says(string text) { return Shown("Scenario/Frame/Script") != null && Look("Scenario/Frame/Script") == text; }

    /// <summary>The quest started from the party screen, its battle built.</summary>
    static void Quest(GameServer game, int quest)
    {
        game.Find(DataManager.instance.UdUserInfo.sNo).Data["UdStamina"]["staminaPoint"] = 60;
        Start(GameMode.Quest, quest);
        Until(() => EvriViaController.sharedInstance != null && Play().mode != null, "the battle");
    }

    /// <summary>A finger on a unit's body (a metre up, clear of the unit in front of its feet), as EasyTouch reports it.</summary>
    static void Touch(GameObject go)
    {
        var gesture = new Gesture { fingerIndex = 0, pickedObject = go, position = Camera.main.WorldToScreenPoint(go.transform.position + Vector3.up) };
        EasyTouch.RaiseEvent(EasyTouch.EvtType.On_TouchStart, gesture);
        EasyTouch.RaiseEvent(EasyTouch.EvtType.On_SimpleTap, gesture);
        EasyTouch.RaiseEvent(EasyTouch.EvtType.On_TouchUp, gesture);
    }

    // Step 13's round lines: Next moves "Tap a hero" on to its focus on the first hero, touching that hero moves the
    // focus on, and Next closes the last line.
    [Fact]
    public void TutorialRoundLines_MoveOnWithNext_AndWithTheTouchedHero()
    {
        using (var game = Ready())
        {
            game.Find(DataManager.instance.UdUserInfo.sNo).Info["statusTutorial"] = DataManager.instance.UdUserInfo.statusTutorial = 13;
            Quest(game, 100101);
            Until(() => Says("유닛을 탭하면 그 유닛을 조작할 수 있습니다."), "the round's line");
            Tap("Scenario/Next");
            Until(() => EvriViaScenarioUI.current?.currentScript?.type == "focus", "the focus on the hero");
            Touch(Play().myParty.members[0].gameObject);
            Until(() => Says("게이지가 가득 차면 스킬을 쓸 수 있습니다."), "the next line");
            Tap("Scenario/Next");
            Until(() => Shown("Scenario/Next") == null, "the lines closed");
        }
    }

    // Gate Breach's one round is its boss round: the Warden (a boss) says his line as it starts (GdScenarioSetting
    // r1Start) and the party's line plays at his fall (r1NpcDead).
    [Fact]
    public void GateBreach_IsTheWardensBossRound_WithHisLineAtTheStart_AndOneAtHisFall()
    {
        using (var game = Ready())
        {
            Quest(game, 100102);
            Until(() => Says("내가 서 있는 한, 누구도 이 문을 지나갈 수 없다."), "the Warden's line");
            var warden = Play().otherParty.members.Single(u => u.infoId == 991003);
            Assert.Equal((true, 1, CytaTec.NPCType.Boss), (Play().isBossRound, Play().totalRound, warden.npcType));
            Tap("Scenario/Next");
            Until(() => Play().inBattle, "the fight");
            warden.Damage(Play().myParty.members[0], warden.totalHP * 2);
            Until(() => Says("수문장이 쓰러졌다. 성문은 우리 것이다!"), "the line at his fall");
        }
    }

    // Gate Breach's wave (GdMonsterWave 2): once the fight is on, goblins come in beside the Warden, two in all.
    [Fact]
    public void GateBreach_GoblinsComeInWaves()
    {
        using (var game = Ready())
        {
            Quest(game, 100102);
            Until(() => Shown("Scenario/Next") != null, "the Warden's line");
            Tap("Scenario/Next");
            Until(() => Play().otherParty.members.Count(u => u.infoId == 991001) == 2, "two goblins");
            Assert.Equal(3, Play().enemyCount);
        }
    }

    // The mage's Arcane Ward (GdUnit skill04Id 1201) puts buff 1301 on the party at the round's start; a 1-1 goblin's
    // Head Bash (GdNpc skillId 2101) stuns a hero with buff 1302.
    [Fact]
    public void Quest11_TheMagesWardBuffsTheParty_AndAGoblinsHeadBashStunsAHero()
    {
        using (var game = Ready())
        {
            Quest(game, 100101);
            Until(() => Play().myParty.members.All(h => h.HasBuff(1301)), "the ward on the party");
            Until(() => Play().myParty.members.Any(h => h.HasBuff(1302) && h.isStunned), "a stunned hero");
        }
    }

    // At the tutorial's boss step, too little stamina for Gate Breach: the party screen's error, then its line.
    [Fact]
    public void BossStepShortOfStamina_ThePartyScreenSaysSo()
    {
        using (var game = Ready())
        {
            game.Find(DataManager.instance.UdUserInfo.sNo).Info["statusTutorial"] = DataManager.instance.UdUserInfo.statusTutorial = 16;
            Start(GameMode.Quest, 100102);
            Until(() => Shown("Popup/OK") != null, "the stamina error");
            Tap("Popup/OK");
            Until(() => Says("이 퀘스트에 필요한 스태미나가 부족해. 스태미나는 시간이 지나면 회복돼."), "the party screen's line");
        }
    }
}
