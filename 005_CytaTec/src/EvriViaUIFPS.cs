/*
 * Shows FPSCheck.current as NGUI-coloured text, updated once a second while enabled.
 */
using UnityEngine;


public class EvriViaUIFPS : EvriViaUI {
	
	
    public UILabel label;
	
	
    public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Common; } }

	
    public override void Show()
    {
        base.Show();
        transform.localPosition = new Vector3(0.0f, 0.0f, -1475.0f);
    }
	
    public void OnEnable()
    {
        InvokeRepeating("Refresh", 0.0f, 1.0f);
    }

    public void OnDisable()
    {
        CancelInvoke("Refresh");
    }

    public void Refresh()
    {
        string color = "FFFFFF";
        // 30 and above is green, 15–29 yellow and below 15 red; e.g. 22 gives "FPS :
        // [FFFF00]22[-]".
        if (FPSCheck.current >= 30)
        {
            color = "00FF00";
        }
        else if (FPSCheck.current >= 15)
        {
            color = "FFFF00";
        }
        else
        {
            color = "FF0000";
        }

        label.text = string.Format("FPS : [{0}]{1}[-]", color, FPSCheck.current);
    }
	
}
