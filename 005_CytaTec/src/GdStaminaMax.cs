/*
 * Data row mapping an id to a staminaMax value.
 */
using UnityEngine;

public struct GdStaminaMax : GdBase
{
    public int id { get; set; }
    public int staminaMax { get; set; }
}
