// Stands in for the game server (see GameServer.cs): the calls that change the user. Each applies its change
// to the user's rows and returns the answer fields that are not read from the user as they now are (the changed
// rows, amounts added); a {"Code":...} answer refuses the call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        private const long SellEquipGold = 100;

        /// <summary>Each area's calls (Game/&lt;Area&gt;Calls.cs): a method "Apply&lt;Area&gt;Calls(api, user, args)" that answers
        /// null for a call that is not its own, else the answer fields (an empty object when there are none).</summary>
        static readonly System.Reflection.MethodInfo[] AreaCalls = typeof(GameServer).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Where(m => m.Name.StartsWith("Apply") && m.Name.EndsWith("Calls")).ToArray();

        private JObject Apply(string api, User u, Dictionary<string, string> a)
        {
            foreach (System.Reflection.MethodInfo area in AreaCalls)
            {
                JObject answer = (JObject)area.Invoke(this, new object[] { api, u, a });
                if (answer != null)
                    return answer;
            }
            JObject user = u.Info;
            switch (api)
            {
                case "User/CreateNickname":
                    user["nickname"] = Arg(a, "nickname");
                    user["statusTutorial"] = Math.Max(1, (int)user["statusTutorial"]);
                    return null;
                case "User/ModifyNickname":
                    user["nickname"] = Arg(a, "nickname");
                    return null;
                case "User/ModifyUserComment":
                    user["userComment"] = Arg(a, "userComment");
                    return null;
                case "User/ModifyUserLeaderUnit":
                    user["userLeaderUnit"] = Long(a, "unitSeq");
                    return null;
                case "Friend/ModifyUserDelegateUnit":
                    user["userDelegateUnit"] = Long(a, "unitSeq");
                    return null;
                case "User/AgreeStore":
                    user["isAgreeStore"] = "Y";
                    return null;
                case "Mail/CountMail":
                    return new JObject { ["count"] = u.List("UdMail").Count };
                case "User/ChangeStatusTutorial":
                    // the step given is done: the user moves on to the next one
                    user["statusTutorial"] = Math.Max((int)user["statusTutorial"], (int)Long(a, "statusTutorial") + 1);
                    return null;
                case "User/ChangeStatusTutorial2":
                    user["statusTutorial2"] = (long)user["statusTutorial2"] | 1L << (int)Long(a, "position");
                    return null;

                // the tutorial's starting grants (Data/NewUser.json "created"), each moving the tutorial one step on
                case "Unit/CreateDefaultUnit":
                    foreach (JObject unit in Created()["UdUnit"])
                        u.List("UdUnit").Add(Seq(u, unit, "unitSeq"));
                    user["userLeaderUnit"] = user["userDelegateUnit"] = u.List("UdUnit")[0]["unitSeq"];
                    user["statusTutorial"] = 3;
                    return new JObject { ["UdUnit"] = u.List("UdUnit").DeepClone() };
                case "Town/InitTownStructure":
                    foreach (JObject town in Created()["UdTown"])
                    {
                        JObject structure = Seq(u, new JObject { ["structureId"] = town["structureId"], ["nextStructureId"] = 0, ["isConstruct"] = "Y", ["sno"] = u.SNo }, "structureSeq");
                        u.List("UdTownStructure").Add(structure);
                        u.List("UdTown").Add(new JObject { ["position"] = town["position"], ["structureSeq"] = structure["structureSeq"], ["endBuildUpTime"] = Now(), ["lastGainTime"] = Produces((long)town["structureId"]) ? Now() : "", ["sno"] = u.SNo });
                    }
                    user["statusTutorial"] = 5;
                    return null;
                case "User/CreateDefaultGold":
                    user["statusTutorial"] = 7;
                    return AddGold(user, (long)Created()["userGold"]);

                case "Equip/SellEquip":
                    return Remove(u.List("UdEquip"), "equipSeq", Arg(a, "equipSeq")) == 0 ? Code("1301") : AddGold(user, SellEquipGold);
                case "Item/SellItem":
                {
                    JObject item = Row(u.List("UdItem"), "itemId", Arg(a, "itemId"));
                    long count = Long(a, "itemCount");
                    if (item == null || count <= 0 || (long)item["itemCount"] < count)
                        return Code("1401");
                    item["itemCount"] = (long)item["itemCount"] - count;
                    if ((long)item["itemCount"] == 0)
                        item.Remove();
                    JObject row = (JObject)Rows("GdItem").FirstOrDefault(r => (string)r["id"] == Arg(a, "itemId"));
                    JObject answer = AddGold(user, count * (row == null ? 0 : (long?)row["sellCost"] ?? 0));
                    answer["UdItem"] = item;
                    return answer;
                }
                case "Store/BuyItem":
                {
                    JObject sale = (JObject)Rows("GdItemStore").FirstOrDefault(r => (string)r["id"] == Arg(a, "itemStoreId"));
                    if (sale == null)
                        return Code("1501");
                    foreach (string currency in new[] { "goldCost:userGold", "diaCost:userDiaBonus", "chargedDiaCost:userDiaPay", "fsPointCost:friendshipPoint" })
                    {
                        string[] pair = currency.Split(':');
                        long cost = (long?)sale[pair[0]] ?? 0;
                        if ((long)user[pair[1]] < cost)
                            return Code("1502");
                        user[pair[1]] = (long)user[pair[1]] - cost;
                    }
                    long count = ((long?)sale["sellCount"] ?? 0) + ((long?)sale["bonusCount"] ?? 0);
                    // a stamina tab's sale of no item (itemId 0, as the shop cell tells it) is that many stamina points (UdStamina)
                    if ((int)sale["itemId"] == 0 && (int)sale["tabType"] == 3)
                    {
                        u.Data["UdStamina"]["staminaPoint"] = (long)u.Data["UdStamina"]["staminaPoint"] + count;
                        return new JObject();
                    }
                    return new JObject { ["UdItem"] = AddItem(u, (int)sale["itemId"], count) };
                }

                case "Mail/RewardMail":
                {
                    JObject mail = Row(u.List("UdMail"), "uuid", Arg(a, "uuid"));
                    if (mail == null)
                        return Code("1601");
                    mail.Remove();
                    foreach (string pair in new[] { "mailGold:userGold", "mailDiaBonus:userDiaBonus", "mailDiaPay:userDiaPay", "mailFriendshipPoint:friendshipPoint" })
                    {
                        string[] p = pair.Split(':');
                        user[p[1]] = (long)user[p[1]] + ((long?)mail[p[0]] ?? 0);
                    }
                    u.Data["UdStamina"]["staminaPoint"] = (long)u.Data["UdStamina"]["staminaPoint"] + ((long?)mail["mailStamina"] ?? 0);
                    JArray items = new JArray();
                    foreach (string entry in ((string)mail["mailItem"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] idCount = entry.Split(':');
                        items.Add(AddItem(u, int.Parse(idCount[0]), long.Parse(idCount[1])));
                    }
                    return new JObject { ["UdItem"] = items };
                }

                case "Party/ModifyParty":
                {
                    // per party: its formation id, then one unit seq per member
                    long[] values = (Arg(a, "party") ?? "").Split('_').Select(s => long.Parse(s)).ToArray();
                    int size = values.Length / 5;
                    JArray parties = new JArray();
                    for (int i = 0; i < 5 && size > 1; i++)
                    {
                        JObject party = new JObject { ["partyId"] = i + 1, ["formationId"] = values[i * size] };
                        for (int j = 1; j < size; j++)
                            party["unitSeq0" + j] = values[i * size + j];
                        parties.Add(party);
                    }
                    u.Data["UdParty"] = parties;
                    return new JObject { ["UdParty"] = parties.DeepClone() };
                }
            }
            return null;
        }

        /// <summary>What the tutorial's starting grants hand out (Data/NewUser.json "created").</summary>
        private JObject Created()
        {
            return (JObject)JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "NewUser.json")))["created"];
        }

        private static JObject AddGold(JObject user, long gold)
        {
            user["userGold"] = (long)user["userGold"] + gold;
            return new JObject { ["appendUserGold"] = gold };
        }

        private static JObject AddItem(User u, int itemId, long count)
        {
            JObject item = Row(u.List("UdItem"), "itemId", itemId.ToString());
            if (item == null)
                u.List("UdItem").Add(item = new JObject { ["itemId"] = itemId, ["itemCount"] = 0 });
            item["itemCount"] = (long)item["itemCount"] + count;
            return item;
        }

        private static JObject Seq(User u, JObject row, string key)
        {
            JObject copy = (JObject)row.DeepClone();
            copy[key] = ++u.LastSeq;
            return copy;
        }

        private static JObject Row(JArray rows, string key, string value)
        {
            return rows.OfType<JObject>().FirstOrDefault(r => (string)r[key] == value);
        }

        private static int Remove(JArray rows, string key, params string[] values)
        {
            JObject[] gone = rows.OfType<JObject>().Where(r => values.Contains((string)r[key])).ToArray();
            foreach (JObject row in gone)
                row.Remove();
            return gone.Length;
        }

        private static long Long(Dictionary<string, string> args, string key)
        {
            long value;
            return long.TryParse(Arg(args, key), out value) ? value : 0;
        }
    }
}
