/*
 * Drives the chat window, chat manager, title login, push banner, tutorial and rank-up flows
 * against a game server and a chat server started in-process on the configured ports, each over a
 * fresh temp copy of the game server's data files. The constructor resets the engine, loads Town,
 * logs in as a guest, seeds a rank-5 user whose delegate unit uses the icon ch_Kn_Knight01, then
 * connects and logs into chat until a channel id arrives; Dispose shuts the chat manager, the
 * engine and both servers down. Tests act through taps, input submits and Peer, a raw TCP chat
 * client, and wait with Until, which keeps stepping frames. StartRankUpTests reuses the battle
 * tests' helpers to clear a quest across a rank threshold.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using BravelyChronicle;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using Servers.Chat;
using Servers.Game;
using UnityEngine;
using Xunit;
using static BattleModesTests;

/// <summary>
/// The chat window and the chat server's pushes through the game's own views and chat manager, against the stand-in
/// game and chat servers started here (on a copy of the game server's data) on the Configuration's ports.
/// </summary>
public class StartTests : IDisposable
{
    /// <summary>
    /// CallerFilePath is filled in at compile time with this source file's path, so the root is the
    /// parent of its folder whatever the working directory.
    /// </summary>
    static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    /// <summary>
    /// A fresh GUID folder for each instance, so runs do not share server data or the device data
    /// path beneath it.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
    readonly GameServer game;
    readonly ChatServer chat;

    public StartTests()
    {
        // The data files are copied, so a test that rewrites one, such as the filter table, leaves
        // the originals untouched.
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        EngineLoop.DataPath = Path.Combine(data, "device");
        Directory.CreateDirectory(data);
        foreach (var file in Directory.GetFiles(Path.Combine(Root(), "stubs", "Servers", "Game", "Data")))
            File.Copy(file, Path.Combine(data, Path.GetFileName(file)));
        EngineLoop.RegisterScene("Town", () => new GameObject("UI Root").AddComponent<UIRoot>());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        EngineLoop.Step();
        Loom.Initialize();
        LocalizationManager.Init();
        EvriViaLoginManager.Init();
        EvriViaLoginManager.RENRELIALogin("GUEST", null);
        // The seeded user uses the chat manager's sNo, so the sign-up and chat login below match
        // it; rank 5 is the rank the chat button needs.
        DataManager.instance.UdUserInfo = new UdUser { sNo = EvriViaChatManager.sNo, nickname = "Me", userRank = 5, userDelegateUnit = 7 };
        DataManager.instance.UdUnitInfo[7] = new UdUnit { unitSeq = 7, unitId = 101001 };
        DataManager.instance.GdUnitInfo.list = new[] { new GdUnit { id = 101001, iconName = "ch_Kn_Knight01" } };
        // Cleared so that the invite test can wait for it to become non-null.
        DataManager.instance.inviteIntrusionInfo = null;
        Global.LoginCheck = false;      // a logged-in top bar counts this user's (unset) stamina time up to now
        NewLaunch.Reset();
        // xUnit never calls Dispose when the constructor throws, so a failed server start or chat
        // login is cleaned up here before rethrowing.
        try
        {
            game = GameServer.Start(EvriViaConfiguration.port, data);
            chat = ChatServer.Start(EvriViaConfiguration.chatPort, data);
            // The user is signed up before the chat connection; the wait ends on the connect
            // callback's result, whether true or false.
            game.SignUp(EvriViaChatManager.sNo);
            bool? connected = null;
            EvriViaChatManager.Init(ok => connected = ok);
            Until(() => connected != null);
            // LOGIN is sent only after the connect callback, and the wait ends once the server has
            // assigned a channel.
            EvriViaChatManager.Send(EvriViaChatManager.NewSendMessage(Method.LOGIN));
            Until(() => EvriViaChatManager.chatChannelId != null);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        // The servers are disposed with ?. because the constructor may fail before both are set.
        EvriViaChatManager.Cleanup(true);
        EngineLoop.Reset();
        game?.Dispose();
        chat?.Dispose();
    }

    /// <summary>
    /// Polls up to 1500 times, sleeping 10 ms and stepping a 1/30 s frame each time, about 15
    /// seconds; the final assert evaluates done once more, so a timeout fails and any assignment
    /// inside done runs again.
    /// </summary>
    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 1500 && !done(); i++)
        {
            Thread.Sleep(10);
            EngineLoop.Step(1f / 30f);
        }
        Assert.True(done());
    }

    /// <summary>Another user's chat client: raw frames through 004's serializer.</summary>
    internal sealed class Peer : IDisposable
    {
        /// <summary>
        /// One serializer is shared by every peer; each Peer owns a single TCP connection.
        /// </summary>
        static readonly ChatMessageSerializer serializer = new ChatMessageSerializer();
        readonly TcpClient tcp = new TcpClient();

        /// <summary>
        /// Logs in with its sNo as both ticket and device id, then reads and discards the two
        /// frames that follow, so later Read calls see chat traffic only.
        /// </summary>
        public Peer(int port, string sNo)
        {
            tcp.Connect("127.0.0.1", port);
            // A read that waits longer than 5 seconds throws, so a message that never comes fails
            // the test instead of hanging it.
            tcp.GetStream().ReadTimeout = 5000;
            Send(new SendMessage { seq = 1, sNo = sNo, method = Method.LOGIN, login = new Login { authTicket = sNo, deviceUuid = sNo } });
            Read();
            Read();
        }

        /// <summary>
        /// Send and Read use the same framing: a base-128 length prefix with field number 0.
        /// </summary>
        public void Send(SendMessage msg) { serializer.SerializeWithLengthPrefix(tcp.GetStream(), msg, typeof(SendMessage), PrefixStyle.Base128, 0); }
        public ReturnMessage Read() { return (ReturnMessage)serializer.DeserializeWithLengthPrefix(tcp.GetStream(), null, typeof(ReturnMessage), PrefixStyle.Base128, 0); }
        public void Dispose() { tcp.Close(); }
    }

    /// <summary>The chat window as the top bar's chat button opens it (the user is rank 5).</summary>
    static EvriViaChatUI ShowChat()
    {
        // Each step gives the view just shown a frame to set up before it is tapped or read.
        var top = EvriViaUIManager.Inst.Show<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
        EngineLoop.Step();
        Tap(top, "Chat");
        EngineLoop.Step();
        return EvriViaUIManager.Inst.GetUI<EvriViaChatUI>(EvriViaUIManager.Kind.Chat);
    }

    static void Submit(Component view, string input, string text)
    {
        // The value is set before Submit, so the input's submit handlers read the new text.
        var field = view.transform.Find(input).GetComponent<UIInput>();
        field.value = text;
        field.Submit();
    }

    static string[] Shown(Component view, string list)
    {
        // Only labels that are active in the hierarchy and non-empty count, so pooled hidden rows
        // and blank labels are skipped.
        return view.transform.Find(list).GetComponentsInChildren<UILabel>().Where(l => l.gameObject.activeInHierarchy && !string.IsNullOrEmpty(l.text)).Select(l => l.text).ToArray();
    }

    [Fact]
    public void ChatWindow_SendsTheTypedLine_AndShowsTheOtherUsersLine()
    {
        using (var peer = new Peer(chat.Port, "peer"))
        {
            var ui = ShowChat();
            // The window opens on the first channel the chat server assigns.
            Assert.Equal("CHANNEL:" + ChatServer.FIRST_CHANNEL, ui.channelIdLabel.text);
            Submit(ui, "Input_Chat", "hello all");
            // The peer shares the channel, so it hears the line with the sender's sNo, nickname,
            // text and the delegate unit's icon.
            var heard = peer.Read();
            Assert.Equal((EvriViaChatManager.sNo, "Me", "hello all", "ch_Kn_Knight01"), (heard.sNo, heard.chatChannel.nickname, heard.chatChannel.content, heard.chatChannel.icon));

            // The peer's line reaches the window through the chat manager; the user's own earlier
            // line must still be listed.
            peer.Send(new SendMessage { seq = 2, sNo = "peer", method = Method.CHAT_CHANNEL, chatChannel = new ChatChannel { icon = "i", nickname = "Peer", content = "hi Me" } });
            Until(() => Shown(ui, "ChatList/Grid").Contains("hi Me"));
            Assert.Contains("hello all", Shown(ui, "ChatList/Grid"));
        }
    }

    [Fact]
    public void ChatWindow_ChangesChannel_AndAnUnknownOneIsRefusedWithItsPopup()
    {
        var ui = ShowChat();
        // Channel 7 is accepted, and the label changes once the answer has been handled.
        Submit(ui, "Input_Channel", "7");
        Until(() => ui.channelIdLabel.text == "CHANNEL:7");
        Assert.Equal("7", EvriViaChatManager.chatChannelId);

        // The channel lobby is refused: its popup carries the chat_no_channel text and the channel
        // stays 7.
        Submit(ui, "Input_Channel", "lobby");
        EvriViaUIPopup popup = null;
        Until(() => (popup = UnityEngine.Object.FindObjectsOfType<EvriViaUIPopup>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null);
        Assert.Equal(LocalizationManager.GT_Etc("chat_no_channel"), popup.info.message);
        Assert.Equal("7", EvriViaChatManager.chatChannelId);
    }

    [Fact]
    public void IntrusionInvite_ToTheChannel_ReachesTheOtherUser_AndShowsInTheLiveList()
    {
        // The host is signed up with an intrusion boss-1 and joins chat as a Peer; the invite is
        // then made over the game server's HTTP endpoint and must reach this client's DataManager.
        var host = game.SignUp("host");
        host.Info["nickname"] = "Host";
        host.List("UdIntrusion").Add(new Newtonsoft.Json.Linq.JObject { ["uuid"] = "boss-1", ["intrusionId"] = 3, ["bossId"] = 40001 });
        using (new Peer(chat.Port, "host"))
        {
            var ui = ShowChat();
            using (var web = new WebClient())
                web.DownloadString(string.Format("http://127.0.0.1:{0}/Intrusion/InviteIntrusion?sNo=host&uuid=boss-1&inviteType=2", game.Port));
            Until(() => DataManager.instance.inviteIntrusionInfo != null);
            var invite = DataManager.instance.inviteIntrusionInfo;
            Assert.Equal(("host", "Host", "boss-1", 3, 40001), (invite.sNo, invite.nickname, invite.uuid, invite.intrusionId, invite.bossId));
            // The live list shows the invite in the text GetLiveString makes from it.
            Assert.Contains(GlobalFunc.GetLiveString(invite), Shown(ui, "LiveList/Grid"));
        }
    }

    [Fact]
    public void ChangedFilterTable_IsFetchedAgain_AndItsWordsAreMasked()
    {
        // Before the change, spam passes through as is. The rewritten table gets a write time one
        // minute ahead so it counts as changed, and the wait ends once the table is fetched again
        // and spam is masked.
        Assert.Equal("spam", EvriViaChatManager.FilterChatMessage("spam"));
        File.WriteAllText(Path.Combine(data, "GdMessageFilter.json"), "[ {\"idx\": 1, \"message\": \"badword\"}, {\"idx\": 2, \"message\": \"spam\"} ]");
        File.SetLastWriteTimeUtc(Path.Combine(data, "GdMessageFilter.json"), DateTime.UtcNow.AddMinutes(1));
        Until(() => EvriViaChatManager.FilterChatMessage("spam") != "spam");
        Assert.Contains("GameData/ListGameData", game.Calls);
    }

    [Fact]
    public void PushNotification_AfterThePushServiceIsRegistered_ShowsItsBanner()
    {
        // Resets the singleton's private _init flag so that Init runs again in this test's engine.
        typeof(RENRELIANotification).GetField("_init", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(RENRELIANotification.Inst, false);
        RENRELIANotification.Inst.Init();
        Directory.CreateDirectory(RENRELIAMessage.PushFolder);
        // A JSON file in the push folder acts as an incoming push; the banner must show its body,
        // and the folder must end empty.
        File.WriteAllText(Path.Combine(RENRELIAMessage.PushFolder, "1.json"), "{\"body\": \"Stamina is full!\"}");
        EvriViaUIPushNotification banner = null;
        Until(() => (banner = EvriViaUIManager.Inst.GetUI<EvriViaUIPushNotification>(EvriViaUIManager.Kind.Common_Push)) != null && banner.isShowing);
        Assert.Equal("Stamina is full!", banner.messageLabel.text);
        Assert.Empty(Directory.GetFiles(RENRELIAMessage.PushFolder));
    }

    /// <summary>
    /// Sends press, release and click in the order a real touch gives them, so handlers that depend
    /// on press state also fire.
    /// </summary>
    static void Tap(Component view, string path)
    {
        var go = view.transform.Find(path).gameObject;
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
    }

    [Fact]
    public void DebugChatWindow_SendsALine_AndChangesChannel()
    {
        using (var peer = new Peer(chat.Port, "peer"))
        {
            // The debug view comes from its prefab; one frame lets it set up before its send
            // button is checked.
            var view = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("UI/Chat/Chat_ChattingTest"));
            var ui = view.GetComponent<ChattingUI>();
            EngineLoop.Step();
            Assert.True(ui.btnSend.isEnabled);
            Submit(ui, "Input", "from the debug window");
            Assert.Equal("from the debug window", peer.Read().chatChannel.content);

            Submit(ui, "Input_Channel", "5");
            Until(() => EvriViaChatManager.chatChannelId == "5");
            Until(() => ui.lblOutput.text.StartsWith("Welcome to chat window!"));      // redrawn at the move's answer, after the JOIN
        }
    }

    [Fact]
    public void AccountLinkButton_OnTheTitle_LogsInAgainAsADeviceChange()
    {
        var login = EvriViaUIManager.Inst.Show<EvriViaLoginUI>(EvriViaUIManager.Kind.Login);
        login.ShowLogin(false);
        EngineLoop.Step();
        // The title's account icon raises a popup, and its OK opens the account linkage view;
        // choosing the button there closes the view, sets the login type and ChangeDevice, and
        // starts login again, seen when the version call reaches the game server.
        Tap(login, "LogIcon");
        EvriViaUIPopup popup = null;
        Until(() => (popup = UnityEngine.Object.FindObjectsOfType<EvriViaUIPopup>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null);
        Tap(popup, "OK");
        var linkage = EvriViaUIManager.Inst.GetUI<EvriViaLoginUIAccountLinkage>(EvriViaUIManager.Kind.Login_AccountLinkage);
        Assert.True(linkage.isShowing);
        Tap(linkage, "Grid/Btn_Google");
        Assert.False(linkage.isShowing);
        Assert.Equal(("GOOGLE", "Y"), (EvriViaLoginManager.loginType, PlayerPrefs.GetString("ChangeDevice")));
        Until(() => game.Calls.Contains("GameData/GetVersion"));
    }

    [Fact]
    public void Prologue_PlaysItsScenario_AndStepsThroughItsScenesOnEachNext()
    {
        // The object stays inactive while its scene fields are filled by reflection, and
        // activating it is what starts the prologue.
        var go = new GameObject("TutorialPrologue");
        go.SetActive(false);
        var prologue = go.AddComponent<EvriViaTutorialPrologue>();
        foreach (var name in new[] { "SM1", "SM2", "SM3", "S5", "SM2_Effect", "SM1_Black2", "SM2_Black2", "SM3_Black2" })
            typeof(EvriViaTutorialPrologue).GetField(name).SetValue(prologue, new GameObject(name));
        prologue.cam = new GameObject("cam").AddComponent<Camera>();
        go.SetActive(true);
        EvriViaScenarioUI scenario = null;
        // The first scenario line must be shown with SM1 active; two Next taps bring S5 and a
        // third brings SM3, after which the scenario has stopped at step 7.
        Until(() => (scenario = EvriViaScenarioUI.current) != null && scenario.isPlaying);
        Assert.Equal("遠い昔、世界と世界をつなぐ門は封じられた。", scenario.scriptLabel.text);
        Assert.True(prologue.SM1.activeSelf);
        Tap(scenario, "Next");
        Tap(scenario, "Next");
        Assert.True(prologue.S5.activeSelf);
        Tap(scenario, "Next");
        Assert.True(prologue.SM3.activeSelf);
        Assert.Equal(7, prologue.step);
        Assert.False(scenario.isPlaying);
    }

    [Fact]
    public void DecryptTest_ReadsItsSample_WithThePlaceholderKey()
    {
        // One frame lets the component read its TextAsset; only the prefix of its output is
        // checked.
        var test = new GameObject("DecryptTest").AddComponent<DecryptTest>();
        test.text = Resources.Load<TextAsset>("DecryptTest");
        EngineLoop.Step();
        Assert.StartsWith("DecryptTest:", test.txt);
    }

    [Fact]
    public void AppPausedAndResumed_TheChatPingsAtOnce_OnTheSameConnection()
    {
        // The private _client is read before and after the pause, so the assertion shows the
        // resume pings on the same client instead of reconnecting; the server log goes to a
        // StringWriter to catch the PING.
        var client = typeof(EvriViaChatManager).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EvriViaChatManager.sharedInstance);
        var chatLog = new StringWriter();
        chat.Log = chatLog;
        EngineLoop.Pause(true);
        EngineLoop.Pause(false);
        Until(() => chatLog.ToString().Contains("PING"));
        Assert.True(EvriViaChatManager.login);
        Assert.Same(client, typeof(EvriViaChatManager).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(EvriViaChatManager.sharedInstance));
    }

    [Fact]
    public void UnitDrawnFromTheGacha_IsToldToTheDrawersChannel()
    {
        // The drawer draws from the unit store over the game server's HTTP; the chat server's
        // broadcast must become one live-log entry whose unit id matches the last unit added to
        // the drawer's list.
        var drawer = game.SignUp("drawer");
        drawer.Info["nickname"] = "Drawer";
        using (new Peer(chat.Port, "drawer"))
        {
            var ui = ShowChat();
            using (var web = new WebClient())
                web.DownloadString(string.Format("http://127.0.0.1:{0}/Store/UnitGamble?sNo=drawer&unitStoreId=1", game.Port));
            Until(() => EvriViaChatManager.GetChannelLiveLog().Count == 1);
            var live = EvriViaChatManager.GetChannelLiveLog().Peek().broadcastChatChannel;
            Assert.Equal(("drawer", "Drawer", GameServer.GachaPlace), (live.sNo, live.nickname, live.getPlace));
            Assert.Equal((string)drawer.List("UdUnit").Last()["unitId"], live.unitId.ToString());
        }
    }
    [Fact]
    public void ChatButton_BelowRank5_ShowsTheRankPopup_AndNoChatWindow()
    {
        // At rank 4 the popup shows message 1040 formatted with rank 5; NotEqual(true, ...) also
        // passes when no chat window was ever created.
        DataManager.instance.UdUserInfo.userRank = 4;
        var top = EvriViaUIManager.Inst.Show<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);
        EngineLoop.Step();
        Tap(top, "Chat");
        EvriViaUIPopup popup = null;
        Until(() => (popup = UnityEngine.Object.FindObjectsOfType<EvriViaUIPopup>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null);
        Assert.Equal(string.Format(LocalizationManager.GT_Etc("1040"), 5), popup.info.message);
        Assert.NotEqual(true, EvriViaUIManager.Inst.GetUI<EvriViaChatUI>(EvriViaUIManager.Kind.Chat)?.isShowing);
    }

    [Fact]
    public void BackFromTheTutorialBattle_LoadsTheUserDataAndTablesAgain()
    {
        // The status is set on the server's and the client's copy of the user alike.
        game.Find(EvriViaChatManager.sNo).Info["statusTutorial"] = DataManager.instance.UdUserInfo.statusTutorial = 12;     // the tutorial's gacha done
        EngineLoop.RegisterScene("Main", () =>
        {
            new GameObject("UI Root").AddComponent<UIRoot>();
            new GameObject("EvriViaMain").AddComponent<EvriViaMain>();
        });
        // With both flags set, loading Main shows the login UI loading user data; the first three
        // calls are the equip, item and scroll lists, and the tables are fetched again afterwards.
        Global.LoginCheck = Global.RisemaraCheck = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        EvriViaLoginUI login = null;
        Until(() => (login = EvriViaUIManager.Inst.GetUI<EvriViaLoginUI>(EvriViaUIManager.Kind.Login)) != null && login.loadingText.text == LocalizationManager.GT_Etc("loading_user_data"));
        Until(() => game.Calls.Contains("GameData/ListGameData"));
        Assert.Equal(new[] { "Equip/ListEquip", "Item/ListItem", "Item/ListScroll" }, game.Calls.Take(3));
    }
}

/// <summary>
/// X6 from the quest's result: a clear that lifts the rank from 4 to 5 (the battle tests' signed-in user and quest start,
/// on their own stand-in game server) fills the gauge to rank 5 and flags the chat's unlock for the world map.
/// </summary>
public class StartRankUpTests
{
    /// <summary>
    /// Each instance resets the engine and uses its own temp data path, taking the repository root
    /// from OnScreen.Root.
    /// </summary>
    public StartRankUpTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(OnScreen.Root(), "005_CytaTec", "Resources");
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "start-rankup-tests-" + Guid.NewGuid().ToString("N"));
    }

    /// <summary>Quest 1-1 won by the user at the given rank and EXP, up to the result's rank-up popup.</summary>
    static void QuestClearFrom(GameServer game, int rank, int exp)
    {
        // Rank and EXP are written to the server's and the client's copy of the user alike, and
        // openContents is zeroed before the quest starts.
        var user = game.Find(DataManager.instance.UdUserInfo.sNo);
        user.Info["userRank"] = DataManager.instance.UdUserInfo.userRank = rank;
        user.Info["userExp"] = DataManager.instance.UdUserInfo.userExp = exp;
        Global.openContents = 0;
        // Start and End come from BattleModesTests through the static import.
        Start(GameMode.Quest, 100101);
        End(true);
        // The wait ends once the rank-up popup's OK button is shown.
        Until(() => Shown("Popup_RankUPPopup/Btn_OK") != null, "the rank-up popup");
    }

    [Fact]
    public void QuestClear_IntoRank5_LevelsUpTheGauge_AndBackInTheWorldTheChatUnlockPopupShows()
    {
        using (var game = SignedIn())
        {
            QuestClearFrom(game, 4, 30);
            Assert.Equal("5", Look("BattleResult/UserInfo/Level"));
            Assert.NotNull(Shown("BattleResult/UserInfo/LevelUp"));
            Tap("Popup_RankUPPopup/Btn_OK");
            // The world-map button is tapped again on every poll until the active scene is Main.
            Until(() => { Tap("BattleResult/Btn_WorldMap"); return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Main"; }, "the world");
            // ShowOpenContent must return true and raise the open-contents popup titled with the
            // chatting unlock; its OK then hides it.
            Assert.True(GlobalFunc.GetInstance().ShowOpenContent());
            Assert.Equal(LocalizationManager.GT_Etc("open_content_open_chatting"), Look("Obj_PopupOpenContents/Title"));
            Tap("Obj_PopupOpenContents/Grid/Btn_Ok");
            Assert.Null(Shown("Obj_PopupOpenContents/Title"));
        }
    }

    // The daily dungeons' limit raised to rank 11 in the test's copy of the table: a clear from rank 10 into 11, then the
    // world map's buttons fetch the content toggle list, by which the daily dungeons' unlock popup is queued.
    [Fact]
    public void QuestClear_PastARaisedDailyLimit_TheToggleListLetsTheDailyUnlockPopupShow()
    {
        using (var game = SignedIn())
        {
            // The schedule table is read from the game server's data folder, its first row's
            // limitedRank is set to 11, and it is saved and reloaded through DataManager.
            var rows = JArray.Parse(File.ReadAllText(Path.Combine(game.DataDir, "GdSpecialDungeonSchedule.json")));
            rows[0]["limitedRank"] = 11;
            DataManager.instance.SaveFileGameData(new JObject { ["list"] = rows }.ToString(), "", "GdSpecialDungeonSchedule");
            DataManager.instance.InitGameData("GdSpecialDungeonSchedule");
            // The clear starts at rank 10 with 489 EXP and must reach rank 11.
            QuestClearFrom(game, 10, 489);
            Tap("Popup_RankUPPopup/Btn_OK");
            Until(() => { Tap("BattleResult/Btn_WorldMap"); return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Main"; }, "the world");
            // Showing the world buttons fetches the toggle list; once it is stored, the popup
            // raised is the special dungeon unlock.
            EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_WorldButton);
            Until(() => DataManager.instance.openContentButton != null, "the content toggle list");
            Assert.True(GlobalFunc.GetInstance().ShowOpenContent());
            Assert.Equal(LocalizationManager.GT_Etc("special_dungeon"), Look("Obj_PopupOpenContents/Title"));
        }
    }
}
