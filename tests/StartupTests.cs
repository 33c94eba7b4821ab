/*
 * Drives the game's start-up pieces through their own calls, one fact per test: user settings
 * written and read back, the network configuration, text lookup by language, the encrypted
 * game-data cache and its loader, SecureValue and stat arithmetic, the stat and damage formulas on
 * two hand-built units, and stamina regeneration. The constructor gives every test a freshly reset
 * engine loop, an empty data folder and an active scene, and Dispose resets the loop again and
 * deletes the folder. The loop and the game's managers are static, so without this a file, table
 * or callback from one test would carry into the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using CytaTec;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's singletons are static: test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// 005's start-up, data and formula jobs through the game's own entry points, on the engine stand-in:
/// Resources read from 005_CytaTec/Resources, persistentDataPath in a fresh temporary folder.
/// </summary>
public class StartupTests : IDisposable
{
    /// <summary>
    /// CallerFilePath fills in this source file's path at compile time, so the root is the folder
    /// above tests/ wherever the code is checked out, whatever working directory the runner uses.
    /// </summary>
    static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    public StartupTests()
    {
        // Reset comes first so no scene, object or queued callback from an earlier test survives
        // into this one.
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        // A new GUID per test instance (the "N" format has no dashes) keeps each test's persistent
        // data apart, so a settings file or cache written by one test is never found by another.
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "startup-tests-" + Guid.NewGuid().ToString("N"));
        EngineLoop.RegisterScene("Town", () => { });     // an active scene, as the game always has
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        // One step gives the loop a frame to act on LoadScene, so the scene is active before the
        // test body runs.
        EngineLoop.Step();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        // DirectoryNotFoundException derives from IOException, so a test that never created the
        // folder also ends quietly here.
        try { Directory.Delete(EngineLoop.DataPath, true); } catch (IOException) { }
    }

    /// <summary>The game-data cache folder, emptied. DataManager keeps the data folder it first saw for the process.</summary>
    static string GameDataDir(DataManager dm)
    {
        // The path comes from DataManager's own device path, not from EngineLoop.DataPath, because
        // the manager keeps the first folder it saw; a later test's fresh DataPath is not where it
        // writes.
        var dir = Path.Combine(dm.GetDevicePath(), "GameData");
        // Deleting the folder means a table cached by an earlier test in the same process cannot
        // satisfy this test's load.
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        return dir;
    }

    static UdUnit Unit(long seq, int id) { return new UdUnit { unitSeq = seq, unitId = id }; }

    [Fact]
    public void Settings_SaveAndLoadBack_KeepOptionsAndParties()
    {
        // The party setters check members against UdUnitInfo, so the three units are registered
        // under their sequence numbers before any party is set.
        var dm = DataManager.instance;
        foreach (var u in new[] { Unit(11, 101), Unit(12, 102), Unit(13, 103) }) dm.UdUnitInfo[u.unitSeq] = u;

        EvriViaUserSettings.Load();                      // no file yet: defaults, written out at once
        Assert.True(File.Exists(EvriViaUserSettings.dataPath));
        EvriViaUserSettings.bgmVolume = 0.25f;
        EvriViaUserSettings.language = "Kr";
        EvriViaUserSettings.partyNumber = 9;             // clamped to 5
        // unit 99 does not exist and the second 11 is a repeat: both slots are emptied
        EvriViaUserSettings.SetPartyMembers(GameMode.Quest, 0, new long[] { 11, 12, 11, 99 });
        // This overload takes only a party number; it reads back below as 13 followed by four
        // zeros.
        EvriViaUserSettings.SetPartyMembers(2, new long[] { 13 });
        EvriViaUserSettings.SetPartyFormation(2, 4);
        // Only what is saved here must come back; the edits below stay in memory, and Load has to
        // replace them with the file's values.
        EvriViaUserSettings.Save();

        EvriViaUserSettings.bgmVolume = 1f;
        EvriViaUserSettings.language = "Jp";
        EvriViaUserSettings.SetPartyMembers(GameMode.Quest, 0, new long[] { 13 });
        EvriViaUserSettings.Load();

        Assert.Equal(0.25f, EvriViaUserSettings.bgmVolume);
        Assert.Equal("Kr", EvriViaUserSettings.language);
        Assert.Equal(5, EvriViaUserSettings.partyNumber);
        // Five slots: 11 and 12 stay in order, the repeated 11 and the unknown 99 become 0, and
        // the fifth slot is padded with 0.
        Assert.Equal(new long[] { 11, 12, 0, 0, 0 }, EvriViaUserSettings.GetParty(GameMode.Quest, 0));
        Assert.Equal(new long[] { 13, 0, 0, 0, 0 }, EvriViaUserSettings.GetParty(2));
        Assert.Equal(4, EvriViaUserSettings.GetPartyFormation(2));
        // A party whose formation was never set reads back as formation 1.
        Assert.Equal(1, EvriViaUserSettings.GetPartyFormation(3));   // never set
    }

    [Fact]
    public void Configuration_PointsTheGameServerChatAndCdnAtLoopback()
    {
        Assert.Equal(EvriViaConfiguration.Server.Beltelin_InServer, EvriViaConfiguration.server);
        // APIRequest joins the game server's base address and the API path with a single slash.
        Assert.Equal("http://127.0.0.1:18080/User/Login2", new NetworkManager.APIRequest("User/Login2").url);
        Assert.Equal(("127.0.0.1", 18081, ""), (EvriViaConfiguration.chatDomain, EvriViaConfiguration.chatPort, EvriViaConfiguration.chatSsl));
        Assert.Equal(("http", "127.0.0.1:18082"), (EvriViaConfiguration.cdnProtocol, EvriViaConfiguration.cdn));
        // defaultLangauge is the field's name as it stands.
        Assert.Equal((false, 1, "Jp"), (EvriViaConfiguration.msgpack, EvriViaConfiguration.revision, EvriViaConfiguration.defaultLangauge));
    }

    [Fact]
    public void Localization_LooksUpTextAndSwitchesLanguage()
    {
        LocalizationManager.Init();
        // SetLanguage takes two-letter codes such as "ja" and "ko", while currentLanguage reports
        // the game's own codes such as "Kr".
        LocalizationManager.SetLanguage("ja");
        Assert.Equal("再試行", LocalizationManager.GT_Etc("Retry"));
        // Values keep their line breaks and full-width punctuation as stored in the table.
        Assert.Equal("通信に失敗しました。\n再試行しますか？", LocalizationManager.GT_Etc("net_200"));
        LocalizationManager.SetLanguage("ko");
        Assert.Equal("재시도", LocalizationManager.GT_Etc("Retry"));
        LocalizationManager.SetLanguage("fr");           // unknown: the language stays Korean
        Assert.Equal("Kr", LocalizationManager.currentLanguage);
        // A missing key comes back as the key and a zero in brackets, so it stays visible on
        // screen; passing true asks for an empty string instead.
        Assert.Equal("[no_such_key,(0)]", LocalizationManager.GT_Etc("no_such_key"));
        Assert.Equal("", LocalizationManager.GT_Etc("no_such_key", true));
    }

    /// <summary>
    /// The rows are listed id 2 before id 1; the loader test expects them back ordered by id.
    /// </summary>
    const string StaminaTable = "{\"Code\":\"0\",\"list\":[{\"id\":2,\"staminaMax\":30},{\"id\":1,\"staminaMax\":20}]}";

    [Fact]
    public void GameData_IsCachedEncrypted_AndLoadsBackThroughGameDataLoader()
    {
        var dm = DataManager.instance;
        var dir = GameDataDir(dm);
        dm.SaveFileGameData(StaminaTable, "GameData/", "GdStaminaMax");
        var file = Path.Combine(dir, "GdStaminaMax.bin");
        // The saved bytes do not contain the field name as readable UTF-8, so the table is not
        // stored as plain JSON.
        Assert.DoesNotContain("staminaMax", Encoding.UTF8.GetString(File.ReadAllBytes(file)));

        // The stored revision list names the table with the file's hash: GameDataLoader downloads nothing and
        // loads the table from the cache on its worker threads, reporting back through Loom.
        var updated = new DateTime(2016, 1, 1);
        // The revision list is cached as the RevGameData table, and its hash comes from
        // GetFileHash on the file just written, so the loader finds the cached copy current.
        dm.SaveFileGameData("{\"list\":[{\"tableName\":\"GdStaminaMax\",\"lastUpdateTime\":\"2016-01-01T00:00:00\",\"hash\":\""
            + dm.GetFileHash("GameData/", "GdStaminaMax") + "\"}]}", "GameData/", "RevGameData");
        bool? success = null;
        // complete records the outcome; downloadStart throws, so any attempt to download fails the
        // test instead of passing unnoticed.
        var handlers = new GameDataLoader.HandlerInfo { complete = (ok, code, e) => success = ok,
                                                        downloadStart = list => throw new InvalidOperationException("downloads") };
        GameDataLoader.GameDataRequest(new[] { new NetworkManager.RevGameDataInfo { tableName = "GdStaminaMax", lastUpdateTime = updated } },
                                       null, handlers);
        // Loom's callbacks run only when EngineLoop.Step runs; up to 300 rounds of 10 ms, about
        // three seconds, then success stays null and Assert.True fails.
        for (int i = 0; i < 300 && success == null; i++) { System.Threading.Thread.Sleep(10); EngineLoop.Step(); }

        Assert.True(success);
        // Stored as 2 then 1, the rows come back ordered 1, 2, and the indexer finds a row by its
        // id.
        Assert.Equal(new[] { 1, 2 }, dm.GdStaminaMaxInfo.list.Select(r => r.id));
        Assert.Equal(30, dm.GdStaminaMaxInfo[2].staminaMax);
    }

    [Fact]
    public void GameData_CacheOpensOnlyUnderTheNameItWasWrittenWith()
    {
        var dm = DataManager.instance;
        var dir = GameDataDir(dm);
        dm.SaveFileGameData(StaminaTable, "GameData/", "GdStaminaMax");
        File.Copy(Path.Combine(dir, "GdStaminaMax.bin"), Path.Combine(dir, "GdUnit.bin"));
        Assert.Equal(StaminaTable, dm.LoadFileGameData("GameData/", "GdStaminaMax"));
        // The same bytes read as GdUnit throw a CryptographicException, so the table name takes
        // part in decrypting; a cache file renamed or copied to another name cannot be read.
        Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => dm.LoadFileGameData("GameData/", "GdUnit"));
    }

    [Fact]
    public void SecureValue_AndStatBuffer_KeepIntFloatDoubleAndLong()
    {
        foreach (int n in new[] { -123456789, int.MaxValue })
            for (int round = 0; round < 50; round++)      // a fresh random seed each time
            {
                // Each round builds new values, and so draws a new random seed each time.
                Assert.Equal(n, new SecureValue(n).intValue);
                Assert.Equal(n * 0.5f, new SecureValue(n * 0.5f).floatValue);
                Assert.Equal(n * 1.25, new SecureValue(n * 1.25).doubleValue);
                // n * 1000003L is computed in long, so the product for int.MaxValue does not
                // overflow and tests values past the int range.
                Assert.Equal(n * 1000003L, new SecureValue(n * 1000003L).longValue);
                var v = new SecureValue(n);
                // For int.MaxValue, n + 1 wraps to int.MinValue in the default unchecked context,
                // and that exact value must read back.
                v.intValue = n + 1;                           // rewritten in place: reseeded, read back
                Assert.Equal(n + 1, v.intValue);
            }

        var a = new StatBuffer { level = 7 };
        a[StatType.HP] = 1234.5;
        a[StatType.CriticalRate] = 0.15;
        // Clone gives b its own values, so Append and Multiply on b leave a untouched for the
        // Clear check below.
        var b = a.Clone();
        b.Append(a);                                          // level, grade and element are not summed
        b.Multiply(2.0);
        // HP goes 1234.5, doubled by Append to 2469, doubled by Multiply to 4938; critical rate
        // goes 0.15, 0.3, 0.6, rounded to ten places because the double sums are not exact; level
        // stays 7.
        Assert.Equal((7, 4938.0, 0.6), (b.level, b[StatType.HP], Math.Round(b[StatType.CriticalRate], 10)));
        a.Clear();
        Assert.Equal((0, 0.0), (a.level, a[StatType.HP]));
    }

    static GdUnitStatusValue Row(int id, float atk, float armor, float hp)
    {
        // Magic damage and magic resist are half the attack and armor weights, so spell power and
        // resist follow from the same rows.
        return new GdUnitStatusValue { id = id, attackDmg = atk, armor = armor, hp = hp, magicDmg = 0.5f * atk, magicRes = 0.5f * armor };
    }

    [Fact]
    public void StatCalculator_And_DamageCalculator_OnTwoUnits()
    {
        // class weightings, rows class*1000 + (1 str, 2 dex, 3 int, 4 con)
        DataManager.instance.GdUnitStatusValueInfo.Set(new[] {
            Row(1001, 2f, 0f, 0f), Row(1002, 1f, 0f, 0f), Row(1003, 0f, 0f, 0f), Row(1004, 0f, 1f, 10f),
            Row(5001, 0f, 0f, 0f), Row(5002, 0f, 0f, 0f), Row(5003, 3f, 0f, 0f), Row(5004, 0f, 2f, 8f) });

        var warriorIn = new StatBuffer { level = 10 };
        warriorIn[StatType.Strength] = 20; warriorIn[StatType.Dexterity] = 10; warriorIn[StatType.Constitution] = 16;
        warriorIn[StatType.AttackPower] = 5;               // flat bonus kept on top
        warriorIn[StatType.CorrectionMin] = 1; warriorIn[StatType.CorrectionMax] = 1;
        // StatInfo combines the buffer with the status rows for its job: warrior reads the 1000
        // rows, mage the 5000 rows.
        var warrior = new StatInfo(new StatInfoDescriptor { id = 1, job = JobType.Warrior, attack = AttackType.Physical,
                                                            weaponElement = ElementType.Fire }, warriorIn);
        var mageIn = new StatBuffer { level = 21 };
        mageIn[StatType.Intelligence] = 30; mageIn[StatType.Constitution] = 25;
        var mage = new StatInfo(new StatInfoDescriptor { id = 2, job = JobType.Mage, attack = AttackType.Magical,
                                                         armorElement = ElementType.Earth }, mageIn);

        // Attack: strength 20 × 2 + dexterity 10 × 1 = 50, plus the flat 5 gives 55; spell power
        // takes half weights, 20 + 5 = 25; constitution 16 gives armor 16, resist 8 and HP 160.
        Assert.Equal((55.0, 25.0, 16.0, 8.0, 160.0), (warrior[StatType.AttackPower], warrior[StatType.SpellPower], warrior[StatType.Armor],
                                                warrior[StatType.Resist], warrior[StatType.HP]));
        // Intelligence 30 × 3 gives 90 attack and 45 spell power; constitution 25 gives 50 armor
        // and 25 × 8 = 200 HP.
        Assert.Equal((90.0, 45.0, 50.0, 200.0), (mage[StatType.AttackPower], mage[StatType.SpellPower], mage[StatType.Armor], mage[StatType.HP]));
        Assert.Equal(222, StatCalculator.GetCombatForce(warrior));   // (55 + 25) * 1.9 + (16 + 8) * 2.1 + 160 * 0.12 = 221.6

        // skill damage skips the hit roll; no critical rate, so no critical
        var hit = DamageCalculator.CalculateDamageReceive(warrior, mage,
            new DamageInfo { type = AttackType.Physical, damage = 100, isSkillDamage = true });
        double reduction = (500 + 20 * 5) / (500.0 + 20 * 5 + 50);           // level 21 defender, armor 50
        // 100 × 600 / 650 × 1.3 comes to 120, compared to three decimal places.
        Assert.Equal(100 * reduction * 1.3, hit.damage, 3);                   // fire weapon on earth armour: advantage
        Assert.Equal((false, false), (hit.isCritical, hit.miss));
        var reverse = DamageCalculator.CalculateDamageReceive(mage, warrior,
            new DamageInfo { type = AttackType.TrueDamage, damage = 80, isSkillDamage = true });
        Assert.Equal(80, reverse.damage);                                     // true damage ignores armour and element
    }

    [Theory]
    [InlineData(3, 400, 5, 360, 38)]       // two whole charges of 180 s after the 2 s margin, 38 s carried over
    [InlineData(19, 1000, 20, 180, 98)]    // capped at the rank's maximum: only the first charge is booked
    public void UserPointManager_RegeneratesStaminaFromServerClock(int points, int secondsAgo, int expected, int booked, int carried)
    {
        var dm = DataManager.instance;
        dm.GdStaminaMaxInfo.Set(new[] { new GdStaminaMax { id = 1, staminaMax = 20 } });
        var now = new DateTime(2020, 5, 1, 12, 0, 0);
        var last = now.AddSeconds(-secondsAgo);
        dm.UdUserInfo = new UdUser { sNo = "S-1", userRank = 1 };
        // arenaTime equal to now leaves no elapsed arena time, so only stamina can change.
        dm.UdStaminaInfo = new UdStamina { staminaPoint = points, staminaTime = last, arenaPoint = 5, arenaTime = now };
        // LoginCheck is on only for the Init call; the finally turns it off even when Init throws,
        // so later tests do not start with it set.
        Global.LoginCheck = true;
        try
        {
            // Init is given the server clock as a timestamp, not read from the local clock.
            EvriViaUserPointManager.Init(EvriViaUserPointManager.GetTimestamp(now));
        }
        finally { Global.LoginCheck = false; }

        // First case: 400 − 2 = 398 = 2 × 180 + 38, so 3 + 2 = 5. Second case: 998 = 5 × 180 + 98,
        // but 19 + 1 reaches the rank's cap of 20, so one charge of 180 is booked while the
        // carried time stays the remainder, 98.
        Assert.Equal(expected, dm.UdStaminaInfo.staminaPoint);
        Assert.Equal(last.AddSeconds(booked), dm.UdStaminaInfo.staminaTime);
        Assert.Equal(carried, EvriViaUserPointManager.currentStaminaTime, 3);
    }
}
