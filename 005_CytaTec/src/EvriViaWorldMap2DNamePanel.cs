/*
 * Fills one zone's name panel on the world map with its icon, name and new badge, and colors
 * clear-rate labels by value.
 */
using UnityEngine;

public class EvriViaWorldMap2DNamePanel : MonoBehaviour
{
    public UISprite iconSprite;

    public UILabel nameLabel;

    public UILabel normalRateLabel;
    public UILabel hardRateLabel;

    public GameObject newSprite;

    /// <summary>
    /// The icon name pads the zone id to two digits, e.g. zone 7 gives Ui_Ao_07, and
    /// MakePixelPerfect then resizes the sprite to its own size.
    /// </summary>
    public void Set(UdZone udZone, bool isNew = false)
    {
        iconSprite.spriteName = string.Format("Ui_Ao_{0:00}", udZone.zoneId);
			iconSprite.MakePixelPerfect();
			
        nameLabel.text = DataManager.instance.GdZoneInfo[udZone.zoneId].zoneName;

        newSprite.SetActive(isNew);
    }
    
    /// <summary>
    /// Rate bands: 0 to 30 red, 31 to 70 yellow, 71 to 99 green, and any other value, such as 100,
    /// blue.
    /// </summary>
    private void _SetGuage(UILabel lbl, int rate)
    {
        lbl.text = string.Format("{0}%", rate);
        
        var color = Color.clear;
        if (0 <= rate && rate <= 30)
        {
            color = Color.red;
        }
        else if (30 < rate && rate <= 70)
        {
            color = Color.yellow;
        }
        else if (70 < rate && rate <= 99)
        {
            color = Color.green;
        }
        else
        {
            color = Color.blue;
        }
    
        lbl.color = color;
    }
}
