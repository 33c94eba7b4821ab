/*
 * Fills the intrusion reward table when the object starts: row 0 holds the finder bonus text, and
 * each later row uses the reward rate entry of the same index.
 */
using UnityEngine;

public class EvriViaSubStageInfo_IntrusionReward : MonoBehaviour
{
    public UILabel[] labelContribution;
    public UILabel[] labelReward;

    void Start()
    {
        DataManager.GdDataCollection<GdIntrusionRewardRate> rewardRateInfo = DataManager.instance.GdIntrusionRewardRateInfo;

        string formatContribution = LocalizationManager.GT_Etc("intrusion_reward_contribution");
        string formatReward = LocalizationManager.GT_Etc("intrusion_reward_count");

        labelContribution[0].text = LocalizationManager.GT_Etc("intrusion_reward_finder");
        labelReward[0].text = LocalizationManager.GT_Etc("intrusion_reward_finder_bonus");

        for (int i = 1; i < labelReward.Length; i++)
        {
            if (rewardRateInfo[i].damageRateMin > 0)
            {
                // Rates are divided for display: a damageRateMin of 1000 shows as 10, and a
                // rewardRate of 15000 shows as 1.5 below. A minimum of 0 shows the player label
                // instead.
                labelContribution[i].text = string.Format(formatContribution, (rewardRateInfo[i].damageRateMin / 100), (rewardRateInfo[i].damageRateMax / 100));
            }
            else
            {
                labelContribution[i].text = LocalizationManager.GT_Etc("intrusion_reward_player");
            }

            labelReward[i].text = string.Format(formatReward, (rewardRateInfo[i].rewardRate / 10000f));
        }
    }
}
