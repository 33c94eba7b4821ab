/*
 * Shows one shop entry, either an in-game store item or a diamond product, in one of three detail
 * layouts, and runs its purchase. Each SetData overload fills one data field and resets the other
 * to a new blank object; _PurchaseItem then picks the in-app path or the in-game path by the
 * diamond data's id. In-game buys pass a confirmation popup into _BuyItem, which sends the
 * request. _BuyItemResponse copies the returned balances into DataManager and then refreshes every
 * tab through _PurchaseComplete. Refresh hides the cell once a limited event sale hits its limit,
 * and _CheckUdEvent decides whether a diamond product's event still allows buying.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Globalization;

public class EvriViaShopItemCell : MonoBehaviour
{
	public EvriViaShopItemCell_Detail itemType;
	public EvriViaShopItemCell_Detail gemType;
	public EvriViaShopItemCell_Detail summonType;
	
	public UISprite disableSprite;

	private GdItemStore _itemStoreData;
	private GdStoreDia _storeDiaData;
	private EvriViaShopItemCell_Detail _currentType;
	
	/// <summary>
	/// Looked up from the UI manager on the first in-game purchase, then reused.
	/// </summary>
	private EvriViaShop _shop;
	//==============================
	public void SetData(GdItemStore data)
	{
		_itemStoreData = data;
		_storeDiaData = new GdStoreDia();

		GdItem item = DataManager.instance.GdItemInfo[data.itemId];

		// All three layouts are hidden before one is chosen, so only the chosen layout is left
		// showing.
		if (this.itemType != null)
			this.itemType.gameObject.SetActive(false);

		if (this.gemType != null)
			this.gemType.gameObject.SetActive(false);

		if (this.summonType != null)
			this.summonType.gameObject.SetActive(false);

		// Unit entries use the summon layout; every other tab uses the item layout.
		if (data.tabType == (int)EvriViaShopItem.ItemShopTab.UNIT)
			_currentType = this.summonType;
		else
			_currentType = this.itemType;

		if (_currentType != null)
		{
			_currentType.gameObject.SetActive(true);

			string name = data.saleName;
			string explain = data.description;
			// Example: sellCount 100 and bonusCount 20 give "100+20", which goes into the
			// localized "1062" format wrapped in [FFCE5A]...[-] colour tags. A sellCount of 0
			// leaves the count text empty.
			string countstring = data.sellCount > 0 ? string.Concat("[FFCE5A]",string.Format(LocalizationManager.GT_Etc("1062",false), data.sellCount.ToString() + (data.bonusCount > 0 ? "+" + data.bonusCount.ToString() : string.Empty)),"[-]") : string.Empty;

			// Any imageFile other than the literal "imageFile" replaces the item's icon name.
			if (data.imageFile.Equals("imageFile") == false)
				item.iconName = data.imageFile;
			string iconName = item.iconName;

			// Entries with itemId 0 get a fixed icon by tab: the stamina icon, the gold icon for
			// DIA, and the gem icon otherwise.
			if (data.itemId == 0)
			{
				iconName = string.Empty;

				if (data.tabType == (int)EvriViaShopItem.ItemShopTab.STAMINA)
					iconName = "Ui_Icon_Stamina";
				else if (data.tabType == (int)EvriViaShopItem.ItemShopTab.DIA)
					iconName = "Ui_Icon_Gold";
				else
					iconName = "Ui_Icon_Gem";
			}

			_currentType.Set (name, explain, countstring, iconName, data.storeCost);
		}

		// Refresh runs last so an event limit can still hide the cell after the layout is filled.
		NGUITools.SetActive(this.disableSprite.cachedGameObject, false);

		this.Refresh();
	}

	/// <summary>
	/// Diamond entries always use the gem layout. They pass an empty StoreCost to Set, and the cost
	/// label is then overwritten with the product's price text.
	/// </summary>
	public void SetData(GdStoreDia data)
	{
		_itemStoreData = new GdItemStore();
		_storeDiaData = data;

		if (this.gemType != null)
			this.gemType.gameObject.SetActive(false);
		if (this.itemType != null)
			this.itemType.gameObject.SetActive(false);
		if (this.summonType != null)
			this.summonType.gameObject.SetActive(false);

		_currentType = this.gemType;
		
		if (_currentType != null)
		{
			_currentType.gameObject.SetActive(true);
			
			string name = data.itemName;
			string explain = string.Empty;
			string _countstring = string.Empty;

			_currentType.Set (name, explain, _countstring, string.Empty, new StoreCost());
			
			// Only osType 2 entries stay visible, showing priceText in place of a currency sprite.
			// Any other value deactivates the whole cell, though the icon below is still resolved.
			if (data.osType == 2)
			{
				if (_currentType.spriteMoney != null) _currentType.spriteMoney.gameObject.SetActive(false);
				if (_currentType.labelCost != null) _currentType.labelCost.text = data.priceText;

				// With an event attached, the disable overlay shows whenever _CheckUdEvent says
				// the event no longer allows buying.
				if (data.eventId != 0)
				{
					NGUITools.SetActive(this.disableSprite.cachedGameObject, !_CheckUdEvent(data));
				}
			}
			else
			{
				this.gameObject.SetActive(false);
			}
			
			// 정규식으로 순수 숫자만
			string number = Regex.Replace(data.itemId , @"\D", string.Empty);
			
			// 루비알 아이콘은 item.iconName이 비어있는 경우가 있다.
			// 이미지 이름을 동적으로 만들어 줘야하는 이유가 있다.
			string buildupString = string.Empty;
			if ( data.packageItemId != 0 )
			{
				buildupString = DataManager.instance.GdItemInfo[data.packageItemId].iconName;			// 데이터에서 아이콘을 가져온다
			}
			
			// 디폴트 이미지
			if( string.IsNullOrEmpty( buildupString ) )
			{
				// Example: an itemId of "dia3" keeps "3" and becomes "Ui_IC_DiaPack03". An itemId
				// with no digits makes int.Parse throw when this default is needed.
				buildupString = string.Format("Ui_IC_DiaPack{0:00}", int.Parse(number));
			}
			
			if( _currentType.sprite2DIcon != null )
			{
				// 넘버스를 붙여준다.
				Sprite sprite = EvriViaResourceManager.LoadSpriteFromAtlasItem(buildupString+"_n");
				
				// 넘버링 아이콘이 없으면 공용 아이콘을 불러온다.
				if(sprite.name.Equals("Ui_Nb_None") == true)
				{
					sprite = EvriViaResourceManager.LoadSpriteFromAtlasItem(buildupString);
				}
				
				_currentType.sprite2DIcon.sprite2D = sprite;
			}
		}
	}

	public void ButtonEvent()
	{
		// 사운드
		SoundManager.PlaySFX("Click", false, 0f, float.MaxValue, float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);
		
		// The click sound above plays before any check, even when the purchase is then refused.
		this._PurchaseItem();
	}

	//==============================
	private void _PurchaseItem()
	{
		// The checks run in order. First, stamina at or above GetStaminaMax(0) blocks stamina
		// purchases with a popup. Next, diamond data with id above 0 takes the in-app path.
		// Everything else is bought in game.
		if(_itemStoreData.tabType == (int)EvriViaShopItem.ItemShopTab.STAMINA && DataManager.instance.UdStaminaInfo.staminaPoint >= DataManager.instance.GetStaminaMax(0))
		{
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;

			info.message = LocalizationManager.GT_Etc("shop_stamina_full_buy_error",false);

			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else if(_storeDiaData.id > 0)
		{
			// The in-app purchase starts only once the user has agreed to the store terms;
			// otherwise the age validation popup opens.
			if (DataManager.instance.UdUserInfo.IsAgreeStore())
			{
				EvriViaIAPHelper.Purchase(_storeDiaData);
			}
			else
			{
				EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.PopUp_AgeValidation, true);
			}
		}
		else
		{
			if (_shop == null)
			{
				_shop = EvriViaUIManager.Inst.GetUI<EvriViaShop>(EvriViaUIManager.Kind.Shop_Item);
			}

			// The shop's own buy popup is tried first. If the shop or its popup is missing, or
			// Show returns false, a generic two-button confirmation is shown instead. Both routes
			// end in _BuyItem.
			if (_shop == null || _shop.buyPopUp == null || !_shop.buyPopUp.Show(_itemStoreData,_BuyItem))
			{
				long myCost	= DataManager.instance.UdUserInfo.userDia;
				long myPay	= DataManager.instance.UdUserInfo.userDiaPay;
				long myFree	= DataManager.instance.UdUserInfo.userDiaBonus;

				if (_itemStoreData.storeCost.costType == StoreCostType.ChargedDiamond)
				{
					string message = LocalizationManager.GT_Etc("shop_purchase_charged_dia_popup",false);

					EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;

					// The charged-diamond message gets the paid balance as {0} and the bonus
					// balance as {1}.
					info.message = string.Format(message, myPay, myFree);
					info.okHandler = _BuyItem;

					EvriViaUIManager.Inst.ShowPopup(info);
				}
				else
				{
					EvriViaUIPopup.Info info = EvriViaUIPopup.Info.TwoButtonDefault;

					info.message = LocalizationManager.GT_Etc("shop_purchase_popup",false);
					info.okHandler = _BuyItem;

					EvriViaUIManager.Inst.ShowPopup(info);
				}
			}
		}
	}



	//==============================
	private void _BuyItem(EvriViaUIPopup.Result res)
	{
		// The request goes out only when EvriViaShop.CheckCost accepts the cost and DataManager
		// allows the purchase; the reply is handled by _BuyItemResponse.
		if (EvriViaShop.CheckCost(_itemStoreData.storeCost))
		{
			if(DataManager.instance.CheckEnablePurchaseStoreItem(_itemStoreData, true))
				NetworkManager.BuyItem(DataManager.instance.UdUserInfo.sNo, _itemStoreData.id, _BuyItemResponse);
		}
	}

	private void _PurchaseComplete()
	{
		EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;

		info.message = LocalizationManager.GT_Etc("shop_complete_popup",false);

		EvriViaUIManager.Inst.ShowPopup(info);

		EvriViaShop ui = EvriViaUIManager.Inst.GetUI<EvriViaShop>(EvriViaUIManager.Kind.Shop_Item);

		if (ui != null)
		{
			// Every tab of the item panel is refreshed, not only the one showing this cell.
			EvriViaShopItem itemShop = ui.panelItem.GetComponent<EvriViaShopItem>();

			if (itemShop != null)
			{
				this._RefreshTab (itemShop.tabBooster);
				this._RefreshTab (itemShop.tabStamina);
				this._RefreshTab (itemShop.tabDia);
				this._RefreshTab (itemShop.tabEtc);
				this._RefreshTab (itemShop.tabPackage);
				this._RefreshTab (itemShop.tabUnit);
			}

			ui.RefreshFriendShipPoint();
		}
	}

	private void _RefreshTab (EvriViaShopItemTab tab)
	{
		if (tab != null)
		{
			// Only the visible tab reloads its content, but every tab's grid is laid out again.
			if(tab.gameObject.activeSelf)
				tab.Refresh ();

			if (tab.grid != null)
				tab.grid.Reposition ();
		}
	}
	public void Refresh()
	{
		// _currentType must already be set by SetData, since both branches below call it.
		GdEvent eventData = DataManager.instance.FindEventData(_itemStoreData);
		UdEvent udEvent = DataManager.instance.FindUdEventData(_itemStoreData);

		// An event with id above 0 limits sales. With a limit of 3, the cell shows "2/3" after two
		// buys and is hidden once buyCount reaches 3.
		if (eventData.id > 0)
		{
			this.gameObject.SetActive(eventData.limitedSellCount > udEvent.buyCount);
			_currentType.Refresh (string.Format("{0}/{1}", udEvent.buyCount, eventData.limitedSellCount));
		}
		else
		{
			_currentType.Refresh ();
		}
	}

	private void _BuyItemResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.BuyItemResult result = res.GetData<NetworkManager.BuyItemResult>();

		if(result.Code.Equals("0") == true)
		{
			// Balances from the reply overwrite the local user info before any UI refresh, so the
			// top bar and the tab cells read the new values.
			DataManager.instance.UpdateUdItemInfo(result.UdItem);

			DataManager.instance.UdUserInfo.userGold = result.userGold;
			DataManager.instance.UdUserInfo.userDiaPay = result.userDiaPay;
			DataManager.instance.UdUserInfo.userDiaBonus = result.userDiaBonus;
			DataManager.instance.UdUserInfo.friendshipPoint = result.friendshipPoint;

			DataManager.instance.UpdateUdEvent(result.UdEvent);

			// Stamina is replaced only when the reply carries a positive staminaPoint, and only
			// then does the stamina sound play.
			if (result.UdStamina.staminaPoint > 0)
			{
				DataManager.instance.UdStaminaInfo = result.UdStamina;

				SoundManager.PlaySFX("Snd_SE_Get_Stamina", false, 0f, float.MaxValue, float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);
			}

			if (_itemStoreData.tabType == (int)EvriViaShopItem.ItemShopTab.BOOSTER)
			{	
				SoundManager.PlaySFX("Snd_SE_Get_Booster", false, 0f, float.MaxValue, float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck);
			}

			EvriViaCommonTopUI ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);

			// Falls back to the adventure top bar when the common one is not open.
			if (ui == null)
			{
				ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
			}

			if (ui != null)
			{
				ui.Refresh(true);
			}

			// Here the completion popup and tab refresh come before the mission check;
			// _BuyDiaResponse checks missions first.
			_PurchaseComplete();

			EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList);
		}
		else if(result.Code.Equals("1129") == true)
		{
			// Code 1129 reuses the stamina-full message that _PurchaseItem shows before sending.
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;

			info.message = LocalizationManager.GT_Etc("shop_stamina_full_buy_error",false);

			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else if(result.Code.Equals("1016") == true)
		{
			EvriViaUIPopup.Info info = EvriViaUIPopup.Info.OneButtonDefault;

			info.message = LocalizationManager.GT_Etc("error_code_1016",false);

			EvriViaUIManager.Inst.ShowPopup(info);
		}
		else
		{
			// Any other code goes to the shared API error handling.
			NetworkManager.APIError(result.Code, string.Empty);
		}
	}

	private void _BuyDiaResponse(NetworkManager.APIRequest req, NetworkManager.APIResponse res)
	{
		NetworkManager.BuyDiaResult result = res.GetData<NetworkManager.BuyDiaResult>();

		if(result.Code.Equals("0") == true)
		{
			// Only event records are updated here, and the disable overlay below is re-evaluated
			// against them.
			DataManager.instance.UpdateUdEvent(result.UdEvent);

			EvriViaCommonTopUI ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.Common_CommonTop);

			if (ui == null)
			{
				ui = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
			}

			if (ui != null)
			{
				ui.Refresh(true);
			}

			if (_storeDiaData.eventId != 0)
			{
				NGUITools.SetActive(this.disableSprite.cachedGameObject, !_CheckUdEvent(_storeDiaData));
			}

			EvriViaUIMissionCleared.CheckNewMission(result.MissionClearList);

			_PurchaseComplete();
		}
		else
		{
			NetworkManager.APIError(result.Code, string.Empty);
		}
	}

	private bool _CheckUdEvent(GdStoreDia data)
	{
		// Returns true while buying is still allowed. A missing event id, a missing user event
		// record, or a record with eventId 0 all count as allowed. A lastBuyDate that does not
		// parse as yyyyMMdd counts as not allowed.
		if (data.eventId != 0)
		{
			UdEvent eventUD = new UdEvent();

			if (DataManager.instance.UdEventInfo.TryGetValue(data.eventId, out eventUD))
			{
				if (eventUD.eventId != 0)
				{
					GdEvent eventGD = DataManager.instance.GdEventInfo[eventUD.eventId];
					DateTime nDate = EvriViaUserPointManager.dateTime;
					DateTime oDate = new DateTime();
					
					if (DateTime.TryParseExact(eventUD.lastBuyDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out oDate))
					{
						// Period 0 never resets; only the lifetime count against limitedSellCount
						// matters.
						if (eventGD.period == 0)
						{
							return (eventUD.buyCount < eventGD.limitedSellCount);
						}
						else if (eventGD.period == 7)
						{
							// A current year or month earlier than the last purchase blocks
							// buying. A later year or month falls through every branch to the
							// final true, so the limit counts as reset.
							if (nDate.Year < oDate.Year)
							{
								return false;
							}
							
							if (nDate.Year == oDate.Year)
							{
								if (nDate.Month < oDate.Month)
								{
									return false;
								}
								
								if (nDate.Month == oDate.Month)
								{
									// Weekdays are remapped so Monday is 0 and Sunday is 6, since
									// DayOfWeek gives Sunday as 0.
									int nToday = ((int)nDate.DayOfWeek == 0) ? 6 : ((int)nDate.DayOfWeek - 1);
									int oToday = ((int)oDate.DayOfWeek == 0) ? 6 : ((int)oDate.DayOfWeek - 1);
									
									if (nDate.Day < oDate.Day)
									{
										return false;
									}
									
									// The week counts as reset when seven or more days have passed
									// or the weekday index went down. Example: last buy on
									// Wednesday the 10th (index 2), now Monday the 13th (index 0).
									// Since 0 < 2 this returns true; on Friday the 12th (index 4),
									// the count is checked instead.
									if (nDate.Day >= (oDate.Day + 7) || nToday < oToday)
									{
										return true;
									}
									
									return (eventUD.buyCount < eventGD.limitedSellCount);
								}
							}
						}
						else if (eventGD.period == 30)
						{
							// Period 30 resets by calendar month: the same month checks the count,
							// and a later month or year reaches the final true.
							if (nDate.Year < oDate.Year)
							{
								return false;
							}
							
							if (nDate.Year == oDate.Year)
							{
								if (nDate.Month < oDate.Month)
								{
									return false;
								}
								
								if (nDate.Month == oDate.Month)
								{
									return (eventUD.buyCount < eventGD.limitedSellCount);
								}
							}
						}
						else
						{
							// Any other period is logged and blocks buying.
							Debug.Log(string.Format("invalid Event({0}) period : {1}", eventGD.id, eventGD.period));
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
		}

		return true;
	}
}
