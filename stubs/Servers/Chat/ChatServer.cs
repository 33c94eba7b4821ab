// Stands in for the game's chat server (the peer of 005's EvriViaChatClient): plain TCP on 127.0.0.1,
// no TLS; each frame a base-128 varint length then one protobuf message, 003's SendMessage in and
// ReturnMessage out, read and written by 004's ChatMessageSerializer. Every answer echoes the
// request's seq; pushes carry seq 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BravelyChronicle;
using ProtoBuf;

namespace Servers.Chat
{
    public class ChatServer : IDisposable
    {
        /// <summary>The channel a LOGIN that names none joins.</summary>
        public const string FIRST_CHANNEL = "1";

        class Session
        {
            public TcpClient client;
            public Stream stream;
            public string sNo;       // set by LOGIN, cleared by LOGOUT (CLOSE)
            public string channel;
        }

        static readonly ChatMessageSerializer serializer = new ChatMessageSerializer();
        readonly object sync = new object();
        readonly List<Session> sessions = new List<Session>();
        TcpListener listener;

        public int Port { get; private set; }

        /// <summary>Where each message received (its method and sNo) and each kick-out are written, if set.</summary>
        public TextWriter Log { get; set; }

        /// <summary>When cleared, PING is read and left unanswered, as by a server that has hung.</summary>
        public bool AnswerPing { get; set; }

        public static ChatServer Start(int port, string dataDir = null)
        {
            ChatServer server = new ChatServer { AnswerPing = true };
            server.listener = new TcpListener(IPAddress.Loopback, port);
            server.listener.Start();
            server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
            new Thread(server.Accept) { IsBackground = true, Name = "chat" }.Start();
            Current = server;
            server.WatchTables(dataDir ?? ServerFiles.Find("Game/Data"));
            return server;
        }

        /// <summary>The sNos logged in now, in the order they logged in.</summary>
        public List<string> LoggedIn
        {
            get { lock (sync) { return sessions.FindAll(s => s.sNo != null).ConvertAll(s => s.sNo); } }
        }

        public void Dispose()
        {
            listener.Stop();
            tableWatcher.Dispose();
            lock (sync)
            {
                sessions.ForEach(s => s.client.Close());
                sessions.Clear();
            }
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Session session = new Session { client = client, stream = client.GetStream() };
                lock (sync) { sessions.Add(session); }
                new Thread(() => Serve(session)) { IsBackground = true, Name = "chat session" }.Start();
            }
        }

        void Serve(Session session)
        {
            try
            {
                while (true)
                {
                    SendMessage msg = (SendMessage)serializer.DeserializeWithLengthPrefix(session.stream, null, typeof(SendMessage), PrefixStyle.Base128, 0);
                    if (msg == null)
                    {
                        break;
                    }
                    if (Log != null)
                        Log.WriteLine("chat: {0} {1}", msg.method, msg.sNo);
                    lock (sync) { Answer(session, msg); }
                }
            }
            catch (Exception)
            {
                // the connection closed, or sent something that is not a frame: it ends
            }
            lock (sync) { sessions.Remove(session); }
            session.client.Close();
        }

        void Answer(Session session, SendMessage msg)
        {
            if (msg.method != Method.LOGIN && session.sNo == null)
            {
                Write(session, Reply(msg, (int)ErrorCode.CH_SESSION_ERROR));
                return;
            }
            switch (msg.method)
            {
                case Method.LOGIN:
                    if (sessions.Exists(s => s != session && s.sNo == msg.sNo))
                    {
                        Write(session, Reply(msg, (int)ErrorCode.CH_DUPLICATE_LOGIN));
                        break;
                    }
                    session.sNo = msg.sNo;
                    session.channel = string.IsNullOrEmpty(msg.chatChannelId) ? FIRST_CHANNEL : msg.chatChannelId;
                    Write(session, Reply(msg, 0));
                    Write(session, new ReturnMessage { seq = 0, result = 0, method = Method.JOIN_CHAT_CHANNEL, sNo = session.sNo, chatChannelId = session.channel });
                    break;

                case Method.PING:
                    if (AnswerPing)
                    {
                        Write(session, Reply(msg, 0));
                    }
                    break;

                case Method.CHAT_CHANNEL:
                    // Every member of the channel gets the line; the sender's copy is its answer.
                    foreach (Session member in sessions.FindAll(s => s.sNo != null && s.channel == session.channel))
                    {
                        ReturnMessage line = Reply(msg, 0);
                        line.seq = member == session ? msg.seq : 0;
                        line.sNo = session.sNo;
                        line.nickname = msg.chatChannel.nickname;
                        line.chatChannelId = session.channel;
                        line.chatChannel = new ChatChannel { icon = msg.chatChannel.icon, nickname = msg.chatChannel.nickname,
                                                             content = msg.chatChannel.content, createDate = line.currentDate };
                        Write(member, line);
                        if (Log != null)
                            Log.WriteLine("chat: line \"{0}\" on channel {1} to {2}", line.chatChannel.content, session.channel, member.sNo);
                    }
                    break;

                case Method.CHANGE_CHAT_CHANNEL:
                    ChangeChannel(session, msg);
                    break;

                case Method.CLOSE:
                    Write(session, Reply(msg, 0));
                    session.sNo = null;
                    session.channel = null;
                    break;
            }
        }

        FileSystemWatcher versionWatcher;

        /// <summary>The chat server started last: the game server tells it what the pushes tell of.</summary>
        public static ChatServer Current { get; private set; }

