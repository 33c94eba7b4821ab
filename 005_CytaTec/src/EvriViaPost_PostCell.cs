/*
 * Renders one recycled mail row in the post list and turns a click on its button into a claim
 * request. UpdateData is the entry point: it copies the mail's title, sender, date, expiry text
 * and summary message into the labels, hides the reward slot, and then applies the mail's rewards
 * one after another. Each SetReward* helper asks GetGridItem for the shared "Obj_Item" slot, and
 * InitRewardIconActive switches that slot's sprite and child icon to the requested kind. The
 * cell's GameObject name carries the mail uuid, which OnClickPostObj parses back out to pick the
 * request on the parent EvriViaPost_Post panel.
 */
using UnityEngine;
using System.Collections.Generic ;

public class EvriViaPost_PostCell : UIReuseScrollViewCell
{
    /* override start */
    public EvriViaPost_Post.PostCellData data { get; private set; }
    public override void UpdateData(IReuseCellData CellData)
    {
        // CellData must be a PostCellData, because "as" yields null for any other type and the
        // next lines dereference data.
        data = CellData as EvriViaPost_Post.PostCellData;

        GameObject  go      = this.gameObject;
		UdMail      mail    = data.udMail;
        int         nRwCount = 0 ;

        // Encodes the row index and the mail uuid into the object name, for example index 7 with
        // uuid "ab12" gives "PostName00007_ab12". OnClickPostObj recovers the uuid from the text
        // after the first underscore.
        go.name = string.Format("PostName{0:00000}_{1}" , data.Index , mail.uuid) ;
        topText.text        = mail.mailTitle;
        GMLabel.text        = mail.mailSendNickname;
        // When no display date is supplied, the creation date is used in year.month.day form
        // without zero padding.
        dayLabel.text       = mail.mailDisplayDate != null ? mail.mailDisplayDate : (mail.mailCreateDate.ToString("yyyy.M.d.")) ;
        timeLabel.text      = GetExpireTime(ref mail);
        msgLabel.text       = GetMessage(ref mail);
        
        // A recycled cell can still show the previous mail's reward, so the slot is deactivated
        // first. A later GetGridItem call reactivates it only when this mail has a reward.
        HideAllGridItems() ;
        
        UdMailItemInfo[]        statItemArr         = mail.GetMailGdUnitInfos() ;
        UdMailItemInfo[]        statItemArr2        = mail.GetMailGdItemInfos() ;
        UdMailItemInfo[]        statItemArr3        = mail.GetMailGdEquipInfos() ;
        UdMailItemInfo[]        statItemArr4        = mail.GetMailGdTownStructureInfos() ;

        // Rewards are applied in a fixed order: units, items, equipment, structures, then the
        // currency amounts. Each applied reward reconfigures the same Obj_Item slot, so a later
        // reward replaces the icon set by an earlier one.
        if (statItemArr.Length > 0)
        {
            for (int i = 0, j = statItemArr.Length; i < j; ++i)
            {
                SetRewardUnit(ref nRwCount, statItemArr[i].id);
            }
        }
        if (statItemArr2.Length > 0)
		{
			for (int i = 0; i < statItemArr2.Length; ++i)
			{
				SetRewardUnionItem(ref nRwCount, statItemArr2[i].id, statItemArr2[i].count) ;
			}
		}
        if (statItemArr3.Length > 0)
        {
            // The mail's fixed equipment instance is fetched once and compared against every
            // equipment entry inside SetRewardEquipItem.
            UdEquip udEquip = mail.GetMailFixedUdEquip();

            for (int i = 0, j = statItemArr3.Length; i < j; ++i)
            {
                SetRewardEquipItem(ref nRwCount, statItemArr3[i].id, udEquip);
            }
        }
        if (statItemArr4.Length > 0)
        {
            for (int i = 0, j = statItemArr4.Length; i < j; ++i)
            {
                SetRewardTownItem(ref nRwCount, statItemArr4[i].id);
            }
        }

        // The last argument is the icon kind that InitRewardIconActive maps to a sprite: 3 gold, 2
        // gem (paid plus bonus diamonds summed), 6 stamina, 7 friend points. Zero amounts are
        // skipped.
        SetRewardGoldLoco(ref nRwCount, mail.mailGold, 3);
        SetRewardGoldLoco(ref nRwCount, (mail.mailDiaPay + mail.mailDiaBonus), 2);
        SetRewardGoldLoco(ref nRwCount, mail.mailStamina, 6);
        SetRewardGoldLoco(ref nRwCount, mail.mailFriendshipPoint, 7);

		// Plain assignment replaces any handler left from a previous mail, so a recycled cell
		// never fires twice.
		Transform tBtn = go.transform.FindChild("Obj_GoButton") ;
		UIEventListener.Get(tBtn.gameObject).onClick = OnClickPostObj;
    }
    
