/*
 * Drives the game's chat manager over real TCP against a chat server started in-process for each
 * test, advancing frames with EngineLoop so the manager's timers and callbacks run. The
 * constructor rebuilds the shared static state (engine loop, scene, localization, login) before
 * every test, and Dispose ends the manager before the server. LogIn wraps the connect-then-LOGIN
 * order the manager needs, and Until polls while frames pass. Peer is a second client writing
 * length-prefixed protobuf frames by hand. Private fields and threads are read by reflection to
 * check what the manager does inside.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using BravelyChronicle;
using ProtoBuf;
using Servers.Chat;
using UnityEngine;
using Xunit;

/// <summary>
/// 005's chat manager (003's messages through 004's serializer) against the stand-in chat server,
/// started in-process on the Configuration's chat port; frames driven by the engine stand-in.
/// </summary>
public class ChatTests : IDisposable
{
    /// <summary>
    /// CallerFilePath is filled in at compile time, so the repository root is found from this
    /// source file's folder whatever the working directory is.
    /// </summary>
    static string Root([CallerFilePath] string self = "") { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..")); }

    readonly ChatServer server;

    public ChatTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        // Each test gets its own temporary data folder, so files one test writes are not read by
        // the next.
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "chat-tests-" + Guid.NewGuid().ToString("N"));
        EngineLoop.RegisterScene("Town", () => new GameObject("UI Root").AddComponent<UIRoot>());
        // A scene load takes effect on a frame, so one Step runs before Loom and localization are
        // set up.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        EngineLoop.Step();
        Loom.Initialize();
        LocalizationManager.Init();
        // These statics outlive a test, so the terminate result and kick-out flag are put back to
        // their starting values here.
        typeof(EvriViaChatManager).GetField("_appTerminateResult", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        EvriViaChatManager.kickOut = false;
        // The login the game does first: the default module hands the chat manager its sNo and ticket.
        EvriViaLoginManager.Init();
        EvriViaLoginManager.RENRELIALogin("GUEST", null);
        // The user info takes the same sNo the login handed the chat manager, so the two agree.
        DataManager.instance.UdUserInfo = new UdUser { sNo = EvriViaChatManager.sNo };
        // The manager connects to EvriViaConfiguration.chatPort, so the server must listen there.
        server = ChatServer.Start(EvriViaConfiguration.chatPort);
    }

    public void Dispose()
    {
        // The manager is cleaned up first so its threads stop before the server they talk to goes
        // away.
        EvriViaChatManager.Cleanup(true);
        server.Dispose();
    }

    static object Field(object target, string name)
    {
        // GetField returns null for an unknown name, so a wrong name fails here with a
        // NullReferenceException.
        return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }

    /// <summary>Runs frames (with a little wall time for the client's threads) until the condition holds.</summary>
    static void Until(Func<bool> done, float deltaTime = 1f / 30f, int sleepMs = 10)
    {
        // At most 1500 rounds: with the defaults that is about 15 s of wall time (10 ms each) and
        // 50 s of game time (1/30 s each) before the final assert fails.
        for (int i = 0; i < 1500 && !done(); i++)
        {
            Thread.Sleep(sleepMs);
            EngineLoop.Step(deltaTime);
        }
        Assert.True(done());
    }

    /// <summary>Connects and logs in as the login screen does (_ConnectChatServer); returns the LOGIN reply.</summary>
    static ReturnMessage LogIn()
    {
        // A nullable flag tells "not reported yet" apart from a failed connect.
        bool? connected = null;
        EvriViaChatManager.Init(ok => connected = ok);
        Until(() => connected != null);
        Assert.True(connected);
        ReturnMessage reply = null;
        // LOGIN goes out only after the connect callback has reported success.
        EvriViaChatManager.Send(EvriViaChatManager.NewSendMessage(Method.LOGIN), (send, recv) => reply = recv);
        Until(() => reply != null);
        return reply;
    }

    /// <summary>A second chat client: raw frames through 004's serializer.</summary>
    sealed class Peer : IDisposable
    {
        static readonly ChatMessageSerializer serializer = new ChatMessageSerializer();
        readonly TcpClient tcp = new TcpClient();

        public Peer(int port, string sNo)
        {
            tcp.Connect("127.0.0.1", port);
            // A Read that gets nothing fails after 5 s instead of hanging the test.
            tcp.GetStream().ReadTimeout = 5000;
            // The peer uses its sNo as ticket and device id; its LOGIN must be answered with seq 1
            // and result 0, then the server pushes a channel join, so after construction the next
            // frame read is chat.
            Send(new SendMessage { seq = 1, sNo = sNo, method = Method.LOGIN, login = new Login { authTicket = sNo, deviceUuid = sNo } });
            var answer = Read();
            Assert.Equal((1L, 0), (answer.seq, answer.result));
            Assert.Equal(Method.JOIN_CHAT_CHANNEL, Read().method);
        }

        /// <summary>
        /// Base128 with field number 0 writes a plain varint length ahead of each message, matching
        /// Read.
        /// </summary>
        public void Send(SendMessage msg) { serializer.SerializeWithLengthPrefix(tcp.GetStream(), msg, typeof(SendMessage), PrefixStyle.Base128, 0); }
        public ReturnMessage Read() { return (ReturnMessage)serializer.DeserializeWithLengthPrefix(tcp.GetStream(), null, typeof(ReturnMessage), PrefixStyle.Base128, 0); }
        public void Dispose() { tcp.Close(); }
    }

    [Fact]
    public void Login_IsAnswered_AndJoinsTheChannelTheServerPushes()
    {
        var reply = LogIn();
        Assert.Equal((0, Method.LOGIN), (reply.result, reply.method));
        Assert.True(EvriViaChatManager.login);
        // The channel id comes from the join the server pushes after the LOGIN answer, so it is
        // waited for separately.
        Until(() => EvriViaChatManager.chatChannelId != null);
        Assert.Equal(ChatServer.FIRST_CHANNEL, EvriViaChatManager.chatChannelId);
        Assert.Equal(new[] { EvriViaChatManager.sNo }, server.LoggedIn);
    }

    [Fact]
    public void ChannelChat_PassesBetweenTheManagerAndASecondClient()
    {
        LogIn();
        Until(() => EvriViaChatManager.chatChannelId != null);
        using (var peer = new Peer(server.Port, "peer"))
        {
            peer.Send(new SendMessage { seq = 2, sNo = "peer", method = Method.CHAT_CHANNEL,
                                        chatChannel = new ChatChannel { icon = "i", nickname = "Peer", content = "hello" } });
            var own = peer.Read();                       // the sender's copy is its answer
            Assert.Equal((2L, "hello"), (own.seq, own.chatChannel.content));
            Until(() => EvriViaChatManager.GetChannelChatLog().Count == 1);
            var heard = EvriViaChatManager.GetChannelChatLog().Peek();
            Assert.Equal(("peer", "Peer", "hello"), (heard.sNo, heard.chatChannel.nickname, heard.chatChannel.content));
            Assert.True(Global.NewChat);

            // As EvriViaChatUI.OnSubmitChatMessage sends a line.
            var line = EvriViaChatManager.NewSendMessage(Method.CHAT_CHANNEL);
            line.chatChannel.content = "hi there";
            line.chatChannel.nickname = "Me";
            line.chatChannel.icon = "icon";
            ReturnMessage answer = null;
            EvriViaChatManager.Send(line, (send, recv) => answer = recv);
            var got = peer.Read();
            // The copy another client receives carries seq 0, while the sender's own answer keeps
            // line.seq.
            Assert.Equal((0L, EvriViaChatManager.sNo, ChatServer.FIRST_CHANNEL, "hi there"), (got.seq, got.sNo, got.chatChannelId, got.chatChannel.content));
            Until(() => answer != null);
            Assert.Equal(line.seq, answer.seq);
            // The log holds the peer's line and the manager's own answered line.
            Assert.Equal(2, EvriViaChatManager.GetChannelChatLog().Count);
        }
    }

    [Fact]
    public void Ping_IsAnswered_AndAMissingAnswerLeadsToReconnectAndLoginAgain()
    {
        LogIn();
        Until(() => EvriViaChatManager.chatChannelId != null);
        // The client object is kept so a reconnect shows up as a different reference.
        var firstClient = Field(EvriViaChatManager.sharedInstance, "_client");

        // 30 s on, the manager pings; 7 s more (1/3 s frames, the most one frame counts) with the answer in.
        for (int i = 0; i < 31; i++) EngineLoop.Step(1f);
        // 21 frames of 1/3 s make the 7 s; each sleep gives the answer time to arrive on the
        // client's threads.
        for (int i = 0; i < 21; i++) { Thread.Sleep(50); EngineLoop.Step(1f / 3f); }
        Assert.Same(firstClient, Field(EvriViaChatManager.sharedInstance, "_client"));
        Assert.True(EvriViaChatManager.login);

        // The next ping goes unanswered: 6 s later the manager drops the connection and reconnects.
        server.AnswerPing = false;
        for (int i = 0; i < 31; i++) EngineLoop.Step(1f);
        // A new _client object means the manager dropped the unanswered connection and connected
        // again.
        Until(() => Field(EvriViaChatManager.sharedInstance, "_client") != firstClient, 1f / 3f, 50);
        Until(() => EvriViaChatManager.login);
        var fade = EvriViaUIManager.Inst.GetUI<EvriViaUIFadePopup>(EvriViaUIManager.Kind.FadePopup);
        // The fade popup's success text shows the reconnect went through the manager's retry path.
        Until(() => fade.message == LocalizationManager.GT_Etc("chat_session_try_success"));
        Assert.Equal(ChatServer.FIRST_CHANNEL, EvriViaChatManager.chatChannelId);
        Assert.Equal(new[] { EvriViaChatManager.sNo }, server.LoggedIn);
    }

    [Fact]
    public void DuplicateLogin_EndsTheSession_WithThePopupThatQuits()
    {
        // The peer logs in with the manager's own sNo first, so the manager's LOGIN is answered
        // with CH_DUPLICATE_LOGIN.
        using (new Peer(server.Port, EvriViaChatManager.sNo))
        {
            var reply = LogIn();
            Assert.Equal((int)ErrorCode.CH_DUPLICATE_LOGIN, reply.result);
            Assert.False(EvriViaChatManager.connected);
            Assert.False(EvriViaChatManager.login);
            Assert.True(EvriViaUIManager.Inst.dismissPopup);
            var popup = UnityEngine.Object.FindObjectOfType<EvriViaUIPopup>();
            Assert.Equal(LocalizationManager.GT_Etc("chat_session_broken"), popup.info.message);
            // Confirming the popup is what asks the engine to quit.
            popup.OK();
            Assert.True(EngineLoop.QuitRequested);
        }
    }

    // A refused connect is tried again (4 tries, 2.5 s apart) and then reported, so the login screen can offer Retry.
    [Fact]
    public void Connect_ToAServerThatIsDown_IsReportedAsFailedAfterItsTries()
    {
        // With the server gone every connect is refused; the wait below allows 1500 × 20 ms, about
        // 30 s, for all four tries.
        server.Dispose();
        bool? reported = null;
        EvriViaChatManager.Init(ok => reported = ok);
        Until(() => reported != null, 1f / 30f, 20);
        Assert.False(reported);
        Assert.False(EvriViaChatManager.isConnecting);
    }

    [Fact]
    public void LogoutAndCleanup_EndTheWorkerAndConnectorThreads()
    {
        LogIn();
        // The worker thread is read through the client object so its end can be joined.
        var worker = (Thread)Field(Field(EvriViaChatManager.sharedInstance, "_client"), "_workerThread");
        Assert.True(worker.IsAlive);
        UnityEngine.Object.Destroy(EvriViaChatManager.sharedInstance.gameObject);    // OnDestroy: LOGOUT, then cleanup
        EngineLoop.Step();
        Assert.True(worker.Join(2000));
        // The server's login list empties once it has handled the LOGOUT or the closed connection.
        Until(() => server.LoggedIn.Count == 0);

        server.Dispose();                                    // connecting to a server that is down
        bool? reported = null;
        EvriViaChatManager.Init(ok => reported = ok);
        var connector = (Thread)Field(Field(EvriViaChatManager.sharedInstance, "_client"), "_connectorThread");
        // Cleanup runs while the connector is still trying the dead server.
        EvriViaChatManager.Cleanup();
        Assert.True(connector.Join(4000));            // its catch still sleeps 2.5 s before the abort ends it
        EngineLoop.Run(10);
        // Ten frames after Cleanup the callback has still not been called, so a connect ended this
        // way reports nothing.
        Assert.Null(reported);
    }

    // A connection the server resets is closed by the worker that finds it broken.
    [Fact]
    public void AConnectionResetByTheServer_IsClosedByTheWorkerThatFindsItBroken()
    {
        // Port 0 lets the system pick a free port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new EvriViaChatClient();
        bool? connected = null;
        client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "", ok => connected = ok);
        Until(() => connected != null);
        var far = listener.AcceptSocket();
        var socket = (Socket)Field(client, "_socket");
        var worker = (Thread)Field(client, "_workerThread");
        // Linger on with a zero timeout makes Close send a reset instead of an orderly shutdown.
        far.LingerState = new LingerOption(true, 0);
        far.Close();
        Assert.True(worker.Join(2000));
        Assert.True(client.broken);
        // Available throwing ObjectDisposedException shows the worker closed the client's socket
        // itself.
        Assert.Throws<ObjectDisposedException>(() => socket.Available);
        listener.Stop();
    }

    [DllImport("libc")]
    static extern int setsockopt(int fd, int level, int name, ref int value, int length);

    // The UDT client with a small send buffer, its server slow to read: a packet the socket takes only in part is sent
    // whole, the rest before the next packet.
    [Fact]
    public void UdtClient_APacketTheSocketTakesInPart_IsSentWhole()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        // Accepted sockets take this small receive buffer, so with the far side not reading, the
        // client's sends back up quickly.
        listener.Server.ReceiveBufferSize = 4096;
        listener.Start();
        var client = new EvriViaChatClientUDT();
        bool? connected = null;
        client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, ok => connected = ok);
        Until(() => connected != null);
        var far = listener.AcceptSocket();
        int sendBuffer = 16384;
        setsockopt((int)Field(client, "_socket"), 1, 7, ref sendBuffer, 4);     // SOL_SOCKET, SO_SNDBUF (its id is its fd)
        var sent = new MemoryStream();
        // 24 packets of 16384 bytes are 393216 bytes, far more than both buffers hold, so the
        // socket can take packets only in part.
        for (int i = 0; i < 24; i++)
        {
            var packet = new byte[16384];
            // The pattern (i + j), wrapped to a byte, differs by packet and position, so lost,
            // repeated or reordered bytes fail the comparison.
            for (int j = 0; j < packet.Length; j++) packet[j] = (byte)(i + j);
            client.Send(packet);
            sent.Write(packet, 0, packet.Length);
        }
        // The pause gives the client time to push its queued rest before reading starts.
        Thread.Sleep(1500);
        far.ReceiveTimeout = 3000;
        var got = new MemoryStream();
        var buffer = new byte[65536];
        // Reading stops when every sent byte has arrived, the peer closes, or the 3 s timeout
        // throws; a short result then fails the equality below.
        try { for (int n; got.Length < sent.Length && (n = far.Receive(buffer)) > 0; ) got.Write(buffer, 0, n); }
        catch (SocketException) { }
        Assert.Equal(sent.ToArray(), got.ToArray());
        client.Disconnect();
        listener.Stop();
    }
}
