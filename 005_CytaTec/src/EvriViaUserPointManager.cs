/*
 * Keeps a client-side clock in Unix seconds and uses it to regenerate stamina and arena points and
 * to count down to daily, weekly and dungeon reset times. A caller seeds the clock through one of
 * the Init overloads. A hidden component, created on first access and kept across scenes, then
 * advances the clock each frame in Update and runs _UpdateTimer. _UpdateTimer compares the clock
 * with the stored stamina, arena and booster timestamps and writes charged points back to
 * DataManager. It also raises dirty flags and consumes them in the same pass by refreshing the top
 * bar and any open screens that embed one. Reset targets come from GetNextTargetTime and
 * RefreshDate, and the remaining-time values are recomputed from them every frame.
 */
using System;
using UnityEngine;

public class EvriViaUserPointManager : MonoBehaviour
{
	public const float CHARGE_TIME_STAMINA = 60.0f * 3;		//스테미너 충전 시간이 3분
	public const float CHARGE_TIME_ARENA = 60.0f * 30;		//아레나는 30분당 1개씩 충전
	/// <summary>
	/// Grace in seconds subtracted from every elapsed stamina and arena interval, so a point
	/// charges two seconds after the stored time plus the charge period.
	/// </summary>
	public const int DELTA_TIME = 2;

	/// <summary>
	/// Backing field for the lazily created singleton; the static accessors below go through
	/// sharedInstance, so the first read of any of them creates the component.
	/// </summary>
	private static EvriViaUserPointManager _sharedInstance = null;

	/// <summary>
	/// Seconds accumulated toward the next stamina point; once logged in it stays below 180 while
	/// charging and is reset to 0 while stamina is full.
	/// </summary>
	private float _currentStaminaTime;
	private float _currentArenaTime;

	static EvriViaUserPointManager sharedInstance
	{
		get
		{
			if (_sharedInstance == null)
			{
				// The object is hidden from the hierarchy and inspector and survives scene loads,
				// so a single clock keeps running across scenes.
				GameObject go = new GameObject("EvriViaUserPointManager");
				go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
				DontDestroyOnLoad(go);
				_sharedInstance = go.AddComponent<EvriViaUserPointManager>();
			}
			return _sharedInstance;
		}
	}

	public static float currentStaminaTime
	{
		get { return sharedInstance._currentStaminaTime; }
	}

	public static float currentArenaTime
	{
		get { return sharedInstance._currentArenaTime; }
	}

	/// <summary>
	/// Each remain value holds the seconds left until its matching reset timestamp, which is in
	/// Unix seconds; _UpdateTimer recomputes the remain values every frame.
	/// </summary>
	public static float remainClassDungeonTime { get; set; }
	public static long resetClassDungeonTime { get; set; }

	public static float remainJewelDungeonTime { get; set; }
	public static long resetJewelDungeonTime { get; set; }

	public static float remainTodayTime { get; set; }
	public static long resetTodayTime { get; set; }

	public static float remainWeekendTime { get; set; }
	public static long resetWeekendTime { get; set; }

	public static double remainDimensionTime { get; set; }
	public static long resetDimensionTime { get; private set; }

	public static double currentDate
	{
		get
		{
			return sharedInstance._currentDate;
		}
	}

	/// <summary>
	/// Seconds since the Unix epoch, seeded by Init and advanced by Update, so fractional seconds
	/// accumulate from frame deltas.
	/// </summary>
	private double _currentDate;

	public static int dayOfWeek
	{
		get
		{
			// DayOfWeek numbers Sunday as 0 through Saturday as 6.
			return (int)dateTime.DayOfWeek;
		}
	}

	public static DateTime dateTime
	{
		get
		{
			// The seconds are truncated to whole values and the result has unspecified Kind, which
			// _GetTimestamp handles when converting back.
			DateTime returnDate = new DateTime(1970, 1, 1, 0, 0, 0);
			returnDate = returnDate.AddSeconds((long)EvriViaUserPointManager.currentDate);
			return returnDate;
		}
	}

	private bool _shouldChangeUIStamina;
	private bool _shouldChangeUIStaminaTimer;
	private bool _shouldChangeUIArena;
	private bool _shouldChangeUIArenaTimer;

