using System;
using UnityEngine; 
using Newtonsoft.Json;
using GameDB;

//마황 토벌		
public struct UdBoss
{
	
	public string 	uuid; // 유저 번호
	/// <summary>
	/// Week this record belongs to. The per-stage counts and scores below are kept for that week.
	/// </summary>
	public long	createWeek;
	public int	playEasyBoss01; // 하급 마황 토벌 - 1단계 도전 횟수			
	public int	playEasyBoss02; // 하급 마황 토벌 - 2단계 도전 횟수
	public int	playEasyBoss03; // 하급 마황 토벌 - 3단계 도전 횟수
	public int	totalPlayEasyBoss; // 하급 마황 토벌 - 총 도전 횟수	
	public int	playNormalBoss01; // 중급 마황 토벌 - 1단계 도전 횟수
	public int	playNormalBoss02; // 중급 마황 토벌 - 2단계 도전 횟수
	public int	playNormalBoss03; // 중급 마황 토벌 - 3단계 도전 횟수
	public int	totalPlayNormalBoss; // 중급 마황 토벌 - 총 도전 횟수
	public int	playHardBoss01; // 상급 마황 토벌 - 1단계 도전 횟수
	public int	playHardBoss02; // 상급 마황 토벌 - 2단계 도전 횟수
	public int	playHardBoss03; // 상급 마황 토벌 - 3단계 도전 횟수
	public int	totalPlayHardBoss; // 상급 마황 토벌 - 총 도전 횟수	
	public int	maxScoreEasyBoss01; // 하급 마황 토벌 - 1단계 도전 최고 점수
	public int	maxScoreEasyBoss02; // 하급 마황 토벌 - 2단계 도전 최고 점수
	public int	maxScoreEasyBoss03; // 하급 마황 토벌 - 3단계 도전 최고 점수
	/// <summary>
	/// Sum for the easy tier as the server sends it. It is read directly, never recomputed from the
	/// three best scores.
	/// </summary>
	public int	sumScoreEasyBoss; // 하급 마황 토벌 - 점수 합계	
	public DateTime	createDateEasyBoss;
	public int	maxScoreNormalBoss01; // 중급 마황 토벌 - 1단계 도전 최고 점수
	public int	maxScoreNormalBoss02; // 중급 마황 토벌 - 2단계 도전 최고 점수
	public int	maxScoreNormalBoss03; // 중급 마황 토벌 - 3단계 도전 최고 점수
	public int	sumScoreNormalBoss; // 중급 마황 토벌 - 점수 합계
	public DateTime	createDateNormalBoss;
	public int	maxScoreHardBoss01; // 상급 마황 토벌 - 1단계 도전 최고 점수
	public int	maxScoreHardBoss02; // 상급 마황 토벌 - 2단계 도전 최고 점수
	public int	maxScoreHardBoss03; // 상급 마황 토벌 - 3단계 도전 최고 점수
	public int	sumScoreHardBoss; // 상급 마황 토벌 - 점수 합계	
	public DateTime	createDateHardBoss;
	public DateTime	startDate;
	
	/// <summary>
	/// Difficulty 1 is easy, 2 normal and 3 hard; any other value logs an error and returns 0.
	/// </summary>
	public int GetSumScore(int difficulty)
	{
		switch(difficulty)
		{
		case 1:	return this.sumScoreEasyBoss;
		case 2:	return this.sumScoreNormalBoss;
		case 3:	return this.sumScoreHardBoss;
		default:
			Debug.LogError("Error!");
			return 0;
		}
	}

	/// <summary>
	/// Returns the best score for one stage; bossIdx runs 1 to 3. Any other difficulty or index
	/// gives 0, with no log.
	/// </summary>
	public int GetScore(int difficulty, int bossIdx)
	{		
		switch( difficulty )
		{
		case 1:
			if( bossIdx == 1 )
			{
				return maxScoreEasyBoss01;
			}
			else
				if( bossIdx == 2 )
				{
					return maxScoreEasyBoss02;
				}
				if( bossIdx == 3 )
				{
					return maxScoreEasyBoss03;
				}
			break;
		case 2:
			if( bossIdx == 1)
			{
				return maxScoreNormalBoss01;
			}
			else
			if( bossIdx == 2 )
			{
				return maxScoreNormalBoss02;
			}
			if( bossIdx == 3 )
			{
				return maxScoreNormalBoss03;
			}
			break;
		case 3:
			if( bossIdx == 1)
			{
				return maxScoreHardBoss01;
			}
			else
			if( bossIdx == 2 )
			{
				return maxScoreHardBoss02;
			}
			if( bossIdx == 3 )
			{
				return maxScoreHardBoss03;
			}
			break;
		default:
			return 0;
		}
		
		return 0;
	}

	/// <summary>
	/// Returns the attempt count for one stage, using the same 1 to 3 ranges as GetScore. An
	/// unknown difficulty logs an error, while an unknown bossIdx returns 0 silently.
	/// </summary>
	public int GetCount(int difficulty, int bossIdx)
	{		
		switch( difficulty )
		{
		case 1:
			if( bossIdx == 1)
			{
				return playEasyBoss01;
			}
			else
			if( bossIdx == 2 )
			{
				return playEasyBoss02;
			}
			if( bossIdx == 3 )
			{
				return playEasyBoss03;
			}
			break;
		case 2:
			if( bossIdx == 1)
			{
				return playNormalBoss01;
			}
			else
			if( bossIdx == 2 )
			{
				return playNormalBoss02;
			}
			if( bossIdx == 3 )
			{
				return playNormalBoss03;
			}
			break;
		case 3:
			if( bossIdx == 1)
			{
				return playHardBoss01;
			}
			else
			if( bossIdx == 2 )
			{
				return playHardBoss02;
			}
			if( bossIdx == 3 )
			{
				return playHardBoss03;
			}
			break;
		default:
			Debug.LogError( string.Format("Error! : {0}", difficulty));
			return 0;
		}

		return 0;
	}

}
