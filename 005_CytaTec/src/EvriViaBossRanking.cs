/*
 * Keeps the player's boss ranking and the total participant count for each difficulty in static
 * fields. Other screens, such as the score popup, read these through GetRanking, GetUserCount and
 * GetPercentage without needing an instance. The instance fields hold the ranking screen's
 * widgets, slot lists, a cache of ranking arrays keyed by int, its open and close times, and its
 * rank colours.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EvriViaBossRanking : EvriViaUI
{
    public static int totalUserCountEasy;
    public static int totalUserCountNormal;
    public static int totalUserCountHard;

    public static int userRankingEasy;
    public static int userRankingNormal;
    public static int userRankingHard;

	public EvriViaBossRanking_Slot _rankingSlot;
    public EvriViaBossRanking_ScorePopup _scorePopup;

	public UIGrid _slotGrid;

	public UILabel _labelMyRanking;
	public UILabel _labelPercent;
	public UILabel _labelMyScore;

	public UIToggle[] _toggle;

	public UIButton _button;
	public BoxCollider _btnCollider;

	public UISprite _spriteEnterBtn;
	public UILabel _labelEnterTime;
	public UILabel _labelEnterText;

    private bool _isUpdate = false;
    private bool isOpen = false;

	List<EvriViaBossRanking_Slot> _list = new List<EvriViaBossRanking_Slot>();
	List<EvriViaBossRanking_Slot> _listTemp = new List<EvriViaBossRanking_Slot>();
    Dictionary<int, RankingList[]> _dicRankingList = new Dictionary<int, RankingList[]>();

    DateTime _dateOpenTime     = new DateTime();
    DateTime _dateCloseTime    = new DateTime();

	/// <summary>
	/// Each colour array holds three entries, and _colorTop and _colorBot pair up by index.
	/// </summary>
	Color[] _colorTop = new Color[] {new Color(1f, 0.80784315f, 0.21960784f), new Color(0.9137255f, 0.9137255f, 0.9137255f), new Color(0.83137256f, 0.61960787f, 0.39607844f)};
	Color[] _colorBot = new Color[] {new Color(0.8039216f, 0.5529412f, 0.30980393f), new Color(0.7019608f, 0.68235296f, 0.65882355f), new Color(0.6313726f, 0.45882353f, 0.34117648f)};
	Color _colorEtc = new Color(0.74509805f, 0.6313726f, 0.3529412f);

    #region Static method

    /// <summary>
    /// An unknown difficulty logs an error and returns 0. GetPercentage treats 0 as unranked and
    /// shows "-".
    /// </summary>
    public static int GetRanking(int difficulty)
    {
        switch (difficulty)
        {
            case (int)Difficulty.EASY: return userRankingEasy;
            case (int)Difficulty.NORMAL: return userRankingNormal;
            case (int)Difficulty.HARD: return userRankingHard;
        }

        Debug.LogError("Error!");

        return 0;
    }

    public static int GetUserCount(int difficulty)
    {
        switch (difficulty)
        {
            case (int)Difficulty.EASY: return totalUserCountEasy;
            case (int)Difficulty.NORMAL: return totalUserCountNormal;
            case (int)Difficulty.HARD: return totalUserCountHard;
        }

        Debug.LogError("Error!");

        return 0;
    }

    /// <summary>
    /// The percentile is (ranking - 1) / userCount * 100, shown with up to two decimals. For
    /// example, rank 51 of 200 gives 25% and rank 1 gives 0%. A ranking of 0 returns "-", and a
    /// user count of 0 or 1 gives "0%".
    /// </summary>
    public static string GetPercentage(int difficulty)
    {
        int userCount = GetUserCount(difficulty);
        int ranking = GetRanking(difficulty);

        if (ranking == 0)
            return "-";

        float percentage = 0f;
        if (userCount > 1)
            percentage = (float)(ranking - 1) / (float)userCount * 100;

        return string.Format("{0:0.##}%", percentage);
    }

    #endregion
}
