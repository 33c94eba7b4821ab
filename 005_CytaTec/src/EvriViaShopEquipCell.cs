/*
 * Displays one equipment store offer, and SetData may be called several times for the same cell.
 * The first call builds the list of previewable equipment, and the first two calls fill the two
 * purchase buttons. While the cell is visible, Update cycles the preview through that list every
 * five seconds, and OnBecameVisible writes the shared tab title. A step-up stamp panel shows
 * progress only for Normal sales that have step-up store data.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaShopEquipCell : MonoBehaviour
{
	public EvriViaEquipSlot equipSlot;
	public UILabel title;
	public EvriViaShopEquipStat equipStat;
	public EvriViaShopClassIcon classIcon;
	public EvriViaShopPurchaseButton purchaseButton00;
	public EvriViaShopPurchaseButton purchaseButton01; 
	public UIButton nextButton;
	public UIButton helpButton;
	public UIScrollView scrollView;
	public GameObject objStepUp;
	
	private GameObject _equipModel;
	private int _buttonCount = 0;
	private int _currentTab = 1;
	private int	_index;
	public EvriViaShop.SaleType	saleType;
	private bool _init;

	private float _time = EQUIPMENT_CHANGE_TIME;
	private const float EQUIPMENT_CHANGE_TIME = 5.0f;

	private bool _showModel = true;
	
	void Awake()
	{
		_showModel = true;
		
		if (purchaseButton00 != null)
		{
			purchaseButton00.gameObject.SetActive(false);
			purchaseButton00.cell = this.gameObject;
		}
		
		if (purchaseButton01 != null)
		{
			purchaseButton01.gameObject.SetActive(false);
			purchaseButton01.cell = this.gameObject;
		}

		// A step of -1 is outside 0..2, so the step-up panel starts hidden.
		SetStepUp(-1);
	}
	
	public void SetData(GdEquipStore data)
	{
		_index = 0;

		int groupId = data.equipGroupId;
		
		// Counts calls since the cell was created; a third or later call only updates saleType,
		// the sale-period check and the step-up panel.
		_buttonCount++;
		
		if (_buttonCount == 1)
		{
			if (purchaseButton00 != null)
			{
				purchaseButton00.SetData(data);
			}

			_equipList = new List<int>();
			_equipList.Clear();

			// Keeps the group entries with showType 1. Their ids are keys into
			// GdStoreEquipDataInfo, whose equipId then indexes GdEquipInfo.
			foreach (var item in DataManager.instance.GdEquipGroupInfo.list)
			{
				if (item.groupId == data.equipGroupId)
				{
					if (item.showType == 1)
					{
						_equipList.Add(item.id);
					}
				}
			}

			_goList = new Dictionary<int, GameObject>();
			_goList.Clear();

			// Each _SetEquipment call overwrites the slot, so the final _ChangeEquipment(0) puts
			// the first entry back on display.
			for(int i = 0; i < _equipList.Count; i++)
			{
				GdStoreEquipData storeData = DataManager.instance.GdStoreEquipDataInfo[_equipList[i]];
				GdEquip gdEquipData = DataManager.instance.GdEquipInfo[storeData.equipId];
				_SetEquipment(gdEquipData, i);
			}

			_ChangeEquipment(0);
			_init = true;
		}
		else if (_buttonCount == 2) 
		{
			if (purchaseButton01 != null)
			{
				purchaseButton01.SetData(data);
			}
		}
		
		// Each call overwrites this, so the cell ends up with the sale type of the last entry
		// passed in.
		saleType = (EvriViaShop.SaleType)data.saleType;

		// SalePeriod
		var nowDateTime = System.DateTime.Now;
		// The check uses local time, and it can only deactivate the cell, never reactivate it.
		if(data.startTime > nowDateTime || data.endTime < nowDateTime)
		{
			gameObject.SetActive(false);
		}

		RefreshStepUp();
	}
	
	private void _SetEquipment(GdEquip gdEquip, int idx = 0)
	{
		if (equipSlot != null)
		{
			equipSlot.Set(gdEquip);
		}
		
		if (idx == 0)
		{
			_ChangeEquipment(0);
		}
	}
	
	private void _ChangeEquipment(int idx = 0)
	{
		if(_equipList == null || _equipList.Count == 0)
		{
			return;
		}

		GdStoreEquipData itemStore = DataManager.instance.GdStoreEquipDataInfo[_equipList[idx]];
		GdEquip gdEquip = DataManager.instance.GdEquipInfo[itemStore.equipId];
		
		if (equipSlot != null)
		{
			equipSlot.Set(DataManager.instance.GdEquipInfo[itemStore.equipId]);
		}
		
		equipStat.SetData(itemStore);
		classIcon.Set(gdEquip.equipType);
	}

	void Update ()
	{
		if (_equipList == null || _equipList.Count == 0)
		{
			return;
		}

		if(_init)
		{
			// Needs a Renderer on this GameObject; the countdown pauses while it is off-screen.
			if (this.GetComponent<Renderer>().isVisible == true)
			{
				_time -= Time.deltaTime;
				if (_time < 0 && _equipList.Count > 0)
				{
					_time = EQUIPMENT_CHANGE_TIME;
					// With three entries the index goes 0, 1, 2, 0, advancing one step every five
					// seconds.
					_index = (_index + 1) % _equipList.Count;
					_ChangeEquipment(_index);
				}
			}
		}
	}

	void OnBecameVisible()
	{
		if (title != null)
		{
			title.text = string.Empty;
			
			if (saleType == EvriViaShop.SaleType.Event)
			{
				title.text = LocalizationManager.GT_Etc("shop_tab_event");
			}
			else if (saleType == EvriViaShop.SaleType.Normal)
			{
				title.text = LocalizationManager.GT_Etc("unit_equip");
			}
			else if (saleType == EvriViaShop.SaleType.Friend)
			{
				title.text = LocalizationManager.GT_Etc("shop_tab_friend");
			}
			else if (saleType == EvriViaShop.SaleType.ItemCost)
			{
				title.text = LocalizationManager.GT_Etc("shop_tab_special");
			}
			
			// The gacha text is appended for every sale type, so types not listed above show only
			// that text.
			title.text += LocalizationManager.GT_Etc("gacha");
		}
	}

	public void RefreshStepUp()
	{
		SetStepUp( DataManager.instance.GetEquipStepUpEventData().buyCount );
	}

	public void SetStepUp(int step)
	{
		if(objStepUp != null)
		{
			var stepUpData = DataManager.instance.GetEquipStepUpStoreData();

			// The panel is shown only when step is 0, 1 or 2, the cell is a Normal sale and
			// step-up store data exists.
			if(step > 2 || step < 0 || saleType.Equals(EvriViaShop.SaleType.Normal) == false || stepUpData.id <= 0 )
			{  
				objStepUp.SetActive(false);
			}
			else
			{
				objStepUp.SetActive(true);

				if(_stamps == null)
				{
					_stamps = new List<GameObject>();
					var backTrans = objStepUp.transform.FindChild("Sprite_IconBack");
					if(backTrans != null)
					{
						for(int i = 0; i < 3; i++)
						{
							var trans = backTrans.FindChild(string.Format("Sprite_Icon{0}",i+1));
							if(trans != null)
							{
								_stamps.Add(trans.gameObject);
							}
						}	
					}
				}

				if (_stamps != null && _stamps.Count >= 3)
				{
					for (int i = 0; i < 3; i++)
					{
						// Stamp i is lit when i < step: step 2 lights the first two stamps and
						// hides the third.
						_stamps[i].SetActive(i < step);
					}
				}

				if(_labelStepUp == null)
				{
					var labelText = objStepUp.transform.FindChild("Label_Text");
					if(labelText != null )
						_labelStepUp = labelText.gameObject.GetComponent<UILabel>();
				}

				if(_labelStepUp != null )
				{
					var message = LocalizationManager.GT_Etc("shop_gacha_equip_stepup_notice");
					// For step 2 the message receives 1 as {0} and 5 as {1}.
					_labelStepUp.text = string.Format(message, 3-step, 5);
				}
			}
		}
	}
	
	private List<int> _equipList;
	private Dictionary<int, GameObject> _goList;
	private UILabel _labelStepUp;
	private List<GameObject> _stamps;
}
