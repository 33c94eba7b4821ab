/*
 * Displays one equipment slot from either a player-owned UdEquip or a static GdEquip definition.
 * Each Set overload stores one source, resets the other to its default and calls Refresh. Refresh
 * fills the icon, grade background, star sprite and grade-colored name from whichever source has a
 * positive id. For a UdEquip, the static entry is looked up in GdEquipInfo by equipId and the
 * grade comes from the owned item; for a GdEquip, the grade comes from equipGrade.
 */
using UnityEngine;

public class EvriViaEquipSlot : MonoBehaviour
{
    public UI2DSprite icon;
    public UI2DSprite background;
    public UILabel labelName;
    public UISprite spriteStar;
    public UISprite spriteNew;

    private UdEquip _udEquip;
    private GdEquip _gdEquip;

    public void Set(UdEquip udEquip)
    {
        _udEquip = udEquip;
        _gdEquip = default(GdEquip);

        Refresh();
    }
    public void Set(GdEquip gdEquip)
    {
        _udEquip = default(UdEquip);
        _gdEquip = gdEquip;

        Refresh();
    }

    public void Refresh()
    {
        if (_udEquip.equipId > 0)
        {
            GdEquip eqip = DataManager.instance.GdEquipInfo[_udEquip.equipId];
            icon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(eqip.objName);

            string strIconBack = GlobalFunc.GetInstance().GetIconBackName(_udEquip.grade);
            // The background is optional; the icon, star sprite and name label are used with no
            // checks.
            if (background != null)
                background.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(strIconBack);

            spriteStar.spriteName = GlobalFunc.GetInstance().GetEquipStar(eqip, _udEquip);

            Color labelColor = SceneManager.EquipGradeLabelColor(_udEquip.grade.ToString());

            labelName.text = eqip.equipName;
            labelName.color = labelColor;
        }

        if (_gdEquip.id > 0)
        {
            icon.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(_gdEquip.objName);
            // Passes _udEquip, which Set(GdEquip) reset to its default, as the owned-item
            // argument.
            spriteStar.spriteName = GlobalFunc.GetInstance().GetEquipStar(_gdEquip, _udEquip);

            Color labelColor = SceneManager.EquipGradeLabelColor(_gdEquip.equipGrade.ToString());

            labelName.text = _gdEquip.equipName;
            labelName.color = labelColor;

            string strIconBack = GlobalFunc.GetInstance().GetIconBackName(_gdEquip.equipGrade);

            if (background != null)
                background.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEquip(strIconBack);
        }
    }
}
