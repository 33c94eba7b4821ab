// Stand-in for UnityEngine.WWW, WWWForm, AssetBundle, AssetBundleRequest and Caching (Unity engine web requests and
// asset bundles). WWW fetches file:// URLs and http(s):// URLs for real (System.Net), GET or POST; coroutines can yield
// on it. A downloaded bundle holds the assets its body lists as a JSON object {"asset path": "text"} (text assets, and
// views as .prefab.json, see Resources.cs); any other bundle is a blank placeholder that holds nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly object m_Lock = new object();
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        float m_Progress;
        AssetBundle m_Bundle;
        HttpWebRequest m_Request;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                // file:///path, also with the extra slashes of "file:///" + an absolute path.
                string path = Uri.UnescapeDataString(url.Substring(5));
                while (path.StartsWith("//")) path = path.Substring(1);
                if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
                try { Finish(File.ReadAllBytes(path), null, null); }
                catch (Exception e) { Finish(null, "Couldn't open file " + path + ": " + e.Message, null); }
                return;
            }
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                Finish(null, "Invalid URL: " + url, null);
                return;
            }
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                Finish(null, "Unsupported URL scheme: " + uri.Scheme, null);
                return;
            }
            var send = new Dictionary<string, string>(headers ?? new Dictionary<string, string>());
            ThreadPool.QueueUserWorkItem(_ => Fetch(uri, postData, send));
        }

        void Fetch(Uri uri, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(uri);
                lock (m_Lock) m_Request = req;
                req.Method = postData != null ? "POST" : "GET";
                foreach (var h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = h.Value;
                    else if (string.Equals(h.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = h.Value;
                    else if (string.Equals(h.Key, "Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = h.Value;
                    else req.Headers[h.Key] = h.Value;
                }
                if (postData != null)
                {
                    if (req.ContentType == null) req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = postData.Length;
                    using (var s = req.GetRequestStream()) s.Write(postData, 0, postData.Length);
                }
                HttpWebResponse resp;
                string error = null;
                try { resp = (HttpWebResponse)req.GetResponse(); }
                catch (WebException we) when (we.Response is HttpWebResponse)
                {
                    resp = (HttpWebResponse)we.Response;
                }
                using (resp)
                {
                    int code = (int)resp.StatusCode;
                    if (code >= 400) error = code + " " + resp.StatusDescription;
                    var hd = new Dictionary<string, string>();
                    hd["STATUS"] = "HTTP/" + resp.ProtocolVersion + " " + code + " " + resp.StatusDescription;
                    foreach (string k in resp.Headers.AllKeys) hd[k.ToUpperInvariant()] = resp.Headers[k];
                    long total = resp.ContentLength;
                    var ms = new MemoryStream();
                    using (var s = resp.GetResponseStream())
                    {
                        var buf = new byte[16384];
                        int n;
                        while ((n = s.Read(buf, 0, buf.Length)) > 0)
                        {
                            ms.Write(buf, 0, n);
                            if (total > 0) m_Progress = Math.Min(0.99f, (float)ms.Length / total);
                        }
                    }
                    Finish(ms.ToArray(), error, hd);
                }
            }
            catch (Exception e)
            {
                Finish(null, e.Message, null);
            }
        }

        void Finish(byte[] bytes, string error, Dictionary<string, string> headers)
        {
            lock (m_Lock)
            {
                m_Bytes = bytes ?? new byte[0];
                m_Error = error;
                if (headers != null) m_Headers = headers;
                m_Progress = 1f;
                m_Request = null;
                m_Done = true;
            }
        }

        public string url { get; private set; }
        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Done ? 1f : m_Progress; } }
        public override bool keepWaiting { get { return !m_Done; } }

        void CheckDone()
        {
            if (!m_Done) throw new UnityException("WWW is not ready downloading yet");
        }
        public string error { get { lock (m_Lock) return m_Done ? m_Error : null; } }
        public byte[] bytes { get { CheckDone(); lock (m_Lock) return m_Bytes; } }
        public string text
        {
            get
            {
                CheckDone();
                lock (m_Lock)
                {
                    byte[] b = m_Bytes;
                    int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                    return Encoding.UTF8.GetString(b, skip, b.Length - skip);
                }
            }
        }
        public Dictionary<string, string> responseHeaders { get { lock (m_Lock) return m_Done ? m_Headers : new Dictionary<string, string>(); } }

        // The downloaded bundle (named after the URL's file) holds the assets its body lists, if any.
        public AssetBundle assetBundle
        {
            get
            {
                CheckDone();
                if (m_Error != null) return null;
                // Any finished download without an error gives a bundle here. A body that is not a
                // JSON object just yields an empty bundle, whereas Unity's assetBundle is null
                // when the data is not an asset bundle.
                if (m_Bundle == null) m_Bundle = new AssetBundle(Path.GetFileNameWithoutExtension(url.Split('?')[0]), m_Bytes);
                return m_Bundle;
            }
        }

        /// <summary>
        /// The version and crc arguments are ignored and nothing is cached, so every call downloads
        /// again. Unity keeps the bundle in its cache by version and reuses that copy on later
        /// calls.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url, null, null); }

        public void Dispose()
        {
            lock (m_Lock) { if (m_Request != null) { try { m_Request.Abort(); } catch { } } }
        }

        // Percent-encoding of form values: unreserved characters kept, space as '+', UTF-8 bytes as %xx.
        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return "";
            var sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.!~*'()".IndexOf(c) >= 0) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("x2"));
            }
            return sb.ToString();
        }
        public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '+') bytes.Add((byte)' ');
                else if (c == '%' && IsHex(s, i + 1)) { bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
                else bytes.AddRange(e.GetBytes(c.ToString()));
            }
            return e.GetString(bytes.ToArray());
        }
        static bool IsHex(string s, int i)
        {
            return i + 1 < s.Length && Uri.IsHexDigit(s[i]) && Uri.IsHexDigit(s[i + 1]);
        }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
        public byte[] data
        {
            get { return Encoding.ASCII.GetBytes(string.Join("&", m_Fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)).ToArray())); }
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object _asset;
        public Object asset { get { return _asset; } }
    }

    // Holds the assets a downloaded body lists ({"asset path": "text"}); a blank placeholder holds none.
    public class AssetBundle : Object
    {
        readonly Dictionary<string, string> m_Assets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal AssetBundle(string name, byte[] body = null)
        {
            this.name = name ?? "";
            if (body != null && body.Length > 0 && body[0] == '{')
                foreach (var p in Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(body))) m_Assets[p.Key] = (string)p.Value;
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return new AssetBundle(Path.GetFileNameWithoutExtension(path), File.ReadAllBytes(path));
        }
        public string[] GetAllAssetNames() { return m_Assets.Keys.ToArray(); }
        public T LoadAsset<T>(string name) where T : Object
        {
            var file = m_Assets.Keys.FirstOrDefault(k => string.Equals(Resources.StripExt(k), name, StringComparison.OrdinalIgnoreCase));
            return file == null ? null : Resources.FromText(file, m_Assets[file], typeof(T)) as T;
        }
        public T[] LoadAllAssets<T>() where T : Object { return m_Assets.Keys.Select(k => Resources.FromText(k, m_Assets[k], typeof(T)) as T).Where(a => a != null).ToArray(); }
        /// <summary>
        /// The asset is loaded synchronously and the request is already complete when it is
        /// returned, firing completed at once. Unity loads it in the background and isDone turns
        /// true on a later frame.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name) { var r = new AssetBundleRequest { _asset = LoadAsset<Object>(name) }; r.Complete(); return r; }
        /// <summary>
        /// The flag is ignored and only the bundle itself is destroyed. In Unity, passing true also
        /// destroys the objects already loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { DestroyImmediate(this); }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;
    }
}
