/*
 * Shop screen whose Back action only hides it.
 */
using UnityEngine;

public class EvriViaDimensionUIShop : EvriViaUI
{
    public override void Back()
    {
		Hide();
    }
}