	private void _Init(long currentDate)
	{

	if (Global.useDebugLog)
	{
		Debug.Log(string.Format("UserPointManager._Init({0}) : Initializing...", currentDate));
	}
		// The clock must be set first because the raid, special dungeon and RefreshDate
		// calculations below all read dateTime from it.
		_currentDate = currentDate;
		GdDungeonLimitedRank[] raids = DataManager.instance.GdDungeonLimitedRankInfo.list;

		if(raids != null)
		{
			// If several raid entries exist, the last one in the list decides the reset time.
			foreach(GdDungeonLimitedRank r in raids)
			{
				if(r.dungeonType == (int)eDungeonType.RAID)
				{
					resetDimensionTime = GetNextTargetTime(r.resetHour);
					remainDimensionTime = (float)(resetDimensionTime - _currentDate);
				}
			}
		}

		InitSpecialDungeon(currentDate);

		RefreshDate();

		if (Global.LoginCheck)
		{
			// 스피드핵 잡기 위해 새로운 시간 기준으로 포인트 갱신
			_UpdateTimer();
			// Prefers the common top bar and falls back to the adventure variant; either may be
			// absent.
			EvriViaCommonTopUI tUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI> (EvriViaUIManager.Kind.Common_CommonTop);
			if(tUI == null)
			{
				tUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
			}

			if (tUI != null)
			{ // UI를 갱신
				tUI.RefreshStamina ();
				tUI.RefreshStaminaTimer ();
				tUI.RefreshArenaPoint (false);
				tUI.RefreshArenaTimer ();
			}
		}
	}

	public static void InitSpecialDungeon(DateTime currentDate)
	{
		InitSpecialDungeon(_GetTimestamp(currentDate));
	}
	/// <summary>
	/// The target time comes from the manager's clock through GetNextTargetTime, and the argument
	/// is used only in the subtraction for the remaining time.
	/// </summary>
	public static void InitSpecialDungeon(long currentDate)
	{
		GdSpecialDungeonSchedule[] specialDungeonList = DataManager.instance.GdSpecialDungeonScheduleInfo.list;
		if (specialDungeonList != null)
		{
			foreach(GdSpecialDungeonSchedule d in specialDungeonList)
			{
				// The reset hour is the text of endTime before the first colon, so an end time of
				// 22:00 targets the next 22:00; int.Parse throws if that text is not numeric. For
				// each dungeon type the last matching entry wins.
				if(d.dungeonType == (int)eDungeonType.GOLD && d.startType == (int)eDungeonStartType.TIME)
				{
					resetJewelDungeonTime = GetNextTargetTime(int.Parse(d.endTime.Split(':')[0]));
					remainJewelDungeonTime = resetJewelDungeonTime - currentDate;
				}
				else if(d.dungeonType == (int)eDungeonType.CLASS && d.startType == (int)eDungeonStartType.TIME)
				{
					resetClassDungeonTime = GetNextTargetTime(int.Parse(d.endTime.Split(':')[0]));
					remainClassDungeonTime = resetClassDungeonTime - currentDate;
				}
			}
		}
	}

	public static void Init(long currentDate)
	{
		sharedInstance._Init(currentDate);
	}

	public static void Init(DateTime currentDate)
	{
		Init(_GetTimestamp(currentDate));
	}

	public static void Init(string currentDate)
	{
		DateTime result;
		// Null, empty or unparsable strings are ignored, leaving the clock and timers unchanged;
		// parsing follows the current culture.
		if (!string.IsNullOrEmpty(currentDate) && DateTime.TryParse(currentDate, out result))
		{
			Init(result);
		}
	}

	private static long _GetTimestamp(DateTime dateTime)
	{
		// The epoch takes the argument's Kind so the subtraction does not mix kinds; the
		// fractional part is truncated toward zero.
		return (long)(dateTime - new DateTime(1970, 1, 1, 0, 0, 0, dateTime.Kind)).TotalSeconds;
	}

	public static long GetTimestamp(DateTime dateTime)
	{
		return _GetTimestamp(dateTime);
	}

