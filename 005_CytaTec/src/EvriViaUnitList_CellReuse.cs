/*
 * Binds one recycled grid cell to an owned unit and redraws it from the current data tables.
 * UpdateData stores the cell data and calls Refresh. Refresh reads the unit and sets the leader,
 * party, new and focus markers, the sprites derived from grade, class and element, the level and
 * enchant text, the face image and the click handler. The object name comes from the unit list
 * window's sort button when that window exists, and otherwise from the hero info window. Refresh
 * is also called on its own, as the list does after a unit changes.
 */
using System;
using UnityEngine;

public class EvriViaUnitList_CellReuse : UIReuseScrollViewCell {
    public UnitCellData cellData { get; private set; }

    public UI2DSprite faceSprite;
    public UILabel nameLabel;
    public UILabel levelLabel;
    public UILabel enchantLabel;
    public UISprite starSprite;
    public UISprite EMSprite;
    public UISprite elementSprite;
    public UISprite newSprite;
    public UISprite partySprite;

    public UISprite spriteBack;

    public UISprite leaderSprite;

    public UIWidget focusSprite;

    public GameObject spriteGauge;
    public GameObject objCheck;

    /// <summary>
    /// Large cells load a cut-in image asynchronously; small cells take an icon from the atlas at
    /// once.
    /// </summary>
    public bool isLarge = true;		// 기본은 큰 프로필
    /// <summary>
    /// True gives "Lv.12" and false gives just "12".
    /// </summary>
    public bool isLevelText = true;

    public bool focus;
    public bool isJoined;
    public bool markX;

    /// <summary>
    /// Set at every Refresh; the face callback checks it before applying its sprite.
    /// </summary>
    Int64 currentUnitSeq;

    public void SetFocus(bool isActive) {
        if( focusSprite != null ) {
            focusSprite.gameObject.SetActive( isActive );
        }
    }

    public void SetLeader(bool isActive) {
        if( leaderSprite != null) {
            NGUITools.SetActive(leaderSprite.cachedGameObject, isActive);
        }
    }

    public override void UpdateData( IReuseCellData data ) {
        cellData = data as UnitCellData;

        Refresh();
    }

    //========================================================
    public void Refresh() {
        // Refresh needs cellData set, and its unit must still be in the owned-unit table, because
        // the lookup below indexes it directly.
        currentUnitSeq = cellData.unitSeq;

        if( spriteGauge != null ) {
            spriteGauge.SetActive( false );
        }

        if( objCheck != null ) {
            objCheck.SetActive( false );
        }
        UdUnit udUnit = DataManager.instance.UdUnitInfo[cellData.unitSeq];
        GdUnit gdUnit = udUnit.gdUnit;

        // 유닛 레더
        bool isLeader = DataManager.instance.UdUserInfo.userLeaderUnit == udUnit.unitSeq;
        // Leader state is recomputed from the user's leader unit, so any refresh corrects a stale
        // mark.
        SetLeader( isLeader );

        // 파티
        bool isJoined = EvriViaUserSettings.IsPartyMember( udUnit.unitSeq );

        EvriViaUnitList ui = EvriViaUIManager.Inst.GetUI<EvriViaUnitList>( EvriViaUIManager.Kind.HeroManagementList );

        if( ui != null ) {
            gameObject.name = ui._sortbutton.GetObjName( udUnit, gdUnit, true, isJoined );
        } else {
            EvriViaUnitInfo uiTemp = EvriViaUIManager.Inst.GetUI<EvriViaUnitInfo>( EvriViaUIManager.Kind.HeroInfo );

            if( uiTemp != null ) {
                gameObject.name = uiTemp._sortButton.GetObjName( udUnit, gdUnit, true, isJoined );
            }
        }

        if( spriteBack != null ) {
            // Sprite names pad the number to two digits, so element type 2 gives
            // "Bg_unit_property_02" and grade 5 gives "Img_grade_star_05".
            spriteBack.spriteName = string.Format( "Bg_unit_property_{0:00}", gdUnit.elementType );
        }

        starSprite.spriteName = string.Format( "Img_grade_star_{0:00}", udUnit.unitGrade );
        EMSprite.spriteName = string.Format( "Ui_Nb_Hero_Attri_{0:00}_L", gdUnit.classType );
        elementSprite.spriteName = string.Format( "Ui_Nb_Elemental_{0:00}", gdUnit.elementType );

        if( isLarge ) {
            // The large card loads a cut-in asynchronously, with the id padded to five digits.
            // Because of that, a result is ignored once the cell has been rebound to another unit.
            Int64 requestSeq = currentUnitSeq;
            EvriViaResourceManager.LoadAsync<Sprite>( string.Format( "Scenario/HeroListCut:HeroCut_In_{0:00000}", gdUnit.id ), ( tex ) => {
                if( currentUnitSeq != requestSeq ) {
                    return;
                }
                faceSprite.sprite2D = tex;
                faceSprite.depth = 14;
            } );
        } else {
            faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH( gdUnit.iconName );
        }

        // 강화 레벨 -Grid
        if( enchantLabel != null ) {
            // A zero enchant clears the label; an enchant of 3 gives "+3".
            enchantLabel.text = ( udUnit.unitEnchant != 0 ) ? string.Format( "+{0}", udUnit.unitEnchant ) : string.Empty;
        }

        // 레벨
        if( levelLabel != null ) {
            if( isLevelText ) {
                levelLabel.text = string.Format( "Lv.{0}", udUnit.unitLevel );
            } else {
                levelLabel.text = string.Format( "{0}", udUnit.unitLevel );
            }
        }

        SetFocus( cellData.isFocus );

        // 이름 -Grid
        if( nameLabel != null ) {
            // A unit id of 0 falls back to the definition's name.
            string str = ( udUnit.unitId != 0 ) ? udUnit.GetUnitName() : gdUnit.unitName;
            nameLabel.text = str;
        }

        // NEW
        if( newSprite != null ) {
            // The new marker shows only for a unit that is not yet checked, is not the leader, and
            // has a nonzero unit id.
            bool isActive = !udUnit.check && !isLeader && udUnit.unitId != 0;

            NGUITools.SetActive( newSprite.cachedGameObject, isActive );
        }

        if( partySprite != null ) {
            NGUITools.SetActive( partySprite.cachedGameObject, isJoined );
        }

        // The handler reads cellData when clicked, not when assigned, so after the cell is rebound
        // it runs the newer action. Each assignment replaces the previous handler.
        UIEventListener.Get( gameObject ).onClick = ( goTemp ) => {
            if( cellData.action != null ) { cellData.action(); }
        };
    }
}
