/*
 * Fills a unit status panel for one owned unit, chosen by UnitSeq. InitData looks the unit up in
 * the owned-unit table and its definition in the game table. It then writes the voice credit, the
 * main info block, the portrait, the hero slot and the description. Each stat row gets four
 * numbers (base, equipment, town and total), and the equipment figure is built here by summing the
 * stats of every filled equipment slot. Rows 1 and 12 change meaning by class, and closing goes
 * through Hide, which also plays the close sound.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EvriViaUnitInfo_Status : EvriViaUI {
    /// <summary>
    /// Optional portrait; InitImage does nothing when this is unassigned.
    /// </summary>
    public UITexture image;

    /// <summary>
    /// Stat rows are addressed by position. InitData writes indices 0 through 12, so the array
    /// needs at least 13 entries, each holding Label_Basic, Label_Equip, Label_Town and Label_Total
    /// children.
    /// </summary>
    public Transform[] _parentStat;

    public EvriViaHeroSlot _unitSlot;
    public UILabel _labelText;
    public UILabel _labelAtkText;
    public UILabel _labelPenetration;
    public UILabel _labelUnitVoice;

    private Int64 _unitSeq;
    /// <summary>
    /// InitData reads this value to find the unit, so it has to be set before InitData runs.
    /// </summary>
    public Int64 UnitSeq { get { return _unitSeq; } set { _unitSeq = value; } }

    public override void Hide() {
        base.Hide();

        SoundManager.PlaySFX("WindowClose");
    }

    public override void InitData() {
        base.InitData();

        // Assigning onClick replaces any earlier handler, so repeating this on every InitData does
        // not stack handlers.
        InitAddEvent();

        UdUnit udUnit = default( UdUnit );

        // When the unit is not owned, the method logs and stops here, leaving every label with
        // whatever the previous call wrote.
        if( DataManager.instance.UdUnitInfo.TryGetValue( _unitSeq, out udUnit ) == false ) {
            Debug.LogError( "미보유 유닛 없음" );
            return;
        }

        // This is indexed directly, without the TryGetValue guard used above, so the unit id must
        // exist in the game table.
        GdUnit tblUnit = DataManager.instance.GdUnitInfo[udUnit.unitId];

        // The key pads the id to at least two digits: id 7 gives "voice_07", and id 123 gives
        // "voice_123".
        var name = LocalizationManager.GT_Unit( string.Format( "voice_{0:00}", tblUnit.id ) );

        // An empty lookup result blanks the credit; otherwise the label reads "CV " followed by
        // the name.
        _labelUnitVoice.text = name.Equals( string.Empty ) ? string.Empty : string.Format( "CV {0}", name );

        CytaTec.StatBuffer statTown = null;//마을 기본스탯
        CytaTec.StatBuffer statBasic = null;
        CytaTec.StatBuffer statEquip = null;
        CytaTec.StatBuffer statTotal = null;


        statBasic = udUnit.GetStatInfo().outputs;

        udUnit.GetTownStatBuffer( ref statTown );

        // The total comes from a second GetStatInfo call with both flags set, not from adding the
        // other three buffers, so the four columns are not required to sum.
        statTotal = udUnit.GetStatInfo( true, true ).outputs;

        // This buffer starts empty and is filled only by AppendStats below, so a unit with no
        // equipment shows "-" in every equipment column.
        statEquip = new CytaTec.StatBuffer();

        // Walks the slots from MainWeapon to Protective2 inclusive. This depends on those enum values being
        // contiguous bytes.
        for( byte i = (byte)UdEquipDummyType.MainWeapon; i <= (byte)UdEquipDummyType.Protective2; i++ ) {
            UdEquip udEquip = DataManager.instance.GetUdEquipOfUnit( udUnit.unitSeq, (UdEquipDummyType)i );

            // An equipSeq of 0 marks an empty slot, which contributes nothing.
            if( udEquip.equipSeq == 0 )
                continue;

            udEquip.AppendStats( statEquip );
        }

        //0 - HP
        InitStat( _parentStat[0], false
            , statBasic[CytaTec.StatType.HP], statEquip[CytaTec.StatType.HP]
            , statTown[CytaTec.StatType.HP], statTotal[CytaTec.StatType.HP] );

		//2 - AR
        InitStat( _parentStat[2], false
            , statBasic[CytaTec.StatType.Armor], statEquip[CytaTec.StatType.Armor]
            , statTown[CytaTec.StatType.Armor], statTotal[CytaTec.StatType.Armor] );

        //3 - RR
        InitStat( _parentStat[3], false
            , statBasic[CytaTec.StatType.Resist], statEquip[CytaTec.StatType.Resist]
            , statTown[CytaTec.StatType.Resist], statTotal[CytaTec.StatType.Resist] );

        //4 - Str
        InitStat( _parentStat[4], false
            , statBasic[CytaTec.StatType.Strength], statEquip[CytaTec.StatType.Strength]
            , statTown[CytaTec.StatType.Strength], statTotal[CytaTec.StatType.Strength] );

        //5 - Agi
        InitStat( _parentStat[5], false
            , statBasic[CytaTec.StatType.Dexterity], statEquip[CytaTec.StatType.Dexterity]
            , statTown[CytaTec.StatType.Dexterity], statTotal[CytaTec.StatType.Dexterity] );

        //6 - Int
        InitStat( _parentStat[6], false
            , statBasic[CytaTec.StatType.Intelligence], statEquip[CytaTec.StatType.Intelligence]
            , statTown[CytaTec.StatType.Intelligence], statTotal[CytaTec.StatType.Intelligence] );

        //7 - Con
        InitStat( _parentStat[7], false
            , statBasic[CytaTec.StatType.Constitution], statEquip[CytaTec.StatType.Constitution]
            , statTown[CytaTec.StatType.Constitution], statTotal[CytaTec.StatType.Constitution] );

        //8 - HitRating
        InitStat( _parentStat[8], true
            , statBasic[CytaTec.StatType.HitRating], statEquip[CytaTec.StatType.HitRating]
            , statTown[CytaTec.StatType.HitRating], statTotal[CytaTec.StatType.HitRating] );

		//9 - Dodge
        InitStat( _parentStat[9], true
            , statBasic[CytaTec.StatType.Dodge], statEquip[CytaTec.StatType.Dodge]
            , statTown[CytaTec.StatType.Dodge], statTotal[CytaTec.StatType.Dodge] );

		//10 - Critical Chance
        InitStat( _parentStat[10], true
            , statBasic[CytaTec.StatType.CriticalRate], statEquip[CytaTec.StatType.CriticalRate]
            , statTown[CytaTec.StatType.CriticalRate], statTotal[CytaTec.StatType.CriticalRate] );

		//11 - Critical Damage
        InitStat( _parentStat[11], true
            , statBasic[CytaTec.StatType.CriticalDamage], statEquip[CytaTec.StatType.CriticalDamage]
            , statTown[CytaTec.StatType.CriticalDamage], statTotal[CytaTec.StatType.CriticalDamage] );

        InitMainInfo( udUnit, tblUnit );

        InitImage( udUnit );

        _unitSlot.Set( udUnit.unitSeq, false, true );

        _labelText.text = tblUnit.descriptionUnit;

		// Rows 1 and 12 are written only here, after the fixed rows. Mage and summoner get the
		// magic labels and spell stats, and every other class value falls to the default branch
		// with attack power and armor penetration.
		switch ((EvolutionElement)tblUnit.classType) {
			case EvolutionElement.Mage:
			case EvolutionElement.Summoner:
				_labelAtkText.text = LocalizationManager.GT_Etc("st_magic", false);
				_labelPenetration.text = LocalizationManager.GT_Etc("st_magic_penetration", false);
				InitStat( _parentStat[1], false
					, statBasic[CytaTec.StatType.SpellPower], statEquip[CytaTec.StatType.SpellPower]
					, statTown[CytaTec.StatType.SpellPower], statTotal[CytaTec.StatType.SpellPower] );
				InitStat( _parentStat[12], true
					, statBasic[CytaTec.StatType.SpellPenetration], statEquip[CytaTec.StatType.SpellPenetration]
					, statTown[CytaTec.StatType.SpellPenetration], statTotal[CytaTec.StatType.SpellPenetration] );
				break;

			default:
				_labelAtkText.text = LocalizationManager.GT_Etc("st_atk", false);
				_labelPenetration.text = LocalizationManager.GT_Etc("st_armor_penetration", false);
				InitStat( _parentStat[1], false
					, statBasic[CytaTec.StatType.AttackPower], statEquip[CytaTec.StatType.AttackPower]
					, statTown[CytaTec.StatType.AttackPower], statTotal[CytaTec.StatType.AttackPower] );
				InitStat( _parentStat[12], true
					, statBasic[CytaTec.StatType.ArmorPenetration], statEquip[CytaTec.StatType.ArmorPenetration]
					, statTown[CytaTec.StatType.ArmorPenetration], statTotal[CytaTec.StatType.ArmorPenetration] );
				break;
		}
    }

    /// <summary>
    /// Writes one stat row. Each of the four values becomes "-" when exactly 0. Percent rows
    /// multiply by 100 and keep up to two decimals, so 0.1234 shows "12.34%" and 0.05 shows "5%".
    /// Other rows round to a whole number with group separators, so 1234.6 shows "1,235". Each
    /// named label child must exist under parent, since its component is read straight from the
    /// lookup.
    /// </summary>
    void InitStat(Transform parent, bool isPercent, double statBasic, double statEquip, double statTown, double statTotal) {
        Transform trTemp = null;
        UILabel labelTemp = null;

        trTemp = parent.FindChild( "Label_Basic" );
        labelTemp = trTemp.GetComponent<UILabel>();

        if( isPercent ) {
            labelTemp.text = statBasic == 0 ? "-" : string.Format( "{0:#,##0.##}%", statBasic * 100d );
        } else {
            labelTemp.text = statBasic == 0 ? "-" : statBasic.ToString( "N0" );
        }

        trTemp = parent.FindChild( "Label_Equip" );
        labelTemp = trTemp.GetComponent<UILabel>();

        if( isPercent ) {
            labelTemp.text = statEquip == 0 ? "-" : string.Format( "{0:#,##0.##}%", statEquip * 100d );
        } else {
            labelTemp.text = statEquip == 0 ? "-" : statEquip.ToString( "N0" );
        }

        trTemp = parent.FindChild( "Label_Town" );
        labelTemp = trTemp.GetComponent<UILabel>();

        if( isPercent ) {
            labelTemp.text = statTown == 0 ? "-" : string.Format( "{0:#,##0.##}%", statTown * 100d );
        } else {
            labelTemp.text = statTown == 0 ? "-" : statTown.ToString( "N0" );
        }

        trTemp = parent.FindChild( "Label_Total" );
        labelTemp = trTemp.GetComponent<UILabel>();

        if( isPercent ) {
            labelTemp.text = statTotal == 0 ? "-" : string.Format( "{0:#,##0.##}%", statTotal * 100d );
        } else {
            labelTemp.text = statTotal == 0 ? "-" : statTotal.ToString( "N0" );
        }

    }

    /// <summary>
    /// Formats a stat with its town bonus as an NGUI color-tagged string. The town value is rounded
    /// first and decides the shape: when it rounds to 0, only the stat appears. Otherwise a green
    /// "+town" part follows. Without ratio the stat is rounded too, so 1234.4 with town 56.7 gives
    /// "1,234 [00ff00]+57". With ratio "%" the stat keeps two decimals, but the town part is still
    /// rounded, so 12.5 with 3.4 gives "12.5% [00ff00]+3%".
    /// </summary>
    string GetString(double stat, double townStat, string ratio = "") {
        string result = string.Empty;

        double townStatTemp = Math.Round( townStat );

        if( townStatTemp == 0 ) {
            if( ratio == string.Empty ) {
                result = string.Format( "{0}", Math.Round( stat ).ToString( "N0" ) );
            } else {
                result = string.Format( "{0:#,##0.##}{1}", stat, ratio );
            }
        } else {
            if( ratio == string.Empty ) {
                result = string.Format( "{0} [00ff00]+{1}", Math.Round( stat ).ToString( "N0" ), townStatTemp.ToString( "N0" ) );
            } else {
                result = string.Format( "{0:#,##0.##}{2} [00ff00]+{1:#,##0.##}{2}", stat, townStatTemp, ratio );
            }
        }

        return result;
    }

    void InitImage( UdUnit udUnit ) {
        if( this.image != null ) {
            // The callback assigns whatever texture arrives and deactivates the image object when
            // it is null, so a missing cut image leaves no empty frame.
            EvriViaResourceManager.LoadScenarioCutImageAsync( udUnit.unitId, udUnit.evolutionId, ( Texture2D scenarioCut ) => {
                this.image.mainTexture = scenarioCut;
                this.image.gameObject.SetActive( this.image.mainTexture != null );
            } );
        }
    }

    void InitAddEvent() {
        Transform trTemp = null;

        trTemp = this.gameObject.transform.FindChild( "Sprite_BackBG" );
        UIEventListener.Get( trTemp.gameObject ).onClick = OnClickClose;

        trTemp = this.gameObject.transform.FindChild( "Obj_CloseBtn" );
        UIEventListener.Get( trTemp.gameObject ).onClick = OnClickClose;
    }

    void InitMainInfo(UdUnit udUnit, GdUnit gdUnit) {
        // Every lookup below is relative to this path, so the prefab must keep the
        // Obj_Info/Obj_MainInfo hierarchy.
        Transform trMain = this.gameObject.transform.FindChild( "Obj_Info/Obj_MainInfo" );

        Transform trTemp = null;
        UILabel labelTemp = null;

        string stringTemp = string.Empty;

        trTemp = trMain.FindChild( "Label_HeroName" );
        labelTemp = trTemp.GetComponent<UILabel>();
        labelTemp.text = gdUnit.unitName;//공통이라 이렇게함

        trTemp = trMain.FindChild( "Label_Level/Label_LevelValue" );
        labelTemp = trTemp.GetComponent<UILabel>();
        // The cap after the slash is the fixed number 60, not a value read from any table.
        labelTemp.text = string.Format( "Lv.{0}/{1}", udUnit.unitLevel, 60 );

        trTemp = trMain.FindChild( "Label_CombatPower/Label_Value" );
        labelTemp = trTemp.GetComponent<UILabel>();
        labelTemp.text = udUnit.GetCombatForce().ToString( "N0" );

        trTemp = trMain.FindChild( "Label_Class/Label_ClassValue" );
        labelTemp = trTemp.GetComponent<UILabel>();
        // The localization key is the number 284 plus classType, written as text, so classType 3
        // looks up "287". Class types therefore map to consecutive keys.
        labelTemp.text = LocalizationManager.GT_Etc( ( 284 + gdUnit.classType ).ToString() );

        trTemp = trMain.FindChild( "Label_Elemental/Label_ElementalValue" );
        labelTemp = trTemp.GetComponent<UILabel>();

        // Earth uses the "st_elemental_nature" key. An element type not listed here leaves
        // stringTemp empty, which blanks the label.
        switch( (CytaTec.ElementType)gdUnit.elementType ) {
            case CytaTec.ElementType.Fire: {
                stringTemp = LocalizationManager.GT_Etc( "st_elemental_fire" );
                break;
            }
            case CytaTec.ElementType.Water: {
                stringTemp = LocalizationManager.GT_Etc( "st_elemental_water" );
                break;
            }
            case CytaTec.ElementType.Earth: {
                stringTemp = LocalizationManager.GT_Etc( "st_elemental_nature" );
                break;
            }
            case CytaTec.ElementType.Light: {
                stringTemp = LocalizationManager.GT_Etc( "st_elemental_light" );
                break;
            }
            case CytaTec.ElementType.Dark: {
                stringTemp = LocalizationManager.GT_Etc( "st_elemental_dark" );
                break;
            }
            default:
                break;
        }

        labelTemp.text = stringTemp;

    }

    /// <summary>
    /// InitAddEvent wires this to both the backdrop sprite and the close button.
    /// </summary>
    void OnClickClose(GameObject go) {
        this.Hide();
    }
}
