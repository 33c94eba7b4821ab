using UnityEngine;
using System;

/// <summary>
/// Fake login module for target platforms which doesn't supports RENRELIA.
/// This module stores random device uuid as value of sNo and doesn't handle anything.
/// Just for test.
/// </summary>
public class EvriViaLoginManagerModuleDefault : EvriViaLoginManagerModule
{
	#region RENRELIA Login module methods
	public override bool Init()
	{
		// just do nothing.
		return true;
	}

	public override void InitService(InitServiceResult handler)
	{	
		if(handler != null)
			handler();
	}

	/// <summary>
	/// The device uuid, lowercased and with dashes removed, serves as both sNo and ticket, e.g.
	/// "AB-12" becomes "ab12".
	/// </summary>
	public override void Login(string newLoginType, LoginResult handler)
	{
		// see: DataManager.deviceUuid
		// using device uuid same as RENRELIA sNo.
		sNo = DataManager.instance.deviceUuid.ToLower().Replace("-", string.Empty);
		authTicket = sNo;
		loginType = newLoginType;
		isLoggingIn = false;
		isResuming = false;
		resumeFailed = false;

		// set chat managers sNo and ticket.
		EvriViaChatManager.sNo = sNo;
		EvriViaChatManager.authTicket = authTicket;
		// The chat manager gets the raw device uuid, not the normalised sNo.
		EvriViaChatManager.deviceUuid = DataManager.instance.deviceUuid;
		
		// tell result of login
		if(handler != null)
			handler(true, "9999", null);
	}

	/// <summary>
	/// Always reports success and clears mappingType. The requested type and the overwrite flag are
	/// ignored.
	/// </summary>
	public override void AccountMapping(string newMappingType, bool overwrite, AccountMappingResult handler)
	{
		// Nothing happens.
		if(Global.useDebugLog)
			UnityEngine.Debug.LogWarning("Account mapping is not supported in this module. Assuming success...");

		mappingType = string.Empty;

		if(handler != null)
			handler(true, null);
	}

	public override void Resume(LoginResult handler)
	{
		// Nothing happens.
		if(Global.useDebugLog)
			UnityEngine.Debug.LogWarning("Resume is not supported in this module. Assuming success...");

		if(handler != null)
			handler(true, "9999", null);
	}

	/// <summary>
	/// Clears all state synchronously and calls the handler at once whatever the value of wait.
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

		if(handler != null)
			handler();
	}
	#endregion
}
