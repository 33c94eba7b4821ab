using UnityEngine;
using System;
using System.Collections;
using EVDANO.Renrelia;

/// <summary>
/// RENRELIA login module for global usage.
/// </summary>
public class EvriViaLoginManagerModuleRENRELIA : EvriViaLoginManagerModule, RENRELIACore.RENRELIALoginCB, RENRELIACore.RENRELIAResumeCB, RENRELIACore.RENRELIALogoutCB, RENRELIACore.RENRELIAReMappingAndMemberNoCB, RENRELIAServiceProperties.RENRELIALoadServicePropertiesCB, RENRELIAUtil.RENRELIAAlertViewWithAgeRequirementCB, RENRELIAUtil.RENRELIAJogaWebViewCB, RENRELIAUtil.RENRELIAAlertViewWithToastTermsCB
{
	#region Members
	private InitServiceResult _renreliaServiceHandler;
	private LoginResult _renreliaLoginHandler;
	private LogoutResult _renreliaLogoutHandler;
	private AccountMappingResult _renreliaAccountMappingHandler;
	#endregion

	#region RENRELIA Login module methods
	/// <summary>
	/// Configures the plugin only when no RENRELIA instance exists yet, so repeated calls return true
	/// without touching settings.
	/// </summary>
	public override bool Init()
	{
		// initialize RENRELIA
		bool result = true;

		if( RENRELIACore.GetInstance() == null )
		{
			// Only the JP live and beta servers use the REAL_TOAST zone. Other servers keep the
			// plugin default.
			if ( EvriViaConfiguration.server == EvriViaConfiguration.Server.HangameJP_LiveServer || EvriViaConfiguration.server == EvriViaConfiguration.Server.HangameJP_BetaServer )
				RENRELIAUnityPlugin.ServiceZone = RENRELIALaunchingZoneType.REAL_TOAST;

			RENRELIAUnityPlugin.GameVersion = EvriViaConfiguration.version;
			
			// Debug logging is on for every server except live.
			if( EvriViaConfiguration.server != EvriViaConfiguration.Server.HangameJP_LiveServer )
				RENRELIAUnityPlugin.LogLevel = LogLevelType.DEBUG;

			result = RENRELIACore.CreateInstance();
		}
		return result;
	}

	public override void InitService(EvriViaLoginManagerModule.InitServiceResult handler)
	{
		// Once services are loaded, or once any OnLogin has run, the handler is called straight
		// away.
		if(isInitializedService)
		{
			// init once.
			if(handler != null)
				handler();

			return;
		}

		UnityEngine.Debug.Log("RENRELIA 서비스 초기화 시작!");

		// save handler
		// called after LoadServiceProperties.
		_renreliaServiceHandler = handler;			

		// use RENRELIA.
		RENRELIACore.GetInstance().GetServiceProperties().LoadServiceProperties(this);
	}

	/// <summary>
	/// Login does not start here. The terms web view comes first, and onResult continues the flow
	/// only on agreement.
	/// </summary>
	public override void Login(string newLoginType, LoginResult handler)
	{
		isLoggingIn = true;
		loginType = newLoginType;

		// save login handler
		// called after RENRELIA login (either success or fail)
		_renreliaLoginHandler = handler;
		
		// countryCode is computed but not used in what follows.
		string countryCode = RENRELIAUtil.GetCountryCode() ?? string.Empty;
		UnityEngine.Debug.Log ("JOGA 약관 출력!");
		RENRELIAUtil.JogaWebView(this);
	}

	public override void Resume(LoginResult handler)
	{
		// A second call while a resume is in progress only logs, so a pause and an explicit
		// RENRELIAResume cannot start two resumes.
		if(!isResuming)
		{
			// cleanup chat manager

			if (EvriViaChatManager.isConnecting)
				EvriViaChatManager.Cleanup(false);

			isLoggingIn = true;
			isResuming = true;
			resumeFailed = false;

			UnityEngine.Debug.Log("RENRELIA 세션 복원 시작!");
			UnityEngine.Debug.Log("RENRELIA State : " + RENRELIACore.GetInstance().GetState());

			// Twitter sessions are not resumed through RENRELIA. A fake successful result is fed into
			// OnLogin, which then reads the login state from RENRELIA.
			if( !string.IsNullOrEmpty(loginType) && loginType.Equals("TWITTER") )
				OnLogin(new RENRELIAResult(string.Empty, 0, 0, null), true); // skip Twitter resume.
			else
				RENRELIACore.GetInstance().Resume(this);
		}
		else
		{
			UnityEngine.Debug.Log("RENRELIA 세션 이미 활성화됨!");
			UnityEngine.Debug.Log("RENRELIA State : " + RENRELIACore.GetInstance().GetState());
		}
	}

