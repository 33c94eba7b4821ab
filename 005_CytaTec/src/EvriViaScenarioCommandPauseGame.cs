/*
 * Pauses the play manager of the shared controller, and is skipped when no shared controller
 * instance exists.
 */
using UnityEngine;

public class EvriViaScenarioCommandPauseGame : EvriViaScenarioEvent
{
    public EvriViaScenarioCommandPauseGame()
    {

    }

    public override void Run()
    {
        if (EvriViaController.sharedInstance != null)
            EvriViaController.sharedInstance.playManager.Pause();
    }
}
