using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Servers.Game;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// 005's attendance calendar, friends between two users and mission progress: a returning user logged in to the town
/// through the start button against the stand-in servers, each screen used through its view's buttons.
/// </summary>
public class TownFriendsTests : OnServers
{
    GameServer.User user;

    public TownFriendsTests() : base("townfriends", "Main", "Loading", "Town") { }

    /// <summary>A returning user past the tutorial (set up by <paramref name="seed"/>), logged in to the town; the test's town
    /// holds no TownMgr, so a screen its buttons open is shown as they show it.</summary>
    void EnterTown(Action<GameServer.User> seed = null)
    {
        user = game.SignUp(SystemInfo.deviceUniqueIdentifier.ToLower().Replace("-", ""));
        user.Info["nickname"] = "Alpha01";
        user.Info["statusTutorial"] = UdUser.TUTORIAL_COMPLETE;
        user.Info["userGold"] = 1000;
        user.List("UdUnit").Add(new JObject { ["unitSeq"] = 7, ["unitId"] = 101001, ["unitLevel"] = 1, ["unitGrade"] = 1 });
        user.Info["userLeaderUnit"] = user.Info["userDelegateUnit"] = 7;
        seed?.Invoke(user);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        Tap("Login/GameStart");
        Tap("Popup/OK");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Town" && !Busy(), "the town");
    }

    static bool Busy() { return typeof(NetworkManager).GetField("_nowAPICall", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null) != null; }

    static string PopupOk()
    {
        Until(() => Shown("Popup/OK") != null, "a popup");
        var message = Text("Popup/Message");
        Tap("Popup/OK");
        return message;
    }

    // T7: the user attended the first week up to yesterday; today's first login answers Y and the calendar the town then
    // opens shows day 8 (the second week's page, its first day marked), that day's reward mailed
    [Fact]
    public void Attendance_TheDaysFirstLogin_MovesTheCalendarOnADay_AndMailsItsReward()
    {
        EnterTown(u => u.Data["UdAttention"] = new JObject { ["sNo"] = u.SNo, ["attentionId"] = 7, ["attentionDate"] = DateTime.Now.AddDays(-1).ToString("yyyyMMdd") });
        Assert.True(Global.showAttention && Global.NewMail);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_PopupAttendanceCheck);
        Until(() => Shown("Tabs/Tab2/Cell1/Selected") != null, "the calendar on day 8");