    /// <summary>
    /// The mail's expiry timestamp minus the current date gives the seconds left. An expiry at or
    /// below zero, or a remaining span of 366 days or more, yields an empty string. Otherwise the
    /// text is a day count or an hour count.
    /// </summary>
    private string GetExpireTime(ref UdMail udMail)
    {
        string strExpireTime = string.Empty;
        
        long remainTime = EvriViaUserPointManager.GetTimestamp( udMail.mailExpireDate );
        if( remainTime > 0 )
        {
            double totalSec = remainTime - EvriViaUserPointManager.currentDate;
            // Example: 90000 seconds left gives 1.04 days, so the day branch prints 1. 7200
            // seconds left gives 0.08 days and falls through to the hour branch.
            double totalDays = totalSec / 86400;
            if( totalDays >= 366 ) // 만료기간이 1년 이상일 경우는 표시 안함...
            {
                strExpireTime =  string.Empty;
            }
            else if( totalDays >= 1 ) // 만료기간이 1일 이상일 경우 (xx일 남음)
            {
                strExpireTime = string.Format( LocalizationManager.GT_Etc("mail_remain_day" , false) , (int)totalDays );
            }
            else // 단위시간 (xx시간 남음)
            {
                // For spans under a day, the remainder is converted to whole hours, for example
                // 7200 gives 2. A mail already past its expiry produces a negative value, which is
                // clamped to 0 hours.
                double totalHours = ( totalSec % 86400 ) / 3600;

                if( totalHours < 0)
                {
                    totalHours = 0;
                }

                strExpireTime = string.Format( LocalizationManager.GT_Etc("mail_remain_time" , false), (int)totalHours );
            }
        }

        return strExpireTime;
    }

