/*
 * Resumes play through the shared controller's play manager, first starting the battle on its mode
 * when the manager is not yet in battle.
 */
using UnityEngine;

public class EvriViaScenarioCommandPlayGame : EvriViaScenarioEvent
{
    public EvriViaScenarioCommandPlayGame()
    {

    }

    public override void Run()
    {
        if (EvriViaController.sharedInstance != null)
        {
            if( EvriViaController.sharedInstance.playManager.inBattle == false )
                EvriViaController.sharedInstance.playManager.mode.BattleStart();
            EvriViaController.sharedInstance.playManager.Play();
        }
    }
}