        Assert.Equal(("8", 8), (Text("Tabs/Tab2/Cell1/Label_Date"), DataManager.instance.UdAttentionInfo.attentionId));
        Assert.Null(Shown("Tabs/Tab1"));
        Assert.Equal((1000, 2), ((int)user.List("UdMail").Last()["mailGold"], (int)user.List("UdMail").Last()["mailType"]));
    }

    /// <summary>The names the list's cells show (FriendList, AddFriend/Request, AddFriend/Waiting).</summary>
    static string[] Listed(string list)
    {
        return UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.gameObject.activeInHierarchy && l.name == "Label_Name" && PathOf(l.transform).Contains(list + "/Scroll/Grid/"))
            .Select(l => l.text).ToArray();
    }

    // T29: the game's user invites a second user by the ID the game shows that user (its sNo's first eight characters);
    // the sent-invites tab lists that user; the other accepts on its own device, and the friends screen opened again lists
    // them as a friend
    [Fact]
    public void Friends_ASecondUserInvitedByItsShownId_IsListedAsSent_ThenAsAFriendOnceItAccepts()
    {
        var other = game.SignUp("b0b0c4f3e2d1a9");
        other.Info["nickname"] = "Bravo02";
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.FriendsManagement);
        Until(() => game.Calls.Contains("Friend/ListFriendInviteSend") && !Busy(), "the friends screen's lists");
        Tap("Tabs/Tab_Add");
        Shown("AddFriend/Input_ID").GetComponent<UIInput>().value = "b0b0c4f3";
        Tap("AddFriend/Btn_Invite");
        Assert.Equal(LocalizationManager.GT_Etc("friend_invite_success"), PopupOk());
        Tap("AddFriend/Toggle_Waiting");
        Until(() => Listed("Waiting").Contains("Bravo02"), "the sent invite listed");
        Assert.Equal(user.SNo, (string)other.List("FriendReceive").Single()["friendSNo"]);

        new WebClient().DownloadString("http://127.0.0.1:" + game.Port + "/Friend/AcceptFriend?sNo=" + other.SNo + "&inviteSNo=" + user.SNo);
        Tap("FriendsManagement/Btn_Close");
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.FriendsManagement);
        Until(() => Listed("FriendList").Contains("Bravo02"), "the new friend listed");
        Assert.Empty(user.List("FriendSend"));
    }

    // the friends list sorted by last play puts the friend who played an hour ago before a higher-ranked one who played
    // three days ago
    [Fact]
    public void Friends_SortedByLastPlay_PutTheLatestPlayerFirst()
    {
        EnterTown(u =>
        {
            foreach (var (sNo, nickname, rank, days) in new[] { ("f-old", "Old03", 30, 3), ("f-new", "New04", 10, 0) })
                u.List("UdFriend").Add(new JObject { ["friendSNo"] = sNo, ["friendType"] = 2, ["nickname"] = nickname, ["userRank"] = rank,
                    ["lastLoginDate"] = DateTime.Now.AddDays(-days).AddHours(-1).ToString("yyyy-MM-dd'T'HH:mm:ss") });
        });
        var friends = EvriViaUIManager.Inst.Show<EvriViaFriendsManagement>(EvriViaUIManager.Kind.FriendsManagement);
        Until(() => Listed("FriendList").Length == 2 && !Busy(), "the friends listed");
        friends.friendList.Sorting(EvriViaFriendCell.SortType.LastPlayTime);

        Assert.Equal(new[] { "New04", "Old03" }, UnityEngine.Object.FindObjectsOfType<EvriViaFriendCell>().Where(c => c.gameObject.activeInHierarchy)
            .OrderBy(c => c.name, StringComparer.Ordinal).Select(c => c.labelName.text));
    }

    // a user with no face unit chosen (0) opens the profile's face screen: it opens without an error, no unit chosen;
    // picking the knight and OK makes it the face
    [Fact]
    public void Face_WithNoneChosenYet_OpensWithNoUnitChosen_AndTakesAPick()
    {
        EnterTown(u => u.Info["userDelegateUnit"] = 0);
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Option_UserOption);
        var log = new System.IO.StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { Tap("Obj_UserInfo/Btn_Face"); }
        finally { Console.SetOut(console); }
        Assert.DoesNotContain("Exception:", log.ToString());
        Assert.False(Shown("Popup_ChangeUnit/Scroll/Grid/unit_00007").GetComponent<UIToggle>().value);
        Tap("Popup_ChangeUnit/Scroll/Grid/unit_00007");
        Tap("Popup_ChangeUnit/OK");
        Until(() => (long)user.Info["userDelegateUnit"] == 7 && !Busy(), "the face saved");
    }

    // T31: purchases in the item shop move the "buy 5 times" mission (2/5) and the daily "buy once" on; the third
    // purchase clears the first, whose notice shows as the shop closes and leads to it; its reward (bonus dia) and the
    // daily one's (an item) are claimed from their cells
    [Fact]
    public void Missions_ShopPurchasesMoveThemOn_AndTheRewardsOfTheClearedOnesLand()
    {
        EnterTown(u => u.List("UdMissionGeneral")[0].Remove());
        EvriViaUIManager.Inst.Show<EvriViaShop>(EvriViaUIManager.Kind.Shop_Item).ShowStore(EvriViaShopItem.ItemShopTab.BOOSTER);
        for (int i = 0; i < 3; i++)
        {
            Tap("Booster/Scroll/Grid/Obj_ShopItemCell");
            PopupOk();
            PopupOk();
        }
        Tap("Shop_Item/Obj_CloseBtn");
        Until(() => Shown("Mission_MissionClear/Label_Text") != null, "the mission-cleared notice");
        Assert.StartsWith(LocalizationManager.GT_Mission("mission_general_102", 0), Text("Mission_MissionClear/Label_Text"));
        Tap("Mission_MissionClear/Btn_Show");
        Until(() => Shown("Tab_Battle/Obj_ItemList/Obj_ItemGrid/mission_cell_0_1_00/Label_Rate") != null, "the general missions");
        Assert.Equal("5/5", Text("mission_cell_0_1_00/Label_Rate"));
        Tap("Btn_Receive");
        PopupOk();
        Tap("Mission/Btn_Close");
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionMenu);
        Tap("Mission_MissionMenu/Btn_Period");
        Tap("Tab_Daily/Obj_ItemList/Obj_ItemGrid/mission_cell_0_1_01/Btn_Receive");
        PopupOk();

        Assert.Equal((110, 2), ((int)user.Info["userDiaBonus"], (int)user.List("UdItem").Single(i => (int)i["itemId"] == 100001)["itemCount"]));
        Assert.Equal(new[] { "Y", "N" }, user.List("UdMissionPeriod").Where(m => (int)m["tabType"] == 1).Select(m => (string)m["isReward"]));
        var weekly = user.List("UdMissionPeriod").Single(m => (int)m["tabType"] == 2 && (int)m["missionType"] == 102);
        Assert.Equal((3, 1), ((int)weekly["missionCount"], (int)weekly["isClear"]));
    }
}
