// Stands in for the game server (see GameServer.cs): the town's calls. Buildings are bought at their GdTownMarket
// price and take GdTownStructure.buildUpTime to build; a level-up takes GdTownLevelUp's gold, materials and time;
// finishing early costs GdTownLevelUp.skipCostDia a started secPerSkip; a building produces
// GdTownStructureAbility.secPerCount a second, up to maxResourceCount. isConstruct "0" = under construction.
// Attendance: a login's first User/CheckAttention of a day answers Y and moves the user's calendar (UdAttention) on to
// the next day (GdAttention's nextId; after the last day the first again), whose reward is mailed; a second check that
// day answers N, as does every check before the tutorial's town step (18), whose end asks again
// (TownMgr._Tutorial_TownBuild).
// User/ContentAttention answers the calendar as it is.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        private JObject ApplyTownCalls(string api, User u, Dictionary<string, string> a)
        {
            if (api == "User/ContentAttention")
                return new JObject();
            if (api == "User/CheckAttention")
            {
                JObject seen = u.Data["UdAttention"] as JObject;
                string today = DateTime.Now.ToString("yyyyMMdd");
                if (seen != null && (string)seen["attentionDate"] == today || (int)u.Info["statusTutorial"] < 18)
                    return new JObject { ["isAttention"] = "N" };
                JObject last = seen == null ? null : TownRow("GdAttention", (long)seen["attentionId"]);
                JObject day = TownRow("GdAttention", last == null ? 1 : (long?)last["nextId"] ?? 0) ?? TownRow("GdAttention", 1);
                u.Data["UdAttention"] = new JObject { ["sNo"] = u.SNo, ["attentionId"] = day["id"], ["attentionDate"] = today, ["createDate"] = Now() };
                // the reward (eREWARD_TYPE 3 dia, 4 gold, 7 stamina, 8 friendship points, else an item id) in the mail
                // field and type the mailbox reads for it
                long type = (long)day["itemType"];
                string field = type == 3 ? "mailDiaBonus" : type == 4 ? "mailGold" : type == 7 ? "mailStamina" : type == 8 ? "mailFriendshipPoint" : "mailItem";
                JObject mail = new JObject { ["uuid"] = "attention-" + today, ["mailType"] = type == 3 ? 3 : type == 4 ? 2 : type == 7 ? 8 : type == 8 ? 1 : 4,
                    ["mailSendNickname"] = "運営", ["mailTitle"] = day["id"] + "日目の報酬", ["mailCreateDate"] = Now(), ["mailExpireDate"] = Now(30 * 86400L) };
                mail[field] = field == "mailItem" ? type + ":" + day["count"] : day["count"];
                u.List("UdMail").Add(mail);
                return new JObject { ["isAttention"] = "Y" };
            }
            if (!api.StartsWith("Town/") || api == "Town/InitTownStructure" || api.StartsWith("Town/List"))
                return null;
            JObject user = u.Info;
            JObject town = Row(u.List("UdTown"), "structureSeq", Arg(a, "structureSeq"));
            JObject structure = Row(u.List("UdTownStructure"), "structureSeq", Arg(a, "structureSeq"));
            if (api == "Town/BuyTownStructure")
            {
                JObject market = TownRow("GdTownMarket", Long(a, "structureId"));
                if (market == null)
                    return Code("1701");
                if ((long)user["userGold"] < ((long?)market["costGold"] ?? 0))
                    return Code("1006");
                user["userGold"] = (long)user["userGold"] - ((long?)market["costGold"] ?? 0);
                long time = (long?)TownRow("GdTownStructure", Long(a, "structureId"))["buildUpTime"] ?? 0;
                structure = Seq(u, new JObject { ["structureId"] = Long(a, "structureId"), ["nextStructureId"] = 0, ["isConstruct"] = time > 0 ? "0" : "1", ["sno"] = u.SNo }, "structureSeq");
                u.List("UdTownStructure").Add(structure);
                town = new JObject { ["position"] = Arg(a, "position"), ["structureSeq"] = structure["structureSeq"], ["endBuildUpTime"] = Now(time), ["lastGainTime"] = Produces(Long(a, "structureId")) ? Now(time) : "", ["sno"] = u.SNo };
                u.List("UdTown").Add(town);
                if ((int)user["statusTutorial"] == 18)
                    user["statusTutorial"] = 19;    // the tutorial's first building ends it, as the client counts it
                return new JObject { ["udTown"] = town, ["udTownStructure"] = structure };
            }
            if (structure == null)
                return Code("1701");
            JObject levelUp = TownRow("GdTownLevelUp", (long)structure["structureId"]) ?? new JObject();
            switch (api)
            {
                case "Town/BuildUpTownStructure":
                    town = new JObject { ["position"] = Arg(a, "position"), ["structureSeq"] = structure["structureSeq"], ["endBuildUpTime"] = Now(), ["lastGainTime"] = Produces((long)structure["structureId"]) ? Now() : "", ["sno"] = u.SNo };
                    u.List("UdTown").Add(town);
                    return new JObject { ["udTown"] = town };
            }
            if (town == null)
                return Code("1701");
            bool done = DateTime.Parse((string)town["endBuildUpTime"]) <= DateTime.Now;
            switch (api)
            {
                case "Town/MoveTownStructure":
                    town["position"] = Arg(a, "position");
                    return new JObject { ["udTown"] = town };
                case "Town/StorageTownStructure":
                    town.Remove();
                    return new JObject { ["udTown"] = town };
                case "Town/CompleteBuildUpTownStructure":
                case "Town/CompleteLevelUpTownStructure":
                    if (!done)
                        return Code("1066");
                    break;
                case "Town/ImmediateBuyTownStructure":
                case "Town/ImmediateLevelUpTownStructure":
                {
                    // one skipCostDia for each secPerSkip (begun) still to go, bonus dia first
                    double left = Math.Max(0, (DateTime.Parse((string)town["endBuildUpTime"]) - DateTime.Now).TotalSeconds);
                    long dia = (long)Math.Ceiling(left / Math.Max(1, (long?)levelUp["secPerSkip"] ?? 1)) * ((long?)levelUp["skipCostDia"] ?? 0);
                    long bonus = Math.Min(dia, (long)user["userDiaBonus"]);
                    if (bonus + (long)user["userDiaPay"] < dia)
                        return Code("1016");
                    user["userDiaBonus"] = (long)user["userDiaBonus"] - bonus;
                    user["userDiaPay"] = (long)user["userDiaPay"] - (dia - bonus);
                    town["endBuildUpTime"] = Now();
                    // a building finished early produces from now on
                    if (api == "Town/ImmediateBuyTownStructure" && (string)town["lastGainTime"] != "")
                        town["lastGainTime"] = Now();
                    break;
                }
                case "Town/CancelBuyTownStructure":
                    town.Remove();
                    structure.Remove();
                    return new JObject();
                case "Town/CancelLevelUpTownStructure":
                    structure["nextStructureId"] = 0;
                    structure["isConstruct"] = "1";
                    town["endBuildUpTime"] = Now();
                    return new JObject { ["udTown"] = town, ["udTownStructure"] = structure };
                case "Town/LevelUpTownStructure":
                {
                    if ((long)user["userGold"] < ((long?)levelUp["costGold"] ?? 0))
                        return Code("1006");
                    JArray items = new JArray();
                    for (int i = 1; i <= 5; i++)
                    {
                        JObject item = Row(u.List("UdItem"), "itemId", (string)levelUp["costItem0" + i + "Id"]);
                        long count = (long?)levelUp["costItem0" + i + "Count"] ?? 0;
                        if (count > 0 && (item == null || (long)item["itemCount"] < count))
                            return Code("1011");
                        if (count > 0)
                            items.Add(new JObject { ["itemId"] = item["itemId"], ["itemCount"] = (long)item["itemCount"] - count });
                    }
                    foreach (JObject item in items)
                        Row(u.List("UdItem"), "itemId", (string)item["itemId"])["itemCount"] = item["itemCount"];
                    user["userGold"] = (long)user["userGold"] - ((long?)levelUp["costGold"] ?? 0);
                    structure["nextStructureId"] = levelUp["nextStructureId"];
                    structure["isConstruct"] = "0";
                    town["endBuildUpTime"] = Now((long?)levelUp["structureLevelUpTime"] ?? 0);
                    return new JObject { ["udTown"] = town, ["udTownStructure"] = structure, ["UdItem"] = items };
                }
                case "Town/GainResourceTownStructure":
                {
                    JObject ability = TownRow("GdTownStructureAbility", (long)structure["structureId"]) ?? new JObject();
                    double seconds = (DateTime.Now - DateTime.Parse((string)town["lastGainTime"])).TotalSeconds;
                    long gain = (long)Math.Min((long?)ability["maxResourceCount"] ?? 0, seconds * ((double?)ability["secPerCount"] ?? 0));
                    if (gain < 1)
                        return Code("1070");
                    town["lastGainTime"] = Now();
                    string resource = (string)ability["productionResourceType"];
                    // 4 gold, 3 points (bonus dia), else the item of that id
                    if (resource == "4" || resource == "3")
                        user[resource == "4" ? "userGold" : "userDiaBonus"] = (long)user[resource == "4" ? "userGold" : "userDiaBonus"] + gain;
                    JObject answer = new JObject { ["udTown"] = town, ["gainCount"] = gain };
                    if (resource != "4" && resource != "3")
                        answer["UdItem"] = AddItem(u, int.Parse(resource), gain);
                    return answer;
                }
                default:
                    return null;
            }
            // finished: a level-up turns the building into its next one
            if (((long?)structure["nextStructureId"] ?? 0) != 0)
                structure["structureId"] = structure["nextStructureId"];
            structure["nextStructureId"] = 0;
            structure["isConstruct"] = "1";
            return new JObject { ["udTown"] = town, ["udTownStructure"] = structure };
        }

        private JObject TownRow(string table, long id)
        {
            return (JObject)Rows(table).FirstOrDefault(r => (long)r["id"] == id);
        }

        /// <summary>Whether the building produces (the client shows a bubble for any building with a lastGainTime).</summary>
        private bool Produces(long structureId)
        {
            return ((long?)(TownRow("GdTownStructureAbility", structureId) ?? new JObject())["productionResourceType"] ?? 0) != 0;
        }

        static string Now(long seconds)
        {
            return DateTime.Now.AddSeconds(seconds).ToString("yyyy-MM-dd'T'HH:mm:ss");
        }
    }
}
