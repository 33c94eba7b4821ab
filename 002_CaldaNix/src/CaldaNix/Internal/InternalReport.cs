/*
 * Builds login and error reports as flat string dictionaries and posts them as JSON to a collector
 * URL read from launching info, keeping undelivered ones in a local file. ReportIndex refreshes
 * the collector settings and checks the platform. It then builds sendDataDic from a basic-data
 * snapshot plus per-report fields, and either posts it in a coroutine or drops it, dumping
 * LNC_FAILED to the file. A successful LOGIN_COMPLETE post triggers resending every dumped line,
 * one at a time. Profiling records section timings during a login until LOGIN_COMPLETE,
 * LOGIN_FAILED or LNC_FAILED disposes it.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;

namespace CaldaNix.Internal
{
    internal class InternalReport
    {
        /// <summary>
        /// Level values used in indexLogLevelDic and matched case-insensitively against the
        /// collector's log level in IsLNCData.
        /// </summary>
        public const string ERROR = "ERROR";
        public const string DEBUG = "DEBUG";
        /// <summary>
        /// Index names go into the body field. The three LOGIN_ indices also get IDP data, and all
        /// but LOGIN_START and TICKET_RENEWAL_FAILED end profiling.
        /// </summary>
        public const string LOGIN_START = "LOGIN_START";
        public const string LOGIN_FAILED = "LOGIN_FAILED";
        public const string LOGIN_COMPLETE = "LOGIN_COMPLETE";
        public const string LNC_FAILED = "LNC_FAILED";
        public const string TICKET_RENEWAL_FAILED = "TICKET_RENEWAL_FAILED";

        /// <summary>
        /// Basic keys are filled once by CreateBasicData and copied into every report.
        /// </summary>
        private const string BASIC_DATA_KEY_LAUNCHING_ZONE = "LaunchingZone";
        private const string BASIC_DATA_KEY_PROJECT_VERSION = "projectVersion";
        private const string BASIC_DATA_KEY_LOG_TYPE = "logType";
        private const string BASIC_DATA_KEY_PLATFORM = "Platform";
        private const string BASIC_DATA_KEY_DEVICE_MODEL = "DeviceModel";
        private const string BASIC_DATA_KEY_UNIQUE_DEVICE_ID = "UniqueDeviceId";
        private const string BASIC_DATA_KEY_UUID = "UUID";
        private const string BASIC_DATA_KEY_RENRELIA_VERSION = "RENRELIAVersion";
        private const string BASIC_DATA_KEY_LOG_SOURCE = "logSource";
        private const string BASIC_DATA_KEY_LOG_VERSION = "logVersion";

        public const string SEND_DATA_KEY_TRANSACTION_ID = "TransactionId";
        /// <summary>
        /// Public so DumpFile can mark dumped reports with it.
        /// </summary>
        public const string SEND_DATA_KEY_IS_DELAYED_REPORT = "IsDelayedReport";
        private const string SEND_DATA_KEY_SERVICE_DOMAIN = "ServiceDomain";
        private const string SEND_DATA_KEY_PROJECT_NAME = "projectName";
        private const string SEND_DATA_KEY_USER_ID = "UserId";
        private const string SEND_DATA_KEY_BODY = "body";
        private const string SEND_DATA_KEY_LOG_LEVEL = "logLevel";
        private const string SEND_DATA_KEY_ERROR_CODE = "ErrorCode";
        private const string SEND_DATA_KEY_DEBUG_MESSAGE = "txtDebugMessage";
        private const string SEND_DATA_KEY_IDP = "IDP";
        private const string SEND_DATA_KEY_PROFILING = "Profiling";
        private const string SEND_DATA_KEY_CLIENT_LOG_TIME = "ClientLogTime";

        /// <summary>
        /// Created lazily by Instance. The constructor runs Init, so the basic data is a snapshot
        /// of OrangeGameInfo taken at first access.
        /// </summary>
        private static InternalReport instance;

        public string collectorUrl;
        /// <summary>
        /// Shared timing state for the current login. OrangeImpl turns it on, and a final login
        /// report disposes it.
        /// </summary>
        public Profiling profiling { get; set; }

        private string appKey;
        private string HSALogLevel;
        private string useFlag;
        private Dictionary<string, string> basicDataDic;
        /// <summary>
        /// Rebuilt for each report. SendHTTPPost captures it before yielding, and DuplicateValue
        /// reads whichever one was built last.
        /// </summary>
        private Dictionary<string, string> sendDataDic;
        private Dictionary<string, string> indexLogLevelDic;
        private DumpFile dumpFile;

        private InternalReport()
        {
            Init();
        }

        public static InternalReport Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new InternalReport();
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns the fixed level for a known index, or an empty string for any other; the level
        /// filter in IsLNCData never drops an empty level.
        /// </summary>
        public string RetrieveIndexLogLevel(string key)
        {
            if (indexLogLevelDic.ContainsKey(key))
            {
                return indexLogLevelDic[key];
            }

            return "";
        }

        /// <summary>
        /// Settings are refreshed first because both IsLNCData and the post use them. The report is
        /// built before the filter, so an LNC_FAILED that is not posted can still be dumped.
        /// </summary>
        public void ReportIndex(string level, string index, Dictionary<string, string> data, OrangeResult result)
        {
            SetLNCData();

            if (!CanReportable())
            {
                // A final login report that is not sent still ends that login's profiling.
                DisposeProfiling(index);
                return;
            }

            CreateSendData(level, index, data, result);

            // Dropped when a setting is missing, useFlag is not Y, or a DEBUG report meets an
            // ERROR collector level.
            if (!IsLNCData(level))
            {
                DisposeProfiling(index);
                // An LNC_FAILED that cannot be posted goes to the dump file, which is resent after
                // the next successful LOGIN_COMPLETE post.
                if (index.Equals(LNC_FAILED))
                {
                    dumpFile.SetLogDump(sendDataDic);
                }

                return;
            }

            // Posting runs as a coroutine started through OrangeObject.GetInstance(), so
            // ReportIndex returns before the outcome is known, and profiling for this index is
            // disposed in SendHTTPPost.
            Talvovik.OrangeObject.GetInstance().StartCoroutine(SendHTTPPost(index));
        }

        /// <summary>
        /// Rereads collectorUrl, appKey, HSALogLevel and useFlag on every report, so settings
        /// loaded after construction apply to later reports. Until all four are non-empty,
        /// IsLNCData drops every report.
        /// </summary>
        private void SetLNCData()
        {
            collectorUrl = LaunchingInfo.GetLaunchingInfoByKey("stabiliryServerurl");
            appKey = LaunchingInfo.GetLaunchingInfoByKey("appKey");
            HSALogLevel = LaunchingInfo.GetLaunchingInfoByKey(SEND_DATA_KEY_LOG_LEVEL);
            useFlag = LaunchingInfo.GetLaunchingInfoByKey("useFlag");
        }

        private void Init()
        {
            // DumpFile fixes its path under persistentDataPath here. Profiling starts with
            // canProfiling false until OrangeImpl enables it.
            dumpFile = new DumpFile();
            profiling = new Profiling();

            SetIndexLogLevel();
            CreateBasicData();
        }

        private void SetIndexLogLevel()
        {
            // Guarded so the table is built once, since a second round of Add calls would throw.
            if (indexLogLevelDic != null)
            {
                return;
            }

            indexLogLevelDic = new Dictionary<string, string>();
            indexLogLevelDic.Add(LOGIN_START, DEBUG);
            indexLogLevelDic.Add(LOGIN_FAILED, ERROR);
            indexLogLevelDic.Add(LOGIN_COMPLETE, DEBUG);
            indexLogLevelDic.Add(LNC_FAILED, ERROR);
            indexLogLevelDic.Add(TICKET_RENEWAL_FAILED, ERROR);
        }

        /// <summary>
        /// The report is captured before the first yield. A later ReportIndex call replaces
        /// sendDataDic, so the report to post, and to dump if the post fails, must be captured first.
        /// </summary>
        private IEnumerator SendHTTPPost(string index)
        {
            Dictionary<string, string> reportDataDic = sendDataDic;
            // LitJson writes the flat dictionary as one JSON object of string fields.
            string jsonString = LitJson.JsonMapper.ToJson(reportDataDic);

            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            Dictionary<string, string> postHeader = new Dictionary<string, string>();
            postHeader.Add("Content-Type", "application/json");

            // Passing a body makes WWW send a POST, here with a JSON content type.
            WWW www = new WWW(collectorUrl, encoding.GetBytes(jsonString), postHeader);

            yield return www;

            // Either outcome ends profiling for the final login indices. Only a LOGIN_COMPLETE
            // that reached the collector starts resending the dump file.
            if (www.isDone)
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    if (index.Equals(LOGIN_COMPLETE))
                    {
                        Talvovik.OrangeObject.GetInstance().StartCoroutine(SendDumpFileData());
                    }
                }
                else
                {
                    // A failed post is appended to the dump file with IsDelayedReport set, to be
                    // retried after a later successful LOGIN_COMPLETE.
                    dumpFile.SetLogDump(reportDataDic);
                }

                DisposeProfiling(index);
            }
        }

        /// <summary>
        /// Reading the list deletes the file at once, so each line is sent from memory. Lines that
        /// fail again are written to a new file and wait for the next LOGIN_COMPLETE.
        /// </summary>
        private IEnumerator SendDumpFileData()
        {
            List<string> dumpFileDataList = dumpFile.GetDumpFileListData();

            if (dumpFileDataList == null)
            {
                yield break;
            }

            // Sends strictly one line at a time: each SendDumpData, including its half-second
            // pause, finishes before the next line is taken.
            while (dumpFileDataList.Count > 0)
            {
                string jsonString = dumpFileDataList[0];
                dumpFileDataList.RemoveAt(0);

                yield return Talvovik.OrangeObject.GetInstance().StartCoroutine(SendDumpData(jsonString));
            }
        }

        private IEnumerator SendDumpData(string jsonString)
        {
            // Empty lines, such as the one after the final newline, are skipped with no pause.
            if (!string.IsNullOrEmpty(jsonString))
            {
                Dictionary<string, string> dumpDataDic = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(new LitJson.JsonReader(jsonString));

                // A dumped report may carry an empty projectName or ServiceDomain, which is filled
                // from the most recently built report. For example, an entry whose projectName is
                // empty gets the appKey of that report.
                DuplicateValue(dumpDataDic, SEND_DATA_KEY_PROJECT_NAME);
                DuplicateValue(dumpDataDic, SEND_DATA_KEY_SERVICE_DOMAIN);

                jsonString = LitJson.JsonMapper.ToJson(dumpDataDic);

                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                Dictionary<string, string> postHeader = new Dictionary<string, string>();
                postHeader.Add("Content-Type", "application/json");

                WWW www = new WWW(collectorUrl, encoding.GetBytes(jsonString), postHeader);

                // The file is already gone, so an entry the collector did not take is stored again.
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    dumpFile.SetLogDump(dumpDataDic);
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Only replaces a key that exists with a null or empty value. A missing key stays missing,
        /// and the copied value may itself be empty.
        /// </summary>
        private void DuplicateValue(Dictionary<string, string> dic, string duplicateIndex)
        {
            if (dic.ContainsKey(duplicateIndex) && string.IsNullOrEmpty(dic[duplicateIndex]))
            {
                dic[duplicateIndex] = sendDataDic[duplicateIndex];
            }
        }

        /// <summary>
        /// Ends profiling only for LOGIN_COMPLETE, LOGIN_FAILED and LNC_FAILED; LOGIN_START and
        /// TICKET_RENEWAL_FAILED leave the timings running.
        /// </summary>
        private void DisposeProfiling(string index)
        {
            if (CanSendProfiling(index) || index.Equals(LNC_FAILED))
            {
                profiling.Dispose();
            }
        }

        /// <summary>
        /// Values are read from OrangeGameInfo once, so later changes to these fields do not reach
        /// any report.
        /// </summary>
        private void CreateBasicData()
        {
            basicDataDic = new Dictionary<string, string>();
            basicDataDic.Add(BASIC_DATA_KEY_LAUNCHING_ZONE, OrangeGameInfo.Zone.ToString());
            basicDataDic.Add(BASIC_DATA_KEY_PROJECT_VERSION, OrangeGameInfo.GameVersion);
            basicDataDic.Add(BASIC_DATA_KEY_LOG_TYPE, OrangeGameInfo.GameNo.ToString());
            basicDataDic.Add(BASIC_DATA_KEY_PLATFORM, Application.platform.ToString());
            basicDataDic.Add(BASIC_DATA_KEY_DEVICE_MODEL, SystemInfo.deviceModel);
            basicDataDic.Add(BASIC_DATA_KEY_UNIQUE_DEVICE_ID, OrangeGameInfo.ClientUdid);
            basicDataDic.Add(BASIC_DATA_KEY_UUID, OrangeGameInfo.ClientUuid);
            basicDataDic.Add(BASIC_DATA_KEY_RENRELIA_VERSION, OrangeGameInfo.SdkVersion);
            basicDataDic.Add(BASIC_DATA_KEY_LOG_SOURCE, "renrelia-UnityStandalone");
            basicDataDic.Add(BASIC_DATA_KEY_LOG_VERSION, "v2");
        }

        /// <summary>
        /// Starts from a copy, so basicDataDic is never changed. Every field is added with Add, so
        /// custom data must not reuse a key already present, or Add throws. ClientLogTime is local
        /// time with milliseconds and offset, ending like 13:05:07.042 GMT+09:00.
        /// </summary>
        private void CreateSendData(string level, string index, Dictionary<string, string> customData, OrangeResult result)
        {
            sendDataDic = new Dictionary<string, string>(basicDataDic);
            sendDataDic.Add(SEND_DATA_KEY_SERVICE_DOMAIN, OrangeGameInfo.ServiceDomain);
            sendDataDic.Add(SEND_DATA_KEY_PROJECT_NAME, appKey);
            sendDataDic.Add(SEND_DATA_KEY_USER_ID, PlayerInfo.MemberNo.ToString());
            sendDataDic.Add(SEND_DATA_KEY_BODY, index);
            sendDataDic.Add(SEND_DATA_KEY_LOG_LEVEL, level);
            SetResult(result);
            SetLoginIndex(index);
            SetCustomData(customData);
            sendDataDic.Add(SEND_DATA_KEY_CLIENT_LOG_TIME, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff 'GMT'zzz"));
        }

        private void SetResult(OrangeResult result)
        {
            // Without a result, the code is 0(0x0) and no debug message is added.
            if (result == null)
            {
                sendDataDic.Add(SEND_DATA_KEY_ERROR_CODE, "0(0x0)");
                return;
            }

            // Writes the code in decimal and then in hex, so Code 300 gives 300(0x12C).
            sendDataDic.Add(SEND_DATA_KEY_ERROR_CODE, string.Format("{0}(0x{1})", result.Code.ToString(), result.Code.ToString("X")));
            sendDataDic.Add(SEND_DATA_KEY_DEBUG_MESSAGE, result.ToString());
        }

        private void SetLoginIndex(string index)
        {
            if (!IsLoginIndex(index))
            {
                return;
            }

            // IDP is the login type in lower case, added for all three login indices.
            sendDataDic.Add(SEND_DATA_KEY_IDP, OrangeGameInfo.LoginType.ToString().ToLower());

            // Only the final login reports carry timings. AddLoginType and GetJsonString use the
            // SectionTime made by an earlier BeginSection, and GetJsonString adds the Complete
            // total.
            if (CanSendProfiling(index))
            {
                profiling.AddLoginType();
                sendDataDic.Add(SEND_DATA_KEY_PROFILING, profiling.GetJsonString());
            }
        }

        private void SetCustomData(Dictionary<string, string> customData)
        {
            if (customData == null)
            {
                return;
            }

            foreach (var key in customData.Keys)
            {
                sendDataDic.Add(key, customData[key]);
            }
        }

        /// <summary>
        /// All four collector settings must be non-empty.
        /// </summary>
        private bool HasStabilityData()
        {
            return !string.IsNullOrEmpty(collectorUrl) && !string.IsNullOrEmpty(appKey)
                && !string.IsNullOrEmpty(HSALogLevel) && !string.IsNullOrEmpty(useFlag);
        }

        /// <summary>
        /// Reports come only from Standalone builds outside the editor; anywhere else nothing is
        /// built, posted or dumped.
        /// </summary>
        private bool CanReportable()
        {
            if (OrangeGameInfo.IsUnityEditor)
            {
                return false;
            }

            if (OrangeGameInfo.Platform != Talvovik.Platform.Standalone)
            {
                return false;
            }

            return true;
        }

        private bool IsLNCData(string indexLogLevel)
        {
            if (!HasStabilityData())
            {
                PrintStabilityData();

                OrangeLog.Debug("LncInfo is null for InternalReport.");
                return false;
            }

            // Compared case-insensitively, so both y and Y enable reporting.
            if (!useFlag.ToUpper().Equals("Y"))
            {
                OrangeLog.Warn("LognCrash is not set.");
                return false;
            }

            // Only an ERROR collector level filters anything. With HSALogLevel error, a DEBUG
            // report such as LOGIN_START is dropped, while LOGIN_FAILED passes; any other
            // collector level lets every report through.
            if (HSALogLevel.ToUpper().Equals(ERROR) && indexLogLevel.ToUpper().Equals(DEBUG))
            {
                OrangeLog.Debug("The reportIndex is ignored.");
                return false;
            }

            return true;
        }

        private bool IsLoginIndex(string index)
        {
            return index.Equals(LOGIN_START) ||
                index.Equals(LOGIN_COMPLETE) ||
                index.Equals(LOGIN_FAILED);
        }

        /// <summary>
        /// The indices that end a login attempt; they send profiling data and dispose it.
        /// </summary>
        private bool CanSendProfiling(string index)
        {
            return index.Equals(LOGIN_COMPLETE) || index.Equals(LOGIN_FAILED);
        }

        /// <summary>
        /// Logs the collector settings, plus customKey read directly, when the settings are
        /// incomplete.
        /// </summary>
        private void PrintStabilityData()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("========================================");
            sb.Append("\n");
            sb.Append("renreliaClient.stability.url:");
            sb.Append(collectorUrl);
            sb.Append("\n");
            sb.Append("renreliaClient.stability.appKey:");
            sb.Append(appKey);
            sb.Append("\n");
            sb.Append("renreliaClient.stability.logLevel:");
            sb.Append(HSALogLevel);
            sb.Append("\n");
            sb.Append("renreliaClient.stability.customKey:");
            sb.Append(LaunchingInfo.GetLaunchingInfoByKey("customKey"));
            sb.Append("\n");
            sb.Append("renreliaClient.stability.useFlag:");
            sb.Append(useFlag);
            sb.Append("\n");
            sb.Append("========================================");

            OrangeLog.Debug(sb.ToString());
        }
    }

    /// <summary>
    /// Stores undelivered reports as one JSON object per line in RENRELIALog.txt under
    /// persistentDataPath, and hands them back once for resending.
    /// </summary>
    internal class DumpFile
    {
        private string filePath = "";

        public DumpFile()
        {
            filePath = string.Format("{0}/RENRELIALog.txt", Application.persistentDataPath);
        }

        /// <summary>
        /// Returns null when there is no file. Otherwise it splits the text on newline and deletes
        /// the file and its .meta before returning, so the entries then exist only in the returned
        /// list.
        /// </summary>
        public List<string> GetDumpFileListData()
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            string text = File.ReadAllText(filePath);
            List<string> dumpDataList = new List<string>(text.Split('\n'));

            if (dumpDataList.Count == 0)
            {
                DestroyFile();
                return null;
            }

            DestroyFile();

            return dumpDataList;
        }

        private void DestroyFile()
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            string metaFilePath = string.Format("{0}.meta", filePath);
            if (File.Exists(metaFilePath))
            {
                File.Delete(metaFilePath);
            }
        }

        public void SetLogDump(Dictionary<string, string> sendDataDic)
        {
            // The folder may not exist yet; without it the write throws, and the report's profiling
            // is never cleared, so the next sign-in fails.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // The writer is opened before the size check, creating the file if needed.
            using (StreamWriter writer = File.Exists(filePath) ? File.AppendText(filePath) : File.CreateText(filePath))
            {
                // Stops appending once the file reaches 500 KB. GetFileSize truncates, so a file
                // of 511,999 bytes reads as 499 and is still written to.
                if (GetFileSize() >= 500)
                {
                    return;
                }

                // Sets the flag in the caller's dictionary itself, so the dumped JSON is marked as
                // a delayed report. A stored entry stored again already has it.
                sendDataDic[InternalReport.SEND_DATA_KEY_IS_DELAYED_REPORT] = "Y";
                writer.WriteLine(LitJson.JsonMapper.ToJson(sendDataDic));
                writer.Close();
            }
        }

        /// <summary>
        /// Size in whole kilobytes, rounded down: 1,500 bytes gives 1.
        /// </summary>
        private int GetFileSize()
        {
            FileInfo fileInfo = new FileInfo(filePath);
            return Convert.ToInt32(fileInfo.Length / 1024);
        }
    }

    /// <summary>
    /// Times named login sections from the first BeginSection until a final report disposes them.
    /// canProfiling gates BeginSection and EndSection, and Dispose drops the SectionTime and turns
    /// profiling off, so each login has to enable it again.
    /// </summary>
    internal class Profiling : IDisposable
    {
        public const string KEY_LH_CONNECTION = "LH";
        public const string KEY_LNC = "LNC";
        public const string KEY_IDP_LOGIN = "IDPLogin";
        public const string KEY_TOAST_WEB_AUTH = "ToastWeb";
        public const string KEY_RENRELIA_LOGIN = "Login";
        public const string KEY_LOGIN_COMPLETE = "Complete";
        private const string KEY_IDP_TYPE = "IDPType";

        public bool canProfiling { get; set; }
        private SectionTime sectionTime;

        public void BeginSection(string key)
        {
            if (!canProfiling)
            {
                return;
            }

            // The first section of a login creates the SectionTime, whose creation time marks the
            // start of the Complete total.
            if (sectionTime == null)
            {
                sectionTime = new Profiling.SectionTime();
            }

            sectionTime.BeginSection(key);
        }

        public void EndSection(string key)
        {
            if (!canProfiling)
            {
                return;
            }

            sectionTime.EndSection(key);
        }

        public void Dispose()
        {
            if (sectionTime == null)
            {
                return;
            }

            sectionTime.Dispose();
            sectionTime = null;
            canProfiling = false;
        }

        /// <summary>
        /// Adds IDPType, the lower-case login type, to the timings.
        /// </summary>
        public void AddLoginType()
        {
            sectionTime.AddValue(KEY_IDP_TYPE, OrangeGameInfo.LoginType.ToString().ToLower());
        }

        public string GetJsonString()
        {
            return sectionTime.ToString();
        }

        private bool isBeginLogin(string key)
        {
            return key.Equals(KEY_IDP_LOGIN) || key.Equals(KEY_RENRELIA_LOGIN);
        }

        internal class SectionTime : IDisposable
        {
            /// <summary>
            /// profilingDataDic holds finished values as strings; beginTimeDic holds start times by
            /// section key.
            /// </summary>
            private Dictionary<string, string> profilingDataDic;
            private Dictionary<string, System.DateTime> beginTimeDic;
            private System.DateTime profilingBeginTime;

            public SectionTime()
            {
                profilingDataDic = new Dictionary<string, string>();
                beginTimeDic = new Dictionary<string, System.DateTime>();
                profilingBeginTime = DateTime.Now;
            }

            public void Dispose()
            {
                profilingDataDic.Clear();
                beginTimeDic.Clear();

                profilingDataDic = null;
                beginTimeDic = null;
            }

            /// <summary>
            /// Add throws if the same section is begun twice before Dispose.
            /// </summary>
            public void BeginSection(string key)
            {
                beginTimeDic.Add(key, DateTime.Now);
            }

            public void EndSection(string key)
            {
                // An end without a matching begin records nothing. Ending the same section again
                // overwrites it with the later duration.
                if (beginTimeDic.ContainsKey(key))
                {
                    profilingDataDic[key] = GetRunningTime(beginTimeDic[key], DateTime.Now).ToString();
                }
            }

            public void AddValue(string key, string value)
            {
                profilingDataDic[key] = value;
            }

            public override string ToString()
            {
                // Complete is the milliseconds since the SectionTime was created. Because Add is
                // used, this can run only once per instance.
                profilingDataDic.Add(KEY_LOGIN_COMPLETE, GetRunningTime(profilingBeginTime, DateTime.Now).ToString());
                return LitJson.JsonMapper.ToJson(profilingDataDic);
            }

            private int GetRunningTime(DateTime startTime, DateTime currentTime)
            {
                // Rounds the elapsed milliseconds to an int: 1.5 seconds gives 1500.
                return Convert.ToInt32((currentTime - startTime).TotalMilliseconds);
            }
        }
    }
}
