/*
 * Receives push notifications through the RENRELIAMessage listener interface. It shows the text
 * from "body", or else from "content", through EvriViaUIManager and logs every key and value. Init
 * registers this instance as the listener and enables push with itself as the callback.
 * OnPushNotificationSet then logs the result of that request.
 */
using UnityEngine;
using System.Collections.Generic;

public class RENRELIANotification : MonoBehaviour, RENRELIAMessage.RENRELIAReceivePushNotificationListener, RENRELIAMessage.RENRELIASetPushNotificationCB
{
    private bool _init = false;
    
    void RENRELIAMessage.RENRELIAReceivePushNotificationListener.OnPushNotificationReceive(Dictionary<string, string> pushData)
    {
        Debug.Log("========================================================================");

        string message = string.Empty;
        if (pushData != null)
        {
            // "body" takes precedence; "content" is used only when there is no "body".
            if (pushData.ContainsKey("body"))
            {
                message = pushData["body"];
            }
            else if (pushData.ContainsKey("content"))
            {
                message = pushData["content"];
            }
        }

        // A null payload, or one with neither key or an empty text, shows nothing but is still
        // logged below.
        if (!string.IsNullOrEmpty(message))
        {
            EvriViaUIManager.Inst.ShowPushNotification(message);
        }

        if (pushData != null)
        {
            foreach (KeyValuePair<string, string> elem in pushData)
            {
                Debug.Log("Key - " + elem.Key + "    value - " + elem.Value);
            }
        }

        Debug.Log("========================================================================");
    }
    
    /// <summary>
    /// Inst returns this one instance, which is created when the type is initialised rather than
    /// found on a GameObject.
    /// </summary>
    static RENRELIANotification inst = new RENRELIANotification();    
    public static RENRELIANotification Inst
    {
        get
        {
            return inst;
        }
    }

    /// <summary>
    /// Registers at most once. On the JP live server it returns before setting _init, so
    /// every call checks again and never registers.
    /// </summary>
    public void Init()
    {
        if (_init)
        {
            return;
        }

        if (EvriViaConfiguration.server == EvriViaConfiguration.Server.HangameJP_LiveServer)
        {
            return;
        }

        // _init is set before registering, so a later call returns early.
        _init = true;
        RENRELIAMessage.AddPushNotificationReceiveListener(this);
        RENRELIAMessage.SetPushNotification(true, this);
    }

    public void OnPushNotificationSet(RENRELIAResult result)
    {
        // A successful result logs its message and codes at error level; a failure logs its code
        // and message at normal level.
        if (result.IsSuccess())
        {
            Debug.LogError("GetMessage - " + result.GetMessage());
            Debug.LogError("GetHashCode - " + result.GetHashCode());
            Debug.LogError("GetDetailCode - " + result.GetDetailCode());
        }
        else
        {
            Debug.Log(string.Format("Error Code : {0} , msg : {1}", result.GetCode(), result.GetMessage()));
        }
    }
}
