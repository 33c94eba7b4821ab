/*
 * Shows one hero in a dictionary grid: portrait, element, class and star grade taken from the game
 * data unit, plus a disabled overlay when the player owns no unit with that id. When given an
 * EvriViaHeroInformation, a click loads this hero into its stats panel, opens the popup and checks
 * the slot's toggle; SetDefaultShown loads the stats without opening the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaHeroDicSlot : MonoBehaviour
{
	public UI2DSprite spriteHero = null;
	public UISprite spriteElemental = null;
	public UISprite spriteClass = null;
	public UISprite spriteStarGrade;
	public GameObject objCheck = null;
	public GameObject objDisable = null;
	public UIToggle toggle = null;
	
	private EvriViaHeroInformation _heroInformation = null;
	
	private GdUnit _gdUnit = new GdUnit();
	
	public void Set(GdUnit unit, EvriViaHeroInformation heroInfo)
	{
		if(toggle == null)
			toggle = GetComponent<UIToggle>();
		
		_gdUnit = unit;
		_heroInformation = heroInfo;
		
		// An id of 0 or below leaves the sprites and overlay as they were.
		if(unit.id > 0)
		{
			if(spriteHero != null)
				spriteHero.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(unit.iconName);
			if(spriteElemental != null)
				spriteElemental.spriteName = string.Format("Ui_Nb_Elemental_{0:00}",(int)unit.elementType);

			if(spriteClass!= null)
				spriteClass.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}_L",(int)unit.classType);

			if(spriteStarGrade != null)
				spriteStarGrade.spriteName = string.Format("Img_grade_star_{0:00}", unit.unitGrade);
			
			if(objDisable != null)
			{
				// The overlay stays on unless a scan of the owned units finds one with this id.
				objDisable.SetActive(true);
				foreach(KeyValuePair<long,UdUnit> pair in DataManager.instance.UdUnitInfo) 
				{
					if(pair.Value.unitId.Equals(unit.id))
					{
						objDisable.SetActive(false);
						break;
					}
				}
			}
		}
		
		if(this._heroInformation != null)
		{
			// Assigning onClick replaces any handler left by an earlier Set.
			UIEventListener.Get(gameObject).onClick = (GameObject go) =>
				{
					this._heroInformation.heroStats.SetData(this._gdUnit);
					this._heroInformation.heroStats.ShowPopup();
					
					if(this.toggle != null && !this.toggle.value) this.toggle.Set(true);
				};
		}
	}
	
	
	public void SetDefaultShown()
	{
		// Needs a prior Set with a non-null heroInfo.
		this._heroInformation.heroStats.SetData(this._gdUnit);
		this._heroInformation.heroStats.HidePopup();
		
		if(this.toggle != null && !this.toggle.value) this.toggle.Set(true);
	}
}
