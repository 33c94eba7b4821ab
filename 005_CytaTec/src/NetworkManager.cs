/*
 * Runs every API call through one hidden, lazily created MonoBehaviour that survives scene loads.
 * API() sends non-deferred calls at once; deferred calls go one at a time, with _nowAPICall
 * marking the call in flight and _queue holding the rest under _threadLock. _API() adds the nonce
 * and an HMAC-SHA1 signature and sends the request with BestHTTP. A reply that arrives while login
 * resume is running or has failed is parked until ResumeConnection. _APIResponse shows a retry
 * popup for HTTP failures, replays the call after a User/ResetNonce for codes 6000, 6001 and 8001,
 * and otherwise stores the new nonce, calls the handler and starts the next queued call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.IO;
using MsgPack;
using MsgPack.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;

using BestHTTP;

public partial class NetworkManager : MonoBehaviour
{
    #region inherit
    private static NetworkManager _sharedInstance;

    /// <summary>
    /// The first access creates a GameObject hidden from the hierarchy and kept across scene loads.
    /// AddComponent runs Awake at once, so the login subscription exists before the first call
    /// returns.
    /// </summary>
    protected static NetworkManager sharedInstance
    {
        get
        {
            if (_sharedInstance == null)
            {
                GameObject go = new GameObject("_networkmanager");
                go.hideFlags = HideFlags.HideInHierarchy;
                DontDestroyOnLoad(go);
                _sharedInstance = go.AddComponent<NetworkManager>();
            }

            return _sharedInstance;
        }
    }
    #endregion

    /// <summary>
    /// Subscribes so that a completed login releases a parked reply and a failed one shows the
    /// retry popup; OnDestroy removes the handler from the static event.
    /// </summary>
    public void Awake()
    {
        EvriViaLoginManager.onLogin += _OnLogin;
    }

    public void OnDestroy()
    {
        EvriViaLoginManager.onLogin -= _OnLogin;
    }

    /// <summary>
    /// Only touches sharedInstance to force creation early, so the login, scene-load and pause
    /// callbacks are live before the first API call.
    /// </summary>
    public static void Init()
    {
        NetworkManager dummy = sharedInstance;
    }

    #region Network
    /// <summary>
    /// Last nonce received. _API copies it into each deferred request, and _APIResponse replaces it
    /// whenever a reply carries a non-empty one.
    /// </summary>
    private static string _nonce;
    public static string nonce
    {
        get { return _nonce; }
        private set
        {
            _nonce = value;
        }
    }

    public enum HTTPMethod
    {
        GET,
        POST
    }

    public enum ConnectionResult
    {
        None,
        Timeout,
        Success,
        Error,
        Cancel,
    }

    public class WWWRequest
    {
        public HTTPMethod method = HTTPMethod.GET;
        public string url = string.Empty;

        Dictionary<string, string> _headers = new Dictionary<string, string>();
        public Dictionary<string, string> headers
        {
            get { return _headers; }
            // Stores a copy, so later changes to the caller's dictionary do not reach the request;
            // null becomes an empty map.
            set
            {
                if (value == null)
                    _headers = new Dictionary<string, string>();
                else
                    _headers = new Dictionary<string, string>(value);
            }
        }
        Dictionary<string, string> _parameters = new Dictionary<string, string>();
        public Dictionary<string, string> parameters
        {
            get { return _parameters; }
            set
            {
                if (value == null)
                    _parameters = new Dictionary<string, string>();
                else
                    _parameters = new Dictionary<string, string>(value);
            }
        }

        /// <summary>
        /// The default of 10 seconds is not clamped, but any assigned value is: 2 becomes 5 and 60
        /// becomes 30.
        /// </summary>
        float _timeout = 10f;
        public float timeout
        {
            get { return _timeout; }
            set { _timeout = Mathf.Clamp(value, 5f, 30f); }
        }

        /// <summary>
        /// Renders headers as key["name"]="value" pairs separated by ", ", skipping null values.
        /// </summary>
        public string GetHTTPHeaderString()
        {
            StringBuilder builder = new StringBuilder();
            bool first = true;

            foreach (string key in _headers.Keys)
                if (_headers[key] != null)
                {
                    builder.AppendFormat("{0}[\"{1}\"]=\"{2}\"", first ? string.Empty : ", ", key, _headers[key]);
                    first = false;
                }

            return builder.ToString();
        }

        /// <summary>
        /// Joins non-null parameters as key=value with '&amp;' in dictionary order and escapes
        /// nothing, so {sNo:"7", type:"1"} gives "sNo=7&amp;type=1". The same text is hashed and
        /// appended to the URL, so callers must escape values themselves.
        /// </summary>
        public string GetHTTPParamsString()
        {
            StringBuilder builder = new StringBuilder();
            bool first = true;

            foreach (string key in _parameters.Keys)
                if (_parameters[key] != null)
                {
                    builder.AppendFormat("{0}{1}={2}", first ? string.Empty : "&", key, _parameters[key]);
                    first = false;
                }

            return builder.ToString();
        }
    }

    public class WWWResponse
    {
        public WWWResponse(ConnectionResult newRes, WWW newWWW)
        {
            result = newRes;
            www = newWWW;
            statusCode = _GetStatusCode(www);
        }

        public ConnectionResult result { get; private set; }
        public WWW www { get; private set; }
        public int statusCode { get; private set; }

        /// <summary>
        /// Reads the code between the first and second space of the STATUS line: "HTTP/1.1 404 Not
        /// Found" gives 404. A missing header, a null www or no second space gives 0.
        /// </summary>
        private int _GetStatusCode(WWW www)
        {
            int statusCodeTemp = 0;
            if (www != null && www.responseHeaders.ContainsKey("STATUS"))
            {
                string statusLine = www.responseHeaders["STATUS"];
                int idxStart = statusLine.IndexOf(' ', 0);
                if (idxStart != -1)
                {
                    int idxEnd = statusLine.IndexOf(' ', idxStart + 1);
                    if (idxEnd != -1)
                    {
                        for (int i = idxStart + 1; i < idxEnd; i++)
                        {
                            char ch = statusLine[i];
                            statusCodeTemp = statusCodeTemp * 10 + (ch - '0');
                        }
                    }
                }
            }
            return statusCodeTemp;
        }
    }

    public class APIRequest : WWWRequest
    {
        public APIRequest(string newAPI)
        {
            API = newAPI;
            url = String.Format("{0}://{1}:{2}/{3}", serverProtocol, serverDomain_GALDATRA, serverPort_GALDATRA, API);
            // Requests default to showing the indicator, being signed and being deferred;
            // noErrorHandling defaults to false.
            showsIndicator = true;
            signature = true;
            deferred = true;
        }

        public string API { get; private set; }
        public bool showsIndicator { get; set; }
        public bool signature { get; set; }
        public bool noErrorHandling { get; set; }
        public bool deferred { get; set; }
    }

    public class APIResponse
    {
        public APIResponse(ConnectionResult newRes, int newHTTPCode, string newData)
        {
            result = newRes;
            // data is never null, so GetData always has text to parse.
            data = newData ?? string.Empty;
            statusCode = newHTTPCode;
        }

        /// <summary>
        /// Shared by every response; GetData sets NullValueHandling.Ignore on each call, so JSON
        /// nulls leave field defaults in place.
        /// </summary>
        public static JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
        public ConnectionResult result { get; private set; }
        public string data { get; private set; }
        public int statusCode { get; private set; }

        /// <summary>
        /// Returns a fresh T unless the result is Success. Parse errors are caught and also leave a
        /// fresh T, and so does a JSON null. Only on Success are Code and message forced non-null,
        /// so a failed connection yields a T whose Code is null.
        /// </summary>
        public T GetData<T>() where T : APIResultData, new()
        {
            T val = new T();
            if (result == ConnectionResult.Success)
            {
                try
                {
                    jsonSettings.NullValueHandling = NullValueHandling.Ignore;
                    val = JsonConvert.DeserializeObject<T>(data, jsonSettings) ?? new T();
                }
                catch (Exception e)
                {
                }

                // Check null
                if (val.Code == null)
                    val.Code = string.Empty;
                if (val.message == null)
                    val.message = string.Empty;
            }

            return val; // return default value
        }
    }
    /// <summary>
    /// Base of every reply. Code is compared as text ("0", "6000" and so on), and a non-empty nonce
    /// updates _nonce.
    /// </summary>
    public class APIResultData
    {
        public string Code;
        public string message;
        public string nonce;
    }

    /// <summary>
    /// Keeps the request and handler together so a retry or nonce reset can send the same call
    /// again.
    /// </summary>
    private class _APICall
    {
        public _APICall(APIRequest newRequest, APIHandler newHandler)
        {
            apiRequest = newRequest;
            apiHander = newHandler;
        }

        public APIRequest apiRequest { get; private set; }
        public APIHandler apiHander { get; private set; }
    }

    /// <summary>
    /// Holds one raw reply while login resume is pending, until ResumeConnection processes it.
    /// </summary>
    private class _APICallResponse
    {
        public _APICall apiCall;
        public HTTPRequest httpReqeust;
        public HTTPResponse httpResponse;

        public _APICallResponse(HTTPRequest req, HTTPResponse res, _APICall api)
        {
            httpReqeust = req;
            httpResponse = res;
            apiCall = api;
        }
    }

    public delegate void APIHandler(APIRequest req, APIResponse res);
    public delegate void WWWHandler(WWWRequest req, WWWResponse res);
    #endregion
    
    #region Common
    static List<_DelayedLogInfo> _waitingLogList = new List<_DelayedLogInfo>();
    private struct _DelayedLogInfo
    {
        public int seq;
        public string message;
    }

    /// <summary>
    /// Read from EvriViaConfiguration at every use, so each new APIRequest sees the current
    /// settings.
    /// </summary>
    static string serverDomain_GALDATRA { get { return EvriViaConfiguration.domain; } }
    static int serverPort_GALDATRA { get { return EvriViaConfiguration.port; } }
    static string serverProtocol { get { return EvriViaConfiguration.protocol; } }
    /// <summary>
    /// Selects MessagePack or plain-text decoding in _APIResponse.
    /// </summary>
    static bool serverMsgPack { get { return EvriViaConfiguration.msgpack; } }

    static byte[] _signatureKey = null;
    /// <summary>
    /// Encoded from a fixed ASCII string on first use and cached as the HMAC key.
    /// </summary>
    static byte[] signatureKey
    {
        get
        {
            if (_signatureKey == null)
                _signatureKey = Encoding.ASCII.GetBytes("SIGNATURE_KEY_PLACEHOLDER");
            return _signatureKey;
        }
    }

    /// <summary>
    /// A non-null _nowAPICall means a deferred call is in flight, and the queue holds deferred
    /// calls in arrival order. Only one parked reply slot exists.
    /// </summary>
    private static Queue<_APICall> _queue = new Queue<_APICall>();
    private static object _threadLock = new object();
    private static _APICall _nowAPICall = null;
    private static _APICallResponse _waitingAPICallResponse = null;

    /// <summary>
    /// With A deferred and in flight, a deferred B is queued while a non-deferred C is sent at
    /// once. A null request throws before any state changes.
    /// </summary>
    private static void API(APIRequest apiRequest, APIHandler apiHandler)
    {
        if (apiRequest == null)
            throw new ArgumentNullException("API request is null.");

        lock (_threadLock)
        {
            _APICall api = new _APICall(apiRequest, apiHandler);

            if (!apiRequest.deferred || (_queue.Count == 0 && _nowAPICall == null))
            {
                _API(api);
            }
            else
            {
                _queue.Enqueue(api);
            }
        }
    }

    private static void _API(_APICall api)
    {
        if (api == null)
            throw new ArgumentNullException("API call is null.");

        APIRequest req = api.apiRequest;
        APIHandler handler = api.apiHander;

        // Only deferred calls claim the in-flight slot; non-deferred ones never block the queue.
        if (req.deferred)
            _nowAPICall = api;

        Uri url = null;

        // The nonce is added before signing so that it is covered by the hash.
        if (req.deferred && !string.IsNullOrEmpty(_nonce))
            req.parameters["nonce"] = _nonce;

        if (req.signature)
        {
            var hasher = new HMACSHA1(signatureKey);
            // The old signature is removed first, so a replayed request does not hash its own
            // earlier signature.
            req.parameters.Remove("signature");
            byte[] data = Encoding.UTF8.GetBytes(req.GetHTTPParamsString());
            byte[] hashmessage = hasher.ComputeHash(data);

            StringBuilder hashText = new StringBuilder();
            for (int i = 0; i < hashmessage.Length; i++)
                hashText.AppendFormat("{0:x2}", hashmessage[i]);

            req.parameters["signature"] = hashText.ToString();
        }

        BestHTTP.HTTPMethods httpMethod = BestHTTP.HTTPMethods.Get;

        if (req.method == HTTPMethod.GET)
        {
            // For GET, the signed parameter text is appended to the URL as-is.
            url = new Uri(string.Format("{0}?{1}", req.url, req.GetHTTPParamsString()));
            httpMethod = BestHTTP.HTTPMethods.Get;
        }
        else if (req.method == HTTPMethod.POST)
        {
            url = new Uri(req.url);
            httpMethod = BestHTTP.HTTPMethods.Post;
        }

        if (req.showsIndicator)
            EvriViaUIManager.Inst.ShowLoadingIndicator();

        // Replies to deferred calls that arrive during a login resume, or after a failed one, are
        // parked instead of processed; the indicator stays up until ResumeConnection hides it.
        HTTPRequest www = new HTTPRequest(url, httpMethod, (HTTPRequest req2, HTTPResponse res2) =>
        {
            if (!req.deferred || (!EvriViaLoginManager.isResuming && !EvriViaLoginManager.resumeFailed))
            {
                if (req.showsIndicator)
                    EvriViaUIManager.Inst.HideLoadingIndicator();
                _APIResponse(req2, res2, api);
            }
            else
            {
                _waitingAPICallResponse = new _APICallResponse(req2, res2, api);
            }
        });

        foreach (var httpHeader in req.headers)
        {
            string key = httpHeader.Key;
            string value = httpHeader.Value;
            // Headers with null or empty values are not sent.
            if (!string.IsNullOrEmpty(value))
                www.AddHeader(key, value);
        }

        if (httpMethod == BestHTTP.HTTPMethods.Post)
        {
            foreach (var httpParam in req.parameters)
            {
                string key = httpParam.Key;
                string value = httpParam.Value;
                // For POST, empty keys or values are skipped, although the signature text still
                // includes empty values.
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    www.AddField(key, value);
            }
        }

        www.ConnectTimeout = TimeSpan.FromSeconds(req.timeout);
        www.Timeout = TimeSpan.FromSeconds(req.timeout);

        www.Send();

        if (Global.useDebugLog)
            Debug.Log(string.Format("$$$ Request Send...({0})", req.API));
    }

    /// <summary>
    /// On a missing response or a non-2xx status (503 / 100 = 5), unless noErrorHandling is set, a
    /// Retry/Quit popup appears and the handler is not called. Retry frees the slot and resends,
    /// which reapplies the nonce and signature.
    /// </summary>
    private static void _APIResponse(HTTPRequest httpRequest, HTTPResponse httpResponse, _APICall apiCall)
    {
        if (!apiCall.apiRequest.noErrorHandling)
        {
            if (httpRequest.Response == null || httpRequest.Response.StatusCode / 100 != 2)
            {
                EvriViaUIPopup.Info i = EvriViaUIPopup.Info.TwoButtonDefault;
                i.cancelTitle = LocalizationManager.GT_Etc("Quit");
                i.message = LocalizationManager.GT_Etc("net_200");
                i.okTitle = LocalizationManager.GT_Etc("Retry");
                i.okHandler = i.cancelHandler = r =>
                {
                    if (r.result)
                    {    // retry
                        if (apiCall.apiRequest.deferred)
                            _nowAPICall = null;
                        _API(apiCall);
                    }
                    else
                    {    // quit
                        if (Global.useDebugLog)
                            UnityEngine.Debug.Log("Application.Quit() Good bye~");
                        Application.Quit();
                    }
                };

                if (apiCall.apiRequest.showsIndicator)
                    EvriViaUIManager.Inst.HideLoadingIndicator();

                EvriViaUIManager.Inst.ShowPopup(i);

                return;
            }
        }

        var req = apiCall.apiRequest;
        var handler = apiCall.apiHander;

        ConnectionResult result = ConnectionResult.None;
        // Starts as an empty JSON object, so parsing never sees a null.
        string data = "{}";
        string message = (httpResponse != null)? httpResponse.Message : null;
        int httpCode = (httpResponse != null) ? httpResponse.StatusCode : 0;
        if (serverMsgPack)
        {
            // A null response throws inside the try and becomes Error. Otherwise the unpacked
            // object's string form goes to the JSON reader in GetData.
            try
            {
                MemoryStream ms = new MemoryStream(httpResponse.Data);
                MessagePackObject obj = MessagePackSerializer.UnpackMessagePackObject(ms);
                ms.Close();

                data = obj.ToString();
                result = ConnectionResult.Success;
            }
            catch (Exception e)
            {
                if (Global.useDebugLog)
                    Debug.LogException(e);
                result = ConnectionResult.Error;
            }
        }
        else
        {
            if (httpResponse != null && httpResponse.DataAsText != null)
            {
                result = ConnectionResult.Success;
                data = httpResponse.DataAsText;
            }
            else
                result = ConnectionResult.Error;
        }

        APIResponse res = new APIResponse(result, httpCode, data);

        // The base type is enough to read Code and nonce before the caller's own type is parsed.
        var apiResult = res.GetData<APIResultData>();

        // For codes 6000, 6001 and 8001 the handler is skipped and the call is replayed after a
        // nonce reset; an 8001 from User/ResetNonce itself goes to its handler so the reset does
        // not loop.
        if ("6000".Equals(apiResult.Code))
        {
            if (Global.useDebugLog)
                Debug.Log(string.Format("$$$ Signature mismatch detected...({0})", req.API));
            _ResetNonce(apiCall);
            return;
        }

        if ("6001".Equals(apiResult.Code))
        {
            if (Global.useDebugLog)
                Debug.Log(string.Format("$$$ Nonce mismatch detected...({0})", req.API));
            _ResetNonce(apiCall);
            return;
        }

        if ("8001".Equals(apiResult.Code) && req.API.Equals("User/ResetNonce") == false)
        {
            if (Global.useDebugLog)
                Debug.Log(string.Format("$$$ RENRELIA authentication error detected...({0})", req.API));
            _ResetNonce(apiCall);
            return;
        }

        if (!string.IsNullOrEmpty(apiResult.nonce))
            _nonce = apiResult.nonce;

        if (Global.useDebugLog)
        {
            switch (result)
            {
                case ConnectionResult.Success: Debug.Log(string.Format("$$$ Response Receive...({0})", req.API)); break;
                case ConnectionResult.Error:
                    Debug.Log(string.Format("$$$ Response Error...({0})", req.API));
                    break;
                case ConnectionResult.Timeout: Debug.Log(string.Format("$$$ Request Timeout...({0})", req.API)); break;
            }
        }

        if (handler != null)
            handler(req, res);

        if (onAPIResponse != null)
            onAPIResponse(req.API, res.statusCode);

        // User/ResetNonce is excluded because its own handler in _ResetNonceDelayed decides who
        // holds the slot next.
        if (req.deferred && !req.API.Equals("User/ResetNonce"))
        {
            lock (_threadLock)
            {
                _nowAPICall = null;
                if (_queue.Count > 0)
                {
                    _APICall nextCall = _queue.Dequeue();
                    _API(nextCall);
                }
            }
        }
    }

    /// <summary>
    /// Raised after every handled reply with the API path and the HTTP status.
    /// </summary>
    public static event Action<string, int> onAPIResponse;
    
    /// <summary>
    /// sharedInstance creates the object when needed, so a coroutine host is available.
    /// </summary>
    private static void _ResetNonce(_APICall apiCall)
    {
        NetworkManager instance = NetworkManager.sharedInstance;
        if (instance != null)
            instance.StartCoroutine(instance._ResetNonceDelayed(apiCall));
    }

    IEnumerator _ResetNonceDelayed(_APICall apiCall)
    {
        // Waits frame by frame until login is done and an sNo exists, because the reset request
        // needs sNo and the ticket.
        while (EvriViaLoginManager.isLoggingIn)
            yield return 0;
        while (string.IsNullOrEmpty(EvriViaLoginManager.sNo))
            yield return 0;

        // The reset request below is deferred too, so _API hands the slot to it.
        if (apiCall.apiRequest.deferred)
            _nowAPICall = null;

        APIRequest resetNonceReq = new APIRequest("User/ResetNonce");
        resetNonceReq.parameters["sNo"] = EvriViaLoginManager.sNo;
        resetNonceReq.parameters["authTicket"] = WWW.EscapeURL(EvriViaLoginManager.authTicket);
        resetNonceReq.parameters["deviceUuid"] = WWW.EscapeURL(DataManager.instance.deviceUuid);

        _APICall resetNonceCall = new _APICall(resetNonceReq, (rnReq, rnRes) =>
        {
            // When the original call was not deferred, the reset call itself holds the slot, so it
            // is freed and the next queued call starts; a deferred original takes the slot back
            // through _API(apiCall).
            if (!apiCall.apiRequest.deferred)
            {
                lock (_threadLock)
                {
                    if (_nowAPICall != null && _nowAPICall.apiRequest == rnReq)
                    {
                        _nowAPICall = null;
                        if (_queue.Count > 0)
                            _API(_queue.Dequeue());
                    }
                }
            }
            ResetNonceResult rnr = rnRes.GetData<ResetNonceResult>();
            // Code 0 replays the original call; 1244 and 8002 offer only Quit; 8001 retries the
            // reset; any other code shows an error and releases the queue.
            if ("0".Equals(rnr.Code))
            {
                _API(apiCall);
            }
            else if ("1244".Equals(rnr.Code))
            {
                APIError(rnr.Code, string.Empty, () => Application.Quit(), LocalizationManager.GT_Etc("Quit"));
            }
            else if ("8001".Equals(rnr.Code))
            {
                APIError(rnr.Code, string.Empty, () => _ResetNonce(apiCall), LocalizationManager.GT_Etc("Retry"));
            }
            else if ("8002".Equals(rnr.Code))
            {
                APIError(rnr.Code, string.Empty, () => Application.Quit(), LocalizationManager.GT_Etc("Quit"));
            }
            else
            {
                APIError(rnr.Code);

                if (apiCall.apiRequest.deferred)
                {
                    lock (_threadLock)
                    {
                        _nowAPICall = null;
                        if (_queue.Count > 0)
                        {
                            _APICall nextCall = _queue.Dequeue();
                            _API(nextCall);
                        }
                    }
                }
            }
        });

        _API(resetNonceCall);
    }

    /// <summary>
    /// Looks up "error_code_&lt;code&gt;" first. If that is missing it uses the net_9999 text with
    /// the code appended, so "1201" without an entry shows "&lt;text&gt; (CODE:1201)".
    /// </summary>
    public static void APIError(string errorCode = "", string context = "", Action handler = null, string okTitle = null)
    {
        if (string.IsNullOrEmpty(context))
        {
            context = LocalizationManager.GT_Etc(string.Format("error_code_{0}", errorCode), true); // ex) error_code_1201
            if (string.IsNullOrEmpty(context))
            {
                context = LocalizationManager.GT_Etc("net_9999");
                if (!string.IsNullOrEmpty(errorCode))
                    context = string.Format("{0} (CODE:{1})", context, errorCode);
            }
        }

        // Codes 6000 and 6001 get a retry button routed to _RequestNewNonce instead of the
        // caller's handler.
        if (!string.IsNullOrEmpty(errorCode) && (errorCode.Equals("6000") || errorCode.Equals("6001")))
        {
            EvriViaUIPopup.Info i = EvriViaUIPopup.Info.OneButtonDefault;
            i.message = context;
            i.okTitle = LocalizationManager.GT_Etc("retry");
            i.okHandler = i.cancelHandler = delegate(EvriViaUIPopup.Result res)
            {
                _RequestNewNonce(errorCode, context, handler, okTitle);
            };
            EvriViaUIManager.Inst.ShowPopup(i);
        }
        else
        {
            EvriViaUIPopup.Info i = EvriViaUIPopup.Info.OneButtonDefault;
            i.message = context;
            i.okTitle = okTitle;
            i.okHandler = i.cancelHandler = delegate(EvriViaUIPopup.Result res)
            {
                if (handler != null)
                    handler();
            };
            EvriViaUIManager.Inst.ShowPopup(i);
        }
    }

    /// <summary>
    /// Does nothing when no reply is parked; otherwise clears the slot, hides the indicator and
    /// processes the reply as if it had just arrived.
    /// </summary>
    public static void ResumeConnection()
    {
        if (_waitingAPICallResponse != null)
        {
            HTTPRequest req = _waitingAPICallResponse.httpReqeust;
            HTTPResponse res = _waitingAPICallResponse.httpResponse;
            _APICall apiCall = _waitingAPICallResponse.apiCall;
            _waitingAPICallResponse = null;

            if (apiCall.apiRequest.showsIndicator)
                EvriViaUIManager.Inst.HideLoadingIndicator();

            _APIResponse(req, res, apiCall);

            _waitingAPICallResponse = null;
        }
    }

    private static void _RequestNewNonce(string errorCode = "", string context = "", Action handler = null, string okTitle = null)
    {
    }
    #endregion

    #region Popup Process
    static EvriViaUIPopup _backTitlePopup;

    /// <summary>
    /// After a scene load, the retry popup is shown again if the last resume failed and no new one
    /// is running.
    /// </summary>
    void OnLevelWasLoaded(int lvl)
    {
        if (!EvriViaLoginManager.isResuming && EvriViaLoginManager.resumeFailed)
            _ResumeRetryPopup();
    }

    /// <summary>
    /// Login success releases a parked reply; failure asks the user to retry.
    /// </summary>
    static void _OnLogin(bool success, string errorCode, string errorMsg)
    {
        if (success)
            ResumeConnection();
        else
            _ResumeRetryPopup();
    }

    /// <summary>
    /// Offers a second "back to title" button only when the user has an sNo, has finished the
    /// tutorial and the login UI is not showing.
    /// </summary>
    static void _ResumeRetryPopup()
    {
        EvriViaUIPopup.Info i = EvriViaUIPopup.Info.OneButtonDefault;
        i.message = LocalizationManager.GT_Etc("error_code_8001");
        i.ignoresEscape = true;
        i.okTitle = LocalizationManager.GT_Etc("retry");
        bool titleBtn = !string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo) && DataManager.instance.UdUserInfo.IsCompletedTutorial() && !EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.Login);
        if (titleBtn)
        {
            i.buttonType = EvriViaUIPopup.ButtonType.Two;
            i.cancelTitle = LocalizationManager.GT_Etc("login_back_title");
        }
        i.okHandler = i.cancelHandler = delegate(EvriViaUIPopup.Result popupRes)
        {
            // With a single button, any press retries the resume.
            if (!titleBtn || popupRes.result)
            {
                EvriViaLoginManager.RENRELIAResume();     //retry
            }
            else
            {
                _BackTitlePopup();
            }
        };
        EvriViaUIAccountErrorPopup pop = (EvriViaUIAccountErrorPopup)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Popup_AccountError, true);
        pop.info = i;
        
    }
    
    /// <summary>
    /// Confirming cleans up chat, resets the login flags, logs out and loads the Main scene;
    /// cancelling returns to the retry popup.
    /// </summary>
    static void _BackTitlePopup()
    {
        if (_backTitlePopup != null) return;
        EvriViaUIPopup.Info i = EvriViaUIPopup.Info.TwoButtonDefault;
        i.message = LocalizationManager.GT_Etc("login_back_title_confirm");
        i.ignoresEscape = true;
        i.okHandler = i.cancelHandler = delegate(EvriViaUIPopup.Result popupRes)
        {
            _backTitlePopup = null;

            if (popupRes.result)
            {
                EvriViaUIManager.Inst.ShowLoadingIndicator();

                EvriViaChatManager.Cleanup(true);

                Global.LoginCheck = false;
                Global.RisemaraCheck = false;

                EvriViaLoginManager.RENRELIALogout(false, delegate
                {
                    EvriViaUIManager.Inst.HideLoadingIndicator();

                    SceneManager.NextScene("Main", "Main", null, null, GameMode.Quest);
                });
                
            }
            else
            {
                _ResumeRetryPopup();
            }
        };
        EvriViaUIManager.Inst.ShowPopup(i);
    }
    #endregion

    #region Resume Network
    /// <summary>
    /// On pause, an open back-title popup is closed and replaced by the retry popup.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (_backTitlePopup != null)
            {
                _backTitlePopup.Hide();
                _backTitlePopup = null;
                _ResumeRetryPopup();
            }
        }
    }
    #endregion
}
