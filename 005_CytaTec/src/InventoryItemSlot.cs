/*
 * Displays one inventory slot, holding an item, equipment, a town structure, currency, a random
 * box or stamina, and forwards input to optional callbacks. Each SetItem, SetEtc, SetRandomBox and
 * SetStamina call first writes the slot's state (type, ids, grade, force, amount and sprite names)
 * and then calls Refresh, which pushes that state into the widgets. The user-data overloads fill
 * user-specific fields and then delegate to the matching data overload. The isSelected, isChecked
 * and Amount setters also redraw the whole slot, while Unlock and SetUseCount touch only their own
 * widget.
 */
using UnityEngine;

using System;

public class InventoryItemSlot : MonoBehaviour {
    /// <summary>
    /// Chooses which atlas _SetSprite loads the icon from and whether a grade star is drawn.
    /// </summary>
    public enum ItemType {
        None,
        Item,
        Equip,
        TownStructure,
        RandomBox,
    }

    /* public */

    public UIWidget newIcon;
    public UIWidget gradeIcon;
    public UILabel gradeLabel;
    public UIWidget useIcon;
    public UIWidget selectIcon;
    public UIWidget checkedIcon;
    public UIWidget getIcon;
    public UIWidget unlockIcon;
    public UIWidget widget;
    public UISprite frameSprite;
    public UILabel itemCountLabel;
    public UI2DSprite backgroundSprite;
    public UI2DSprite iconSprite;
    public UILabel nameLabel;
    public UISprite spriteStar;
    public UIButton iconButton;
    public UIWidget frameEffect;

    public Action onClick;
    public Action onPress;
    public Action onRelease;

    public Inventory inventory { get; set; }

    /// <summary>
    /// Setting the flag redraws the whole slot, not just the select icon.
    /// </summary>
    public bool isSelected {
        get { return this._isSelected; }
        set {
            this._isSelected = value;
            this.Refresh();
        }
    }
    bool _isSelected;

    public bool isChecked {
        get { return this._isChecked; }
        set {
            this._isChecked = value;
            this.Refresh();
        }
    }
    public bool _isChecked;

    /// <summary>
    /// Disabling clears both the button's state and its component, plus the scale and animation
    /// components when present, so the icon neither reacts to touch nor animates.
    /// </summary>
    public bool isButtonEnabled {
        get { return this.iconButton.isEnabled; }
        set {
            this.iconButton.isEnabled = value;
            this.iconButton.enabled = value;
            UIButtonScale buttonScale = this.iconButton.GetComponent<UIButtonScale>();
            if( buttonScale != null ) {  
                buttonScale.enabled = value;
            }
            UIPlayAnimation buttonAnimation = this.iconButton.GetComponent<UIPlayAnimation>();
            if (buttonAnimation != null)
            {
                buttonAnimation.enabled = value;
            }
        }
    }

    public int grade { private set; get; }
    public int itemId { private set; get; }
    public long userItemId { set; get; }

    public ItemType itemType { private set; get; }
    public bool isNewItem { private set; get; }
    public int needLevel { private set; get; }
    /// <summary>
    /// Unlike Amount, setting force does not redraw; the change shows on the next Refresh or
    /// SetItem call.
    /// </summary>
    public int force { set; get; }
    public bool unlock { private set; get; }
    public bool isUseEquip { private set; get; }
    public string itemName { private set; get; }
    /// <summary>
    /// A value of -1 means no count. Refresh shows the count label only for values above -1, so 0
    /// still shows as x0.
    /// </summary>
    public int Amount {
        get { return this._amount; }
        set {
            this._amount = value;
            this.Refresh();
        }
    }

    // private
    int _amount = -1;
    string _frameSpriteName;
    string _iconSpriteName;
    string _backgroundSpriteName;
    bool _get;

