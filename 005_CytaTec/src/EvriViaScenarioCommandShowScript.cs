/*
 * Asks the visible current scenario UI to show its script panel, passing a null script instead of
 * a script instance.
 */
using UnityEngine;

public class EvriViaScenarioCommandShowScript : EvriViaScenarioEvent
{
    public EvriViaScenarioCommandShowScript()
    {

    }

    public override void Run()
    {
        var ui = EvriViaScenarioUI.current;

        if (ui != null && ui.isShowing == true)
        {
            ui.ShowScript((EvriViaScenarioScript)null);
        }
    }
}
