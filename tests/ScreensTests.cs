/*
 * Exercises out-of-battle screens inside a fresh engine whose Town scene holds only a UI Root,
 * which the constructor rebuilds before every test. The fade test shows a panel label again while
 * it is still fading out. The grid test builds a clipped vertical scroll view by hand, fills a
 * reuse grid with ten rows and checks cell placement, recycling and rebinding after a scroll and
 * after a removal. The enhance test wires every field of the enhance screen itself, clicks through
 * both tabs and answers the enchant request from a local HttpListener. The shop test sets the
 * user's currencies and event rows and calls the cost and event checks directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// 005's out-of-battle screens: the recycled list, the unit enhance confirm and the shop's cost checks.
/// </summary>
public class ScreensTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from a new engine with Town
    /// loaded and one frame stepped.
    /// </summary>
    public ScreensTests()
    {
        OnScreen.NewEngine("screens");
        EngineLoop.RegisterScene("Town", () => new GameObject("UI Root").AddComponent<UIRoot>());
        UnityEngine.SceneManagement.SceneManager.LoadScene("Town");
        // A scene load takes effect on a later frame, so this step is what lets
        // GameObject.Find("UI Root") succeed in the fade test.
        EngineLoop.Step();
    }

    /// <summary>
    /// Creates a named child under parent, keeping its local transform (worldPositionStays false),
    /// and returns the component added to it.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Loads the prefab at path from Resources and instantiates it as a child of parent.
    /// </summary>
    static GameObject View(GameObject parent, string path)
    {
        return NGUITools.AddChild(parent, Resources.Load(path) as GameObject);
    }

    /// <summary>
    /// Invokes the registered onClick delegate directly, skipping press handling; if nothing
    /// registered a handler, onClick is null and the call throws.
    /// </summary>
    static void Click(GameObject go)
    {
        UIEventListener.Get(go).onClick(go);
    }

    /// <summary>
    /// A minimal grid item: name identifies the row in assertions, and Index starts at its place in
    /// the list, 0 to 9.
    /// </summary>
    class Row : IReuseCellData
    {
        public string name;
        public int Index { get; set; }
    }

    /// <summary>
    /// Keeps whatever data the grid binds, so a test can read which row a recycled cell is showing
    /// now.
    /// </summary>
    class RowCell : UIReuseScrollViewCell
    {
        public Row row;
        public override void UpdateData(IReuseCellData data) { row = (Row)data; }
    }

    /// <summary>
    /// Only active cells count, so pooled cells still holding an old row are ignored; Single throws
    /// when no active cell, or more than one, shows the row, so a duplicate binding also fails.
    /// </summary>
    static RowCell CellShowing(UIReuseGrid grid, string name)
    {
        return grid.CellListData.Cast<RowCell>().Single(c => c.gameObject.activeSelf && c.row.name == name);
    }

    // A vertical view 300 high over rows 100 high holds 4 cells (3 in view + 1 half in) for a list of 10;
    // scrolling 320 down moves the cells of rows 0-2 to rows 4-6 with those rows' data, row 3's cell stays;
    // removing row 4 moves row 5 up into its place.
    [Fact]
    public void FadeScreen_ShownAgainWhileItFadesOut_StaysShown()
    {
        // The label component sits on a panel named Obj_WorldStageLabel under the UI Root, and its
        // alpha is read back from that panel.
        var label = Child<UIPanel>(GameObject.Find("UI Root"), "Obj_WorldStageLabel").gameObject.AddComponent<EvriViaWorldMap3DLabelUI>();
        label.Show();
        // Ten frames at 1/30 s let the fade-in run; only one frame passes after Hide, so the
        // second Show arrives while the fade-out is still running.
        for (int i = 0; i < 10; i++) EngineLoop.Step(1f / 30f);
        label.Hide();
        EngineLoop.Step(1f / 30f);
        label.Show();
        // Twenty more frames let the fade settle; the label must end active and fully opaque
        // rather than hidden by the interrupted fade-out.
        for (int i = 0; i < 20; i++) EngineLoop.Step(1f / 30f);

        Assert.True(label.gameObject.activeSelf);
        Assert.Equal(1f, label.GetComponent<UIPanel>().alpha);
    }

    [Fact]
    public void ReuseGrid_ShowsRecyclesAndRebindsCells_AndRemoveShiftsTheRest()
    {
        // The soft clip is centred at (100, -100) and is 200 wide and 300 high, so it spans x 0 to
        // 200 and y -250 to 50: a single 200-wide column of cells.
        var svObject = new GameObject("ScrollView");
        var panel = svObject.AddComponent<UIPanel>();
        panel.clipping = UIPanel.Clipping.SoftClip;
        panel.baseClipRegion = new Vector4(100f, -100f, 200f, 300f);
        var scrollView = svObject.AddComponent<UIReuseScrollView>();
        scrollView.movement = UIScrollView.Movement.Vertical;

        // The prefab stays inactive, so only the clones the grid creates and activates are seen by
        // CellShowing.
        var prefab = new GameObject("Row");
        prefab.AddComponent<RowCell>();
        prefab.SetActive(false);

        // Cells are spaced by the cell size, so the cell for row i sits at y = -100 * i, as the
        // assertions below check.
        var grid = NGUITools.AddChild(svObject).AddComponent<UIReuseGrid>();
        grid.m_ScrollViewPrefab = prefab;
        grid.m_CellWidth = 200f;
        grid.m_CellHeight = 100f;
        grid.InitData(null);

        var rows = Enumerable.Range(0, 10).Select(i => new Row { name = "row" + i, Index = i }).ToList();
        // Items are added with false as the second argument and are then laid out together by a
        // single UpdateAllCellData.
        foreach (var r in rows) grid.AddItem(r, false);
        grid.UpdateAllCellData();

        // MaxCellList counts the cells that were created and MaxCellData counts the items: 4 cells
        // for 10 rows.
        Assert.Equal(4, grid.MaxCellList);
        Assert.Equal(10, grid.MaxCellData);
        for (int i = 0; i < 4; i++)
            Assert.Equal(new Vector3(0f, -100f * i, 0f), CellShowing(grid, "row" + i).transform.localPosition);
        // The content bounds cover all ten rows, 10 x 100 = 1000, even though only four cells
        // exist.
        Assert.Equal(1000f, scrollView.bounds.size.y);

        var cellOfRow0 = CellShowing(grid, "row0");
        var cellOfRow3 = CellShowing(grid, "row3");
        // Moving the content up 320 puts row 3 (y -300) at -20, so rows 0 to 2 leave the view and
        // their cells are free for reuse; the step lets the grid react to the move.
        scrollView.MoveRelative(new Vector3(0f, 320f, 0f));
        EngineLoop.Step();

        // Same-instance checks prove recycling: the cell that showed row 0 now shows row 4 at y
        // -400, while row 3 keeps its cell.
        Assert.Same(cellOfRow0, CellShowing(grid, "row4"));
        Assert.Same(cellOfRow3, CellShowing(grid, "row3"));
        Assert.Equal(new Vector3(0f, -400f, 0f), cellOfRow0.transform.localPosition);
        // Names are sorted so the check does not depend on cell order; string order equals numeric
        // order here because every index is a single digit.
        Assert.Equal(new[] { "row3", "row4", "row5", "row6" },
            grid.CellListData.Cast<RowCell>().Where(c => c.gameObject.activeSelf).Select(c => c.row.name).OrderBy(n => n));

        // After removing row 4 there are 9 items and item 4 is row 5; the cell that showed row 4
        // is rebound to row 5 with Index 4, and the visible rows become 3, 5, 6 and 7.
        grid.RemoveItem(rows[4]);
        Assert.Equal(9, grid.NumItems);
        Assert.Same(rows[5], grid.GetCellData(4));
        Assert.Equal(4, cellOfRow0.Index);
        Assert.Same(rows[5], cellOfRow0.row);
        Assert.Equal(new[] { "row3", "row5", "row6", "row7" },
            grid.CellListData.Cast<RowCell>().Where(c => c.gameObject.activeSelf).Select(c => c.row.name).OrderBy(n => n));
    }

    /// <summary>
    /// unitId is 100 plus the sequence, and the level is always 1; for example, Unit(21, 3, 1)
    /// gives unitSeq 21, unitId 121, grade 3, enchant +1.
    /// </summary>
    static UdUnit Unit(long seq, int grade, int enchant = 0)
    {
        return new UdUnit { unitSeq = seq, unitId = 100 + (int)seq, unitLevel = 1, unitGrade = grade, unitEnchant = enchant };
    }

    // The enhance screen as the player uses it: the target (grade 3, +1) picked on the unit tab, two grade-2
    // materials checked on the material tab (30 gauge each), the enchant button's confirm showing 2 x the grade-3
    // cost at +1 (700), and OK sending Unit/EnchantUnit for the target with the materials joined by "_".
    [Fact]
    public void UnitEnhance_ConfirmShowsTheGold_AndOkSendsTheEnchant()
    {
        // a deferred call another test left unanswered would hold NetworkManager's one in-flight slot and queue ours
        typeof(NetworkManager).GetField("_nowAPICall", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
        // Each table gets a single row: the cost row matches the target's grade 3 and the gauge
        // row matches the materials' grade 2.
        var dm = DataManager.instance;
        dm.UdUserInfo.sNo = "S-1";
        foreach (var u in new[] { Unit(21, 3, 1), Unit(22, 2), Unit(23, 2) }) dm.UdUnitInfo[u.unitSeq] = u;
        dm.GdUnitEnchantCostInfo.list = new[] { new GdUnitEnchantCost { id = 3, unitGrade = 3, enchant1Cost = 700 } };
        dm.GdUnitEnchantInfo.list = new[] { new GdUnitEnchant { id = 2, unitGrade = 2, grade3Gauge = 30 } };

        // The screen is assembled by hand from named children. Confirm and Result start inactive
        // so that their activation can be asserted.
        var go = new GameObject("HeroEnhanced");
        go.AddComponent<UIPanel>();
        Child<Transform>(go, "Obj_CloseBtn");
        var screen = go.AddComponent<EvriViaUnitEnhanced>();
        screen._tabMgr = Child<EvriViaUnitEnhanced_TabMgr>(go, "TabMgr");
        screen._tabMgr._toggle = new[] { Child<UIToggle>(go, "Tab_Unit"), Child<UIToggle>(go, "Tab_Material") };
        screen._unitInfo = Child<EvriViaUnitEnhanced_UnitInfo>(go, "UnitInfo");
        var info = screen._unitInfo;
        info._unitSlot = View(info.gameObject, "UI/Icon/Obj_HeroSlot_L").GetComponent<EvriViaHeroSlot>();
        info._goEmpty = Child<Transform>(info.gameObject, "Empty").gameObject;
        info._labelName = Child<UILabel>(info.gameObject, "Label_Name");
        info._labelEnchant = Child<UILabel>(info.gameObject, "Label_Enchant");
        info._labelGauge = Child<UILabel>(info.gameObject, "Label_Gauge");
        info._spriteGauge = Child<UISprite>(info.gameObject, "Sprite_Gauge");
        info._spriteGaugeAdd = Child<UISprite>(info.gameObject, "Sprite_GaugeAdd");
        screen._confirm = Child<EvriViaUnitEnhanced_Confirm>(go, "Confirm");
        screen._confirm._unitSlot = View(screen._confirm.gameObject, "UI/Icon/Obj_HeroSlot_S").GetComponent<EvriViaHeroSlot>();
        screen._confirm._labelGold = Child<UILabel>(screen._confirm.gameObject, "Label_Gold");
        screen._confirm._gridParent = Child<UIGrid>(screen._confirm.gameObject, "Grid");
        screen._confirm.gameObject.SetActive(false);
        screen._result = Child<EvriViaUnitenhanced_Result>(go, "Result");
        screen._result.gameObject.SetActive(false);
        screen._grid = Child<UIGrid>(go, "Grid");
        // Index 0 is the disabled enchant button and index 1 the enabled one; once a target and
        // materials are picked, index 1 must be active.
        screen._goEnchantBtn = new[] { Child<Transform>(go, "Btn_EnchantOff").gameObject, Child<Transform>(go, "Btn_Enchant").gameObject };
        screen.InitData();

        // Only slots inside an EvriViaPanelUnitList are searched, which excludes the info and
        // confirm slots that may show the same unit.
        Func<long, GameObject> slotOf = seq => go.GetComponentsInChildren<EvriViaHeroSlot>()
            .First(s => s.unitSeq == seq && s.GetComponentInParent<EvriViaPanelUnitList>() != null).gameObject;
        // The first click picks unit 21 on the unit tab; after switching to the material tab, the
        // next two clicks check 22 and 23 as materials.
        Click(slotOf(21));
        Click(screen._tabMgr._toggle[1].gameObject);
        Click(slotOf(22));
        Click(slotOf(23));
        Assert.Equal(21, screen.SelectUnitSeq);
        // Two materials at 30 each give a gauge of 60.
        Assert.Equal(60, info.NowGaugeValue);
        Assert.True(screen._goEnchantBtn[1].activeSelf);

        // The confirm gold is 2 x 700 = 1400; the expected text uses the same N0 format, so the
        // group separator follows the current culture.
        screen.OnBtnClickEnchantUnit();
        Assert.True(screen._confirm.gameObject.activeSelf);
        Assert.Equal((1400).ToString("N0"), screen._confirm._labelGold.text);

        // The listener takes the configured game port so the screen's request reaches it, and it
        // answers only one request because BeginGetContext is called once.
        var listener = new HttpListener();
        listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", EvriViaConfiguration.port));
        listener.Start();
        try
        {
            // Set on the listener's callback thread and polled by the loop below.
            string requested = null;
            listener.BeginGetContext(ar =>
            {
                var context = listener.EndGetContext(ar);
                requested = context.Request.RawUrl;
                // The reply holds only a Code field; the assertions check the request and the
                // confirm closing, not how the reply is handled.
                var body = Encoding.UTF8.GetBytes("{\"Code\":\"1006\"}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);

            screen._confirm.OnBtnOK();
            var clock = Stopwatch.StartNew();
            // The request goes out through the engine loop, so frames are stepped with a 5 ms
            // sleep until a URL is captured, for at most 20 seconds; on timeout, requested stays
            // null and StartsWith fails.
            while (requested == null && clock.Elapsed.TotalSeconds < 20) { EngineLoop.Step(); Thread.Sleep(5); }
            Assert.StartsWith("/Unit/EnchantUnit?", requested);
            // The trailing & makes sure 21 is the whole unitSeq value rather than a prefix such as
            // 210; the materials appear as 22 then 23, joined by _.
            Assert.Contains("unitSeq=21&", requested);
            Assert.Contains("spendUnitSeq=22_23", requested);
            Assert.False(screen._confirm.gameObject.activeSelf);
            // Extra frames let the reply be handled before the listener closes.
            for (int i = 0; i < 20; i++) { EngineLoop.Step(); Thread.Sleep(5); }
        }
        finally
        {
            // Closing in finally frees the port for the next test even when an assertion fails.
            listener.Close();
        }
    }

    // EvriViaShop.CheckCost: a price in diamonds is paid from paid and bonus diamonds together, a "charged"
    // price only from paid ones, friendship points and items from what is owned. DataManager's event check:
    // an event-linked store item sells only inside the event's dates and below its sell limit.
    [Fact]
    public void ShopCostChecks_AcceptWhatTheUserCanPay_RefuseWhatTheyCannot()
    {
        var dm = DataManager.instance;
        // Holdings: 50 paid and 200 bonus diamonds, 30 friendship points and 3 of item 7.
        dm.UdUserInfo.userDiaPay = 50;
        dm.UdUserInfo.userDiaBonus = 200;
        dm.UdUserInfo.friendshipPoint = 30;
        dm.UdItemInfo[7] = new UdItem { itemId = 7, itemCount = 3 };
        // Builds a StoreCost from the cost type, the amount and the item id, and passes it to
        // CheckCost.
        Func<StoreCostType, int, int, bool> check = (type, cost, item) =>
            EvriViaShop.CheckCost(new StoreCost { costType = type, cost = cost, costItemId = item });

        // Diamond prices count both kinds of diamond: 250 = 50 + 200 passes and 251 fails.
        Assert.True(check(StoreCostType.Diamond, 250, 0));
        Assert.False(check(StoreCostType.Diamond, 251, 0));
        // Charged prices count only the 50 paid diamonds, so 100 fails although 250 are held in
        // all.
        Assert.True(check(StoreCostType.ChargedDiamond, 50, 0));
        Assert.False(check(StoreCostType.ChargedDiamond, 100, 0));
        // Points and items pass exactly at the held amount; item 8 is not held at all, so even 1
        // of it fails.
        Assert.True(check(StoreCostType.FriendShipPoint, 30, 0));
        Assert.False(check(StoreCostType.FriendShipPoint, 31, 0));
        Assert.True(check(StoreCostType.Item, 3, 7));
        Assert.False(check(StoreCostType.Item, 4, 7));
        Assert.False(check(StoreCostType.Item, 1, 8));

        var now = new DateTime(2024, 5, 10, 12, 0, 0);
        // Gives EvriViaUserPointManager the moment the event check runs at; the event below runs
        // from one day before it to one day after.
        EvriViaUserPointManager.Init(now);
        // Event 5 links store item 101 with a sell limit of 2, while item 102 is not linked to any
        // event.
        dm.GdEventInfo.list = new[] { new GdEvent { id = 5, eventId01 = 101, limitedSellCount = 2,
                                                    startTime = now.AddDays(-1), endTime = now.AddDays(1) } };
        dm.UdEventInfo[5] = new UdEvent { eventId = 5, buyCount = 1 };
        // With 1 of 2 bought, item 101 sells, and the unlinked 102 sells too; at 2 bought, 101
        // hits its limit and is refused.
        Assert.True(dm.CheckEnablePurchaseStoreItem(new GdItemStore { id = 101 }, false));
        Assert.True(dm.CheckEnablePurchaseStoreItem(new GdItemStore { id = 102 }, false));
        dm.UdEventInfo[5] = new UdEvent { eventId = 5, buyCount = 2 };
        Assert.False(dm.CheckEnablePurchaseStoreItem(new GdItemStore { id = 101 }, false));
        dm.UdEventInfo[5] = new UdEvent { eventId = 5, buyCount = 0 };
        // The count is reset to 0, but the moment moves two days on, past the event's end, so the
        // date alone refuses the item.
        EvriViaUserPointManager.Init(now.AddDays(2));
        Assert.False(dm.CheckEnablePurchaseStoreItem(new GdItemStore { id = 101 }, false));
    }
}
