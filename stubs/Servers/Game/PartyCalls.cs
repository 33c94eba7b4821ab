// Stands in for the game server (see GameServer.cs): the party, formation, world map and battle-start calls
// (Quest/*, Formation/*, DailyDungeon/*, EventDungeon/*, Raid/*, Boss/*, Dimension/*, Arena/*, Intrusion/ListIntrusion and ContentIntrusion): stamina is taken at a start, a battle uuid handed out and the party's units kept for the clear's unit EXP (and counted up at every call, as the client counts it); a scenario stage's
// clear opens the next quest, stage and zone; lost quests bring the intrusion bosses (Data/GdIntrusion.json); a formation upgrade is paid in gold from Data/GdFormationSet.json.
// The arena ranks the kept users by their arena score (the user's "arenaScore", 0 at first), and the user with its friends apart, the boss dungeon those of each
// difficulty by their boss score there; each season reward (Data/GdRankingReward.json by dungeonType and rank) comes by mail, once; an arena
// match takes an arena point and faces another kept user with an arena party (the user itself when there is none).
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
                    u.Data["battleUnits"] = PartyUnits(u, Arg(a, "partyId"));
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
                case "Quest/FailedQuest":
                    // a lost quest is a humiliation point (UdUser.intrusionPoint), counted toward the level's boss
                    u.Info["intrusionPoint"] = (int)u.Info["intrusionPoint"] + 1;
                    return new JObject();
                case "Intrusion/ListIntrusion":
                {
                    // once the points reach the level's (Data/GdIntrusion.json), the level's boss
                    // intrudes for a day: the head of the dungeon's monster group, with that NPC's HP
                    JObject user = u.Info;
                    user["intrusionId"] = Math.Max(1, (int)user["intrusionId"]);
                    JObject level = TableRow("GdIntrusion", (string)user["intrusionId"]);
                    if (level == null || (int)user["intrusionPoint"] < (int)level["intrusionPoint"] || u.List("UdIntrusion").OfType<JObject>().Any(i => (string)i["isClear"] == "N"))
                        return IntrusionsListed(u);
                    JObject dungeon = TableRow("GdBossDungeonList", (string)level["dungeonId"]), group = TableRow("GdMonsterGroup", (string)dungeon["monsterGroup"]);
                    JObject boss = TableRow("GdNpc", (string)group["npcId_0" + group["npcHead"]]);
                    string end = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd'T'HH:mm:ss");
                    u.List("UdIntrusion").Add(new JObject { ["uuid"] = Guid.NewGuid().ToString("N"), ["sNo"] = u.SNo, ["dungeonId"] = dungeon["id"], ["bossId"] = boss["id"],
                        ["intrusionId"] = level["id"], ["endDate"] = end, ["rewardDate"] = end, ["totalHp"] = boss["healthPoint"], ["currentHp"] = boss["healthPoint"], ["isClear"] = "N" });
                    user["intrusionPoint"] = 0;
                    return IntrusionsListed(u);
                }
                case "Intrusion/ContentIntrusion":
                {
                    // the intrusion and its members as the panel shows them (the user and each other user who has fought it,
                    // with its damage so far and delegate unit)
                    JObject intrusion = Intrusion(u, Arg(a, "uuid"));
                    if (intrusion == null)
                        return Code("1101");
                    List<User> members;
                    lock (sync) { members = users.Values.Where(o => o == u || o.List("UdIntrusionMember").Any(m => (string)m["uuid"] == (string)intrusion["uuid"])).ToList(); }
                    return new JObject { ["UdIntrusion"] = intrusion.DeepClone(), ["UdIntrusionMemberDomain"] = new JArray(members.Select(o =>
                    {
                        JObject unit = Row(o.List("UdUnit"), "unitSeq", (string)o.Info["userDelegateUnit"]) ?? new JObject();
                        return new JObject { ["uuid"] = intrusion["uuid"], ["sNo"] = o.SNo, ["nickname"] = o.Info["nickname"], ["userRank"] = o.Info["userRank"],
                            ["score"] = o.List("UdIntrusionMember").Where(m => (string)m["uuid"] == (string)intrusion["uuid"]).Sum(m => (int)m["score"]),
                            ["userDelegateUnit"] = o.Info["userDelegateUnit"], ["unitId"] = unit["unitId"], ["unitLevel"] = unit["unitLevel"], ["unitGrade"] = unit["unitGrade"] };
                    })) };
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
                case "DailyDungeon/ContentDailyDungeon2":
                    return new JObject { ["dayOfWeek"] = (int)DateTime.Now.DayOfWeek, ["PlayDate"] = DateTime.Now.ToString("yyyyMMdd") };
                case "DailyDungeon/StartDailyDungeon2":
                {
                    JObject dungeon = TableRow("GdDailyDungeon", Arg(a, "dungeonId"));
                    JObject schedule = dungeon == null ? null : (JObject)Rows("GdDailyDungeonSchedule").FirstOrDefault(r => (int)r["dungeonInfo"] == (int)dungeon["groupNo"]);
                    if (schedule == null)
                        return Code("1001");
                    // one row a dungeon type: today's plays, up to Data/GdDailyDungeonPlayCount.json
                    string today = DateTime.Now.ToString("yyyyMMdd");
                    JObject played = Row(u.List("UdDailyDungeonSchedule"), "dungeonType", (string)schedule["dungeonType"]);
                    int count = played != null && (string)played["playDate"] == today ? (int)played["playCount"] : 0;
                    JObject limit = (JObject)Rows("GdDailyDungeonPlayCount").FirstOrDefault(r => (int)r["dungeonType"] == (int)schedule["dungeonType"]);
                    if (limit != null && count >= (int)limit["playCount"])
                        return Code("1265");
                    JObject start = Start(u, (int?)dungeon["needStamina"] ?? 0);
                    if (start == null)
                        return Code("1032");
                    played?.Remove();
                    played = new JObject { ["sNo"] = u.SNo, ["dungeonType"] = schedule["dungeonType"], ["playDate"] = today, ["playCount"] = count + 1,
                        ["uuid"] = start["uuid"], ["startDate"] = Now(), ["dungeonId"] = dungeon["id"] };
                    u.List("UdDailyDungeonSchedule").Add(played);
                    return new JObject { ["UdDailyDungeonSchedule"] = played.DeepClone() };
                }
                case "Raid/ContentRaid":
                    return new JObject { ["CurrentWeek"] = DateTime.Now.ToString("yyyyMMdd") };
                case "Raid/StartRaid":
                {
                    JObject raid = TableRow("GdRaidDungeonList", Arg(a, "raidListId"));
                    if (raid == null)
                        return Code("1001");
                    JObject start = Start(u, (int?)raid["needStamina"] ?? 0);
                    u.Data["battleUnits"] = Arg(a, "unitSeq");
                    return start == null ? Code("1032") : new JObject { ["UdRaid"] = (u.Data["UdRaid"] = new JObject { ["uuid"] = start["uuid"], ["raidId"] = Long(a, "raidId"), ["raidListId"] = raid["id"], ["startDate"] = Now() }).DeepClone() };
                }
                case "Boss/ContentBoss":
                {
                    // the week's boss, the user's difficulty, and each difficulty's ranking: its players and the user's place (0: not in it)
                    JToken bossId = WeekBoss()["id"];
                    JObject answer = new JObject { ["UdRaidInfo"] = new JObject { ["id"] = bossId, ["bossId"] = bossId, ["currentWeek"] = DateTime.Now.ToString("yyyyMMdd") },
                        ["UdBoss"] = Boss(u).DeepClone(), ["difficultyType"] = BossDifficulty(u), ["isReward"] = u.Data["rewarded1"] == null ? "Y" : "N" };
                    for (int d = 1; d <= 3; d++)
                    {
                        List<User> ranking = BossRanking(d);
                        answer["totalUserCount" + Difficulty(d)] = ranking.Count;
                        answer["userRanking" + Difficulty(d)] = ranking.IndexOf(u) + 1;
                    }
                    return answer;
                }
                case "Boss/RewardBoss":
                {
                    int difficulty = BossDifficulty(u);
                    return RewardMail(u, 1, BossRanking(difficulty).IndexOf(u) + 1, difficulty);
                }
                case "Boss/ListTop100Boss":
                {
                    JArray top = new JArray(BossRanking((int)Long(a, "difficultyType")).Take(100).Select(o => { JObject row = (JObject)Boss(o).DeepClone(); row["nickname"] = o.Info["nickname"];
                        row["unitId"] = (Row(o.List("UdUnit"), "unitSeq", (string)o.Info["userDelegateUnit"]) ?? new JObject { ["unitId"] = 0 })["unitId"]; return row; }));
                    return new JObject { ["listTop100"] = top, ["difficultyType"] = Long(a, "difficultyType") };
                }
                case "Boss/StartBoss":
                {
                    JObject dungeon = TableRow("GdBossDungeonList", Arg(a, "bossListId"));
                    if (dungeon == null)
                        return Code("1001");
                    JObject start = Start(u, (int?)dungeon["needStamina"] ?? 0);
                    if (start == null)
                        return Code("1032");
                    // the plays of the boss at its place (bossId 1..3) in the difficulty (1 easy, 2 normal, 3 hard)
                    string level = new[] { "Easy", "Normal", "Hard" }[Math.Max(1, Math.Min(3, (int)Long(a, "difficultyType"))) - 1];
                    JObject boss = Boss(u);
                    boss["uuid"] = start["uuid"];
                    boss["play" + level + "Boss0" + Long(a, "bossId")] = ((int?)boss["play" + level + "Boss0" + Long(a, "bossId")] ?? 0) + 1;
                    boss["totalPlay" + level + "Boss"] = ((int?)boss["totalPlay" + level + "Boss"] ?? 0) + 1;
                    return new JObject { ["UdBoss"] = boss.DeepClone() };
                }
                case "Dimension/ContentDimension":
                    return new JObject { ["UdDimension"] = Dimension(u).DeepClone(), ["IsReset"] = "N", ["remainCreateTime"] = 86400 };
                case "Dimension/StartDimension":
                {
                    JObject dimension = Dimension(u), stage = TableRow("GdDimension", (string)dimension["dimensionId"]);
                    if ((int)stage["stageType"] != 1)
                        return Code("1103");
                    JObject start = Start(u, (int?)stage["needStamina"] ?? 0);
                    if (start == null)
                        return Code("1032");
                    dimension["uuid"] = start["uuid"];
                    dimension["startDate"] = Now();
                    return new JObject { ["UdDimension"] = dimension.DeepClone() };
                }
                case "Dimension/RewardDimension":
                {
                    // the chest of a cleared stage: its gold, and the next stage opened
                    JObject dimension = Dimension(u), chest = TableRow("GdDimension", (string)dimension["dimensionId"]);
                    if ((int)chest["stageType"] != 2)
                        return Code("1103");
                    JObject stage = (JObject)Rows("GdDimension").First(r => (int)r["nextStageId"] == (int)chest["id"]);
                    long gold = (long?)stage["rewardGold"] ?? 0;
                    AddGold(u.Info, gold);
                    dimension["dimensionId"] = (int)chest["nextStageId"] == 0 ? 1 : (int)chest["nextStageId"];
                    return new JObject { ["UdDimension"] = dimension.DeepClone(), ["rewardUserGold"] = gold, ["rewardItem"] = new JObject(), ["SendMail"] = "N" };
                }
                case "EventDungeon/ContentEventDungeon":
                    // each running event (Data/GdSpecialDungeonSchedule.json, dungeonType 3) opens its first quest to the user
                    foreach (JObject schedule in Rows("GdSpecialDungeonSchedule").OfType<JObject>().Where(r => (int)r["dungeonType"] == 3))
                        if (Row(u.List("UdEventDungeon"), "scheduleId", (string)schedule["id"]) == null)
                            u.List("UdEventDungeon").Add(new JObject { ["sNo"] = u.SNo, ["scheduleId"] = schedule["id"], ["createDate"] = Now(),
                                ["dungeonId"] = TableRow("GdStage", (string)schedule["dungeonInfo"])["questId"], ["clearType"] = 0, ["clearCount"] = 0 });
                    // the world map's content buttons and the unlock popups (DataManager.CheckOpenContent), all switched on
                    return new JObject { ["ToggleButtonList"] = new JArray(new[] { "arena", "boss", "dailydungeon", "dimension", "raid" }
                        .Select((name, i) => new JObject { ["id"] = i + 1, ["contentName"] = name, ["isOpen"] = "Y" })) };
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
                    return new JObject { ["ArenaRankingMap"] = JObject.FromObject(ranking), ["ArenaFriendRankingMap"] = JObject.FromObject(ArenaRanking(u)), ["ArenaBeforeRankingMap"] = new JObject(),
                        ["UdArena"] = Arena(u), ["UdParty"] = u.Data["UdArenaParty"] ?? new JObject { ["partyId"] = 6 },
                        ["userArenaRanking"] = own["rank"], ["userArenaScore"] = own["score"], ["isReward"] = u.Data["rewarded2"] == null ? "Y" : "N" };
                }
                case "Arena/RewardArena":
                    return RewardMail(u, 2, (int)ArenaRanking().Values.First(r => (string)r["sNo"] == u.SNo)["rank"]);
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
                    lock (sync) { target = users.Values.FirstOrDefault(o => o != u && o.Data["UdArenaParty"] != null) ?? u; }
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

        /// <summary>The kept users (or the user and its friends) by arena score, best first, keyed by rank.</summary>
        private Dictionary<string, JObject> ArenaRanking(User friendsOf = null)
        {
            List<User> all;
            lock (sync) { all = users.Values.Where(o => friendsOf == null || o == friendsOf || Row(friendsOf.List("UdFriend"), "friendSNo", o.SNo) != null)
                .OrderByDescending(o => (int?)o.Data["arenaScore"] ?? 0).ToList(); }
            return all.Select((o, i) => new JObject { ["Index"] = i, ["sNo"] = o.SNo, ["rank"] = i + 1, ["score"] = (int?)o.Data["arenaScore"] ?? 0,
                ["nickname"] = o.Info["nickname"], ["delegateUnitId"] = (int?)(Row(o.List("UdUnit"), "unitSeq", (string)o.Info["userDelegateUnit"]) ?? new JObject())["unitId"] ?? 0 })
                .ToDictionary(r => ((int)r["rank"]).ToString());
        }

        /// <summary>The kept users of a boss difficulty (1 easy, 2 normal, 3 hard) by their score sum in it, best first.</summary>
        private List<User> BossRanking(int difficulty)
        {
            lock (sync) { return users.Values.Where(o => BossDifficulty(o) == difficulty).OrderByDescending(o => (int?)Boss(o)["sumScore" + Difficulty(difficulty) + "Boss"] ?? 0).ToList(); }
        }

        /// <summary>The week's boss: the rows of Data/GdBossDungeon.json in turn, one a week.</summary>
        private JObject WeekBoss()
        {
            JArray rows = Rows("GdBossDungeon");
            return (JObject)rows[(int)(DateTime.Now.Ticks / TimeSpan.TicksPerDay / 7 % rows.Count)];
        }

        /// <summary>The user's boss difficulty this week, as GdBossDungeon.GetDifficulty chooses it: the one it has played (easy,
        /// normal, hard in turn), else the one whose rank range on the week's boss holds its rank, else easy.</summary>
        private int BossDifficulty(User o)
        {
            JObject week = WeekBoss();
            int rank = (int)o.Info["userRank"];
            int played = Enumerable.Range(1, 3).FirstOrDefault(d => ((int?)Boss(o)["totalPlay" + Difficulty(d) + "Boss"] ?? 0) > 0);
            return played > 0 ? played : Math.Max(1, Enumerable.Range(1, 3).FirstOrDefault(d => (int)week[Difficulty(d).ToLower() + "RankMin"] <= rank && rank <= (int)week[Difficulty(d).ToLower() + "RankMax"]));
        }

        private static JObject Boss(User u)
        {
            if (!(u.Data["UdBoss"] is JObject))
                u.Data["UdBoss"] = new JObject { ["createWeek"] = long.Parse(DateTime.Now.ToString("yyyyMMdd")) };
            return (JObject)u.Data["UdBoss"];
        }

        /// <summary>A content's season reward (Data/GdRankingReward.json rows of its dungeonType and difficulty holding the rank) sent by mail, once.</summary>
        private JObject RewardMail(User u, int dungeonType, int rank, int difficultyType = 0)
        {
            JObject reward = Rows("GdRankingReward").OfType<JObject>().FirstOrDefault(r => (int)r["dungeonType"] == dungeonType && (int)r["difficultyType"] == difficultyType
                && (int)r["rankValue1"] <= rank && rank <= (int)r["rankValue2"]);
            if (reward == null || u.Data["rewarded" + dungeonType] != null)
                return Code("1257");
            u.Data["rewarded" + dungeonType] = true;
            u.List("UdMail").Add(new JObject { ["uuid"] = "reward" + dungeonType + "-" + u.SNo, ["mailType"] = 2, ["mailSendNickname"] = "運営", ["mailTitle"] = "ランキング報酬",
                ["mailGold"] = reward["reward1count"], ["mailCreateDate"] = Now(), ["mailExpireDate"] = "2099-01-01T00:00:00" });
            return new JObject { ["SendMail"] = "Y" };
        }

        /// <summary>The user's dimension: its stage (Data/GdDimension.json, from 1) and the five enemies of unit list 1, all alive at first.</summary>
        private static JObject Dimension(User u)
        {
            if (!(u.Data["UdDimension"] is JObject))
            {
                JObject dimension = new JObject { ["dimensionId"] = 1, ["unitId"] = 1, ["createDate"] = Now() };
                for (int i = 1; i <= 5; i++)
                    dimension["unit" + i + "IsAlive"] = "Y";
                u.Data["UdDimension"] = dimension;
            }
            return (JObject)u.Data["UdDimension"];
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

        /// <summary>The stamina counted up as the client counts it (EvriViaUserPointManager): below the rank's max (Data/GdStaminaMax.json),
        /// a point each 180 s past staminaTime (less the client's 2 s), staminaTime moved on by 180 s a point; at the max its clock starts over.</summary>
        private void Refill(User u)
        {
            JObject stamina = (JObject)u.Data["UdStamina"];
            long max = (long)Rows("GdStaminaMax").First(r => (long)r["id"] == (long)u.Info["userRank"])["staminaMax"];
            DateTime time = (DateTime)stamina["staminaTime"];
            long points = Math.Min(Math.Max(0, (long)((DateTime.Now - time).TotalSeconds - 2) / 180), max - (long)stamina["staminaPoint"]);
            stamina["staminaPoint"] = (long)stamina["staminaPoint"] + Math.Max(0, points);
            stamina["staminaTime"] = (long)stamina["staminaPoint"] >= max ? Now() : time.AddSeconds(180 * points).ToString("yyyy-MM-dd'T'HH:mm:ss");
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

        /// <summary>The unit seqs of the user's party partyId (UdParty) as the raid's start names its units ("1,10"): a start keeps
        /// them as the units its clear gives EXP.</summary>
        private static string PartyUnits(User u, string partyId)
        {
            JObject party = Row(u.List("UdParty"), "partyId", partyId);
            return party == null ? "" : string.Join(",", party.Properties().Where(p => p.Name.StartsWith("unitSeq")).Select(p => (string)p.Value));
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