    /// <summary>
    /// Builds the one-line "received X count" summary. The name and count come from the currency
    /// field that matches mailType 1, 2, 3 or 8. Any other type searches the mail's attachments.
    /// When no name is found, the result is an empty string.
    /// </summary>
    private string GetMessage( ref UdMail udMail )
    {
        string strMessage = string.Empty ;

        string strName = string.Empty ;
        long   lCount = 0 ;
        
        switch (udMail.mailType)
        {
            case 1:
                strName = LocalizationManager.GT_Etc("mail_tab_1" , false);
                lCount = udMail.mailFriendshipPoint;
                break;

            case 2:
                strName = LocalizationManager.GT_Etc("mail_tab_2" , false);
                lCount = udMail.mailGold;
                break;

            case 3:
                strName = LocalizationManager.GT_Etc("mail_tab_3" , false);
                lCount = udMail.mailDiaPay + udMail.mailDiaBonus;
                break;

            case 8:
                strName = LocalizationManager. GT_Etc("mail_tab_8" , false);
                lCount = udMail.mailStamina;
                break;

            // Attachments are searched in this order: the first item, the fixed equipment
            // instance, the first equipment definition, the first unit, then the first town
            // structure. A candidate counts only if its looked-up id is non-zero.
            default:
                // 아이템 , 장비 , 유닛 등 성함과 갯수 받아오기
                {
                    UdMailItemInfo[] statItem01 = udMail.GetMailGdItemInfos();

                    if (statItem01.Length > 0)
                    {
                        int nItemId = statItem01[0].id;
			            GdItem gdItemInfo = DataManager.instance.GdItemInfo[nItemId];

			            if (gdItemInfo.id != 0)
			            {
			        	    strName = gdItemInfo.name;
				            lCount  = statItem01[0].count;
				            // This break leaves the switch, so the later lookups are not
				            // attempted. The same holds for each break below.
				            break;
			            }
                    }
                }

                {
                    UdEquip udEquip = udMail.GetMailFixedUdEquip();
			        if (udEquip.equipSeq != 0)
			        {
				        strName = udEquip.equipName;
				        lCount  = 1;
				        break;
			        }
                }

                {
                    UdMailItemInfo[] statItem01 = udMail.GetMailGdEquipInfos();

                    if (statItem01.Length > 0)
                    {
                        int nEquipId  = statItem01[0].id;
			            GdEquip gdEquipInfo = DataManager.instance.GdEquipInfo[nEquipId];

			            if (gdEquipInfo.id != 0)
			            {
				            strName = gdEquipInfo.equipName;
				            lCount  = 1;
				            break;
			            }
                    }
                }

                {
                    UdMailItemInfo[] statItem01 = udMail.GetMailGdUnitInfos();

                    if (statItem01.Length > 0)
                    {
                        int nUnitId = statItem01[0].id;
			            GdUnit gdUnitInfo = DataManager.instance.GdUnitInfo[nUnitId];

			            if (gdUnitInfo.id != 0)
			            {
				            strName = gdUnitInfo.unitName;
				            lCount  = 1;
				            break;
			            }
                    }
                }

                {
                    UdMailItemInfo[] statItem01 = udMail.GetMailGdTownStructureInfos();

                    if (statItem01.Length > 0)
                    {
                        int structureId = statItem01[0].id;
			            GdTownStructure gdStructureInfo = DataManager.instance.GdTownStructureInfo[structureId];

			            if (gdStructureInfo.id != 0)
			            {
				            strName = gdStructureInfo.structureName;
				            lCount  = 1;
				            break;
			            }
                    }
                }
            // Reached only when no lookup matched; strName stays empty and no message is produced.
            break;
        }

        if (!string.IsNullOrEmpty(strName))
        {
            // Type 2 is the gold mail and uses its own localized template. Every other type shares
            // the generic one.
            if (udMail.mailType == 2)
			{
				strMessage = string.Format( LocalizationManager.GT_Etc("mail_receive_message_gold" , false), string.Format("{0}", strName), string.Format("{0:#,##0}", lCount)) ;
			}
			else
			{
				// The count is formatted with group separators, for example 1234567 becomes
				// "1,234,567" in a culture that uses commas.
				strMessage = string.Format( LocalizationManager.GT_Etc("mail_receive_message" , false), string.Format("{0}", strName), string.Format("{0:#,##0}", lCount)) ;
			}

        }
		
		if (!string.IsNullOrEmpty(strMessage))
		{
			// Removes every line feed that the localized template or the name put into the text.
			strMessage = strMessage.Replace("\n" , string.Empty );
		}
		
        return strMessage ;
    }

	/// <summary>
	/// Shows a generic item in the slot and makes it open the item info panel. An id of 0 returns
	/// before the count is incremented.
	/// </summary>
	private void SetRewardUnionItem(ref int nNowCount, int itemId, int itemCount )
	{
		if (0 == itemId)
		{
			return ;
		}

		nNowCount += 1 ;

		// Kind 4 activates Obj_AllIcon, hides the background and clears the currency sprite.
		Transform tGridItemRoot = GetGridItem(nNowCount, 4) ;   // RewardIconType

		if (null == tGridItemRoot)
		{
			return ;
		}

		Transform tInvItemIcon = tGridItemRoot.Find("Obj_AllIcon") ;

		if (tInvItemIcon != null)
		{
			GdItem gdForItem = DataManager.instance.GdItemInfo[itemId] ;

			
			InventoryItemSlot invItemSlot = tInvItemIcon.GetComponent<InventoryItemSlot>();
			
			invItemSlot.SetSize(80);
			invItemSlot.SetItem(gdForItem, -1, false);
			// The closure captures itemId and itemCount, so the panel later opens for the reward
			// this cell had when the handler was set.
			invItemSlot.onClick = () =>
			{
                // 다른 팝업에서 받은 우편으로 인벤토리를 여는 경우라 공통 팝업 인벤토리를 띄워줘야 한다.
                EvriViaUIManager.Inst.ShowLoadingIndicator() ;
                // Panel_Center loads asynchronously. The loading indicator is hidden inside the
                // callback, so it stays up until the panel is ready.
                EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Panel_Center, (ui) =>
                {
                    EvriViaUIManager.Inst.HideLoadingIndicator() ;

                    EvriViaPanelCenter panelCenter = (EvriViaPanelCenter)ui;
                    panelCenter.AllHide();

                    EvriViaPanelItemInfo itemInfoPanel = (EvriViaPanelItemInfo)panelCenter.ShowSubPanel(EvriViaPanelCenter.KIND.ITEM_INFO, true);
                    
                    itemInfoPanel.InitVariables(itemId, itemCount, false, true, true) ;
                    itemInfoPanel.InitData();
                    
                    // Places the info panel with a negative z, using the same offset as the
                    // equipment detail panel below.
                    itemInfoPanel.transform.localPosition = new Vector3(0, -30, -500);
                    
                    return ;
                });
			};
            
            invItemSlot.isButtonEnabled = true;
		}