    // Monobehaviour:
    public void Awake() {
        // The frame effect starts hidden until StartFrameEffect. Default and disabled colors are
        // both white so a disabled button is not tinted, and itemName starts null so the first
        // data overload fills it.
        frameEffect.gameObject.SetActive( false );

        this.iconButton.defaultColor = this.iconButton.disabledColor = Color.white;
        if( this.iconSprite != null ) {
            this.iconSprite.color = UnityEngine.Color.white;
        }
        this.itemName = null;
    }

    public void OnDestroy() {
        // Drops the inventory reference when the slot is destroyed.
        this.inventory = null;
    }

    /* general */
    public void Refresh() {
        // Badge rules: the grade icon shows for any nonzero force but the +N label only for
        // positive force, and the new, use, select, checked, get and unlock marks follow their
        // flags.
        NGUITools.SetActive( this.newIcon.gameObject, this.isNewItem );
        NGUITools.SetActive( this.gradeIcon.gameObject, (this.force != 0) );
        NGUITools.SetActive( this.useIcon.gameObject, this.isUseEquip );
        NGUITools.SetActive( this.selectIcon.gameObject, this._isSelected );
        if( this.checkedIcon != null ) {
            NGUITools.SetActive( this.checkedIcon.gameObject, this._isChecked);
        }
        NGUITools.SetActive( this.gradeLabel.gameObject, (this.force > 0) );
        NGUITools.SetActive( this.itemCountLabel.gameObject, (this._amount > -1) );

        if( unlockIcon != null ) {
            NGUITools.SetActive( this.unlockIcon.gameObject, this.unlock );
        }
        if( nameLabel != null ) {
            NGUITools.SetActive( this.nameLabel.gameObject, false );
        }

        selectIcon.alpha = 1;

        if( getIcon != null ) {
            NGUITools.SetActive( this.getIcon.gameObject, this._get );
        }

        //-- スプライト指定
        if( !string.IsNullOrEmpty( this._iconSpriteName ) ) {
            // The icon is loaded only when a name is set. The else branch clears the icon and
            // hides the star, as after _SetDummySprites.
            this._SetSprite( this.iconSprite, this._iconSpriteName );
        } else {
            this.iconSprite.sprite2D = null;
            if( spriteStar != null ) {
                spriteStar.enabled = false;
            }
        }

        {
            // Only the equipment overload with a nonzero id sets a background name. Every other
            // path passes an empty string, so the background is hidden and its sprite cleared.
            bool doActive = (!string.IsNullOrEmpty( this._backgroundSpriteName ));
            NGUITools.SetActive( this.backgroundSprite.gameObject, doActive );
            if( doActive ) {
                this.backgroundSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip( this._backgroundSpriteName );
            } else {
                this.backgroundSprite.sprite2D = null;
            }
        }

        if( this.force > 0 ) {
            // For example, force 3 shows +3 and amount 12 shows x12.
            this.gradeLabel.text = string.Format( "+{0}", this.force.ToString() );
        }
        if( this._amount > -1 ) {
            this.itemCountLabel.text = string.Format( "x{0}", this._amount );
        }
        if( nameLabel != null ) {
            nameLabel.text = this.itemName;
        }

        // When the slot sits directly under a UIGrid whose cell width is exactly 120, the
        // BoxCollider on the Obj_Icon child is resized to one cell: 120 by the grid's cell height.
        var trans = transform.parent;
        if( trans != null ) {
            var grid = trans.GetComponent<UIGrid>();
            if( grid != null ) {
                float cellWidth = grid.cellWidth;
                float cellHeight = grid.cellHeight;
                var IconPivot = transform.FindChild( "Obj_Icon" );

                // NOTE: Material のアイテム選択の際のcollider が大きすぎた為
                if( cellWidth == 120f && IconPivot != null ) {
                    var obj_BoxCollider = IconPivot.GetComponent<BoxCollider>();
                    if( obj_BoxCollider != null ) {
                        obj_BoxCollider.size = new UnityEngine.Vector3( cellWidth, cellHeight, 0 );
                    }
                }
            }
        }
    }

