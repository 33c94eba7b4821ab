/*
 * Holds a friend's profile together with the unit they show and that unit's equipment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using GameDB;

//친구
public struct UdFriend
{
	public string friendSNo;
	public int	friendType;
	public string	nickname;
	public int	userRank;
	public int	unitSeq;
	public int	unitId;
	public int	unitGrade;
	public int	unitLevel;
	public int	unitEnchant;
	public int	isFriendship;
	public DateTime lastLoginDate;
	public DateTime createDate;

	public UdUnit unit;
	public List<UdEquip> equips;
	private bool _init;

	public void SetUnit(UdUnit unit)
	{
		this.unit = unit;
	}

	/// <summary>
	/// Creates the list on first use, tracked by _init, and skips an equip that is already present
	/// by struct equality.
	/// </summary>
	public void AddEquip( UdEquip equip )
	{
		if( _init == false )
		{	
			equips = new List<UdEquip>();
			_init = true;
		}

		if( equips.Contains( equip ) == false )
			equips.Add( equip );
	}
}