		// Items show no count on the slot, so the label is cleared even though GetGridItem also
		// blanked it.
		Transform tTextTop = tGridItemRoot.Find("Label_Many");

		if (tTextTop != null)
		{
			UILabel LabelCount = tTextTop.GetComponent<UILabel>();
			
			if (LabelCount != null)
			{
				LabelCount.text = string.Empty;
			}
		}
	}
    /// <summary>
    /// Shows a unit reward with the enemy-slot icon (kind 5). No click handler is attached.
    /// </summary>
    private void SetRewardUnit(ref int nNowCount, int unitId)
	{
		if (0 == unitId)
		{
			return ;
		}

		nNowCount += 1 ;

		Transform tGridItemRoot = GetGridItem(nNowCount, 5) ; // 몬스터 아이콘 5번. 

		if (null == tGridItemRoot)
		{
			return ;
		}

		Transform tInvItemIcon = tGridItemRoot.Find("Obj_EnemySlot") ;

		if (tInvItemIcon != null)
		{
			GdUnit gdUnit = DataManager.instance.GdUnitInfo[unitId];
			
			EvriViaUnitSlot unitSlot = tInvItemIcon.GetComponent<EvriViaUnitSlot>();
			
			unitSlot.Set(gdUnit);
			unitSlot.SetSize(80);
		}
	}

	/// <summary>
	/// Shows an equipment reward. The mail's concrete instance is used only when its equipId equals
	/// this entry, otherwise the static definition is used.
	/// </summary>
	private void SetRewardEquipItem(ref int nNowCount, int equipId, UdEquip udEquip )
	{
		if (0 == equipId)
		{
			return ;
		}

		nNowCount += 1 ;

		Transform tGridItemRoot = GetGridItem(nNowCount, 4) ;   // RewardIconType

		if (null == tGridItemRoot)
		{
			return ;
		}

		Transform tInvItemIcon = tGridItemRoot.Find("Obj_AllIcon") ;
		if (tInvItemIcon != null)
		{
			InventoryItemSlot invItemSlot = tInvItemIcon.GetComponent<InventoryItemSlot>();

			invItemSlot.SetSize(80);
			
			if (udEquip.equipId == equipId)
			{
				// Sets the instance's check flag before handing it to the slot.
				udEquip.check = true ;

				invItemSlot.SetItem(udEquip, false, true, false);
				invItemSlot.onClick = () =>
				{
                    EvriViaUIManager.Inst.ShowLoadingIndicator() ;
                    EvriViaUIManager.Inst.ShowAsync(EvriViaUIManager.Kind.Panel_Center, (ui) =>
                    {
                        EvriViaUIManager.Inst.HideLoadingIndicator() ;

                        EvriViaPanelCenter panelCenter = (EvriViaPanelCenter)ui;
                        panelCenter.AllHide();

                        EvriViaPanelHeroEquipInfo panelHeroEquipInfo = (EvriViaPanelHeroEquipInfo)panelCenter.ShowSubPanel(EvriViaPanelCenter.KIND.HERO_EQUIP_INFO, true);

                        panelHeroEquipInfo.NowBtnType = EvriViaPanelHeroEquipInfo.BTN_TYPE.BTN_04;
                        // The detail panel is given the instance itself after InitVariables and
                        // before InitData, so InitData sees it.
                        panelHeroEquipInfo.InitVariables(equipId, 0, 0, true, false, false, 0, 0, true, "601");
			            panelHeroEquipInfo.udEquip = udEquip;
			            panelHeroEquipInfo.InitData();
                        panelHeroEquipInfo.transform.localPosition = new Vector3(0, -30, -500);
                        
                        return ;
                    });
				};
                
                invItemSlot.isButtonEnabled = true;
			}
			else
			{
	            // Without a matching instance, the slot shows the catalogue entry with the button
	            // disabled, so it cannot open a detail view.
	            GdEquip gdForItem = DataManager.instance.GdEquipInfo[equipId];
	
		        invItemSlot.SetItem(gdForItem, 0, false, 0, false);
                invItemSlot.isButtonEnabled = false;
            }
		}
	}

    /// <summary>
    /// Shows a town structure definition in the item icon. The button is disabled.
    /// </summary>
    private void SetRewardTownItem(ref int nNowCount, int structureId)
	{
		if (0 == structureId)
		{
			return ;
		}

		nNowCount += 1 ;

		Transform tGridItemRoot = GetGridItem(nNowCount, 4) ;   // RewardIconType

		if (null == tGridItemRoot)
		{
			return ;
		}

		Transform tInvItemIcon = tGridItemRoot.Find("Obj_AllIcon") ;

		if (tInvItemIcon != null)
		{
			GdTownStructure gdForItem = DataManager.instance.GdTownStructureInfo[structureId] ;
			
			InventoryItemSlot invItemSlot = tInvItemIcon.GetComponent<InventoryItemSlot>();
			
			invItemSlot.SetSize(80);
			invItemSlot.SetItem(gdForItem, false);
            invItemSlot.isButtonEnabled = false;
		}
	}

	/// <summary>
	/// Shows a currency amount with its sprite kind. A zero value leaves the count and the slot
	/// untouched.
	/// </summary>
	private void SetRewardGoldLoco(ref int nNowCount, long value, int btnKind)
	{
		Transform tGridItemRoot = null ;
		Transform tTextTop = null ;

		UILabel LabelCount = null ;

		if (false == value.Equals(0))
		{
			nNowCount += 1 ;

			tGridItemRoot = GetGridItem(nNowCount, btnKind) ;   // RewardIconType

			if (null == tGridItemRoot)
			{
				return ;
			}

			tTextTop = tGridItemRoot.FindChild("Label_Many") ;
		
			if (tTextTop != null)
			{
				LabelCount = tTextTop.GetComponent<UILabel>();
			
				if (LabelCount != null)
				{
					// The amount is shown with group separators, for example 25000 shows as
					// "25,000".
					LabelCount.text = string.Format("{0:#,##0}", value) ;
				}
			}
		}
	}
	/// <summary>
	/// Deactivates the single reward slot. GetGridItem is the only place that turns it back on.
	/// </summary>
	private void HideAllGridItems()
	{
		Transform tGridItemRoot = transform.Find("Obj_Item") ;

		if (null == tGridItemRoot)
		{
			return ;
		}

		tGridItemRoot.gameObject.SetActive(false) ;
	}

	/// <summary>
	/// Activates the cell's Obj_Item child, switches it to btnKind and blanks its count label. It
	/// returns null when the child does not exist, and every caller then stops. The nNowCount
	/// argument is not read here.
	/// </summary>
	private Transform GetGridItem(int nNowCount, int btnKind)
	{
		Transform tGridItemRoot = transform.Find("Obj_Item") ;

		UILabel LabelCount  = null ;

		if (tGridItemRoot != null)
		{
			tGridItemRoot.gameObject.SetActive(true) ;

			InitRewardIconActive(tGridItemRoot, btnKind);

			Transform tTextTop = tGridItemRoot.Find("Label_Many") ;

			if (tTextTop != null)
			{
				LabelCount = tTextTop.GetComponent<UILabel>();

				if (LabelCount != null)
				{
					LabelCount.text = string.Empty ;
				}
			}
		}

		return tGridItemRoot ;
	}

    /// <summary>
    /// Configures the slot for one icon kind. The sprite is set for kinds 1, 2, 3, 6 and 7. Kind 4
    /// enables the item icon and kind 5 the enemy slot. The background is hidden for kinds 4 and 5.
    /// </summary>
    private void InitRewardIconActive(Transform tIcon, int kind)
    {
		Transform  tRita = null ;
		Transform  tItemSlot = null ;

		GameObject goIcon = null ;

		tRita = tIcon.Find("Sprite_Icon");
		if (tRita != null)
		{
			UI2DSprite uiSprite = tRita.GetComponent<UI2DSprite>() ;

			switch(kind)
			{
			case 1:		// RewardIconType.Exp
				uiSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_IC1_ExpPotion") ;
			break;

			case 2:
				uiSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_Icon_Gem") ;
			break;

			case 3:
				uiSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_Icon_Gold") ;
			break;
			
			case 6:		// RewardIconType.Stamina
				uiSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_Icon_Stamina") ;
			break;
				
			case 7:
				uiSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_Icon_FriendPoint") ;
			break;

			default:
				// Kinds without a currency sprite clear it, so a recycled slot does not keep an
				// old gold or gem image.
				uiSprite.sprite2D = null ;
			break ;
			}

			// The sprite object is visible only when a sprite was loaded.
			uiSprite.cachedGameObject.SetActive(uiSprite.sprite2D != null) ;
        }

		{
			tItemSlot = null ;

			tItemSlot = tIcon.Find("Sprite_Back");
			if (tItemSlot != null)
			{
				// True for kinds 4 and 5 only, whose item and unit icons take the place of the
				// background.
				tItemSlot.gameObject.SetActive( !(((4) <= kind) && (kind < 6)) ) ;
			}
		}

		tItemSlot = tIcon.Find("Obj_AllIcon");
		// The item icon prefab is instantiated on first use and renamed so that later
		// Find("Obj_AllIcon") calls, including those in the SetReward helpers, locate it.
		if (kind == 4)  // RewardIconType.Set
		{
			if (tItemSlot == null)
			{
				goIcon = EvriViaResourceManager.Load<GameObject>("UI/Icon/Obj_AllIcon");
				goIcon = NGUITools.AddChild(tIcon.gameObject, goIcon);
				goIcon.name = "Obj_AllIcon";
				goIcon.SetActive(true);
			}
			else
			{
				tItemSlot.gameObject.SetActive(true);
			}
		}
        else if (tItemSlot != null)
        {
            // Other kinds hide an existing item icon rather than destroy it, so it can be reused.
            tItemSlot.gameObject.SetActive(false);
        }


		tItemSlot = tIcon.Find("Obj_EnemySlot");
		// The enemy slot follows the same rule as the item icon: it is created on first use for
		// kind 5 and hidden for other kinds.
		if (kind == 5)
		{
			if (tItemSlot == null)
			{
				goIcon = EvriViaResourceManager.Load<GameObject>("UI/Battle/Obj_EnemySlot");
				goIcon = NGUITools.AddChild(tIcon.gameObject, goIcon);
				goIcon.name = "Obj_EnemySlot";
				goIcon.SetActive(true);
			}
			else
			{
				tItemSlot.gameObject.SetActive(true);
			}
        }
        else if (tItemSlot != null)
        {
            tItemSlot.gameObject.SetActive(false);
        }
    }
    /* override end */


	/* public function start */
	private void OnClickPostObj(GameObject go)
	{
        GameObject goPostNoType = null ;
        
        // The button's parent is the cell object whose name UpdateData set.
        goPostNoType = go.transform.parent.gameObject ;
        
		string strUUid = goPostNoType.name ;
		int    nIndex  = 0 ;
		
		// Removes everything up to and including the first underscore, for example
		// "PostName00007_ab12" gives "ab12".
		nIndex = strUUid.IndexOf("_");
		strUUid = strUUid.Remove(0,  (nIndex + 1)) ;

        EvriViaPost_Post selfPanel = GetComponentInParent<EvriViaPost_Post>() ;

        if (null != selfPanel)
        {
            UdMailItemInfo[] statItem01 = data.udMail.GetMailGdItemInfos();

            if (statItem01.Length > 0)
            {
                GdItem gdItemInfo = DataManager.instance.GdItemInfo[statItem01[0].id] ;

                // The item type of the first attached item chooses the request: 10 uses the item
                // summon request, 11 to 13 use the equipment summon request, and anything else,
                // including a mail with no items, claims it as an ordinary reward.
                if (gdItemInfo.itemType == 10)
                {
                    selfPanel.RequestUseItemSummons(gameObject, strUUid);
                }
                else if (gdItemInfo.itemType == 11 ||
                         gdItemInfo.itemType == 12 || 
                         gdItemInfo.itemType == 13 ) 
                {
                    selfPanel.RequestUseEquipSummons(gameObject, strUUid) ;
                }
                else
                {
                    selfPanel.RequestRewardMail(gameObject, strUUid);
                }
            }
            else
            {
                selfPanel.RequestRewardMail(gameObject, strUUid);
            }
        }
	}

	/// <summary>
	/// Text targets that UpdateData fills for every mail.
	/// </summary>
	public UILabel topText;
    public UILabel GMLabel;
    public UILabel dayLabel;
    public UILabel timeLabel;
    public UILabel msgLabel;
    /* public function end */
}
