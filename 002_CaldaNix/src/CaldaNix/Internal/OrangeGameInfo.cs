/*
 * Holds the SDK's process-wide launch and session settings in one lazily created object and
 * exposes them through static properties, so callers read and write shared state without holding a
 * reference. Zone selects which configured base address ServerAddress and
 * TicketRenewalServerAddress return. ServiceDomain decides IsToastGame, OAuthProvider and the
 * provider prefix that MakeAuthTicket puts into a ticket. SetMarketCode writes MarketCode and
 * StoreId together from a market type. IsLoggedIn, LoggedInType, SdkVersion and IsUnityEditor are
 * plain static auto-properties that sit beside the shared object rather than inside it.
 */
using UnityEngine;
using System;

namespace CaldaNix.Internal
{
    internal class OrangeGameInfo
    {
        /// <summary>
        /// Launch server base addresses, one per service zone. ServerAddress picks one by Zone.
        /// They are settings: a run or test points a zone at its own server.
        /// </summary>
        internal static string DOMAIN_LH_DEV_KR = "https://platformqa.lh.gameportal.example:10193/lh";       //DEV
        internal static string DOMAIN_LH_ALPHA_KR = "https://gameqa.lh.gameportal.example:10193/lh";     //Alpha
        internal static string DOMAIN_LH_ALPHA_JP = "https://203.0.113.26:10193/lh";               //Alpha
        internal static string DOMAIN_LH_REAL_TOAST = "https://lh-gb.cloudhost.example:10193/lh";   //RealToast
        internal static string DOMAIN_LH_REAL_US = "https://us.lh.gameportal.example:10193/lh";   //RealUS

        /// <summary>
        /// Token refresh endpoints. TicketRenewalServerAddress picks one by Zone. Settings too, as the launch servers'.
        /// </summary>
        internal static string DOMAIN_KIWI_ALPHA_KR = "https://alpha-kiwi.gameportal.example/identifier/token/refresh";       //Alpha
        internal static string DOMAIN_KIWI_REAL_TOAST = "https://kiwi.gameportal.example/identifier/token/refresh";           //RealToast

        //Constant values
        public const int POLICY_SERVER_PORT = 10843;

        public const string VAL_STR_HANGAME = "hangame";
        public const string VAL_STR_TOAST = "toast";
        public const string VAL_STR_GUEST = "guest";

        //Instance
        private static OrangeGameInfo instance;
        /// <summary>
        /// The object is created on first access and then kept. Every instance-backed static
        /// property below goes through this getter, so a value set once stays visible to all later
        /// readers for the life of the process.
        /// </summary>
        public static OrangeGameInfo Instance {
            get {
                if (instance == null)
                {
                    instance = new OrangeGameInfo();
                }
                return instance;
            }
        }

        //Value field
        private string serviceDomain = "";
        /// <summary>
        /// Starts at ALPHA_KR, the same zone that both address switches fall back to, so an unset
        /// zone resolves to the ALPHA_KR endpoints.
        /// </summary>
        private Talvovik.ServiceZone zone = Talvovik.ServiceZone.ALPHA_KR;
        private int gameNo;
        private string gameId = "";
        private string gameVer = "";

        private Talvovik.LoginType loginType;
        private string token = "";
        private string authTicket = "";
        private string clientUuid = "abcdefghij0123456789";
        private string clientUdid = "abcdefghij0123456789abcdefghij0123456789";

        private string gameInfoString = "";

        private Talvovik.Platform platform;
        private string marketCode = "";

        private string storeId = "";
        private string countryCode = "ZZ";

        private string localIpAddress = "";

        //Timeout time
        private int connectionTimeout = 10;

        //Heartbeat interval
        private int heartbeatInterval = 120;
        private int renewalInterval = 120;

        public static string SdkVersion { get; set; }

        public static bool IsLoggedIn { get; set; }

        public static string ServiceDomain {
            get {
                return Instance.serviceDomain;
            }
            set {
                Instance.serviceDomain = value;
            }
        }

