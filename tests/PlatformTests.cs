/*
 * Exercises the SDK's initialization, guest login, logout, heartbeat and report delivery against a
 * launch server started on a free loopback port for each test. The constructor resets the engine
 * loop, starts the server and writes its address into a private static zone setting by reflection,
 * so every SDK initialized afterwards reaches it. Tests drive the SDK by stepping EngineLoop
 * frames with short real-time sleeps in RunUntil, so network answers can arrive between frames.
 * Call turns a callback-style request into a blocking wait, and the login helpers begin profiling
 * before logging in so the final login report gets posted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CaldaNix;
using CaldaNix.Internal;
using Servers.Launching;
using Talvovik;
using UnityEngine;
using Xunit;

/// <summary>
/// Part 002 (the platform SDK core) against the stand-in launch server on a loopback port; the
/// zone's address setting points at it.
/// </summary>
public class PlatformTests : IDisposable
{
    readonly LaunchingServer server;
    /// <summary>
    /// Engine time (Time.time) at which the guest login's callback ran; the heartbeat test counts
    /// its 120 seconds from here.
    /// </summary>
    float loggedInAt;

    public PlatformTests()
    {
        // Reset comes first so engine state left by an earlier test does not carry into this one.
        EngineLoop.Reset();
        server = StartServer();
        // Set before any SDK is initialized so the ALPHA_KR zone passed to Init points at this
        // server; the field is static, so each test overwrites the previous test's port.
        SetZoneAddress("DOMAIN_LH_ALPHA_KR", server.Address);
    }

    internal static LaunchingServer StartServer()
    {
        // Binding port 0 lets the OS choose a free port, which is read back, released and handed
        // to the server.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return LaunchingServer.Start(port);
    }

    public void Dispose()
    {
        server.Dispose();
    }

    internal static void SetZoneAddress(string zoneSetting, string address)
    {
        // The setting is a non-public static field, hence reflection and SetValue with a null
        // target; an unknown type or field name makes the chained call throw.
        typeof(OrangeImpl).Assembly.GetType("CaldaNix.Internal.OrangeGameInfo")
            .GetField(zoneSetting, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, address);
    }

    /// <summary>Frames of dt seconds, with the wall clock running, until done or 10 s.</summary>
    internal static bool RunUntil(Func<bool> done, float dt = 0.01f)
    {
        var clock = Stopwatch.StartNew();
        // Gives up after 10,000 ms of wall clock, not engine time, so small dt values do not
        // stretch the limit; the 1 ms sleep lets answers arrive between frames.
        while (!done() && clock.ElapsedMilliseconds < 10000)
        {
            EngineLoop.Step(dt);
            Thread.Sleep(1);
        }
        // done() is evaluated again so a condition met on the last frame still counts as success.
        return done();
    }

    static OrangeResult Call(Action<OrangeDelegate> request)
    {
        // null means "not answered yet", so the wait ends only when the callback stores a result;
        // no answer within 10 s fails the Assert.
        OrangeResult result = null;
        request(r => result = r);
        Assert.True(RunUntil(() => result != null));
        return result;
    }

    static OrangeImpl Init()
    {
        var sdk = new OrangeImpl();
        Assert.True(sdk.Init(10427, "game", "1.0.0", MarketType.GOOGLE, ServiceZone.ALPHA_KR, Platform.Standalone, "device-1", "2.57.0", false));
        // Launching info is fetched and must succeed before Init returns the SDK, so every test's
        // login starts from it.
        Assert.True(Call(sdk.GetComponent<ILaunching>().RequestLaunchingInfo).IsSuccess());
        return sdk;
    }

    /// <summary>
    /// Guest login as the plugin starts it (profiling on, for the login report's timings); waits
    /// until the final login report has been posted, which ends that profiling.
    /// </summary>
    OrangeResult GuestLogin(OrangeImpl sdk)
    {
        OrangeResult result = GuestLoginUnreported(sdk);
        AwaitLoginReport(server);
        return result;
    }

    OrangeResult GuestLoginUnreported(OrangeImpl sdk)
    {
        sdk.BeginProfiling();
        // The callback records Time.time before handing the result on, so loggedInAt is the frame
        // time of the answer.
        return Call(cb => sdk.GetComponent<IAuth>().Login(LoginType.GUEST, null, r => { loggedInAt = Time.time; cb(r); }));
    }

    internal static void AwaitLoginReport(LaunchingServer server)
    {
        // LOGIN_START is the first report, so any other body is the final login report; Settle
        // then lets the posts still pending be answered before tests assert on them.
        Assert.True(RunUntil(() => server.Reports.Exists(r => (string)r["body"] != "LOGIN_START")));
        Settle();
    }

    /// <summary>A second of frames, for the posts under way to be answered.</summary>
    static void Settle()
    {
        // 100 frames of 0.01 s give one second of engine time and at least 100 ms of wall clock.
        for (int i = 0; i < 100; i++) { EngineLoop.Step(0.01f); Thread.Sleep(1); }
    }

    /// <summary>A failed ticket renewal's report, as the renewal makes it (twice in one frame when its answer is an error).</summary>
    static void ReportRenewalFailure(string transactionId)
    {
        Type report = typeof(OrangeImpl).Assembly.GetType("CaldaNix.Internal.InternalReport");
        // ReportIndex on the InternalReport singleton, at level ERROR with the key
        // TICKET_RENEWAL_FAILED, a TransactionId entry and a null last argument; each call posts
        // one report.
        report.GetMethod("ReportIndex").Invoke(report.GetProperty("Instance").GetValue(null),
            new object[] { "ERROR", "TICKET_RENEWAL_FAILED", new Dictionary<string, string> { { "TransactionId", transactionId } }, null });
    }

    /// <summary>The transaction ids of the stored reports the collector has received.</summary>
    List<string> DelayedReports()
    {
        // Reports carrying IsDelayedReport "Y" are ones the SDK sent again from storage; their
        // TransactionId matches the id given to ReportRenewalFailure.
        return server.Reports.FindAll(r => (string)r["IsDelayedReport"] == "Y").ConvertAll(r => (string)r["TransactionId"]);
    }

    [Fact]
    public void GuestLogin_SignsInWithTheServersMemberAndTicket()
    {
        var sdk = Init();
        Assert.True(GuestLogin(sdk).IsSuccess());

        Assert.True(sdk.IsLoggedIn);
        // The ticket is '^'-separated: "neo", then "client-" plus the game number passed to Init
        // (10427), then a session token the server maps to the member.
        string[] ticket = sdk.Ticket.Split('^');
        Assert.Equal(new[] { "neo", "client-10427" }, new[] { ticket[0], ticket[1] });
        Assert.Equal(server.Session(ticket[2]).MemberNo, sdk.MemberNo);
        Assert.Equal("guest", sdk.LoggedInType);
        Assert.Equal(new[] { "LOGIN_START", "LOGIN_COMPLETE" }, server.Reports.ConvertAll(r => (string)r["body"]));
        Assert.Equal(sdk.MemberNo.ToString(), (string)server.Reports[1]["UserId"]);
    }

    [Fact]
    public void Init_RefusesGameNoZero_AndCanBeCalledAgain()
    {
        var sdk = new OrangeImpl();
        // Game number 0 makes Init return false and leaves no IAuth component; a second Init on
        // the same object then succeeds.
        Assert.False(sdk.Init(0, "game", "1.0.0", MarketType.GOOGLE, ServiceZone.ALPHA_KR, Platform.Standalone, "device-1", "2.57.0", false));
        Assert.Null(sdk.GetComponent<IAuth>());
        Assert.True(sdk.Init(10427, "game", "1.0.0", MarketType.GOOGLE, ServiceZone.ALPHA_KR, Platform.Standalone, "device-1", "2.57.0", false));
        Assert.NotNull(sdk.GetComponent<IAuth>());
    }

    [Fact]
    public void Logout_EndsTheServerSession_AndClearsTheMember()
    {
        var sdk = Init();
        Assert.True(GuestLogin(sdk).IsSuccess());
        string token = sdk.Ticket.Split('^')[2];

        Assert.True(Call(sdk.GetComponent<IAuth>().Logout).IsSuccess());

        Assert.Null(server.Session(token));
        Assert.False(sdk.IsLoggedIn);
        Assert.Equal(0, sdk.MemberNo);
        Assert.Equal("", sdk.Ticket);
    }

    [Fact]
    public void Heartbeat_IsSentEvery120Seconds_AndAnswered()
    {
        var sdk = Init();
        Assert.True(GuestLogin(sdk).IsSuccess());
        // Frames of 1/3 s without sleeps stop just short of 120 s after login, leaving half a
        // second before the first heartbeat is due.
        while (Time.time - loggedInAt < 119.5f)
            EngineLoop.Step(1f / 3f);
        Assert.Empty(server.Heartbeats);

        var log = new StringWriter();
        TextWriter console = Console.Out;
        // Console is captured to look for the heartbeat failure line and restored in finally so
        // later tests keep their output.
        Console.SetOut(log);
        try
        {
            Assert.True(RunUntil(() => server.Heartbeats.Count == 1));
            // past the request timeout: an unanswered heartbeat would have been reported by now
            for (int i = 0; i < 300; i++) { EngineLoop.Step(0.05f); Thread.Sleep(1); }
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.DoesNotContain("Failed to send heartbeat", log.ToString());
        // The 300 frames of 0.05 s add 15 s of engine time, far short of the next 120 s interval,
        // so exactly one heartbeat is expected.
        Assert.Single(server.Heartbeats);
        Assert.Equal(sdk.MemberNo, server.Heartbeats[0].header.memberNo);
        Assert.Contains("\"gameVersion\":\"1.0.0\"", server.Heartbeats[0].extraDataInfo);
    }

    [Fact]
    public void Login_WhileOneIsWaiting_IsRefusedWithCode7_AsIsTheNextCall()
    {
        var sdk = Init();
        IAuth auth = sdk.GetComponent<IAuth>();
        OrangeResult first = null, second = null, third = null;

        sdk.BeginProfiling();
        auth.Login(LoginType.GUEST, null, r => first = r);
        // No frame is stepped between the calls, so the second and third logins are refused while
        // the first still waits; their results are asserted without RunUntil, so the refusal
        // arrives inside Login itself.
        sdk.BeginProfiling();
        auth.Login(LoginType.GUEST, null, r => second = r);
        sdk.BeginProfiling();
        auth.Login(LoginType.GUEST, null, r => third = r);

        Assert.Equal(7, second.Code);
        Assert.NotNull(third);
        Assert.Equal(7, third.Code);
        Assert.True(RunUntil(() => first != null));
        Assert.True(first.IsSuccess());
        AwaitLoginReport(server);
        // Only one LOGIN_START and LOGIN_COMPLETE pair: the refused logins post no reports.
        Assert.Equal(new[] { "LOGIN_START", "LOGIN_COMPLETE" }, server.Reports.ConvertAll(r => (string)r["body"]));
    }

    [Fact]
    public void Login_AfterOneWhoseReportTheCollectorsLevelLeavesOut_SignsInAgain()
    {
        // With the collector at ERROR the login reports are left out, so GuestLoginUnreported is
        // used, since AwaitLoginReport would wait for a report that never comes.
        server.ReportLevel = "ERROR";
        var sdk = Init();

        Assert.True(GuestLoginUnreported(sdk).IsSuccess());
        Assert.True(GuestLoginUnreported(sdk).IsSuccess());
        Assert.Empty(server.Reports);
    }

    [Fact]
    public void Reports_TheCollectorRefused_AreEachSentAfterTheNextLogin()
    {
        var sdk = Init();
        // Every report is refused while the two renewal failures are posted; Settle lets both
        // refusals arrive before refusing stops, so both are stored and resent after the next
        // login.
        server.RefuseReport = r => true;
        ReportRenewalFailure("1");
        ReportRenewalFailure("2");
        Settle();
        server.RefuseReport = null;

        Assert.True(GuestLogin(sdk).IsSuccess());

        Assert.True(RunUntil(() => DelayedReports().Count == 2));
        List<string> sent = DelayedReports();
        // Sorted because the order in which stored reports are sent is not asserted.
        sent.Sort();
        Assert.Equal(new[] { "1", "2" }, sent);
    }

    [Fact]
    public void StoredReports_TheCollectorRefusesWhenSent_AreSentAfterTheLoginAfter()
    {
        var sdk = Init();
        server.RefuseReport = r => true;
        ReportRenewalFailure("1");
        Settle();
        // Now only resent reports are refused: the first login's resend fails, report "1" stays
        // stored and goes out after the second login.
        server.RefuseReport = r => (string)r["IsDelayedReport"] == "Y";
        Assert.True(GuestLogin(sdk).IsSuccess());
        server.RefuseReport = null;

        Assert.True(GuestLogin(sdk).IsSuccess());

        Assert.True(RunUntil(() => DelayedReports().Count == 1));
        Assert.Equal("1", DelayedReports()[0]);
    }

    [Fact]
    public void Login_AnswerForAnotherTransaction_IsRefusedWithCode5()
    {
        var sdk = Init();
        // The server answers the login with an earlier transaction's id; the SDK rejects that
        // answer with RESULT_NOT_EQUAL_TRANSACTION_ID and stays logged out, and GuestLogin still
        // sees a final login report.
        server.AnswerEarlierTransaction = true;

        OrangeResult result = GuestLogin(sdk);

        Assert.Equal((int)ResultCode.RESULT_NOT_EQUAL_TRANSACTION_ID, result.Code);
        Assert.False(sdk.IsLoggedIn);
    }
}