    void _SetSprite( UI2DSprite sprite2d, string iconName ) {

        // The star is hidden first so a type without a star never keeps one from an earlier fill.
        if( spriteStar != null ) {
            spriteStar.enabled = false;
        }

        switch( itemType ) {
        case ItemType.Item:
            sprite2d.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem( iconName );

            if( spriteStar != null ) {
                // For items, the star's top offset scales with slot width: width 100 gives 169,
                // and width 60 gives (int)101.4 = 101. Grade 3 picks Img_grade_star_03, and grade
                // 0 hides the star.
                spriteStar.topAnchor.absolute = (int)(169 * ( widget.localSize.x / 100f ));
                spriteStar.spriteName = string.Format( "Img_grade_star_{0:00}", grade );
                spriteStar.enabled = ( grade != 0 );
                spriteStar.Invalidate( true );
            }

            break;
        case ItemType.None:
        case ItemType.RandomBox:
            sprite2d.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem( iconName );
            break;

        case ItemType.Equip:
            sprite2d.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip( iconName );

            if( spriteStar != null ) {
                // Equipment uses a fixed star offset of 24 whatever the slot size.
                spriteStar.topAnchor.absolute = 24;
                spriteStar.spriteName = string.Format( "Img_grade_star_{0:00}", grade );
                spriteStar.enabled = (grade != 0);
                spriteStar.Invalidate( true  );
            }

            break;

        case ItemType.TownStructure:
            sprite2d.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBuild( iconName );
            break;
        default:
            // Reached only by a value outside the declared ItemType members; it is logged and the
            // icon is left unchanged.
            Debug.LogError( "TypeError!!!! " + itemType + "   iconname : " + iconName );
            break;
        }
    }

    public void SetItem( UdEquip udEquip, bool getFlag = false, bool isNeedLevel = true, bool isuseEquip = false  ) {
        // Sets the user-specific fields, including itemName, before delegating. The GdEquip
        // overload fills itemName only when it is null, so the user equipment's name is kept.
        // needLevel is passed as 0 so the level is derived from the equipment's range.
        this.userItemId = udEquip.equipSeq;
        this.itemName = udEquip.equipName;
        this.isNewItem = !udEquip.check;
        this.force = udEquip.equipForce;

        int needLevel = 0;

        this.SetItem( udEquip.CallItemEquipData, udEquip.grade, getFlag, needLevel, isuseEquip );
    }

    public void SetItem( GdEquip gdEquip, int grade = 0, bool getFlag = false, int newNeedLevel = 0, bool isuseequip = false ) {
        this.itemType = ItemType.Equip;
        // Equipment never shows a count.
        this._amount = -1;
        this.itemId = gdEquip.id;
        if( this.itemName == null ) {
            this.itemName = gdEquip.equipName;
        }
        this.needLevel = newNeedLevel;
        // A need level of 0 falls back to the midpoint of the equipment's level range using
        // integer division; for example, 10 and 15 give 12.
        if( this.needLevel == 0) {
            this.needLevel = (gdEquip.levelMin + gdEquip.levelMax) / 2;
        }
        this.unlock = false;    //強制開放フラグ
        this.isUseEquip = isuseequip;

        // A grade below 1 falls back to the equipment's own grade.
        if( grade < 1 ) {
            grade = (int)gdEquip.equipGrade;
        }

        // Id 0 is treated as an empty slot: dummy sprites and no get mark.
        if( gdEquip.id != 0 ) {
            this._frameSpriteName = GlobalFunc.GetInstance().GetIconFrameName( grade );
            this._iconSpriteName = gdEquip.objName;
            this._backgroundSpriteName = GlobalFunc.GetInstance().GetIconBackName( gdEquip.equipGrade );
            this._get = getFlag;
            this.grade = grade;
        } else {
            this._SetDummySprites();
            this._get = false;
        }

        this.Refresh();
    }

    public void SetItem( UdItem udItem, bool getFlag = false ) {
        // Looks up the item data by itemId in GdItemInfo and passes itemCount as the amount, so a
        // user item shows a count whenever its itemCount is above -1.
        this.userItemId = udItem.itemId;
        this.itemName = udItem.gdItem.name;
        this.isNewItem = false;
        this.force = 0;
        this.isUseEquip = false;

        this.SetItem( DataManager.instance.GdItemInfo[udItem.itemId], udItem.itemCount, getFlag );
    }

