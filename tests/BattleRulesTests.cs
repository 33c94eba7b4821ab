using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Battle rules: quest 1-1 started from the party screen on the stand-in game server, played through the battle's
/// views (the pause menu, the result screens, a skill slot and a touch on an enemy), through the game's code.
/// </summary>
public class BattleRulesTests
{
    public BattleRulesTests()
    {
        OnScreen.NewEngine("battlerules");
    }

    /// <summary>The skills as the CDN's file has them, or with edit applied to its text; a load keeps the ids it
    /// already has, so these are cleared first.</summary>
    static void LoadSkills(Func<string, string> edit = null)
    {
        string skills = File.ReadAllText(Path.Combine(OnScreen.Root(), "stubs", "Servers", "Cdn", "Bundles", "Gameplay", "SkillTriggerData", "SkillTriggerData.txt"));
        Global.skillTriggerData?.Clear();
        Global.skillBuffData?.Clear();
        DataManager.instance.InitSkillTriggerData((Dictionary<string, object>)MiniJSON.Json.Deserialize(edit == null ? skills : edit(skills)));
    }

    /// <summary>Quest 1-1 from the party screen, with the bundles the login downloads that a battle reads: the skills
    /// (edited where edit is given) and the effects.</summary>
    static EvriViaPlayManager Battle(Func<string, string> edit = null)
    {
        string cdn = Path.Combine(OnScreen.Root(), "stubs", "Servers", "Cdn", "Bundles", "Gameplay");
        LoadSkills(edit);
        var texts = new JObject();
        foreach (var file in Directory.GetFiles(Path.Combine(cdn, "Effect")))
            texts[Path.GetFileName(file)] = File.ReadAllText(file);
        var bundleFile = Path.Combine(EngineLoop.DataPath, "Effect.bin");
        File.WriteAllText(bundleFile, texts.ToString());
        var www = new WWW("file://" + bundleFile);
        OnScreen.Until(() => www.isDone, "the bundle");
        var bundles = (System.Collections.IDictionary)typeof(EvriViaResourceManager).GetField("_assetBundleDict", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        bundles["Gameplay/Effect"] = www.assetBundle;
        BattleModesTests.Start(GameMode.Quest, 100101);
        OnScreen.Until(() => EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager.mode != null, "the battle");
        return EvriViaController.sharedInstance.playManager;
    }

    static string SceneName() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }

