using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Servers.Game;
using UnityEngine;
using Xunit;
using static OnScreen;

/// <summary>
/// 005's profile face screen, gacha offers, dia prices and unit screens (model viewer, grade-up preview): a returning
/// user logged in to the town through the start button against the stand-in servers, each screen used through its view.
/// </summary>
public class ShopUnitTests : OnServers
{
    GameServer.User user;

    public ShopUnitTests() : base("shopunits", "Main", "Loading")
    {
        // the player's Town: its UI root holds NGUI's UI camera
        EngineLoop.RegisterScene("Town", () =>
        {
            var root = new GameObject("UI Root").AddComponent<UIRoot>();
            var cam = new GameObject("Camera", typeof(Camera), typeof(UICamera)).GetComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 1f;
            cam.nearClipPlane = -10f;
            cam.transform.SetParent(root.transform, false);
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        });
    }

    /// <summary>A user past the tutorial holding a knight (its face), an archer and a +5 knight (seqs 7-9), in town.</summary>
    void EnterTown()
    {
        user = game.SignUp(SystemInfo.deviceUniqueIdentifier.ToLower().Replace("-", ""));
        foreach (var (seq, id) in new[] { (7, 101001), (8, 101002), (9, 101001) })
            user.List("UdUnit").Add(new JObject { ["unitSeq"] = seq, ["unitId"] = id, ["unitLevel"] = 1, ["unitGrade"] = 1, ["unitEnchant"] = seq == 9 ? 5 : 0 });
        user.Info["userDelegateUnit"] = user.Info["userLeaderUnit"] = 7;
        user.Info["nickname"] = "Face01";
        user.Info["statusTutorial"] = UdUser.TUTORIAL_COMPLETE;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
        Tap("Login/GameStart");
        Tap("Popup/OK");
        Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Town", "the town");
    }

    void Called(string api)
    {
        Until(() => game.Calls.Contains(api) && typeof(NetworkManager).GetField("_nowAPICall", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == null, api);
    }

    static string[] Labels(string path)
    {
        return UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.gameObject.activeInHierarchy && PathOf(l.transform).EndsWith(path)).Select(l => l.text).ToArray();
    }

    static bool Chosen(string slot) { return Shown("Popup_ChangeUnit/Scroll/Grid/" + slot).GetComponent<UIToggle>().value; }

