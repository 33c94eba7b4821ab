/*
 * Fills the stat panel of an equipment preview. Awake wraps the attack, speed and generic stat
 * rows in StatGroup values built from their Label_Status and Label_Value children.
 * SetData(UdEquip) fills these rows from an owned item, adding per-attribute stat rows and up to
 * two special skills. SetData(GdStoreEquipData) shows a store item's main value, its attack speed
 * and the counts of its normal and special attributes.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaShopEquipStat : MonoBehaviour
{
	/// <summary>
	/// A row handle that pairs a GameObject with its name and value labels; Set also activates the
	/// row.
	/// </summary>
	public struct StatGroup
	{
		public GameObject gameObject;
		public UILabel name;
		public UILabel value;

		public StatGroup(GameObject gameObject, UILabel name, UILabel value)
		{
			this.gameObject = gameObject;
			this.name = name;
			this.value = value;
		}

		public void Set(string name, string value)
		{
			this.gameObject.SetActive(true);
			this.name.text = name;
			this.value.text = value;
		}

		public void Show(bool show)
		{
			this.gameObject.SetActive(show);
		}
	}

	public GameObject attackPower;
	public GameObject attackSpeed;
	public UILabel normalProps;
	public UILabel specialProps;

	public List<GameObject> stats = new List<GameObject>();
	private List<StatGroup> _statGroups = new List<StatGroup>();
	/// <summary>
	/// Stays at default(StatGroup) when the matching object is unassigned, and SetData compares
	/// against that default to skip the row.
	/// </summary>
	private StatGroup _equipValue;
	private StatGroup _equipSpeed;
	
	public GameObject[] _equipSkill;
	
	void Awake()
	{
		if (attackPower != null)
		{
			UILabel name = attackPower.transform.FindChild("Label_Status").GetComponent<UILabel>();
			UILabel value = attackPower.transform.FindChild("Label_Value").GetComponent<UILabel>();
			_equipValue = new StatGroup(attackPower, name, value);
		}
		
		if (attackSpeed != null)
		{
			UILabel name = attackSpeed.transform.FindChild("Label_Status").GetComponent<UILabel>();
			UILabel value = attackSpeed.transform.FindChild("Label_Value").GetComponent<UILabel>();
			_equipSpeed = new StatGroup(attackSpeed, name, value);
		}
		
		foreach (var item in stats)
		{
			UILabel name = item.transform.FindChild("Label_Status").GetComponent<UILabel>();
			UILabel value = item.transform.FindChild("Label_Value").GetComponent<UILabel>();
			_statGroups.Add(new StatGroup(item, name, value));
		}
	}

	public void SetData(UdEquip udEquip)
	{
		GdEquip gdEquip = DataManager.instance.GdEquipInfo[udEquip.equipId];

		// Integer division keeps the hundreds. For example, equipType 105 gives 1 and shows the
		// attack speed row, while 205 gives 2 and hides it.
		int equipType = gdEquip.equipType / 100;
		string name = string.Empty;

		// valueType 1 to 4 picks the stat name key, and any other value also uses "st_atk".
		switch (udEquip.valueType)
		{
			case 1:
			default : 
				name = "st_atk";
				break;
				
			case 2:
				name = "st_magic";
				break;
				
			case 3:
				name = "st_armor";
				break;
				
			case 4:
				name = "st_resist";
				break;
		}
		
		if (Equals(_equipValue, default(StatGroup)) == false)
		{
			_equipValue.Set(LocalizationManager.GT_Etc(name), udEquip.itemValue.ToString());
		}
		
		if (Equals(_equipSpeed, default(StatGroup)) == false)
		{
			_equipSpeed.Set(LocalizationManager.GT_Etc("st_atk_speed"), string.Format("{0:F2}", gdEquip.attackSpeed));
			_equipSpeed.Show(equipType == 1);
		}
		
		InitEquipStatus(gdEquip, udEquip);
	}
	
	void InitEquipStatus(GdEquip gdEquip, UdEquip udEquip)
	{
		CytaTec.StatBuffer stats = new CytaTec.StatBuffer();
		// 공용/전용 장비의 노말속성, 스페셜속성까지 추가
		udEquip.AppendAttributeStats(stats);

		List<DataManager.StatInfo> result = new List<DataManager.StatInfo>();
		DataManager.instance.GetStatus(stats, ref result);
		
		// Rows are filled in result order. Rows beyond the result count are hidden, and results
		// beyond the row count are not shown.
		for (int i = 0; i < _statGroups.Count; i++)
		{
			if (i < result.Count)
			{
				string value = string.Format("{0}", result[i].value);
				// Values under 1 become percentages with two decimals, so 0.153 shows as "15.30%";
				// zero and negative values also take this path.
				if(result[i].value < 1) //%용
				{
					value = string.Format("{0:f2}%",result[i].value*100);
				}
				_statGroups[i].Set(result[i].name, value);
			}
			else
			{
				_statGroups[i].Show(false);
			}
		}
		

		int[] idx = {udEquip.special01Id, udEquip.special02Id};

		UILabel labelName = null;
		UISprite iconSprite = null;
		for(int i = 0 ; i < idx.Length ; ++i) 
		{
			// Needs at least two entries in _equipSkill. A slot is shown whenever its id is
			// positive, even when a lookup below fails or skillTriggerData is null. In those cases
			// the slot keeps its previous name and icon.
			_equipSkill[i].transform.gameObject.SetActive(idx[i] > 0);
			if(idx[i] > 0)
			{
				EvriViaSkill skill = null;
				GdEquipSpecialAttrList gs = DataManager.instance.GdEquipSpecialAttrListInfo[idx[i]];
				
				if(Global.skillTriggerData != null)
				{
					if(!Global.skillTriggerData.TryGetValue(gs.skillId, out skill))
					{//key 실패
						UnityEngine.Debug.LogError("table idx Error! " + idx[i]);
					}
					else
					{
						labelName = _equipSkill[i].transform.FindChild("Label_SkillName").GetComponent<UILabel>();
						labelName.text = skill == null ? string.Empty : string.Format("{0}", skill.GetName());
						iconSprite = _equipSkill[i].GetComponent<UISprite>();
						iconSprite.spriteName = skill.GetAttributeIconName();
						var handler = _equipSkill[i].GetComponent<EvriViaUISkillExplainPopUpHandler>();
						if( handler != null )
							handler.Set( gs.skillId, 1 );
					}
				}
			}
		}
	}
	
	public void SetData(GdStoreEquipData storeEquip)
	{
		GdEquip gdEquip = DataManager.instance.GdEquipInfo[storeEquip.equipId];
		
		int equipType = gdEquip.equipType / 100;
		string name = string.Empty;

		switch (storeEquip.valueType)
		{
		case "1":
		default : 
			name = "st_atk";
			break;
			
		case "2":
			name = "st_magic";
			break;
			
		case "3":
			name = "st_armor";
			break;
			
		case "4":
			name = "st_resist";
			break;
		}
		
		if (Equals(_equipValue, default(StatGroup)) == false)
		{
			_equipValue.Set(LocalizationManager.GT_Etc(name), storeEquip.itemValue.ToString());
		}
		
		if (Equals(_equipSpeed, default(StatGroup)) == false)
		{
			_equipSpeed.Set(LocalizationManager.GT_Etc("st_atk_speed"), string.Format("{0:F2}", gdEquip.attackSpeed));
			_equipSpeed.Show(equipType == 1);
		}
		
		// These rows are built from counts alone, and this overload leaves the stat rows and skill
		// slots as they were.
		normalProps.text = string.Format(LocalizationManager.GT_Etc("st_normal_prop", false), storeEquip.normalAttrCount);
		specialProps.text = string.Format(LocalizationManager.GT_Etc("st_special_prop", false), storeEquip.specialAttrCount);
		
		normalProps.gameObject.SetActive(storeEquip.normalAttrCount > 0);
		specialProps.gameObject.SetActive(storeEquip.specialAttrCount > 0);
	}
}
