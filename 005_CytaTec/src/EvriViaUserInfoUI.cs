/*
 * Shows the current user's header: the delegate unit's portrait, nickname, rank and experience
 * progress toward the next rank. Each Refresh reads these from DataManager. When sNo is empty,
 * placeholder text and a full gauge are shown instead.
 */
using UnityEngine;

public class EvriViaUserInfoUI : EvriViaUI
{
    public UI2DSprite faceSprite;
    public UISprite frameSprite;
    public UILabel pvpRankLabel;
    public UILabel nicknameLabel;
    public UILabel levelLabel;
    public UISprite expGuage;
    public UILabel expLabel;

    public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Common; } }
    public override void InitData()
    {
        base.InitData();

        Refresh();
    }
    public void Refresh()
    {
        UdUser user = DataManager.instance.UdUserInfo;
        if (!string.IsNullOrEmpty(user.sNo))
        {
			// A delegate unit id of 0 or below falls back to unit 1 for the portrait.
			long userDelegateUnit = user.userDelegateUnit > 0 ? user.userDelegateUnit : 1;
			UdUnit delegateUnit = DataManager.instance.GetUdUnit (userDelegateUnit);

			string faceName = delegateUnit.GetIconName ();

			pvpRankLabel.text = LocalizationManager.GT_Etc("pvp_title_ranking_0");
            nicknameLabel.text = user.nickname;
            levelLabel.text = user.userRank.ToString();
			faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH(faceName);

            if(user.userRank >= Global.MAX_USER_RANK) {
                expGuage.fillAmount = 1;
                expLabel.text = "MAX";
            } else {
                // The needExpSum values at entries rank-1 and rank bound the current rank. For
                // example, with 100 and 300, a userExp of 150 gives 50/200, a fill of 0.25 and a
                // label of 25%.
                long now = DataManager.instance.GdUserRankExpInfo[user.userRank - 1].needExpSum;
                long next = DataManager.instance.GdUserRankExpInfo[user.userRank].needExpSum;
                float f = (float)(user.userExp - now) / (float)(next - now);
                expGuage.fillAmount = f;
                // The cast truncates, so 0.999 shows as 99% rather than 100%.
                expLabel.text = string.Format("{0}%", (int)(f * 100));
            }
        }
        else
        {
			pvpRankLabel.text = LocalizationManager.GT_Etc("pvp_title_ranking_0");
            nicknameLabel.text = "?";
            levelLabel.text = "0";
            expGuage.fillAmount = 1;
            expLabel.text = "-";

			faceSprite.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasCH (null);
        }
    }

    public void ShowUserOption() {
        SoundManager.PlaySFX("Click");
        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Option_UserOption, true);
    }
}
