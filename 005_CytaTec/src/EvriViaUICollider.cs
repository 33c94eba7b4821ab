/*
 * A plain UI element that only places itself on the Common layer.
 */
using UnityEngine;


public class EvriViaUICollider : EvriViaUI {
	
    public override EvriViaUI.Layer layer
    {
        get
        {
            return EvriViaUI.Layer.Common;
        }
    }

}