        /// <summary>A channel is a number from 1 to MAX_CHANNEL; the new channel is joined, then the move is answered (the
        /// debug chat window reads the new channel in the answer's handler).</summary>
        public const int MAX_CHANNEL = 999;

        void ChangeChannel(Session session, SendMessage msg)
        {
            string target = msg.changeChatChannel == null ? null : msg.changeChatChannel.changeChatChannelId;
            int number;
            if (!int.TryParse(target, out number) || number < 1 || number > MAX_CHANNEL)
            {
                Write(session, Reply(msg, (int)ErrorCode.CH_CHAT_CHANNEL_NOT_FOUND));
                return;
            }
            session.channel = number.ToString();
            Write(session, new ReturnMessage { seq = 0, result = 0, method = Method.JOIN_CHAT_CHANNEL, sNo = session.sNo, chatChannelId = session.channel });
            Write(session, Reply(msg, 0));
        }

        /// <summary>Tells the members of a user's channel (the user too) what it got: BROADCAST_CHAT_CHANNEL.</summary>
        public void Broadcast(string sNo, BroadcastChatChannel live)
        {
            lock (sync)
            {
                Session from = sessions.Find(s => s.sNo == sNo);
                if (from == null)
                    return;
                live.sNo = sNo;
                foreach (Session member in sessions.FindAll(s => s.sNo != null && s.channel == from.channel))
                    Write(member, Push(Method.BROADCAST_CHAT_CHANNEL, member, m => m.broadcastChatChannel = live));
            }
        }

        /// <summary>An intrusion invite (INVITE_INTRUSION) from one user to the given users, or with none given to the
        /// other members of its channel.</summary>
        public void Invite(InviteIntrusion invite, ICollection<string> to)
        {
            lock (sync)
            {
                Session from = sessions.Find(s => s.sNo == invite.sNo);
                foreach (Session member in sessions.FindAll(s => s.sNo != null && s != from && (to != null ? to.Contains(s.sNo) : from != null && s.channel == from.channel)))
                    Write(member, Push(Method.INVITE_INTRUSION, member, m => m.inviteIntrusion = invite));
            }
        }

        /// <summary>When the game server's GdMessageFilter or GdMessage table changes, every logged-in user is told to
        /// fetch it again (UPDATE_MESSAGE_FILTER, UPDATE_NOTICE_MESSAGE).</summary>
        void WatchTables(string dataDir)
        {
            FileSystemWatcher watcher = new FileSystemWatcher(dataDir, "GdMessage*.json") { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName };
            FileSystemEventHandler changed = (s, e) =>
            {
                Method method = Path.GetFileNameWithoutExtension(e.Name) == "GdMessageFilter" ? Method.UPDATE_MESSAGE_FILTER : Method.UPDATE_NOTICE_MESSAGE;
                lock (sync)
                {
                    foreach (Session member in sessions.FindAll(m => m.sNo != null))
                        Write(member, Push(method, member, m => { }));
                    if (Log != null)
                        Log.WriteLine("chat: {0} pushed ({1} changed)", method, e.Name);
                }
            };
            watcher.Changed += changed;
            watcher.Created += changed;
            watcher.EnableRaisingEvents = true;
            tableWatcher = watcher;
        }

        FileSystemWatcher tableWatcher;

        static ReturnMessage Push(Method method, Session to, Action<ReturnMessage> fill)
        {
            ReturnMessage push = new ReturnMessage { seq = 0, result = 0, method = method, sNo = to.sNo, chatChannelId = to.channel,
                                                     currentDate = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds };
            fill(push);
            return push;
        }

        /// <summary>
        /// When the game server goes into maintenance (its Data/Version.json edited to "state" 1), every chat session is
        /// closed: KICK_OUT, then logged out, as the client's kick-out popup tells ("chat_session_closed", then quit).
        /// </summary>
        public void KickOutOnMaintenance(string gameDataDir)
        {
            versionWatcher = new FileSystemWatcher(gameDataDir, "Version.json") { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName };
            FileSystemEventHandler edited = (s, e) =>
            {
                try
                {
                    if ((int)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(e.FullPath))["state"] != 1)
                        return;
                }
                catch (Exception)
                {
                    return; // still being written: the next change event reads it
                }
                lock (sync)
                {
                    foreach (Session member in sessions.FindAll(m => m.sNo != null))
                    {
                        if (Log != null)
                            Log.WriteLine("chat: KICK_OUT {0} (maintenance)", member.sNo);
                        Write(member, new ReturnMessage { seq = 0, result = 0, method = Method.KICK_OUT, sNo = member.sNo,
                                                          currentDate = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds });
                        member.sNo = null;
                        member.channel = null;
                    }
                }
            };
            versionWatcher.Changed += edited;
            versionWatcher.Created += edited;                       // editors that save by replacing the file
            versionWatcher.Renamed += (s, e) => edited(s, e);
            versionWatcher.EnableRaisingEvents = true;
        }

        static ReturnMessage Reply(SendMessage msg, int result)
        {
            return new ReturnMessage { seq = msg.seq, result = result, method = msg.method,
                                       currentDate = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds };
        }

        static void Write(Session session, ReturnMessage msg)
        {
            MemoryStream frame = new MemoryStream();
            serializer.SerializeWithLengthPrefix(frame, msg, typeof(ReturnMessage), PrefixStyle.Base128, 0);
            try
            {
                session.stream.Write(frame.GetBuffer(), 0, (int)frame.Length);
            }
            catch (Exception)
            {
                // a member that has gone: its own session thread ends it
            }
        }
    }
}
