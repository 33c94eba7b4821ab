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
            }
            return null;
        }
    }
}
