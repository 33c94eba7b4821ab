/*
 * Displays one attendance day with its number, reward name and reward icon, using overlays to mark
 * past days and the current day.
 */
using UnityEngine;

public class EvriViaAttentionCell : MonoBehaviour
{
	public UILabel	labelDate;
	public UILabel	labelName;

	public UI2DSprite	spriteIcon;
	
	public GameObject spriteSelected;
	public GameObject spriteDisable;
	
	public void Set(int date, string name, int type, bool foretime = false, bool today = false)
	{
		if(labelDate != null)
			labelDate.text	= date.ToString();

		if(labelName != null)
			labelName.text	= name;

		if(spriteIcon != null)
        {
			string resName	= string.Empty;
			// Types below 20 map to fixed sprite names, and hero soul and unit types stay empty.
			// Other types look up the item's icon name and append "_n" unless it is already there,
			// so "abc" becomes "abc_n".
			if(type < 20)
			{
				if(type == (int)eREWARD_TYPE.TYPE_GEM)
					resName	= "Ui_Icon_Gem";
				else if(type == (int)eREWARD_TYPE.TYPE_GOLD)
					resName	= "Ui_Icon_Gold";
				else if(type == (int)eREWARD_TYPE.TYPE_HERO_SOUL)
					resName	= string.Empty;
				else if(type == (int)eREWARD_TYPE.TYPE_BLUEPRINT)
					resName	= "Ui_IB5_Blueprint_n";
				else if(type == (int)eREWARD_TYPE.TYPE_STAMINA)
					resName	= "Ui_Icon_Stamina";
				else if(type == (int)eREWARD_TYPE.TYPE_FRIENDSHIP)
					resName	= "Ui_Icon_FriendPoint";
				else if(type == (int)eREWARD_TYPE.TYPE_UNIT)
					resName	= string.Empty;
			}
			else
			{
				GdItem item	= DataManager.instance.GdItemInfo[type];
				if(item.iconName != null)
				{
					if(!item.iconName.Contains("_n"))
						resName	= item.iconName + "_n";
					else
						resName	= item.iconName;
				}
			}

            spriteIcon.sprite2D	= EvriViaResourceManager.LoadSpriteFromAtlasItem(resName);
        }
        
		// foretime drives the disabled overlay and today drives the selected one. Each flag also
		// hides its overlay when false.
		if(spriteDisable != null)
            spriteDisable.SetActive(foretime);
		
		if(spriteSelected != null)
            spriteSelected.SetActive(today);
	}
}