	public override void AccountMapping(string newMappingType, bool overwrite, AccountMappingResult handler)
	{
		// When not logged in, the mapping is skipped and reported as a success.
		if(RENRELIACore.IsLoggedIn)
		{		
			// save mapping type.
			mappingType = newMappingType;

			// save handler
			// called after RENRELIA IDP mapping (either success or fail)
			_renreliaAccountMappingHandler = handler;

			if (!string.IsNullOrEmpty(newMappingType))
			{
				RENRELIACore.RENRELIAMappingType mapping;

				// determine mapping type.
				switch (newMappingType)
				{
				case "TWITTER":
					mapping = RENRELIACore.RENRELIAMappingType.TWITTER;
					break;
				case "FACEBOOK":
					mapping = RENRELIACore.RENRELIAMappingType.FACEBOOK;
					break;
				case "GOOGLE":
					mapping = RENRELIACore.RENRELIAMappingType.GOOGLE;
					break;
				// Unsupported types such as GAMECENTER clear mappingType and report a failure.
				default:
					mappingType = string.Empty;
					if (handler != null) handler(false, null);
					return;
				}

				UnityEngine.Debug.Log("RENRELIA IDP 매핑 시작!");
				RENRELIACore.GetInstance().RequestMappingToAccount(mapping, overwrite, this);
			}
			else if (handler != null)
			{
				handler(false, null);
			}
		}
		else if(handler != null)
		{
			// not logged in. just call back.
			handler(true, null);
		}
	}

	/// <summary>
	/// State is cleared before RENRELIA confirms. With wait, the handler runs from OnLogout. Otherwise
	/// it runs immediately and is dropped.
	/// </summary>
	public override void Logout(bool wait, LogoutResult handler)
	{
		sNo = string.Empty;
		authTicket = string.Empty;
		loginType = string.Empty;
		mappingType = string.Empty;
		isLoggingIn = false;
		isResuming = false;
		resumeFailed = false;
		_renreliaLogoutHandler = handler;

		if(wait)
			RENRELIACore.GetInstance().Logout(this);
		else if(_renreliaLogoutHandler != null)
		{
			_renreliaLogoutHandler();
			_renreliaLogoutHandler = null;
		}
	}

	#endregion

	#region RENRELIA messages from Unity
	/// <summary>
	/// Called from RENRELIAAlertViewWithJoga.
	/// </summary>
	public void OnRENRELIAAgreementAccept()
	{
		_RENRELIALogin();
	}

	public void OnRENRELIAAgreementAcceptDelayed()
	{
		// The coroutine runs on the shared MonoBehaviour because this module is not a component,
		// so Init must have run first.
		EvriViaLoginManager.sharedInstance.StartCoroutine(_RENRELIALoginDelayed());
	}

	/// <summary>
	/// Handles the login delayed.
	/// </summary>
	IEnumerator _RENRELIALoginDelayed()
	{
		yield return new WaitForSeconds(1.0f);

		_RENRELIALogin();
	}

	/// <summary>
	/// Login to RENRELIA.
	/// </summary>
	void _RENRELIALogin()
	{
		RENRELIACore.HSPOAuthProviderType provider = RENRELIACore.HSPOAuthProviderType.GUEST;

		// An empty login type falls back to the one saved by a previous login or by the
		// account-recovery path.
		if (string.IsNullOrEmpty(this.loginType)) {
			this.loginType = PlayerPrefs.GetString ("LoginType");
		}

		provider = _RENRELIAGetProviderType (loginType);
		RENRELIACore.GetInstance().Login(provider, this);
	}

	/// <summary>
	/// Gets the provider type.
	/// </summary>
	/// <returns>The provider type.</returns>
	/// <param name="loginType">Login type.</param>
	static RENRELIACore.HSPOAuthProviderType _RENRELIAGetProviderType(string loginType)
	{
		// Null, empty and unrecognised types such as GAMECENTER all log in as GUEST.
		if (!string.IsNullOrEmpty (loginType)) {
			switch (loginType) {
			case "TWITTER":
				return RENRELIACore.HSPOAuthProviderType.TWITTER;
			case "FACEBOOK":
				return RENRELIACore.HSPOAuthProviderType.FACEBOOK;
			case "GOOGLE":
				return RENRELIACore.HSPOAuthProviderType.GOOGLE;
			}
		}

		// return default
		return RENRELIACore.HSPOAuthProviderType.GUEST;
	}
	#endregion

