// Stands in for the asset-bundle CDN (the peer of 005's EvriViaResourceManager downloads): HTTP GET on
// 127.0.0.1:PORT of /{abRev}/Android/versions.txt (this folder's versions.txt, whatever the revision) and of
// /{abRev}/Android/{bundle}.bin for each bundle it lists, answered with a blank placeholder (no assets), or, for a
// bundle that holds data a job reads (a folder Cdn/Bundles/{bundle}), a JSON object of its files' texts by asset name.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Servers.Cdn
{
    public class CdnServer : IDisposable
    {
        /// <summary>The body of every bundle: blank, holding no assets (its size is the one versions.txt gives).</summary>
        public static readonly byte[] Placeholder = Encoding.ASCII.GetBytes("blank asset bundle\n");

        private readonly HttpListener listener = new HttpListener();
        private string versions;

        public int Port { get; private set; }

        public static CdnServer Start(int port)
        {
            CdnServer server = new CdnServer();
            server.Port = port;
            server.versions = File.ReadAllText(ServerFiles.Find("Cdn/versions.txt"));
            server.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true, Name = "cdn" }.Start();
            return server;
        }

        /// <summary>The files of Cdn/Bundles/{name} as {"asset path": "text"}, or null for a blank bundle.</summary>
        static byte[] Bundle(string name)
        {
            string dir = Path.Combine(ServerFiles.Find("Cdn/Bundles"), name);
            if (!Directory.Exists(dir))
                return null;
            JObject assets = new JObject();
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                assets[file.Substring(dir.Length + 1).Replace('\\', '/')] = File.ReadAllText(file);
            return Encoding.UTF8.GetBytes(assets.ToString());
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    // /{abRev}/Android/{path}
                    string[] parts = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/').Split(new[] { '/' }, 3);
                    byte[] body = null;
                    if (parts.Length == 3 && parts[1] == "Android")
                    {
                        if (parts[2] == "versions.txt")
                            body = Encoding.UTF8.GetBytes(versions);
                        else if (parts[2].EndsWith(".bin") && JObject.Parse(versions)["dict"][parts[2].Substring(0, parts[2].Length - 4)] != null)
                            body = Bundle(parts[2].Substring(0, parts[2].Length - 4)) ?? Placeholder;
                    }
                    context.Response.StatusCode = body == null ? 404 : 200;
                    body = body ?? new byte[0];
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("cdn: " + e);
                    try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
                }
            }
        }
    }
}
