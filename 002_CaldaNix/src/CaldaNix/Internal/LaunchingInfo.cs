/*
 * Keeps the launch server's settings in one static map. Load swaps the map out whole, so keys from
 * an earlier answer don't survive a later one, and every property is a lookup by a fixed key.
 */
using System.Collections.Generic;

namespace CaldaNix.Internal
{
    /// <summary>
    /// Launching settings from the launch server's answer (a JSON object). Keys not sent read as
    /// null.
    /// </summary>
    internal class LaunchingInfo
    {
        /// <summary>
        /// Starts empty, so a lookup made before any Load succeeds and returns null instead of
        /// throwing.
        /// </summary>
        private static Dictionary<string, string> infos = new Dictionary<string, string>();

        public static void Load(string ansInfo)
        {
            infos = JsonSerializer.DeserializeJSONToDictionary(ansInfo);
        }

        public static string GetLaunchingInfoByKey(string key)
        {
            string value;
            infos.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Each property reads the map on every call, so it always reflects the latest Load.
        /// </summary>
        public static string ClientId { get { return GetLaunchingInfoByKey("clientId"); } }
        public static string FBAppId { get { return GetLaunchingInfoByKey("fbAppId"); } }
        public static string FBAppSecret { get { return GetLaunchingInfoByKey("fbAppSecret"); } }
        public static string HGAppId { get { return GetLaunchingInfoByKey("hgAppId"); } }
        public static string HGAppSecret { get { return GetLaunchingInfoByKey("hgAppSecret"); } }
        public static string ToastAuthUrl { get { return GetLaunchingInfoByKey("toastAuthUrl"); } }
    }
}
