using System;
using System.Collections;
using System.Collections.Generic;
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

		/// <summary>The code of a mapping whose SNS account is linked to another member.</summary>
		public const int ALREADY_MAPPED = 1310829;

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
		/// The core signs in guests (by the device) and Facebook accounts (by the SNS's access token, with the member
		/// signed in now named, so that an account linked to no member is linked to it); Twitter and Google answer
		/// "not supported".
		/// </summary>
		private void SignIn(HSPOAuthProviderType provider, Action<RENRELIAResult, bool> done)
		{
			if (provider != HSPOAuthProviderType.GUEST && provider != HSPOAuthProviderType.FACEBOOK)
			{
				done(ToResult(new OrangeResult((int)ResultCode.RESULT_NOT_SUPPORT_DOMAIN)), false);
				return;
			}

			// The core's login reports carry timings, which it measures only once profiling is on.
			orange.BeginProfiling();
			OrangeDelegate signedIn = delegate(OrangeResult result) {
				if (result.IsSuccess())
					loginType = provider;
				done(ToResult(result), result.IsSuccess());
			};
			if (provider == HSPOAuthProviderType.GUEST)
				orange.GetComponent<IAuth>().Login(LoginType.GUEST, null, signedIn);
			else
				orange.GetComponent<IAuth>().Login(LoginType.FACEBOOK, new Dictionary<string, string> { { "accessToken", RENRELIASns.SignIn() } }, signedIn);
		}

		public void Logout(RENRELIALogoutCB callback)
		{
			orange.GetComponent<IAuth>().Logout(delegate(OrangeResult result) {
				callback.OnLogout(ToResult(result));
			});
		}

		/// <summary>
		/// Maps through a Facebook sign-in: the launch server links an account linked to no member to the one signed in.
		/// An account that signs in as another member is linked to that one: ALREADY_MAPPED with its member number, once
		/// the member signed in before is signed in again. Twitter, Google and an overwrite (which the core has no
		/// request for) answer "not supported".
		/// </summary>
		public void RequestMappingToAccount(RENRELIAMappingType mappingType, bool overwrite, RENRELIAReMappingAndMemberNoCB callback)
		{
			if (mappingType != RENRELIAMappingType.FACEBOOK || overwrite)
			{
				callback.OnIdpIDMap(ToResult(new OrangeResult((int)ResultCode.RESULT_NOT_SUPPORT_DOMAIN)), 0);
				return;
			}
			long memberNo = orange.MemberNo;
			HSPOAuthProviderType signedInWith = loginType;
			SignIn(HSPOAuthProviderType.FACEBOOK, delegate(RENRELIAResult result, bool success) {
				if (!success || orange.MemberNo == memberNo)
				{
					callback.OnIdpIDMap(result, 0);
					return;
				}
				long linkedMemberNo = orange.MemberNo;
				OrangeObject.GetInstance().StartCoroutine(SignInAfterReport(signedInWith, delegate(RENRELIAResult back, bool signedInAgain) {
					callback.OnIdpIDMap(signedInAgain ? new RENRELIAResult("The account is mapped to another member.", ALREADY_MAPPED, 0, null) : back, linkedMemberNo);
				}));
			});
		}

		/// <summary>
		/// The core takes the next sign-in once the last one's login report has gone (its timings are then cleared).
		/// </summary>
		private IEnumerator SignInAfterReport(HSPOAuthProviderType provider, Action<RENRELIAResult, bool> done)
		{
			while (InternalReport.Instance.profiling.canProfiling)
				yield return null;
			SignIn(provider, done);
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
