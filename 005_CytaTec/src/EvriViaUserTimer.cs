/*
 * Drives a countdown label, and optionally a fill sprite, every frame for the timer type chosen in
 * Set. Set stores the time window and end callback, resolves the rank needed to enter, and writes
 * an open or closed label. The rank comes from the dungeon rank table for class and dimension
 * types, otherwise from the rank argument. Update reads the remaining seconds either from
 * EvriViaUserPointManager's shared values or as _endTime minus its current date, then formats
 * them. What happens when no time remains depends on the type.
 */
using UnityEngine;
using System;

public class EvriViaUserTimer : MonoBehaviour
{
	public enum TimerType
	{
		CustomDungeon = 0,
		ClassDungeon,
		JewelDungeon,
		GoldDungeon,
		EventDungeon,
		Dimension,
		Raid,
		Today,
		Weekend,
		Custom,
	}

	public TimerType type = TimerType.ClassDungeon;
	public bool run;
	public UILabel label;
	public int limitedRank;
	public UISprite progress;

	double _remainTime;
	double _startTime;
	double _endTime;
	/// <summary>
	/// _endTime minus _startTime, used as the denominator for the Custom and dungeon progress
	/// fills.
	/// </summary>
	double _totalTime;
	Action _onEnd;

	/// <summary>
	/// 7 × 86400, the denominator for the Weekend fill.
	/// </summary>
	long _weekToSecond = 604800;	// seconds
	long _dayToSecond = 86400;		// seconds

	void Awake()
	{
		// Falls back to a UILabel on the same object when none is assigned.
		if(label == null)
			label = transform.GetComponent<UILabel>();
	}

	public void Set(TimerType type, bool run = true, double startTime = 0, double endTime = 0, UILabel newLabel = null, int rank = 0, Action onEnd = null)
	{
		this.run = run;
		_startTime = startTime;
		_endTime = endTime;
		_totalTime = endTime - startTime;
		_onEnd = onEnd;

		if(newLabel != null)
			label = newLabel;

		this.type = type;

		int dungeonType = 0;
		// Only class and dimension timers take their rank limit from the table, with keys 1 and 2;
		// other types use the rank argument.
		switch(type)
		{
		case TimerType.ClassDungeon: dungeonType = 1; break;
		case TimerType.Dimension: dungeonType = 2; break;
		}

		if(dungeonType != 0)
		{
			var dungeon = GdDungeonLimitedRank.GetData(dungeonType);
			limitedRank = dungeon.limitedRank;
		}
		else
		{
			limitedRank = rank;
		}

		if(DataManager.instance.UdUserInfo.userRank >= limitedRank)
		{
			label.text = LocalizationManager.GT_Etc("special_open");
		}
		else
		{
			label.text = LocalizationManager.GT_Etc("special_closed");

			// Dimension인 경우에는 아예 끈다.
			if(type == TimerType.Dimension)
				this.run = false;
		}
	}

	void Update()
	{
		// Stopped timers and timers without a label do no work.
		if (!run)
			return;

		if (label == null)
			return;

		if(type == TimerType.Dimension)
		{
			_remainTime = EvriViaUserPointManager.remainDimensionTime;
			
			if (_remainTime > 0f)
			{
				label.text = string.Format(LocalizationManager.GT_Etc("special_remain_time"), GlobalFunc.GetInstance().getHourTime((int)_remainTime));
			}
			else
			{
				// When the dimension time is over, the label falls back to the open or closed text
				// by rank.
				if(DataManager.instance.UdUserInfo.userRank >= limitedRank)
				{
					label.text = LocalizationManager.GT_Etc("special_open");
				}
				else
				{
					label.text = LocalizationManager.GT_Etc("special_closed");
				}
			}
		}
		else if(type == TimerType.Raid)
		{
			// Raid counts down to _endTime and calls onEnd once when it reaches zero.
			_remainTime = _endTime - EvriViaUserPointManager.currentDate;
			if (_remainTime > 0f)
			{
				label.text = GlobalFunc.GetInstance().getHourTime((int)_remainTime);
			}
			else
			{
				run = false;
				if(_onEnd != null)
					_onEnd();
			}
		}
		else if(type == TimerType.Today)
		{
			_remainTime = EvriViaUserPointManager.remainTodayTime;
			// The label only changes while time remains, but the fill is updated every frame, e.g.
			// 43200 seconds left gives a fill of 0.5.
			if(_remainTime > 0f)
				label.text = string.Format("{0} {1}", LocalizationManager.GT_Etc("dimension_time_remained"), GlobalFunc.GetTimeToString((int)_remainTime, true));

			// 프로그레스바 설정
			if(progress != null)
			{
				float ratio = (float)_remainTime / _dayToSecond;
				progress.fillAmount = ratio;
			}
		}
		else if(type == TimerType.Weekend)
		{
			_remainTime = EvriViaUserPointManager.remainWeekendTime;
			if(_remainTime > 0f)
				label.text = string.Format("{0} {1}", LocalizationManager.GT_Etc("dimension_time_remained"), GlobalFunc.GetTimeToString((int)_remainTime, true));

			// 프로그레스바 설정
			if(progress != null)
			{
				// The fill is the share of a week left, e.g. 302400 seconds gives 0.5.
				float ratio = (float)_remainTime / _weekToSecond;
				progress.fillAmount = ratio;
			}
		}
		else if(type == TimerType.Custom)
		{
			_remainTime = _endTime - EvriViaUserPointManager.currentDate;
			// At zero, the Custom label keeps its last text and run stays true.
			if (_remainTime > 0f)
			{
				label.text = GlobalFunc.GetInstance().getHourTime((int)_remainTime);

				// 프로그레스바 설정
				if(progress != null)
				{
					// E.g. a 3600-second window with 900 seconds left gives a fill of 0.25.
					progress.fillAmount = (float)(_remainTime / _totalTime);
				}
			}
		}
		else
		{
			if(type == TimerType.EventDungeon)
				_remainTime = _endTime - EvriViaUserPointManager.currentDate;
			else if(type == TimerType.JewelDungeon)
				_remainTime = EvriViaUserPointManager.remainJewelDungeonTime;
			else if(type == TimerType.ClassDungeon)
				_remainTime = EvriViaUserPointManager.remainClassDungeonTime;
			else if(type == TimerType.CustomDungeon)
				_remainTime = _endTime - EvriViaUserPointManager.currentDate;

			// Dungeon timers show the closed text once no time remains.
			if (_remainTime > 0f)
			{
				label.text = GlobalFunc.GetInstance().getHourTime((int)_remainTime);

				// 프로그레스바 설정
				if(progress != null)
				{
					progress.fillAmount = (float)(_remainTime / _totalTime);
				}
			}
			else
			{
				label.text = LocalizationManager.GT_Etc("special_closed");
			}
		}
	}
}
