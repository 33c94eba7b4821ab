/*
 * Shows one arena tier row: its name with digits removed, its minimum score, and an icon chosen by
 * tier type.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class EvriViaArenaRankingInfoCell : MonoBehaviour
{
    public UILabel lblTierName;
    public UILabel lblScore;
    public UISprite spriteImg;

    public void Set(GdArenaScore gdArenaScore)
    {
        string tierName = gdArenaScore.tierName;
        // Drops every digit, so a name such as "Tier2" shows as "Tier".
        tierName = Regex.Replace(tierName, "[0-9]", string.Empty, RegexOptions.Singleline);
        lblTierName.text = tierName;
        lblScore.text = string.Format("{0}{1}\n{2}", gdArenaScore.scoreMin.ToString("N0"), LocalizationManager.GT_Etc("bossdungeon_score_text"), LocalizationManager.GT_Etc("arena_score_over"));

        // Icon number is tierType01 plus one, padded to two digits: 0 gives Icon_arena_tier01, 9
        // gives Icon_arena_tier10.
        spriteImg.spriteName = string.Format("Icon_arena_tier{0:00}", gdArenaScore.tierType01 + 1);
    }
}
