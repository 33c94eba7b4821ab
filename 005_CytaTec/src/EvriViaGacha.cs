/*
 * Drives a shop gacha screen through a small state machine: a purchase popup showing cost and
 * balance, a skip button while the draw animation plays, and a result view. SetData fills the
 * popup from an equipment or unit store entry and works out the step-up flag; Draw and OnReDraw
 * then invoke caller-supplied callbacks. SetResultData stores the drawn items, starts the gacha
 * event animation with clamped grades, wires model creation into the awakening sequence and
 * preloads each model in turn before enabling Skip. SetState switches panels and, on first
 * entering Result, passes the results and the next-draw cost to gachaResult.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;

public class EvriViaGacha : EvriViaUI
{
	/// <summary>
	/// None hides all three panels; Purchase, Skip and Result each show their own panel in
	/// SetState, and Start shows none of them.
	/// </summary>
	public enum State
	{
		None,
		Start,
		Purchase,
		Skip,
		Result
	}

	public GameObject popUp;
	public GameObject skip;
	public GameObject result;
	public EvriViaGachaResult gachaResult;

	public UILabel labelCost;
	public UILabel labelNotice;
	public UILabel labelMyDia;	// 현재 보유 다이아
	public UISprite spriteDia;
	public UI2DSprite sprite2DDia;
	
	EvriViaGachaEvent _gachaEvent;
	public EvriViaGachaEvent gachaEvent { get { return _gachaEvent; } set { _gachaEvent = value; } }

	/// <summary>
	/// Last state given to SetState, which compares against it so the Result and Skip setup runs
	/// only on the transition into those states; Back also reads it.
	/// </summary>
	public State _state = State.None;
	
	EvriViaShop _shop;
	/// <summary>
	/// After SetResultData only one of _equips and _udUnits is set and the other is null, so
	/// SetState and _Preload take the matching branch.
	/// </summary>
	UdEquip[] _equips;
	UdUnit[] _udUnits;
	int _cost;
	StoreCost _costData;
	System.Action _onReDraw;
	System.Action _onDraw;
	public System.Action _onGachaResult;
	/// <summary>
	/// Set by the SetData overloads; Draw and OnReDraw check inventory capacity only when this is
	/// true.
	/// </summary>
	bool _isEquipGacha;
	int _itemCount;
	bool _isStepUp;
	bool _preloading;
	public int itemCount { get { return _itemCount; } }

	public UISprite blackScreen;

	/// <summary>
	/// The fade runs from transparent white to opaque white, then to transparent black.
	/// </summary>
	private Color _startColor = new Color(1f,1f,1f, 0f);
	private Color _endColor = new Color(0f, 0f, 0f, 0f);
	public float changeDuration = 1.5f;

	public GameObject infoPanel;
	public UILabel labelName;
	public Animation[] starGrade;

	public GameObject panelTutorial;
	public GameObject panelDefault;

	// Tween
	GoTween _blackScreenTween = null;

	/// <summary>
	/// Looks up the shop only once and borrows its gacha event if none was assigned, then resets to
	/// None with the black screen hidden.
	/// </summary>
	public override void Show()
	{
		base.Show();

		// Gacha Event
		if (_shop == null)
			_shop = EvriViaUIManager.Inst.GetUI<EvriViaShop>(EvriViaUIManager.Kind.Shop);
		if (_gachaEvent == null && _shop != null)
			_gachaEvent = _shop.gachaEvent;

		SetState(State.None);
		blackScreen.cachedTransform.parent.gameObject.SetActive(true);
		HideBlackScreen();
	}

	public void ShowBlackScreen()
	{
		blackScreen.gameObject.SetActive(true);
		blackScreen.color = _startColor;

		// Cancelling the previous tween keeps two fade sequences from driving the same colour at
		// once.
		if (_blackScreenTween != null)
			Go.removeTween(_blackScreenTween);

		// Two stages of half the duration each (0.75 s at the default 1.5): fade to opaque white
		// with CircOut, then to transparent black with CircIn, then deactivate. The field is
		// reassigned to the second tween, so HideBlackScreen cancels whichever stage is running.
		_blackScreenTween = Go.to(blackScreen, changeDuration / 2, new GoTweenConfig()
			.colorProp("color", Color.white)
			.onComplete(abs =>
			{
				_blackScreenTween = Go.to(blackScreen, changeDuration / 2, new GoTweenConfig()
					.colorProp("color", _endColor)
					.onComplete(end =>
					{
						HideBlackScreen();
					})
					.setEaseType(GoEaseType.CircIn)
					);
			})
			.setEaseType(GoEaseType.CircOut)
			);
	}

	public void HideBlackScreen()
	{
		Go.removeTween(_blackScreenTween);
		blackScreen.gameObject.SetActive(false);
	}

	public override void Hide()
	{
		base.Hide();

		if (_shop != null)
			_shop.ShowEffect = false;

		_gachaEvent.ShowAnotherUI(true);
		SoundManager.PlayConnection("Shop");
	}

	public override void Back ()
	{
		// Back closes the screen only from Purchase, or from Result once gachaResult's buttons are
		// visible; during the animation states it does nothing.
		if(_state.Equals( State.Purchase ) || (_state.Equals( State.Result) && gachaResult.buttons.activeSelf))
		{
			base.Back ();
			SoundManager.PlaySFX( "Click" );
			Hide ();
		}
	}

	public void SetState(State state)
	{
		// The shop effect is switched off on every state change; the SetData overloads turn it
		// back on after calling SetState.
		if (_shop != null)
			_shop.ShowEffect = false;

		if (popUp != null) {
			popUp.SetActive(state == State.Purchase);

			// Tutorial mode chooses which popup panel is shown, and only when popUp exists.
			var bIsTutorial = Global.gameMode.Equals(GameMode.Tutorial);

			if (panelDefault != null)
				panelDefault.SetActive(!bIsTutorial);

			if (panelTutorial != null)
				panelTutorial.SetActive(bIsTutorial);
		}
		if (skip != null)
			skip.SetActive(state == State.Skip);
		if (result != null)
			result.SetActive(state == State.Result);

		// This runs only on the transition into Result, so a repeated SetState(Result) does not
		// refill gachaResult.
		if (_state != State.Result && state == State.Result)
		{
			if(_udUnits != null && _udUnits.Length > 0)
			{
				UdEvent evt = DataManager.instance.GetUnitStepUpEventData();
				// The draw's own cost is passed on when step-up is off or buyCount exceeds 3.
				// Otherwise the cost shown comes from the event's store entry, advanced one step
				// when nextId is positive.
				if(_isStepUp == false || evt.buyCount > 3)
				{
					gachaResult.SetData(_udUnits, _cost, _costData);
				}
				else
				{
					GdUnitStore store = DataManager.instance.GdUnitStoreInfo[evt.storeId];
					if(store.nextId > 0)
						store = DataManager.instance.GdUnitStoreInfo[store.nextId];
					StoreCost stepCost = store.storeCost;
					gachaResult.SetData(_udUnits, stepCost.cost, stepCost);
				}
			}

			// Only one of the two blocks finds data, because SetResultData nulls the other array.
			if(_equips != null && _equips.Length > 0)
			{
				UdEvent evt = DataManager.instance.GetEquipStepUpEventData();
				if(_isStepUp == false || evt.buyCount > 3)
				{
					gachaResult.SetData(_equips, _cost, _costData);
				}
				else
				{
					GdEquipStore store = DataManager.instance.GdEquipStoreInfo[evt.storeId];
					if(store.nextId > 0)
						store = DataManager.instance.GdEquipStoreInfo[store.nextId];
					StoreCost stepCost = store.storeCost;
					gachaResult.SetData(_equips, stepCost.cost, stepCost);
				}
			}
		}

		// Entering Skip hides the item info panel left from a previous reveal.
		if (_state != State.Skip && state == State.Skip)
		{
			HideInfo();
		}
		_state = state;
	}

	public void SetData(GdEquipStore storeData, System.Action draw)
	{
		_onDraw = draw;
		UdEvent evt = DataManager.instance.GetEquipStepUpEventData();
		// Step-up needs sale type 1 or 6, more than one weapon, a nonzero event id and buyCount
		// below 3. For example, type 6 with 10 weapons and buyCount 2 gives true; buyCount 3 gives
		// false.
		_isStepUp = (storeData.saleType == 1 || storeData.saleType == 6) &&	storeData.weaponCount > 1 &&
					evt.eventId != 0 && evt.buyCount < 3;
		SetState(State.Purchase);
		_isEquipGacha = true;
		// Total items the draw yields, e.g. 10 weapons + 1 bonus = 11, used by the inventory check
		// in Draw and OnReDraw.
		_itemCount = storeData.weaponCount + storeData.bonusCount;
		_costData = storeData.storeCost;
		_cost = storeData.storeCost.cost;
			
		if(spriteDia != null)
			spriteDia.spriteName = storeData.storeCost.spriteName;

		if(sprite2DDia != null)
		{
			// Item costs show their icon from the item atlas; other cost types hide the 2D sprite.
			if(storeData.storeCost.costType == StoreCostType.Item)
			{
				sprite2DDia.gameObject.SetActive(true);
				sprite2DDia.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(storeData.storeCost.spriteName);
			}
			else
			{
				sprite2DDia.gameObject.SetActive(false);
			}
		}

		if(labelMyDia != null)
		{
			// Shows the balance of the currency the cost is paid in. Item has no case here, so
			// item costs leave the label empty, unlike RefreshData.
			switch(storeData.storeCost.costType)
			{
			case StoreCostType.Gold:
				labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_gold"), DataManager.instance.UdUserInfo.userGold);
				break;
			case StoreCostType.ChargedDiamond:
				labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_dia"), DataManager.instance.UdUserInfo.userDiaPay);
				break;
			case StoreCostType.Diamond:
				labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_dia"), DataManager.instance.UdUserInfo.userDia);
				break;
			case StoreCostType.FriendShipPoint:
				labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_frpoint"), DataManager.instance.UdUserInfo.friendshipPoint);
				break;
			default:
				labelMyDia.text = string.Empty;
				break;
			}
		}

		// For a cost of 300 this reads "x300".
		labelCost.text = "x" + _cost.ToString();

		if(storeData.weaponCount == 1)
			labelNotice.text = string.Format(LocalizationManager.GT_Etc("shop_gacha_notice_single"), LocalizationManager.GT_Etc("item_weapon"));
		else
			labelNotice.text = string.Format(LocalizationManager.GT_Etc("shop_gacha_notice_multiple"), LocalizationManager.GT_Etc("item_weapon"), storeData.weaponCount + storeData.bonusCount);

		
		// The effect is enabled and the event shown only when a gacha event exists.
		if (_gachaEvent != null)
		{
			if (_shop != null)
				_shop.ShowEffect = true;

			_gachaEvent.Show();
		}
	}

	/// <summary>
	/// Refreshes cost, balance and notice texts from a unit store entry without changing state,
	/// callbacks or the step-up flag; SetData(UnitStoreList) fills the popup through it.
	/// </summary>
	public void RefreshData(UnitStoreList storeData)
	{
		_itemCount = storeData.unitCount + storeData.bonusCount;
		_costData = storeData.storeCost;
		_cost = storeData.storeCost.cost;

		if(spriteDia != null)
			spriteDia.spriteName = storeData.storeCost.spriteName;

		if(sprite2DDia != null)
		{
			if(storeData.storeCost.costType == StoreCostType.Item)
			{
				sprite2DDia.gameObject.SetActive(true);
				sprite2DDia.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(storeData.storeCost.spriteName);
			}
			else
			{
				sprite2DDia.gameObject.SetActive(false);
			}
		}

		if(labelMyDia != null)
		{
			switch(storeData.storeCost.costType)
			{
			case StoreCostType.Gold:
				labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_gold"), DataManager.instance.UdUserInfo.userGold);
				break;
			case StoreCostType.ChargedDiamond:
				labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_dia"), DataManager.instance.UdUserInfo.userDiaPay);
				break;
			case StoreCostType.Diamond:
				labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_dia"), DataManager.instance.UdUserInfo.userDia);
				break;
			case StoreCostType.FriendShipPoint:
				labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_frpoint"), DataManager.instance.UdUserInfo.friendshipPoint);
				break;
			case StoreCostType.Item:
				// With a positive cost item id the label shows the item name and count. It is
				// written only when the item record's id is positive, otherwise the previous text
				// stays.
				if(storeData.storeCost.costType == StoreCostType.Item && storeData.storeCost.costItemId > 0)
				{
					GdItem itemData = DataManager.instance.GdItemInfo[storeData.storeCost.costItemId];
					if(itemData.id > 0)
						labelMyDia.text = string.Format(LocalizationManager.GT_Etc("shop_my_item_count"), itemData.name, EvriViaShop.GetMyMoney(storeData.storeCost));
				}
				else
				{
					labelMyDia.text = string.Empty;
				}
				break;
			default:
				labelMyDia.text = string.Empty;
				break;
			}
		}

		labelCost.text = "x" + _cost.ToString();

		// Sale type 7 or above uses the special-tab wording even for multi-unit entries.
		if(storeData.saleType >= 7)
			labelNotice.text = string.Format(LocalizationManager.GT_Etc("shop_gacha_notice_single"), LocalizationManager.GT_Etc("shop_tab_special"));
		else if(storeData.unitCount == 1)
			labelNotice.text = string.Format(LocalizationManager.GT_Etc("shop_gacha_notice_single"), LocalizationManager.GT_Etc("unit"));
		else
			labelNotice.text = string.Format(LocalizationManager.GT_Etc("shop_gacha_notice_multiple"), LocalizationManager.GT_Etc("unit"), storeData.unitCount + storeData.bonusCount);
	}

	public void SetData(UnitStoreList storeData, System.Action draw)
	{
		// The event's Purchase is called before any state or callback is set.
		gachaEvent.Purchase ();

		_onDraw = draw;
		UdEvent evt = DataManager.instance.GetUnitStepUpEventData();
		_isStepUp = (storeData.saleType == 1 || storeData.saleType == 6) &&	storeData.unitCount > 1 &&
			evt.eventId != 0 && evt.buyCount < 3;
		SetState(State.Purchase);
		_isEquipGacha = false;

		RefreshData(storeData);
		
		if (_gachaEvent != null)
		{
			if (_shop != null)
				_shop.ShowEffect = true;

			_gachaEvent.Show();
		}
	}

	public void SetResultData(UdEquip[] equips, System.Action reDraw)
	{
		// Clearing _udUnits makes SetState and _Preload follow the equipment path.
		_onReDraw = reDraw;
		_udUnits = null;
		_equips = equips;

		if (_gachaEvent != null)
		{
			// The event gets one clamped grade per item, and its callback switches the shop effect
			// off.
			_gachaEvent.Run(_GetGachaEventList(equips), () =>
			{
				if (_shop != null)
					_shop.ShowEffect = false;
			});
		}

		// 장비 캐릭터 정보 출력
		AwakeningScript awakening = _gachaEvent.awakening;
		Transform parent = _gachaEvent.awakening.objCharacter;
		// The layer is read before models are created, so each new model is moved onto the
		// parent's layer when shown.
		int layer = parent.gameObject.layer;
		// The awakening sequence passes an index into _equips; the model is built under
		// objCharacter, and only then is onCharacterShow set to reveal it with its grade and name.
		awakening.onCharacterCreate = delegate(int index)
		{
			HideInfo();
			UdEquip udEquip = _equips[index];
			CreateEquipment(_equips[index].equipId, parent, (equip) =>
			{
				awakening.onCharacterShow = delegate()
				{
					if(equip != null)
					{
						NGUITools.SetChildLayer(parent,layer);  // 레이어 바꾸기
						equip.SetActive(true);
						ShowInfo(udEquip.grade, udEquip.GetName());
					}
				};
			});
		};

		// Skip stays unavailable until _Preload has loaded every model from index 0.
		SetState(State.None);
		_Preload(0);
	}

	public void ShowInfo(int grade, string name)
	{
		foreach(Animation star in starGrade)
			star.gameObject.SetActive(false);

		infoPanel.SetActive(true);
		// Grade is one-based: grade 3 plays starGrade[2], so it must lie between 1 and the array
		// length.
		Animation currentStar = starGrade[grade - 1];
		currentStar.gameObject.SetActive(true);
		currentStar.Play();
		labelName.text = name;
	}

	public void HideInfo()
	{
		infoPanel.SetActive(false);
	}
	
	public void SetResultData(UdUnit[] udUnits, System.Action reDraw)
	{
		_onReDraw = reDraw;
		_equips = null;
		_udUnits = udUnits;

		if (_gachaEvent != null)
		{
			_gachaEvent.Run(_GetGachaEventList(udUnits), () =>
			{
				if (_shop != null)
					_shop.ShowEffect = false;
			});
			
			// 유구출하 캐릭터 정보 출력
			AwakeningScript awakening = _gachaEvent.awakening;
			Transform parent = _gachaEvent.awakening.objCharacter;
			int layer = parent.gameObject.layer;
			awakening.onCharacterCreate = delegate(int index)
			{
				HideInfo();
				UdUnit udUnit = _udUnits[index];
				CreateCharacter(udUnit.unitId, parent, (unit) =>
				{
					awakening.onCharacterShow = delegate()
					{
						if (unit != null)
						{
							NGUITools.SetChildLayer(parent,layer);  // 레이어 바꾸기
							unit.SetActive(true);

							var unitAnim = unit.GetComponent<Animation>();
							if (unitAnim != null)
							{
								// The attack plays once, then idle is queued and loops.
								unitAnim.Play( "attack_01" );
								unitAnim.PlayQueued( "idle_01" ).wrapMode = WrapMode.Loop;
								// Falls back to the attack voice when PlayVoice returns null for
								// the gacha voice.
								if (GlobalFunc.PlayVoice( udUnit.unitId, "Gacha_00", 0.8f, null ) == null )			// 가챠 보이스다가 없으면 어택 보이스로 대치
									GlobalFunc.PlayVoice( udUnit.unitId, "Battle_Attack_02", 0.8f, null );
							}
							
							ShowInfo(udUnit.unitGrade, udUnit.GetUnitName());
						}
					};
				});
			};

			SetState(State.None);
			_Preload(0);
		}
	}

	/// <summary>
	/// Loads one model at a time; each async callback requests the next index. Once the index
	/// passes the end of the set array, the state moves to Skip. For three units it loads 0, 1 and
	/// 2, then index 3 enables Skip; an empty array enables it at once.
	/// </summary>
	void _Preload(int index)
	{
		if (_udUnits != null && _udUnits.Length > index)
		{
			_preloading = true;
			EvriViaResourceManager.LoadCharacterAsync(_udUnits[index].GetObjName(), (go) =>
			{
				_Preload(index + 1);
			});
		}
		else if (_equips != null && _equips.Length > index)
		{
			EvriViaResourceManager.LoadAsync<GameObject>(_equips[index].GetObjName(), (go) =>
			{
				_Preload(index + 1);
			});
		}
		else
		{
			SetState(State.Skip);
			_preloading = false;
		}
	}

	#region 가차 Event

	List<int> _GetGachaEventList(UdEquip[] equips)
	{
		List<int> values = new List<int>();
		for (int i = 0; i < equips.Length; ++i)
		{
			// Equipment grades are clamped to 1–6, so 7 becomes 6 and 0 becomes 1.
			values.Add(Mathf.Clamp(equips[i].grade, 1, 6));
		}
		return values;
	}

	List<int> _GetGachaEventList(UdUnit[] udUnits)
	{
		List<int> values = new List<int>();
		for (int i = 0; i < udUnits.Length; ++i)
		{
			// Unit grades come from the unit table rather than the drawn record and are clamped to
			// 1–3.
			GdUnit info = DataManager.instance.GdUnitInfo[udUnits[i].unitId];
			values.Add(Mathf.Clamp(info.unitGrade, 1, 3));
		}
		return values;
	}

	#endregion

	#region Button Events

	public void OnReDraw()
	{
		SoundManager.PlaySFX( "Click" );

		// 현재 인벤토리 개수  + 가챠로 받은 템 개수가 최대 수치보다 넘어갈 경우 창띄우기
		if(_isEquipGacha && GlobalFunc.GetInstance().GetEquipCount() + _itemCount > UdTownStructure.GetInvenCount())
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("shop_gacha_inventory_full"), null, (res) =>
			{
					_OnReDraw();
			});
		}
		else
		{
			_OnReDraw();
		}
	}

	void _OnReDraw()
	{
		if (_onReDraw != null) _onReDraw();
	}

	public void Draw()
	{
		SoundManager.PlaySFX( "Click" );

		// 현재 인벤토리 개수  + 가챠로 받은 템 개수가 최대 수치보다 넘어갈 경우 창띄우기
		if(_isEquipGacha && GlobalFunc.GetInstance().GetEquipCount() + _itemCount > UdTownStructure.GetInvenCount())
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("shop_gacha_inventory_full"), null, (res) =>
			{
				_OnDraw();
			});
		}
		else
		{
			_OnDraw();
		}
	}

	void _OnDraw()
	{
		// Music stops before the purchase callback runs.
		SoundManager.StopMusic();
		if (_onDraw != null) _onDraw();
	}

	public void OnSkip()
	{
		SoundManager.PlaySFX( "Click" );

		// Skip works only after preloading finishes. Setting None first makes repeated clicks do
		// nothing.
		if (_state == State.Skip)
		{
			SetState(State.None);
			_gachaEvent.SkipEvent();
		}
	}

	#endregion

	public static void CreateCharacter(int id, Transform parent, System.Action<GameObject> handler)
	{
		GdUnit info = DataManager.instance.GdUnitInfo[id];
		// The handler is called only when the unit record has a positive id; the model is placed
		// at the parent's origin at unit scale and left inactive for the caller to reveal.
		if (info.id > 0)
		{
			EvriViaObjectMaker.MakeHeroAsync(info, (unit) =>
			{
				unit.transform.parent = parent;
				unit.transform.localPosition = Vector3.zero;
				unit.transform.localScale = Vector3.one;
				unit.transform.localEulerAngles = Vector3.zero;
				unit.SetActive(false);

				if (handler != null)
					handler(unit);
			});
		}
	}

	public static void CreateEquipment(int id, Transform parent, System.Action<GameObject> handler)
	{
		GdEquip info = DataManager.instance.GdEquipInfo[id];
		if (info.id > 0)
		{
			EvriViaObjectMaker.MakeEquipmentAsync(info, (equip) =>
			{
				// When construction yields null, an error is logged and the handler is never
				// called.
				if (equip == null)
				{
					Debug.LogError("Obj Error!");
					return;
				}

				equip.transform.parent = parent;
				// Equipment sits 0.5 above the origin at 1.5× scale, tilted (-55, 75, 0), and
				// stays inactive until onCharacterShow.
				equip.transform.localPosition = new Vector3(0, 0.5f, 0);
				equip.transform.localScale = Vector3.one * 1.5f;
				equip.transform.localEulerAngles = new Vector3(-55, 75, 0);
				equip.SetActive(false);

				if (handler != null)
					handler(equip);
			});
		}
	}
}
