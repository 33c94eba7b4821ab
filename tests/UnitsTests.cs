using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Servers.Game;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// 005's unit and equipment screens through their views (the hubs' wired buttons, the cells and buttons the code
/// hooks up), against the stand-in game server started here: a signed-in user past the tutorial holding the new
/// user's units, items and equipment.
/// </summary>
public class UnitsTests : IDisposable
{
    readonly GameServer game;
    GameServer.User user;

    public UnitsTests()
    {
        EngineLoop.Reset();
        EngineLoop.ResourcesRoot = Path.Combine(Root(), "005_CytaTec", "Resources");
        EngineLoop.DataPath = Path.Combine(Path.GetTempPath(), "units-tests-" + Guid.NewGuid().ToString("N"));
        game = GameServer.Start(EvriViaConfiguration.port);
        NewLaunch.Reset();
        EngineLoop.RegisterScene("Town", () =>
        {
            new GameObject("UI Root").AddComponent<UIRoot>();
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        });
        SignIn();
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        game.Dispose();
    }

    /// <summary>Signed in (Login2) as a user past the tutorial with the starting units; the game's tables and the user's rows loaded.</summary>
    void SignIn()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        EngineLoop.Step();
        EvriViaLoginManager.Init();
        NetworkManager.Init();
        EvriViaLoginManager.RENRELIALogin("GUEST", (ok, code, message) => { });
        user = game.SignUp(EvriViaLoginManager.sNo);
        var created = JObject.Parse(File.ReadAllText(Path.Combine(game.DataDir, "NewUser.json")))["created"];
        long seq = 0;
        foreach (JObject unit in created["UdUnit"])
            user.List("UdUnit").Add(new JObject(unit) { ["unitSeq"] = ++seq });
        user.Info["userLeaderUnit"] = user.Info["userDelegateUnit"] = 1;
        user.Info["statusTutorial"] = UdUser.TUTORIAL_COMPLETE;
        user.Info["userGold"] = 5000;
        user.Info["userRank"] = 10;
        bool done = false;
        NetworkManager.Login2(EvriViaLoginManager.sNo, EvriViaLoginManager.authTicket, DataManager.instance.deviceUuid, "N", 2, (q, r) => done = true);
        Until(() => done, "Login2");

