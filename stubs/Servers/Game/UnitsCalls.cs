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
            }
            return null;
        }

        private static bool InParty(User u, string unitSeq)
        {
            return u.List("UdParty").OfType<JObject>().Any(p => p.Properties().Any(f => f.Name.StartsWith("unitSeq") && (string)f.Value == unitSeq));
        }
    }
}
