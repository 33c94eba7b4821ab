// Stands in for the platform plugin's push service (RENRELIAMessage): keeps the listeners and the
// push setting. While push is on, a notification reaches the listeners as the device's push service hands it to the
// app: a JSON object of strings (e.g. {"body": "..."}) written to a file in persistentDataPath/push/ is delivered
// on the main thread, then the file is removed.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class RENRELIAMessage
{
	public interface RENRELIAReceivePushNotificationListener
	{
		void OnPushNotificationReceive(Dictionary<string, string> pushData);
	}

	public interface RENRELIASetPushNotificationCB
	{
		void OnPushNotificationSet(RENRELIAResult result);
	}

	public static readonly List<RENRELIAReceivePushNotificationListener> Listeners = new List<RENRELIAReceivePushNotificationListener>();

	public static bool PushEnabled { get; private set; }

	/// <summary>The folder whose files are the notifications that arrive.</summary>
	public static string PushFolder { get { return Path.Combine(Application.persistentDataPath, "push"); } }

	public static void AddPushNotificationReceiveListener(RENRELIAReceivePushNotificationListener listener)
	{
		Listeners.Add(listener);
	}

	public static void SetPushNotification(bool enabled, RENRELIASetPushNotificationCB callback)
	{
		PushEnabled = enabled;
		if (enabled)
			Receiver.Start();
		callback.OnPushNotificationSet(new RENRELIAResult("", 0, 0, null));
	}

	/// <summary>The plugin's callback object: looks for arrived notifications once a second.</summary>
	class Receiver : MonoBehaviour
	{
		static Receiver _instance;
		float _wait;

		public static void Start()
		{
			if (_instance != null) return;
			var go = new GameObject("RENRELIAMessage");
			Object.DontDestroyOnLoad(go);
			_instance = go.AddComponent<Receiver>();
		}

		void Update()
		{
			if ((_wait -= Time.unscaledDeltaTime) > 0 || !PushEnabled || !Directory.Exists(PushFolder)) return;
			_wait = 1f;
			foreach (var file in Directory.GetFiles(PushFolder, "*.json"))
			{
				var pushData = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
				File.Delete(file);
				foreach (var listener in Listeners.ToArray())
					listener.OnPushNotificationReceive(pushData);
			}
		}
	}
}
