/*
 * Public entry point that initializes the SDK once. It stores the configuration in the static
 * OrangeGameInfo, creates the OrangeObject GameObject, and instantiates the four component
 * implementations that GetComponent hands out. Its read-only properties pass through to
 * OrangeGameInfo and PlayerInfo. The profiling methods switch on InternalReport's shared Profiling
 * and time the IDPLogin section, which a later LOGIN_COMPLETE or LOGIN_FAILED report sends and
 * disposes.
 */
using UnityEngine;
using CaldaNix.Internal;
using CaldaNix.Internal.Network;
using Talvovik;
using System;

namespace CaldaNix
{
    public class OrangeImpl
    {
        /// <summary>
        /// Makes Init a one-time call; a repeat logs a warning and returns true without changing
        /// anything.
        /// </summary>
        private bool isInitialized = false;
        private ILaunching launching;
        private IAuth auth;
        private IPlayer player;
        private IProfile profile;

        public bool IsLoggedIn
        {
            get { return OrangeGameInfo.IsLoggedIn; }
        }

        public string LoggedInType
        {
            get { return OrangeGameInfo.LoggedInType; }
        }

        public long MemberNo
        {
            get { return PlayerInfo.MemberNo; }
        }

        public string Ticket
        {
            get { return OrangeGameInfo.AuthTicket; }
        }

        public string GameInfoString
        {
            get { return OrangeGameInfo.GameInfoString; }
        }

        public int GameNo
        {
            get { return OrangeGameInfo.GameNo; }
        }

        public string GameId
        {
            get { return OrangeGameInfo.GameId; }
        }

        public string GameVersion
        {
            get { return OrangeGameInfo.GameVersion; }
        }

        public string ServiceZone
        {
            get { return OrangeGameInfo.Zone.ToString(); }
        }

        public bool Init(int gameNo, string gameId, string gameVer, MarketType market
            , ServiceZone zone, Platform platform, string udid, string sdkVersion, bool isUnityEditor)
        {
            if (isInitialized)
            {
                OrangeLog.Warn("Init() has already been called.");
                return true;
            }

            // Rejected before any object is created, so a failed Init can be retried.
            if (gameNo <= 0 || string.IsNullOrEmpty(gameId) || string.IsNullOrEmpty(gameVer))
            {
                OrangeLog.Error("Invalid parameter");
                return false;
            }

            // The OrangeObject host and the components come first, then the configuration goes
            // into OrangeGameInfo, and only then does OrangeLink.Init read ServerAddress from it.
            CreateObject();
            LoadComponent();
            SetConfiguration(gameNo, gameId, gameVer, market, zone, platform, udid, sdkVersion, isUnityEditor);

            OrangeLog.ComponentName = "RENRELIAUnitySDK";
            OrangeLink.Init(OrangeGameInfo.ServerAddress);

            isInitialized = true;

            return true;
        }

        /// <summary>
        /// Matches T exactly against the four component interfaces. Any other type logs and returns
        /// default(T), and before Init all four return null.
        /// </summary>
        public T GetComponent<T>()
        {
            Type type = typeof(T);

            if (type == typeof(ILaunching))
            {
                return (T)launching;
            }
            else if (type == typeof(IAuth))
            {
                return (T)auth;
            }
            else if (type == typeof(IPlayer))
            {
                return (T)player;
            }
            else if (type == typeof(IProfile))
            {
                return (T)profile;
            }

            OrangeLog.Debug("Invalid generic type");
            return default(T);
        }

        private void CreateObject()
        {
            // Adds an OrangeObject component to a new GameObject named OBJECT_NAME; the report and
            // renewal coroutines are started through OrangeObject.GetInstance().
            GameObject go = new GameObject(OrangeObject.OBJECT_NAME);
            go.AddComponent(typeof(OrangeObject));
        }

        private void LoadComponent()
        {
            launching = new Talvovik.Component.Launching();
            auth = new Talvovik.Component.Auth();
            profile = new Talvovik.Component.Profile();
            player = new Talvovik.Component.Player();
        }

        private void SetConfiguration(int gameNo, string gameId, string gameVer, MarketType market, ServiceZone zone,
            Platform platform, string udid, string sdkVersion, bool isUnityEditor)
        {
            // An unknown platform is logged but still stored, and Init still succeeds. Since the
            // platform is then not Standalone, InternalReport's CanReportable blocks every report.
            if (platform == Platform.Unknown)
            {
                OrangeLog.Error("Not supported platform at RENRELIA.");
            }

            OrangeGameInfo.GameNo = gameNo;
            OrangeGameInfo.GameId = gameId;
            OrangeGameInfo.GameVersion = gameVer;
            OrangeGameInfo.Platform = platform;
            OrangeGameInfo.IsUnityEditor = isUnityEditor;
            OrangeGameInfo.Zone = zone;
            OrangeGameInfo.SetMarketCode(market);
            OrangeGameInfo.ClientUdid = udid;
            OrangeGameInfo.ClientUuid = TalvovikUtil.CreateClientUuid(udid);
            OrangeGameInfo.SdkVersion = sdkVersion;
        }

        /// <summary>
        /// Enables profiling and starts the IDPLogin section. Calling this twice before the login's
        /// final report makes SectionTime's Add throw.
        /// </summary>
        public void BeginIDPLogin()
        {
            BeginProfiling();
            InternalReport.Instance.profiling.BeginSection(Profiling.KEY_IDP_LOGIN);
        }

        public void EndIDPLogin()
        {
            // Records the IDPLogin duration in milliseconds; nothing is recorded while profiling
            // is off.
            InternalReport.Instance.profiling.EndSection(Profiling.KEY_IDP_LOGIN);
        }

        public void BeginProfiling()
        {
            // Only opens the gate; the SectionTime appears at the first BeginSection. The flag is
            // cleared again when a final login report disposes a started profile.
            InternalReport.Instance.profiling.canProfiling = true;
        }
    }
}