	/// <summary>
	/// At 14:30, hour 5 gives tomorrow 05:00 and hour 20 gives today 20:00; at exactly 20:00, hour
	/// 20 moves to tomorrow because the comparison is &gt;=. Hours outside 0 to 23 make the
	/// DateTime constructor throw.
	/// </summary>
	public static long GetNextTargetTime(int hour)
	{
		DateTime tmpTime = dateTime;
		if(dateTime.Hour >= hour)
		{
			tmpTime = tmpTime.AddDays(1);
			tmpTime = new DateTime(tmpTime.Year, tmpTime.Month, tmpTime.Day, hour,0,0, 0);
		}
		else
		{
			tmpTime = new DateTime(tmpTime.Year, tmpTime.Month, tmpTime.Day, hour, 0, 0, 0);
		}
		return _GetTimestamp(tmpTime);
	}

	public static void RefreshDate()
	{
		// 어제 자정 기준으로 계산 후 1을 더함
		DateTime tmpTime = dateTime;
		tmpTime = tmpTime.AddDays(-1);

		System.Globalization.CultureInfo ciCurr = System.Threading.Thread.CurrentThread.CurrentCulture;
		DayOfWeek firstDay = ciCurr.DateTimeFormat.FirstDayOfWeek;
		DayOfWeek currentDay = ciCurr.Calendar.GetDayOfWeek (tmpTime);
		// diff counts days from the culture's first weekday to yesterday. With a Sunday-first
		// culture on a Wednesday, yesterday is Tuesday and diff is 2. That makes todayDate Monday
		// and weekendDate Sunday midnight, so the weekly reset is the following Monday 00:00.
		int diff = ((int)currentDay - (int)firstDay + 7) % 7;

		DateTime todayDate = tmpTime.AddDays(-diff + 1);
		DateTime weekendDate = todayDate.AddDays (6);
		weekendDate = new DateTime (weekendDate.Year, weekendDate.Month, weekendDate.Day, 0, 0, 0, 0);

		tmpTime = tmpTime.AddDays(1);
		// Adding the day back returns to the current date, so the daily reset is always the coming
		// midnight.
		DateTime tmpDate = new DateTime (tmpTime.Year, tmpTime.Month, tmpTime.Day, 0, 0, 0, 0);

		resetWeekendTime = _GetTimestamp(weekendDate.AddDays(1));
		remainWeekendTime = (float)(resetWeekendTime - EvriViaUserPointManager.currentDate);

		resetTodayTime = _GetTimestamp(tmpDate.AddDays(1));
		remainTodayTime = (float)(resetTodayTime - EvriViaUserPointManager.currentDate);
	}

	public void Update()
	{
		// The timer runs on the current clock before advancing it; the unscaled delta keeps the
		// clock moving when Time.timeScale is 0.
		_UpdateTimer();
		_currentDate += Time.unscaledDeltaTime;
	}

