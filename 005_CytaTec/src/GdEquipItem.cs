/*
 * Equipment codes grouped by hundreds digit, which matches EquipType's Main=1, Sub=2 and Armor=3
 * values, e.g. 203 / 100 = 2.
 */
using UnityEngine;

public enum EQUIPTYPE
{
	Sword = 101,
	Axe = 102,
	Blade = 103,
	Dagger = 104,
	Staff = 105,
	Bow = 106,
	Shield = 201,
	Gauntlet = 203,
	DaggerSub = 204,
	Orb = 205,
	Head = 301,
	Armor = 302,
	Gloves = 303,
	Boots = 304,
	Necklace = 401,
	Ring = 402,
	End = 403,
}

public enum EquipType
{
	Main = 1,			// 무기류이다.
	Sub = 2,			// 보조 아이템이다.
	Armor = 3,			// 방어구이다.
	end = 4,
}
