// Stands in for the game server (see GameServer.cs): what of the calls the chat server tells (the start and chat
// area). The calls themselves are answered by their own areas; this runs first and hands the chat stand-in the
// message the real servers send: an intrusion invite reaches the invited users (INVITE_INTRUSION: inviteType 1 the
// user's friends, 2 its channel), and a unit drawn from the gacha is told to the drawer's channel
// (BROADCAST_CHAT_CHANNEL, read by GlobalFunc.GetLiveString).
using System.Collections.Generic;
using System.Linq;
using BravelyChronicle;
using Newtonsoft.Json.Linq;

namespace Servers.Game
{
    public partial class GameServer
    {
        /// <summary>Where a live notice says the unit came from: an Etc localization key.</summary>
        public const string GachaPlace = "live_place_gacha";

        static GameServer()
        {
            AreaCalls = AreaCalls.OrderBy(m => m.Name == "ApplyStartCalls" ? 0 : 1).ToArray();
        }

        private bool tellingChat;

        private JObject ApplyStartCalls(string api, User u, Dictionary<string, string> a)
        {
            Chat.ChatServer chat = Chat.ChatServer.Current;
            if (chat == null || tellingChat)
                return null;
            switch (api)
            {
                case "Intrusion/InviteIntrusion":
                {
                    JObject intrusion = u.Data["UdIntrusion"] as JObject ?? new JObject();
                    InviteIntrusion invite = new InviteIntrusion { sNo = u.SNo, nickname = (string)u.Info["nickname"] ?? "", uuid = Arg(a, "uuid") ?? "",
                        inviteType = (int)Long(a, "inviteType"), intrusionId = (int?)intrusion["intrusionId"] ?? 0, bossId = (int?)intrusion["bossId"] ?? 0 };
                    chat.Invite(invite, invite.inviteType == 1 ? u.List("UdFriend").Select(f => (string)f["friendSNo"]).ToList() : null);
                    return null;
                }
                case "Store/UnitGamble":
                {
                    HashSet<string> had = new HashSet<string>(u.List("UdUnit").Select(r => (string)r["unitSeq"]));
                    JObject answer;
                    tellingChat = true;
                    try { answer = Apply(api, u, a); }
                    finally { tellingChat = false; }
                    foreach (JObject unit in u.List("UdUnit").OfType<JObject>().Where(r => !had.Contains((string)r["unitSeq"])).ToList())
                        chat.Broadcast(u.SNo, new BroadcastChatChannel { nickname = (string)u.Info["nickname"] ?? "", getPlace = GachaPlace,
                            unitId = (int)unit["unitId"], unitGrade = (int?)unit["unitGrade"] ?? 0 });
                    return answer ?? new JObject();
                }
            }
            return null;
        }
    }
}
