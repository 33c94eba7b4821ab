/*
 * Shows the class icons that can use a given weapon type. Awake indexes each child sprite by a
 * number taken from its name and hides it. Set then shows the icons whose class-equipment entry
 * lists the type as main or sub weapon, and repositions the grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaShopClassIcon : MonoBehaviour 
{
	private UIGrid grid;
	private Dictionary<int, UISprite> _icons = new Dictionary<int, UISprite>();
	
	private void Awake ()
	{
		_icons = new Dictionary<int, UISprite>();
		
		for (int i = 0, j = transform.childCount; i < j; i++)
		{
			UISprite sprite = transform.GetChild(i).GetComponent<UISprite>();
			// The key is the text after the first '0', so a sprite named "class01" gives key 1.
			// Every child needs a UISprite and a distinct number there, or Parse or Add throws.
			string[] split = sprite.spriteName.Split('0');
			int key = int.Parse(split[1]);
			_icons.Add(key, sprite);
			sprite.gameObject.SetActive(false);
		}
		
		grid = transform.GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();
		}
	}
	
	public void Set(int type)
	{
		if (_icons.Count == 0)
		{
			return;
		}
		
		foreach (KeyValuePair<int, UISprite> kv in _icons)
		{
			kv.Value.gameObject.SetActive(false);
		}
		
		GdClassEquip[] table = DataManager.instance.GdClassEquipInfo.list;
		UISprite icon = null;
		
		foreach (GdClassEquip item in table)
		{
			if (item.mainWeaponType == type || item.subWeaponType == type)
			{
				if (_icons.TryGetValue(item.id, out icon))
				{
					icon.gameObject.SetActive(true);
				}
			}
		}
		
		if (grid != null)
		{
			grid.Reposition();
		}
	}
}
