// Stands in for the game server (see GameServer.cs): the quest battle's end. Quest/ClearedQuest opens the stage as the
// party's calls do (PartyCalls.cs) and pays the quest's rewards (Data/GdQuest.json rewardGold, rewardRankExp,
// rewardUnitExp: BattleModesCalls.cs Rewards) in the same answer. Quest/FailedQuest counts the party's humiliation point
// (PartyCalls.cs) and names the continue's price (ContinueDia, a fixed 10 here: no table names it); Quest/ContinueQuest
// takes it, bonus dia first, or refuses with 1016.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        const long ContinueDia = 10;

        private JObject ApplyBattleCalls(string api, User u, Dictionary<string, string> a)
        {
            if (api == "Quest/FailedQuest")
            {
                JObject failed = ApplyPartyCalls(api, u, a);
                failed["ContinueDia"] = ContinueDia;
                return failed;
            }
            if (api == "Quest/ContinueQuest")
            {
                long bonus = Math.Min(ContinueDia, (long)u.Info["userDiaBonus"]);
                if ((long)u.Info["userDiaBonus"] + (long)u.Info["userDiaPay"] < ContinueDia)
                    return Code("1016");
                u.Info["userDiaBonus"] = (long)u.Info["userDiaBonus"] - bonus;
                u.Info["userDiaPay"] = (long)u.Info["userDiaPay"] - (ContinueDia - bonus);
                return new JObject();
            }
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
