// Stands in for the game server (see GameServer.cs): the quest battle's end. Quest/ClearedQuest opens the stage as the
// party's calls do (PartyCalls.cs) and pays the quest's rewards (Data/GdQuest.json rewardGold, rewardRankExp,
// rewardUnitExp: BattleModesCalls.cs Rewards) in the same answer.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        private JObject ApplyBattleCalls(string api, User u, Dictionary<string, string> a)
        {
            if (api != "Quest/ClearedQuest")
                return null;
            JObject cleared = ApplyPartyCalls(api, u, a);
            if (cleared == null || cleared["Code"] != null)
                return cleared;
            cleared.Merge(Rewards(u, TableRow("GdQuest", Arg(a, "questId"))));
            return cleared;
        }
    }
}