    public void SetItem( GdItem gdItem, int amount = -1, bool getFlag = false ) {
        this.itemType = ItemType.Item;
        this._amount = amount;
        this.itemId = gdItem.id;
        if( this.itemName == null ) {
            this.itemName = gdItem.name;
        }
        this.needLevel = 0;
        this.grade = gdItem.itemGrade;
        this.force = 0;
        this.unlock = false;    //強制開放フラグ
        this.isUseEquip = false;

        if( gdItem.id != 0 ) {
            // The frame name carries the grade; for example, grade 2 gives Ui_B_IT_Frame2. Items
            // have no background.
            this._frameSpriteName = string.Format( "Ui_B_IT_Frame{0}", gdItem.itemGrade );
            this._iconSpriteName = gdItem.iconName;
            this._backgroundSpriteName = string.Empty;
            this._get = getFlag;
            this.grade = gdItem.itemGrade;
        } else {
            this._SetDummySprites();
            this._get = false;
        }

        this.Refresh();
    }

    public void SetItem( UdTownStructure udTownStructure, bool getFlag=false ) {
        // Fills the user fields, then resolves the structure data by structureId.
        this.userItemId = udTownStructure.structureSeq;
        this.isNewItem = false;
        this.isUseEquip = false;
        this.force = 0;
        this.SetItem( DataManager.instance.GdTownStructureInfo[udTownStructure.structureId], getFlag );
    }

    public void SetItem( GdTownStructure gdTownStructure, bool getFlag = false ) {
        this.itemType = ItemType.TownStructure;
        this._amount = -1;
        this.itemId = gdTownStructure.id;
        // Unlike the other data overloads, this one always overwrites the name.
        this.itemName = gdTownStructure.structureName;
        this.needLevel = 0;
        this.grade = 0;
        this.unlock = false;
        this.isUseEquip = false;

        if( gdTownStructure.id != 0 ) {
            this._frameSpriteName = GlobalFunc.GetInstance().GetIconFrameName( 1 );
            this._iconSpriteName = string.Format( "Ui_Nb_{0}", gdTownStructure.structureObjName );
            this._backgroundSpriteName = string.Empty;
            this._get = getFlag;
        } else {
            this._SetDummySprites();
            this._get = false;
        }

        this.Refresh();
    }

    public void SetEtc( int type, int amount = -1, bool getFlag = false ) {
        this.itemType = ItemType.Item;
        this._amount = amount;
        this.itemId = 0;
        this.needLevel = 0;
        this.grade = 0;
        this.force = 0;
        this.unlock = false;    //強制開放フラグ
        this.isUseEquip = false;

        // Only types 3 and 4 set an icon and a localized name. Other nonzero types are logged and
        // set neither, and type 0 shows an empty dummy slot. The slot counts as an Item, so the
        // icon comes from the item atlas.
        if( type != 0 ) {
            this._frameSpriteName = GlobalFunc.GetInstance().GetIconFrameName( 1 );
            switch( type ) {
            case 3:
                this._iconSpriteName = "Ui_Icon_Gem";
                this.itemName = LocalizationManager.GT_Etc( "diamond" );
                break;
            case 4:
                this._iconSpriteName = "Ui_Icon_Gold";
                this.itemName = LocalizationManager.GT_Etc( "gold" );
                break;
            default:
                Debug.LogError( "item Type Error! " + itemType );
                break;
            }
            this._backgroundSpriteName = string.Empty;
            this._get = getFlag;
            this.grade = 0;
        } else {
            this._SetDummySprites();
            this._get = false;
        }

        this.Refresh();
    }

