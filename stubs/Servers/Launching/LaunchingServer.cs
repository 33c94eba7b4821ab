// Stands in for the platform SDK's launch and sign-in server (the peer of 002's OrangeLink): it
// answers the SDK's XDR messages, posted over HTTP to http://127.0.0.1:PORT/lh, from members it
// keeps in memory, collects the SDK's JSON login reports posted to /lh/collector and answers its ticket renewal
// (a form posted to .../token/refresh under /lh/). It is also the platform's web sign-in (GET /lh/auth/tokenLogin.privilix):
// an SNS access token for an access token of that SNS account, with which the SDK signs in; an account linked to no
// member is linked to the member signed in that the sign-in names, else to a new member.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using CaldaNix.Internal.Protocol;
using CaldaNix.Internal.XDR;
using Newtonsoft.Json.Linq;

namespace Servers.Launching
{
    public class LaunchingServer : IDisposable
    {
        /// <summary>Status of a sign-out whose token names no session.</summary>
        public const int STATUS_UNKNOWN_SESSION = 1;

        public class Member
        {
            public long MemberNo;
            public string Nickname;
            public string Token;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly Dictionary<string, Member> membersByKey = new Dictionary<string, Member>();
        private readonly Dictionary<string, Member> sessions = new Dictionary<string, Member>();
        private readonly Dictionary<string, string> snsAccounts = new Dictionary<string, string>();
        private readonly List<ReqHeartBeat2> heartbeats = new List<ReqHeartBeat2>();
        private readonly List<JObject> reports = new List<JObject>();
        private long lastMemberNo = 100000000;

        public int Port { get; private set; }

        /// <summary>Where each SNS sign-in and link is written, if set.</summary>
        public TextWriter Log { get; set; }

        /// <summary>
        /// When set, answers carry the transaction id before the request's, as an answer meant for
        /// an earlier request would.
        /// </summary>
        public bool AnswerEarlierTransaction { get; set; }

        /// <summary>The level of the reports the SDK is told to send ("DEBUG": all, "ERROR": errors only).</summary>
        public string ReportLevel { get; set; } = "DEBUG";

        /// <summary>When set, the collector answers a report it matches with 400 and keeps it not.</summary>
        public Predicate<JObject> RefuseReport { get; set; }

        public static LaunchingServer Start(int port)
        {
            LaunchingServer server = new LaunchingServer();
            server.Port = port;
            server.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/lh/", port));
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true, Name = "launching" }.Start();
            return server;
        }

        public string Address
        {
            get { return string.Format("http://127.0.0.1:{0}/lh", Port); }
        }

        public List<ReqHeartBeat2> Heartbeats
        {
            get { lock (sync) { return new List<ReqHeartBeat2>(heartbeats); } }
        }

        /// <summary>
        /// The login reports received, in order; "body" names the report (LOGIN_START, ...).
        /// </summary>
        public List<JObject> Reports
        {
            get { lock (sync) { return new List<JObject>(reports); } }
        }

