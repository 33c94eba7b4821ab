// Stands in for the Adjust attribution SDK (com.adjust.sdk): keeps the started config and the
// events tracked while enabled, and logs them; nothing is sent, so no success callback comes.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production,
    }

    /// <summary>
    /// This stub has only two levels; the Adjust Unity SDK's AdjustLogLevel also has Debug, Warn,
    /// Error, Assert and Suppress.
    /// </summary>
    public enum AdjustLogLevel
    {
        Verbose,
        Info,
    }

    public class AdjustEventSuccess
    {
        public string EventToken;
    }

    public class AdjustConfig
    {
        public readonly string AppToken;
        public readonly AdjustEnvironment Environment;
        public bool eventBufferingEnabled;
        public AdjustLogLevel logLevel;
        public Action<AdjustEventSuccess> EventSuccessDelegate;

        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            AppToken = appToken;
            Environment = environment;
        }

        /// <summary>
        /// sceneName is ignored here; in the Adjust Unity SDK it names the game object that gets
        /// the native callbacks.
        /// </summary>
        public void setEventSuccessDelegate(Action<AdjustEventSuccess> eventSuccessDelegate, string sceneName)
        {
            EventSuccessDelegate = eventSuccessDelegate;
        }
    }

    public class AdjustEvent
    {
        public readonly string EventToken;
        public double Revenue;
        public string Currency;

        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            Revenue = amount;
            Currency = currency;
        }
    }

    public static class Adjust
    {
        public static AdjustConfig Config { get; private set; }
        public static bool Enabled { get; private set; }
        public static readonly List<AdjustEvent> Events = new List<AdjustEvent>();

        public static void start(AdjustConfig config)
        {
            Config = config;
            Enabled = true;
            UnityEngine.Debug.Log("Adjust.start(" + config.AppToken + "," + config.Environment + ")");
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (Config == null || !Enabled)
                return;
            Events.Add(adjustEvent);
            UnityEngine.Debug.Log("Adjust.trackEvent(" + adjustEvent.EventToken + ")");
        }

        public static void setEnabled(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
