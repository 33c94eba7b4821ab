/*
 * Draws one reward row in the mail reward list. UpdateData takes the CellData supplied by the
 * reuse grid, and Set picks an icon atlas and a caption based on the cell type. Captions come
 * either from localization keys or from the DataManager tables for the id.
 */
using UnityEngine;

public class EvriViaPost_PopUpCell : UIReuseScrollViewCell 
{
	public UILabel labelCount;
	public UI2DSprite textureIcon;

	/// <summary>
	/// seq is read only for Unit. count is shown for currencies and items but ignored for Equip,
	/// Unit and TownStructure.
	/// </summary>
	public class CellData : IReuseCellData
	{
		public enum Type
		{
			FriendshipPoint,
			Gold,
			Dia,
			Stamina,
			Item,
			Equip,
			Unit,
			TownStructure,
		}

		public Type type;
		public int id;
		public long seq;
		public long count;

		public CellData(Type type, int id, long seq, long count)
		{
			this.type = type;
			this.id = id;
			this.seq = seq;
			this.count = count;
		}

		public int Index { get; set;}
	}

	public CellData data { get; set; }

	public override void UpdateData (IReuseCellData CellData)
	{
		data = CellData as CellData;
		Set(data);
	}

	public void Set(CellData data)
	{
		string resultText = string.Empty;

		// Currency and item cases show "name xcount", while Equip, Unit and TownStructure show
		// only a name. Item, Equip, template Unit and TownStructure look up the id directly, so it
		// must exist in the matching table.
		switch(data.type)
		{
		case CellData.Type.FriendshipPoint:
			textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_Icon_FriendPoint");
			resultText = string.Format("{0} x{1}", LocalizationManager.GT_Etc("mail_tab_1"), data.count);
			break;
		case CellData.Type.Gold:
			textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_Icon_Gold");
			resultText = string.Format("{0} x{1}", LocalizationManager.GT_Etc("mail_tab_2"), data.count);
			break;
		case CellData.Type.Dia:
			textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_Icon_Gem");
			resultText = string.Format("{0} x{1}", LocalizationManager.GT_Etc("mail_tab_3"), data.count);
			break;
		case CellData.Type.Item:
			GdItem itemData = DataManager.instance.GdItemInfo[data.id];
			textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(itemData.iconName);
			resultText = string.Format("{0} x{1}", itemData.name, data.count);
			break;
		case CellData.Type.Equip:
			GdEquip gdEquip = DataManager.instance.GdEquipInfo[data.id];
			textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(gdEquip.objName);
			resultText = gdEquip.equipName;
			break;
		case CellData.Type.Unit:
			// EvriViaPost_PopUp always passes seq 0 for units, so those cells use the template
			// branch.
			if(data.seq != 0L)
			{
				UdUnit udUnit = DataManager.instance.GetUdUnit(data.seq);
				textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(udUnit.GetIconName());
				resultText = string.Format("{0} ★{1}", udUnit.GetUnitName(), udUnit.unitGrade);
			}
			else
			{
				GdUnit gdUnit = DataManager.instance.GdUnitInfo[data.id];
                textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(gdUnit.iconName);
				resultText = gdUnit.unitName;
			}
			break;
		case CellData.Type.TownStructure:
			GdTownStructure structureData = DataManager.instance.GdTownStructureInfo[data.id];
			// The structure icon name is the "Ui_Nb_" prefix plus the structure's object name, the
			// same pattern EvriViaUIRankUpPopup_Slot.SetBuilding uses.
			string resourceName = string.Format("Ui_Nb_{0}", structureData.structureObjName);
			textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasBuild(resourceName);
			resultText = structureData.structureName;
			break;
		case CellData.Type.Stamina:
			textureIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem("Ui_Icon_Stamina");
			resultText = string.Format("{0} x{1}", LocalizationManager.GT_Etc("mail_tab_8"), data.count);
			break;
		}
		// Line breaks are removed from every caption before it is shown.
		if (!string.IsNullOrEmpty (resultText)) {
			resultText = resultText.Replace ("\n", string.Empty);
		}

		labelCount.text = resultText;
	}
}