	#region Application pause
	/// <summary>
	/// Resumes the RENRELIA session when the application returns from pause.
	/// </summary>
	public override void OnApplicationPause( bool isPaused )
	{
		// .. pause
		if(!isPaused)
		{
			// check sNo
			// NOTE: If the user has just trying to login, isLoggedIn could return false.
			if (RENRELIACore.GetInstance() != null && !isPaused && !string.IsNullOrEmpty(sNo)
				&& !EvriViaUIManager.Inst.IsShowing(EvriViaUIManager.Kind.Popup_AccountError))
			{
				// resume!
				Resume(null);
			}
		}
	}
	#endregion

	#region RENRELIA Callbacks 
	
	/* RENRELIACore.RENRELIAReMappingAndMemberNoCB */

	/// <summary>
	/// Handles the load remapping and member no callback.
	/// </summary>
	/// <param name="result">Result.</param>
	/// <param name="prevMemberNo">Previous SNO.</param>
	public void OnIdpIDMap(RENRELIAResult result, long prevMemberNo)
	{
		string errorMsg = null;

		// On success the mapped account's type and ticket replace the current ones. sNo stays
		// unchanged.
		if (result.IsSuccess())
		{
			// save new (mapped) ticket!
			loginType = RENRELIACore.GetInstance().GetLoginType().ToString();
			authTicket = RENRELIACore.GetInstance().GetTicket();
			mappingType = string.Empty;

			// save login type for next launching.
			PlayerPrefs.SetString("LoginType", loginType);
			PlayerPrefs.Save();

			UnityEngine.Debug.Log("RENRELIA IDP 매핑 성공!");

			// callback
			if( _renreliaAccountMappingHandler != null ) _renreliaAccountMappingHandler(true);
		}
		else
		{
			// check if the account is already mapped
			if( result.GetCode() == 1310829 )
			{
				UnityEngine.Debug.Log("RENRELIA IDP 이미 매핑된 계정 존재");

				// show account merge pop
				_OnAlreadyMappedAccountToSno( prevMemberNo.ToString() );
				return;
			}

			// mapping failed.
			mappingType = string.Empty;

			UnityEngine.Debug.Log("RENRELIA IDP 매핑 실패!");

			// RENRELIA Callback returns message from server.
			if(loginType.Equals("GAMECENTER"))
			{
				if(result.GetCode() == 16385 || result.GetCode() == 16389)
					errorMsg = LocalizationManager.GT_Etc( "login_failed_need_auth_gamecenter" );
			}

			if( loginType.Equals("FACEBOOK") && result.GetCode() == 61448 )
				errorMsg = LocalizationManager.GT_Etc("error_code_61448");

			// callback
			if( _renreliaAccountMappingHandler != null ) _renreliaAccountMappingHandler(false, errorMsg);
		}
	}