	private void _UpdateTimer()
	{
		// Point and booster timing is skipped until a user serial number is loaded, but the UI
		// flags and countdowns below still run.
		if (string.IsNullOrEmpty(DataManager.instance.UdUserInfo.sNo) == false)
		{
			UdStamina stamina = DataManager.instance.UdStaminaInfo;
			UdBooster booster = DataManager.instance.UdBoosterInfo;
			// 최대 스테미나 체크
			int staminaMax = stamina.staminaPoint;
			int arenaMax = 5;

			if (Global.LoginCheck)
			{
				staminaMax = DataManager.instance.GetStaminaMax();
				//미니게임에 이용된 아레나는 회복해줄 필요 없음.
			}


			// 스테미나 타이머 계산
			bool isDirty = false;
			// Before login the elapsed time is still tracked for display, but points are charged
			// only when logged in.
			if (Global.LoginCheck == false || stamina.staminaPoint < staminaMax)
			{
				float before = _currentStaminaTime;
				//「now」 - 「staminaTime」 - 「StaminaPointDeltaTime」(2초)
				float diffTime = (float)(currentDate - _GetTimestamp(stamina.staminaTime)) - DELTA_TIME;

				_currentStaminaTime = Mathf.Max(0, diffTime);
				// The timer label refreshes only when the whole-second part changes: 12.3 to 12.9
				// does not refresh, but 12.9 to 13.1 does.
				_shouldChangeUIStaminaTimer = (Mathf.FloorToInt(_currentStaminaTime) - Mathf.FloorToInt(before)) != 0;
				if (Global.LoginCheck)
				{
					// Each loop consumes one period and moves staminaTime forward by the same
					// amount, so the next frame starts from the leftover. With 398 seconds
					// elapsed, two points are added and staminaTime advances 360 seconds, so the
					// next frame measures about 38. At the cap the loop still consumes periods but
					// changes nothing.
					while (_currentStaminaTime >= CHARGE_TIME_STAMINA)
					{
						_currentStaminaTime = _currentStaminaTime - CHARGE_TIME_STAMINA;
						// 최대 스테미나보다 넘어가지 않게
						int nextStaminaPoint = Mathf.Min(stamina.staminaPoint + 1, staminaMax);
						if (stamina.staminaPoint < nextStaminaPoint)
						{
							stamina.staminaPoint = nextStaminaPoint;
							//1회당 tmpStaminaTime(3분) 만큼 staminaTime에 더하고
							stamina.staminaTime = stamina.staminaTime.AddSeconds(CHARGE_TIME_STAMINA);
							isDirty = true;
							_shouldChangeUIStamina = true;
							_shouldChangeUIStaminaTimer = true;
						}
					}
				}
			}
			else
			{
				_currentStaminaTime = 0;
			}

			if(booster.goldBooster > 0 )
			{
				// A booster ends only once the clock is at least a whole second past its time,
				// because of the int truncation; only the amount is cleared.
				int elpasedTime = (int)(currentDate - _GetTimestamp(booster.goldBoosterTime));
				if(elpasedTime > 0)
				{
					DataManager.instance.UdBoosterInfo.goldBooster = 0;
				}
			}

			if (booster.expBooster > 0)
			{
				int elpasedTime = (int)(currentDate - _GetTimestamp(booster.expBoosterTime));
				if (elpasedTime > 0)
				{
					DataManager.instance.UdBoosterInfo.expBooster = 0;
				}
			}

			//목표 포인트까지 차지 않는 경우 처리
			if (Global.LoginCheck == false || stamina.arenaPoint < arenaMax)
			{
				float before = _currentArenaTime;
				//「now」 - 「arenaTime」 - 「StaminaPointDeltaTime」(2초)
				float diffTime = (float)(currentDate - _GetTimestamp(stamina.arenaTime)) - DELTA_TIME;

				_currentArenaTime = Mathf.Max(0, diffTime);
				_shouldChangeUIArenaTimer = (Mathf.FloorToInt(_currentArenaTime) - Mathf.FloorToInt(before)) != 0;

				if (Global.LoginCheck)
				{
					while (_currentArenaTime >= CHARGE_TIME_ARENA)
					{
						_currentArenaTime = _currentArenaTime - CHARGE_TIME_ARENA;
						// 최대 아레나 포인트보다 넘어가지 않게
						int nextArenaPoint = Mathf.Min(stamina.arenaPoint + 1, arenaMax);
						if (stamina.arenaPoint < nextArenaPoint)
						{
							stamina.arenaPoint = nextArenaPoint;
							//1회당 30분 만큼 arenaTime에 더하고
							stamina.arenaTime = stamina.arenaTime.AddSeconds(CHARGE_TIME_ARENA);
							isDirty = true;
							_shouldChangeUIArena = true;
							_shouldChangeUIArenaTimer = true;
						}
					}
				}
			}
			else
			{
				_currentArenaTime = 0;
			}

			// 데이터 저장
			if (isDirty)
			{
				// Written back only when a point was charged, so frames without a charge leave
				// DataManager's stamina entry alone.
				DataManager.instance.UdStaminaInfo = stamina;
			}
		}
		bool updateStamina = false;
		bool updateStaminaTimer = false;
		bool updateArena = false;
		bool updateArenaTimer = false;

		// UI 갱신
		EvriViaCommonTopUI tUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI> (EvriViaUIManager.Kind.Common_CommonTop);
		if(tUI == null)
		{
			tUI = EvriViaUIManager.Inst.GetUI<EvriViaCommonTopUI>(EvriViaUIManager.Kind.CommonTopAdventure);
		}
		EvriViaSpDungeon spDungeonUI = EvriViaUIManager.Inst.GetUI<EvriViaSpDungeon>(EvriViaUIManager.Kind.SPDungeon);
		EvriViaUIMission missionUI = EvriViaUIManager.Inst.GetUI<EvriViaUIMission>(EvriViaUIManager.Kind.Mission);
		EvriViaBossDungeon gaiaDungeonUI = EvriViaUIManager.Inst.GetUI<EvriViaBossDungeon>(EvriViaUIManager.Kind.SpecialStage_BossDungeon);
		EvriViaPost postUI = EvriViaUIManager.Inst.GetUI<EvriViaPost>(EvriViaUIManager.Kind.Post);

		// Stamina changes also refresh the embedded top bars of the special dungeon, mission and
		// post screens while they are active; arena changes refresh only the shared top bar.
		if (_shouldChangeUIStamina)
		{
			if (spDungeonUI != null && spDungeonUI.gameObject.activeSelf)
			{
				spDungeonUI.commonTop.RefreshStamina(false);
			}
			if(missionUI != null && missionUI.gameObject.activeSelf)
			{
				missionUI.commonTop.RefreshStamina(false);
			}
			if (postUI != null && postUI.gameObject.activeSelf)
			{
				postUI.commonTop.RefreshStamina(false);
			}

			if (tUI != null)
				tUI.RefreshStamina ();
			updateStamina = true;
		}
		if (_shouldChangeUIStaminaTimer)
		{
			if (spDungeonUI != null && spDungeonUI.gameObject.activeSelf)
			{
				spDungeonUI.commonTop.RefreshStaminaTimer();
			}
			if (missionUI != null && missionUI.gameObject.activeSelf)
			{
				missionUI.commonTop.RefreshStaminaTimer();
			}
			if (postUI != null && postUI.gameObject.activeSelf)
			{
				postUI.commonTop.RefreshStaminaTimer();
			}

			if (tUI != null)
				tUI.RefreshStaminaTimer ();

			updateStaminaTimer = true;
		}

		if (_shouldChangeUIArenaTimer)
		{
			if (tUI != null)
				tUI.RefreshArenaTimer();
			updateArenaTimer = true;
		}


		if (_shouldChangeUIArena)
		{
			if (tUI != null)
				tUI.RefreshArenaPoint (false);

			updateArena = true;
		}


		// Each flag is cleared once handled, even when no top bar exists, so a change triggers one
		// refresh attempt.
		if (updateStamina) {
			_shouldChangeUIStamina = false;
		}
		if (updateStaminaTimer) {
			_shouldChangeUIStaminaTimer = false;
		}
		if (updateArena) {
			_shouldChangeUIArena = false;
		}
		if (updateArenaTimer) {
			_shouldChangeUIArenaTimer = false;
		}

		// 잠긴 던전 시간 갱신
		if(remainJewelDungeonTime > 0)
		{
			remainJewelDungeonTime = (float)(resetJewelDungeonTime - _currentDate);
		}
		if (remainClassDungeonTime > 0)
		{
			remainClassDungeonTime = (float)(resetClassDungeonTime - _currentDate);
		}
		if (remainDimensionTime > 0)
		{
			remainDimensionTime = (float)(resetDimensionTime - _currentDate);
		}

		// RefreshDate runs only while no weekly timestamp is set; the weekly reset is also
		// recomputed whenever the daily branch below calls RefreshDate.
		if(resetWeekendTime > 0)
		{
			remainWeekendTime = (float)(resetWeekendTime - currentDate);
		}
		else
		{
			RefreshDate();
		}

		// When the day runs out, RefreshDate moves both resets forward: the daily one to the next
		// midnight and the weekly one to the next week boundary.
		if(remainTodayTime > 0)
		{
			remainTodayTime = (float)(resetTodayTime - currentDate);
		}
		else
		{
			RefreshDate();
		}
	}

}
