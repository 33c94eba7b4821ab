// Stands in for the game server (see GameServer.cs): the shop area's calls: the item store, gacha, mail, friends,
// missions. Each applies its change to the user's rows and returns the answer fields not read from the user.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        private JObject ApplyShopCalls(string api, User u, Dictionary<string, string> a)
        {
            switch (api)
            {
                case "Store/ListItemStore":
                    return new JObject { ["GdItemStore"] = Rows("GdItemStore") };

                case "Mail/TotalRewardMailTab":
                {
                    // every mail of the tab's type, each claimed as Mail/RewardMail claims one
                    JObject[] mails = u.List("UdMail").OfType<JObject>().Where(m => (string)m["mailType"] == Arg(a, "rewardType")).ToArray();
                    JArray items = new JArray();
                    foreach (JObject mail in mails)
                        foreach (JToken item in (JArray)Apply("Mail/RewardMail", u, new Dictionary<string, string> { ["uuid"] = (string)mail["uuid"] })["UdItem"])
                            items.Add(item);
                    return new JObject { ["TotalRewardList"] = new JArray(mails), ["SuccessCount"] = mails.Length, ["FailedCount"] = 0, ["UdItem"] = items };
                }

                case "Mission/RewardMissionGeneral":
                {
                    // a cleared mission's reward is the user's; the mission gives way to its next one
                    JObject mission = Row(u.List("UdMissionGeneral"), "missionId", Arg(a, "missionId"));
                    JObject row = (JObject)Rows("GdMissionGeneral").FirstOrDefault(r => (string)r["id"] == Arg(a, "missionId"));
                    if (mission == null || row == null || (int)mission["isClear"] != 1)
                        return Code("1801");
                    string[] reward = { null, null, null, "userDiaBonus", "userGold", null, null, null, "friendshipPoint" };
                    string field = reward[(int)row["rewardType"]];
                    if (field != null)
                        u.Info[field] = (long)u.Info[field] + (long)row["rewardCount"];
                    JObject answer = new JObject { ["rewardUserGold"] = field == "userGold" ? row["rewardCount"] : 0, ["rewardUserDiaBonus"] = field == "userDiaBonus" ? row["rewardCount"] : 0 };
                    mission.Remove();
                    JObject next = (JObject)Rows("GdMissionGeneral").FirstOrDefault(r => (int)r["id"] == ((int?)row["nextMissionId01"] ?? 0));
                    if (next != null)
                        u.List("UdMissionGeneral").Add(new JObject { ["missionId"] = next["id"], ["missionType"] = next["missionType"], ["missionCount"] = 0, ["isClear"] = 0, ["tabType"] = next["tabType"] });
                    return answer;
                }
            }
            return null;
        }
    }
}
