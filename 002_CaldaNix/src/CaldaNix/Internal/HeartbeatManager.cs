/*
 * Keeps the session alive while signed in. A coroutine on the OrangeObject instance waits
 * HeartbeatInterval seconds of frame time, sends a heartbeat request, and waits for it up to
 * RequestTimeout. It stops once OrangeGameInfo.IsLoggedIn is false.
 */
using CaldaNix.Internal.Network;
using CaldaNix.Internal.Protocol;
using Talvovik;
using System.Collections;
using UnityEngine;

namespace CaldaNix.Internal
{
    class HeartbeatManager
    {
        public static void StartSendHeartbeat()
        {
            OrangeObject.GetInstance().StartCoroutine(SendHeartbeat());
        }

        public static IEnumerator SendHeartbeat()
        {
            while (true)
            {
                float time = 0;
                while (time < OrangeGameInfo.HeartbeatInterval)
                {
                    // The check runs only during the interval wait. A logout during a pending
                    // request ends the loop once that request finishes or times out.
                    if (!OrangeGameInfo.IsLoggedIn) yield break;
                    time += Time.deltaTime;
                    yield return null;
                }

                // Each heartbeat gets a fresh transaction id. The reply is never parsed; only a
                // timeout is logged.
                HeartbeatMessage msg = new HeartbeatMessage(TalvovikUtil.CreateTransactionId(), OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
                byte[] reqBytes = msg.MakeReqHeartbeat((int)OrangeGameInfo.Platform, OrangeGameInfo.GameVersion, OrangeGameInfo.SdkVersion);
                OrangeLink www = new OrangeLink(reqBytes, true, false);
                float waitTime = 0.0f;
                while (!www.IsDone && waitTime < OrangeGameInfo.RequestTimeout)
                {
                    waitTime += Time.deltaTime;
                    yield return null;
                }

                if (!www.IsDone)
                {
                    OrangeLog.Error("Failed to send heartbeat.");
                }
            }
        }
    }
}
