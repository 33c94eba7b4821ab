/*
 * GetDeviceUUID returns its argument unchanged, and the two properties each return a fixed
 * literal.
 */
using UnityEngine;

public static class EvriViaIOSUtils
{
	public static string buildVersion    { get { return ""; } }
	public static string bundleIdentifier{ get { return ""; } }

	public static string GetDeviceUUID (string defaultDeviceUuid)
	{
		var uuid = defaultDeviceUuid;

		return uuid;
	}
    
}
