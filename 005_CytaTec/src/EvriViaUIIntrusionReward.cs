/*
 * Reward popup for a claimed intrusion: Set shows the player's damage score with its share of the
 * boss's total HP, the boss icon, and how many reward mails were sent.
 */
using UnityEngine;
using BravelyChronicle;

public class EvriViaUIIntrusionReward : EvriViaUI
{
	public UILabel labelContribution;
	public UILabel labelReward;
	public UI2DSprite spriteBoss;

	public override void Show()
	{
		base.Show();
	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void Back()
	{
		base.Back();
		Hide();
	}

	public void Set(UdIntrusion intrusion, UdIntrusionMember member, int count)
	{
		if (labelContribution != null)
			labelContribution.text = string.Format("{0} ({1:F1}%)", member.score.ToString("N0"), (float)member.score / (float)intrusion.totalHp * 100f);

		if (spriteBoss != null)
		{
			GdNpc npc = DataManager.instance.GdNpcInfo[intrusion.bossId];
			spriteBoss.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(npc.iconName);
		}

		if (labelReward != null)
			labelReward.text = string.Format(LocalizationManager.GT_Etc("intrusion_reward_notice"), count);
	}
}
