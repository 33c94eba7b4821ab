/*
 * Eight HUD colors numbered consecutively from WHITE=0 through ORANGE=7.
 */
using UnityEngine;

public enum HudColor
{
	WHITE = 0,
	GRAY,
	RED,
	GREEN,
	BLUE,
	YELLOW,
	PURPLE,
	ORANGE,
}
