/*
 * Arena reward popup with two tabs: toggle 0 shows the reward list and toggle 1 the tier list.
 * InitData binds each toggle's click to OnClickToggle with its own index and opens tab 0 without
 * sound; each switch activates only the chosen panel and calls its Set.
 */
using UnityEngine;

public class EvriViaArenaRewardPopup : EvriViaUI
{
    public EvriViaArenaRewardPopup_Reward rewardPopup;
    public EvriViaArenaRankingInfo rankingInfo;
    public UIToggle[] toggle;
    int currentIdx;

    //---------------------------------------------------------------
    //-----------------     EvriViaUI Function    ---------------------
    //---------------------------------------------------------------

    public override void InitData()
    {
        base.InitData();

        for (int i = 0; i < toggle.Length; i++)
        {
            // Copied per iteration so each handler keeps its own index rather than the shared loop
            // variable.
            int idx = i;
            UIEventListener.Get(toggle[i].gameObject).onClick =
                (gameObject) =>
                {
                    OnClickToggle(idx);
                };
        }

        OnClickToggle(0, false);
    }

    public override void Hide()
    {
        base.Hide();

        SoundManager.PlaySFX("WindowClose", false, 0.0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck);
    }

    public override void Back()
    {
        base.Back();

        Hide();
    }

    //---------------------------------------------------------------
    //-----------------     External Function    --------------------
    //---------------------------------------------------------------

    void OnClickToggle(int idx, bool isSfx = true)
    {
        currentIdx = idx;

        if (isSfx)
            SoundManager.PlaySFX("Snd_UI_Button_Click");

        for (int i = 0; i < toggle.Length; i++)
        {
            toggle[i].Set(idx == i, true);
        }

        // An index other than 0 or 1 hides both panels and logs an error.
        rewardPopup.gameObject.SetActive(idx == 0);
        rankingInfo.gameObject.SetActive(idx == 1);

        switch (currentIdx)
        {
            // The reward panel builds its slots only on its first Set; the tier panel refills its
            // cells on every switch to it.
            case 0: rewardPopup.Set(); break;
            case 1: rankingInfo.Set(); break;
            default: Debug.LogError("Error!!"); break;
        }
    }
}
