// Stands in for the Toast Analytics SDK (Toast.Analytics.GameAnalytics): logs and keeps each call,
// in order, as "name(arguments)"; nothing is sent.
using System.Collections.Generic;

namespace Toast.Analytics
{
    public static class GameAnalytics
    {
        public static readonly List<string> Calls = new List<string>();

        public static string AppKey { get; private set; }

        private static void Keep(string call)
        {
            Calls.Add(call);
            UnityEngine.Debug.Log("GameAnalytics." + call);
        }

        /// <summary>
        /// 0 is success.
        /// </summary>
        public static int initializeSdk(string appKey, string companyId, string version, bool useLoggingUserId)
        {
            AppKey = appKey;
            Keep(string.Format("initializeSdk({0},{1},{2},{3})", appKey, companyId, version, useLoggingUserId));
            return 0;
        }

        public static void traceActivation()
        {
            Keep("traceActivation()");
        }

        public static void traceDeactivation()
        {
            Keep("traceDeactivation()");
        }

        public static void traceLevelUp(int level)
        {
            Keep(string.Format("traceLevelUp({0})", level));
        }

        public static void traceMoneyAcquisition(string usageCode, string type, double amount, int level)
        {
            Keep(string.Format("traceMoneyAcquisition({0},{1},{2},{3})", usageCode, type, amount, level));
        }

        public static void traceMoneyConsumption(string usageCode, string type, double amount, int level)
        {
            Keep(string.Format("traceMoneyConsumption({0},{1},{2},{3})", usageCode, type, amount, level));
        }

        public static void tracePurchase(string itemCode, float payment, float unitCost, string currency, int level)
        {
            Keep(string.Format("tracePurchase({0},{1},{2},{3},{4})", itemCode, payment, unitCost, currency, level));
        }

        public static void traceFriendCount(int friendCount)
        {
            Keep(string.Format("traceFriendCount({0})", friendCount));
        }
    }
}
