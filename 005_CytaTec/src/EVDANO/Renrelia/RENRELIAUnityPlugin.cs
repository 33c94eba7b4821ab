using System;
using UnityEngine;

namespace EVDANO.Renrelia
{
	public class RENRELIAUnityPlugin
	{
		// Call Back to Name when the main function is called when see the result of various processing.
		public static string ObjectName { get; set; }

		/// <summary>
		/// Version.
		/// </summary>
		public static string Version {
			get {
				// Fixed plugin version with no setter, so callers can only read it.
				return "2.57.0";
			}
		}
		/// <summary>
		/// Game No.
		/// </summary>
		public static int GameNo { get; set; }

		/// <summary>
		/// Identifier for the game.
		/// </summary>
		public static string GameId { get; set; }
		
		/// <summary>
		/// Version of the game.
		/// </summary>
		public static string GameVersion { get; set; }
		
		/// <summary>
		/// The server zone in which you want to deploy.
		/// </summary>
		public static RENRELIALaunchingZoneType ServiceZone { get; set; }

		/// <summary>
		/// Set output level of logger
		/// </summary>
		public static LogLevelType LogLevel { get; set; }

		/// <summary>
		/// Android Market
		/// </summary>
		public static RENRELIAAndroidMarkets AndroidMarket { get; set; }

		/// <summary>
		/// IOS Market
		/// </summary>
		public static HSPIOSMarkets IOSMarket { get; set; }

		/// <summary>
		/// These flags start false until set, so the built-in screens stay off unless enabled.
		/// </summary>
		public static bool UseUiForVersionCheck { get; set; }
		public static bool UseUiForWelcomeMessage { get; set; }
		public static bool UseUiForMaintenance { get; set; }

		/// <summary>
		/// Instances hold no state of their own; every setting is static and shared by all callers.
		/// </summary>
		public RENRELIAUnityPlugin()
		{
		}
	}
}