    // T32: the profile's Face button opens the face screen on the user's face (its unit seq); another unit picked and
    // OK makes it the face, which the screen shows chosen when opened again.
    [Fact]
    public void Face_OpensOnTheUsersFace_AndKeepsAChange()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Option_UserOption);
        Tap("Obj_UserInfo/Btn_Face");
        Assert.Equal((true, false), (Chosen("unit_00007"), Chosen("unit_00009")));
        Tap("Popup_ChangeUnit/Scroll/Grid/unit_00009");
        Tap("Popup_ChangeUnit/OK");
        Called("Friend/ModifyUserDelegateUnit");
        Until(() => Shown("Popup_ChangeUnit/OK") == null, "the face screen closed");
        Tap("Obj_UserInfo/Btn_Face");

        Assert.Equal((9L, 9L), ((long)user.Info["userDelegateUnit"], DataManager.instance.UdUserInfo.userDelegateUnit));
        Assert.Equal((false, true), (Chosen("unit_00007"), Chosen("unit_00009")));
    }

    // T9: the hero offer's second button buys its three-unit pull: three cards, each a drawn unit; the equipment offer's
    // first button draws one piece, shown with its name and attack.
    [Fact]
    public void Gacha_TheSecondButtonPullsThree_AndAPieceShowsWithItsStats()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show<EvriViaShop>(EvriViaUIManager.Kind.Shop).ShowGacha();
        Called("Store/ListEquipStore");
        Tap("PanelMain/Btn_Hero");
        Tap("PanelHero/Scroll/Grid/Obj_HeroCell/Btn_Purchase01");
        Tap("Gacha/PopUp/Btn_Draw");
        Called("Store/UnitGamble");
        Tap("Result/Btn_Open");
        var drawn = user.List("UdUnit").Skip(3).Select(u => LocalizationManager.GT_Unit((int)u["unitId"], 0)).ToArray();
        Assert.Equal(drawn.OrderBy(n => n), UnityEngine.Object.FindObjectsOfType<UILabel>()
            .Where(l => l.gameObject.activeInHierarchy && l.name == "Label_Name" && PathOf(l.transform).Contains("Result/Multiple/Grid/")).Select(l => l.text).OrderBy(n => n));
        Tap("Result/Buttons/Btn_OK");
        Tap("Shop/Obj_CloseBtn");
        Tap("PanelMain/Btn_Equip");
        Tap("PanelEquip/Scroll/Grid/Obj_EquipCell/Btn_Purchase");
        Tap("Gacha/PopUp/Btn_Draw");
        Called("Store/EquipGamble");
        var piece = (JObject)user.List("UdEquip").Last();
        Until(() => Labels("Result/Equip/Obj_EquipStat/AttackPower/Label_Value").SingleOrDefault() == (string)piece["itemValue"], "the piece's attack");

        Assert.Equal(LocalizationManager.GT_Equip((string)piece["equipName"]), Labels("Result/Equip/Obj_EquipSlot/Label_Name").Single());
        Assert.Equal(20, (int)user.Info["userDiaBonus"]);
    }

    // S23: the item shop's dia tab shows each pack at its store row's price, as the device's store gives it.
    [Fact]
    public void DiaTab_ShowsTheStoreRowsPrices()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show<EvriViaShop>(EvriViaUIManager.Kind.Shop_Item).ShowStore(EvriViaShopItem.ItemShopTab.DIA);
        Called("Store/ListItemStore");
        var currency = RegionInfo.CurrentRegion.ISOCurrencySymbol;
        Until(() => Labels("Obj_ShopItemCell/GemType/Label_Cost").OrderBy(p => p).SequenceEqual(new[] { currency + " 120", currency + " 600" }), "the prices");
    }

    // T13: the grade-up preview of the +5 knight shows each attribute's gain at the next grade (GdUnit's per-grade limit, 3).
    [Fact]
    public void GradeUp_PreviewShowsTheGains()
    {
        EnterTown();
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroSide);
        Tap("HeroSide/Btn_Breakthrough");
        EvriViaHeroSlot knight = null;
        Until(() => (knight = UnityEngine.Object.FindObjectsOfType<EvriViaHeroSlot>().FirstOrDefault(h => h.unitSeq == 9 && PathOf(h.transform).Contains("Obj_List/Grid"))) != null, "the +5 knight");
        Tap(PathOf(knight.transform));

        Assert.Equal(new[] { "3", "3", "3", "3" }, Enumerable.Range(0, 4).Select(i => Labels("Obj_Status/Stat" + i + "/Label_AddValue").Single()));
    }

    // T11: with a unit's info open, the raw mouse dragged across its model spins it, and a click on it plays one of its
    // animations.
    [Fact]
    public void ModelViewer_SpinsOnADrag_AndAnimatesOnAClick()
    {
        EnterTown();
        ((EvriViaUnitInfo)EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.HeroInfo, false)).Set(7);
        SpinObject model = null;
        Until(() => (model = UnityEngine.Object.FindObjectOfType<SpinObject>()) != null, "the model");
        var at = UICamera.currentCamera.WorldToScreenPoint(model.GetComponent<CapsuleCollider>().transform.TransformPoint(new Vector3(0f, 1.2f, 0f)));
        var turned = model.transform.eulerAngles.y;
        Mouse(at, at + new Vector3(-100f, 0f, 0f));
        Assert.NotEqual(turned, model.transform.eulerAngles.y);
        var animation = model.GetComponent<Animation>();
        animation.Stop();
        Mouse(at, at);
        Assert.True(animation.isPlaying);
    }

    /// <summary>The raw mouse button pressed on one screen point, the pointer moved to the other, then released.</summary>
    static void Mouse(Vector3 from, Vector3 to)
    {
        Input.SetMousePosition(from);
        Input.SetKey(KeyCode.Mouse0, true);
        EngineLoop.Step(1f / 30f);
        Input.SetMousePosition(to);
        EngineLoop.Step(1f / 30f);
        Input.SetKey(KeyCode.Mouse0, false);
        EngineLoop.Step(1f / 30f);
    }
}
