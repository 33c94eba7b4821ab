/*
 * Drives a two-tab equipment screen: the first tab lists the player's units as hero slots, and the
 * second lists unmounted items that fit the selected unit. Slot and item rows are pooled. The
 * Create methods take a row from a temp list or instantiate one under the grid parent, and the
 * Delete methods deactivate every active row and return it to the pool. Row names are built as
 * sort keys so the NGUI grids can order them alphabetically. The unit grid's reposition callback
 * selects the first unit, which drives the equip info panel. InitData must run first, because it
 * loads prefabs, creates that panel and wires its callbacks. Mount and unmount go to the server,
 * and only on code "0" does the screen update DataManager and rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaEquipItem : EvriViaUI
{
    /// <summary>
    /// Backing field for _sortButton.
    /// </summary>
    Sortbutton sortbuttonTemp;
    /// <summary>
    /// On first read, instantiates the sort button prefab as a child at a fixed local position and
    /// caches its component. Later reads return the cache, and assigning null makes the next read
    /// create another instance.
    /// </summary>
    public Sortbutton _sortButton
    {
        get
        {
            if( sortbuttonTemp == null )
            {
                GameObject obj = Resources.Load("UI/Common/Obj_AlignButton") as GameObject;

                obj = NGUITools.AddChild( this.gameObject,obj );
                obj.transform.localPosition = new Vector3( 455f,141f,0f ); 

                sortbuttonTemp = obj.GetComponent<Sortbutton>();


            }

            return sortbuttonTemp;


        }

        set
        {
            sortbuttonTemp = value;
        }



    }

    /// <summary>
    /// Slots currently shown. _listHeroSlotTemp holds deactivated slots waiting for reuse, and
    /// CreateUnitSlot and DeleteUnitSlot move slots between the two lists.
    /// </summary>
    List<EvriViaHeroSlot> _listHeroSlot = new List<EvriViaHeroSlot>();
    List<EvriViaHeroSlot> _listHeroSlotTemp = new List<EvriViaHeroSlot>();

    /// <summary>
    /// Same pooling scheme as the hero slots, applied to equipment rows.
    /// </summary>
    List<GameObject> _listEquip = new List<GameObject>();
    List<GameObject> _listEquipTemp = new List<GameObject>();

    public EvriViaEquipItem_EquipCompare _equipCompare;
    public EvriViaEquipItem_EquipPopup _equipPopup;
    
    public GameObject _goUnitList;
    public GameObject _goEquipList;
    
    public GameObject _unitResource;
    public GameObject _parentUnitList;
    public UIScrollView _scrollViewUnitList;
    public GameObject _iconResource;

    public UIToggle[] _toggleMainTab;

    public GameObject _equipResource;
    public GameObject _parentEquipList;
    public UIScrollView _scrollViewEquipList;
    public UILabel _labelNoEquip;

    public UILabel _labelTitleBar;

    /// <summary>
    /// Created once in InitData. Its slot clicks route to OnClickItemSlot and its release button
    /// routes to OnClickEquipRelease.
    /// </summary>
    EvriViaUnitEquipInfo _equipItemInfo;
    /// <summary>
    /// Focused unit slot. InitEquipList, ItemSort and the mount and unmount paths read its unitSeq,
    /// so a unit must be selected before they run.
    /// </summary>
    EvriViaHeroSlot _heroSlot = null;

    /// <summary>
    /// Toggle most recently turned on by OnClickMainTab, kept so it can be switched off when
    /// another tab is chosen.
    /// </summary>
    UIToggle _toggleMainTabTemp = null;
    /// <summary>
    /// Ensures the default tab selection happens only on the first InitData.
    /// </summary>
    bool _isInit = false;
    /// <summary>
    /// Equipment slot used for filtering: 0 is the main weapon type, 1 the sub weapon type, and 2
    /// the pair of fixed types 401 and 402.
    /// </summary>
    int _currentEquipSlot = 0;
    
    
    /// <summary>
    /// Linear search of the active slots for the user's leader unit. Returns null when no active
    /// slot matches, for example before InitUnitList has run.
    /// </summary>
    public GameObject GetLeaderObj()
    {
        GameObject retObj = null;

        for( int i=0; i<_listHeroSlot.Count; i++ )
        {
            if( _listHeroSlot[i].unitSeq == DataManager.instance.UdUserInfo.userLeaderUnit )
            {
                retObj = _listHeroSlot[i].gameObject;
                
                break;
            }
        }
        
        return retObj;
    }
    
    /// <summary>
    /// Returns the first child in the equip grid's child list, or logs an error and returns null
    /// when the grid is empty.
    /// </summary>
    public GameObject GetEquipObj()
    {
        UIGrid grid = _parentEquipList.GetComponent<UIGrid>();
        List<Transform> listChild = grid.GetChildList();
        
        if( listChild.Count == 0 )
        {
            Debug.LogError( "equipCount Error!!!" );
            
            return null;
        }
        
        return grid.GetChild( 0 ).gameObject;
    }
    
    /// <summary>
    /// Reuses the last pooled slot when one exists, otherwise instantiates _unitResource under
    /// _parentUnitList. In both cases the slot is activated and added to the active list.
    /// </summary>
    EvriViaHeroSlot CreateUnitSlot()
    {
        EvriViaHeroSlot slot = null;

        if( _listHeroSlotTemp.Count != 0 )
        {
            int index = _listHeroSlotTemp.Count - 1;

            slot = _listHeroSlotTemp[index];

            _listHeroSlotTemp.Remove( slot );
        }
        else
        {
            GameObject obj = NGUITools.AddChild( _parentUnitList,_unitResource );

            slot = obj.GetComponent<EvriViaHeroSlot>();
        }

        if( slot.gameObject.activeSelf == false )
        {
            slot.gameObject.SetActive( true );
        }

        _listHeroSlot.Add( slot );

        return slot;
    }

    /// <summary>
    /// Afterwards the active list is empty and every former slot is hidden in the pool, ready for
    /// CreateUnitSlot.
    /// </summary>
    void DeleteUnitSlot()
    {
        for( int i=0; i<_listHeroSlot.Count; i++ )
        {
            _listHeroSlot[i].gameObject.SetActive( false );

            _listHeroSlotTemp.Add( _listHeroSlot[i] );
        }

        _listHeroSlot.Clear();
    }


    /// <summary>
    /// Mirrors CreateUnitSlot for equipment rows built from _equipResource under _parentEquipList.
    /// </summary>
    GameObject CreateEquip()
    {
        GameObject obj = null;

        if( _listEquipTemp.Count != 0 )
        {
            int index = _listEquipTemp.Count - 1;

            obj = _listEquipTemp[index];

            _listEquipTemp.Remove( obj );
        }
        else
        {
            obj = NGUITools.AddChild( _parentEquipList,_equipResource );
        }

        if( obj.activeSelf == false )
        {
            obj.SetActive( true );
        }

        _listEquip.Add( obj );

        return obj;
    }

    void DeleteEquip()
    {
        for( int i=0; i<_listEquip.Count; i++ )
        {
            _listEquip[i].gameObject.SetActive( false );

            _listEquipTemp.Add( _listEquip[i] );
        }

        _listEquip.Clear();
    }




    /// <summary>
    /// Loads the default prefabs only when the inspector left them unset, and creates the equip
    /// info panel only once. The close and tab handlers are rewired on every call, but onClick is
    /// assigned rather than added, so repeated calls replace handlers instead of stacking them.
    /// </summary>
    public override void InitData()
    {
        base.InitData();

        if( _unitResource == null )
        {
            _unitResource = Resources.Load( "UI/Icon/Obj_HeroSlot_L" ) as GameObject;
        }
        
        if( _iconResource == null )
        {
            _iconResource = Resources.Load( "UI/Icon/Obj_AllIcon" ) as GameObject;
        }
        
        if( _equipItemInfo == null )
        {
            _equipItemInfo = GlobalFunc.CreateEquipInfo( this.gameObject,Vector3.zero );
            _equipItemInfo.onClickItemSlot = new EvriViaUnitEquipInfo.delegateMoveTab( OnClickItemSlot );
            _equipItemInfo.onClickEquipPanelBtn = new EvriViaUnitEquipInfo.delegateEquipPanelBtn( OnClickEquipRelease );
        }

        _labelTitleBar.text = string.Format( "{0}/{1}",LocalizationManager.GT_Etc("unit_wear"),LocalizationManager.GT_Etc("602") );

        Transform trsBtn = null;

        trsBtn = this.gameObject.transform.FindChild( "Obj_CloseBtn" );

        UIEventListener.Get( trsBtn.gameObject ).onClick = delegate(GameObject Go)
        {
            Hide();
        };

        //UI 버튼
        for( int i=0; i<_toggleMainTab.Length; i++ )
        {
            UIEventListener.Get( _toggleMainTab[i].gameObject ).onClick = delegate(GameObject go)
            {
                OnClickMainTab( go );
            };
        }
        
        if( _isInit == false )
        {
            _isInit = true;
            
            // Only the first toggle starts on, on the first initialisation only.
            for( int i=0; i<_toggleMainTab.Length; i++ )
            {
                _toggleMainTab[i].Set( i==0 );
            }
        }
        
        // Opens the unit tab without a sound. A slotIdx of 0 keeps _currentEquipSlot.
        OnClickMainTab( _toggleMainTab[0].gameObject,false );

        _sortButton.SetActive( true );
        _sortButton.onClick = this.OnClickUnitSort;

        // Runs after the sort button exists, because InitUnitList names each slot through
        // _sortButton.GetObjName.
        Init();
    }

    /// <summary>
    /// A back press first closes the compare popup if it is open, and hides the whole screen only
    /// when it is not.
    /// </summary>
    public override void Back()
    {
        base.Back();

        if( _equipCompare.gameObject.activeSelf )
        {
            _equipCompare.Hide();

            return;
        }

        Hide();
    }

    /// <summary>
    /// Returns all rows to their pools, then re-enables the black layer on the hero-side menu, and
    /// on the inventory-side menu only when that menu is active.
    /// </summary>
    public override void Hide()
    {
        base.Hide ();

        SoundManager.PlaySFX( "WindowClose" );

        DeleteUnitSlot();
        DeleteEquip();

        EvriViaHeroMgr_UIMenu evriviaHeroMenu = EvriViaUIManager.Inst.GetUI<EvriViaHeroMgr_UIMenu>(EvriViaUIManager.Kind.HeroSide);
        if ( evriviaHeroMenu != null )
            evriviaHeroMenu.ActiveBlackLayer(true);

        EvriViaUIInvenMenu evriviaInvenMenu = EvriViaUIManager.Inst.GetUI<EvriViaUIInvenMenu>(EvriViaUIManager.Kind.Inventory_InvenSide);
        if ( evriviaInvenMenu != null && evriviaInvenMenu.gameObject.activeSelf )
            evriviaInvenMenu.ActiveBlackLayer(true);
    }

    void Reposition()
    {
        RepositionUnitList();
        RepositionEquipList();
    }

    /// <summary>
    /// Alphabetic sorting orders slots by GameObject name, which is why slot names are sort keys.
    /// After each reposition the callback resets the scroll and silently selects the first child,
    /// so every rebuild or re-sort re-selects the top unit and, with the default isRefresh, resets
    /// the current equip slot to 0.
    /// </summary>
    void RepositionUnitList()
    {
        UIGrid grid = _parentUnitList.GetComponent<UIGrid>();

        if( grid == null )
        {
            return ;
        }

        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.onReposition = delegate
        {
            _scrollViewUnitList.ResetPosition();

            if( grid.GetChildList().Count > 0 )
            {
                OnClickUnitslot( grid.GetChildList()[0].gameObject,false );
            }
        };

        // Repositions immediately, and also sets repositionNow, which asks NGUI to reposition
        // again on the grid's next update.
        grid.Reposition();
        grid.repositionNow = true;
    }

    /// <summary>
    /// Same grid setup as the unit list, but the callback only resets the scroll and selects
    /// nothing.
    /// </summary>
    void RepositionEquipList()
    {
        UIGrid grid = _parentEquipList.GetComponent<UIGrid>();
        
        if( grid == null )
        {
            return ;
        }
        
        grid.sorting = UIGrid.Sorting.Alphabetic;
        grid.onReposition = delegate
        {
            _scrollViewEquipList.ResetPosition();
        };
        
        grid.Reposition();
        grid.repositionNow = true;
    }

    void Init()
    {
        InitUnitList();
    }

    /// <summary>
    /// Creates one slot per entry in UdUnitInfo and passes the dictionary key as the slot's unit
    /// seq. Party membership goes into both the slot name, for sorting, and the slot display.
    /// </summary>
    void InitUnitList()
    {
        DeleteUnitSlot();

        EvriViaHeroSlot slot = null;

        foreach( var unit in DataManager.instance.UdUnitInfo )
        {
            UdUnit udUnit = unit.Value;
            bool isIngame = EvriViaUserSettings.IsPartyMember(udUnit.unitSeq);

            slot = CreateUnitSlot();
            slot.name = _sortButton.GetObjName( udUnit,udUnit.gdUnit,(udUnit.unitId != 0),isIngame );
            EvriViaHeroSlot heroSlot = slot.GetComponent<EvriViaHeroSlot>();

            heroSlot.focus = false;
            heroSlot.Set( unit.Key,isIngame,true );
                
            UIEventListener.Get( heroSlot.gameObject ).onClick = delegate(GameObject goTemp)
            {
                OnClickUnitslot( goTemp );
            };
        }

        RepositionUnitList();
    }
    
    /// <summary>
    /// Subtracting from int.MaxValue reverses the order. For example, grade 5 gives 2147483642 and
    /// grade 3 gives 2147483644, so higher grades sort earlier. Unchecked items get prefix 0 and
    /// sort before checked items, which get prefix 2.
    /// </summary>
    string GetObjName( UdEquip item )
    {
        string objName = string.Format( "Item_Equip{0}_{1}_{2}_{3}",
                                       (item.check) ? 2 : 0,
                                       (int)(int.MaxValue - item.grade),
                                       item.equipType, 
                                       (int)(int.MaxValue - item.itemValue) ) ;

        return  objName;
    }

    /// <summary>
    /// Requires _heroSlot to be set, because its unitSeq is dereferenced first. Only items whose
    /// unitSeq is 0 are listed. Each item gets at most one row, placed at the first index of
    /// GetEquipList its type fits, and that index also picks which panel slot the row is compared
    /// against.
    /// </summary>
    void InitEquipList()
    {
        DeleteEquip();

        GameObject obj = null;
        GameObject iocnObj = Resources.Load( "UI/Icon/Obj_AllIcon" ) as GameObject;
        Transform trsElement = null;
        InventoryItemSlot itemSloat = null;
        UILabel label = null;
        GdEquipGrade gdEquipGrade = new GdEquipGrade();
        GdEquip gdEquip = new GdEquip();
        UISprite sprite = null;
        
        string strTemp = string.Empty;
        
        UdUnit udUnit = DataManager.instance.UdUnitInfo[ _heroSlot.unitSeq ];
        int heroId = udUnit.unitId;
        int[] equipList = GetEquipList( DataManager.instance.GdUnitInfo[heroId] );

        foreach( var item in DataManager.instance.UdEquipInfo )
        {
            UdEquip udTemp = item.Value;
            gdEquip = udTemp.CallItemEquipData;

            if( item.Value.unitSeq.Equals(0) == false )
            {
                continue;
            }

            // Indices 0 and 1 need an exact type match, while indices 2 and 3 accept either 401 or
            // 402. For example, a 402 item is skipped at 0 and 1 and taken at 2, so it is compared
            // with _equipSlot[2]. If the main and sub types are equal, a matching item lands at 0.
            for( int i=0; i<equipList.Length; i++ )
            {
                // Starts as an empty UdEquip. It is replaced by the equipped item only when the
                // matching panel slot is active and its item is found, and the attack speed
                // comparison and the button handler test it later.
                UdEquip myUdEquip = new UdEquip();

                if( i<2 && gdEquip.equipType != equipList[i] )
                {
                    continue;
                }

                if( i>=2 && gdEquip.equipType != equipList[2] && gdEquip.equipType != equipList[3] )
                {
                    continue;
                }

                UdEquip udEquip = item.Value;

                obj = CreateEquip();
                obj.name = GetObjName( udEquip );

                //아이콘
                trsElement = obj.transform.FindChild( "Icon" );

                if( trsElement == null )
                {
                    // A pooled row keeps its Icon child, so the icon is only built, scaled and
                    // offset the first time a row object is used.
                    GameObject iconTemp = NGUITools.AddChild( obj,iocnObj );
                    iconTemp.name = "Icon";
                    
                    iconTemp.transform.localScale = Vector3.one * 0.9f;
                    iconTemp.transform.localPosition = Vector3.left * 230.0f;
                    
                    itemSloat = iconTemp.GetComponent<InventoryItemSlot>();
                }
                else
                {
                    itemSloat = trsElement.GetComponent<InventoryItemSlot>();
                }

                itemSloat.SetItem( udEquip, false, true, false );

                //아이템 이름
                trsElement = obj.transform.FindChild( "Label_ItemName" );
                label = trsElement.GetComponent<UILabel>();
                label.text = udEquip.GetName();
                label.color = SceneManager.EquipGradeLabelColor(udEquip.grade.ToString() );

                //공격력
                trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackPower/Label_Value" );
                label = trsElement.GetComponent<UILabel>();
                strTemp = string.Format( "{0:0}", udEquip.itemValue );

                // When the item is forced, the bonus is appended in NGUI green markup. For
                // example, base 200, rate 250 and force 2 give 200*250/10000*2 = 10, shown as
                // "200[00ff00]+10".
                if( udEquip.equipForce != 0 )
                {
                    gdEquipGrade = DataManager.instance.GdEquipGradeInfo[ (int)gdEquip.equipGrade ];
                    strTemp = string.Format( "{0}[00ff00]+{1:#,##0.##}",udEquip.itemValue,udEquip.itemValue * gdEquipGrade.forceValueRate/10000f * udEquip.equipForce );
                }

                label.text = string.Format("{0:0}",strTemp );

                if( _equipItemInfo._equipSlot[i].gameObject.activeSelf )
                {
                    if( DataManager.instance.UdEquipInfo.TryGetValue( _equipItemInfo._equipSlot[i].userItemId, out myUdEquip) )
                    {
                        // Forced value = base + base * rate / 10000 * force; e.g. base 100, rate
                        // 500, force 3 gives 100 + 15 = 115. Each side uses the grade rate of its
                        // own item.
                        float lvNew = udEquip.itemValue + udEquip.itemValue * gdEquipGrade.forceValueRate/10000f * udEquip.equipForce;
                        float lvTemp = myUdEquip.itemValue + myUdEquip.itemValue * DataManager.instance.GdEquipGradeInfo[ (int)myUdEquip.CallItemEquipData.equipGrade ].forceValueRate/10000f * myUdEquip.equipForce;
                        // Rounded difference between the candidate and the equipped item. For
                        // example, 115 against 100 gives 15, shown in green with an up arrow. A
                        // negative difference is red with a down arrow, and 0 hides both.
                        int tempLv = Mathf.RoundToInt( lvNew-lvTemp );

                        trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackPower/Label_AddValue" );
                        trsElement.gameObject.SetActive( tempLv!=0 );
                        label = trsElement.GetComponent<UILabel>();
                        label.text = tempLv.ToString("N0");
                        label.color = (tempLv>0)?Color.green:Color.red;
                        
                        trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackPower/Sprite_ImgArrow" );
                        trsElement.gameObject.SetActive( tempLv!=0 );
                        sprite = trsElement.GetComponent<UISprite>();
                        sprite.spriteName = (tempLv>0)?"Img_arrow_attribute_up":"Img_arrow_attribute_down";
                    }

                }
                else
                {
                    // With no active panel slot there is nothing to compare against, so both
                    // indicators are hidden.
                    trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackPower/Label_AddValue" );
                    trsElement.gameObject.SetActive( false );

                    trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackPower/Sprite_ImgArrow" );
                    trsElement.gameObject.SetActive( false );
                }


                //스탯
                switch( udEquip.valueType )
                {
                    case (int)ItemEquip.ItemType.Sword:         //공격력 
                        strTemp = LocalizationManager.GT_Etc( "st_atk" );
                        break;
                        
                    case (int)ItemEquip.ItemType.Magic:          //주문력
                        strTemp = LocalizationManager.GT_Etc( "st_magic" );
                        break;
                        
                    case (int)ItemEquip.ItemType.Armor:      //방어력
                        strTemp = LocalizationManager.GT_Etc( "st_armor" );
                        break;
                        
                    case (int)ItemEquip.ItemType.MagicArmor:       //마법저항력
                        strTemp = LocalizationManager.GT_Etc( "st_resist" );
                        break;
                }

                trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackPower" );
                label = trsElement.GetComponent<UILabel>();
                label.text = strTemp;

                //공격 속도
                CytaTec.StatBuffer statTempBuffer = new CytaTec.StatBuffer();
                List<DataManager.StatInfo> list = new List<DataManager.StatInfo>();
                udEquip.AppendAttributeStats( statTempBuffer );
                
                DataManager.instance.GetStatus( statTempBuffer, ref list );
                
                
                string strStat = "table Error!";
                float fGetValue = 0;
                
                if( list.Count != 1 )
                {
                    Debug.LogError( "Table status count Error!!" );
                }
                
                if( list.Count > 0 )
                {
                    strStat = list[0].name;
                    fGetValue = list[0].value;
                }

                trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackSpeed" );
                label = trsElement.GetComponent<UILabel>();
                label.text = strStat;

                trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackSpeed/Label_Value" );
                label = trsElement.GetComponent<UILabel>();
                // Values below 1 are shown as percentages, so 0.15 becomes "15%" and 0 becomes
                // "0%". Values of 1 or more are shown plainly, so 2.5 stays "2.5".
                label.text = (fGetValue<1)?string.Format( "{0:0.##}%",fGetValue*100 ):string.Format( "{0:0.##}",fGetValue );

                // Compares attack speeds only when an equipped item was found. Differences smaller
                // than 0.5 round to 0 and hide the indicator.
                if( myUdEquip.equipId != 0 )
                {
                    float myAtkSpeed = gdEquip.attackSpeed;
                    float newAtkSpeed = myUdEquip.CallItemEquipData.attackSpeed;
                    int tempLv = Mathf.RoundToInt( myAtkSpeed-newAtkSpeed );
                    
                    
                    trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackSpeed/Label_AddValue" );
                    trsElement.gameObject.SetActive( tempLv!=0 );
                    label = trsElement.GetComponent<UILabel>();
                    label.text = tempLv.ToString("N0");
                    label.color = (tempLv>0)?Color.green:Color.red;

                    trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackSpeed/Sprite_ImgArrow" );
                    trsElement.gameObject.SetActive( tempLv!=0 );
                    sprite = trsElement.GetComponent<UISprite>();
                    sprite.spriteName = (tempLv>0)?"Img_arrow_attribute_up":"Img_arrow_attribute_down";
                }
                else
                {

                    trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackSpeed/Label_AddValue" );
                    trsElement.gameObject.SetActive( false );
                    
                    trsElement = obj.transform.FindChild( "Obj_ItemStatus/Label_AttackSpeed/Sprite_ImgArrow" );
                    trsElement.gameObject.SetActive( false );
                }
                
                trsElement = obj.transform.FindChild( "Obj_ButtonEquip" );
                // myUdEquip and udEquip are declared inside the loop, so each row's closure
                // captures its own pair.
                UIEventListener.Get( trsElement.gameObject ).onClick = delegate(GameObject goBtn)
                {
                    OnClickEquipItem( myUdEquip,udEquip );
                };

                // Stops after the first fitting index, which keeps each item to one row.
                break;

            }
        }

        if( _heroSlot != null )
        {
            // Hides rows that do not match the current slot's types, before the grid is
            // repositioned.
            ItemSort( _currentEquipSlot );
        }
        
        RepositionEquipList();
    }

    /// <summary>
    /// Order matters: InitEquipList compares indices 0 and 1 individually and treats 2 and 3 as a
    /// pair.
    /// </summary>
    int[] GetEquipList( GdUnit gdUnit )
    {
        GdClassEquip classEquip = gdUnit.gdClassEquip;
        int[] retList = {classEquip.mainWeaponType,classEquip.subWeaponType,401,402};
        
        return retList;
    }

    /// <summary>
    /// Unfocuses and refreshes the previous slot, then focuses and refreshes the new one. isRefresh
    /// resets the equip slot to 0 and clears the panel slots. The mount success path passes false
    /// to keep the slot it just used.
    /// </summary>
    void OnClickUnitslot( GameObject go,bool isPlaySfx = true,bool isRefresh = true )
    {
        if( isPlaySfx == true )
        {
            SoundManager.PlaySFX( "Snd_UI_Button_Click" );
        }

        if( _heroSlot != null )
        {
            _heroSlot.focus = false;
            _heroSlot.Refresh();

            _heroSlot = null;
        }
        
        EvriViaHeroSlot slot = go.GetComponent< EvriViaHeroSlot >();
        _heroSlot = slot;

        _heroSlot.focus = true;
        _heroSlot.Refresh();

        if( isRefresh == true )
        {
            _currentEquipSlot = 0;
            _equipItemInfo.InitEquipSlot();
        }

        _equipItemInfo.Set( slot.unitSeq, EvriViaEquipPanel.BTN_TYPE.EquipRelease );
    }

    /// <summary>
    /// Renames every active slot through the sort button and repositions, so the grid's alphabetic
    /// sort applies the new names and re-selects the top unit.
    /// </summary>
    void OnClickUnitSort()
    {
        for( int i=0; i<_listHeroSlot.Count; i++ )
        {
            UdUnit udUnit = DataManager.instance.UdUnitInfo[  _listHeroSlot[i].unitSeq ];
            GdUnit gdUnit = udUnit.gdUnit;
            bool isIngame = EvriViaUserSettings.IsPartyMember(udUnit.unitSeq);

            _listHeroSlot[i].name = _sortButton.GetObjName( udUnit,udUnit.gdUnit,(udUnit.unitId != 0),isIngame );
        }

        RepositionUnitList();
    }

    /// <summary>
    /// A panel slot click switches to the equipment tab filtered to that slot.
    /// </summary>
    void OnClickItemSlot( int slotIdx )
    {
        _currentEquipSlot = slotIdx;
       
        OnClickMainTab( _toggleMainTab[1].gameObject,false,_currentEquipSlot );
    }

    /// <summary>
    /// Unknown seqs are ignored. The confirmation shows the unmount diamond cost from the item's
    /// grade data. OK calls OnUnmountEquip, and cancel does nothing.
    /// </summary>
    void OnClickEquipRelease( long equipSeq )
    {
        if( DataManager.instance.UdEquipInfo.ContainsKey( equipSeq ) == false )
        {
            return;
        }
        
        UdEquip udEquip = DataManager.instance.UdEquipInfo[equipSeq];
        GdEquipGrade gdEquipGrade = DataManager.instance.GdEquipGradeInfo[ udEquip.grade ];
        int diaValue = gdEquipGrade.unmountDiaCost;

        string strMent = string.Format( LocalizationManager.GT_Etc( "unit_equip_release" ),diaValue );

        EvriViaUIManager.Inst.ShowPopup
            (
                strMent,
                LocalizationManager.GT_Etc( "ok" ),
                delegate(EvriViaUIPopup.Result okHandler)
                {
                    //----------------------- 장비 해제 API -----------------------
                    OnUnmountEquip(equipSeq);
                }, 
                LocalizationManager.GT_Etc( "cancel" ),
                null
            );
    }

    /// <summary>
    /// A slotIdx of 0 falls back to _currentEquipSlot. The toggle state switches before the name
    /// check, so an unknown tab name still ends up toggled on and only logs an error.
    /// </summary>
    public void OnClickMainTab( GameObject go,bool isPlaySfx = true,int slotIdx = 0 )
    {
        UIToggle toggle = go.GetComponent< UIToggle >();

        if( slotIdx==0 )
        {
            slotIdx = _currentEquipSlot;
        }

        if( isPlaySfx == true )
        {
            SoundManager.PlaySFX( "Snd_UI_Button_Click" );
        }

        if( _toggleMainTabTemp != null )
        {
            _toggleMainTabTemp.Set( false );
        }

        _toggleMainTabTemp = toggle;

        _toggleMainTabTemp.Set( true );

        switch( go.name )
        {
            case "Toggle_01":
                _goUnitList.SetActive( true );
                _sortButton.SetActive( true );
                _goEquipList.SetActive( false );
                _labelNoEquip.gameObject.SetActive( false );

                break;

            // Switching to the equipment tab always rebuilds the list for the focused unit.
            case "Toggle_02":
                _goUnitList.SetActive( false );
                _sortButton.SetActive( false );
                _goEquipList.SetActive( true );
                
                InitEquipList();
                break;

            default:
                Debug.LogError( go.name );
                
                return;
        }
    }

    /// <summary>
    /// Builds the allowed types for the slot, shows only the matching rows and counts them. An
    /// unknown index logs an error and leaves the list empty, which hides every row.
    /// </summary>
    void ItemSort( int slotIdx)
    {
        bool result = true;
        UdUnit udUnit = DataManager.instance.UdUnitInfo[ _heroSlot.unitSeq ];
        GdClassEquip classEquip = udUnit.gdUnit.gdClassEquip;
        int count = 0;

        List<int> tempList = new List<int>();

        switch( slotIdx )
        {
            case 0:
                tempList.Add( classEquip.mainWeaponType );
                break;

            case 1:
                tempList.Add( classEquip.subWeaponType );
                break;

            case 2:
                tempList.Add( 401 );
                tempList.Add( 402 );
                break;

            default:
                Debug.LogError( "Error!" );
                break;
        }

        Transform trsElement = null;
        InventoryItemSlot itemSlot = null;
        UdEquip udEquip = new UdEquip();

        for( int i=0; i<_listEquip.Count; i++ )
        {
            trsElement = _listEquip[i].transform.FindChild( "Icon" );
            itemSlot = trsElement.GetComponent<InventoryItemSlot>();
            
            bool show = false;
            // Each row finds its item through its icon's userItemId.
            udEquip = DataManager.instance.UdEquipInfo[ itemSlot.userItemId ];
            
            for( int j=0; j<tempList.Count; j++ )
            {
                if( udEquip.CallItemEquipData.equipType == tempList[j] )
                {
                    show = true;
                    break;
                }
            }
            
            _listEquip[i].SetActive( show );
            
            if( show == true )
            {
                count ++;
            }
        }

        // The empty-list label appears only when nothing matched and the equipment list is
        // showing.
        _labelNoEquip.gameObject.SetActive( count==0 && _goEquipList.activeSelf==result );

        RepositionEquipList();

        // Scrolling is enabled only with four or more visible rows, so three matches leave it
        // disabled.
        _scrollViewEquipList.enabled = ( count >= 4 );
    }

    /// <summary>
    /// When an item is equipped in the matching slot, the compare popup opens with both ids.
    /// Otherwise the single-item popup opens for the candidate.
    /// </summary>
    void OnClickEquipItem( UdEquip myUdEquip,UdEquip udEquip )
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        if ( myUdEquip.equipSeq != 0 )
        {
            _equipCompare._myItemId = myUdEquip.equipSeq;
            _equipCompare._compareItemId = udEquip.equipSeq;
            _equipCompare.InitData();
            _equipCompare.Show();
        }
        else
        {
            _equipPopup._myItemId = udEquip.equipSeq;
            _equipPopup.InitData();
            _equipPopup.Show();
        }
    }
    
    /// <summary>
    /// Opens the guide page in the web view with a localized title.
    /// </summary>
    public void OnClickGuide()
    {
        GlobalFunc.ShowRENRELIAWebView( "http://game.example/guide/detail?docid=10067699&page=2", LocalizationManager.GT_Etc( "menu_notification_webview" ) );
    }
    
    /// <summary>
    /// The server takes 1-based slot numbers, so slot index 2 is sent as 3. The value from
    /// GetEquipType is overwritten. On success the screen stores the mounted item, drops the entry
    /// returned as currentUdEquip, updates the unit, restores the slot index, refreshes the unit
    /// without resetting the slot, rebuilds the list and checks missions.
    /// </summary>
    public void OnClickEquipBtn( long equipSeq )
    {
        SoundManager.PlaySFX("Snd_UI_Button_Click");

        UdEquip equip = DataManager.instance.UdEquipInfo[equipSeq];
        GdEquip gdEquip = DataManager.instance.GdEquipInfo[equip.equipId];
        UdUnit unit = DataManager.instance.UdUnitInfo[_heroSlot.unitSeq];
        int slot = gdEquip.GetEquipType();
        
        // 서버코드 맞춤
        slot = _currentEquipSlot + 1;

        NetworkManager.MountEquip(DataManager.instance.UdUserInfo.sNo, unit.unitSeq, equipSeq, slot, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
                                  {
            NetworkManager.MountEquipResult resData = res.GetData<NetworkManager.MountEquipResult>();
            if(resData.Code.Equals("0"))
            {
                DataManager.instance.UpdateUdEquipInfo(resData.UdEquip);
                // Removes the record the server returned as currentUdEquip from the local item
                // table.
                DataManager.instance.UdEquipInfo.Remove(resData.currentUdEquip.equipSeq);
                DataManager.instance.UpdateUdUnitInfo(resData.UdUnit);
                
                _currentEquipSlot = slot-1;
                OnClickUnitslot(_heroSlot.gameObject,false,false);
                InitEquipList();
                EvriViaUIMissionCleared.CheckNewMission(resData.MissionClearList);
                SoundManager.PlaySFX("Snd_SE_Get_Equip");
            }
            else
            {
                NetworkManager.APIError(resData.Code);
            }
        }
        );
    }
    
    /// <summary>
    /// Counts the items mounted on no unit and refuses the unmount when that count reaches
    /// inventory capacity. For example, capacity 50 with 50 loose items shows the full popup and
    /// sends nothing.
    /// </summary>
    public void OnUnmountEquip( long equipSeq )
    {
        SoundManager.PlaySFX("Click");
        
        UdEquip equip = DataManager.instance.UdEquipInfo[equipSeq];
        
        int invenCnt = 0;
        foreach (KeyValuePair<long, UdEquip> e in DataManager.instance.UdEquipInfo)
        {
            if(e.Value.unitSeq != 0)
                continue;
            invenCnt++;
        }

        if(UdTownStructure.GetInvenCount() <= invenCnt)
        {
            EvriViaUIManager.Inst.ShowPopup( LocalizationManager.GT_Etc("1100"), null, null );
            return;
        }
        
        NetworkManager.UnmountEquip(DataManager.instance.UdUserInfo.sNo, equipSeq, equip.unitSeq, delegate(NetworkManager.APIRequest req, NetworkManager.APIResponse res) {
            NetworkManager.UnmountEquipResult resData = res.GetData<NetworkManager.UnmountEquipResult>();
            
            if(resData.Code.Equals("0"))
            {
                // userDiaPay is updated only when the raw response text contains that key.
                // userDiaBonus is always updated.
                if(res.data.IndexOf("userDiaPay") != -1)
                {
                    DataManager.instance.UdUserInfo.userDiaPay = resData.userDiaPay;
                }
                
                DataManager.instance.UdUserInfo.userDiaBonus = resData.userDiaBonus;
                
                EvriViaCommonTopUI commonTopUi = EvriViaUIManager.Inst.GetUI < EvriViaCommonTopUI > (EvriViaUIManager.Kind.Common_CommonTop);

                if(commonTopUi != null)
                {
                    commonTopUi.RefreshLocoPoint(true);
                }

                DataManager.instance.UpdateUdEquipInfo(resData.UdEquip);
                // Re-selects the unit with the defaults, which plays the click and resets the
                // equip slot to 0, before the list is rebuilt.
                OnClickUnitslot(_heroSlot.gameObject);
                InitEquipList();
                EvriViaUIMissionCleared.CheckNewMission(resData.MissionClearList);
            }
            else
            {
                NetworkManager.APIError(resData.Code);
            }
        }
        );
    }
}
