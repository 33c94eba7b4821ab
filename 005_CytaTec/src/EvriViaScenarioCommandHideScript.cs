/*
 * Hides the script panel of the current scenario UI, and does nothing when no UI exists or it is
 * hidden.
 */
using UnityEngine;

public class EvriViaScenarioCommandHideScript : EvriViaScenarioEvent
{
    public EvriViaScenarioCommandHideScript()
    {

    }

    public override void Run()
    {
        var ui = EvriViaScenarioUI.current;

        if (ui != null && ui.isShowing == true)
        {
            ui.HideScript();
        }
    }
}
