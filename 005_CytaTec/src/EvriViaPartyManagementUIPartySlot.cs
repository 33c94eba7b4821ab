/*
 * Shows one party unit as a compact icon. Set stores the unit seq, and Refresh reads that unit's
 * data to build the sprite names for face, grade, class and element, set the level text and toggle
 * the leader mark.
 */
using UnityEngine;

public class EvriViaPartyManagementUIPartySlot : MonoBehaviour
{
    public UISprite faceSprite;                     // Unit face sprite
    public UILabel levelLabel;                      // Unit level
    public UISprite starSprite;                     // Unit star
    public UISprite EMSprite;                       // Unit physical/magical
    public UISprite elementSprite;                  // Unit element
    public UISprite leaderSprite;                   // Unit leader

    public long unitSeq
    {
        get; private set;
    }

    public void Set(long newSeq)
    {
        unitSeq = newSeq;
        Refresh();
    }

    public void Refresh()
    {
        UdUnit udUnit = DataManager.instance.GetUdUnit(unitSeq);
        string objNameAbbr = udUnit.GetObjName();
        int level = udUnit.unitLevel;
        int grade = udUnit.unitGrade;
        byte unitClass = udUnit.GetClassType();
        byte elementType = udUnit.GetElementType();

        // The leader mark shows only for the user's leader unit.
        bool isLeaderUnit = (DataManager.instance.UdUserInfo.userLeaderUnit == unitSeq);
        bool isDimensionEnter = (!udUnit.check && !isLeaderUnit);         // @ 던전 선택 화면 진입

        faceSprite.spriteName = string.Format("Ui_AcB_{0}", objNameAbbr);
        levelLabel.text = string.Format("{0}", level);
        // Two-digit padding, e.g. grade 4 uses Ui_Nb_HeroFrame_Grade_04.
        starSprite.spriteName = string.Format("Ui_Nb_HeroFrame_Grade_{0:00}", grade);
        EMSprite.spriteName = string.Format("Ui_Nb_Hero_Attri_{0:00}_L", unitClass);
        elementSprite.spriteName = string.Format("Ui_Nb_Elemental_{0:00}", elementType);
        NGUITools.SetActive(leaderSprite.cachedGameObject, isLeaderUnit);
    }

}