        /// <summary>
        /// The member signed in with this session token, or null.
        /// </summary>
        public Member Session(string token)
        {
            Member member;
            lock (sync) { sessions.TryGetValue(token, out member); }
            return member;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    MemoryStream body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    byte[] answer;
                    lock (sync)
                    {
                        if (context.Request.Url.AbsolutePath == "/lh/collector")
                        {
                            JObject report = JObject.Parse(Encoding.UTF8.GetString(body.ToArray()));
                            answer = RefuseReport != null && RefuseReport(report) ? null : new byte[0];
                            if (answer != null)
                                reports.Add(report);
                        }
                        else if (context.Request.Url.AbsolutePath == "/lh/auth/tokenLogin.privilix")
                        {
                            answer = TokenLogin(context.Request.QueryString["snsCd"], context.Request.QueryString["snsToken"]);
                        }
                        else if (context.Request.Url.AbsolutePath.EndsWith("/token/refresh"))
                        {
                            answer = Refresh(Encoding.UTF8.GetString(body.ToArray()));
                        }
                        else
                        {
                            answer = Answer(body.ToArray());
                        }
                    }
                    if (answer == null)
                    {
                        context.Response.StatusCode = 400;
                    }
                    else
                    {
                        context.Response.ContentType = "application/octet-stream";
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("launching: " + e.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// The answer to one request, or null for an unknown message; the heartbeat's answer is
        /// empty.
        /// </summary>
        private byte[] Answer(byte[] request)
        {
            switch (IPAddress.NetworkToHostOrder(BitConverter.ToInt32(request, 0)))
            {
                case ReqGetLaunchingInfo.nMsgID:
                {
                    ReqGetLaunchingInfo req = Read<ReqGetLaunchingInfo>(request);
                    AnsGetLaunchingInfo ans = new AnsGetLaunchingInfo();
                    ans.transactionId = AnswerId(req.transactionId);
                    // The client id, and where and what the SDK reports (its stability settings).
                    ans.ansInfo = new JObject(
                        new JProperty("clientId", "client-" + (int)JObject.Parse(req.reqInfo)["gameNo"]),
                        new JProperty("toastAuthUrl", Address + "/auth"),
                        new JProperty("stabiliryServerurl", Address + "/collector"),
                        new JProperty("appKey", "launching-stand-in"),
                        new JProperty("logLevel", ReportLevel),
                        new JProperty("useFlag", "Y")).ToString();
                    ans.reserved = "";
                    return Write(ans);
                }
                case ReqNeoGuestLogin.nMsgID:
                {
                    ReqNeoGuestLogin req = Read<ReqNeoGuestLogin>(request);
                    return Write(SignIn(new AnsNeoGuestLogin(), req.header, "guest:" + req.clientUUID));
                }
                case ReqToastGuestLogin.nMsgID:
                {
                    ReqToastGuestLogin req = Read<ReqToastGuestLogin>(request);
                    return Write(SignIn(new AnsToastGuestLogin(), req.header, "guest:" + req.clientUUID));
                }
                case ReqNeoLoginByOAuth.nMsgID:
                {
                    ReqNeoLoginByOAuth req = Read<ReqNeoLoginByOAuth>(request);
                    return Write(SignIn(new AnsNeoLoginByOAuth(), req.header, req.oAuthProvider + ":" + req.oAuthData.token));
                }
                case ReqToastLoginByOAuth.nMsgID:
                {
                    ReqToastLoginByOAuth req = Read<ReqToastLoginByOAuth>(request);
                    string account;
                    if (snsAccounts.TryGetValue(req.oAuthData.token ?? "", out account))
                        return Write(SignIn(new AnsToastLoginByOAuth(), req.header, account, true));
                    return Write(SignIn(new AnsToastLoginByOAuth(), req.header, req.oAuthProvider + ":" + req.oAuthData.token));
                }
                case ReqNeoLogout.nMsgID:
                {
                    ReqNeoLogout req = Read<ReqNeoLogout>(request);
                    return Write(SignOut(new AnsNeoLogout(), req.header, req.token));
                }
                case ReqToastLogout.nMsgID:
                {
                    ReqToastLogout req = Read<ReqToastLogout>(request);
                    return Write(SignOut(new AnsToastLogout(), req.header, req.token));
                }
                case ReqHeartBeat2.nMsgID:
                    heartbeats.Add(Read<ReqHeartBeat2>(request));
                    return new byte[0];
            }
            return null;
        }

        /// <summary>
        /// One member per sign-in key (device UUID, provider token or SNS account); each sign-in opens a new
        /// session token. An SNS account linked to no member is linked to the member the header names if it is
        /// signed in.
        /// </summary>
        private LoginAns SignIn(LoginAns ans, ReqHeader header, string key, bool sns = false)
        {
            Member member;
            if (!membersByKey.TryGetValue(key, out member))
            {
                member = sns ? new List<Member>(sessions.Values).Find(m => m.MemberNo == header.memberNo) : null;
                if (member == null)
                {
                    member = new Member { MemberNo = ++lastMemberNo };
                    member.Nickname = "member" + member.MemberNo;
                }
                membersByKey.Add(key, member);
                if (sns && Log != null)
                    Log.WriteLine("launching: {0} linked to member {1}", key, member.MemberNo);
            }
            if (sns && Log != null)
                Log.WriteLine("launching: {0} signs in as member {1} (signed in: {2})", key, member.MemberNo, header.memberNo);
            member.Token = Guid.NewGuid().ToString("N");
            sessions[member.Token] = member;
            ans.header.transactionId = AnswerId(header.transactionId);
            ans.memberData.memberNo = member.MemberNo;
            ans.memberData.nickname = member.Nickname;
            ans.memberData.photoURL = "";
            ans.memberData.thumbnailURL = "";
            ans.token = member.Token;
            return ans;
        }

        /// <summary>
        /// The web sign-in: an SNS access token (which names its account) for a new access token of that account;
        /// without an SNS or token, null (400).
        /// </summary>
        private byte[] TokenLogin(string sns, string snsToken)
        {
            if (string.IsNullOrEmpty(sns) || string.IsNullOrEmpty(snsToken))
                return null;
            string token = Guid.NewGuid().ToString("N");
            snsAccounts[token] = sns + ":" + snsToken;
            return Encoding.UTF8.GetBytes(new JObject(new JProperty("accessToken", token)).ToString());
        }

        private LogoutAns SignOut(LogoutAns ans, ReqHeader header, string token)
        {
            ans.header.transactionId = AnswerId(header.transactionId);
            ans.header.status = sessions.Remove(token ?? "") ? 0 : STATUS_UNKNOWN_SESSION;
            return ans;
        }

        /// <summary>
        /// The SDK's ticket renewal (a form: memberno, gameid, accesstoken, webidentifier): a new access token and web
        /// ticket as JSON; a form without member or token gets null (400).
        /// </summary>
        private byte[] Refresh(string form)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string pair in form.Split('&'))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                fields[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            string member, token;
            if (!fields.TryGetValue("memberno", out member) || !fields.TryGetValue("accesstoken", out token) || member == "" || token == "")
                return null;
            return Encoding.UTF8.GetBytes(new JObject(new JProperty("accessToken", Guid.NewGuid().ToString("N")),
                                                      new JProperty("webTicket", Guid.NewGuid().ToString("N"))).ToString());
        }

        private long AnswerId(long requestId)
        {
            return AnswerEarlierTransaction ? requestId - 1 : requestId;
        }

        private static T Read<T>(byte[] bytes) where T : IMessage, new()
        {
            T message = new T();
            message.Load(new BinaryReader(new MemoryStream(bytes)));
            return message;
        }

        private static byte[] Write(IMessage message)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            message.Save(writer);
            writer.Flush();
            return ms.ToArray();
        }
    }
}