    public void SetRandomBox( int  dropSetId ) {
        // itemId holds the drop set id here. The icon comes from the item atlas with no star.
        this.itemType = ItemType.RandomBox;
        this._amount = -1;
        this.itemId = dropSetId;
        this.userItemId = 0;
        this.force = 0;
        this.isNewItem = false;
        this.isUseEquip = false;
        this.needLevel = 0;
        this.grade = 0;
        this.unlock = false;
        
        this._frameSpriteName = string.Format( "Ui_B_IT_Frame{0}", 1 );
        this._iconSpriteName = "Ui_Icon_RandomBox";
        this._backgroundSpriteName = string.Empty;
        this._get = false;

        this.Refresh();
    }

    public void SetStamina( int amount = -1) {
        // ItemType.None loads the icon from the item atlas with no grade star. An amount other
        // than -1 shows as the count.
        this.itemType = ItemType.None;
        this._amount = amount;
        this.itemId = 0;
        this.userItemId = 0;
        this.force = 0;
        this.isNewItem = false;
        this.isUseEquip = false;
        this.needLevel = 0;
        this.grade = 0;
        this.unlock = false;

        this._frameSpriteName = string.Format( "Ui_B_IE_Frame_01" );
        this._iconSpriteName = "Ui_Icon_Stamina";
        this._backgroundSpriteName = string.Empty;
        this._get = false;

        this.Refresh();
    }

    public void Unlock( bool flag ) {
        // Shows or hides only the unlock icon, without a full Refresh; later Refresh calls reapply
        // the same flag.
        this.unlock = flag;
        if( this.unlockIcon != null ) {
            NGUITools.SetActive( this.unlockIcon.gameObject, this.unlock );
        }
    }

    public void SetSize( int size ) {
        // The widget size is clamped to 60–500 (40 becomes 60, 600 becomes 500) and the widget is
        // made square. Child widgets, inactive ones included, are then re-anchored to the new
        // size.
        var length = Mathf.Clamp( size, 60, 500 );
        this.widget.height = this.widget.width = length;
        UIWidget[] childWidgets = this.widget.GetComponentsInChildren<UIWidget>( true );
        foreach( UIWidget childWidget in childWidgets ) {
            childWidget.ResetAndUpdateAnchors();
        }

        BoxCollider childCollider = this.iconButton.GetComponent<Collider>() as BoxCollider;
        if( childCollider != null ) {
            childCollider.size = new Vector3( (float)size, (float)size, 0f );
        }
    }

    void _SetDummySprites() {
        this._frameSpriteName = string.Format( "Ui_B_IE_Frame_01" );
        this._iconSpriteName = string.Empty;
        this._backgroundSpriteName = string.Empty;
    }

    public void Click() {
        // The select sound plays even when no onClick handler is set. Each of the three callbacks
        // is optional.
        SoundManager.PlaySFX( "Snd_UI_Select_Item" );
        if( onClick != null ) {
            onClick();
        }
    }

    public void Press() {
        if( onPress != null ) {
            onPress();
        }
    }

    public void Release() {
        if( onRelease != null ) {
            onRelease();
        }
    }

    public void SetUseCount( int nowValue, int maxValue ) {

        // Shows what remains; for example, max 5 and now 2 gives x3. Only -1 hides the label here,
        // and the label is updated directly without Refresh.
        this._amount = maxValue - nowValue;

        // ItemCount 表示
        NGUITools.SetActive( this.itemCountLabel.gameObject, (this._amount != -1) );
        if ( this._amount != -1 ) {
            itemCountLabel.text = string.Format( "x{0}", this._amount );
        }
    }

    public void SetUseCount( int nowCount ) {

        // Sets the count directly, with the same -1 rule as the two-argument overload.
        this._amount = nowCount;

        // ItemCount 表示
        NGUITools.SetActive( this.itemCountLabel.gameObject, ( this._amount != -1 ) );
        if( this._amount != -1 ) {
            itemCountLabel.text = string.Format( "x{0}", this._amount );
        }
    }

    public void StartFrameEffect() {
        frameEffect.gameObject.SetActive( true );

        {
            // Stopping before playing restarts the animation from the beginning even if it is
            // already running.
            frameEffect.GetComponent<Animation>().Stop();
            frameEffect.GetComponent<Animation>().Play();
        }
    }
}