	/// <summary>
	/// Called on already mapped account exists.
	/// </summary>
	/// <param name="prevMemberNo">Previous member number.</param>
	void _OnAlreadyMappedAccountToSno( string prevMemberNo )
	{
		// get user info with memberNo
		NetworkManager.UserInfo( prevMemberNo, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
			NetworkManager.UserInfoResult data = res.GetData<NetworkManager.UserInfoResult>();

			// "0" is the success code of the user info query. Otherwise the mapping is retried
			// with overwrite set to true.
			if( data.Code.Equals("0") )
			{
				EvriViaUIAccountMappingPopup ui = EvriViaUIManager.Inst.Show<EvriViaUIAccountMappingPopup>(EvriViaUIManager.Kind.Popup_AccountMapping, true);
				ui.prevMemberNo = prevMemberNo;
				ui.prevNickname = data.nickname;
				ui.prevUserRank = data.userRank;
				ui.mappingHandler = delegate(bool b, string s) {
					// redirect to upper handler.
					if(_renreliaAccountMappingHandler != null)
						_renreliaAccountMappingHandler(b, s);
				};
				ui.Refresh();
			}
			else
			{
				UnityEngine.Debug.LogWarning("LoginManager : couldn't query user info (code:" + data.Code + "). overwriting sNo...");

				// query fails. overwrite sNo! 
				AccountMapping( mappingType, true, _renreliaAccountMappingHandler );
			}
		} );
	}

	/* RENRELIACore.Login/ResumeCB */

	/// <summary>
	/// Handles the login callback.
	/// </summary>
	/// <param name="result">Result.</param>
	/// <param name="isPlayable">If set to <c>true</c> is playable.</param>
	public void OnLogin(RENRELIAResult result, bool isPlayable)
	{
		string failMsg = null;

		// Every login result, success or failure, marks services as initialized, so later
		// InitService calls return at once.
		isLoggingIn = false;
		isInitializedService = true;

		if (result.IsSuccess())
		{
			UnityEngine.Debug.Log("RENRELIA 로그인 성공 - "+RENRELIACore.GetInstance().GetLoginType().ToString());
			UnityEngine.Debug.Log("RENRELIA State : " + RENRELIACore.GetInstance().GetState());

			// update global states.
			sNo = RENRELIACore.GetInstance().GetMemberNo().ToString();
			authTicket = RENRELIACore.GetInstance().GetTicket();
			loginType = RENRELIACore.GetInstance().GetLoginType().ToString();

			// set chat managers sNo and ticket.
			EvriViaChatManager.sNo = sNo;
			EvriViaChatManager.authTicket = authTicket;
			EvriViaChatManager.deviceUuid = DataManager.instance.deviceUuid;

			if(Global.useDebugLog) {
				UnityEngine.Debug.Log("sNo : " + sNo);
				UnityEngine.Debug.Log("ticket : " + (string.IsNullOrEmpty(authTicket) ? "(none)" : "(set)"));
			}

			// Resume results go to the onLogin event. Fresh logins go to the stored handler, and
			// only fresh logins save the login type.
			if(isResuming)
			{
				// Chat reconnects only when the same account comes back and no connection is
				// alive, in progress or broken.
				if( EvriViaChatManager.sharedInstance != null						// chat module in use is not omitted
					&& !string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo)
					&& DataManager.instance.UdUserInfo.sNo.Equals(sNo)			// account is not switched
					&& !EvriViaChatManager.connected								// connection is not alive
					&& !EvriViaChatManager.isConnecting							// connection process is no running
					&& !EvriViaChatManager.broken ) {								// connection is not broken
					
					EvriViaChatManager.requestReconnection = true;
				}
				
				isResuming = false;
				resumeFailed = false;

				EvriViaLoginManager.CallOnLoginEvent(true);
			}
			else
			{
				// save login type for next launching.
				PlayerPrefs.SetString("LoginType", loginType);
				PlayerPrefs.Save();

				// callback
				if( _renreliaLoginHandler != null ) _renreliaLoginHandler(true);
			}

			RENRELIANotification.Inst.Init();
		}
		else
		{
			UnityEngine.Debug.Log("RENRELIA 로그인 실패");
			UnityEngine.Debug.Log("RENRELIA State : " + RENRELIACore.GetInstance().GetState());
			UnityEngine.Debug.Log(string.Format("{0} : \"{1}\"", result.GetCode(), result.GetMessage()));

			// in exception cases, should clear accounts.
			if(result.GetCode() != 12289) // renrelia.session.invalid
			{
				sNo = string.Empty;
				authTicket = string.Empty;
			}

			// RENRELIA Callback returns message from server.
			if(loginType.Equals("GAMECENTER"))
			{
				if(result.GetCode() == 16385 || result.GetCode() == 16389)
					failMsg = LocalizationManager.GT_Etc( "login_failed_need_auth_gamecenter" );
			}

			if(result.GetCode() != 12289) // renrelia.session.invalid
				loginType = string.Empty;

			if(isResuming)
			{
				isResuming = false;
				resumeFailed = true;

				EvriViaLoginManager.CallOnLoginEvent(false, result.GetCode().ToString(), failMsg);
			}
			else if( _renreliaLoginHandler != null )
			{
				_renreliaLoginHandler(false, result.GetCode().ToString(), failMsg);
			}
		}
	}

	/* RENRELIACore.RENRELIALogoutCB */

	/// <summary>
	/// Handles the logout callback.
	/// </summary>
	/// <param name="result">Result.</param>
	public void OnLogout(RENRELIAResult result)
	{
		UnityEngine.Debug.Log("RENRELIA 로그아웃 성공!");
		UnityEngine.Debug.Log(string.Format("{0} : {1}", result.GetCode(), result.GetMessage()));

		if(_renreliaLogoutHandler != null)
		{
			_renreliaLogoutHandler();
			_renreliaLogoutHandler = null;
		}
	}

	/* RENRELIAAlertViewWithAgeRequirementCB */

	/// <summary>
	/// Handles the callback from Android.
	/// </summary>
	/// <param name="ageRequirement">Age requirement.</param>
	public void OnCheckResult(RENRELIAUtil.RENRELIAAgeRequirement ageRequirement)
	{
		// A refusal by parents ends the login and drops the handler, so a late callback cannot
		// report twice.
		if (ageRequirement == RENRELIAUtil.RENRELIAAgeRequirement.RENRELIA_NOT_PERMITTED_BY_PARENTS)
		{
			UnityEngine.Debug.Log("보호자의 허가를 받지 않았습니다.");
			isLoggingIn = false;
			
			// call back
			if( _renreliaLoginHandler != null )
			{
				// The third argument is a localisation key, not display text, and the error code
				// is null.
				_renreliaLoginHandler(false, null, "login_failed_kid_not_permitted_by_parents");
				_renreliaLoginHandler = null;
			}
			return;
		}
		else if (ageRequirement == RENRELIAUtil.RENRELIAAgeRequirement.RENRELIA_ADULT)
		{
			UnityEngine.Debug.Log("성인입니다.");
		}
		else if (ageRequirement == RENRELIAUtil.RENRELIAAgeRequirement.RENRELIA_ALREADY_AUTHENTICATED_AS_ADULT)
		{
			UnityEngine.Debug.Log("성인임을 이미 확인했습니다.");
		}
		else if (ageRequirement == RENRELIAUtil.RENRELIAAgeRequirement.RENRELIA_KID_PERMITTED_BY_PARENTS)
		{
			UnityEngine.Debug.Log("보호자의 허가를 받았습니다.");
		}

		OnRENRELIAAgreementAccept();
	}

	public void onResult(RENRELIAUtil.RENRELIAJogaResult resultStatus)
	{
		// Both a fresh agreement and an earlier one continue to the RENRELIA login.
		if (resultStatus == RENRELIAUtil.RENRELIAJogaResult.RENRELIA_JOGA_AGREED || resultStatus == RENRELIAUtil.RENRELIAJogaResult.RENRELIA_JOGA_ALREADY_AGREED)
		{
			UnityEngine.Debug.Log("JOGA 약관에 동의하였습니다.");
			OnRENRELIAAgreementAccept();
		}
		else
		{
			UnityEngine.Debug.Log("JOGA 약관에 동의하지 않았습니다.");
			isLoggingIn = false;

			// call back
			if( _renreliaLoginHandler != null )
			{
				_renreliaLoginHandler(false, null, null);
				_renreliaLoginHandler = null;
			}
		}
	}
	
	/* RENRELIAAlertViewWithToastTermsCB */
	
	/// <summary>
	/// Handles the Toast terms callback from Android.
	/// </summary>
	public void onCheckResult(bool isAgree)
	{
		if (isAgree)
		{
			UnityEngine.Debug.Log("TOAST 이용 약관에 동의하였습니다.");
			// The choice is saved as 1 or 0 under "renrelia_agree_toast_terms", whichever answer was
			// given.
			PlayerPrefs.SetInt("renrelia_agree_toast_terms", 1);
			PlayerPrefs.Save();
			
			OnRENRELIAAgreementAccept();
		}
		else
		{
			UnityEngine.Debug.Log("TOAST 이용 약관에 동의하지 않았습니다.");
			PlayerPrefs.SetInt("renrelia_agree_toast_terms", 0);
			PlayerPrefs.Save();
			
			// call back
			if( _renreliaLoginHandler != null )
			{
				_renreliaLoginHandler(false, null, null);
				_renreliaLoginHandler = null;
			}
		}
	}
	
	/* RENRELIAServiceProperties.RENRELIALoadServicePropertiesCB */
	
	/// <summary>
	/// Handles the service properties callback.
	/// </summary>
	public void OnServicePropertiesLoad(RENRELIAResult result)
	{
		UnityEngine.Debug.Log("RENRELIA 서비스 초기화 완료!");
		// The result is not checked. A failed load still marks services as initialized and
		// releases the handler once.
		isInitializedService = true;

		if( _renreliaServiceHandler != null )
		{
			_renreliaServiceHandler();
			_renreliaServiceHandler = null;
		}
	}
	#endregion
}
