/*
 * Clears the focus highlight on the current scenario UI, and does nothing when no UI exists or it
 * is hidden.
 */
using UnityEngine;

public class EvriViaScenarioCommandClearFocus : EvriViaScenarioEvent
{
    public EvriViaScenarioCommandClearFocus()
    {

    }


    public override void Run()
    {
        var ui = EvriViaScenarioUI.current;

        if (ui != null && ui.isShowing == true)
        {
            ui.ClearFocus();
        }
    }


}
