// Stands in for the platform plugin's push service (RENRELIAMessage): keeps the listeners and the
// push setting; no push arrives.
using System.Collections.Generic;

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

	public static void AddPushNotificationReceiveListener(RENRELIAReceivePushNotificationListener listener)
	{
		Listeners.Add(listener);
	}

	public static void SetPushNotification(bool enabled, RENRELIASetPushNotificationCB callback)
	{
		PushEnabled = enabled;
		callback.OnPushNotificationSet(new RENRELIAResult("", 0, 0, null));
	}
}
