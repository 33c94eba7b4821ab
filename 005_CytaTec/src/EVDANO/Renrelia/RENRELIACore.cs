using System;
using CaldaNix;
using CaldaNix.Internal;
using Talvovik;
using UnityEngine;

namespace EVDANO.Renrelia
{
	/// <summary>
	/// Sign-in entry of the platform plugin, over the SDK core: CreateInstance starts
	/// CaldaNix.OrangeImpl from the RENRELIAUnityPlugin settings, and sign-in and sign-out go
	/// through the core's IAuth to the launch server. Results come back as RENRELIAResult.
	/// </summary>
	public class RENRELIACore
	{
		public enum HSPOAuthProviderType
		{
			GUEST,
			TWITTER,
			FACEBOOK,
			GOOGLE,
		}

		public enum RENRELIAMappingType
		{
			TWITTER,
			FACEBOOK,
			GOOGLE,
		}

		public interface RENRELIALoginCB
		{
			void OnLogin(RENRELIAResult result, bool isPlayable);
		}

		public interface RENRELIAResumeCB
		{
			void OnLogin(RENRELIAResult result, bool isPlayable);
		}

		public interface RENRELIALogoutCB
		{
			void OnLogout(RENRELIAResult result);
		}

		public interface RENRELIAReMappingAndMemberNoCB
		{
			void OnIdpIDMap(RENRELIAResult result, long prevMemberNo);
		}

		private static RENRELIACore instance;

		private readonly OrangeImpl orange;
		private readonly RENRELIAServiceProperties serviceProperties;
		private HSPOAuthProviderType loginType = HSPOAuthProviderType.GUEST;

		private RENRELIACore(OrangeImpl orange)
		{
			this.orange = orange;
			serviceProperties = new RENRELIAServiceProperties(orange);
		}

		public static RENRELIACore GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// False when the core refuses the settings (e.g. GameNo not set); nothing is kept then,
		/// so it can be called again.
		/// </summary>
		public static bool CreateInstance()
		{
			OrangeLog.LogLevel = RENRELIAUnityPlugin.LogLevel;

			// Zones the core has no address for start in its default zone.
			ServiceZone zone = ServiceZone.ALPHA_KR;
			string zoneName = RENRELIAUnityPlugin.ServiceZone.ToString();
			if (Enum.IsDefined(typeof(ServiceZone), zoneName))
				zone = (ServiceZone)Enum.Parse(typeof(ServiceZone), zoneName);

			MarketType market = RENRELIAUnityPlugin.AndroidMarket == RENRELIAAndroidMarkets.GOOGLE ? MarketType.GOOGLE : MarketType.HANGAME;

			OrangeImpl orange = new OrangeImpl();
			if (!orange.Init(RENRELIAUnityPlugin.GameNo, RENRELIAUnityPlugin.GameId, RENRELIAUnityPlugin.GameVersion, market, zone,
				Platform.Standalone, SystemInfo.deviceUniqueIdentifier, RENRELIAUnityPlugin.Version, Application.isEditor))
				return false;

			instance = new RENRELIACore(orange);
			return true;
		}

		public static bool IsLoggedIn
		{
			get { return instance != null && instance.orange.IsLoggedIn; }
		}

		public RENRELIAServiceProperties GetServiceProperties()
		{
			return serviceProperties;
		}

		public void Login(HSPOAuthProviderType provider, RENRELIALoginCB callback)
		{
			SignIn(provider, callback.OnLogin);
		}

		/// <summary>
		/// The core keeps no session check but its sign-in: the last provider signs in again with
		/// the launch server (the same member), so a resume fails while that server is unreachable.
		/// </summary>
		public void Resume(RENRELIAResumeCB callback)
		{
			SignIn(loginType, callback.OnLogin);
		}

		/// <summary>
		/// Only guest sign-in exists in the core; the SNS providers answer "not supported".
		/// </summary>
		private void SignIn(HSPOAuthProviderType provider, Action<RENRELIAResult, bool> done)
		{
			if (provider != HSPOAuthProviderType.GUEST)
			{
				done(ToResult(new OrangeResult((int)ResultCode.RESULT_NOT_SUPPORT_DOMAIN)), false);
				return;
			}

			// The core's login reports carry timings, which it measures only once profiling is on.
			orange.BeginProfiling();
			orange.GetComponent<IAuth>().Login(LoginType.GUEST, null, delegate(OrangeResult result) {
				if (result.IsSuccess())
					loginType = provider;
				done(ToResult(result), result.IsSuccess());
			});
		}

		public void Logout(RENRELIALogoutCB callback)
		{
			orange.GetComponent<IAuth>().Logout(delegate(OrangeResult result) {
				callback.OnLogout(ToResult(result));
			});
		}

		/// <summary>
		/// Mapping needs an SNS account, which the core cannot sign in to: always "not supported".
		/// </summary>
		public void RequestMappingToAccount(RENRELIAMappingType mappingType, bool overwrite, RENRELIAReMappingAndMemberNoCB callback)
		{
			callback.OnIdpIDMap(ToResult(new OrangeResult((int)ResultCode.RESULT_NOT_SUPPORT_DOMAIN)), 0);
		}

		public string GetState()
		{
			return orange.IsLoggedIn ? "ONLINE" : "OFFLINE";
		}

		public long GetMemberNo()
		{
			return orange.MemberNo;
		}

		public string GetTicket()
		{
			return orange.Ticket;
		}

		public HSPOAuthProviderType GetLoginType()
		{
			return loginType;
		}

		internal static RENRELIAResult ToResult(OrangeResult result)
		{
			return new RENRELIAResult(result.Message, result.Code, result.DetailCode, null);
		}
	}

	/// <summary>
	/// Service properties are the launching settings, fetched through the core's ILaunching.
	/// </summary>
	public class RENRELIAServiceProperties
	{
		public interface RENRELIALoadServicePropertiesCB
		{
			void OnServicePropertiesLoad(RENRELIAResult result);
		}

		private readonly OrangeImpl orange;

		internal RENRELIAServiceProperties(OrangeImpl orange)
		{
			this.orange = orange;
		}

		public void LoadServiceProperties(RENRELIALoadServicePropertiesCB callback)
		{
			orange.GetComponent<ILaunching>().RequestLaunchingInfo(delegate(OrangeResult result) {
				callback.OnServicePropertiesLoad(RENRELIACore.ToResult(result));
			});
		}
	}
}
