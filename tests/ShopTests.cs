using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Servers.Game;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// 005's shop, gacha, mail, friends, missions, profile and options screens: a returning user logged in to the town
/// against the stand-in servers, each screen opened as its town button opens it and used through its view's buttons.
/// </summary>
public class ShopTests : OnServers
{
    GameServer.User user;

    public ShopTests() : base("shop", "Main", "Loading", "Town") { }

    static T Shown<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
    }

    static EvriViaUIPopup Popup() { return Shown<EvriViaUIPopup>(); }

    /// <summary>A returning user past the tutorial, logged in through the start button and the download, in town.</summary>
    void EnterTown()
    {
        user = game.SignUp(SystemInfo.deviceUniqueIdentifier.ToLower().Replace("-", ""));
        foreach (var seq in new[] { 7, 8 })
            user.List("UdUnit").Add(new JObject { ["unitSeq"] = seq, ["unitId"] = 101000 + seq - 6, ["unitLevel"] = 1, ["unitGrade"] = 1 });
        user.Info["userDelegateUnit"] = 7;
        user.Info["nickname"] = "Shop01";
        user.Info["statusTutorial"] = UdUser.TUTORIAL_COMPLETE;
        user.Info["userGold"] = 1000;
        // attended today: the login's attendance check mails no reward
        user.Data["UdAttention"] = new JObject { ["attentionId"] = 1, ["attentionDate"] = DateTime.Now.ToString("yyyyMMdd") };
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        EvriViaLoginUI login = null;
        Until(() => (login = Shown<EvriViaLoginUI>()) != null && login.objGameStart.GetComponentsInChildren<Collider>().All(c => c.enabled), "the start button");
        login.OnBtnLogin();
        Until(() => Popup() != null, "the download popup");
        Popup().OK();
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Town", "the town");
    }

    /// <summary>A tap on the shown object at that path (suffix), as NGUI's camera delivers it.</summary>
    static void Tap(string path)
    {
        GameObject go = null;
        Until(() => (go = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
            .LastOrDefault(g => g.activeInHierarchy && PathOf(g.transform).EndsWith(path))) != null, path);
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
        EngineLoop.Step(1f / 30f);
    }

    void Called(string api) { Until(() => game.Calls.Contains(api), api); Until(() => !NetworkManagerBusy(), "the answer to " + api); }

    static bool NetworkManagerBusy() { return typeof(NetworkManager).GetField("_nowAPICall", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) != null; }

    /// <summary>The label at that name under the shown objects at that path (cells are named by the code).</summary>
    static string Look(string parent, string name)
    {
        return UnityEngine.Object.FindObjectsOfType<UILabel>().Last(l => l.gameObject.activeInHierarchy && l.name == name && PathOf(l.transform).Contains(parent + "/")).text;
    }

    static string Look(string path)
    {
        return UnityEngine.Object.FindObjectsOfType<UILabel>().Last(l => l.gameObject.activeInHierarchy && PathOf(l.transform).EndsWith(path)).text;
    }

    /// <summary>The shown popup's message, closed with its OK.</summary>
    static string PopupOk()
    {
        Until(() => Popup() != null && Popup() != _lastPopup, "a popup");
        _lastPopup = Popup();
        var message = _lastPopup.messageLabel.text;
        Tap("Popup/OK");
        return message;
    }

    static EvriViaUIPopup _lastPopup;

    // T8: the item shop lists the store; a gold item and a dia item are bought (each confirmed), the currencies drop
    // and the items are the user's; a dia item dearer than the user's dia is refused by its popup without a call.
    [Fact]
    public void ItemShop_BuysTwoItems_AndRefusesOneTooDear()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show<EvriViaShop>(EvriViaUIManager.Kind.Shop_Item).ShowStore(EvriViaShopItem.ItemShopTab.BOOSTER);
        Called("Store/ListItemStore");
        foreach (var tab in new[] { "Booster", "Etc", "Package" })
        {
            Tap("Tabs/Tab" + tab);
            Tap(tab + "/Scroll/Grid/Obj_ShopItemCell");
            Assert.Equal(LocalizationManager.GT_Etc("shop_purchase_popup"), PopupOk());
            Assert.Equal(LocalizationManager.GT_Etc(tab == "Package" ? "error_code_1016" : "shop_complete_popup"), PopupOk());
            if (tab == "Etc") Assert.Equal("70", Look("Etc/Scroll/Grid/Obj_ShopItemCell/ItemType/Label_MyMoney"));
        }

        Assert.Equal(2, game.Calls.Count(c => c == "Store/BuyItem"));
        Assert.Equal((700, 70), ((int)user.Info["userGold"], (int)user.Info["userDiaBonus"]));
        Assert.Equal((1, 3), (DataManager.instance.GetUdItem(100002).itemCount, DataManager.instance.GetUdItem(100003).itemCount));
    }

    // T28: the mailbox lists the user's mail; one of the gold tab is claimed (its rewards in the popup), then the rest
    // of the tab at once after the confirmation, then the friendship, dia and item tabs' one mail each; the gold, dia
    // and item attached are the user's and the box is empty.
    [Fact]
    public void Mail_ClaimsOneThenAll()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Post);
        Called("Mail/ListMail");
        Tap("Panel_Post/Tabs/Tab3");
        Assert.Equal("2/5", Look("Panel_Post/Label_Count"));
        Tap("Obj_GoButton");
        Called("Mail/RewardMail");
        Tap("Post_PopUp/Btn_Close");
        Assert.Equal("1/4", Look("Panel_Post/Label_Count"));
        Tap("Panel_Post/Btn_TotalReward");
        PopupOk();
        Called("Mail/TotalRewardMailTab");
        Tap("Post_PopUp/Btn_Close");
        Called("Mail/ListMail");
        foreach (var tab in new[] { "Tab1", "Tab4", "Tab5" })
        {
            Tap("Panel_Post/Tabs/" + tab);
            Tap("Obj_GoButton");
            Called("Mail/RewardMail");
            Tap("Post_PopUp/Btn_Close");
        }

        Assert.Empty(user.List("UdMail"));
        Assert.Equal((2500, 120, 10), ((int)user.Info["userGold"], (int)user.Info["userDiaBonus"], (int)user.Info["friendshipPoint"]));
        Assert.Equal(3, DataManager.instance.GetUdItem(100001).itemCount);
        Assert.Equal("0/0", Look("Panel_Post/Label_Count"));
        Until(() => Look("CommonTop/Label_Gold") == "2,500", "the gold shown");
    }

    // T28b: each mail of the gold tab shows the gold it carries beside its icon.
    [Fact]
    public void Mail_GoldTabShowsEachMailsGold()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Post);
        Called("Mail/ListMail");
        Tap("Panel_Post/Tabs/Tab3");
        Until(() => Look("Panel_Post/Label_Count") == "2/5", "the gold tab");
        EngineLoop.Step(1f / 30f);
        var shown = UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.gameObject.activeInHierarchy && l.name == "Label_Many").Select(l => l.text).OrderBy(t => t).ToArray();
        Assert.Equal(new[] { "1,000", "500" }, shown);
    }

    static void Type(string path, string text)
    {
        UIInput input = null;
        Until(() => (input = UnityEngine.Object.FindObjectsOfType<UIInput>().LastOrDefault(i => i.gameObject.activeInHierarchy && PathOf(i.transform).EndsWith(path))) != null, path);
        input.value = text;
    }

    // T32: the profile's nickname popup refuses an empty and a filtered name with its popup and no call, then sends a
    // good one; the comment popup sends the comment; both show on the profile and are the user's.
    [Fact]
    public void Profile_ChangesNicknameAndComment_AndRefusesBadNames()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Option_UserOption);
        Tap("Obj_UserInfo/Btn_Nickname");
        foreach (var bad in new[] { "", "GMaster" })
        {
            Type("Popup_Name/Input", bad);
            Tap("Popup_Name/OK");
            Assert.Equal(LocalizationManager.GT_Etc("useroption_nick_text_error"), PopupOk());
        }
        Assert.DoesNotContain("User/ModifyNickname", game.Calls);
        Type("Popup_Name/Input", "Hero77");
        Tap("Popup_Name/OK");
        Called("User/ModifyNickname");
        Tap("Obj_UserInfo/Btn_Comment");
        Type("Popup_Comment/Input", "Hello there");
        Tap("Popup_Comment/OK");
        Called("User/ModifyUserComment");
        EngineLoop.Step(1f / 30f);

        Assert.Equal(("Hero77", "Hello there"), ((string)user.Info["nickname"], (string)user.Info["userComment"]));
        Assert.Equal(("Hero77", "Hello there"), (Look("Obj_UserInfo/Label_Nickname"), Look("Obj_UserInfo/Label_Comment")));
    }

    // T33: the menu's option button opens the options; the BGM off box mutes the music and is saved with the settings
    // when the options close, so a fresh load of the settings file keeps it; the payment tab shows the user's dia.
    [Fact]
    public void Options_TurnTheMusicOff_AndItIsKept()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Menu);
        Tap("Menu/Btn_Option");
        Tap("Obj_Sound/BGM_Off");
        Assert.Equal((false, 0f), (EvriViaUserSettings.bgmOn, SoundManager.GetVolumeMusic()));
        Tap("Tabs/Tab_Payment");
        Assert.Equal(("0", "100"), (Look("Panel_Payment/Label_DiaPay"), Look("Panel_Payment/Label_DiaFree")));
        Tap("Option/Btn_Close");

        EvriViaUserSettings.bgmOn = true;
        EvriViaUserSettings.Load();
        Assert.False(EvriViaUserSettings.bgmOn);
    }

    // S17: a dia pack on the dia tab first asks for the store consent (an age box ticked, User/AgreeStore); then the
    // purchase goes to the billing stand-in, which answers unpaid: the game's failure message, no Store/BuyDia.
    [Fact]
    public void DiaPurchase_AsksConsent_ThenEndsUnpaid()
    {
        RENRELIAPayment.Purchases.Clear();
        EnterTown();
        EvriViaUIManager.Inst.Show<EvriViaShop>(EvriViaUIManager.Kind.Shop_Item).ShowStore(EvriViaShopItem.ItemShopTab.DIA);
        Called("Store/ListItemStore");
        Tap("Dia/Scroll/Grid/Obj_ShopItemCell");
        Tap("PopUp_AgeValidation/Toggle_Age2");
        Tap("PopUp_AgeValidation/Btn_Accept");
        Called("User/AgreeStore");
        Assert.Equal(LocalizationManager.GT_Etc("age_validation_success"), PopupOk());
        Tap("Dia/Scroll/Grid/Obj_ShopItemCell");
        Assert.Equal(LocalizationManager.GT_Etc("shop_error_buy"), PopupOk());

        Assert.Equal("Y", (string)user.Info["isAgreeStore"]);
        Assert.Single(RENRELIAPayment.Purchases);
        Assert.DoesNotContain("Store/BuyDia", game.Calls);
        Assert.Equal((0, 100), ((int)user.Info["userDiaPay"], (int)user.Info["userDiaBonus"]));
    }

    // T31: the mission menu opens the general missions; the cleared one is claimed with its button (the gold is the
    // user's), the list comes again with the next mission in its place.
    [Fact]
    public void Mission_ClaimsTheClearedOne()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Mission_MissionMenu);
        Tap("Mission_MissionMenu/Btn_General");
        Called("Mission/ListMissionPeriod");
        Assert.Equal("1/1", Look("mission_cell_0_1_00/Label_Rate"));
        Tap("Btn_Receive");
        Called("Mission/RewardMissionGeneral");
        Assert.Equal(LocalizationManager.GT_Etc("mail_reward_achievement_success"), PopupOk());
        Called("Mission/ListMissionPeriod");

        Assert.Equal(1200, (int)user.Info["userGold"]);
        Assert.Equal(new[] { 2, 3 }, user.List("UdMissionGeneral").Select(m => (int)m["missionId"]));
        Assert.Equal(new[] { "0/3", "2/5" }, UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.name == "Label_Rate" && l.gameObject.activeInHierarchy).Select(l => l.text).OrderBy(t => t));
        Assert.Equal("1,200", Look("Mission/CommonTop/Label_Gold"));
    }

    // T29: the friends screen lists the invitation another player sent; one player is invited by short id, the
    // invitation is accepted (the friend list shows them), then that friend is deleted after the confirmation.
    [Fact]
    public void Friends_InviteAcceptAndDelete()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.FriendsManagement);
        Called("Friend/ListFriendInviteSend");
        Tap("Tabs/Tab_Add");
        Assert.Equal("Bran", Look("Request/Scroll/Grid", "Label_Name"));
        Type("AddFriend/Input_ID", "ARIA0001");
        Tap("AddFriend/Btn_Invite");
        Called("Friend/InviteShortSNo");
        Assert.Equal(LocalizationManager.GT_Etc("friend_invite_success"), PopupOk());
        Tap("Btn_Accept");
        Called("Friend/AcceptFriend");
        Called("Friend/ListFriend");
        Tap("Tabs/Tab_List");
        Assert.Equal(("Bran", "1/50"), (Look("FriendList/Scroll/Grid", "Label_Name"), Look("FriendList/Label_Count")));
        Tap("Btn_Delete");
        PopupOk();
        Called("Friend/DeleteFriend");

        Assert.Empty(user.List("UdFriend"));
        Assert.Equal("Aria", (string)user.List("FriendSend").Single()["nickname"]);
        Assert.Equal(user.SNo, (string)game.Find("npc-friend-1").List("FriendReceive").Single()["friendSNo"]);
        Assert.Equal("0/50", Look("FriendList/Label_Count"));
    }

    // T30: the friends screen's support-unit tab lists the units; another one is picked and Change (confirmed) makes it
    // the support unit shown as the current one.
    [Fact]
    public void SupportUnit_IsChanged()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.FriendsManagement);
        Called("Friend/ListFriendInviteSend");
        Tap("Tabs/Tab_Unit");
        Tap("ChangeUnit/Scroll/Grid/1_98_8_101002_8");
        Tap("ChangeUnit/Btn_Change");
        PopupOk();
        Called("Friend/ModifyUserDelegateUnit");
        PopupOk();

        Assert.Equal((8, 8L), ((int)user.Info["userDelegateUnit"], DataManager.instance.UdUserInfo.userDelegateUnit));
        Assert.Equal(8L, UnityEngine.Object.FindObjectsOfType<EvriViaHeroSlot>().Single(h => h.name == "Current").unitSeq);
    }

    // S16: the menu's event button opens the notice view, whose web view (the stand-in) is given the event page; the
    // notification button hands the notice list to the platform's web view.
    [Fact]
    public void Notices_OpenInTheWebViews()
    {
        RENRELIAUiLauncher.GetInstance().Launched.Clear();
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Menu);
        Tap("Menu/Btn_Event");
        var web = UnityEngine.Object.FindObjectOfType<WebViewObject>();
        Assert.Equal(("http://fansite.example/index.html", true), (web.url, web.visibility));
        Tap("Notice/Btn_Close");
        Tap("Menu/Btn_Notification");

        Assert.Equal("https://game.example/bravery/wv/info/list.html", RENRELIAUiLauncher.GetInstance().Launched.Single().Parameters["weburl"]);
    }

    // T9: the gacha screen lists the unit and equipment stores; a unit pull and an equipment pull (each confirmed on
    // the gacha screen, the summon sequence played to its result) are paid in dia and are the user's.
    [Fact]
    public void Gacha_PullsAUnitAndAnEquipment()
    {
        EnterTown();
        var had = (user.List("UdUnit").Count, user.List("UdEquip").Count);
        EvriViaUIManager.Inst.Show<EvriViaShop>(EvriViaUIManager.Kind.Shop).ShowGacha();
        Called("Store/ListEquipStore");
        foreach (var kind in new[] { "Hero", "Equip" })
        {
            Tap("PanelMain/Btn_" + kind);
            Tap("Panel" + kind + "/Scroll/Grid/Obj_" + kind + "Cell/Btn_Purchase");
            Tap("Gacha/PopUp/Btn_Draw");
            Called(kind == "Hero" ? "Store/UnitGamble" : "Store/EquipGamble");
            Tap("Result/Buttons/Btn_OK");
            Until(() => Shown<EvriViaGacha>() == null, "the gacha closed");
            Tap("Shop/Obj_CloseBtn");
        }

        Assert.Equal((had.Item1 + 1, had.Item2 + 1), (user.List("UdUnit").Count, user.List("UdEquip").Count));
        Assert.Equal(50, (int)user.Info["userDiaBonus"]);
        Assert.True(DataManager.instance.UdUnitInfo.ContainsKey((long)user.List("UdUnit").Last()["unitSeq"]));
        Assert.True(DataManager.instance.UdEquipInfo.ContainsKey((long)user.List("UdEquip").Last()["equipSeq"]));
    }

    // T10: the tutorial's gacha (the component the tutorial battle adds at its end) plays its scenario, which opens the
    // gacha on the tutorial store; Draw pulls the store's unit for free, the result ends the scenario and leaves for Main.
    [Fact]
    public void TutorialGacha_PullsTheTutorialUnit()
    {
        EnterTown();
        new GameObject("TutorialHelper").AddComponent<EvriViaTutorialGacha>();
        Tap("Scenario/Next");
        Tap("Gacha/PopUp/Btn_Draw");
        Called("Store/UnitGamble");
        Until(() => EvriViaScenarioUI.current != null && EvriViaScenarioUI.current.currentScript.type == "script", "the scenario's last line");
        Tap("Scenario/Next");
        Until(() => Loading.nextSceneName == "Main", "the scene after the gacha");

        Assert.Equal(3, user.List("UdUnit").Count);
        Assert.Contains((int)user.List("UdUnit").Last()["unitId"], new[] { 101001, 101002, 101003 });
        Assert.Equal(100, (int)user.Info["userDiaBonus"]);
    }
}
