/// <summary>
/// Plain records for ranking screens. ArenaUserInfo holds one arena ranking entry with the Index
/// needed by reusable list cells, and RankingList holds a user's weekly boss play counts and
/// scores, with the score total available by difficulty.
/// </summary>
public class ArenaUserInfo : IReuseCellData
{
	public int Index { get; set; }
	public string sNo;
	public int rank;
	public int score;
	public int delegateUnitId;
	public string nickname;
}
public struct RankingList
{
	public int createWeek;
	public int playEasyBoss01;					
	public int playEasyBoss02;					
	public int playEasyBoss03;					
	public int totalPlayEasyBoss;					
	public int maxScoreEasyBoss01;					
	public int maxScoreEasyBoss02;					
	public int maxScoreEasyBoss03;					
	public int sumScoreEasyBoss;					
	public int playNormalBoss01;					
	public int playNormalBoss02;					
	public int playNormalBoss03;					
	public int totalPlayNormalBoss;					
	public int maxScoreNormalBoss01;					
	public int maxScoreNormalBoss02;					
	public int maxScoreNormalBoss03;					
	public int sumScoreNormalBoss;					
	public int playHardBoss01;					
	public int playHardBoss02;					
	public int playHardBoss03;					
	public int totalPlayHardBoss;					
	public int maxScoreHardBoss01;					
	public int maxScoreHardBoss02;					
	public int maxScoreHardBoss03;					
	public int sumScoreHardBoss;					
	public System.DateTime createDateEasyBoss;					
	public string nickname;					
	public string guildname;					
	public int userRank;					
	public int unitId;					
	public string sno;					
	/// <summary>
	/// Difficulty 1, 2 and 3 select the easy, normal and hard score sums. Any other value is logged
	/// as an error and gives 0.
	/// </summary>
	public int GetSumScore(int difficultyType)
	{
		switch(difficultyType)
		{
			case 1:
				return sumScoreEasyBoss;
			case 2:
				return sumScoreNormalBoss;
			case 3:
				return sumScoreHardBoss;
			default:
				UnityEngine.Debug.LogError(difficultyType);
				return 0;
		}
	}
}
