/*
 * Signs a player in or out by starting coroutines on the OrangeObject instance. Each coroutine
 * sends a request and waits a frame at a time until it is done or until RequestTimeout seconds
 * have passed. The callback is stored in CallbackHandler, and its handle is used as the request's
 * transaction id and as the TransactionId of the login reports. Every sign-in attempt ends in
 * OnLogin, directly or through OnRequestLogin. OnLogin updates the static OrangeGameInfo and
 * PlayerInfo state, sends the login report, starts the heartbeat on success, and then calls the
 * callback. The loginState field allows only one sign-in at a time.
 */
using CaldaNix.Internal.Network;
using CaldaNix.Internal.Protocol;
using Talvovik;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CaldaNix.Internal
{
    /// <summary>
    /// Shared base of the public Auth component. Its entry points return at once, and the result
    /// reaches the caller later through the stored callback.
    /// </summary>
    public class AuthImpl
    {
        /// <summary>
        /// Only STATE_WAIT is checked. INITIATE and COMPLETED both let a new sign-in start.
        /// </summary>
        private enum ProcessStatus
        {
            STATE_INITIATE,
            STATE_WAIT,
            STATE_COMPLETED
        }
        /// <summary>
        /// Set to STATE_WAIT when a sign-in starts and set back only in OnLogin. Every path that
        /// sets STATE_WAIT must end in OnLogin, or later sign-ins are all rejected with code 7.
        /// </summary>
        private ProcessStatus loginState = ProcessStatus.STATE_INITIATE;

        /// <summary>
        /// Guest sign-in. A non-empty uuid replaces OrangeGameInfo.ClientUuid before the request is
        /// built, so the request carries it. With null or empty, the stored ClientUuid is sent.
        /// IsToastGame picks which guest request is sent.
        /// </summary>
        protected internal void RenreliaGuestLogin(System.Object callback, String uuid = null)
        {
            // The callback is stored before the state check, so a rejected call is still answered
            // through the same handle mechanism.
            long handle = CallbackHandler.AddCallback(callback);
            // Only one sign-in may be in flight. A second call while waiting gets code 7 through
            // its callback, and the waiting state of the first request is left untouched.
            if (loginState == ProcessStatus.STATE_WAIT)
            {
                this.RejectLogin(handle, new OrangeResult(7, null, 0));
                return;
            }
            loginState = ProcessStatus.STATE_WAIT;
            if (!String.IsNullOrEmpty(uuid))
            {
                OrangeGameInfo.ClientUuid = uuid;
            }
            OrangeGameInfo.LoginType = LoginType.GUEST;
            // Clearing IsLoggedIn makes a heartbeat loop from an earlier session stop at its next
            // per-frame check.
            OrangeGameInfo.IsLoggedIn = false;
            BeginLogin(handle);
            if (OrangeGameInfo.IsToastGame)
            {
                OrangeObject.GetInstance().StartCoroutine(RequestToastGuestLogin(handle));
            }
            else
            {
                OrangeObject.GetInstance().StartCoroutine(RequestNeoGuestLogin(handle));
            }
        }

        /// <summary>
        /// Sign-in with an access token taken from the "accessToken" entry of datas. FACEBOOK and
        /// HANGAME choose a domain and app credentials from LaunchingInfo. Any other type leaves
        /// all three null. On the standalone platform, HANGAME sends the token straight to
        /// RequestToastLogin. Every other case first swaps the token in AuthenticateToToast, which
        /// then chains to RequestToastLogin.
        /// </summary>
        protected internal void RenreliaLogin(LoginType loginType, IDictionary<String, String> datas, System.Object callback)
        {
            long handle = CallbackHandler.AddCallback(callback);
            if (loginState == ProcessStatus.STATE_WAIT)
            {
                this.RejectLogin(handle, new OrangeResult(7, null, 0));
                return;
            }
            loginState = ProcessStatus.STATE_WAIT;
            OrangeGameInfo.LoginType = loginType;
            OrangeGameInfo.IsLoggedIn = false;
            String domain = null;
            String appId = null;
            String appSecret = null;
            String token = null;
            // A missing token, or a missing "gameInfoString" on the standalone portal path, fails
            // with code 3 before any LOGIN_START report.
            if (!datas.TryGetValue("accessToken", out token))
            {
                OnLogin(handle, new OrangeResult(3, null, 0));
                return;
            }
            switch (loginType)
            {
                case LoginType.FACEBOOK:
                    {
                        domain = "facebook";
                        appId = LaunchingInfo.FBAppId;
                        appSecret = LaunchingInfo.FBAppSecret;
                        break;
                    }
                case LoginType.HANGAME:
                    {
                        domain = "hangame";
                        appId = LaunchingInfo.HGAppId;
                        appSecret = LaunchingInfo.HGAppSecret;
                        if (OrangeGameInfo.Platform == Platform.Standalone)
                        {
                            String gameInfoString;
                            if (!datas.TryGetValue("gameInfoString", out gameInfoString))
                            {
                                OnLogin(handle, new OrangeResult(3, null, 0));
                                return;
                            }
                            // The report is sent before GameInfoString is stored. GameInfoString
                            // stays set until a failed sign-in or a successful logout clears it.
                            BeginLogin(handle);
                            OrangeGameInfo.GameInfoString = gameInfoString;
                            OrangeObject.GetInstance().StartCoroutine(RequestToastLogin(handle, token));
                            return;
                        }
                        break;
                    }
            }
            // Reached only when the standalone HANGAME branch did not return.
            BeginLogin(handle);
            OrangeObject.GetInstance().StartCoroutine(AuthenticateToToast(handle, domain, LaunchingInfo.ClientId, appId, appSecret, token));
        }

        /// <summary>
        /// Logout does not check or change loginState, and it always sends the RequestToastLogout
        /// form. Its result goes to OnLogout, not OnLogin.
        /// </summary>
        protected internal void RenreliaLogout(System.Object callback)
        {
            long handle = CallbackHandler.AddCallback(callback);
            OrangeObject.GetInstance().StartCoroutine(RequestToastLogout(handle));
        }

        /// <summary>
        /// The answer is checked against the request header, so the server must echo the handle as
        /// the transaction id. If the wait ends before IsDone, the result is code 1 and the bytes
        /// are not parsed.
        /// </summary>
        private IEnumerator RequestNeoGuestLogin(long handle)
        {
            AuthMessage msg = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] reqBytes = msg.MakeReqNeoGuestLogin(OrangeGameInfo.ServiceDomain, LaunchingInfo.ClientId, OrangeGameInfo.ClientUuid);

            // The profiling section covers only the network wait, not the building or parsing of
            // messages.
            InternalReport.Instance.profiling.BeginSection("Login");
            OrangeLink www = new OrangeLink(reqBytes, false, false);
            float waitTime = 0.0f;
            while (!www.IsDone && waitTime < OrangeGameInfo.RequestTimeout)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }
            InternalReport.Instance.profiling.EndSection("Login");

            // These stay at 0 or null unless the answer check succeeds. OnRequestLogin copies them
            // only on success.
            long memberNo = 0;
            String nickname = null;
            String photoUrl = null;
            String thumbnailUrl = null;
            String token = null;

            OrangeResult result;
            if (!www.IsDone)
            {
                result = new OrangeResult(1, null, 0);
            }
            else
            {
                result = msg.CheckAnsNeoGuestLogin(www.Bytes, ref memberNo, ref nickname, ref photoUrl, ref thumbnailUrl, ref token);
            }
            this.OnRequestLogin(handle, memberNo, nickname, photoUrl, thumbnailUrl, token, result);
        }

        /// <summary>
        /// Same wait pattern as the guest request. The request carries the LaunchingInfo FB app
        /// credentials and the social profile already held in PlayerInfo.Instance.
        /// </summary>
        private IEnumerator RequestNeoLogin(long handle, String accessToken)
        {
            AuthMessage msg = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] reqBytes = msg.MakeReqNeoLogin(LaunchingInfo.FBAppId, LaunchingInfo.FBAppSecret, accessToken, OrangeGameInfo.ServiceDomain, LaunchingInfo.ClientId, OrangeGameInfo.OAuthProvider,
                                                    PlayerInfo.Instance.SocialUserId, PlayerInfo.Instance.SocialName, PlayerInfo.Instance.SocialPhotoURL);
            OrangeLink www = new OrangeLink(reqBytes, false, false);
            float waitTime = 0.0f;
            while (!www.IsDone && waitTime < OrangeGameInfo.RequestTimeout)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }
            
            long memberNo = 0;
            String nickname = null;
            String photoUrl = null;
            String thumbnailUrl = null;
            String token = null;

            OrangeResult result;
            if (!www.IsDone)
            {
                result = new OrangeResult(1, null, 0);
            }
            else
            {
                result = msg.CheckAnsNeoLogin(www.Bytes, ref memberNo, ref nickname, ref photoUrl, ref thumbnailUrl, ref token);
            }
            this.OnRequestLogin(handle, memberNo, nickname, photoUrl, thumbnailUrl, token, result);
        }

        private IEnumerator RequestNeoLogout(long handle)
        {
            AuthMessage msg = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            // Sends the token stored by the last successful sign-in.
            byte[] reqBytes = msg.MakeReqNeoLogout(OrangeGameInfo.ServiceDomain, LaunchingInfo.ClientId, OrangeGameInfo.Token);

            OrangeLink www = new OrangeLink(reqBytes, false, false);
            float waitTime = 0.0f;
            while (!www.IsDone && waitTime < OrangeGameInfo.RequestTimeout)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }
            
            OrangeResult result;
            if (!www.IsDone)
            {
                result = new OrangeResult(1, null, 0);
            }
            else
            {
                result = msg.CheckAnsNeoLogout(www.Bytes);
            }
            OnLogout(handle, result);
        }

        private IEnumerator RequestToastGuestLogin(long handle)
        {
            AuthMessage msg = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            // Unlike the other guest request, this one also carries OAuthProvider.
            byte[] reqBytes = msg.MakeReqToastGuestLogin(OrangeGameInfo.ServiceDomain, LaunchingInfo.ClientId, OrangeGameInfo.OAuthProvider, OrangeGameInfo.ClientUuid);

            InternalReport.Instance.profiling.BeginSection("Login");
            OrangeLink www = new OrangeLink(reqBytes, false, false);
            float waitTime = 0.0f;
            while (!www.IsDone && waitTime < OrangeGameInfo.RequestTimeout)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }
            InternalReport.Instance.profiling.EndSection("Login");

            long memberNo = 0;
            String nickname = null;
            String photoUrl = null;
            String thumbnailUrl = null;
            String token = null;

            OrangeResult result;
            if (!www.IsDone)
            {
                result = new OrangeResult(1, null, 0);
            }
            else
            {
                result = msg.CheckAnsToastGuestLogin(www.Bytes, ref memberNo, ref nickname, ref photoUrl, ref thumbnailUrl, ref token);
            }
            OnRequestLogin(handle, memberNo, nickname, photoUrl, thumbnailUrl, token, result);
        }

        private IEnumerator RequestToastLogin(long handle, String accessToken)
        {
            AuthMessage msg = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            // The app-id slot of the OAuth data gets the game number as text, and the secret is
            // null. Only the access token identifies the player.
            byte[] reqBytes = msg.MakeReqToastLogin(OrangeGameInfo.GameNo.ToString(), null, accessToken, OrangeGameInfo.ServiceDomain,
                                                        LaunchingInfo.ClientId, OrangeGameInfo.OAuthProvider);
            
            InternalReport.Instance.profiling.BeginSection("Login");
            OrangeLink www = new OrangeLink(reqBytes, false, false);
            float waitTime = 0.0f;
            while (!www.IsDone && waitTime < OrangeGameInfo.RequestTimeout)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }
            InternalReport.Instance.profiling.EndSection("Login");

            long memberNo = 0;
            String nickname = null;
            String photoUrl = null;
            String thumbnailUrl = null;
            String token = null;

            OrangeResult result;
            if (!www.IsDone)
            {
                result = new OrangeResult(1, null, 0);
            }
            else
            {
                result = msg.CheckAnsToastLogin(www.Bytes, ref memberNo, ref nickname, ref photoUrl, ref thumbnailUrl, ref token);
            }
            OnRequestLogin(handle, memberNo, nickname, photoUrl, thumbnailUrl, token, result);
        }

        private IEnumerator RequestToastLogout(long handle)
        {
            AuthMessage msg = new AuthMessage(handle, OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            // Sends the token stored by the last successful sign-in. The server's answer decides
            // whether OnLogout clears the session.
            byte[] reqBytes = msg.MakeReqToastLogout(OrangeGameInfo.ServiceDomain, LaunchingInfo.ClientId, OrangeGameInfo.Token);

            OrangeLink www = new OrangeLink(reqBytes, false, false);
            float waitTime = 0.0f;
            while (!www.IsDone && waitTime < OrangeGameInfo.RequestTimeout)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }

            OrangeResult result;
            if (!www.IsDone)
            {
                result = new OrangeResult(1, null, 0);
            }
            else
            {
                result = msg.CheckAnsToastLogout(www.Bytes);
            }
            OnLogout(handle, result);
        }

        /// <summary>
        /// First step of a two-step sign-in. An HTTP GET exchanges the provider token for an access
        /// token, which RequestToastLogin then sends with the same handle. The result is code 1 on
        /// timeout, and code 10 on an HTTP error or when no access token is found.
        /// </summary>
        private IEnumerator AuthenticateToToast(long handle, String domain, String clientId, String appId, String appSecret, String accessToken)
        {
            String uri = MakeUriForToastAuth(false, domain, clientId, appId, appSecret, accessToken);
            InternalReport.Instance.profiling.BeginSection("ToastWeb");
            WWW www = new WWW(uri);
            float waitTime = 0.0f;
            while (!www.isDone && waitTime < OrangeGameInfo.RequestTimeout)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }
            InternalReport.Instance.profiling.EndSection("ToastWeb");

            OrangeResult result;
            if (!www.isDone)
            {
                result = new OrangeResult(1, null, 0);
            }
            else
            {
                if (www.error == null)
                {
                    String toastAccessToken = ExtractToastAccessToken(www.text);
                    
                    if (toastAccessToken != null)
                    {
                        // The follow-up runs as its own coroutine, and yield break ends this one
                        // at once. OnLogin is therefore not called here, and loginState stays
                        // STATE_WAIT until the follow-up calls it.
                        OrangeObject.GetInstance().StartCoroutine(this.RequestToastLogin(handle, toastAccessToken));
                        yield break;
                    }
                    else
                    {
                        result = new OrangeResult(10, null, 0);
                    }
                }
                else
                {
                    result = new OrangeResult(10, null, 0);
                }
            }
            this.OnLogin(handle, result);
        }

        /// <summary>
        /// Completes every sign-in attempt. It always sets the state to COMPLETED. On success it
        /// marks the session live, starts the heartbeat and sends LOGIN_COMPLETE. On failure it
        /// clears GameInfoString and sends LOGIN_FAILED. The caller's callback runs last, so it
        /// sees the updated state.
        /// </summary>
        private void OnLogin(long handle, OrangeResult result)
        {
            loginState = ProcessStatus.STATE_COMPLETED;
            if (result.IsSuccess())
            {
                // IsLoggedIn is set before the heartbeat starts: StartCoroutine runs its first
                // check at once, and it must see true. A new coroutine starts on each successful
                // sign-in.
                OrangeGameInfo.IsLoggedIn = true;
                HeartbeatManager.StartSendHeartbeat();
                // Ticket renewal runs only for HANGAME sessions on the standalone platform.
                if (OrangeGameInfo.LoginType == LoginType.HANGAME && OrangeGameInfo.Platform == Platform.Standalone)
                {
                    TicketRenewalManager.StartRenewTicket();
                }
                // For example, LoginType.GUEST gives "GUEST", which is stored as "guest".
                OrangeGameInfo.LoggedInType = OrangeGameInfo.LoginType.ToString().ToLower();
                EndLogin(handle, result);
            }
            else
            {
                OrangeGameInfo.GameInfoString = "";
                FailLogin(handle, result);
            }

            OrangeDelegate callback = CallbackHandler.GetCallback(handle) as OrangeDelegate;
            if (callback != null)
            {
                callback(result);
                CallbackHandler.RemoveCallback(handle);
            }
        }

        /// <summary>
        /// Answers a refused call without touching loginState, the session data or the login
        /// reports.
        /// </summary>
        private void RejectLogin(long handle, OrangeResult result)
        {
            OrangeDelegate callback = CallbackHandler.GetCallback(handle) as OrangeDelegate;
            if (callback != null)
            {
                callback(result);
                CallbackHandler.RemoveCallback(handle);
            }
        }

        /// <summary>
        /// Only a successful logout clears the session. Clearing IsLoggedIn also ends the heartbeat
        /// loop at its next check. On failure, the session, token and heartbeat stay as they were,
        /// and the callback still gets the result.
        /// </summary>
        private void OnLogout(long handle, OrangeResult result)
        {
            if (result.IsSuccess())
            {
                OrangeGameInfo.IsLoggedIn = false;
                OrangeGameInfo.LoggedInType = "";
                PlayerInfo.Instance.Clear();
                OrangeGameInfo.AuthTicket = "";
                OrangeGameInfo.GameInfoString = "";
                OrangeLink.Close();
            }
            OrangeDelegate callback = CallbackHandler.GetCallback(handle) as OrangeDelegate;
            if (callback != null)
            {
                callback(result);
                CallbackHandler.RemoveCallback(handle);
            }
        }

        /// <summary>
        /// Stores the profile and token from a successful answer. It builds AuthTicket from that
        /// token and the client id, then passes on to OnLogin. On failure it only writes a debug
        /// log for code 4 with that one detail code.
        /// </summary>
        private void OnRequestLogin(long handle, long memberNo, String nickname, String photo, String thumbnail, String token, OrangeResult result)
        {
            if(result.IsSuccess()){
                PlayerInfo.MemberNo = memberNo;
                PlayerInfo.Nickname = nickname;
                PlayerInfo.PhotoUrl = photo;
                PlayerInfo.ThumbnailUrl = thumbnail;
                OrangeGameInfo.Token = token;
                OrangeGameInfo.AuthTicket = OrangeGameInfo.MakeAuthTicket(token, LaunchingInfo.ClientId);
            }
            else if (result.Code == 4 && result.DetailCode == 1310831)
            {
                OrangeLog.Debug("Player is a punished user");
            }
            this.OnLogin(handle, result);
        }

        /// <summary>
        /// Takes the text from the first '{' to the last '}' inclusive, so anything around the JSON
        /// object is dropped. For example, xx{"accessToken":"t"}yy gives t. It returns null when
        /// either brace is missing or the key is absent.
        /// </summary>
        private String ExtractToastAccessToken(String authData)
        {
            String accessToken = null;
            int start = authData.IndexOf('{');
            int end = authData.LastIndexOf('}');
            if (start != -1 && end != -1)
            {
                Dictionary<String, String> dict = JsonSerializer.DeserializeJSONToastAuthInfo(authData.Substring(start, end - start + 1));
                dict.TryGetValue("accessToken", out accessToken);
            }
            return accessToken;
        }

        /// <summary>
        /// The only caller passes false, so agreeYn is "N". The six query values are added after
        /// the extra path segment, in the order shown.
        /// </summary>
        private String MakeUriForToastAuth(bool useAgreement, String domain, String clientId, String appId, String appSecret, String token)
        {
            String useAgreementYn = (useAgreement) ? "Y" : "N";
            TalvovikUtil.Uri uri = new TalvovikUtil.Uri(LaunchingInfo.ToastAuthUrl);
            uri.AddPath("tokenLogin.privilix");
            uri.AddQueryString("agreeYn", useAgreementYn);
            uri.AddQueryString("snsCd", domain);
            uri.AddQueryString("clientId", LaunchingInfo.ClientId);
            uri.AddQueryString("snsClientId", appId);
            uri.AddQueryString("snsClientSecret", appSecret);
            uri.AddQueryString("snsToken", token);
            return uri.ToString();
        }

        /// <summary>
        /// The three report helpers send the same TransactionId, the callback handle, so one
        /// attempt's LOGIN_START can be matched with its LOGIN_COMPLETE or LOGIN_FAILED. The log
        /// level is looked up by event name.
        /// </summary>
        private void BeginLogin(long handle)
        {
            Dictionary<String, String> param = new Dictionary<String, String>();
            param.Add("TransactionId", handle.ToString());
            InternalReport.Instance.ReportIndex(InternalReport.Instance.RetrieveIndexLogLevel("LOGIN_START"), "LOGIN_START", param, null);
        }

        private void EndLogin(long handle, OrangeResult result)
        {
            Dictionary<String, String> param = new Dictionary<String, String>();
            param.Add("TransactionId", handle.ToString());
            InternalReport.Instance.ReportIndex(InternalReport.Instance.RetrieveIndexLogLevel("LOGIN_COMPLETE"), "LOGIN_COMPLETE", param, result);	
        }

        private void FailLogin(long handle, OrangeResult result)
        {
            Dictionary<String, String> param = new Dictionary<String, String>();
            param.Add("TransactionId", handle.ToString());
            InternalReport.Instance.ReportIndex(InternalReport.Instance.RetrieveIndexLogLevel("LOGIN_FAILED"), "LOGIN_FAILED", param, result);
        }
    }
}