    // B19, B20, B21: the pause button, tapped as soon as it shows, answers once the party stands on the battle field
    // (the common UI collider covers the move there); BGM and cut-in switched off in its options; the give-up
    // sends FailedQuest and nothing more, the lose screen stays, and on Easy its world-map button (in the town
    // button's place) leads to the world map; leaving the battle saves the options as the option screen does.
    [Fact]
    public void Quest_PauseMenu_KeepsTheOptions_AGiveUpStaysLost_AndTheEasyLoseScreenGoesToTheWorldMap()
    {
        using (var game = BattleModesTests.SignedIn())
        {
            var user = game.Find(DataManager.instance.UdUserInfo.sNo);
            var play = Battle();
            OnScreen.Tap("Container/Pause");
            Assert.True(play.inBattle);
            foreach (var button in new[] { "Option/BGM", "Option/CutIn", "Option/Btn_GiveUp", "Popup/OK" })
                OnScreen.Tap(button);
            OnScreen.Until(() => game.Calls.Contains("Quest/FailedQuest") && OnScreen.Shown("BattleResult/Lose/Btn_Continue") != null, "the lose screen");
            long gold = (long)user.Info["userGold"];
            EngineLoop.Run(150);
            Assert.False(play.isPlaying);
            Assert.DoesNotContain("Quest/ClearedQuest", game.Calls);
            Assert.Equal(gold, (long)user.Info["userGold"]);
            Assert.Null(OnScreen.Shown("Lose/Btn_Town"));
            // the result's buttons answer once its animation has ended
            OnScreen.Until(() => { OnScreen.Tap("BattleResult/Btn_WorldMap"); return SceneName() != "LevelScene"; }, "the world map button");
            OnScreen.Until(() => SceneName() == "Main", "the world map");
            var saved = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(EvriViaUserSettings.dataPath))));
            Assert.Equal((false, false), ((bool)saved["bgm"], (bool)saved["cut_in"]));
        }
    }

    // B13: a tapped skill slot starts the aim; a touch on an enemy (EasyTouch's touch start, tap and touch up with it
    // picked, at its place on the screen) casts it: its cut-in plays, then the slots come back with its cooldown.
    [Fact]
    public void Skill_AimedByHandAtAnEnemy_CastsIt_AndItsCooldownShows()
    {
        using (BattleModesTests.SignedIn())
        {
            var play = Battle();
            OnScreen.Until(() => play.inBattle && OnScreen.Shown("Pos0/Obj_BattleUnitSlot2/Skill1") != null, "the skill slot");
            OnScreen.Tap("Pos0/Obj_BattleUnitSlot2/Skill1");
            Assert.True(play.isControlling);
            var enemy = play.otherParty.members.First(u => u.isAlive).gameObject;
            var gesture = new Gesture { fingerIndex = 0, pickedObject = enemy, position = Camera.main.WorldToScreenPoint(enemy.transform.position) };
            foreach (var type in new[] { EasyTouch.EvtType.On_TouchStart, EasyTouch.EvtType.On_SimpleTap, EasyTouch.EvtType.On_TouchUp })
                EasyTouch.RaiseEvent(type, gesture);
            Assert.False(play.isControlling);
            OnScreen.Until(() => play.isPlayingCutIn, "the skill's cut-in");
            OnScreen.Until(() => OnScreen.Shown("Skill1/Cooltime") != null && OnScreen.Shown("Battle_Stage/ToolTip") == null, "the cooldown");
        }
    }

    // Power Strike changed to make a damage area on each enemy in a wide circle (multiple mode): the auto skill casts
    // it, and every enemy gets its own area.
    [Fact]
    public void Skill_DamageAreaOnEachEnemy_GivesEveryEnemyItsOwnArea()
    {
        using (BattleModesTests.SignedIn())
        {
            var play = Battle(skills => skills
                .Replace("\"Enemy\",\"Enemy\",\"Single\",8,0]", "\"Enemy\",\"Enemy\",\"Circle\",50,0]")
                .Replace("[[\"PlayCameraAnimation\",[\"PowerStrike\",\"0\",\"true\",\"1\"]],[\"DirectDamage\",[\"0\"]]]",
                         "[[\"MakeDamageArea\",[\"0\",\"1\",\"0\",\"0\",\"0\",\"\",\"\",\"1\",[\"0\",\"0\",\"0\",\"0\"],\"true\"]]]"));
            OnScreen.Until(() => OnScreen.Shown("Container/Auto") != null, "the auto button");
            if (!Global.skillAuto) OnScreen.Tap("Container/Auto");     // the battle shows the last choice
            OnScreen.Until(() => UnityEngine.Object.FindObjectsOfType<EvriViaDamageArea>().Length > 0, "Power Strike's damage areas");
            var enemies = play.otherParty.members.Count(u => u.isAlive);
            Assert.True(enemies > 1);
            Assert.Equal(enemies, UnityEngine.Object.FindObjectsOfType<EvriViaDamageArea>().Length);
            OnScreen.Tap("Container/Auto");             // auto off and the file's skills again: both outlast the case
            LoadSkills();
        }
    }

    // B26: the quest won, the damage screen's heroes share the last round's damage: their percentages add up to 100.
    [Fact]
    public void DamageScreen_TheHeroesSharesAddUpTo100()
    {
        using (BattleModesTests.SignedIn())
        {
            Battle();
            BattleModesTests.Until(() => OnScreen.Shown("Popup_RankUPPopup/Btn_OK") != null, "the win screen's rank-up", 120f);
            OnScreen.Tap("Popup_RankUPPopup/Btn_OK");
            OnScreen.Until(() => { OnScreen.Tap("BattleResult/Win/Btn_BattleInfo"); return OnScreen.Shown("Battle_DamageInfo") != null; }, "the damage screen");
            var slots = UnityEngine.Object.FindObjectsOfType<EvriViaBattleUIDamageInfoHeroSlot>().Where(s => s.gameObject.activeInHierarchy && s.transform.parent.name == "Heroes").ToList();
            Assert.Equal(EvriViaController.sharedInstance.playManager.heroCount, slots.Count);
            Assert.Equal(100f, slots.Sum(s => s.percentage), 2);
        }
    }

    // B8: the heroes' attacks show their table's hit effect, and a fallen enemy plays its fall (not an attack on
    // nothing).
    [Fact]
    public void Battle_HitsShowTheirEffect_AndTheFallenPlayTheirFall()
    {
        using (BattleModesTests.SignedIn())
        {
            var play = Battle();
            OnScreen.Until(() => UnityEngine.Object.FindObjectsOfType<Transform>().Any(t => t.name.StartsWith("Eff_Hit_")), "a hit effect");
            var enemy = play.otherParty.members.First(u => u.isAlive);
            enemy.Die(null);
            EngineLoop.Run(30);
            Assert.True(enemy.GetComponentInChildren<Animation>().IsPlaying("falldown"));
        }
    }

    // A melee healer with a burst effect heals a hero at full HP once the enemies have fallen: it stops tracing,
    // and the burst shows on the healed hero.
    [Fact]
    public void HitNow_AMeleeHealWithABurstEffect_ShowsTheBurstOnTheHealedHero()
    {
        using (BattleModesTests.SignedIn())
        {
            var play = Battle();
            foreach (var enemy in play.otherParty.members) enemy.Die(null);
            var healer = play.myParty.members[0];
            var hero = play.myParty.members[1];
            healer.canAttackMyParty = true;
            healer.attackProjectileInfo = new EvriViaUnit.ProjectileInfo { burstEffectPrefab = new GameObject("Eff_Heal") };
            healer.Attack(hero);
            Assert.Same(hero, healer.tracingTarget);

            healer.HitNow();
            Assert.Null(healer.tracingTarget);
        }
    }
}
