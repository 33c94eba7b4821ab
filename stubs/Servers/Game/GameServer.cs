// Stands in for the game server (the peer of 005's NetworkManager): HTTP GET /{Area}/{Call}?k=v on
// 127.0.0.1:PORT, answered with JSON {"Code":"0","nonce":...,...} carrying the fields of the result class
// the client reads (NetworkManager.<Call>Result). Users live in memory, created at User/Login2 from
// Data/NewUser.json; the game tables are the Data/Gd*.json files (one array of rows each), served by
// GameData/ListGameData; GameData/GetVersion answers from Data/Version.json. Calls that change the user are
// applied (GameCalls.cs) so the next list shows them.
// Signatures are not checked; a signed call whose nonce is not the one handed out last gets code 6001.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer : IDisposable
    {
        /// <summary>A user: its rows by the client's type name ("UdUser" and "UdStamina" objects, "UdUnit", "UdItem", ... arrays).</summary>
        public class User
        {
            public string SNo;
            public string Nonce;
            public long LastSeq = 1000;
            public JObject Data;

            public JObject Info { get { return (JObject)Data["UdUser"]; } }

            public JArray List(string type)
            {
                JArray list = Data[type] as JArray;
                if (list == null)
                    Data[type] = list = new JArray();
                return list;
            }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private readonly List<string> calls = new List<string>();
        private readonly Random random = new Random();

        public int Port { get; private set; }
        public string DataDir { get; private set; }

        /// <summary>While set, GameData/GetVersion answers "maintenance" with this message, whatever Data/Version.json says.</summary>
        public string Maintenance { get; set; }

        /// <summary>Where each call and its answer's code are written, if set.</summary>
        public TextWriter Log { get; set; }

        /// <summary>While set, every call is answered 503, as by a server that is down for the moment.</summary>
        public bool Unavailable { get; set; }

        public static GameServer Start(int port, string dataDir = null)
        {
            GameServer server = new GameServer();
            server.Port = port;
            server.DataDir = dataDir ?? ServerFiles.Find("Game/Data");
            server.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            server.listener.Start();
            new Thread(server.Serve) { IsBackground = true, Name = "game" }.Start();
            return server;
        }

        /// <summary>The API paths received, in order.</summary>
        public List<string> Calls
        {
            get { lock (sync) { return new List<string>(calls); } }
        }

        public User Find(string sNo)
        {
            User user;
            lock (sync) { users.TryGetValue(sNo ?? "", out user); }
            return user;
        }

        /// <summary>Hands every user a new nonce without telling the client, as a session ended on the server would.</summary>
        public void ExpireNonces()
        {
            lock (sync) { foreach (User user in users.Values) user.Nonce = NewNonce(); }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    if (Unavailable)
                    {
                        context.Response.StatusCode = 503;
                        context.Response.Close();
                        continue;
                    }
                    string raw = context.Request.RawUrl;
                    int q = raw.IndexOf('?');
                    string api = (q < 0 ? raw : raw.Substring(0, q)).Trim('/');
                    JObject reply;
                    lock (sync)
                    {
                        calls.Add(api);
                        reply = Answer(api, ParseQuery(q < 0 ? "" : raw.Substring(q + 1)));
                    }
                    if (Log != null)
                        Log.WriteLine("game: {0} -> {1}", api, reply["Code"]);
                    byte[] body = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("game: " + e);
                    try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
                }
            }
        }

        /// <summary>k=v pairs as NetworkManager joins them; values the client escaped are unescaped.</summary>
        static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                // a key repeated (StartDimension's unitSeq, ClearedDimension's unitInfo) gives its values joined by '&'
                args[key] = args.ContainsKey(key) ? args[key] + "&" + value : value;
            }
            return args;
        }

        private JObject Answer(string api, Dictionary<string, string> args)
        {
            switch (api)
            {
                case "GameData/GetVersion":
                    return Ok(new JObject { ["Version"] = new JArray(Version()) });
                case "GameData/ListGameData":
                    return ListGameData(Arg(args, "tableName"));
                case "User/Login2":
                    return Login(Arg(args, "sNo"));
                case "User/UserInfo":
                {
                    // another user's nickname and rank: the nonce the call carries is its caller's, not that user's
                    User other = Find(Arg(args, "sNo"));
                    return other == null ? Code("1101") : Fill(ResultType(api), other, new JObject(), false);
                }
            }

            User user = Find(Arg(args, "sNo"));
            if (user == null)
                return Code("8001");
            Refill(user);
            string nonce;
            if (api != "User/ResetNonce" && args.ContainsKey("signature") && args.TryGetValue("nonce", out nonce) && nonce != user.Nonce)
                return Code("6001");

            JObject fields = Apply(api, user, args) ?? new JObject();
            JToken code;
            if (fields.TryGetValue("Code", out code))
                return Code((string)code);
            CountMissions(api, user, fields);
            JObject reply = Fill(ResultType(api), user, fields, IsListing(api));
            user.Nonce = NewNonce();
            reply["nonce"] = user.Nonce;
            return reply;
        }

        private JObject Login(string sNo)
        {
            if (string.IsNullOrEmpty(sNo))
                return Code("8001");
            User user = Find(sNo) ?? SignUp(sNo);
            Refill(user);
            user.Nonce = NewNonce();
            JObject reply = Fill(ResultType("User/Login2"), user, new JObject(), true);
            reply["nonce"] = user.Nonce;
            return reply;
        }

        /// <summary>A new user (Data/NewUser.json), as the first User/Login2 of that sNo makes.</summary>
        public User SignUp(string sNo)
        {
            User user = new User { SNo = sNo, Data = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "NewUser.json"))) };
            user.Data.Remove("created");
            user.Info["sNo"] = sNo;
            user.Info["shortSNo"] = Convert.ToBase64String(Encoding.ASCII.GetBytes(sNo.Length > 8 ? sNo.Substring(0, 8) : sNo));
            JObject stamina = (JObject)user.Data["UdStamina"];
            stamina["staminaTime"] = stamina["arenaTime"] = Now();
            lock (sync) { users[sNo] = user; }
            return user;
        }

        /// <summary>
        /// The version row from Data/Version.json: "state" 0 open, 1 maintenance (the "message" shown), 2 update (the store
        /// page is opened); "revision" the asset bundles' "cdnRevision:dataRevision". Read at each call, so an edit of the
        /// file takes at once; Maintenance, while set, overrides it.
        /// </summary>
        private JObject Version()
        {
            JObject v = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "Version.json")));
            return new JObject { ["id"] = 1, ["col1"] = Maintenance == null ? v["state"] + ":" + v["message"] : "1:" + Maintenance,
                ["col2"] = v["revision"], ["col3"] = v["revision"] };
        }

        /// <summary>RevGameData lists the tables (Data/Gd*.json, dated by their files); any other name gives that table's rows.</summary>
        private JObject ListGameData(string tableName)
        {
            if (tableName == "RevGameData")
            {
                JArray list = new JArray();
                foreach (string file in Directory.GetFiles(DataDir, "Gd*.json").OrderBy(f => f, StringComparer.Ordinal))
                    list.Add(new JObject {
                        ["tableName"] = Path.GetFileNameWithoutExtension(file),
                        ["lastUpdateTime"] = File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-dd'T'HH:mm:ss"),
                        ["hash"] = "" });
                return Ok(new JObject { ["list"] = list });
            }
            string table = Table(tableName);
            return table == null ? Code("1101") : Ok(new JObject { ["list"] = JArray.Parse(File.ReadAllText(table)) });
        }

        private string Table(string tableName)
        {
            return Directory.GetFiles(DataDir, "Gd*.json").FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), tableName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The rows of a game table (Data/&lt;name&gt;.json).</summary>
        public JArray Rows(string tableName)
        {
            string table = Table(tableName);
            return table == null ? new JArray() : JArray.Parse(File.ReadAllText(table));
        }

        /// <summary>NetworkManager.&lt;Call&gt;Result, or the class the client reads for the calls named otherwise.</summary>
        static Type ResultType(string api)
        {
            string name;
            if (!OtherResultNames.TryGetValue(api, out name))
                name = api.Substring(api.IndexOf('/') + 1) + "Result";
            return typeof(NetworkManager).GetNestedType(name, BindingFlags.Public);
        }

        static readonly Dictionary<string, string> OtherResultNames = new Dictionary<string, string>
        {
            { "Party/ListParty", "UserPartyListResult" },
            { "Party/ModifyParty", "ModifyUserPartyResult" },
            { "Town/StorageTownStructure", "BuildUpTownStructureResult" },
            { "DailyDungeon/ContentDailyDungeon2", "ContentDailyDungeonResult" },
            { "DailyDungeon/StartDailyDungeon2", "StartDailyDungeonResult" },
            { "DailyDungeon/ClearedDailyDungeon2", "ClearDailyDungeonResult" },
            { "DailyDungeon/FailedDailyDungeon2", "FailedDailyDungeonnResult" },
            { "Dimension/FailedDimension", "ClearedDimensionResult" },
        };

        /// <summary>Calls that list what the user has: their arrays carry the user's whole lists.</summary>
        static bool IsListing(string api)
        {
            string call = api.Substring(api.IndexOf('/') + 1);
            return new[] { "List", "Info", "Content", "Count", "Check", "User" }.Any(call.StartsWith);
        }

        /// <summary>
        /// The answer: each field of the result class from the given fields, else from the user: CurrentDate is now,
        /// an array of Ud rows is the user's list of that type (on listing calls; otherwise empty), an object is the
        /// user's object of that type, a plain value is the UdUser value of that name (remainUserX: userX).
        /// </summary>
        private JObject Fill(Type result, User user, JObject fields, bool listing)
        {
            JObject reply = new JObject { ["Code"] = "0" };
            if (result == null)
                return reply;
            foreach (FieldInfo f in result.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.DeclaringType == typeof(NetworkManager.APIResultData))
                    continue;
                JToken value;
                if (!fields.TryGetValue(f.Name, out value))
                    value = Value(f.Name, f.FieldType, user, listing);
                Type row = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
                if (value != null)
                    reply[f.Name] = row == typeof(UdUnit) ? Attributes(value.DeepClone()) : value;
            }
            return reply;
        }

        /// <summary>
        /// Units as the server sends them: with their attributes (unitStr, unitDex, unitInt, unitCon) from their GdUnit
        /// row, its base plus the growth for their grade and level (the sum UdUnit.DefaultValue makes), unless a call set them.
        /// </summary>
        private JToken Attributes(JToken units)
        {
            JArray table = Rows("GdUnit");
            foreach (JObject unit in units is JArray ? units.Children<JObject>().ToArray() : new[] { units as JObject })
            {
                JObject gd = unit == null ? null : (JObject)table.FirstOrDefault(r => (int)r["id"] == ((int?)unit["unitId"] ?? 0));
                if (gd == null || unit["unitStr"] != null)
                    continue;
                int level = (int?)unit["unitLevel"] ?? 1, grade = (int?)unit["unitGrade"] ?? (int)gd["unitGrade"];
                foreach (string a in new[] { "Str", "Dex", "Int", "Con" })
                {
                    Func<string, double> per = name => (double?)gd[a.ToLower() + name] ?? 0;
                    unit["unit" + a] = (int)Math.Round((double)gd["unit" + a] + (grade - (int)gd["unitGrade"]) * per("PerLimit")
                                                       + (level - 1) * (per("PerLv") + (grade - 1) * per("PerGrade")));
                }
            }
            return units;
        }

        static JToken Value(string name, Type type, User user, bool listing)
        {
            if (name == "CurrentDate")
                return Now();
            Type row = type.IsArray ? type.GetElementType()
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (row != null)
                return listing && user.Data[row.Name] is JArray ? user.Data[row.Name].DeepClone() : new JArray();
            if (user.Data[type.Name] is JObject)
                return user.Data[type.Name].DeepClone();
            if (type.IsPrimitive || type == typeof(string))
                return user.Info[name.StartsWith("remainUser") ? "user" + name.Substring(10) : name];
            return null;
        }

        static JObject Ok(JObject fields)
        {
            fields.AddFirst(new JProperty("Code", "0"));
            return fields;
        }

        static JObject Code(string code)
        {
            return new JObject { ["Code"] = code, ["message"] = "" };
        }

        static string Arg(Dictionary<string, string> args, string key)
        {
            string value;
            return args.TryGetValue(key, out value) ? value : null;
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss");
        }

        private string NewNonce()
        {
            return random.Next().ToString("x8") + random.Next().ToString("x8");
        }
    }
}
