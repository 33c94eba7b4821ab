// Stands in for the game server (see GameServer.cs): the party, formation, world map and battle-start calls
// (Quest/*, Formation/*, Arena/*): stamina is taken at a start and a battle uuid handed out; a scenario stage's
// clear opens the next quest, stage and zone; a formation upgrade is paid in gold from Data/GdFormationSet.json.
// The arena ranks the kept users by their arena score (the user's "arenaScore", 0 at first); its season reward
// (Data/GdRankingReward.json, dungeonType 2, by rank) comes by mail, once; a match takes an arena point and faces
// another kept user (the user itself when alone).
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
                case "Arena/ModifyArenaParty":
                {
                    long[] values = (Arg(a, "party") ?? "").Split('_').Select(v => long.Parse(v)).ToArray();
                    JObject party = new JObject { ["partyId"] = 6, ["formationId"] = values[0] };
                    for (int j = 1; j < values.Length; j++)
                        party["unitSeq0" + j] = values[j];
                    u.Data["UdArenaParty"] = party;
                    return new JObject { ["UdParty"] = party.DeepClone() };
                }
                case "Arena/ContentArena":
                {
                    Dictionary<string, JObject> ranking = ArenaRanking();
                    JObject own = ranking.Values.First(r => (string)r["sNo"] == u.SNo);
                    return new JObject { ["ArenaRankingMap"] = JObject.FromObject(ranking), ["ArenaFriendRankingMap"] = new JObject(), ["ArenaBeforeRankingMap"] = new JObject(),
                        ["UdArena"] = Arena(u), ["UdParty"] = u.Data["UdArenaParty"] ?? new JObject { ["partyId"] = 6 },
                        ["userArenaRanking"] = own["rank"], ["userArenaScore"] = own["score"], ["isReward"] = u.Data["arenaRewarded"] == null ? "Y" : "N" };
                }
                case "Arena/RewardArena":
                {
                    if (u.Data["arenaRewarded"] != null)
                        return Code("1257");
                    int rank = (int)ArenaRanking().Values.First(r => (string)r["sNo"] == u.SNo)["rank"];
                    JObject reward = Rows("GdRankingReward").OfType<JObject>().FirstOrDefault(r => (int)r["dungeonType"] == 2 && (int)r["rankValue1"] <= rank && rank <= (int)r["rankValue2"]);
                    if (reward == null)
                        return Code("1257");
                    u.Data["arenaRewarded"] = true;
                    u.List("UdMail").Add(new JObject { ["uuid"] = "arena-" + u.SNo, ["mailType"] = 1, ["mailSendNickname"] = "GM", ["mailTitle"] = "Arena reward",
                        ["mailGold"] = reward["reward1count"], ["mailCreateDate"] = Now(), ["mailExpireDate"] = "2099-01-01T00:00:00" });
                    return new JObject { ["SendMail"] = "Y" };
                }
                case "Arena/StartArena":
                {
                    JObject stamina = (JObject)u.Data["UdStamina"], arena = Arena(u);
                    if ((long)stamina["arenaPoint"] > 0)
                        stamina["arenaPoint"] = (long)stamina["arenaPoint"] - 1;
                    else if (Arg(a, "useDia") != "1")
                        return Code("1255");
                    else if (!Pay(u.Info, (long)TableRow("GdArena", "1")["costDia"]))
                        return Code("1006");
                    User target;
                    lock (sync) { target = users.Values.FirstOrDefault(o => o != u) ?? u; }
                    JObject targetRank = ArenaRanking().Values.First(r => (string)r["sNo"] == target.SNo);
                    arena["uuid"] = Guid.NewGuid().ToString("N");
                    arena["targetSNo"] = target.SNo;
                    JObject delegateUnit = Row(target.List("UdUnit"), "unitSeq", (string)target.Info["userDelegateUnit"]);
                    return new JObject { ["UdArena"] = arena.DeepClone(), ["targetSNo"] = target.SNo, ["targetRanking"] = targetRank["rank"], ["targetScore"] = targetRank["score"],
                        ["targetNickname"] = target.Info["nickname"], ["targetLeaderUnit"] = delegateUnit == null ? 0 : delegateUnit["unitId"], ["targetDelegateUnit"] = delegateUnit,
                        ["targetParty"] = target.Data["UdArenaParty"] ?? target.List("UdParty").FirstOrDefault(), ["targetFormation"] = target.List("UdFormation").FirstOrDefault(),
                        ["targetUnitList"] = target.List("UdUnit").DeepClone(), ["targetEquipList"] = target.List("UdEquip").DeepClone(),
                        ["targetTownList"] = target.List("UdTown").DeepClone(), ["targetTownStructureList"] = target.List("UdTownStructure").DeepClone() };
                }
            }
            return null;
        }

        /// <summary>The kept users by arena score, best first, keyed by rank.</summary>
        private Dictionary<string, JObject> ArenaRanking()
        {
            List<User> all;
            lock (sync) { all = users.Values.OrderByDescending(o => (int?)o.Data["arenaScore"] ?? 0).ToList(); }
            return all.Select((o, i) => new JObject { ["Index"] = i, ["sNo"] = o.SNo, ["rank"] = i + 1, ["score"] = (int?)o.Data["arenaScore"] ?? 0,
                ["nickname"] = o.Info["nickname"], ["delegateUnitId"] = (int?)(Row(o.List("UdUnit"), "unitSeq", (string)o.Info["userDelegateUnit"]) ?? new JObject())["unitId"] ?? 0 })
                .ToDictionary(r => ((int)r["rank"]).ToString());
        }

        private static JObject Arena(User u)
        {
            if (!(u.Data["UdArena"] is JObject))
                u.Data["UdArena"] = new JObject { ["sNo"] = u.SNo, ["winCount"] = 0, ["loseCount"] = 0 };
            return (JObject)u.Data["UdArena"];
        }

        /// <summary>Dia paid, the bonus dia first: false (nothing taken) when the user has too little.</summary>
        private static bool Pay(JObject user, long dia)
        {
            if ((long)user["userDiaBonus"] + (long)user["userDiaPay"] < dia)
                return false;
            long bonus = Math.Min(dia, (long)user["userDiaBonus"]);
            user["userDiaBonus"] = (long)user["userDiaBonus"] - bonus;
            user["userDiaPay"] = (long)user["userDiaPay"] - (dia - bonus);
            return true;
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
