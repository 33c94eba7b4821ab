// Stands in for the game server (see GameServer.cs): the battle modes other than the quest: the event dungeon's and the
// intrusion's start (stamina taken, a battle uuid handed out), an intrusion invite accepted and a cleared one's reward,
// and each mode's clear, fail or end (event dungeon, daily dungeon, raid, boss dungeon, intrusion, dimension, arena):
// rewards from the mode's table row, the kept state moved on.
// The other modes' starts are the party calls' (PartyCalls.cs). Also the battle friends offered before a battle.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        private const int ArenaWinScore = 10, ArenaLoseScore = 5;

        private JObject ApplyBattleModesCalls(string api, User u, Dictionary<string, string> a)
        {
            switch (api)
            {
                case "EventDungeon/StartEventDungeon":
                {
                    // only a quest the user has opened (its own event row) is played; the row keeps the battle's uuid
                    JObject quest = TableRow("GdQuest", Arg(a, "dungeonId"));
                    JObject played = Row(u.List("UdEventDungeon"), "dungeonId", Arg(a, "dungeonId"));
                    if (quest == null || played == null)
                        return Code("1001");
                    JObject start = Start(u, (int?)quest["needStamina"] ?? 0);
                    if (start == null)
                        return Code("1032");
                    played["uuid"] = start["uuid"];
                    played.Remove("ended");
                    u.Data["battleUnits"] = PartyUnits(u, Arg(a, "partyId"));
                    return new JObject { ["UdQuestTemporary"] = new JArray(new JObject { ["uuid"] = start["uuid"], ["questId"] = quest["id"] }), ["UdEventDungeon"] = played.DeepClone() };
                }
                case "EventDungeon/ClearedEventDungeon":
                {
                    // the clear is counted and the event's next quest (questNext) opened to the user
                    JObject played = Ended(u, "UdEventDungeon", Arg(a, "uuid"));
                    if (played == null)
                        return Code("1053");
                    played["clearCount"] = ((int?)played["clearCount"] ?? 0) + 1;
                    played["clearType"] = 3;
                    JObject quest = TableRow("GdQuest", (string)played["dungeonId"]), next = TableRow("GdQuest", (string)quest["questNext"]);
                    if (next != null && Row(u.List("UdEventDungeon"), "dungeonId", (string)next["id"]) == null)
                        u.List("UdEventDungeon").Add(new JObject { ["sNo"] = u.SNo, ["scheduleId"] = played["scheduleId"], ["createDate"] = Now(), ["dungeonId"] = next["id"], ["clearType"] = 0, ["clearCount"] = 0 });
                    JObject answer = Rewards(u, quest);
                    answer["UdEventDungeon"] = u.List("UdEventDungeon").DeepClone();
                    return answer;
                }
                case "EventDungeon/FailedEventDungeon":
                    return Ended(u, "UdEventDungeon", Arg(a, "uuid")) == null ? Code("1053") : new JObject { ["ContinueDia"] = 0 };

                case "DailyDungeon/ClearedDailyDungeon2":
                    return Ended(u, "UdDailyDungeonSchedule", Arg(a, "uuid")) == null ? Code("1053") : Rewards(u, TableRow("GdDailyDungeon", Arg(a, "dungeonId")));
                case "DailyDungeon/FailedDailyDungeon2":
                    return Ended(u, "UdDailyDungeonSchedule", Arg(a, "uuid")) == null ? Code("1053") : new JObject();

                // the starts of the raid and the boss dungeon are the party calls' (PartyCalls.cs, which keep the raid under
                // way); only what the boss's end needs is kept here (the boss played), and the call goes on to them
                case "Raid/ClearedRaid":
                case "Raid/FailedRaid":
                {
                    // the raid of that uuid is ended; a clear pays its list row's rewards
                    JObject raid = u.Data["UdRaid"] as JObject;
                    if (raid == null || (string)raid["uuid"] != Arg(a, "uuid"))
                        return Code("1053");
                    u.Data.Remove("UdRaid");
                    if (api == "Raid/FailedRaid")
                        return new JObject();
                    JObject answer = Rewards(u, TableRow("GdRaidDungeonList", (string)raid["raidListId"]));
                    answer["UdRaid"] = raid;
                    return answer;
                }

                case "Boss/StartBoss":
                    u.Data["bossPlayed"] = Difficulty((int)Long(a, "difficultyType")) + "Boss0" + Long(a, "bossId");
                    return null;
                case "Boss/EndBoss":
                {
                    // the score is the damage dealt: the best one of each boss and their sum are kept
                    JObject state = u.Data["UdBoss"] as JObject;
                    if (state == null || (string)state["uuid"] != Arg(a, "uuid"))
                        return Code("1053");
                    string boss = (string)u.Data["bossPlayed"], difficulty = boss.Substring(0, boss.Length - 6);
                    state["maxScore" + boss] = Math.Max((int?)state["maxScore" + boss] ?? 0, (int)Long(a, "score"));
                    state["sumScore" + difficulty + "Boss"] = Enumerable.Range(1, 3).Sum(i => (int?)state["maxScore" + difficulty + "Boss0" + i] ?? 0);
                    state["uuid"] = null;
                    return new JObject { ["UdBoss"] = state.DeepClone() };
                }

                case "Intrusion/AcceptIntrusion":
                {
                    // an invited user joins another user's running intrusion: it lists, fights and is rewarded for it as its own
                    JObject intrusion;
                    lock (sync) { intrusion = users.Values.Where(o => o != u).Select(o => Row(o.List("UdIntrusion"), "uuid", Arg(a, "uuid"))).FirstOrDefault(i => i != null); }
                    if (intrusion == null || (string)intrusion["isClear"] != "N")
                        return Code("1101");
                    if (Row(u.List("IntrusionAccepted"), "uuid", Arg(a, "uuid")) == null)
                        u.List("IntrusionAccepted").Add(new JObject { ["uuid"] = intrusion["uuid"] });
                    return new JObject();
                }
                case "Intrusion/RewardIntrusion":
                {
                    // a cleared intrusion's reward (its dungeon row's gold) comes by mail to each user who fought it, once
                    JObject intrusion = Intrusion(u, Arg(a, "uuid"));
                    JObject[] fought = u.List("UdIntrusionMember").OfType<JObject>().Where(m => (string)m["uuid"] == Arg(a, "uuid")).ToArray();
                    if (intrusion == null || (string)intrusion["isClear"] != "Y" || fought.Length == 0 || Row(u.List("IntrusionRewarded"), "uuid", Arg(a, "uuid")) != null)
                        return Code("1101");
                    u.List("IntrusionRewarded").Add(new JObject { ["uuid"] = intrusion["uuid"] });
                    u.List("UdMail").Add(new JObject { ["uuid"] = "intrusion-" + intrusion["uuid"] + "-" + u.SNo, ["mailType"] = 2, ["mailSendNickname"] = "運営", ["mailTitle"] = "侵入ボスの報酬",
                        ["mailGold"] = TableRow("GdBossDungeonList", (string)intrusion["dungeonId"])?["rewardGold"] ?? 0, ["mailCreateDate"] = Now(), ["mailExpireDate"] = "2099-01-01T00:00:00" });
                    return new JObject { ["UdIntrusionMember"] = new JObject { ["uuid"] = intrusion["uuid"], ["sNo"] = u.SNo, ["score"] = fought.Sum(m => (int)m["score"]) },
                        ["rewardMailCount"] = 1 };
                }
                case "Intrusion/StartIntrusion":
                {
                    JObject intrusion = Intrusion(u, Arg(a, "uuid"));
                    if (intrusion == null || (int)intrusion["currentHp"] <= 0)
                        return Code("1101");
                    JObject member = new JObject { ["uuid"] = intrusion["uuid"], ["sNo"] = u.SNo, ["score"] = 0, ["battleUuid"] = Guid.NewGuid().ToString("N"), ["startDate"] = Now() };
                    u.List("UdIntrusionMember").Add(member);
                    return new JObject { ["UdIntrusion"] = intrusion.DeepClone(), ["UdIntrusionMember"] = member.DeepClone() };
                }
                case "Intrusion/EndIntrusion":
                {
                    // the damage dealt comes off the boss's shared HP; at 0 the intrusion is cleared
                    JObject intrusion = Intrusion(u, Arg(a, "uuid"));
                    JObject member = Row(u.List("UdIntrusionMember"), "battleUuid", Arg(a, "battleUuid"));
                    if (intrusion == null || member == null)
                        return Code("1053");
                    int damage = (int)Math.Min(Long(a, "damageScore"), (int)intrusion["currentHp"]);
                    member["score"] = (int)member["score"] + damage;
                    intrusion["currentHp"] = (int)intrusion["currentHp"] - damage;
                    intrusion["isClear"] = (int)intrusion["currentHp"] == 0 ? "Y" : "N";
                    JObject answer = Rewards(u, null);
                    answer["UdIntrusion"] = intrusion.DeepClone();
                    answer["UdIntrusionMember"] = new JArray(u.List("UdIntrusionMember").Where(m => (string)m["uuid"] == (string)intrusion["uuid"]).Select(m => m.DeepClone()));
                    return answer;
                }

                case "Dimension/ClearedDimension":
                case "Dimension/FailedDimension":
                {
                    // unitInfo: seq_alive_hp_mp per unit: the user's units on a clear, the enemy's five slots on a loss
                    JObject dimension = u.Data["UdDimension"] as JObject;
                    if (dimension == null || (string)dimension["uuid"] != Arg(a, "uuid"))
                        return Code("1103");
                    foreach (string[] info in (Arg(a, "unitInfo") ?? "").Split('&').Select(s => s.Split('_')).Where(s => s.Length == 4))
                    {
                        if (api == "Dimension/FailedDimension")
                        {
                            dimension["unit" + info[0] + "IsAlive"] = info[1];
                            dimension["unit" + info[0] + "Hp"] = int.Parse(info[2]);
                            dimension["unit" + info[0] + "Mp"] = int.Parse(info[3]);
                            continue;
                        }
                        JObject unit = Row(u.List("UdDimensionUnit"), "unitSeq", info[0]);
                        if (unit == null)
                            u.List("UdDimensionUnit").Add(unit = new JObject { ["unitSeq"] = long.Parse(info[0]) });
                        unit["isAlive"] = info[1];
                        unit["unitHp"] = int.Parse(info[2]);
                        unit["unitMp"] = int.Parse(info[3]);
                    }
                    // a clear opens the stage's chest (its next stage, taken by RewardDimension)
                    if (api == "Dimension/ClearedDimension")
                        dimension["dimensionId"] = TableRow("GdDimension", (string)dimension["dimensionId"])?["nextStageId"] ?? dimension["dimensionId"];
                    dimension["uuid"] = null;
                    return new JObject { ["UdDimension"] = dimension.DeepClone(), ["UdDimensionUnit"] = u.List("UdDimensionUnit").DeepClone() };
                }

                case "Friend/ListBattleFriend":
                {
                    // the other kept users with a unit, each offering its delegate unit (friendType 2: a guest)
                    JArray friends = new JArray(), units = new JArray();
                    List<User> others;
                    lock (sync) { others = users.Values.Where(o => o != u && o.List("UdUnit").Count > 0).ToList(); }
                    foreach (User other in others)
                    {
                        JObject unit = (JObject)(Row(other.List("UdUnit"), "unitSeq", (string)other.Info["userDelegateUnit"]) ?? other.List("UdUnit")[0]).DeepClone();
                        unit["friendSNo"] = other.SNo;
                        units.Add(unit);
                        friends.Add(new JObject { ["friendSNo"] = other.SNo, ["friendType"] = 2, ["nickname"] = other.Info["nickname"], ["userRank"] = other.Info["userRank"],
                            ["unitSeq"] = unit["unitSeq"], ["unitId"] = unit["unitId"], ["unitGrade"] = unit["unitGrade"], ["unitLevel"] = unit["unitLevel"] });
                    }
                    return new JObject { ["UdBattleFriendList"] = friends, ["UdBattleFriendUnit"] = units, ["UdBattleFriendEquip"] = new JArray() };
                }

                case "Arena/ClearedArena":
                case "Arena/FailedArena":
                {
                    // the score (kept as the party calls' arena ranking reads it) moves by a win or a loss
                    JObject arena = Arena(u);
                    if ((string)arena["uuid"] != Arg(a, "uuid"))
                        return Code("1053");
                    bool won = api == "Arena/ClearedArena";
                    int before = (int?)u.Data["arenaScore"] ?? 0;
                    arena[won ? "winCount" : "loseCount"] = (int)arena[won ? "winCount" : "loseCount"] + 1;
                    u.Data["arenaScore"] = Math.Max(0, before + (won ? ArenaWinScore : -ArenaLoseScore));
                    arena["uuid"] = null;
                    return new JObject { ["UdArena"] = arena.DeepClone(), ["userArenaScore"] = u.Data["arenaScore"], ["userArenaRanking"] = 0,
                        [won ? "appendArenaScore" : "spendArenaScore"] = Math.Abs((int)u.Data["arenaScore"] - before) };
                }
            }
            return null;
        }

        /// <summary>The battle of that uuid, ended (so it cannot be ended twice); null when there is none under way.</summary>
        private static JObject Ended(User u, string type, string uuid)
        {
            JObject row = Row(u.List(type), "uuid", uuid);
            if (row == null || row["ended"] != null)
                return null;
            row["ended"] = true;
            return row;
        }

        /// <summary>A clear's rewards from the mode's row (rewardGold, rewardRankExp, rewardUnitExp), given to the user and
        /// the party's units (those its start kept), each times a running booster's rate, in the fields of ClearedQuestResult.</summary>
        private JObject Rewards(User u, JObject row)
        {
            long gold = (row == null ? 0 : (long?)row["rewardGold"] ?? 0) * Boost(u, "gold") / 10000;
            JObject user = u.Info;
            AddGold(user, gold);
            long userExp = (long)user["userExp"];
            user["userExp"] = userExp + (row == null ? 0 : (long?)row["rewardRankExp"] ?? 0) * Boost(u, "exp") / 10000;
            int rankUp = Raise(user, "userRank", "userExp", "GdUserRankExp");
            // a rank-up fills the stamina to the new rank's max (the rank-up popup says so; the client takes UdStamina then)
            JObject stamina = (JObject)u.Data["UdStamina"];
            if (rankUp > 0)
                stamina["staminaPoint"] = Math.Max((long)stamina["staminaPoint"], (long)Rows("GdStaminaMax").First(r => (long)r["id"] == (long)user["userRank"])["staminaMax"]);
            long unitExp = (row == null ? 0 : (long?)row["rewardUnitExp"] ?? 0) * Boost(u, "exp") / 10000;
            JArray levelUps = new JArray();
            string[] party = ((string)u.Data["battleUnits"] ?? "").Split(',');
            foreach (JObject unit in u.List("UdUnit").Where(o => party.Contains((string)o["unitSeq"])))
            {
                long before = (long?)unit["unitExp"] ?? 0;
                unit["unitExp"] = before + unitExp;
                int levelUp = Raise(unit, "unitLevel", "unitExp", "GdUnitLevelExp");
                levelUps.Add(new JObject { ["unitSeq"] = unit["unitSeq"], ["unitLevel"] = unit["unitLevel"], ["levelUp"] = levelUp, ["unitExp"] = unit["unitExp"], ["unitPrevExp"] = before });
            }
            return new JObject { ["appendGold"] = gold, ["rewardUserGold"] = gold, ["UdUnit"] = u.List("UdUnit").DeepClone(), ["UnitLevelUp"] = levelUps,
                ["UserRankUp"] = new JObject { ["userRank"] = user["userRank"], ["userExp"] = user["userExp"], ["userPrevExp"] = userExp, ["rankUp"] = rankUp },
                ["RandomBox"] = new JObject { ["RandomBoxType"] = 0 }, ["rewardItem"] = new JObject(), ["rewardEquip"] = new JObject(), ["rewardScroll"] = new JObject() };
        }

        /// <summary>The rate of the user's exp or gold booster (UdBooster, in ten-thousandths: 20000 is the x2 the booster screen
        /// shows) while it runs, else 10000.</summary>
        private static long Boost(User u, string kind)
        {
            JObject booster = u.Data["UdBooster"] as JObject;
            return booster != null && (long?)booster[kind + "Booster"] > 0 && (DateTime)booster[kind + "BoosterTime"] > DateTime.Now ? (long)booster[kind + "Booster"] : 10000;
        }

        /// <summary>Raises the row's level while its EXP reaches the table's needExpSum for that level (and the table has the next); the levels raised.</summary>
        private int Raise(JObject row, string levelField, string expField, string table)
        {
            JArray levels = Rows(table);
            int raised = 0;
            JToken need;
            while ((need = levels.FirstOrDefault(r => (long)r["id"] == (long)row[levelField])) != null && levels.Any(r => (long)r["id"] == (long)row[levelField] + 1)
                && (long)row[expField] >= (long)need["needExpSum"])
            {
                row[levelField] = (long)row[levelField] + 1;
                raised++;
            }
            return raised;
        }

        /// <summary>The intrusion of that uuid the user fights: its own, or another user's that it accepted; null when there is none.</summary>
        private JObject Intrusion(User u, string uuid)
        {
            JObject own = Row(u.List("UdIntrusion"), "uuid", uuid);
            if (own != null || Row(u.List("IntrusionAccepted"), "uuid", uuid) == null)
                return own;
            lock (sync) { return users.Values.Select(o => Row(o.List("UdIntrusion"), "uuid", uuid)).FirstOrDefault(i => i != null); }
        }

        /// <summary>ListIntrusion's answer: the user's own intrusions, then those it accepted, less those it has been rewarded for.</summary>
        private JObject IntrusionsListed(User u)
        {
            return new JObject { ["UdIntrusion"] = new JArray(u.List("UdIntrusion").Concat(u.List("IntrusionAccepted").Select(i => Intrusion(u, (string)i["uuid"])))
                .Where(i => i != null && Row(u.List("IntrusionRewarded"), "uuid", (string)i["uuid"]) == null).Select(i => i.DeepClone())) };
        }

        /// <summary>Easy, Normal or Hard, as UdBoss names its counters, from a difficultyType (1-3).</summary>
        private static string Difficulty(int difficultyType)
        {
            return new[] { "Easy", "Normal", "Hard" }[Math.Max(0, Math.Min(2, difficultyType - 1))];
        }
    }
}
