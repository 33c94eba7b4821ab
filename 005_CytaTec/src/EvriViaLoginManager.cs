using UnityEngine;
using EVDANO.Renrelia;

/// <summary>
/// Handles RENRELIA Login and global login state.
/// </summary>
public class EvriViaLoginManager : MonoBehaviour
{
	#region callbacks definition
	public delegate void RENRELIALoginResult(bool success, string errorCode = "9999", string errorMsg = null);
	#endregion

	#region Members

	/// <summary>
	/// Null until Init runs, so every static accessor below falls back to an empty string or false
	/// instead of throwing before Init.
	/// </summary>
	private static EvriViaLoginManagerModule _module = null;
	#endregion

	#region public API
	/// <summary>
	/// Called on every login/fail
	/// </summary>
	public static event RENRELIALoginResult onLogin;

	/// <summary>
	/// Gets the shared instance.
	/// </summary>
	/// <value>The shared instance.</value>
	public static EvriViaLoginManager sharedInstance { get; private set; }


	/// <summary>
	/// Gets a value indicating whether this <see cref="EvriViaLoginManager"/> is initialized.
	/// </summary>
	/// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
	public static bool initialized { get { return sharedInstance != null; } }

	public static string sNo { get { return _module != null ? _module.sNo : string.Empty; } }
	public static string authTicket { get { return _module != null ? _module.authTicket : string.Empty; } }
	public static bool renreliaServiceProperties { get { return _module != null ? _module.isInitializedService : false; } }

	public static string loginType { get { return _module != null ? _module.loginType : string.Empty; } }
	public static string mappingType { get { return _module != null ? _module.mappingType : string.Empty; } }

	public static bool isLoggingIn { get { return _module != null ? _module.isLoggingIn : false; } }
	public static bool isResuming { get { return _module != null ? _module.isResuming : false; } }
	public static bool resumeFailed { get { return _module != null ? _module.resumeFailed : false; } }
	#endregion

	#region Unity callbacks
	/// <summary>
	/// A second component is removed so the first registered instance stays the single shared one.
	/// </summary>
	public void Awake ()
	{
		if (sharedInstance != null)
		{
			// Only this component is destroyed, not its GameObject.
			Destroy(this);
		}
		else
		{
			sharedInstance = this;
		}
	}

	/// <summary>
	/// Clears the shared reference only when it points at this component, so destroying a duplicate
	/// leaves the real instance registered.
	/// </summary>
	public void OnDestroy ()
	{
		if(sharedInstance == this)
			sharedInstance = null;
	}

	public void OnApplicationPause( bool isPaused )
	{
		if( _module != null )
			_module.OnApplicationPause(isPaused);
	}
	#endregion

	#region public API

	/// <summary>
	/// Safe to call repeatedly: the GameObject and module are created only on the first call. The
	/// module is picked from the configured server name, and any name starting with "HangameJP"
	/// uses RENRELIA.
	/// </summary>
	public static void Init()
	{
		if (sharedInstance == null)
		{
			GameObject go = new GameObject("_loginmanager");
			go.hideFlags = HideFlags.HideInInspector;
			// Keeps the login manager alive across scene loads so pause and resume events keep
			// reaching the module.
			DontDestroyOnLoad(go);
			sharedInstance = go.AddComponent<EvriViaLoginManager>();

			// choose module.
			if(EvriViaConfiguration.server.ToString().StartsWith("HangameJP"))
				_module = new EvriViaLoginManagerModuleRENRELIA();
			else
				_module = new EvriViaLoginManagerModuleDefault();
		}
	}

	/// <summary>
	/// Init RENRELIA.
	/// </summary>
	public static bool InitRENRELIA()
	{
		return _module != null ? _module.Init() : false;
	}

	/// <summary>
	/// Init RENRELIA Service.
	/// </summary>
	/// <param name="handler">Handler.</param>
	public static void InitRENRELIAService(EvriViaLoginManagerModule.InitServiceResult handler)
	{
		if (_module != null)
			_module.InitService(handler);
	}

	/// <summary>
	/// Login to RENRELIA.
	/// </summary>
	public static void RENRELIALogin(string newLoginType, EvriViaLoginManagerModule.LoginResult handler)
	{
		if (_module != null)
			_module.Login(newLoginType, handler);
	}

	/// <summary>
	/// Resume session after launch.
	/// </summary>
	public static void RENRELIAResume() 
	{
		if (_module != null)
			_module.Resume(null);
	}

	/// <summary>
	/// Add Mapping to current account.
	/// </summary>
	public static void RENRELIAAccountMapping(string newMappingType, bool overwrite, EvriViaLoginManagerModule.AccountMappingResult handler)
	{
		if (_module != null)
			_module.AccountMapping(newMappingType, overwrite, handler);
	}

	/// <summary>
	/// The login type and the "ChangeDevice" flag are saved before logging out, so the next launch
	/// can read them back. prevMemberNo is not used here.
	/// </summary>
	public static void RENRELIAAccountMapping_LoadPrevSno( string prevMemberNo, EvriViaLoginManagerModule.LogoutResult handler )
	{
		// save mapping data first
		PlayerPrefs.SetString("LoginType", mappingType);
		// _RENRELIALogin reads "LoginType" from PlayerPrefs when loginType is empty, which it is after
		// the logout below.
		PlayerPrefs.SetString("ChangeDevice", "Y");
		PlayerPrefs.Save();

		// logout with wait.
		RENRELIALogout(true, handler);
	}

	/// <summary>
	/// Logout.
	/// </summary>
	public static void RENRELIALogout(bool wait, EvriViaLoginManagerModule.LogoutResult handler)
	{
		if (_module != null)
			_module.Logout(wait, handler);
	}
	#endregion

	#region common util
	/// <summary>
	/// Maps an uppercase login type to a display name. Unknown or null values return an empty
	/// string.
	/// </summary>
	public static string GetIDPName (string loginType)
	{
		string idpName = string.Empty;

		switch (loginType)
		{
		case "FACEBOOK":
			idpName = "Facebook";
			break;
		case "TWITTER":
			idpName = "Twitter";
			break;
		case "GOOGLE":
			idpName = "Google";
			break;
		case "GAMECENTER":
			idpName = "Game Center";
			break;
		}

		return idpName;
	}
	#endregion

	/// <summary>
	/// A null errorMsg and the "9999" default code are passed through unchanged to listeners.
	/// </summary>
	public static void CallOnLoginEvent( bool success, string errorCode = "9999", string errorMsg = null )
	{
		if(onLogin != null)
			onLogin(success, errorCode, errorMsg);
	}
}
