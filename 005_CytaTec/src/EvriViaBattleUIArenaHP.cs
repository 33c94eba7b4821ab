/*
 * Fills an arena player's HUD panel with portrait, nickname, score, tier sprite and a health
 * gauge, either from a match-info record or from user, unit and score data looked up through
 * DataManager. Both Init overloads fill the same widgets and skip any that is not assigned, and
 * SetValue later drives the gauge alone. The portrait path keeps one material copy per panel, made
 * on first use and reused after that.
 */
using UnityEngine;

public class EvriViaBattleUIArenaHP : MonoBehaviour
{
    public UITexture portrait;                  // 본인, 상대 팀장 초상화
    public UILabel labelName;                   // 본인, 상대 팀장 닉네임
    public UILabel labelScore;                  // 본인, 상대 팀장 점수
    public UISprite spriteTier;                 // 본인, 상대 팀장 티어
    public UISprite spriteGauge;                // 본인, 상대 팀장 체력바
    /// <summary>
    /// Per-panel copy of the portrait material, created once in _InitIcon so later icons reuse it
    /// instead of allocating again.
    /// </summary>
    Material _iconMat = null;

    public void Init(DataManager.ArenaMatchInfo arenaInfo = null)
    {
        if (portrait != null)
        {
            _InitIcon(arenaInfo.delegateUnit);
        }
        if (labelName != null)
        {
            labelName.text = arenaInfo.nickname;
        }
        if (labelScore != null)
        {
            labelScore.text = arenaInfo.arenaScore.ToString("N0");
        }
        if (spriteTier != null)
        {
            GdArenaScore gdArenaScore = DataManager.instance.GdArenaScoreInfo[GdArenaScore.GetTIerId(arenaInfo.arenaScore)];
            spriteTier.spriteName = gdArenaScore.tierImage;
        }
        if (spriteGauge != null && arenaInfo.unitList != null)
        {
            // Initial fill is the team's unit count over 4, e.g. 3 units give 0.75.
            spriteGauge.fillAmount = arenaInfo.unitList.Length / 4f;
        }
    }

    public void Init(UdArena arena, UdUser user, UdUnit[] units, float score)
    {
        if (portrait != null)
        {
            //초상화
            UdUnit delegateUnit = DataManager.instance.UdUnitInfo[user.userDelegateUnit];
            GdUnit delegateGdUnit = DataManager.instance.GdUnitInfo[delegateUnit.unitId];

            _InitIcon(delegateGdUnit);
        }
        if (labelName != null)
        {
            labelName.text = user.nickname;
        }
        if (labelScore != null)
        {
            labelScore.text = score.ToString("N0");
        }
        if (spriteTier != null)
        {
            // The float score is truncated to int for the tier lookup, e.g. 1523.8 becomes 1523.
            GdArenaScore gdArenaScore = DataManager.instance.GdArenaScoreInfo[GdArenaScore.GetTIerId((int)score)];
            spriteTier.spriteName = gdArenaScore.tierImage;
        }
        if (spriteGauge != null && units != null)
        {
            spriteGauge.fillAmount = units.Length / 4f;
        }
    }

    public void SetValue(float value)
    {
        if (spriteGauge != null)
        {
            // Clamped so out-of-range values such as 1.2 or -0.1 fill the gauge fully or leave it
            // empty.
            value = Mathf.Clamp(value, 0f, 1f);
            spriteGauge.fillAmount = value;
        }
    }

    /// <summary>
    /// 아이콘을 대리인 아이콘으로 보여준다.
    /// </summary>
    void _InitIcon(GdUnit unit)
    {
        //영웅 이미지 검색.
        string imageName = unit.iconName;
        if (imageName == null)
        {
            // Fallback icon name used when the unit data has none.
            imageName = "Ui_Nb_None";
        }

        //리소스 종류별 이미지 매터리얼에 리소스 설정
        if (_iconMat == null && portrait != null)
        {
            // Copying the material keeps the UV changes below from reaching other widgets that
            // share the original; the name carries only the first unit's id, since the copy is
            // never recreated.
            _iconMat = new Material(portrait.material);
            _iconMat.name = string.Format("unit_icon_{0}", unit.id);
            portrait.material = _iconMat;
        }

        //로드를 시킵니다.
        Sprite sprite = EvriViaResourceManager.LoadSpriteFromAtlasCH(imageName);

        portrait.mainTexture = sprite.texture;
        float w = sprite.texture.width;
        float h = sprite.texture.height;

        // The sprite's rectangle in atlas space becomes a UV scale and offset, e.g. a 128x128 rect
        // at (256,0) in a 1024x1024 atlas gives scale 0.125 and offset (0.25,0).
        Vector2 mainTexScale = new Vector2(sprite.textureRect.width / w, sprite.textureRect.height / h);
        Vector2 mainTexOffset = new Vector2(sprite.textureRect.x / w, sprite.textureRect.y / h);
        // Applied on every render so the material shows only this sprite's part of the atlas.
        portrait.onRender = (mat) =>
        {
            mat.mainTextureScale = mainTexScale;
            mat.mainTextureOffset = mainTexOffset;
        };
    }

}
