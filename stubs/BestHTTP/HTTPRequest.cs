// Stand-in for Best HTTP (the HTTP client asset), the half the repo lacks (its enums and delegates are in
// 005_CytaTec/src/BestHTTP/BestHTTPTypes.cs): HTTPRequest, HTTPResponse, HTTPRequestStates, Credentials,
// ConnectionBase. Requests run over System.Net on a worker thread; the finished callback (once, or once per
// batch of fragments when streaming) and the progress callback are delivered on the main thread, in the
// engine's frame loop, like the asset does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using BestHTTP.Authentication;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut,
    }

    /// <summary>Named by the connection-recycled delegate in BestHTTPTypes.cs; requests here each use their own connection.</summary>
    public class ConnectionBase
    {
    }

    public class HTTPRequest
    {
        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        volatile bool _abortRequested;
        HttpWebRequest _web;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            ConnectTimeout = TimeSpan.FromSeconds(20);
            Timeout = TimeSpan.FromSeconds(60);
            StreamFragmentSize = 4 * 1024;
            State = HTTPRequestStates.Initial;
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public OnDownloadProgressDelegate OnProgress { get; set; }
        public TimeSpan ConnectTimeout { get; set; }
        /// <summary>The whole request, from sending to the last byte.</summary>
        public TimeSpan Timeout { get; set; }
        public Credentials Credentials { get; set; }
        public bool UseStreaming { get; set; }
        public int StreamFragmentSize { get; set; }
        public HTTPRequestStates State { get; internal set; }
        public HTTPResponse Response { get; internal set; }
        public Exception Exception { get; internal set; }

        public void AddHeader(string name, string value) { _headers.Add(new KeyValuePair<string, string>(name, value)); }

        /// <summary>A form field, sent url-encoded in the body.</summary>
        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

        public HTTPRequest Send()
        {
            HTTPUpdateDelegator.CheckInstance();
            State = HTTPRequestStates.Queued;
            // Each Send here starts its own thread and connection. Best HTTP instead queues
            // requests through HTTPManager, which limits connections per server and reuses them.
            new Thread(run) { IsBackground = true, Name = "HTTPRequest " + Uri }.Start();
            return this;
        }

        /// <summary>Stops the request; the callback then comes once more with State Aborted and no response.</summary>
        public void Abort()
        {
            if (State >= HTTPRequestStates.Finished) return;
            _abortRequested = true;
            State = HTTPRequestStates.Aborted;
            var web = _web;
            if (web != null) web.Abort();
        }

        // ---- worker thread

        void run()
        {
            bool timedOut = false;
            Timer timer = null;
            try
            {
                if (_abortRequested) throw new WebException("aborted", WebExceptionStatus.RequestCanceled);
                HTTPUpdateDelegator.Post(() => { if (State == HTTPRequestStates.Queued) State = HTTPRequestStates.Processing; });
                var web = (HttpWebRequest)WebRequest.Create(Uri);
                _web = web;
                web.Method = MethodType.ToString().ToUpperInvariant();
                // HttpWebRequest.Timeout bounds the whole wait for the response headers, not only
                // the connect that Best HTTP's ConnectTimeout covers. A server that takes over 20
                // seconds to answer therefore ends as ConnectionTimedOut in this stub rather than
                // TimedOut.
                web.Timeout = (int)ConnectTimeout.TotalMilliseconds;
                web.ReadWriteTimeout = (int)Timeout.TotalMilliseconds;
                foreach (var header in _headers) setHeader(web, header.Key, header.Value);
                if (Credentials != null)
                {
                    if (Credentials.Type == AuthenticationTypes.Basic)
                        web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials.UserName + ":" + Credentials.Password));
                    else
                        web.Credentials = new NetworkCredential(Credentials.UserName, Credentials.Password);
                }
                timer = new Timer(_ => { timedOut = true; web.Abort(); }, null, (long)Timeout.TotalMilliseconds, System.Threading.Timeout.Infinite);
                if (_fields.Count > 0)
                {
                    var form = new StringBuilder();
                    foreach (var field in _fields)
                    {
                        if (form.Length > 0) form.Append('&');
                        form.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value ?? ""));
                    }
                    var body = Encoding.UTF8.GetBytes(form.ToString());
                    web.ContentType = "application/x-www-form-urlencoded";
                    web.ContentLength = body.Length;
                    using (var requestStream = web.GetRequestStream()) requestStream.Write(body, 0, body.Length);
                }
                HttpWebResponse webResponse;
                try { webResponse = (HttpWebResponse)web.GetResponse(); }
                catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError && e.Response != null) { webResponse = (HttpWebResponse)e.Response; }
                using (webResponse)
                    read(webResponse);
            }
            catch (Exception e)
            {
                var state = _abortRequested ? HTTPRequestStates.Aborted
                    : timedOut ? HTTPRequestStates.TimedOut
                    : e is WebException && ((WebException)e).Status == WebExceptionStatus.Timeout ? HTTPRequestStates.ConnectionTimedOut
                    : HTTPRequestStates.Error;
                HTTPUpdateDelegator.Post(() =>
                {
                    State = state;
                    Exception = e;
                    Response = null;
                    if (Callback != null) Callback(this, null);
                });
            }
            finally
            {
                if (timer != null) timer.Dispose();
            }
        }

        static void setHeader(HttpWebRequest web, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type": web.ContentType = value; break;
                case "user-agent": web.UserAgent = value; break;
                case "accept": web.Accept = value; break;
                case "referer": web.Referer = value; break;
                default: web.Headers.Add(name, value); break;
            }
        }

        void read(HttpWebResponse webResponse)
        {
            var response = new HTTPResponse((int)webResponse.StatusCode, webResponse.StatusDescription);
            int length = (int)Math.Min(webResponse.ContentLength, int.MaxValue);
            var all = new MemoryStream();
            var fragment = new MemoryStream();
            var fragments = new List<byte[]>();
            var buffer = new byte[16 * 1024];
            int downloaded = 0;
            using (var stream = webResponse.GetResponseStream())
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (_abortRequested) throw new WebException("aborted", WebExceptionStatus.RequestCanceled);
                    downloaded += count;
                    int progress = downloaded;
                    HTTPUpdateDelegator.Post(() => { if (OnProgress != null && State < HTTPRequestStates.Finished) OnProgress(this, progress, length); });
                    if (!UseStreaming) { all.Write(buffer, 0, count); continue; }
                    for (int offset = 0; offset < count;)
                    {
                        int take = Math.Min(count - offset, Math.Max(1, StreamFragmentSize) - (int)fragment.Length);
                        fragment.Write(buffer, offset, take);
                        offset += take;
                        if (fragment.Length >= StreamFragmentSize)
                        {
                            fragments.Add(fragment.ToArray());
                            fragment.SetLength(0);
                        }
                    }
                    if (fragments.Count > 0)
                    {
                        var batch = fragments.ToArray();
                        fragments.Clear();
                        deliver(response, batch, false);
                    }
                }
            }
            if (UseStreaming)
            {
                if (fragment.Length > 0) fragments.Add(fragment.ToArray());
                deliver(response, fragments.ToArray(), true);
            }
            else
            {
                response.Data = all.ToArray();
                deliver(response, null, true);
            }
        }

        void deliver(HTTPResponse response, byte[][] fragments, bool last)
        {
            HTTPUpdateDelegator.Post(() =>
            {
                if (State == HTTPRequestStates.Aborted) return;
                if (last) State = HTTPRequestStates.Finished;
                Response = response;
                response.SetFragments(fragments, last);
                if (Callback != null) Callback(this, response);
            });
        }
    }

    /// <summary>Runs the requests' callbacks on the main thread (created by the first Send).</summary>
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        static HTTPUpdateDelegator _instance;
        static readonly List<Action> _events = new List<Action>();

        internal static void CheckInstance()
        {
            if (_instance != null) return;
            var go = new GameObject("HTTP Update Delegator");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<HTTPUpdateDelegator>();
        }

        internal static void Post(Action action)
        {
            lock (_events) _events.Add(action);
        }

        void Update()
        {
            Action[] events;
            lock (_events)
            {
                events = _events.ToArray();
                _events.Clear();
            }
            foreach (var action in events)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
