// Stands in for the game server (see GameServer.cs): the missions. A call that a mission counts (Counted: its
// missionType, as the Mission texts tell them) moves the user's missions of that type on by one; those that reach their
// GdMissionGeneral/GdMissionPeriod count are cleared and named in the answer's MissionClearList. Period missions
// (UdMissionPeriod, one a GdMissionPeriod slot) start again each day, week or month (tabType 1, 2, 3). A cleared
// mission's reward (rewardType: 1 item, 2 equipment, 3 bonus dia, 4 gold, 5 unit, 6 scroll, 7 stamina, 8 friendship
// points) is the user's once; a general one then gives way to its next mission.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        /// <summary>The mission types each call counts: 101 and 103 quests cleared, 102 purchases in the item shop.</summary>
        static readonly Dictionary<string, int[]> Counted = new Dictionary<string, int[]>
        {
            { "Quest/ClearedQuest", new[] { 101, 103 } },
            { "Store/BuyItem", new[] { 102 } },
        };

        private JObject ApplyMissionCalls(string api, User u, Dictionary<string, string> a)
        {
            switch (api)
            {
                case "Mission/ListMissionPeriod":
                    Periods(u);
                    return new JObject();
                case "Mission/RewardMissionGeneral":
                {
                    JObject mission = Row(u.List("UdMissionGeneral"), "missionId", Arg(a, "missionId"));
                    JObject row = TableRow("GdMissionGeneral", Arg(a, "missionId"));
                    if (mission == null || row == null || (int)mission["isClear"] != 1)
                        return Code("1801");
                    mission.Remove();
                    JObject next = TableRow("GdMissionGeneral", (string)row["nextMissionId01"]);
                    if (next != null)
                        u.List("UdMissionGeneral").Add(new JObject { ["missionId"] = next["id"], ["missionType"] = next["missionType"], ["missionCount"] = 0, ["isClear"] = 0, ["tabType"] = next["tabType"] });
                    return Grant(u, (int)row["rewardType"], (int?)row["rewardId"] ?? 0, (int)row["rewardCount"]);
                }
                case "Mission/RewardMissionPeriod":
                {
                    JObject mission = Periods(u).OfType<JObject>().FirstOrDefault(m => (string)m["missionId"] == Arg(a, "missionId") && (string)m["missionType"] == Arg(a, "missionType"));
                    if (mission == null || (int)mission["isClear"] != 1 || (string)mission["isReward"] == "Y")
                        return Code("1801");
                    mission["isReward"] = "Y";
                    string slot = Slot(mission);
                    JObject row = TableRow("GdMissionPeriod", (string)mission["missionId"]);
                    return Grant(u, (int)row["rewardType" + slot], (int?)row["rewardId" + slot] ?? 0, (int)row["rewardCount" + slot]);
                }
            }
            return null;
        }

        /// <summary>A counted call's answer gets the missions it cleared (an empty list when none).</summary>
        private void CountMissions(string api, User u, JObject answer)
        {
            int[] types;
            if (!Counted.TryGetValue(api, out types))
                return;
            JArray cleared = new JArray();
            foreach (JObject mission in u.List("UdMissionGeneral").Concat(Periods(u)).OfType<JObject>().Where(m => types.Contains((int)m["missionType"]) && (int)m["isClear"] == 0))
            {
                mission["missionCount"] = (int)mission["missionCount"] + 1;
                JObject row = TableRow(mission["isReward"] == null ? "GdMissionGeneral" : "GdMissionPeriod", (string)mission["missionId"]);
                if ((int)mission["missionCount"] < (int)row[mission["isReward"] == null ? "missionCount" : "missionCount" + Slot(mission)])
                    continue;
                mission["isClear"] = 1;
                cleared.Add(new JObject { ["missionId"] = mission["missionId"], ["missionType"] = mission["missionType"] });
            }
            answer["MissionClearList"] = cleared;
        }

        /// <summary>The user's period missions, one for each GdMissionPeriod slot, made again when their day, week or month is over.</summary>
        private JArray Periods(User u)
        {
            Func<int, DateTime, string> period = (tab, d) => tab == 1 ? d.ToString("yyyyMMdd") : tab == 2 ? d.AddDays(-(int)d.DayOfWeek).ToString("yyyyMMdd") : d.ToString("yyyyMM");
            JArray missions = u.List("UdMissionPeriod");
            foreach (JObject row in Rows("GdMissionPeriod"))
                for (int i = 1; i <= 5; i++)
                {
                    int type = (int?)row["missionType0" + i] ?? 0, tab = (int)row["tabType"];
                    JObject mission = missions.OfType<JObject>().FirstOrDefault(m => (int)m["missionId"] == (int)row["id"] && (int)m["missionType"] == type);
                    if (type == 0 || mission != null && period(tab, (DateTime)mission["createDate"]) == period(tab, DateTime.Now))
                        continue;
                    if (mission != null)
                        mission.Remove();
                    missions.Add(new JObject { ["missionId"] = row["id"], ["tabType"] = tab, ["missionType"] = type, ["missionCount"] = 0, ["isClear"] = 0, ["isReward"] = "N", ["createDate"] = Now(), ["sno"] = u.SNo });
                }
            return missions;
        }

        /// <summary>The GdMissionPeriod slot ("01" ... "05") of a period mission's type.</summary>
        private string Slot(JObject mission)
        {
            JObject row = TableRow("GdMissionPeriod", (string)mission["missionId"]);
            return Enumerable.Range(1, 5).Select(i => "0" + i).First(s => (string)row["missionType" + s] == (string)mission["missionType"]);
        }

        /// <summary>A reward the user is given, and the answer's fields that tell it.</summary>
        private JObject Grant(User u, int type, int id, int count)
        {
            JObject user = u.Info, answer = new JObject { ["rewardUserGold"] = type == 4 ? count : 0, ["rewardUserDiaBonus"] = type == 3 ? count : 0 };
            string field = type == 3 ? "userDiaBonus" : type == 4 ? "userGold" : type == 8 ? "friendshipPoint" : null;
            if (field != null)
                user[field] = (long)user[field] + count;
            if (type == 7)
                u.Data["UdStamina"]["staminaPoint"] = (long)u.Data["UdStamina"]["staminaPoint"] + count;
            if (type == 1)
            {
                answer["UdItem"] = new JArray(AddItem(u, id, count));
                answer["rewardItem"] = new JObject { [id.ToString()] = count };
            }
            if (type == 6 && Row(u.List("UdScroll"), "scrollId", id.ToString()) == null)
                u.List("UdScroll").Add(new JObject { ["scrollId"] = id });
            if (type == 6)
                answer["rewardScroll"] = new JObject { [id.ToString()] = count };
            if (type == 2 || type == 5)
            {
                JObject row = TableRow(type == 2 ? "GdEquip" : "GdUnit", id.ToString());
                JArray made = new JArray(Enumerable.Range(0, count).Select(i => type == 2 ? NewEquip(u, row) : NewUnit(u, row)));
                foreach (JObject one in made)
                    u.List(type == 2 ? "UdEquip" : "UdUnit").Add(one);
                answer[type == 2 ? "UdEquip" : "UdUnit"] = made.DeepClone();
                answer[type == 2 ? "rewardEquip" : "rewardUnit"] = new JObject { [id.ToString()] = type == 2 ? made.Last["equipSeq"] : count };
            }
            return answer;
        }
    }
}
