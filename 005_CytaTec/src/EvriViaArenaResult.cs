/*
 * Shows the arena battle result: on Show it loads the player's delegate unit artwork, prints the
 * arena score and this battle's change to it, and shows the win or lose object according to the
 * play manager's mode. Its buttons open the damage info screen, start another arena match, or load
 * the World scene with the main UI state set to none or to the arena lobby.
 */
using UnityEngine;

public class EvriViaArenaResult : EvriViaUI
{
    public UITexture character;
    public UILabel labelScore;
    public UILabel labelAddtScore;

    public GameObject objWin;
    public GameObject objLose;

    //---------------------------------------------------------------
    //-----------------     EvriViaUI Function    ---------------------
    //---------------------------------------------------------------
    public override void Show()
    {
        base.Show();

        if (character != null)
        {
            // Clears the old texture so the previous image is not shown while loading; the
            // callback sets the new one when the load finishes.
            character.mainTexture = null;

            var delegateUnitData = DataManager.instance.GetUdUnit(DataManager.instance.UdUserInfo.userDelegateUnit);

            EvriViaResourceManager.LoadScenarioCutImageAsync(
                delegateUnitData.unitId,
                delegateUnitData.evolutionId,
                (myCutin) => { character.mainTexture = myCutin; }
                );
        }

        if (labelScore != null)
            labelScore.text = DataManager.instance.userArenaScore.ToString("N0");

        if (labelAddtScore != null)
        {
            int addtScore = DataManager.instance.userArenaAddScore;

            // Negative changes are red; zero and positive ones are green.
            labelAddtScore.color = (addtScore < 0) ? Color.red : new Color(0.2f, 1.0f, 0.2f);

            // N0 already puts a minus sign on negative values, so only positive ones get an
            // explicit plus: 12 shows "(+12)", -5 shows "(-5)" and 0 shows "(0)".
            if (addtScore > 0)
                labelAddtScore.text = string.Format("({0}{1})", "+", addtScore.ToString("N0"));
            else if (addtScore < 0)
                labelAddtScore.text = string.Format("({0}{1})", "", addtScore.ToString("N0"));
            else
                labelAddtScore.text = string.Format("({0}{1})", "", addtScore.ToString("N0"));
        }

        bool isWin = EvriViaController.sharedInstance.playManager.mode.isWin;

        if (objWin != null)
            objWin.SetActive(isWin);

        if (objLose != null)
            objLose.SetActive(!isWin);
        }
    
    //---------------------------------------------------------------
    //-----------------     Exerternal Call     ---------------------
    //---------------------------------------------------------------
    
    public void ShowBattleInfo()
    {
        SoundManager.PlaySFX("Click");

        EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.Arena_DamageInfo);
    }

    public void ReStart()
    {
        SoundManager.PlaySFX("Click");

        EvriViaPartyManagementUI.StartArenaStatic();
    }

    public void Exit()
    {
        SoundManager.PlaySFX("Click");
        
        // Time.timeScale carries over across scene loads, so it is set back to normal speed before
        // leaving the battle.
        Time.timeScale = 1f;

        SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
        Global.mainUIState = MainUIState.None;
    }

    public void GoLobby()
    {
        SoundManager.PlaySFX("Click");
        
        Time.timeScale = 1f;

        SceneManager.NextScene("World", "Loading", null, null, Global.gameMode);
        // Differs from Exit only in setting the main UI state to Arena rather than None.
        Global.mainUIState = MainUIState.Arena;
    }
}
