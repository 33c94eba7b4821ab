/*
 * Shows a skill cut-in for a unit: it activates itself, loads a unit image, writes the skill name,
 * picks a background by the unit's element and sets the animator speed from the given time. Hide
 * only deactivates the object again.
 */
using UnityEngine;

public class EvriViaBattleUICutIn : MonoBehaviour
{
    public UILabel labelName;
    public Animator animator;
    public UITexture textureUnit;
    public UISprite spriteElementalColor;

    public void Show(EvriViaUnit unit, EvriViaSkillBase skill, float time)
    {
        gameObject.SetActive(true);

        var udUnit = DataManager.instance.GetUdUnitOfUnit(unit);
        int unitId = udUnit.unitId;
        int evolutionId = udUnit.evolutionId;

        // In tutorial mode unit ids 900001 to 900004 map to 1 to 4 and the evolution id resets to
        // 0, so the image lookup below uses those ids.
        if (Global.gameMode == GameMode.Tutorial) // 튜토리얼은 주인공 홀대..
        {
            switch (unitId)
            {
                case 900001: unitId = 1; break;
                case 900002: unitId = 2; break;
                case 900003: unitId = 3; break;
                case 900004: unitId = 4; break;
            }

            evolutionId = 0; // 트레아는 진화 리스트가 따로없다...
        }

        Texture2D tex = null;

        //컷인이면 비주얼러 플레이에서 사용.
        if (labelName != null)
        {
            tex = EvriViaResourceManager.LoadHeroListCutImage(unitId, evolutionId);
        }
        else
        {
            tex = EvriViaResourceManager.LoadScenarioCutImage(unitId, evolutionId);
        }


        if (textureUnit != null)
        {
            textureUnit.mainTexture = tex;
        }

        if (labelName != null)
        {
            labelName.text = skill.skillName;
        }

        if (spriteElementalColor != null)
        {
            // Elements that match no case keep 1, so they share Water's background.
            int colorNum = 1;
            switch (unit.element)
            {
                case CytaTec.ElementType.Fire: colorNum = 3; break;
                case CytaTec.ElementType.Water: colorNum = 1; break;
                case CytaTec.ElementType.Earth: colorNum = 4; break;
                case CytaTec.ElementType.Light: colorNum = 2; break;
                case CytaTec.ElementType.Dark: colorNum = 5; break;
                default: break;
            }
            // The number is padded to two digits to build the sprite name, e.g. Fire gives
            // UI_EffectBG_03.
            spriteElementalColor.spriteName = string.Format("UI_EffectBG_{0:00}", colorNum);
        }

        //1.5를 기준으로 animation 재생한다.
        if (animator != null)
        {
            // The clip is played as lasting 1.5 s: a shorter time speeds it up, e.g. 0.75 s gives
            // speed 2; anything longer plays at normal speed. A time of 0 gives an infinite speed.
            if (time < 1.5f)
            {
                animator.speed = 1.5f / (float)time;
            }
            else
            {
                animator.speed = 1f;
            }
        }        
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
