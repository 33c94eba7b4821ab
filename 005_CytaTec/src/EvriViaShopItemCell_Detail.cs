/*
 * Draws one shop-cell layout from display strings and a StoreCost, and redraws the player's
 * balance on demand. Set keeps the cost so a later Refresh can show the current balance for the
 * same currency through EvriViaShop.GetMyMoney. Every widget field is optional and is skipped when
 * null.
 */
using UnityEngine;

public class EvriViaShopItemCell_Detail : MonoBehaviour
{
	public UILabel labelName;
	public UILabel labelExplain;
	public UILabel labelCost;
	public UILabel labelCount;

	public UILabel labelMyMoney;
	public UILabel labelMoneyType;

	public UISprite spriteMoney;
	public UI2DSprite sprite2DMoney;

	public UI2DSprite sprite2DIcon;

	private StoreCost _costData;

	//==============================
	public void Set(string name, string explain, string count, string iconName, StoreCost costData)
	{
		this._costData = costData;


		if (this.labelName != null)
			this.labelName.text = name;
		if (this.labelExplain != null)
			this.labelExplain.text = explain;
		if (this.labelCost != null)
			this.labelCost.text = costData.cost.ToString ("N0");
		if (this.labelCount != null)
			this.labelCount.text = count;

		if(this.labelMyMoney != null)
			this.labelMyMoney.text = string.Format(LocalizationManager.GT_Etc("1062",false), EvriViaShop.GetMyMoney(costData).ToString ("N0"));

		// Only item-paid costs name their currency, and only when that item exists with an id
		// above 0.
		if (this.labelMoneyType != null && costData.costItemId > 0) {

			GdItem item = DataManager.instance.GdItemInfo[costData.costItemId];

			if(item.id > 0) {

				this.labelMoneyType.text = string.Format(LocalizationManager.GT_Etc("shop_my_item",false), item.name);
			}
		}

		if (this.sprite2DIcon != null)
			this.sprite2DIcon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(iconName);

		if (this.spriteMoney != null)
			this.spriteMoney.spriteName = costData.spriteName;

		if (this.sprite2DMoney != null)
		{
			// The 2D money sprite is shown only for item costs; other cost types rely on
			// spriteMoney's sprite name.
			this.sprite2DMoney.gameObject.SetActive(costData.costType == StoreCostType.Item);

			if (costData.costType == StoreCostType.Item)
			{
				this.sprite2DMoney.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasItem(costData.spriteName);
			}
		}
	}

	//==============================
	public void Refresh(string count = null)
	{
		// A null count leaves labelCount unchanged; EvriViaShopItemCell passes "bought/limit" text
		// for event-limited entries.
		if(this.labelMyMoney != null)
			this.labelMyMoney.text = string.Format(LocalizationManager.GT_Etc("1062",false), EvriViaShop.GetMyMoney(_costData).ToString ("N0"));

		if (count != null && this.labelCount != null)
			this.labelCount.text = count;
	}
}
