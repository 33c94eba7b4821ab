/*
 * Shows a detail popup for one item. InitVariables stores the item id, count and display flags.
 * InitData then wires the close, consume and sell buttons once and fills the labels from the
 * static item table, and also from the user's owned item when ReferUdItem is true. InitUI picks
 * which of three button rows is visible, and InitUIMain writes the name, count, price,
 * description, icon and grade star. The consume and sell buttons pass _itemSeq to the next panel
 * and call that panel's InitData after setting it.
 */
using System.Collections.Generic;
using UnityEngine;


public class EvriViaPanelItemInfo : EvriViaUI
{
    public UILabel _labelItemName;
    public UILabel _labelCountName; 
    public UILabel _labelCount;
    public UILabel _labelPrice;
    public UILabel _labelExplan;
    public UILabel _labelId;
    public UI2DSprite _spriteIcon;
    public UISprite _spriteStar;
    public GameObject _goPrice;
    public UISprite _spriteBackBG;

    public GameObject _goOptionNormal;
    public GameObject _goOptionComsume;
    public GameObject _goOptionSell;

    private int _itemSeq;
    private int _itemCount;
    
    private bool _isInit;
    /// <summary>
    /// Defaults to true, so the count comes from the user's owned item unless InitVariables passes
    /// false.
    /// </summary>
    private bool _referUdItem = true;

    public int ItemSeq
    {
        get { return _itemSeq; }
        set{ _itemSeq = value;}
    }

    public int ItemCount
    {
        get { return _itemCount; }
        set { _itemCount = value; }
    }

    public bool ReferUdItem
    {
        get { return _referUdItem; }
        set { _referUdItem = value; }
    }

    public bool showsBackground { get; private set; }
    public bool mailItemCount { get; private set; }

    public override void InitData()
    {        
        base.InitData();
        // Init runs before InitUI. The guard inside InitAddEvent attaches listeners only on the
        // first InitData, while the labels are refilled on every call.
        Init();
        InitUI();
    }

    private void Init()
    {
        InitAddEvent();
    }

    private void InitAddEvent()
    {
        // Later InitData calls skip rebinding, so the button paths are looked up only once per
        // instance.
        if (_isInit == true)
        {
            return;
        }
        _isInit = true;

        Transform tr = null;
        tr = (gameObject.transform.FindChild("Obj_CloseBtn"));
        UIEventListener.Get(tr.gameObject).onClick = OnClickClose;
        tr = gameObject.transform.FindChild("Obj_ButtonType_04/Obj_Button_N");
        UIEventListener.Get(tr.gameObject).onClick = OnClickClose;
        tr = gameObject.transform.FindChild("Obj_ButtonType_05/Obj_Button_Consume"); ;
        UIEventListener.Get(tr.gameObject).onClick = OnClickConsume;
        tr = gameObject.transform.FindChild("Obj_ButtonType_05/Obj_Button_OK");
        UIEventListener.Get(tr.gameObject).onClick = OnClickClose;
        tr = gameObject.transform.FindChild("Obj_ButtonType_06/Obj_Button_Sell");
        UIEventListener.Get(tr.gameObject).onClick = OnClickSell;
        tr = gameObject.transform.FindChild("Obj_ButtonType_06/Obj_Button_OK");
        UIEventListener.Get(tr.gameObject).onClick = OnClickClose;
    }

    private void InitUI()
    {
        UdItem udItem = default(UdItem);
        // When true, the ItemCount given to InitVariables is replaced by the owned count. When
        // false, as for mail items, the passed count is kept.
        if (_referUdItem == true)
        {
            udItem = DataManager.instance.GetUdItem(_itemSeq);
            _itemCount = udItem.itemCount;
        }

        GdItem gdItem = DataManager.instance.GdItemInfo[_itemSeq];

        // Exactly one row ends up active. Not referring to the user item forces the plain row, and
        // item type 8 gets the consume row. Otherwise a nonzero sell cost gets the sell row, and a
        // zero cost falls back to the plain row.
        if (_referUdItem == false)
        {
            // 메일 등을 통한 아이템 조회
            _goOptionNormal.SetActive(true);
            _goOptionSell.SetActive(false);
            _goOptionComsume.SetActive(false);
        }
        else if (gdItem.itemType == 8)
        {
            _goOptionNormal.SetActive(false);
            _goOptionComsume.SetActive(true);
            _goOptionSell.SetActive(false);
        }
        else
        {
            _goOptionComsume.SetActive(false);

            if (gdItem.sellCost != 0)
            {
                _goOptionSell.SetActive(true);
                _goOptionNormal.SetActive(false);
            }
            else
            {
                _goOptionNormal.SetActive(true);
                _goOptionSell.SetActive(false);
            }
        }


        InitUIMain(udItem, gdItem);
    }

