/*
 * Seven zone values numbered 0 through 6 in declaration order.
 */
using UnityEngine;

public enum RENRELIALaunchingZoneType {
	ALPHA_KR = 0,
	ALPHA_JP,
	KAKAOGAME,
	REAL_JP,
	REAL_US,
	REAL_TOAST,
	REAL_TOAST_CN,
}
