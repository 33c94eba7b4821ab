/*
 * Runs the launching request as a coroutine started on OrangeObject's instance. It builds the
 * request bytes from OrangeGameInfo and PlayerInfo and polls OrangeLink once per frame until it is
 * done or the time runs out. On success it loads the answer into LaunchingInfo, and it then hands
 * the result to the callback.
 */
using CaldaNix.Internal;
using CaldaNix.Internal.Network;
using CaldaNix.Internal.Protocol;
using System;
using System.Collections;
using UnityEngine;

namespace Talvovik.Component
{
    /// <summary>
    /// Asks the launch server for the launching settings and stores them in LaunchingInfo.
    /// Timeout gives code 1 and an answer for another transaction code 5.
    /// </summary>
    internal class Launching : ILaunching
    {
        public void RequestLaunchingInfo(OrangeDelegate callback)
        {
            OrangeObject.GetInstance().StartCoroutine(Request(callback));
        }

        private IEnumerator Request(OrangeDelegate callback)
        {
            LaunchingMessage msg = new LaunchingMessage(TalvovikUtil.CreateTransactionId(), OrangeGameInfo.GameNo, PlayerInfo.MemberNo);
            byte[] reqBytes = msg.MakeReqGetLaunchingInfo(JsonSerializer.SerializeJSONLaunchingRequest(OrangeGameInfo.GameNo, OrangeGameInfo.GameId, OrangeGameInfo.GameVersion));
            OrangeLink www = new OrangeLink(reqBytes, false, false);
            float waitTime = 0.0f;
            // Time.deltaTime follows the time scale, so a slowed or paused game stretches the
            // timeout. RequestTimeout is compared in seconds of scaled time.
            while (!www.IsDone && waitTime < OrangeGameInfo.RequestTimeout)
            {
                waitTime += Time.deltaTime;
                yield return null;
            }

            OrangeResult result;
            String ansInfo = null;
            if (!www.IsDone)
            {
                result = new OrangeResult(1, null, 0);
            }
            else
            {
                result = msg.CheckAnsGetLaunchingInfo(www.Bytes, ref ansInfo);
            }
            // Load runs only on success, so a failed request leaves the previous settings in
            // LaunchingInfo.
            if (result.IsSuccess())
            {
                LaunchingInfo.Load(ansInfo);
            }
            if (callback != null)
            {
                // The callback runs in every case, timeout included, on the frame the loop ends.
                callback(result);
            }
        }
    }

    internal class Player : IPlayer
    {
    }

    internal class Profile : IProfile
    {
    }
}
