// Stands in for the game server (see GameServer.cs): the party, formation, world map and battle-start calls
// (Quest/*, Formation/*, Arena/*): stamina is taken at a start and a battle uuid handed out; a scenario stage's
// clear opens the next quest, stage and zone; a formation upgrade is paid in gold from Data/GdFormationSet.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        private JObject ApplyPartyCalls(string api, User u, Dictionary<string, string> a)
        {
            switch (api)
            {
                case "Quest/StartQuest":
                {
                    JObject quest = TableRow("GdQuest", Arg(a, "questId"));
                    if (quest == null)
                        return Code("1001");
                    JObject start = Start(u, (int?)quest["needStamina"] ?? 0);
                    if (start != null)
                        start["UdQuestTemporary"] = new JArray(new JObject { ["uuid"] = start["uuid"], ["questId"] = quest["id"] });
                    return start ?? Code("1032");
                }
                case "Quest/ClearedQuest":
                {
                    JObject quest = TableRow("GdQuest", Arg(a, "questId"));
                    if (quest == null)
                        return Code("1001");
                    JObject stage = TableRow("GdStage", (string)quest["stageId"]);
                    JObject udQuest = Opened(u, "UdQuest", "questId", quest, stage);
                    udQuest["clearCount"] = (int)udQuest["clearCount"] + 1;
                    udQuest["clearType"] = 3;
                    JObject udStage = Opened(u, "UdStage", "stageId", stage, stage);
                    udStage["clearCount"] = (int)udStage["clearCount"] + 1;
                    udStage["clearType"] = 1;
                    // the next quest (and its stage and zone) is opened
                    JObject next = TableRow("GdQuest", (string)quest["questNext"]);
                    if (next != null)
                    {
                        JObject nextStage = TableRow("GdStage", (string)next["stageId"]);
                        Opened(u, "UdQuest", "questId", next, nextStage);
                        Opened(u, "UdStage", "stageId", nextStage, nextStage);
                        if (u.List("UdZone").OfType<JObject>().All(z => (int)z["zoneId"] != (int)nextStage["zoneId"]))
                            u.List("UdZone").Add(new JObject { ["zoneId"] = nextStage["zoneId"], ["clearCount"] = 0, ["clearType"] = 0 });
                        u.Data["UdMaxPlayed"] = new JObject { ["difficultyType"] = next["difficultyType"], ["zoneId"] = nextStage["zoneId"], ["stageId"] = nextStage["id"], ["questId"] = next["id"] };
                    }
                    JObject answer = new JObject();
                    foreach (string list in new[] { "UdZone", "UdStage", "UdQuest" })
                        answer[list] = u.List(list).DeepClone();
                    return answer;
                }
                case "Formation/UpgradeFormation":
                {
                    JObject formation = Row(u.List("UdFormation"), "formationId", Arg(a, "formationId"));
                    JObject set = formation == null ? null : TableRow("GdFormationSet", ((int)formation["formationId"] * 100 + (int)formation["formationLevel"]).ToString());
                    if (set == null || TableRow("GdFormationSet", ((int)set["id"] + 1).ToString()) == null)
                        return Code("1025");
                    JObject user = u.Info;
                    if ((long)user["userGold"] < ((long?)set["goldCost"] ?? 0))
                        return Code("1006");
                    user["userGold"] = (long)user["userGold"] - ((long?)set["goldCost"] ?? 0);
                    formation["formationLevel"] = (int)formation["formationLevel"] + 1;
                    return new JObject { ["UdFormation"] = formation.DeepClone() };
                }
            }
            return null;
        }

        /// <summary>A battle start: the stamina is taken and a uuid handed out; null when the stamina is short.</summary>
        private JObject Start(User u, int needStamina)
        {
            JObject stamina = (JObject)u.Data["UdStamina"];
            if ((long)stamina["staminaPoint"] < needStamina)
                return null;
            stamina["staminaPoint"] = (long)stamina["staminaPoint"] - needStamina;
            return new JObject { ["uuid"] = Guid.NewGuid().ToString("N") };
        }

        /// <summary>The user's row for a quest or stage (made, not yet cleared, if the user has none).</summary>
        private static JObject Opened(User u, string list, string key, JObject row, JObject stage)
        {
            JObject own = Row(u.List(list), key, (string)row["id"]);
            if (own == null)
            {
                own = new JObject { ["zoneId"] = stage["zoneId"], ["stageId"] = stage["id"], [key] = row["id"], ["battleCount"] = 0, ["clearCount"] = 0, ["clearType"] = 0 };
                u.List(list).Add(own);
            }
            return own;
        }

        private JObject TableRow(string table, string id)
        {
            return (JObject)Rows(table).FirstOrDefault(r => (string)r["id"] == id);
        }
    }
}
