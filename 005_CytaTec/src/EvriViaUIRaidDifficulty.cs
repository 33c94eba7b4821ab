/*
 * Picks a raid difficulty and counts down to the dungeon's next end time. EnterNormal, EnterHard
 * and EnterHell pass 1, 2 and 3 as the key into info.raidDungeonData, set the raid stage, and
 * switch the parent to its Info panel. SetDungeonDate chooses the first of three end times still
 * after info.date as the target and either shows the closed text or turns on the countdown. Update
 * then refreshes the countdown every frame until the time runs out.
 */
using UnityEngine;

/// <summary>
/// 신규 레이드 난이도 선택
/// </summary>
public class EvriViaUIRaidDifficulty : EvriViaUI
{
	public EvriViaUIRaid info;

	public UILabel timeLabel;
	public UILabel titleLabel;

	private GdRaidDungeon _dugeonData;
	private long _targetTime;
	private double _remainTime;
	private bool _timeCheck;

	public void EnterNormal()
	{
		OpenInfoPanel(1);
	}

	public void EnterHard()
	{
		OpenInfoPanel(2);
	}

	public void EnterHell()
	{
		OpenInfoPanel(3);
	}

	private void OpenInfoPanel(int difficulty)
	{
		if(info != null)
		{
			Global.SetModeStageID(GameMode.Raid, info.raidId, info.raidDungeonData[difficulty].id);
			EvriViaUI ui = info.ShowSubPanel(EvriViaUIRaid.State.Info);
		}
	}

	public override void Show ()
	{
		base.Show ();
		// Reapplies the data last given to SetDungeonDate, so the remaining time is recomputed
		// each time the panel is shown.
		SetDungeonDate(_dugeonData);
	}

	public void SetDungeonDate(GdRaidDungeon dugeonData)
	{
		_dugeonData = dugeonData;

		// If none of the three end times is after info.date, _targetTime keeps its previous value.
		if(dugeonData.endTime01 > info.date)
		{
			_targetTime = EvriViaUserPointManager.GetTimestamp(dugeonData.endTime01);
		}
		else if(dugeonData.endTime02 > info.date)
		{
			_targetTime = EvriViaUserPointManager.GetTimestamp(dugeonData.endTime02);
		}
		else if(dugeonData.endTime03 > info.date)
		{
			_targetTime = EvriViaUserPointManager.GetTimestamp(dugeonData.endTime03);
		}

		_remainTime = _targetTime - EvriViaUserPointManager.currentDate;

		if(timeLabel != null && _remainTime <= 0d)
		{
			timeLabel.text = LocalizationManager.GT_Etc("special_closed", false);
		}

		// This flag gates the countdown in Update; it is cleared once the remaining time reaches
		// zero.
		_timeCheck = _remainTime > 0d ? true : false;

		// The id is padded to two digits, so id 7 looks up "raid_dungeon_title_07".
		titleLabel.text = LocalizationManager.GT_Etc(string.Format("raid_dungeon_title_{0:00}", dugeonData.id), false);
	}

	void Update()
	{
		if(_timeCheck && timeLabel != null)
		{
			_remainTime = _targetTime - EvriViaUserPointManager.currentDate;
			if(_remainTime > 0d)
			{
				timeLabel.text = 
					string.Format(
					LocalizationManager.GT_Etc("special_remain_time", false),
					GlobalFunc.GetInstance().getHourTime((int)_remainTime));
			}
			else
			{
				timeLabel.text = LocalizationManager.GT_Etc("special_closed", false);
				_timeCheck = false;
			}
		}
	}
}
