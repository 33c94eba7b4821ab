/*
 * Stores a saved party of up to five unit seqs and converts it to and from arrays.
 */
using UnityEngine;
using Newtonsoft.Json;

//유저 파티
public struct UdParty
{
	public int		partyId;
	public int		formationId;
	public long	unitSeq01;
	public long	unitSeq02;
	public long	unitSeq03;
	public long	unitSeq04;
	public long	unitSeq05;
	public string	partyName;

	/// <summary>
	/// Positions the array doesn't reach, or a null array, become 0; entries past the fifth are
	/// ignored.
	/// </summary>
	public void SetUnitIds( int[] party )
	{
		unitSeq01 = party != null && party.Length > 0 ? party[0] : 0;
		unitSeq02 = party != null && party.Length > 1 ? party[1] : 0;
		unitSeq03 = party != null && party.Length > 2 ? party[2] : 0;
		unitSeq04 = party != null && party.Length > 3 ? party[3] : 0;
		unitSeq05 = party != null && party.Length > 4 ? party[4] : 0;
	}

	/// <summary>
	/// Always has five entries, with 0 for empty slots.
	/// </summary>
	public long[] GetUnitIds()
	{
		return new long[]{ unitSeq01, unitSeq02, unitSeq03, unitSeq04, unitSeq05 };
	}

}
