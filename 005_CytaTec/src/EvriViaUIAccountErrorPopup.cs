/*
 * Empty subclass that behaves exactly like EvriViaUIPopup.
 */
using UnityEngine;

public class EvriViaUIAccountErrorPopup : EvriViaUIPopup
{
}
