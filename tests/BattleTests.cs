using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using CytaTec;
using UnityEngine;
using Xunit;

/// <summary>
/// 005's battle logic that runs without a renderer: damage between two units' stats, buff stacking,
/// aggro, triggers, scenario files and commands, camera animation files and timelines, stage map settings.
/// </summary>
public class BattleTests
{
    static int _ids;

    public BattleTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Path.GetDirectoryName(ThisFile()), "..", "005_CytaTec", "Resources");
    }

    static string ThisFile([CallerFilePath] string path = "") { return path; }

    static StatInfo Stats(JobType job, ElementType weapon, ElementType armor, Action<StatBuffer> set)
    {
        var buf = new StatBuffer();
        buf[StatType.Level] = 1;
        buf[StatType.HP] = 1000;
        buf[StatType.CorrectionMin] = buf[StatType.CorrectionMax] = 1;
        set(buf);
        var desc = new StatInfoDescriptor { id = ++_ids, job = job, attack = AttackType.Physical, weaponElement = weapon, armorElement = armor };
        return new StatInfo(desc, buf);
    }

    static EvriViaUnit Unit(EvriViaParty party, JobType job)
    {
        var unit = new GameObject(job.ToString()).AddComponent<EvriViaUnit>();
        unit.statInfo = Stats(job, ElementType.None, ElementType.None, b => { });
        unit.party = party;
        return unit;
    }

    // Attack power 100 sends 101 (the +1 of the roll's exclusive top); armour 500 at level 1 halves it,
    // fire against earth armour adds 30%. Hit 10% against dodge 25% gives an 85% hit rate.
    [Fact]
    public void Damage_HitRateAndDamageBetweenTwoUnitsStats()
    {
        var from = Stats(JobType.Warrior, ElementType.Fire, ElementType.None, b => { b[StatType.AttackPower] = 100; b[StatType.HitRating] = 0.1; });
        var to = Stats(JobType.Mage, ElementType.None, ElementType.Earth, b => { b[StatType.Armor] = 500; b[StatType.Dodge] = 0.25; });
        Assert.Equal(85d, DamageCalculator.CalculateHitRate(from, to), 6);

        var sent = DamageCalculator.CalculateDamageSend(from);
        Assert.Equal((101d, AttackType.Physical, ElementType.Fire), (sent.damage, sent.type, sent.element));
        sent.isSkillDamage = true;
        var got = DamageCalculator.CalculateDamageReceive(from, to, sent);
        Assert.False(got.miss);
        Assert.Equal(101 * 0.5 * 1.3, got.damage, 3);
    }

    // A normal hit that the dodge covers misses; true damage skips armour and element; a sure critical
    // multiplies by the critical damage.
    [Theory]
    [InlineData(1.0, AttackType.Physical, 0.0, true, 101.0)]
    [InlineData(0.0, AttackType.TrueDamage, 0.0, false, 101.0)]
    [InlineData(0.0, AttackType.Physical, 1.0, false, 101 * 0.5 * 1.3 * 1.5)]
    public void Damage_MissTrueDamageAndCritical(double dodge, AttackType type, double critRate, bool miss, double damage)
    {
        var from = Stats(JobType.Warrior, ElementType.Fire, ElementType.None, b => { b[StatType.AttackPower] = 100; b[StatType.CriticalRate] = critRate; b[StatType.CriticalDamage] = 1.5; });
        var to = Stats(JobType.Mage, ElementType.None, ElementType.Earth, b => { b[StatType.Armor] = 500; b[StatType.Dodge] = dodge; });
        var sent = DamageCalculator.CalculateDamageSend(from);
        sent.type = type;
        var got = DamageCalculator.CalculateDamageReceive(from, to, sent);
        Assert.Equal(miss, got.miss);
        if (!miss) Assert.Equal(damage, got.damage, 3);
    }

    static string SkillData(string duplicate) =>
        "{\"skills\":[{\"name\":\"Guard\",\"name2\":\"Guard\",\"explanation\":\"\",\"explanation2\":\"\",\"iconName\":\"\",\"hitEffect\":\"\"," +
        "\"id\":7001,\"maxLevel\":10,\"damage\":[\"1\",\"0\"],\"attackInfo\":[1,\"Physical\",\"None\",\"Enemy\",\"Enemy\",\"Circle\",3,0]," +
        "\"event\":[\"RoundStart\",[]],\"condition\":[[\"CheckLimitCount\",[\"2\"]]],\"action\":[[\"CameraShake\",[\"0.5\",\"10~100\",\"1\"]]]}]," +
        "\"buffs\":[{\"name\":\"Guard\",\"id\":9001,\"maxLevel\":10,\"duration\":\"5\",\"delay\":\"0\",\"duplicate\":\"" + duplicate + "\"," +
        "\"overlappedCount\":2,\"dispelType\":\"Enable\",\"buffType\":\"Buff\",\"buffStat\":[[\"Armor\",\"10\"]],\"crowdControl\":[],\"damageOnTime\":[0,0]}]}";

    static void LoadSkillData(string duplicate)
    {
        Global.skillTriggerData.Clear();
        Global.skillBuffData.Clear();
        DataManager.instance.InitSkillTriggerData((Dictionary<string, object>)MiniJSON.Json.Deserialize(SkillData(duplicate)));
    }

    // The same buff added three times: Append keeps three, UseCurrent refuses the others, Expand adds up the
    // durations, Overwrite replaces it, Overlap stacks it up to its overlappedCount (2).
    [Theory]
    [InlineData("Append", 3, 1, 5f, 1)]
    [InlineData("UseCurrent", 1, 0, 5f, 1)]
    [InlineData("Expand", 1, 1, 15f, 1)]
    [InlineData("Overwrite", 1, 1, 5f, 1)]
    [InlineData("Overlap", 1, 2, 5f, 2)]
    public void Buffs_StackByTheirDuplicateOption(string duplicate, int count, int lastResult, float duration, int overlap)
    {
        LoadSkillData(duplicate);
        var buffManager = new GameObject("buffs").AddComponent<BuffManager>();
        var target = Unit(new EvriViaParty(EvriViaParty.Type.My), JobType.Warrior);
        int result = 0;
        for (int i = 0; i < 3; i++) result = target.AddBuff(buffManager.GetBuffByID(9001, 1), target, 1, false);

        Assert.Equal(count, target.buffs.Length);
        Assert.Equal(lastResult, result);
        Assert.Equal((duration, overlap), (target.buffs[0].duration, target.buffs[0].overlap));
        Assert.True(target.HasBuff(9001));
    }

    // An aura a warrior gives a mage reaches every ally, the warrior too; when the aura's 1 s runs out, the copies
    // it gave go with it, the giver's included.
    [Fact]
    public void Aura_RunOut_TakesItsCopyFromTheGiverToo()
    {
        var mine = new EvriViaParty(EvriViaParty.Type.My);
        var giver = Unit(mine, JobType.Warrior);
        var holder = Unit(mine, JobType.Mage);
        var aura = new EvriViaAura(39) { duration = 1f };
        aura.AddComponent(new EvriViaBuffStat());
        aura.targetArea = new EvriViaUnit.TargetAreaInfo { party = EvriViaUnit.TargetAreaInfo.Party.Ally, target = EvriViaUnit.TargetAreaInfo.Target.Ally, area = EvriViaUnit.TargetAreaInfo.Area.All };
        holder.AddBuff(aura, giver, 1, false);

        EngineLoop.Step(0.5f);
        Assert.True(giver.HasBuff(39));
        EngineLoop.Run(3, 0.5f);
        Assert.Equal((false, false), (holder.HasBuff(39), giver.HasBuff(39)));
    }

    // First hit enters at 200 on top of its aggro; a later attacker takes over only when one hit's aggro beats
    // 1.2x the top (warrior damage counts 20x); a taunt wins until its time runs out.
    [Fact]
    public void Aggro_FirstHitSwitchRuleAndTaunt()
    {
        var mine = new EvriViaParty(EvriViaParty.Type.My);
        var tank = Unit(mine, JobType.Warrior);
        var mage = Unit(mine, JobType.Mage);
        var enemy = Unit(new EvriViaParty(EvriViaParty.Type.Other), JobType.Rogue);

        enemy.aggro.GetDamage(mage, 50);
        Assert.Same(mage, enemy.aggro.GetTarget());
        Assert.Equal(250f, enemy.aggro.highestAggro);

        enemy.aggro.GetDamage(tank, 15);             // 300 is not above 1.2 x 250
        Assert.Same(mage, enemy.aggro.GetTarget());
        enemy.aggro.GetDamage(tank, 16);             // 320 is
        Assert.Same(tank, enemy.aggro.GetTarget());

        enemy.aggro.Taunt(mage, 2f);
        Assert.Same(mage, enemy.aggro.GetTarget());
        enemy.aggro.Update(2.5f);
        Assert.False(enemy.aggro.isTaunted);
        Assert.Same(tank, enemy.aggro.GetTarget());
    }

    // An enemy with an empty threat table seeds the closest hero at the first entry's 200, so a small hit from
    // another hero does not take the target over.
    [Fact]
    public void Aggro_TheSeededClosestTargetKeepsItsStartingThreat()
    {
        var mine = new EvriViaParty(EvriViaParty.Type.My);
        var mage = Unit(mine, JobType.Mage);
        var rogue = Unit(mine, JobType.Rogue);
        rogue.transform.position = new Vector3(0, 0, 10);
        var enemy = Unit(new EvriViaParty(EvriViaParty.Type.Other), JobType.Rogue);

        Assert.Same(mage, enemy.aggro.GetTarget());
        enemy.aggro.GetDamage(rogue, 50);
        Assert.Same(mage, enemy.aggro.GetTarget());
    }

    // A timed projectile that does not reach its point reports its arrival, with no unit, once its duration
    // has passed, not at half of it.
    [Fact]
    public void Projectile_TimedRunsItsWholeDuration()
    {
        var shot = EvriViaProjectile.Spawn();
        shot.SetDestination(Vector3.zero, Vector3.forward, 1f, 2f);
        shot.toPos = new Vector3(0, 0, 100);
        int arrivals = 0;
        shot.onArrival = (unit, chain, additive) => arrivals++;
        shot.Reset();

        EngineLoop.Run(45);                             // 1.5 s
        Assert.Equal(0, arrivals);
        EngineLoop.Run(20);
        Assert.Equal(1, arrivals);
    }

    // The skill file's triggers come out per level ("10~100" at level 4 of 10 is 40) and are sorted by their
    // class; the condition bound by name runs once per evaluation and allows two passes.
    [Fact]
    public void Trigger_ParametersParsedAndConditionRun()
    {
        LoadSkillData("Append");
        var skill = Global.skillTriggerData[7001];
        var action = skill.GetActionTriggerData(4)[0];
        Assert.Equal((TriggerFunctionType.ACTION, "CameraShake"), (action.GetFuntionType(), action.GetMethodName()));
        Assert.Equal(new object[] { "0.5", 40f, "1" }, action.GetParameters());
        Assert.Equal(TriggerFunctionType.EVENT, skill.GetEventTriggerData(4).GetFuntionType());

        var condition = skill.GetConditionTriggerData(4)[0];
        var fn = new TriggerFunction((EvriViaSkillBase)null, TriggerUtility.GetDelegateFunction(new TriggerCondition(), condition.GetMethodName()), condition.GetParameters());
        var passes = new List<bool>();
        for (int i = 0; i < 3; i++) { passes.Add(fn.Run(0.1f)); fn.Run(0.1f); fn.Reset(); }
        Assert.Equal(new[] { true, true, false }, passes);
    }

    // A function in the actions' step form: step 0 sets a timer for step 1, the timer moves it to step 2,
    // where it finishes.
    [Fact]
    public void Trigger_StepWaitsForItsTimer()
    {
        var fn = new TriggerFunction((EvriViaSkillBase)null, (f, p) =>
        {
            if (f.step == 0) f.SetTimer(TriggerUtility.ObjectToFloat(p[0]), ++f.step);
            return f.step == 2;
        }, new object[] { "0.5" });

        Assert.False(fn.Run(0.2f));
        Assert.False(fn.Run(0.2f));
        Assert.Equal(1, fn.step);
        Assert.False(fn.Run(0.2f));                   // 0.6 s: the timer moves it on
        Assert.Equal(2, fn.step);
        Assert.True(fn.Run(0.2f));
    }

    // A skill of one level takes its level-1 value, from a "10~100" parameter as from a min and max pair.
    [Fact]
    public void Trigger_SingleLevelSkillTakesItsFirstValue()
    {
        Assert.Equal(new object[] { 10f }, TriggerUtility.GetLevelParameter(new object[] { "10~100" }, 1, 1));
        Assert.Equal(10f, TriggerUtility.CalculateCurrentLevelValue(new object[] { "10", "100" }, 1, 1));
    }

    [Fact]
    public void Scenario_FileParsedAndParametersSplit()
    {
        var data = new EvriViaScenarioData("tutorial_13_10102_r1");
        Assert.Equal(new[] { "pausebutton(0)", "speed2x(0)" }, data.preactions);
        Assert.Equal(new[] { typeof(EvriViaScenarioScript), typeof(EvriViaScenarioCommandFocus), typeof(EvriViaScenarioCommandClearFocus),
                             typeof(EvriViaScenarioCommandGameAction), typeof(EvriViaScenarioScript) },
                     data.scripts.ConvertAll(s => s.GetType()));
        var focus = (EvriViaScenarioCommandFocus)data.scripts[1];
        Assert.Equal(("circle(world(MyParty(0)),160,160)", "tap(MyParty(0))", 0.75f), (focus.target, focus.next, focus.alpha));

        string name, parameters;
        EvriViaScenarioCommandManager.SplitFuncNameAndParameters(focus.target, out name, out parameters);
        string[] tokens;
        Assert.True(EvriViaScenarioCommandManager.SplitParameters(parameters, out tokens));
        Assert.Equal("circle", name);
        Assert.Equal(new[] { "world(MyParty(0))", "160", "160" }, tokens);
        Assert.False(EvriViaScenarioCommandManager.SplitParameters("a(b,c", out tokens));
    }

    [Theory]
    [InlineData("", true)]
    [InlineData("on(autoskill)", true)]
    [InlineData("off(speed2x)", true)]
    [InlineData("and(on(autoskill),on(speed2x))", false)]
    [InlineData("or(on(speed2x),userrank(>=5))", true)]
    [InlineData("statustutorial(13)", true)]
    [InlineData("unknown(1)", false)]
    public void Scenario_CheckCondition(string condition, bool expected)
    {
        Global.skillAuto = true;
        Global.speed2x = false;
        DataManager.instance.UdUserInfo.userRank = 5;
        DataManager.instance.UdUserInfo.statusTutorial = 13;
        Assert.Equal(expected, EvriViaScenarioCommandManager.CheckCondition(condition));
    }

    // A scenario's command manager stopped and started again on the same battle controller listens to a skill's
    // start once, so one skill start advances the scenario one step.
    [Fact]
    public void Scenario_CommandsRestartedListenToASkillStartOnce()
    {
        var controller = new GameObject("Controller").AddComponent<EvriViaController>();
        EvriViaScenarioCommandManager.Start();
        EvriViaScenarioCommandManager.Stop();
        EvriViaScenarioCommandManager.Start();
        var handlers = (Delegate)typeof(EvriViaController).GetField("onStartSkill", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(controller);
        EvriViaScenarioCommandManager.Stop();
        Assert.Single(handlers.GetInvocationList());
    }

    // A file saved and loaded back keeps its snapshots and timeline; playing the timeline eases the field of
    // view: half-way through an ease-out node it is at sin(pi/4) of the way.
    [Fact]
    public void CameraAnim_SavedLoadedAndPlayedWithEasedTime()
    {
        var a = new CameraAnimSnapshot(1, "a") { position = new Vector3(0, 10, -20), angles = new Vector3(30, 0, 0), FOV = 40 };
        var b = new CameraAnimSnapshot(2, "b") { position = new Vector3(5, 10, -20), angles = new Vector3(30, 90, 0), FOV = 60 };
        var timeline = new CameraAnimTimeline(3, "pan");
        timeline.AddNode(a).graphType = CameraAnimGraphType.EaseOut;
        timeline.GetNode(0).duration = 1f;
        timeline.AddNode(b);
        string fileName = "battle_tests_" + Guid.NewGuid().ToString("N");
        CameraAnimFileManager.Save(new CameraAnimFile(fileName, CameraAnimFile.Directory.Application, new List<CameraAnimSnapshot> { a, b }, new List<CameraAnimTimeline> { timeline }));
        try
        {
            var loaded = CameraAnimFileManager.Load(fileName, CameraAnimFile.Directory.Application);
            Assert.Equal(new[] { "a", "b" }, loaded.snapshots.ConvertAll(s => s.name));
            Assert.Equal((new Vector3(5, 10, -20), 60f), (loaded.snapshots[1].position, loaded.snapshots[1].FOV));
            var pan = loaded.timelines[0];
            Assert.Equal(("pan", 2, CameraAnimGraphType.EaseOut, 1f), (pan.name, pan.nodeCount, pan.GetNode(0).graphType, pan.duration));
            Assert.Same(loaded.snapshots[1], pan.GetNode(1).snapshot);

            var camera = new GameObject("camera").AddComponent<Camera>();
            CameraAnimTimelineAnimator.Play(camera, pan);
            for (int i = 0; i < 3; i++) EngineLoop.Step(0.25f);     // the third frame shows t = 0.5
            Assert.Equal(40f + 20f * Mathf.Sin(Mathf.PI / 4f), camera.fieldOfView, 3);
            Assert.Equal(0.5f, CameraAnimTimelineAnimator.GetTimeByAnimationType(CameraAnimGraphType.EaseInOut, 0.5f), 4);
            for (int i = 0; i < 3; i++) EngineLoop.Step(0.25f);
            Assert.Equal((60f, false), (camera.fieldOfView, CameraAnimTimelineAnimator.IsPlaying(camera)));
        }
        finally
        {
            File.Delete(Path.Combine("CameraAnims", fileName + ".txt"));
        }
    }

    // The editor's reverse preview runs the timeline from its last shot back to its first: the field of view
    // starts at the last node's 60 and ends at the first node's 40.
    [Fact]
    public void CameraAnimEditor_PlayReverse_RunsTheTimelineBackwards()
    {
        var timeline = new CameraAnimTimeline(3, "zoom");
        timeline.AddNode(new CameraAnimSnapshot(1, "a") { FOV = 40 });
        timeline.AddNode(new CameraAnimSnapshot(2, "b") { FOV = 60 });
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var holder = new GameObject("TimelineEditor");
        holder.SetActive(false);                        // the editor's UI is not built here, so its Start stays off
        var editor = holder.AddComponent<CameraAnimTimelineEditor>();
        typeof(CameraAnimTimelineEditor).GetField("_selectedTimeline", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(editor, timeline);

        editor.PlayReverse();
        EngineLoop.Step(0.25f);
        Assert.Equal(60f, camera.fieldOfView, 3);
        for (int i = 0; i < 5; i++) EngineLoop.Step(0.25f);
        Assert.Equal((40f, false), (camera.fieldOfView, CameraAnimTimelineAnimator.IsPlaying(camera)));
    }

    // Under a culture whose decimal separator is a comma, a saved snapshot loads back at the same position.
    [Fact]
    public void CameraAnim_SavedUnderACommaCulture_LoadsBackTheSamePosition()
    {
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        string fileName = "battle_tests_" + Guid.NewGuid().ToString("N");
        try
        {
            var a = new CameraAnimSnapshot(1, "a") { position = new Vector3(1.5f, 2.25f, -3f) };
            CameraAnimFileManager.Save(new CameraAnimFile(fileName, CameraAnimFile.Directory.Application, new List<CameraAnimSnapshot> { a }, new List<CameraAnimTimeline>()));
            Assert.Equal(new Vector3(1.5f, 2.25f, -3f), CameraAnimFileManager.Load(fileName, CameraAnimFile.Directory.Application).snapshots[0].position);
        }
        finally
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            File.Delete(Path.Combine("CameraAnims", fileName + ".txt"));
        }
    }

    // Under a culture whose decimal separator is a comma, the stage's fog colour reads as written (0.6, not 6).
    [Fact]
    public void StageFog_UnderACommaCulture_ReadsAsWritten()
    {
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var stage = new GameObject("stage").AddComponent<EvriViaStageManager>();
            stage.Load("St_01_HeroTestGateway", 1);
            Assert.Equal((0.6f, 0.7f, 0.8f), (stage.lightmapSettings.fogInfo.r, stage.lightmapSettings.fogInfo.g, stage.lightmapSettings.fogInfo.b));
        }
        finally
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
    }

    // The stage's map object and settings load from Resources; the spawn points sit on the settings' start
    // points and the way points come through in order.
    [Fact]
    public void StageMapSettings_LoadedWithWayPoints()
    {
        var stage = new GameObject("stage").AddComponent<EvriViaStageManager>();
        stage.Load("St_01_HeroTestGateway", 1);

        Assert.Equal(new Vector3(0, 0, 12), stage.mapSettings.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_TWO));
        Assert.Equal(Vector3.zero, stage.mapSettings.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_END));
        Assert.Equal(new Vector3(6, 0, 10), stage.enemyDefaultPosition.localPosition);
        Assert.Equal(new Vector3(3, 0, 8), stage.mapSettings.GetEnemyPosition(1));
        Assert.Equal((30f, 35f), (stage.camBattleFOV, stage.camStartFOV));

        var json = Newtonsoft.Json.JsonConvert.DeserializeObject<EvriViaStageMapSettings>(
            "{\"name\":\"m\",\"wayPoints\":[{\"x\":1,\"y\":0,\"z\":2}],\"battleCam\":{\"pos\":{\"x\":0,\"y\":3,\"z\":0},\"fov\":28}}");
        Assert.Equal((new Vector3(1, 0, 2), 28f), (json.GetWayPoint(STAGE_WAYPOINT.WAYPOINT_START), json.battleCam.fov));
    }
}
