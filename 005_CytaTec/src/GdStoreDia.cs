/*
 * Store row for a dia purchase. itemName is looked up by itemCode with a stored fallback, and
 * priceText comes from EvriViaIAPHelper by itemId rather than from price or priceTier.
 */
using UnityEngine;

public struct GdStoreDia : GdBase
{
    public int id { get; set; }

    public int osType;
    public string itemId;
    public string itemCode;
    public string itemName
    {
        get
        {
            // Uses lookup index 0 under itemCode; a null or empty result falls back to the set
            // value, then to the empty string.
            string itemName = LocalizationManager.GT_Store(itemCode, 0);
            if (string.IsNullOrEmpty(itemName)) itemName = _itemName ?? string.Empty;
            return itemName;
        }
        set
        {
            _itemName = value;
        }
    }
    string _itemName;
    public int packageItemId;
    public int eventId;
    public int amount;
    public string priceTier;
    public int price;
    public int isUsed;

    public string priceText
    {
        get
        {
            string priceText = EvriViaIAPHelper.GetPriceText(itemId);
            return priceText;
        }
    }
}