    private void InitUIMain(UdItem udItem, GdItem gdItem)
    {
        string itemName = gdItem.name;
        // Only the first newline is removed, with nothing put in its place: a name with one line
        // break between Iron and Sword shows as IronSword. A second newline would remain.
        int lineIndex = itemName.IndexOf('\n');
        if(lineIndex != -1)
        {
            itemName = itemName.Remove(lineIndex, 1);
        }
        _labelItemName.text = itemName;
        Color itemGradeColor = SceneManager.EquipGradeLabelColor(gdItem.itemGrade.ToString());
        _labelItemName.color = itemGradeColor;

        var localized = _labelCountName.GetComponent<EvriViaLocalizationLabel>();

        // The count caption switches its localization key only when the label carries a
        // localization component. Without one, the caption is left as it is.
        if (localized != null)
        {
            if (mailItemCount)
            {
                localized.Key = "mail_item_count";
            }
            else
            {
                localized.Key = "inven_item_count";
            }
        }
        
        // N0 adds group separators and no decimals, so 1234 shows as 1,234 under an English
        // culture.
        _labelCount.text = _itemCount.ToString("N0");
        // The price block is hidden when the sell cost is zero, but the price label is still
        // written.
        _goPrice.SetActive(gdItem.sellCost != 0);
        _labelPrice.text = gdItem.sellCost.ToString("N0");
        _labelExplan.text = gdItem.description;

        if (_labelId != null)
        {
            // Only test builds show the id; other builds clear the label.
            _labelId.text = EvriViaConfiguration.isTestBuild ? "id : " + gdItem.id : string.Empty;
        }
        
        _spriteIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(gdItem.iconName);
        NGUITools.SetActive(_spriteBackBG.cachedGameObject, showsBackground);

        _spriteStar.enabled = true;
        // The grade is written with two digits, so grade 3 selects Img_grade_star_03.
        _spriteStar.spriteName = string.Format("Img_grade_star_{0:00}", gdItem.itemGrade);
    }

    /// <summary>
    /// Must be called before InitData, because InitUI and InitUIMain read these fields. With the
    /// defaults, the popup shows an owned item with no background and the inventory count caption.
    /// </summary>
    public void InitVariables(int itemId, int itemCount = 0, bool referUdItem = true, bool background = false, bool mailItemCount = false)
    {
        ItemSeq = itemId;
        ItemCount = itemCount;
        ReferUdItem = referUdItem;
        showsBackground = background; // 아이템 이미지 사이즈에 따라서 보이거나 안보이거나... 그런 옵션들이 있어서.
        this.mailItemCount = mailItemCount;
    }

    private void OnClickClose(GameObject go)
    {
        EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center).Back();
    }

    private void OnClickConsume(GameObject go)
    {
        SoundManager.PlaySFX("Click");

        // The center panel is backed out first, then the consume popup is shown. ConsumeIdx is set
        // before InitData so the popup initialises with this item.
        EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Panel_Center).Back();
        EvriViaUI consumePanel = EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Obj_ConsumPopUp);

        Inventory_Consumable consume = (Inventory_Consumable)consumePanel;
        consume.ConsumeIdx = _itemSeq;
        consume.InitData();
    }

    private void OnClickSell(GameObject go)
    {
        SoundManager.PlaySFX("Click");

        EvriViaPanelCenter panel = EvriViaUIManager.Inst.GetUI<EvriViaPanelCenter>(EvriViaUIManager.Kind.Panel_Center);
        // Opens the sell view as a sub-panel of the center panel without backing out. ItemIdx must
        // be set before InitData, which reads it in Init.
        EvriViaUI consumePanel = panel.ShowSubPanel(EvriViaPanelCenter.KIND.ITEM_SELL, true);

        EvriViaPanelSell sell = (EvriViaPanelSell)consumePanel;
        sell.ItemIdx = _itemSeq;
        sell.InitData();
    }
}
