/*
 * Wraps two analytics SDKs, Toast GameAnalytics and Adjust, behind static methods so game code
 * never touches them directly. Init creates a hidden persistent GameObject carrying this
 * component, and Unity's Start then initializes each SDK once, recording success in static flags
 * that every later call checks. StartTracking and EndTracking flip isTracking and activate or
 * deactivate both SDKs, while OnApplicationPause repeats that activation toggle without changing
 * isTracking. Each Trace method does nothing unless isTracking is true, and it reaches only the
 * SDKs whose flag is set; Adjust receives events only for chosen levels, item codes and tutorial
 * completion.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Toast.Analytics;
using com.adjust.sdk;

public class EvriViaAppTracker : MonoBehaviour
{
    #region Singleton
    /// <summary>
    /// Set only after Adjust.start has run, and it gates every Adjust call in this class; being
    /// static, it outlives the component.
    /// </summary>
    static bool _adjust = false;
    /// <summary>
    /// Once set, Init refuses to build a replacement tracker, and nothing in this class clears it
    /// again.
    /// </summary>
    static bool _isDestorying = false;

    /// <summary>
    /// Single tracker component created by Init; null until Init first runs.
    /// </summary>
    static EvriViaAppTracker sharedInstance
    {
        get;
        set;
    }

    /// <summary>
    /// Master switch checked by every Trace method; changed only by StartTracking and EndTracking,
    /// never by pausing.
    /// </summary>
    public static bool isTracking
    {
        get;
        private set;
    }

    #endregion

    #region Init MonoBehaviour

    /// <summary>
    /// Start runs on a later frame than the AddComponent in Init, so both SDK flags are still false
    /// for any call made before then, and those calls reach no SDK.
    /// </summary>
    public void Start()
    {
        _InitToastAnalytics();
        _InitAdjust();
    }

    /// <summary>
    /// Stays false when the app key is empty or initializeSdk fails, which mutes every Toast call
    /// for the rest of the process.
    /// </summary>
    static bool _toastAnalytics = false;

    void _InitToastAnalytics()
    {
        if (_toastAnalytics)
        {
            return;
        }

        if (!string.IsNullOrEmpty(EvriViaConfiguration.toastAppKey))
        {
            // Any nonzero result counts as failure and leaves the flag false.
            int result = GameAnalytics.initializeSdk(EvriViaConfiguration.toastAppKey, EvriViaConfiguration.toastCompanyId, EvriViaConfiguration.version, false);
            if (result != 0)
            {
                Debug.Log(string.Format("Toast Analytics 초기화 실패 (result:{0})", result));
            }
            else
            {
                Debug.Log("Toast Analytics 초기화 성공");
                _toastAnalytics = true;
            }
        }
    }

    /// <summary>
    /// Callback for events Adjust reports as tracked; it reacts only to the init token.
    /// </summary>
    static System.Action<AdjustEventSuccess> eventSuccessDelegate;
    static Dictionary<string, int> eventIndex;

    void _InitAdjust()
    {
        if (_adjust == true) {
            return;
        }

        // Sandbox unless the configured server is DrametorJP_LiveServer, in which case Production.
        AdjustEnvironment environment = AdjustEnvironment.Sandbox;
        if(EvriViaConfiguration.server == EvriViaConfiguration.Server.DrametorJP_LiveServer)
        {
            environment = AdjustEnvironment.Production;
        }

        AdjustConfig adjustConfig = new AdjustConfig("ADJUST_APP_TOKEN", environment);
        // Turning buffering off makes Adjust send each event as it is tracked instead of batching
        // them.
        adjustConfig.eventBufferingEnabled = false;
        // Info logging only for the live server in a non-beta build; every other combination logs
        // Verbose.
        if(EvriViaConfiguration.server == EvriViaConfiguration.Server.DrametorJP_LiveServer && !EvriViaConfiguration.beta)
        {
            adjustConfig.logLevel = AdjustLogLevel.Info;
        }
        else
        {
            adjustConfig.logLevel = AdjustLogLevel.Verbose;
        }

        // Persisting "adjust_init" = 1 after Adjust confirms the init event is what stops later
        // launches from sending it again.
        eventSuccessDelegate = success => {
            if (success.EventToken.Equals("ADJUST_EVENT_TOKEN_INIT"))
            {
                Debug.Log("Adjust -> 초기 실행");
                PlayerPrefs.SetInt("adjust_init", 1);
                PlayerPrefs.Save();
            }
        };

        // The delegate has to be on the config before Adjust.start reads it.
        adjustConfig.setEventSuccessDelegate(eventSuccessDelegate, "Adjust");

        Adjust.start(adjustConfig);
        Debug.Log("Adjust 시작");
        _adjust = true;

        // The init event is resent on every launch until a success callback has saved the flag, so
        // a launch whose callback never arrives sends it again next time.
        if (PlayerPrefs.GetInt("adjust_init", 0) == 0)
        {
            AdjustEvent adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN_INIT");
            Adjust.trackEvent(adjustEvent);
        }
    }

    /// <summary>
    /// Pausing deactivates both SDKs and resuming reactivates them, but only while isTracking is
    /// true; isTracking itself is left as is so a resume can restore it.
    /// </summary>
    public void OnApplicationPause(bool flag)
    {
        if (isTracking)
        {
            if (flag)
            {
                _EndTracking();
            }
            else
            {
                _StartTracking();
            }
        }
    }

    public void OnDestroy()
    {
        // Set before EndTracking so an Init call during teardown does not spawn a new tracker.
        _isDestorying = true;
        EndTracking();
    }

    #endregion

    public static void Init()
    {
        // After teardown, Init is a no-op for the rest of the process.
        if (_isDestorying) return;
        
        if (sharedInstance == null)
        {
            // Hidden from the hierarchy and kept across scene loads by DontDestroyOnLoad, so the
            // tracker lives as long as the process.
            GameObject root = new GameObject("_apptracker");
            root.hideFlags = HideFlags.HideInHierarchy;
            GameObject.DontDestroyOnLoad(root);
            sharedInstance = root.AddComponent<EvriViaAppTracker>();
        }
    }

    /// <summary>
    /// Repeat calls are ignored while already tracking, so the SDKs are not activated twice.
    /// </summary>
    public static void StartTracking()
    {
        if (isTracking == false)
        {
            isTracking = true;
            _StartTracking();
            Debug.Log("AppTracker.StartTracking()");
        }
    }

    public static void EndTracking()
    {
        if (isTracking == true)
        {
            isTracking = false;
            _EndTracking();
            Debug.Log("AppTracker.EndTracking()");
        }
    }

    /// <summary>
    /// Each SDK is touched only if its init flag is already set when this runs; Start does not call
    /// this method.
    /// </summary>
    static void _StartTracking()
    {
        if (_toastAnalytics)
        {
            GameAnalytics.traceActivation();
        }

        if (_adjust)
        {
            Adjust.setEnabled(true);
        }
    }

    /// <summary>
    /// Mirror of _StartTracking with the same per-SDK guards.
    /// </summary>
    static void _EndTracking()
    {
        if (_toastAnalytics)
        {
            GameAnalytics.traceDeactivation();
        }

        if (_adjust)
        {
            Adjust.setEnabled(false);
        }
    }

    /// <summary>
    /// Toast receives every level, while Adjust receives only 10, 20, 30, 40, 50 and 60; for
    /// example, 25 goes to Toast only, and 30 also sends the RANK_30 token.
    /// </summary>
    public static void TraceLevelUp(int newLevel)
    {
        if (isTracking == true)
        {
            if (_toastAnalytics)
            {
                Debug.Log("AppTracker : User Rank Up -> " + newLevel);
                GameAnalytics.traceLevelUp(newLevel);
            }

            if (_adjust)
            {
                string token = null;
                // Any other level leaves token null, so no Adjust event is built.
                switch (newLevel)
                {
                    case 10:
                        token = "ADJUST_EVENT_TOKEN_RANK_10";
                        break;

                    case 20:
                        token = "ADJUST_EVENT_TOKEN_RANK_20";
                        break;

                    case 30:
                        token = "ADJUST_EVENT_TOKEN_RANK_30";
                        break;

                    case 40:
                        token = "ADJUST_EVENT_TOKEN_RANK_40";
                        break;

                    case 50:
                        token = "ADJUST_EVENT_TOKEN_RANK_50";
                        break;

                    case 60:
                        token = "ADJUST_EVENT_TOKEN_RANK_60";
                        break;
                }

                if (token != null) {
                    Debug.Log("Adjust : User Rank Up -> " + newLevel);
                    AdjustEvent adjustEvent = new AdjustEvent(token);
                    Adjust.trackEvent(adjustEvent);
                }
            }
        }
    }

    /// <summary>
    /// Toast only, with no Adjust counterpart; the log formats amount with N0, so 1234.5 prints as
    /// "1,235" in a culture that uses commas.
    /// </summary>
    public static void TraceMoneyAcquisition(string usageCode, string type, double amount, int level)
    {
        if (isTracking == true)
        {
            if (_toastAnalytics)
            {
                Debug.Log("AppTracker : Money Acquisition -> " + amount.ToString("N0"));
                GameAnalytics.traceMoneyAcquisition(usageCode, type, amount, level);
            }
        }
    }

    /// <summary>
    /// Toast only, mirroring TraceMoneyAcquisition.
    /// </summary>
    public static void TraceMoneyConsumption(string usageCode, string type, double amount, int level)
    {
        if (isTracking == true)
        {
            if (_toastAnalytics)
            {
                Debug.Log("AppTracker : Money Consumption -> " + amount.ToString("N0"));
                GameAnalytics.traceMoneyConsumption(usageCode, type, amount, level);
            }
        }
    }

    /// <summary>
    /// Toast receives every purchase; Adjust receives only the item codes listed in the switch
    /// below.
    /// </summary>
    public static void TracePurchase(string itemCode, float price, string currency, int level)
    {
        if (isTracking == true)
        {
            if (_toastAnalytics)
            {
                GameAnalytics.tracePurchase(itemCode, price, price, currency, level);
            }

            if (_adjust)
            {
                string token = null;
                // The i_ and a_ variants of each suffix map to the same token, and several
                // suffixes share a VIP tier (0004, 0008 and 0011 all give VIP_1); an unlisted code
                // sends nothing to Adjust but has already gone to Toast.
                switch (itemCode)
                {
                    case "i_10427_g_0001":
                    case "a_10427_g_0001":
                        token = "ADJUST_EVENT_TOKEN_PURCHASE_LOW";
                        break;

                    case "i_10427_g_0002":
                    case "a_10427_g_0002":
                        token = "ADJUST_EVENT_TOKEN_PURCHASE_MIDDLE";
                        break;

                    case "i_10427_g_0003":
                    case "a_10427_g_0003":
                        token = "ADJUST_EVENT_TOKEN_PURCHASE_HIGH";
                        break;

                    case "i_10427_g_0004":
                    case "a_10427_g_0004":
                    case "i_10427_g_0008":
                    case "a_10427_g_0008":
                    case "i_10427_g_0011":
                    case "a_10427_g_0011":
                        token = "ADJUST_EVENT_TOKEN_PURCHASE_VIP_1";
                        break;

                    case "i_10427_g_0005":
                    case "a_10427_g_0005":
                    case "i_10427_g_0009":
                    case "a_10427_g_0009":
                        token = "ADJUST_EVENT_TOKEN_PURCHASE_VIP_2";
                        break;

                    case "i_10427_g_0006":
                    case "a_10427_g_0006":
                    case "i_10427_g_0010":
                    case "a_10427_g_0010":
                        token = "ADJUST_EVENT_TOKEN_PURCHASE_VIP_3";
                        break;

                    case "i_10427_g_0007":
                    case "a_10427_g_0007":
                        token = "ADJUST_EVENT_TOKEN_PURCHASE_VIP_4";
                        break;
                }

                if (token != null) {
                    Debug.Log("Adjust : User Purchase -> " + itemCode);
                    AdjustEvent adjustEvent = new AdjustEvent(token);
                    // The revenue uses the caller's price and currency unchanged.
                    adjustEvent.setRevenue(price, currency);
                    Adjust.trackEvent(adjustEvent);
                }
            }
        }
    }

    /// <summary>
    /// Adjust only; it needs both tracking and a started Adjust.
    /// </summary>
    public static void TraceTutorialComplete() {
        if (isTracking == true && _adjust)
        {
            Debug.Log("Adjust : Tutorial Complete -> ");
            string token = "ADJUST_EVENT_TOKEN_TUTORIAL";
            AdjustEvent adjustEvent = new AdjustEvent(token);
            Adjust.trackEvent(adjustEvent);
        }
    }

    /// <summary>
    /// Toast only.
    /// </summary>
    public static void TraceFriendCount(int friendCount)
    {
        if (isTracking == true)
        {
            if (_toastAnalytics)
            {
                GameAnalytics.traceFriendCount(friendCount);
            }
        }
    }
}