        public static Talvovik.ServiceZone Zone {
            get {
                return Instance.zone;
            }
            set {
                Instance.zone = value;
            }
        }

        /// <summary>
        /// True only for the exact, case-sensitive ServiceDomain values TOASTGAME and
        /// GLOBALGAME_ROYAL. Any other value, including the initial empty string, gives false.
        /// ServiceDomain must not be null here, because Equals is called on it.
        /// </summary>
        public static bool IsToastGame
        {
            get {
                if (OrangeGameInfo.ServiceDomain.Equals("TOASTGAME"))
                {
                    return true;
                }
                else if (OrangeGameInfo.ServiceDomain.Equals("GLOBALGAME_ROYAL"))
                {
                    return true;
                }

                return false;
            }

        }

        public static int GameNo
        {
            get
            {
                return Instance.gameNo;
            }
            set
            {
                Instance.gameNo = value;
            }
        }

        public static string GameId {
            get {
                return Instance.gameId;
            }
            set {
                Instance.gameId = value;
            }
        }

        public static string GameVersion {
            get {
                return Instance.gameVer;
            }
            set {
                Instance.gameVer = value;
            }
        }

        /// <summary>
        /// Maps the domain test above to a provider name: VAL_STR_TOAST for those two domains and
        /// VAL_STR_GUEST for all others. MakeAuthTicket repeats the same domain test on its own and
        /// uses a different fallback.
        /// </summary>
        public static string OAuthProvider {
            get {
                if (OrangeGameInfo.IsToastGame)
                {
                    return OrangeGameInfo.VAL_STR_TOAST;
                }
                else
                {
                    return VAL_STR_GUEST;
                }
            }
        }

        public static Talvovik.LoginType LoginType {
            get {
                return Instance.loginType;
            }
            set {
                Instance.loginType = value;
            }
        }

        /// <summary>
        /// Like IsLoggedIn, SdkVersion and IsUnityEditor, this is a static auto-property with its
        /// own storage, not a field of the shared instance.
        /// </summary>
        public static string LoggedInType
        {
            get;
            set;
        }

        public static string Token
        {
            get
            {
                return Instance.token;
            }
            set
            {
                Instance.token = value;
            }
        }

        public static string AuthTicket
        {
            get
            {
                return Instance.authTicket;
            }
            set
            {
                Instance.authTicket = value;
            }
        }

        public static string GameInfoString
        {
            get {
                return Instance.gameInfoString;
            }
            set {
                Instance.gameInfoString = value;
            }
        }

        public static Talvovik.Platform Platform {
            get {
                return Instance.platform;
            }
            set {
                Instance.platform = value;
            }
        }

        public static bool IsUnityEditor { get; set; }

        public static string ClientUuid {
            get {
                return Instance.clientUuid;
            }
            set {
                Instance.clientUuid = value;
            }
        }

        public static string ClientUdid {
            get {
                return Instance.clientUdid;
            }
            set {
                Instance.clientUdid = value;
            }
        }

        public static string MarketCode {
            get {
                return Instance.marketCode;
            }
            set {
                Instance.marketCode = value;
            }
        }

        public static string StoreId {
            get {
                return Instance.storeId;
            }
            set {
                Instance.storeId = value;
            }
        }

        public static string CountryCode {
            get {
                return Instance.countryCode;
            }
            set {
                Instance.countryCode = value;
            }
        }

        public static string LocalIpAddress {
            get {
                return Instance.localIpAddress;
            }
            set {
                Instance.localIpAddress = value;
            }
        }

        /// <summary>
        /// Chooses the launch server base address from Zone. ALPHA_KR, and any zone without its own
        /// case, falls to the default DOMAIN_LH_ALPHA_KR. The fields are read on each call, so a
        /// change to Zone or to a DOMAIN_LH_* field takes effect on the next read.
        /// </summary>
        public static string ServerAddress
        {
            get{
                switch(Zone)
                {
                case Talvovik.ServiceZone.DEV_KR:
                    return DOMAIN_LH_DEV_KR;
                case Talvovik.ServiceZone.ALPHA_JP:
                    return DOMAIN_LH_ALPHA_JP;
                case Talvovik.ServiceZone.REAL_TOAST:
                    return DOMAIN_LH_REAL_TOAST;
                case Talvovik.ServiceZone.REAL_US:
                    return DOMAIN_LH_REAL_US;
                default:
                    return DOMAIN_LH_ALPHA_KR;
                }
            }
        }

