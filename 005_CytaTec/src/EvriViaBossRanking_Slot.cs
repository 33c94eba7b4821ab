/*
 * Fills one row of the boss ranking list with the player's name, guild, score, unit portrait and
 * rank text, styled by position.
 */
using UnityEngine;

public class EvriViaBossRanking_Slot : MonoBehaviour
{
	public UILabel _labelUserName;
	public UILabel _labelGuildName;
	public UILabel _labelRanking;
	public UI2DSprite _spritePortrait;
	public UILabel _labelScore;

	public void Set(string userName, string guildName, int ranking, int gdUnitId, int score, Color colorTop, Color colorBot)
	{
		gameObject.SetActive(true);
		_labelUserName.text = userName;
		_labelGuildName.text = guildName;
		_labelScore.text = string.Format("{0}{1}", score.ToString("N0"), LocalizationManager.GT_Etc("bossdungeon_score_text"));

		GdUnit gdUnit       = DataManager.instance.GdUnitInfo[gdUnitId];
		_spritePortrait.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(gdUnit.iconName);
		_labelRanking.text = string.Format("{0}{1}", ranking, LocalizationManager.GT_Etc("bossdungeon_ranking_text"));
		
		// Ranks below 4 get a 36-point gradient from colorTop to colorBot. All other ranks get a
		// plain 26-point label in colorTop, and colorBot is ignored.
		if(ranking < 4)
		{
			_labelRanking.applyGradient = true;
			_labelRanking.gradientTop = colorTop;
			_labelRanking.gradientBottom = colorBot;
			_labelRanking.fontSize = 36;
		}
		else
		{
			_labelRanking.applyGradient = false;
			_labelRanking.color = colorTop;
			_labelRanking.fontSize = 26;
		}
	}
}
