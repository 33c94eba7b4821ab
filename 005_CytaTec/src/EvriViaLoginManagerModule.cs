using UnityEngine;
using System;

/// <summary>
/// Abstract class for LoginManager module.
/// </summary>
public abstract class EvriViaLoginManagerModule
{
	#region callbacks definition
	/// <summary>
	/// The optional defaults let modules report success with a bare handler(true) call.
	/// </summary>
	public delegate void AccountMappingResult(bool success, string errorMsg = null);
	public delegate void InitServiceResult();
	public delegate void LoginResult(bool success, string errorCode = "9999", string errorMsg = null);
	public delegate void LogoutResult();
	#endregion

	#region abstract interfaces
	public abstract bool Init();
	public abstract void InitService(InitServiceResult handler);
	public abstract void Login(string newLoginType, LoginResult handler);
	public abstract void Resume(LoginResult handler);
	public abstract void AccountMapping(string newMappingType, bool overwrite, AccountMappingResult handler);
	public abstract void Logout(bool wait, LogoutResult handler);
	#endregion

	#region Members
	/// <summary>
	/// Session state written only by the concrete modules. The static manager exposes it read-only.
	/// </summary>
	public string sNo { get; protected set; }
	public string authTicket { get; protected set; }
	public bool isInitializedService { get; protected set; } // RENRELIA Services (documents) initialized
	public string loginType { get; protected set; }
	public string mappingType { get; protected set; }
	public bool isLoggingIn { get; protected set; }
	public bool isResuming { get; protected set; }
	public bool resumeFailed { get; protected set; }

	/// <summary>
	/// These statics are private to the base class and not referenced by the shown code. The RENRELIA
	/// module keeps its own instance handlers.
	/// </summary>
	private static LoginResult _handler = null;
	private static Action<bool, string> _mappingHandler;	
	private static Action _logoutHandler;
	private static Action _renreliaServiceHandler;
	#endregion

	/// <summary>
	/// Empty by default, so modules without session handling ignore pause events.
	/// </summary>
	public virtual void OnApplicationPause( bool isPaused ) {}
}
