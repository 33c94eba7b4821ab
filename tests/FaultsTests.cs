/*
 * Checks data rules the client depends on, each through the game's own code. The unit and status
 * tables from the game server's data files must give every unit positive attack and HP, and the
 * stamina maximum must let a new user's stamina climb. The sNo must follow the data folder, and
 * Application.Quit must end the chat session at the server. Every test starts with a reset engine,
 * a new temp data folder and the Town scene, and Dispose cleans up the chat manager and resets the
 * engine again. Served feeds a table file through the same result type DataManager reads a
 * ListGameData answer with.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BravelyChronicle;
using CytaTec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Chat;
using Servers.Game;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that a job rests on: the stand-in's tables as the client reads them (stat rows, stamina maximum), the
/// device id kept with the data folder, and the engine's quit destroying the objects (the chat logout that rests on it).
/// </summary>
public class FaultsTests : IDisposable
{
    static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    public FaultsTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        // A fresh folder per test, so the device id and any other saved data start out absent.
        EngineLoop.DataPath = Folder();
        EngineLoop.RegisterScene("Town", () => new GameObject("UI Root").AddComponent<UIRoot>());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        EngineLoop.Step();
    }

    public void Dispose()
    {
        EvriViaChatManager.Cleanup(true);
        EngineLoop.Reset();
    }

    /// <summary>
    /// The N format gives 32 hex digits with no dashes, so each call names a folder no earlier test
    /// used.
    /// </summary>
    static string Folder() { return Path.Combine(Path.GetTempPath(), "faults-tests-" + Guid.NewGuid().ToString("N")); }

    /// <summary>A table the stand-in game server serves (GameData/ListGameData), read into its collection as DataManager reads it.</summary>
    static void Served<T>(string table, DataManager.GdDataCollection<T> into) where T : struct, GdBase
    {
        // The file holds a bare array; putting it under "list" gives the shape of a ListGameData
        // answer, so ListGameDataResult<T> reads it as the client would.
        string answer = new JObject { ["list"] = JArray.Parse(File.ReadAllText(Path.Combine(Root(), "stubs", "Servers", "Game", "Data", table + ".json"))) }.ToString();
        into.Set(JsonConvert.DeserializeObject<NetworkManager.ListGameDataResult<T>>(answer).list);
    }

    [Fact]
    public void ServedUnitsAndStatusRows_GiveEveryServedUnitAttackPowerAndHP()
    {
        Served("GdUnit", DataManager.instance.GdUnitInfo);
        // Both tables are filled in DataManager before any unit is read, as after the client's
        // login, so GetStatInfo below finds them.
        Served("GdUnitStatusValue", DataManager.instance.GdUnitStatusValueInfo);
        using (GameServer game = GameServer.Start(EvriViaConfiguration.port))
        using (var web = new System.Net.WebClient())
        {
            GameServer.User user = game.SignUp("S-1");
            // One owned unit for every unit in the table, all at level 1, with unitSeq numbered
            // from 1 in list order, so no row goes unchecked.
            foreach (JObject row in DataManager.instance.GdUnitInfo.list.Select((unit, i) => new JObject { ["unitSeq"] = i + 1, ["unitId"] = unit.id, ["unitLevel"] = 1 }))
                user.List("UdUnit").Add(row);
            // Fetched over HTTP from Unit/ListUnit, so the units arrive in the JSON form the
            // client reads at login.
            string answer = web.DownloadString("http://127.0.0.1:" + EvriViaConfiguration.port + "/Unit/ListUnit?sNo=S-1");
            foreach (UdUnit unit in JsonConvert.DeserializeObject<NetworkManager.ListUnitResult>(answer).UdUnit)
            {
                StatInfo stats = unit.GetStatInfo(false, false);
                // The unit's name is the failure message, which names the first unit whose stats
                // fail the check.
                Assert.True(stats[StatType.AttackPower] > 0 && stats[StatType.HP] > 0, unit.gdUnit.unitName);
            }
        }
    }

    [Fact]
    public void ServedStaminaMax_LetsANewUsersStaminaCountUp()
    {
        Served("GdStaminaMax", DataManager.instance.GdStaminaMaxInfo);
        JObject newUser = JObject.Parse(File.ReadAllText(Path.Combine(Root(), "stubs", "Servers", "Game", "Data", "NewUser.json")));
        int points = (int)newUser["UdStamina"]["staminaPoint"];
        // A fixed time, so staminaTime 400 s earlier is an exact gap.
        var now = new DateTime(2020, 5, 1, 12, 0, 0);
        DataManager.instance.UdUserInfo = new UdUser { sNo = "S-1", userRank = (int)newUser["UdUser"]["userRank"] };
        DataManager.instance.UdStaminaInfo = new UdStamina { staminaPoint = points, staminaTime = now.AddSeconds(-400), arenaPoint = 5, arenaTime = now };
        Global.LoginCheck = true;
        try
        {
            EvriViaUserPointManager.Init(EvriViaUserPointManager.GetTimestamp(now));
        }
        finally { Global.LoginCheck = false; }

        // The maximum must exceed points + 2, so the cap cannot hold the count back and the next
        // check sees the charging alone.
        Assert.True(DataManager.instance.GetStaminaMax() > points + 2);
        Assert.Equal(points + 2, DataManager.instance.UdStaminaInfo.staminaPoint);     // two charges of 180 s in 400 s
    }

    /// <summary>The sNo the login module gives on a device whose data folder is this one, as at a player's start.</summary>
    static string SNoOn(string folder)
    {
        EngineLoop.DataPath = folder;
        // Both cached ids are cleared, so the sNo comes from the folder set above and not from
        // memory.
        typeof(SystemInfo).GetField("m_Id", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(DataManager).GetField("_deviceUuid", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        EvriViaLoginManager.Init();
        EvriViaLoginManager.RENRELIALogin("GUEST", null);
        return EvriViaLoginManager.sNo;
    }

    [Fact]
    public void TwoDataFolders_AreTwoUsers_AndEachKeepsItsOwn()
    {
        string first = Folder(), second = Folder();
        string a = SNoOn(first), b = SNoOn(second);
        Assert.NotEqual(a, b);
        // Asking again on the first folder, with the caches cleared, must give a again: the id is
        // stored in that folder.
        Assert.Equal(a, SNoOn(first));
    }

    [Fact]
    public void Quit_DestroysTheChatManager_WhichLogsOutAtTheServer()
    {
        using (ChatServer server = ChatServer.Start(EvriViaConfiguration.chatPort))
        {
            Loom.Initialize();
            EvriViaLoginManager.Init();
            EvriViaLoginManager.RENRELIALogin("GUEST", null);
            bool? connected = null;
            EvriViaChatManager.Init(ok => connected = ok);
            // At most 500 rounds of 10 ms and one frame; the loop itself never fails, and the
            // assertion below does.
            for (int i = 0; i < 500 && connected == null; i++) { Thread.Sleep(10); EngineLoop.Step(); }
            ReturnMessage reply = null;
            EvriViaChatManager.Send(EvriViaChatManager.NewSendMessage(Method.LOGIN), (send, recv) => reply = recv);
            for (int i = 0; i < 500 && reply == null; i++) { Thread.Sleep(10); EngineLoop.Step(); }
            Assert.Equal(new[] { EvriViaChatManager.sNo }, server.LoggedIn);

            Application.Quit();
            // The quit is carried out on this frame: the objects are destroyed, and the chat
            // manager's destruction sends LOGOUT.
            EngineLoop.Step();
            // The server hears the logout over the socket, so up to about a second is allowed
            // before the check.
            for (int i = 0; i < 100 && server.LoggedIn.Count > 0; i++) Thread.Sleep(10);
            Assert.Empty(server.LoggedIn);
        }
    }
}