        /// <summary>
        /// Chooses the token refresh address from Zone. REAL_TOAST gives DOMAIN_KIWI_REAL_TOAST,
        /// while DEV_KR, ALPHA_JP and every other zone, REAL_US included, give
        /// DOMAIN_KIWI_ALPHA_KR.
        /// </summary>
        public static string TicketRenewalServerAddress{
            get{
                switch( Zone )
                {
                case Talvovik.ServiceZone.DEV_KR:
                    return DOMAIN_KIWI_ALPHA_KR;
                case Talvovik.ServiceZone.ALPHA_JP:
                    return DOMAIN_KIWI_ALPHA_KR;
                case Talvovik.ServiceZone.REAL_TOAST:
                    return DOMAIN_KIWI_REAL_TOAST;
                default:
                    return DOMAIN_KIWI_ALPHA_KR;
                }
            }
        }

        /// <summary>
        /// Backed by connectionTimeout, which starts at 10. The setter stores any int as given,
        /// zero and negatives included. HeartbeatInterval and RenewalInterval below work the same
        /// way on separate fields, each starting at 120.
        /// </summary>
        public static int RequestTimeout {
            get {
                return Instance.connectionTimeout;
            }
            set {
                Instance.connectionTimeout = value;
            }
        }

        public static int HeartbeatInterval {
            get
            {
                return Instance.heartbeatInterval;
            }
            set
            {
                Instance.heartbeatInterval = value;
            }
        }

        public static int RenewalInterval {
            get
            {
                return Instance.renewalInterval;
            }
            set
            {
                Instance.renewalInterval = value;
            }
        }

        /// <summary>
        /// Builds a ticket as provider, clientId and token joined by '^'. The provider is
        /// VAL_STR_TOAST when ServiceDomain is GLOBALGAME_ROYAL or TOASTGAME, and "neo" otherwise.
        /// Example: with ServiceDomain "TOASTGAME", clientId "c1" and token "t9" the result is
        /// "toast^c1^t9"; with ServiceDomain "" the same inputs give "neo^c1^t9". If either
        /// argument is an empty string, null is returned, so callers must check the result. The
        /// ticket is only returned; AuthTicket is not set here.
        /// </summary>
        public static string MakeAuthTicket(string token, string clientId)
        {
            string provider = null;
            string ticket = null;

            if (ServiceDomain.Equals("GLOBALGAME_ROYAL") || ServiceDomain.Equals("TOASTGAME"))
            {
                provider = VAL_STR_TOAST;
            }
            else
            {
                provider = "neo";
            }

            if (token != "" && clientId != "")
            {
                ticket = string.Format("{0}^{1}^{2}", provider, clientId, token);
            }

            return ticket;
        }

        /// <summary>
        /// Sets MarketCode and StoreId as a pair for FACEBOOK, GOOGLE and APPLE. HANGAME sets only
        /// MarketCode, so StoreId keeps its previous value, which is empty at start. Any other
        /// market type matches no case and leaves both values unchanged.
        /// </summary>
        public static void SetMarketCode(Talvovik.MarketType type)
        {
            switch (type)
            {
            case Talvovik.MarketType.FACEBOOK:
                MarketCode = "GF";
                StoreId = "FB";
                break;
            case Talvovik.MarketType.GOOGLE:
                MarketCode = "KG";
                StoreId = "GG";
                break;
            case Talvovik.MarketType.APPLE:
                MarketCode = "KA";
                StoreId = "AS";
                break;
            case Talvovik.MarketType.HANGAME:
                MarketCode = "KH";
                break;
            }
        }
    }
}
