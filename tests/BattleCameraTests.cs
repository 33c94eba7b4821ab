using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static BattleModesTests;

/// <summary>
/// Battle camera: quest 1-1 started from the party screen on the stand-in game server; its last round's boss entrance
/// and skip button, and the camera animation that Power Strike plays, through the game's code.
/// </summary>
public class BattleCameraTests
{
    public BattleCameraTests()
    {
        OnScreen.NewEngine("battlecamera");
    }

    /// <summary>Quest 1-1 started from the party screen, with the effects bundle the login downloads (the heroes' run
    /// dust as they move to the battle field).</summary>
    static EvriViaPlayManager Battle()
    {
        var texts = new JObject();
        foreach (var file in Directory.GetFiles(Path.Combine(OnScreen.Root(), "stubs", "Servers", "Cdn", "Bundles", "Gameplay", "Effect")))
            texts[Path.GetFileName(file)] = File.ReadAllText(file);
        var bundleFile = Path.GetTempFileName();
        File.WriteAllText(bundleFile, texts.ToString());
        var www = new WWW("file://" + bundleFile);
        Until(() => www.isDone, "the bundle");
        var bundles = (System.Collections.IDictionary)typeof(EvriViaResourceManager).GetField("_assetBundleDict", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        bundles["Gameplay/Effect"] = www.assetBundle;
        Start(GameMode.Quest, 100101);
        Until(() => EvriViaController.sharedInstance != null && EvriViaController.sharedInstance.playManager.mode != null, "the battle");
        return EvriViaController.sharedInstance.playManager;
    }

    // B2: round 1 won, the last round plays the boss entrance with its skip button; a tap on it ends the entrance at
    // once (the fade, then the party on the battle field) and hides the button.
    [Fact]
    public void BossRound_SkipButton_EndsTheEntrance()
    {
        using (SignedIn())
        {
            var play = Battle();
            Until(() => play.inBattle, "round 1");
            foreach (var enemy in play.otherParty.members.ToArray()) enemy.Die(null);
            Until(() => Shown("Obj_Skip") != null, "the boss entrance's skip button");
            Assert.True(play.mode.isPlayingBossStageAction);
            Assert.False(play.inBattleField);
            Tap("Obj_Skip");
            EngineLoop.Run(30);
            Assert.True(play.inBattleField);
            Assert.False(play.mode.isPlayingBossStageAction);
            Assert.Null(Shown("Obj_Skip"));
        }
    }

    // B22: the auto skill casts Power Strike, whose trigger plays CameraAnims/PowerStrike.txt on the battle camera.
    [Fact]
    public void PowerStrike_PlaysItsCameraAnimation()
    {
        using (SignedIn())
        {
            // the skills the login reads from the CDN's SkillTriggerData bundle
            DataManager.instance.InitSkillTriggerData((System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(
                Path.Combine(OnScreen.Root(), "stubs", "Servers", "Cdn", "Bundles", "Gameplay", "SkillTriggerData", "SkillTriggerData.txt"))));
            Battle();
            Until(() => Shown("Container/Auto") != null, "the auto button");
            Tap("Container/Auto");
            var camera = EvriViaController.sharedInstance.gameDirector.cameraMove;
            Until(() => camera.isPlayingCameraAnim, "Power Strike's camera animation");
            Assert.True(CameraAnimTimelineAnimator.IsPlaying(camera.camera));
        }
    }
}
