// Stands in for the game server (see GameServer.cs): the units and equipment calls (unit levels, grades, skills,
// enchant, sale; equipment mount, strengthen, refine, craft, sale; potions and boosters), applied to the kept user
// with the costs and rates of the Data/Gd* tables.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        private JObject ApplyUnitsCalls(string api, User u, Dictionary<string, string> a)
        {
            JObject user = u.Info;
            switch (api)
            {
                case "Unit/SellUnit":
                {
                    // the leader, the delegate and party members are not for sale
                    string[] seqs = (Arg(a, "sellUnitSeq") ?? "").Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                    if (seqs.Any(s => s == (string)user["userLeaderUnit"] || s == (string)user["userDelegateUnit"] || InParty(u, s)))
                        return Code("1203");
                    long gold = seqs.Select(s => Row(u.List("UdUnit"), "unitSeq", s)).Where(r => r != null)
                        .Sum(r => (long?)Rows("GdUnitSell").FirstOrDefault(g => (int)g["unitGrade"] == (int)r["unitGrade"])?["sellCost"] ?? 0);
                    Remove(u.List("UdUnit"), "unitSeq", seqs);
                    return AddGold(user, gold);
                }
                case "Item/UseUnitMultiPotionItem":
                case "Item/UseUnitPotionItem":
                {
                    // the potions' EXP (GdItem personalValue01 each) raises the unit through GdUnitLevelExp
                    JObject unit = Row(u.List("UdUnit"), "unitSeq", Arg(a, "unitSeq"));
                    string[] ids = (Arg(a, "itemId") ?? "").Split(','), counts = (Arg(a, "itemCount") ?? "").Split(',');
                    if (unit == null || ids.Length != counts.Length)
                        return Code("1401");
                    JArray items = new JArray();
                    long exp = 0;
                    for (int i = 0; i < ids.Length; i++)
                    {
                        JObject item = Row(u.List("UdItem"), "itemId", ids[i]);
                        long count = long.Parse(counts[i]);
                        if (item == null || count <= 0 || (long)item["itemCount"] < count)
                            return Code("1401");
                        item["itemCount"] = (long)item["itemCount"] - count;
                        items.Add(item.DeepClone());
                        exp += count * ((long?)Rows("GdItem").First(r => (string)r["id"] == ids[i])["personalValue01"] ?? 0);
                    }
                    unit["unitExp"] = (long)unit["unitExp"] + exp;
                    string levelUp = Raise(unit, "unitLevel", "unitExp", "GdUnitLevelExp") > 0 ? "Y" : "N";
                    if (api == "Item/UseUnitPotionItem")
                        return new JObject { ["UdItem"] = items[0], ["UdUnit"] = new JArray(unit.DeepClone()), ["LevelUp"] = levelUp };
                    return new JObject { ["UdItem"] = items, ["UdUnit"] = unit.DeepClone(), ["LevelUp"] = levelUp };
                }
                case "Unit/GradeUpUnit":
                {
                    // gold and runes from GdUnitGradeCost (type 99: the universal rune), and the material unit of the same kind and grade
                    JObject unit = Row(u.List("UdUnit"), "unitSeq", Arg(a, "unitSeq")), material = Row(u.List("UdUnit"), "unitSeq", Arg(a, "materialUnitSeq"));
                    if (unit == null || material == null || unit == material || (int)material["unitId"] != (int)unit["unitId"] || (int)material["unitGrade"] != (int)unit["unitGrade"])
                        return Code("1201");
                    int classType = (int)Rows("GdUnit").First(r => (int)r["id"] == (int)unit["unitId"])["classType"];
                    JObject cost = (JObject)Rows("GdUnitGradeCost").FirstOrDefault(r => (int)r["classType"] == classType && (int)r["unitGrade"] == (int)unit["unitGrade"]);
                    if (cost == null)
                        return Code("1010");
                    var runes = Arg(a, "type") == "99" ? new[] { Tuple.Create(10099L, (long)cost["allRuneCount"]) }
                        : Enumerable.Range(1, 5).Select(i => Tuple.Create((long?)cost["materialId0" + i] ?? 0, (long?)cost["materialCount0" + i] ?? 0)).Where(t => t.Item1 != 0).ToArray();
                    JArray items = Take(u, (long)cost["costGold"], runes);
                    if (items == null)
                        return Code("1006");
                    material.Remove();
                    unit["unitGrade"] = (int)unit["unitGrade"] + 1;
                    unit["unitEnchant"] = 0;
                    return new JObject { ["udUnit"] = unit.DeepClone(), ["udItem"] = items };
                }
                case "Unit/EnchantUnit":
                {
                    // each material unit fills the gauge (GdUnitEnchant); each full 100 is one enchant level, up to 5; gold from GdUnitEnchantCost a material
                    JObject unit = Row(u.List("UdUnit"), "unitSeq", Arg(a, "unitSeq"));
                    string[] seqs = (Arg(a, "spendUnitSeq") ?? "").Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                    JObject[] materials = seqs.Select(s => Row(u.List("UdUnit"), "unitSeq", s)).ToArray();
                    if (unit == null || materials.Length == 0 || materials.Any(m => m == null || m == unit) || seqs.Any(s => s == (string)user["userLeaderUnit"] || InParty(u, s)))
                        return Code("1201");
                    int grade = (int)unit["unitGrade"], enchant = (int?)unit["unitEnchant"] ?? 0;
                    if (enchant >= 5)
                        return Code("1053");
                    long gold = materials.Length * ((long?)Rows("GdUnitEnchantCost").FirstOrDefault(r => (int)r["unitGrade"] == grade)?["enchant" + enchant + "Cost"] ?? 0);
                    if (Take(u, gold, new Tuple<long, long>[0]) == null)
                        return Code("1006");
                    int gauge = ((int?)unit["unitEnchantGauge"] ?? 0) + materials.Sum(m => (int?)Rows("GdUnitEnchant").FirstOrDefault(r => (int)r["unitGrade"] == (int)m["unitGrade"])?["grade" + grade + "Gauge"] ?? 0);
                    for (; gauge >= 100 && enchant < 5; gauge -= 100)
                        enchant++;
                    string isEnchant = enchant > ((int?)unit["unitEnchant"] ?? 0) ? "Y" : "N";
                    unit["unitEnchant"] = enchant;
                    unit["unitEnchantGauge"] = enchant >= 5 ? 0 : gauge;
                    foreach (JObject m in materials)
                        m.Remove();
                    return new JObject { ["isEnchant"] = isEnchant, ["spendUnitSeq"] = new JArray(seqs.Select(long.Parse)), ["spendUserGold"] = gold, ["UdUnit"] = unit.DeepClone() };
                }
                case "Unit/LevelUpUnitSkill":
                {
                    // GdUnitSkillCost's row for the skill's level: its gold for that skill and its skill books (item 30001); the highest
                    // level is the skillLv of the last row the unit's level reaches
                    JObject unit = Row(u.List("UdUnit"), "unitSeq", Arg(a, "unitSeq"));
                    string type = Arg(a, "skillType") ?? "";
                    if (unit == null || !new[] { "01", "02", "03", "04" }.Contains(type))
                        return Code("1201");
                    int level = (int?)unit["skill" + type + "Lv"] ?? 1;
                    JArray costs = Rows("GdUnitSkillCost");
                    JToken cost = costs.FirstOrDefault(r => (int)r["id"] == level), max = costs.LastOrDefault(r => (int)r["limitLevel"] <= (int)unit["unitLevel"]);
                    if (cost == null || max == null || level >= (int)max["skillLv"])
                        return Code("1034");
                    JArray items = Take(u, (long)cost["skill" + type + "NeedGold"], (long)cost["needSkillBook"] > 0 ? new[] { Tuple.Create(30001L, (long)cost["needSkillBook"]) } : new Tuple<long, long>[0]);
                    if (items == null)
                        return Code("1006");
                    unit["skill" + type + "Lv"] = level + 1;
                    return new JObject { ["skillLv"] = level + 1, ["udItem"] = items.FirstOrDefault() ?? Row(u.List("UdItem"), "itemId", "30001") ?? new JObject { ["itemId"] = 30001 } };
                }
                case "Item/UseBoosterItem":
                {
                    // one booster item (GdItem type 41 EXP, 42 gold) sets that rate (personalValue02) for personalValue01 seconds; one at a time, a new one once the last has ended
                    JObject item = Row(u.List("UdItem"), "itemId", Arg(a, "itemId"));
                    JToken kind = Rows("GdItem").FirstOrDefault(r => (string)r["id"] == Arg(a, "itemId"));
                    JObject booster = u.Data["UdBooster"] as JObject ?? new JObject { ["expBooster"] = 0, ["goldBooster"] = 0 };
                    if (Boost(u, "exp") > 10000 || Boost(u, "gold") > 10000)
                        return Code("1128");
                    if (item == null || kind == null || (long)item["itemCount"] < 1 || ((int)kind["itemType"] != 41 && (int)kind["itemType"] != 42))
                        return Code("1401");
                    item["itemCount"] = (long)item["itemCount"] - 1;
                    string rate = (int)kind["itemType"] == 41 ? "exp" : "gold";
                    booster[rate + "Booster"] = kind["personalValue02"];
                    booster[rate + "BoosterTime"] = DateTime.Now.AddSeconds((int)kind["personalValue01"]).ToString("yyyy-MM-dd'T'HH:mm:ss");
                    u.Data["UdBooster"] = booster;
                    return new JObject { ["UdBooster"] = booster.DeepClone(), ["UdItem"] = item.DeepClone() };
                }
                case "Equip/SellCheckedEquip":
                {
                    // equipSeq repeated once a piece; each sells at its GdEquip grade's GdEquipGrade sellCost; worn pieces are not for sale
                    string[] seqs = (Arg(a, "equipSeq") ?? "").Split(new[] { '&', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    JObject[] equips = seqs.Select(s => Row(u.List("UdEquip"), "equipSeq", s)).ToArray();
                    if (equips.Length == 0 || equips.Any(e => e == null || (long?)e["unitSeq"] > 0))
                        return Code("1301");
                    long gold = equips.Sum(e => (long?)Rows("GdEquipGrade").FirstOrDefault(g => (int)g["id"] == EquipGrade(e))?["sellCost"] ?? 0);
                    foreach (JObject e in equips)
                        e.Remove();
                    return AddGold(user, gold);
                }
                case "Equip/ProductEquip":
                {
                    // GdEquipProduction's materials and gold are spent; the design (scroll) is kept, as the client keeps it (the answer
                    // carries no scroll); the piece's value is rolled in its GdEquip range
                    JObject production = (JObject)Rows("GdEquipProduction").FirstOrDefault(r => (string)r["id"] == Arg(a, "designId"));
                    JObject scroll = Row(u.List("UdScroll"), "scrollId", Arg(a, "designId"));
                    if (production == null || scroll == null)
                        return Code("1501");
                    JArray items = Take(u, (long)production["costGold"], Enumerable.Range(1, 5)
                        .Select(i => Tuple.Create((long?)production["material0" + i + "Id"] ?? 0, (long?)production["material0" + i + "Count"] ?? 0)).Where(t => t.Item1 != 0).ToArray());
                    if (items == null)
                        return Code("1006");
                    JObject kind = (JObject)Rows("GdEquip").First(r => (int)r["id"] == (int)production["equipId"]);
                    JObject equip = Seq(u, new JObject { ["equipId"] = kind["id"], ["equipName"] = kind["equipName"], ["grade"] = kind["equipGrade"], ["equipType"] = kind["equipType"],
                        ["valueType"] = kind["valueType"], ["itemValue"] = random.Next((int)kind["valueMin"], (int)kind["valueMax"] + 1), ["attr01Id"] = kind["fixedAttr01Id"] ?? 0,
                        ["attr01Value"] = kind["fixedAttr01Id"] == null ? 0 : 1, ["equipLevel"] = 1, ["unitSeq"] = 0, ["dummyType"] = 0 }, "equipSeq");
                    u.List("UdEquip").Add(equip);
                    return new JObject { ["UdEquip"] = equip.DeepClone(), ["UdItem"] = items };
                }
                case "Equip/ForceEquip":
                {
                    // stones ("id:count_...", EXP GdItem personalValue01 each) and pieces ("seq_...", GdEquipGrade materialExp each) feed the
                    // strength gauge (GdEquipGrade exp0N a level, up to maxForceLv) for forceCostPer1Exp gold a material
                    JObject equip = Row(u.List("UdEquip"), "equipSeq", Arg(a, "equipSeq"));
                    var stones = (Arg(a, "items") ?? "").Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split(':'))
                        .Select(p => Tuple.Create(long.Parse(p[0]), long.Parse(p[1]))).ToArray();
                    JObject[] pieces = (Arg(a, "equips") ?? "").Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Row(u.List("UdEquip"), "equipSeq", s)).ToArray();
                    if (equip == null || stones.Length + pieces.Length == 0 || pieces.Any(p => p == null || p == equip || (long?)p["unitSeq"] > 0))
                        return Code("1301");
                    JArray grades = Rows("GdEquipGrade");
                    Func<int, JToken> grade = g => grades.FirstOrDefault(r => (int)r["id"] == g);
                    JToken own = grade((int)equip["grade"]);
                    JArray items = Take(u, (long)own["forceCostPer1Exp"] * (stones.Sum(t => t.Item2) + pieces.Length), stones);
                    if (items == null)
                        return Code("1006");
                    long exp = ((long?)equip["exp"] ?? 0) + pieces.Sum(p => (long?)grade((int)p["grade"])?["materialExp"] ?? 0)
                        + stones.Sum(t => t.Item2 * ((long?)Rows("GdItem").First(r => (long)r["id"] == t.Item1)["personalValue01"] ?? 0));
                    int force = (int?)equip["equipForce"] ?? 0, before = force;
                    for (; force < (int)own["maxForceLv"] && exp >= (long)own["exp0" + force]; force++)
                        exp -= (long)own["exp0" + force];
                    equip["equipForce"] = force;
                    equip["exp"] = force >= (int)own["maxForceLv"] ? 0 : exp;
                    foreach (JObject p in pieces)
                        p.Remove();
                    return new JObject { ["ud_equip"] = equip.DeepClone(), ["ud_item"] = items, ["ForceUp"] = force > before ? "Y" : "N" };
                }
                case "Equip/TemperEquip":
                case "Equip/RetryTemperEquip":
                {
                    // type 1 (grade below 5, strengthened to 5): one grade up, strength back to 0; types 2 and 3 (grade 5) roll the
                    // first attribute again in its GdEquipAttr range (3 keeps the better roll); gold, or dia for a retry, from GdEquipTemperCost
                    JObject equip = Row(u.List("UdEquip"), "equipSeq", Arg(a, "equipSeq"));
                    if (equip == null || (int?)equip["equipForce"] != 5)
                        return Code("1301");
                    int grade = (int)equip["grade"], type = (int)Long(a, "temperType");
                    JObject cost = (JObject)Rows("GdEquipTemperCost").FirstOrDefault(r => (int)r["equipGrade"] == grade + 1);
                    if (cost == null || (type == 1) != (grade < 5))
                        return Code("1301");
                    bool retry = api == "Equip/RetryTemperEquip";
                    long price = (long)cost[retry ? (type == 3 ? "costDia2" : "costDia1") : (type == 3 ? "costGold2" : "costGold1")];
                    if ((long)user[retry ? "userDiaBonus" : "userGold"] < price)
                        return Code(retry ? "1016" : "1006");
                    user[retry ? "userDiaBonus" : "userGold"] = (long)user[retry ? "userDiaBonus" : "userGold"] - price;
                    if (type == 1)
                    {
                        equip["grade"] = grade + 1;
                        equip["equipForce"] = 0;
                        equip["itemValue"] = (int)equip["itemValue"] * 3 / 2;
                    }
                    else
                    {
                        JObject attr = (JObject)Rows("GdEquipAttr").FirstOrDefault(r => (string)r["id"] == (string)equip["attr01Id"]);
                        int roll = attr == null ? 0 : random.Next((int)attr["valueMin"], (int)attr["valueMax"] + 1);
                        equip["attr01Value"] = type == 3 ? Math.Max(roll, (int?)equip["attr01Value"] ?? 0) : roll;
                    }
                    return new JObject { ["udEquip"] = equip.DeepClone() };
                }
                case "Equip/EndTemperEquip":
                    return Row(u.List("UdEquip"), "equipSeq", Arg(a, "equipSeq")) == null ? Code("1301") : new JObject();
                case "Equip/MountEquip":
                {
                    // the unit's equipment in that slot breaks (the client drops it); taking one off costs dia instead
                    JObject equip = Row(u.List("UdEquip"), "equipSeq", Arg(a, "equipSeq")), unit = Row(u.List("UdUnit"), "unitSeq", Arg(a, "unitSeq"));
                    if (equip == null || unit == null)
                        return Code("1301");
                    JObject current = u.List("UdEquip").OfType<JObject>().FirstOrDefault(e => (string)e["unitSeq"] == Arg(a, "unitSeq") && (string)e["dummyType"] == Arg(a, "dummyType"));
                    if (current != null)
                        current.Remove();
                    equip["unitSeq"] = unit["unitSeq"];
                    equip["dummyType"] = Long(a, "dummyType");
                    return new JObject { ["UdUnit"] = unit.DeepClone(), ["UdEquip"] = equip.DeepClone(), ["currentUdEquip"] = current ?? new JObject() };
                }
                case "Equip/UnmountEquip":
                {
                    JObject equip = Row(u.List("UdEquip"), "equipSeq", Arg(a, "equipSeq"));
                    if (equip == null)
                        return Code("1301");
                    long dia = (long?)Rows("GdEquipGrade").FirstOrDefault(g => (int)g["id"] == (int)equip["grade"])?["unmountDiaCost"] ?? 0;
                    if ((long)user["userDiaBonus"] + (long)user["userDiaPay"] < dia)
                        return Code("1016");
                    long bonus = Math.Min(dia, (long)user["userDiaBonus"]);
                    user["userDiaBonus"] = (long)user["userDiaBonus"] - bonus;
                    user["userDiaPay"] = (long)user["userDiaPay"] - (dia - bonus);
                    equip["unitSeq"] = 0;
                    equip["dummyType"] = 0;
                    return new JObject { ["UdEquip"] = equip.DeepClone() };
                }
            }
            return null;
        }

        /// <summary>Takes the gold and the (item id, count) pairs from the user; null (nothing taken) when any is short.</summary>
        private static JArray Take(User u, long gold, IEnumerable<Tuple<long, long>> items)
        {
            JObject[] rows = items.Select(t => Row(u.List("UdItem"), "itemId", t.Item1.ToString())).ToArray();
            if ((long)u.Info["userGold"] < gold || items.Select((t, i) => rows[i] == null || (long)rows[i]["itemCount"] < t.Item2).Any(short_ => short_))
                return null;
            u.Info["userGold"] = (long)u.Info["userGold"] - gold;
            JArray taken = new JArray();
            foreach (var t in items.Select((t, i) => new { row = rows[i], count = t.Item2 }))
            {
                t.row["itemCount"] = (long)t.row["itemCount"] - t.count;
                taken.Add(t.row.DeepClone());
            }
            return taken;
        }

        /// <summary>The grade of the piece's kind (GdEquip equipGrade).</summary>
        private int EquipGrade(JObject equip)
        {
            return (int?)Rows("GdEquip").FirstOrDefault(r => (int)r["id"] == (int)equip["equipId"])?["equipGrade"] ?? 1;
        }

        private static bool InParty(User u, string unitSeq)
        {
            return u.List("UdParty").OfType<JObject>().Any(p => p.Properties().Any(f => f.Name.StartsWith("unitSeq") && (string)f.Value == unitSeq));
        }
    }
}
