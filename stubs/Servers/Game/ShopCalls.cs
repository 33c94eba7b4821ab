// Stands in for the game server (see GameServer.cs): the shop area's calls: the item store, gacha, mail and friends.
// Each applies its change to the user's rows and returns the answer fields not read from the user.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        /// <summary>Other players to befriend: (sNo, short id, nickname); the second has already invited each user.</summary>
        static readonly string[][] Others = { new[] { "npc-friend-1", "ARIA0001", "Aria" }, new[] { "npc-friend-2", "BRAN0002", "Bran" } };

        private JObject ApplyShopCalls(string api, User u, Dictionary<string, string> a)
        {
            if (api.StartsWith("Friend/"))
                return FriendCall(api, u, a);
            switch (api)
            {
                case "Store/ListItemStore":
                    return new JObject { ["GdItemStore"] = Rows("GdItemStore") };

                case "Store/ListUnitStore":
                    // the stores on sale (the tutorial's own store is not listed)
                    return new JObject { ["UnitStoreList"] = new JArray(Rows("GdUnitStore").Where(r => (int)r["usedType"] == 1)) };
                case "Store/ListEquipStore":
                    return new JObject { ["EquipStoreList"] = Rows("GdEquipStore") };
                case "Store/UnitGamble":
                case "Store/EquipGamble":
                {
                    // the store's price is paid (bonus dia first, then paid dia); each pull is drawn over its group's rates, a piece's
                    // value rolled in its GdEquip range
                    bool units = api == "Store/UnitGamble";
                    JObject store = (JObject)Rows(units ? "GdUnitStore" : "GdEquipStore").FirstOrDefault(r => (string)r["id"] == Arg(a, units ? "unitStoreId" : "equipStoreId"));
                    if (store == null)
                        return Code("1501");
                    long cost = (long?)store["diaCost"] ?? 0, bonus = Math.Min(cost, (long)u.Info["userDiaBonus"]);
                    if ((long)u.Info["userDiaBonus"] + (long)u.Info["userDiaPay"] < cost)
                        return Code("1016");
                    u.Info["userDiaBonus"] = (long)u.Info["userDiaBonus"] - bonus;
                    u.Info["userDiaPay"] = (long)u.Info["userDiaPay"] - (cost - bonus);
                    JObject[] group = Rows(units ? "GdUnitGroup" : "GdEquipGroup").OfType<JObject>().Where(r => (string)r["groupId"] == (string)store[units ? "unitGroupId" : "equipGroupId"]).ToArray();
                    JArray pulled = new JArray();
                    for (long i = 0, n = ((long?)store[units ? "unitCount" : "weaponCount"] ?? 1) + ((long?)store["bonusCount"] ?? 0); i < n; i++)
                    {
                        int roll = random.Next(group.Sum(r => (int)r[units ? "unitProb" : "equipProb"]));
                        JObject pick = group.First(r => (roll -= (int)r[units ? "unitProb" : "equipProb"]) < 0);
                        string id = (string)pick[units ? "unitId" : "equipId"];
                        JObject row = (JObject)Rows(units ? "GdUnit" : "GdEquip").First(r => (string)r["id"] == id);
                        JObject got = units ? NewUnit(u, row) : NewEquip(u, row);
                        if (!units)
                        {
                            got["valueType"] = row["valueType"];
                            got["itemValue"] = random.Next((int)row["valueMin"], (int)row["valueMax"] + 1);
                        }
                        u.List(units ? "UdUnit" : "UdEquip").Add(got);
                        pulled.Add(got);
                    }
                    if (units)
                        u.Info["unitGambleCount"] = (int)u.Info["unitGambleCount"] + 1;
                    return new JObject { [units ? "UdUnit" : "UdEquip"] = pulled };
                }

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
            }
            return null;
        }

        /// <summary>A new unit of a GdUnit row, at level 1, under the user's next seq (not yet kept).</summary>
        private static JObject NewUnit(User u, JObject row)
        {
            return Seq(u, new JObject { ["unitId"] = row["id"], ["evolutionId"] = 0, ["unitGrade"] = row["unitGrade"], ["unitLevel"] = 1, ["unitExp"] = 0,
                ["skill01Lv"] = 1, ["skill02Lv"] = 1, ["skill03Lv"] = 1, ["skill04Lv"] = 1 }, "unitSeq");
        }

        /// <summary>A new piece of a GdEquip row, at level 1 and worn by no unit, under the user's next seq (not yet kept).</summary>
        private static JObject NewEquip(User u, JObject row)
        {
            return Seq(u, new JObject { ["equipId"] = row["id"], ["unitSeq"] = 0, ["equipLevel"] = 1, ["grade"] = row["equipGrade"], ["equipType"] = row["equipType"],
                ["equipName"] = row["equipName"] }, "equipSeq");
        }
    
        /// <summary>Friends: each user keeps "UdFriend" (friends), "FriendReceive" and "FriendSend" (invitations) as UdFriend rows.</summary>
        private JObject FriendCall(string api, User u, Dictionary<string, string> a)
        {
            foreach (string[] other in Others)
                if (Find(other[0]) == null)
                {
                    User npc = SignUp(other[0]);
                    npc.Info["shortSNo"] = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(other[1]));
                    npc.Info["nickname"] = other[2];
                    npc.Info["userRank"] = 5;
                }
            if (u.Data["FriendReceive"] == null && !u.SNo.StartsWith("npc-"))
                Invite(Find(Others[1][0]), u);
            User them = Find(Arg(a, "friendSNo") ?? Arg(a, "inviteSNo"));
            switch (api)
            {
                case "Friend/ListFriend":
                    return new JObject { ["UdFriendUnit"] = new JArray(), ["UdFriendEquip"] = new JArray() };
                case "Friend/ListFriendInviteReceive":
                case "Friend/ListFriendInviteSend":
                    return new JObject { ["UdFriendDomain"] = u.List(api.EndsWith("Send") ? "FriendSend" : "FriendReceive").DeepClone() };
                case "Friend/InviteShortSNo":
                case "Friend/InviteFriend":
                    // a short id is typed as the game shows it: the user's shortSNo bytes (base64 in the JSON) as ASCII
                    them = api == "Friend/InviteFriend" ? them : users.Values.FirstOrDefault(o => System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)o.Info["shortSNo"])) == Arg(a, "shortSNo"));
                    if (them == null)
                        return Code("1181");
                    Invite(u, them);
                    break;
                case "Friend/CancelInviteFriend":
                case "Friend/RejectFriend":
                case "Friend/AcceptFriend":
                {
                    User from = api == "Friend/CancelInviteFriend" ? u : them, to = api == "Friend/CancelInviteFriend" ? them : u;
                    if (them == null || Remove(from.List("FriendSend"), "friendSNo", to.SNo) == 0)
                        return Code("1178");
                    Remove(to.List("FriendReceive"), "friendSNo", from.SNo);
                    if (api == "Friend/AcceptFriend")
                    {
                        u.List("UdFriend").Add(Friend(them, 2));
                        them.List("UdFriend").Add(Friend(u, 2));
                    }
                    return new JObject { ["UdFriendDomain"] = u.List(api == "Friend/CancelInviteFriend" ? "FriendSend" : "FriendReceive").DeepClone(),
                        ["UdFriend"] = u.List("UdFriend").DeepClone(), ["UdFriendUnit"] = new JArray(), ["UdFriendEquip"] = new JArray() };
                }
                case "Friend/DeleteFriend":
                    if (them == null || Remove(u.List("UdFriend"), "friendSNo", them.SNo) == 0)
                        return Code("1178");
                    Remove(them.List("UdFriend"), "friendSNo", u.SNo);
                    u.Info["friendDeleteCount"] = (int)u.Info["friendDeleteCount"] + 1;
                    return new JObject { ["UdFriend"] = u.List("UdFriend").DeepClone(), ["UdFriendUnit"] = new JArray(), ["UdFriendEquip"] = new JArray() };
                default:
                    return null;
            }
            return new JObject { ["UdFriendDomain"] = u.List("FriendSend").DeepClone() };
        }

        private static void Invite(User from, User to)
        {
            if (Row(from.List("FriendSend"), "friendSNo", to.SNo) == null)
                from.List("FriendSend").Add(Friend(to, 3));
            if (Row(to.List("FriendReceive"), "friendSNo", from.SNo) == null)
                to.List("FriendReceive").Add(Friend(from, 3));
        }

        /// <summary>A user as a UdFriend row (friendType 2: friend, 3: invited).</summary>
        private static JObject Friend(User o, int type)
        {
            return new JObject { ["friendSNo"] = o.SNo, ["friendType"] = type, ["nickname"] = o.Info["nickname"], ["userRank"] = o.Info["userRank"],
                ["lastLoginDate"] = Now(), ["createDate"] = Now() };
        }
    }
}
