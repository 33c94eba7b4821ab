// Stand-in servers for the game's outside services, on loopback. Each "--NAME PORT" argument
// starts one server; "--all" starts all of them on their usual ports. The process runs until it is stopped (Ctrl+C).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        /// <summary>
        /// One entry per server: its argument and how to start it on a port.
        /// </summary>
        static readonly Dictionary<string, Func<int, IDisposable>> Starters = new Dictionary<string, Func<int, IDisposable>>
        {
            { "--launching", port => { Launching.LaunchingServer server = Launching.LaunchingServer.Start(port); server.Log = Console.Out; return server; } },
            { "--chat", port => { Chat.ChatServer server = Chat.ChatServer.Start(port); server.Log = Console.Out; server.KickOutOnMaintenance(ServerFiles.Find("Game/Data")); return server; } },
            { "--game", port => { Game.GameServer server = Game.GameServer.Start(port); server.Log = Console.Out; return server; } },
            { "--cdn", port => Cdn.CdnServer.Start(port) },
        };

        public static int Main(string[] args)
        {
            // --all: game, chat and CDN on the ports 005_CytaTec/Resources/Configuration names, launching on 18083
            if (args.Length == 1 && args[0] == "--all")
                args = new[] { "--game", "18080", "--chat", "18081", "--cdn", "18082", "--launching", "18083" };
            List<IDisposable> running = new List<IDisposable>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                Func<int, IDisposable> start;
                if (!Starters.TryGetValue(args[i], out start))
                {
                    break;
                }
                running.Add(start(int.Parse(args[i + 1])));
                Console.WriteLine("{0} on 127.0.0.1:{1}", args[i].Substring(2), args[i + 1]);
            }
            if (running.Count == 0 || args.Length != running.Count * 2)
            {
                Console.Error.WriteLine("usage: Servers.exe --all | " + string.Join(" ", new List<string>(Starters.Keys).ConvertAll(k => "[" + k + " PORT]").ToArray()));
                running.ForEach(s => s.Dispose());
                return 2;
            }
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            running.ForEach(s => s.Dispose());
            return 0;
        }
    }
}
