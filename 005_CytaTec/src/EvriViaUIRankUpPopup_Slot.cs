/*
 * Shows one reward entry in the rank-up popup. It switches between a building view and a stamina
 * view, and the item, etc and equip setters also use the stamina view to hold their icon. Each
 * setter toggles the two objects, sets the count label and the icon, and fills the caption label.
 */
using UnityEngine;

public class EvriViaUIRankUpPopup_Slot : MonoBehaviour
{
	public UILabel label;

	public Transform iconPosTf;

	public InventoryItemSlot itemSlot;

	public GameObject stamina;
	public UILabel labelStamina;

	public GameObject building;
	public UI2DSprite structrueSprite;
	public UILabel structrueLabel;

	public UI2DSprite itemBG;
	public UI2DSprite itemIcon;



	public void SetStamina(int value = 0)
	{		
		building.SetActive (false);
		stamina.SetActive (true);

		label.text = string.Empty;
		// A value of 0 leaves the count empty. The caption is cleared here, and
		// EvriViaUIRankUpPopup sets it afterwards.
		labelStamina.text = value == 0 ? string.Empty : string.Format ("x{0}", value);

		itemBG.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(GlobalFunc.GetInstance().GetIconBackName(4));
	}

	public void SetItem(int itemId = 0, int value = 0)
	{
		building.SetActive(false);
		stamina.SetActive(true);
		
		// Clears the background sprite that SetStamina sets, so a reused slot does not keep it.
		itemBG.sprite2D = null;
		labelStamina.text = value == 0 ? string.Empty : string.Format("x{0}", value);
		
		
		GdItem itemData = DataManager.instance.GdItemInfo[itemId];
		itemIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(itemData.iconName);

		label.text = itemData.name;
	}

	public void SetEtc(int itemType, int value = 0)
	{
		building.SetActive(false);
		stamina.SetActive(true);

		itemBG.sprite2D = null;
		labelStamina.text = value == 0 ? string.Empty : string.Format("x{0}", value);
		
		
		string itemName = string.Empty;
		string iconName = string.Empty;
		// Only type 3 (gem icon, diamond text) and type 4 (gold icon, gold text) are mapped. Any
		// other type logs an error and leaves the caption empty.
		switch(itemType)
		{
		case 3:
			iconName = "Ui_Icon_Gem";
			itemName = LocalizationManager.GT_Etc("diamond", false);
			break;
		case 4:
			iconName = "Ui_Icon_Gold";
			itemName = LocalizationManager.GT_Etc("gold", false);
			break;
		default:
			Debug.LogError(string.Format("item Type Error! {0}", itemType));
			break;
		}
		
		itemIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(iconName);
		label.text = itemName;
	}

	public void SetEquip(int equipId)
	{
		building.SetActive(false);
		stamina.SetActive(true);
		
		itemBG.sprite2D = null;
		labelStamina.text = string.Empty;
		
		GdEquip gdData = DataManager.instance.GdEquipInfo[equipId];
		itemIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(gdData.objName);
		label.text = gdData.equipName;
	}

	public void SetBuilding(int gdTownStructureId, int buyCount)
	{
		building.SetActive(true);
		stamina.SetActive(false);
		
		GdTownStructure gdData = DataManager.instance.GdTownStructureInfo[gdTownStructureId];
		structrueSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBuild(string.Format ("Ui_Nb_{0}", gdData.structureObjName));
		labelStamina.text = string.Empty;
		// A buy count of 0 leaves the structure count label empty.
		structrueLabel.text = buyCount == 0 ? string.Empty : string.Format("+{0}", buyCount);
		label.text = gdData.structureName;
	}
}
