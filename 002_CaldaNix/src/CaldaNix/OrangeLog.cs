/*
 * Writes log lines to the Unity console at four severities, filtered by the static LogLevel. In a
 * web player each line that is written is also echoed to the browser console through
 * JavascriptLog. Every method builds its text with MakeLogString, which puts an optional component
 * tag and an optional class-and-method tag in front of the message.
 */
using UnityEngine;
using EVDANO.Renrelia;

namespace CaldaNix
{
    public class OrangeLog
    {
        static public LogLevelType LogLevel { get; set; }
        static public string ComponentName { get; set; }

        /*
         * Log
         */
        static private void JavascriptLog(string msg)
        {
            Application.ExternalCall("console.log", msg);
        }

        /// <summary>
        /// Example: ComponentName "Net", a classObj of type Loader, methodName "Run" and message
        /// "done" give "[Net][Loader::Run] done". With classObj null, the method part becomes
        /// "[::Run] ". With no component, class or method, log_str stays null, and concatenating
        /// null with the message yields just the message.
        /// </summary>
        static private string MakeLogString(string message, object classObj, string methodName)
        {
            string log_str = null;

            //component name
            if( ComponentName != null && ComponentName.Length > 0 )
                log_str = string.Format("[{0}]", ComponentName);

            if(classObj != null)
            {
                log_str += string.Format( "[{0}", classObj.GetType().Name);
                if(methodName == null || methodName.Length == 0)
                {
                    log_str += "] ";
                }
                else
                {
                    log_str += string.Format( "::{0}] ", methodName);
                }
            }
            else if(methodName != null && methodName.Length > 0)
                log_str += string.Format( "[::{0}] ", methodName);

            log_str += message;

            return log_str;
        }

        static public void Debug(string message, object classObj=null, string methodName=null)
        {
            // Debug prints only at DEBUG, Info also prints at INFO, and Warn also prints at WARN.
            // Any other LogLevel value silences all three, while Error has no level check and
            // always writes.
            if(LogLevel != LogLevelType.DEBUG)
                return;

            string log_str = MakeLogString(message, classObj, methodName);
            UnityEngine.Debug.Log(log_str);

            if( UnityEngine.Application.isWebPlayer )
                OrangeLog.JavascriptLog(log_str);
        }

        static public void Info(string message, object classObj=null, string methodName=null)
        {
            if(!(LogLevel == LogLevelType.DEBUG || LogLevel == LogLevelType.INFO))
                return;

            string log_str = MakeLogString(message, classObj, methodName);
            UnityEngine.Debug.Log(log_str);

            if( UnityEngine.Application.isWebPlayer )
                OrangeLog.JavascriptLog(log_str);
        }

        static public void Warn(string message, object classObj=null, string methodName=null)
        {
            if(!(LogLevel == LogLevelType.DEBUG || LogLevel == LogLevelType.INFO || LogLevel == LogLevelType.WARN))
                return;

            string log_str = MakeLogString(message, classObj, methodName);
            UnityEngine.Debug.LogWarning(log_str);

            if( UnityEngine.Application.isWebPlayer )
                OrangeLog.JavascriptLog(log_str);
        }

        static public void Error(string message, object classObj=null, string methodName=null)
        {
            string log_str = MakeLogString(message, classObj, methodName);
            UnityEngine.Debug.LogError(log_str);

            if( UnityEngine.Application.isWebPlayer )
                OrangeLog.JavascriptLog(log_str);
        }
    }
}
