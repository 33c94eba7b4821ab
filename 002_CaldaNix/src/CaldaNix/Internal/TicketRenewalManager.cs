/*
 * Keeps the access token and web ticket fresh while logged in by posting them to the renewal
 * server in a coroutine loop. StartRenewTicket zeroes RenewalInterval so the first request goes
 * out at once. After that, the loop waits 120 seconds of frame time between requests and stops as
 * soon as IsLoggedIn turns false. A successful response replaces P4 and P8 in GameInfoString and
 * updates Token and AuthTicket. Failures are reported as TICKET_RENEWAL_FAILED through
 * InternalReport, with the secrets masked.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

namespace CaldaNix.Internal
{
    /// <summary>
    /// 로비 인증티켓을 갱신처리하는 매니져
    /// </summary>
    internal class TicketRenewalManager
    {
        /// <summary>
        /// ticket 갱신을 시작한다.
        /// </summary>
		public static void StartRenewTicket()
		{
			// Zero makes the first wait loop exit immediately, so the first renewal is sent right
			// away.
			OrangeGameInfo.RenewalInterval = 0;
			Talvovik.OrangeObject.GetInstance().StartCoroutine(RenewTicket());
		}

        /// <summary>
        /// ticket 갱신 작업을 실행한다.
        /// </summary>
        public static IEnumerator RenewTicket()
        {
            string userId = null;
            string gameId = null;
            string token = null;
            string webTicket = null;
            string logMessage = "";

            // Segments are split at their first '='. Every segment needs an '=' and keys must not
            // repeat, or Substring or Add throws.
            string[] gameInfos = OrangeGameInfo.GameInfoString.Split('&');
            Dictionary<string, string> gameInfoValuesDic = new Dictionary<string, string>();
            foreach (string param in gameInfos)
            {
                int indexOfEqual = param.IndexOf('=');
                string key = param.Substring(0, indexOfEqual);
                string value = param.Substring(indexOfEqual + 1);

                if (key.Equals("P0"))
                {
                    userId = value;
                }
                else if (key.Equals("P1"))
                {
                    gameId = value;
                }
                else if (key.Equals("P4"))
                {
                    token = value;
                }
                else if (key.Equals("P8"))
                {
                    webTicket = value;
                }

                // All pairs are kept so the string can later be rebuilt with only P4 and P8
                // replaced.
                gameInfoValuesDic.Add(key, value);
            }

            while (true)
            {
                // Checked every cycle; if any of the four values is missing, the loop reports once
                // and stops for good.
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(gameId)
                    || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(webTicket))
                {
                    logMessage = "Failed to renew game infos. invalid parameter.";
                    PrintLog(userId, gameId, token, webTicket, logMessage);
                    OrangeLog.Error(logMessage);
                    yield break;
                }

                float elaspedTime = 0f;
                // Counts frame time in seconds, so renewal stops within a frame of logout rather
                // than after the next request.
                while (elaspedTime < OrangeGameInfo.RenewalInterval)
                {
                    if (!OrangeGameInfo.IsLoggedIn)
                        yield break;

                    elaspedTime += Time.deltaTime;
                    yield return null;
                }

                // Every later cycle waits 120 seconds, including retries after a failure.
                if (OrangeGameInfo.RenewalInterval != 120)
                    OrangeGameInfo.RenewalInterval = 120;

                // Sent as a form POST carrying the current token and web ticket, which change
                // after each success.
                WWWForm wwwForm = new WWWForm();
                wwwForm.AddField("memberno", userId);
                wwwForm.AddField("gameid", gameId);
                wwwForm.AddField("accesstoken", token);
                wwwForm.AddField("webidentifier", webTicket);

                WWW www = new WWW(OrangeGameInfo.TicketRenewalServerAddress, wwwForm);

                while (!www.isDone)
                {
                    yield return null;
                }

                // Success needs no transport error and a non-empty body; the parsed response is
                // then read for accessToken and webTicket.
                if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
                {
                    OrangeLog.Debug("ticket renewal success.");

                    IDictionary<string, string> renewalResults = JsonSerializer.DeserializeTicketRenewalData(www.text);
                    token = renewalResults["accessToken"];
                    webTicket = renewalResults["webTicket"];

                    gameInfoValuesDic["P4"] = token;
                    gameInfoValuesDic["P8"] = webTicket;
                    // Rebuilds the key=value pairs joined by '&' from all parsed entries, so keys
                    // other than P4 and P8 pass through unchanged.
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, string> item in gameInfoValuesDic)
                    {
                        if (sb.Length != 0)
                            sb.Append("&");
                        sb.Append(string.Format("{0}={1}", item.Key, item.Value));
                    }
                    OrangeGameInfo.GameInfoString = sb.ToString();
                    OrangeGameInfo.Token = token;
                    // AuthTicket is remade from the new token, so OrangeImpl.Ticket returns the
                    // renewed value.
                    OrangeGameInfo.AuthTicket = OrangeGameInfo.MakeAuthTicket(token, LaunchingInfo.ClientId);

                    OrangeLog.Debug("renewed game info string.");
                }
                else
                {
                    // A transport error is reported twice, first with its text and then with the
                    // generic message; an empty body alone is reported once. Either way the loop
                    // carries on and retries.
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        logMessage = string.Format("Failed to get response of renewing game infos. error:{0}", www.error);
                        PrintLog(userId, gameId, token, webTicket, logMessage);
                        OrangeLog.Info(logMessage);
                    }

                    logMessage = "Failed to renew game infos.";

                    PrintLog(userId, gameId, token, webTicket, logMessage);
                    OrangeLog.Error(logMessage);
                }
            }
        }

        /// <summary>
        /// Sends a TICKET_RENEWAL_FAILED report at its ERROR level with the request values and the
        /// message.
        /// </summary>
        private static void PrintLog(string userId, string gameId, string token, string webTicket, string message)
        {
            Dictionary<string, string> data = new Dictionary<string, string>(); ;
            data.Add("memberno", userId);
            data.Add("gameid", gameId);
            data.Add("accesstoken", MaskSecret(token));
            data.Add("webidentifier", MaskSecret(webTicket));
            data.Add("message", message);
            InternalReport.Instance.ReportIndex(InternalReport.Instance.RetrieveIndexLogLevel(InternalReport.TICKET_RENEWAL_FAILED), InternalReport.TICKET_RENEWAL_FAILED, data, null);
        }

        /// <summary>
        /// Null or empty stays as it is, so the report shows the missing value; anything else
        /// becomes four asterisks.
        /// </summary>
        private static string MaskSecret(string value)
        {
            return string.IsNullOrEmpty(value) ? value : "****";
        }
    }
}