        var dm = DataManager.instance;
        foreach (var file in Directory.GetFiles(game.DataDir, "Gd*.json"))
        {
            var table = typeof(DataManager).GetField(Path.GetFileNameWithoutExtension(file) + "Info");
            if (table == null || !table.FieldType.IsGenericType) continue;
            var rows = JsonConvert.DeserializeObject(File.ReadAllText(file), table.FieldType.GetGenericArguments()[0].MakeArrayType());
            table.FieldType.GetMethod("Set").Invoke(table.GetValue(dm), new[] { rows });
        }
        dm.UdUserInfo = user.Info.ToObject<UdUser>();
        dm.InitUdUnitInfo(user.List("UdUnit").ToObject<UdUnit[]>());
        dm.InitUdItemInfo(user.List("UdItem").ToObject<UdItem[]>());
        dm.InitUdEquipInfo(user.List("UdEquip").ToObject<UdEquip[]>());
    }

    /// <summary>A tap on the shown object at the end of this path, as NGUI's camera delivers it (the newest match).</summary>
    static void Tap(string path)
    {
        GameObject go = null;
        Until(() => (go = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.activeInHierarchy && ("/" + PathOf(t)).EndsWith("/" + path))
            .Select(t => t.gameObject).LastOrDefault()) != null, path);
        UICamera.Notify(go, "OnPress", true);
        UICamera.Notify(go, "OnPress", false);
        UICamera.Notify(go, "OnClick", null);
    }

    static string Label(string path)
    {
        return UnityEngine.Object.FindObjectsOfType<UILabel>().LastOrDefault(l => l.gameObject.activeInHierarchy && PathOf(l.transform).EndsWith(path))?.text;
    }

    void Called(string api) { Until(() => game.Calls.Contains(api) && NetworkManagerIdle(), api); }

    internal static bool NetworkManagerIdle()
    {
        return typeof(NetworkManager).GetField("_nowAPICall", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null;
    }

    JObject Unit(long seq) { return user.List("UdUnit").OfType<JObject>().FirstOrDefault(u => (long)u["unitSeq"] == seq); }

    static void Hub(EvriViaUIManager.Kind kind) { EvriViaUIManager.Inst.Show(kind); }

    // The unit hub's list button lists the six starting units; a cell opens the unit's info, another cell in its list the next.
    [Fact]
    public void UnitList_ShowsTheUnits_AndACellOpensItsInfo()
    {
        Hub(EvriViaUIManager.Kind.HeroSide);
        Tap("HeroSide/Btn_UnitList");
        Assert.Equal("6/50", Label("HeroManagementList/Obj_UnitCnt/Label_Count"));
        Tap("Obj_TabBig/ScrollView/Grid/0_1_1_254_101002_254_0");
        Assert.Equal("Lv.1 ch_Ar_Archer01", Label("HeroInfo/Obj_HeroInfo/Label_Name"));
        Tap("Obj_List/ScrollView/Grid/0_1_1_254_101003_254_0");
        Assert.Equal("Lv.1 ch_Ma_Mage01", Label("HeroInfo/Obj_HeroInfo/Label_Name"));
    }

    // Two potions queued (100 + 500 EXP) and the popup closed: its confirmation sends them and the unit reaches level 4.
    [Fact]
    public void Potions_QueuedInTheUnitInfo_LevelTheUnitOnClose()
    {
        ((EvriViaUnitInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroInfo, false)).Set(2);
        Tap("Obj_HeroInfo/Btn_ItemUse");
        Tap("Grid_Item/100101/Obj_AllIcon/Obj_Icon");
        Tap("Grid_Item/100102/Obj_AllIcon/Obj_Icon");
        Tap("HeroInfo_ConsumPopUp/Btn_Close");
        Tap("Popup/OK");
        Called("Item/UseUnitMultiPotionItem");
        Assert.Equal((4L, 600L), ((long)Unit(2)["unitLevel"], (long)Unit(2)["unitExp"]));
        Assert.Equal("Lv.4 ch_Ar_Archer01", Label("HeroInfo/Obj_HeroInfo/Label_Name"));
    }

    // A level-60 unit 100 EXP short of its cap given the 500 EXP potion, in a table that runs on to level 61: the preview stops at level 60's total.
    [Fact]
    public void Potions_PastLevel60_ThePreviewStopsAtLevel60sTotal()
    {
        var levels = DataManager.instance.GdUnitLevelExpInfo;
        levels.Set(levels.list.Concat(new[] { new GdUnitLevelExp { id = 61, nextLevel = 62, needExp = 6100, needExpSum = 189100 } }).ToArray());
        var unit = DataManager.instance.UdUnitInfo[2];
        unit.unitLevel = 60;
        unit.unitExp = 182900;
        DataManager.instance.UdUnitInfo[2] = unit;
        ((EvriViaUnitInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroInfo, false)).Set(2);
        Tap("Obj_HeroInfo/Btn_ItemUse");
        Tap("Grid_Item/100102/Obj_AllIcon/Obj_Icon");
        for (int i = 0; i < 150; i++) EngineLoop.Step(1f / 30f);
        Assert.Equal(("Lv60", "100%"), (Label("Grid_Unit/Obj_HeroSlot_L/Label_Level"), Label("Grid_Unit/Obj_HeroSlot_L/Obj_Gauge/Label_Percent")));
    }

    // From the inventory: the 100 EXP potion's info, its use button, two taps on the mage and the popup closed: sent, level 2.
    [Fact]
    public void Potions_FromTheInventory_LevelTheTappedUnit()
    {
        Hub(EvriViaUIManager.Kind.Inventory_InvenSide);
        Tap("Inventory_InvenSide/Btn_Sell");
        Tap("Obj_Inventory/ScrollView/Grid/Item_Union(100101)/Obj_Icon");
        Tap("Panel_ItemInfo/Obj_ButtonType_05/Obj_Button_Consume");
        Tap("Obj_ConsumPopUp/ScrollView/Grid/0_1_1_254_101003_254_0");
        Tap("Obj_ConsumPopUp/ScrollView/Grid/0_1_1_254_101003_254_0");
        Tap("Obj_ConsumPopUp/Obj_CloseBtn");
        Tap("Popup/OK");
        Called("Item/UseUnitPotionItem");
        Assert.Equal((2L, 200L, 8L), ((long)Unit(3)["unitLevel"], (long)Unit(3)["unitExp"], Items(100101)));
    }

    // EvriViaConsume's request (no screen opens it yet) for two 100 EXP potions on the mage: the reply's unit replaces the mage's row, under its seq.
    [Fact]
    public void Potions_ConsumeReply_IsStoredUnderTheUnitSeq()
    {
        var consume = new GameObject("Consume").AddComponent<EvriViaConsume>();
        typeof(EvriViaConsume).GetMethod("UseUnitPotionItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(consume, new object[] { 100101, "3", "2" });
        Called("Item/UseUnitPotionItem");
        Assert.Equal((2, 6), (DataManager.instance.UdUnitInfo[3].unitLevel, DataManager.instance.UdUnitInfo.Count));
    }

    // The archer's leader button compares the two leader skills; its OK makes the archer the leader and closes the info.
    [Fact]
    public void Leader_IsSetFromTheUnitInfo()
    {
        DataManager.instance.InitSkillTriggerData((Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(
            Path.Combine(Root(), "stubs", "Servers", "Cdn", "Bundles", "Gameplay", "SkillTriggerData", "SkillTriggerData.txt"))));
        ((EvriViaUnitInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroInfo, false)).Set(2);
        Tap("Obj_HeroInfo/Btn_Leader");
        Assert.Equal(("선봉", "매의 눈"), (Label("Before/Obj_LeaderSkill/Label_SkillName"), Label("After/Obj_LeaderSkill/Label_SkillName")));
        Tap("Obj_Leader/Btn_Ok");
        Called("User/ModifyUserLeaderUnit");
        Assert.Equal((2L, 2L), ((long)user.Info["userLeaderUnit"], DataManager.instance.UdUserInfo.userLeaderUnit));
    }

    // The unit hub's grade-up screen with a +5 knight picked.
    void PickAKnightToGradeUp()
    {
        Hub(EvriViaUIManager.Kind.HeroSide);
        Tap("HeroSide/Btn_Breakthrough");
        Tap("Obj_List/Grid/0_1_1_254_101001_254_0");
    }

    // A +5 knight picked, the other +5 knight as its material, the rune button: gold and runes paid, grade 2, the material gone.
    [Fact]
    public void GradeUp_TakesGoldRunesAndTheMaterial()
    {
        PickAKnightToGradeUp();
        Tap("Obj_List/Grid/0_1_1_254_101001_254_0");
        Tap("Obj_Info/Obj_ButtonUpgradeTop");
        // (its handler refreshes the town's top bar, which this test does not show)
        Until(() => game.Calls.Contains("Unit/GradeUpUnit"), "GradeUpUnit");
        var knights = new[] { 4L, 5L }.Select(Unit).Where(u => u != null).ToArray();
        Assert.Equal(2, (int)Assert.Single(knights)["unitGrade"]);
        Assert.Equal(4000L, (long)user.Info["userGold"]);
        Assert.Equal(8L, (long)user.List("UdItem").OfType<JObject>().First(i => (int)i["itemId"] == 100201)["itemCount"]);
    }

    // Grades with no universal-rune route (rune count 0) while the user holds universal runes: the knight's universal-rune button stays disabled.
    [Fact]
    public void GradeUp_WithNoRuneRoute_TheUniversalRuneButtonIsDisabled()
    {
        var costs = DataManager.instance.GdUnitGradeCostInfo.list;
        for (int i = 0; i < costs.Length; i++) costs[i].allRuneCount = 0;
        DataManager.instance.UdItemInfo[Global.UniversalRune] = new UdItem { itemId = Global.UniversalRune, itemCount = 30 };
        PickAKnightToGradeUp();
        Assert.Equal("Btn_start_disable", UnityEngine.Object.FindObjectsOfType<UISprite>().Last(s => s.gameObject.activeInHierarchy && PathOf(s.transform).EndsWith("Obj_Info/Obj_ButtonUpgradeBot")).spriteName);
    }

    // The archer enchanted with the mage and the other archer: 40 + 40 gauge for 2 x 100 gold, both materials spent.
    [Fact]
    public void Enchant_FillsTheGaugeWithTheMaterialUnits()
    {
        Hub(EvriViaUIManager.Kind.HeroSide);
        Tap("HeroSide/Btn_Enchant");
        Tap("Obj_UnitList/Panel/Grid/0_1_1_254_101002_254_0");
        Tap("Obj_TabMgr/Tab_Material");
        Tap("Obj_UnitList/Panel/Grid/0_1_1_254_101003_254_0");
        Tap("Obj_UnitList/Panel/Grid/0_1_1_254_101002_254_0");
        Tap("HeroEnhanced/Btn_Enchant");
        Assert.Equal("200", Label("Obj_Confirm/Label_Gold"));
        Tap("Obj_Confirm/Btn_OK");
        Called("Unit/EnchantUnit");
        Until(() => Label("Obj_Result/Label_GaugeAfter") == "80%", "the result");
        Assert.Equal(4, user.List("UdUnit").Count);
        Assert.Equal(4800L, (long)user.Info["userGold"]);
    }

    // Two units checked in the sale list and sold through the confirmation: gone, paid at GdUnitSell's grade-1 price.
    [Fact]
    public void Sell_SellsTheCheckedUnits()
    {
        Hub(EvriViaUIManager.Kind.HeroSide);
        Tap("HeroSide/Btn_Sell");
        Tap("Obj_UnitList/Panel/Grid/0_1_1_254_101003_254_0");
        Tap("Obj_UnitList/Panel/Grid/0_1_1_254_101002_254_0");
        Tap("HeroSell/Btn_Sell");
        Assert.Equal("200", Label("Obj_Confirm/Label_Gold"));
        Tap("Obj_Confirm/Btn_Sell");
        Called("Unit/SellUnit");
        Assert.Equal(4, user.List("UdUnit").Count);
        Assert.Equal(5200L, (long)user.Info["userGold"]);
    }

    // The leader is not in the sale list; asked for anyway, the server refuses it and the unit stays.
    [Fact]
    public void Sell_TheLeaderIsNotListed_AndIsRefused()
    {
        Hub(EvriViaUIManager.Kind.HeroSide);
        Tap("HeroSide/Btn_Sell");
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<EvriViaHeroSlot>(), s => s.gameObject.activeInHierarchy && s.unitSeq == 1);
        EvriViaUIManager.Inst.GetUI<EvriViaUnitSell>(EvriViaUIManager.Kind.HeroSell).SellUnit(new long[] { 1 });
        Called("Unit/SellUnit");
        Assert.NotNull(Unit(1));
        Assert.Contains("1203", UnityEngine.Object.FindObjectsOfType<EvriViaUIPopup>().First(p => p.gameObject.activeInHierarchy).info.message);
    }

    // The archer's bow worn from the wear screen raises the attack shown (30) by its 7; taken off (5 dia) it drops back.
    [Fact]
    public void Equip_WornAndTakenOff_ChangesTheAttackShown()
    {
        Hub(EvriViaUIManager.Kind.HeroSide);
        Tap("HeroSide/Btn_Wear");
        Tap("Obj_Tab/Toggle_02");
        Tap("Obj_EquipList/ScrollView/Grid/Item_Equip2_2147483646_2_2147483640/Obj_ButtonEquip");
        Tap("Obj_EquipPopup/Obj_ButtonConfirm");
        Called("Equip/MountEquip");
        Assert.Equal("37", Label("Obj_UnitEquipInfo/Obj_Stat/Label_Value01"));
        Tap("Obj_UnitEquipInfo/Obj_EquipPanel/Obj_Btn/Btn_5");
        Tap("Popup/OK");
        Called("Equip/UnmountEquip");
        Assert.Equal("30", Label("Obj_UnitEquipInfo/Obj_Stat/Label_Value01"));
        Assert.Equal(95L, (long)user.Info["userDiaBonus"]);
    }

    JObject Equip(long seq) { return user.List("UdEquip").OfType<JObject>().FirstOrDefault(e => (long)e["equipSeq"] == seq); }

    long Items(int id) { return (long)user.List("UdItem").OfType<JObject>().First(i => (int)i["itemId"] == id)["itemCount"]; }

    // The skills the login reads from the CDN's SkillTriggerData bundle, then the hero screen's first skill's upgrade popup.
    void OpenFirstSkillsUpgrade()
    {
        DataManager.instance.InitSkillTriggerData((Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(
            Path.Combine(Root(), "stubs", "Servers", "Cdn", "Bundles", "Gameplay", "SkillTriggerData", "SkillTriggerData.txt"))));
        Hub(EvriViaUIManager.Kind.HeroSide);
        Tap("HeroSide/Btn_SkillUpgrade");
        Tap("Obj_SkillInfo/Grid/Skill0/Obj_ButtonUpgrade");
    }

    // The first skill's upgrade button and the confirmation's OK (its unit and skill type bound from the popup): level 2 for 100 gold.
    [Fact]
    public void Skill_LevelsUpForItsGold()
    {
        OpenFirstSkillsUpgrade();
        Tap("Obj_SkillPopup/Btn_Ok");
        Called("Unit/LevelUpUnitSkill");
        Assert.Equal("Lv.2/5", Label("Obj_SkillInfo/Grid/Skill0/Label_SkillLv"));
        Assert.Equal(4900L, (long)user.Info["userGold"]);
    }

    // The first skill is the unit's passive: its upgrade popup labels it passive.
    [Fact]
    public void Skill_ThePassivesPopupSaysPassive()
    {
        OpenFirstSkillsUpgrade();
        Assert.Equal(LocalizationManager.GT_Etc("skill_name_passive"), Label("Obj_SkillPopup/Label_SkillType"));
    }

    // An icon that showed a +3 worn piece, then set to stamina, shows neither the +3 nor the worn badge.
    [Fact]
    public void ItemIcon_SetToStamina_DropsTheWornPiecesBadges()
    {
        var slot = NGUITools.AddChild(new GameObject("Icons"), Resources.Load("UI/Icon/Obj_AllIcon") as GameObject).GetComponent<InventoryItemSlot>();
        var piece = DataManager.instance.UdEquipInfo[502];
        piece.equipForce = 3;
        slot.SetItem(piece, false, true, true);
        slot.SetStamina(5);
        Assert.Equal((false, false), (slot.gradeLabel.gameObject.activeSelf, slot.useIcon.gameObject.activeSelf));
    }

    // A hero slot that showed the archer, then given a friend's level-7 mage, shows the mage's level.
    [Fact]
    public void HeroSlot_GivenAFriendsUnit_ShowsIt()
    {
        var slot = NGUITools.AddChild(new GameObject("Slots"), Resources.Load("UI/Icon/Obj_HeroSlot_L") as GameObject).GetComponent<EvriViaHeroSlot>();
        slot.Set(2);
        slot.SetFriendUnit(new UdUnit { unitId = 101003, unitLevel = 7, unitGrade = 1 });
        Assert.Equal("Lv7", slot.levelLabel.text);
    }

    // Upgrade with nothing picked sends nothing; two 40 and two 120 stones take the long sword to +1 with 120 EXP over, for 4 x 10 gold.
    [Fact]
    public void Strengthen_NeedsAMaterial_AndStonesRaiseTheStrength()
    {
        Hub(EvriViaUIManager.Kind.Inventory_InvenSide);
        Tap("Inventory_InvenSide/Btn_Upgrade");
        Tap("Obj_TabMgr/Tab_Equip");
        Tap("Obj_ItemUpgradeSelect/Obj_EquipPanel/Obj_Btn/Btn_4");
        Tap("Obj_LeftSide/Obj_ButtonUpgrade");
        foreach (var stone in new[] { 100301, 100301, 100302, 100302 })
            Tap("Obj_ItemList/ScrollView/Grid/Item_" + stone + "/Obj_Icon");
        Assert.DoesNotContain("Equip/ForceEquip", game.Calls);
        Tap("Obj_LeftSide/Obj_ButtonUpgrade");
        Until(() => game.Calls.Contains("Equip/ForceEquip"), "ForceEquip");
        Assert.Equal((1, 120L), ((int)Equip(502)["equipForce"], (long)Equip(502)["exp"]));
        Assert.Equal((8L, 1L, 4960L), (Items(100301), Items(100302), (long)user.Info["userGold"]));
    }

    // The +5 sword raised a grade (value x 1.5, strength back to 0) for 900 gold; the grade-5 bow's attribute rolled again within its range.
    [Fact]
    public void Refine_RaisesTheGrade_AndTempersTheAttribute()
    {
        Hub(EvriViaUIManager.Kind.Inventory_InvenSide);
        Tap("Inventory_InvenSide/Btn_Refine");
        Tap("Obj_TabMgr/Tab_1");
        Tap("Obj_ItemRefinement/Obj_EquipPanel/Obj_Btn/Btn_1");
        Tap("Obj_Confirm/Btn_Temper");
        Called("Equip/TemperEquip");
        Assert.Equal((3, 0, 13), ((int)Equip(504)["grade"], (int)Equip(504)["equipForce"], (int)Equip(504)["itemValue"]));
        Tap("Obj_Result/Obj_BtnOk/Btn_Ok");
        Tap("Obj_TabMgr/Tab_2");
        Tap("Obj_ItemRefinement/Obj_EquipPanel/Obj_Btn/Btn_3");
        Tap("Obj_Choose/Opt0");
        Tap("Obj_Confirm/Btn_Temper");
        Until(() => game.Calls.Count(c => c == "Equip/TemperEquip") == 2 && NetworkManagerIdle(), "the temper");
        Assert.InRange((int)Equip(505)["attr01Value"], 100, 500);
        Assert.Equal(5000L - 900 - 1800, (long)user.Info["userGold"]);
    }

    // The owned design crafted: its two runes and 500 gold spent, a new Iron Sword of 12-18 attack, the design kept.
    [Fact]
    public void Craft_MakesThePieceFromTheDesign()
    {
        Hub(EvriViaUIManager.Kind.Inventory_InvenSide);
        Tap("Inventory_InvenSide/Btn_Make");
        Tap("Obj_LeftSide/Obj_ButtonCraft");
        Until(() => game.Calls.Contains("Equip/ProductEquip"), "ProductEquip");
        var made = user.List("UdEquip").OfType<JObject>().Single(e => (int)e["equipId"] == 200101);
        Assert.InRange((int)made["itemValue"], 12, 18);
        Assert.Equal((8L, 4500L), (Items(100201), (long)user.Info["userGold"]));
        Assert.Single(user.List("UdScroll"));
    }

    // The equipment tab's bulk sale: the sword and the bow checked and sold at their grade-1 price (2 x 100).
    [Fact]
    public void EquipmentSale_SellsTheCheckedPieces()
    {
        Hub(EvriViaUIManager.Kind.Inventory_InvenSide);
        Tap("Inventory_InvenSide/Btn_Sell");
        Tap("Obj_Tab/Toggle_02");
        Tap("Obj_EquipInfo/Obj_ButtonBulkSales");
        Tap("Obj_SellItemList/ScrollView/Grid/Item_Equip2_2147483646_1_2147483639/Obj_Icon");
        Tap("Obj_SellItemList/ScrollView/Grid/Item_Equip2_2147483646_2_2147483640/Obj_Icon");
        Assert.Equal("200", Label("Obj_SellItemInfo/Label_Gold"));
        Tap("Obj_SellItemInfo/Obj_ButtonBulkSales");
        Tap("Popup/OK");
        Until(() => game.Calls.Contains("Equip/SellCheckedEquip"), "SellCheckedEquip");
        Assert.Null(Equip(501));
        Assert.Null(Equip(503));
        Assert.Equal(5200L, (long)user.Info["userGold"]);
    }

    // Single sales from the inventory's info panels: two of the 10-gold runes (Item/SellItem), then the sword (Equip/SellEquip, 100).
    [Fact]
    public void SingleSales_SellAnItemAndAPiece()
    {
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Common_CommonTop);
        Hub(EvriViaUIManager.Kind.Inventory_InvenSide);
        Tap("Inventory_InvenSide/Btn_Sell");
        Tap("Obj_Inventory/ScrollView/Grid/Item_Union(010099)/Obj_Icon");
        Tap("Panel_ItemInfo/Obj_ButtonType_06/Obj_Button_Sell");
        Tap("Panel_Sell/Obj_Sell/Sprite_UP");
        Tap("Panel_Sell/Obj_Sell/Obj_Button_YN/Obj_Y");
        Called("Item/SellItem");
        Assert.Equal((3L, 5020L), (Items(10099), (long)user.Info["userGold"]));
        Tap("Obj_Inventory/ScrollView/Grid/Item_Equip2_2147483646_1_2147483639/Obj_Icon");
        Tap("Panel_HeroEquipInfo/Button/Obj_ButtonType_03/Obj_Button_N");
        Tap("Popup/OK");
        Called("Equip/SellEquip");
        Assert.Null(Equip(501));
        Until(() => Label("Common_CommonTop/Gold/Label") == "5,120", "the gold shown");
    }

    // The EXP booster used from the booster screen turns the EXP rate on; a second is refused while it runs.
    [Fact]
    public void Booster_IsUsed_AndASecondIsRefusedWhileItRuns()
    {
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Booster);
        Tap("Grid/slot_41_20000");
        Tap("Popup/OK");
        Called("Item/UseBoosterItem");
        Assert.Equal(20000, DataManager.instance.UdBoosterInfo.expBooster);
        Assert.Equal("x0", Label("Grid/slot_41_20000/Label_Count"));
        user.List("UdItem").OfType<JObject>().First(i => (int)i["itemId"] == 100401)["itemCount"] = 1;
        bool refused = false;
        NetworkManager.UseBoosterItem(DataManager.instance.UdUserInfo.sNo, 100401, (q, r) => refused = r.GetData<NetworkManager.UseBoosterItemResult>().Code == "1128");
        Until(() => refused, "the refusal");
    }
}

