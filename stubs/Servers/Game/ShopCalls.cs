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
            }
            return null;
        }
    }
}
