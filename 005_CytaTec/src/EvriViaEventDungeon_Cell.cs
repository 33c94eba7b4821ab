/*
 * One schedule entry in the event dungeon list. Set fills its title, text and background from
 * localized stage strings keyed by the schedule id, then UpdateTimer runs from Set and on every
 * frame through Update. UpdateTimer decides whether the schedule is open, colors the gauge and
 * shows a countdown; once the date range has ended, it hides the entry instead. Open means today
 * lies within the date range and the current time lies within the daily window. A click opens the
 * detail panel for the schedule only while it is open.
 */
using UnityEngine;
using System;

public class EvriViaEventDungeon_Cell : MonoBehaviour {

	public UILabel		labelName;			// name
	public UILabel		labelText;			// text
	public UILabel		labelOpenTime;		// open time
	public UISprite		spriteOpenGauge;	// color
	public UI2DSprite	spriteBG;

	private bool isOpen = false;
	private GdSpecialDungeonSchedule gdSpecialDungeonSchedule;

	private Color colorClose	= new Color(193f / 255f, 26f / 255f, 26f / 255f);
	private Color colorOpen		= new Color(33f / 255f, 200f / 255f, 152f / 255f);
	#region unity method
		
	// Use this for initialization
	void Start () {
		// The click handler is registered in Start, when the object first becomes active.
		UIEventListener.Get(this.gameObject).onClick = OnClickObj;
	}
	
	#endregion
	
	#region Auxiliary function
	
	public void Set(GdSpecialDungeonSchedule data)
	{
		gdSpecialDungeonSchedule = data;

		string keyID = string.Format("event_{0}", data.id);
		
		// title
		string	title			= LocalizationManager.GT_Stage(keyID, 0);
		// A lookup result of "0" is treated as a missing string and shown empty.
		labelName.text			= title.Equals("0") ? string.Empty : title;		
		
		// text
		string	text			= LocalizationManager.GT_Stage(keyID, 1);
		labelText.text			= text.Equals("0") ? string.Empty : text;				

		// bg
		string spriteName		= LocalizationManager.GT_Stage(keyID, 2);
		spriteBG.sprite2D = EvriViaResourceManager.LoadSpriteFromAtlasEventDungeon(spriteName);
		
		UpdateTimer();
	}
	
	private void UpdateTimer()
	{
		string	time			= string.Empty;
		
		// 기간을 체크
		DateTime	startDate	= gdSpecialDungeonSchedule.startDayDate;
		DateTime	endDate		= gdSpecialDungeonSchedule.endDayDate;
		// Dates are cut to midnight so the range check compares whole days.
		startDate				= new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
		endDate					= new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0);
		
		DateTime	startTime	= gdSpecialDungeonSchedule.startTimeDate;
		DateTime	endTime		= gdSpecialDungeonSchedule.endTimeDate;
				
		// Equal start and end days mean no date limit.
		if (startDate == endDate)
		{
			isOpen = true;
		}
		else
		{
			DateTime currentDate = EvriViaUserPointManager.dateTime;
			currentDate	= new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 0, 0, 0);
            
			isOpen = (startDate <= currentDate) && (currentDate <= endDate);
		}
		
		// Within the date range, the time of day must also fall in the schedule's window, unless
		// the start and end times are equal.
		if (isOpen)
		{
			// 날짜 체크
			if (startTime == endTime)
			{
				isOpen = true;
			}
			else
			{
				TimeSpan	currentTime		= new TimeSpan(EvriViaUserPointManager.dateTime.Hour, EvriViaUserPointManager.dateTime.Minute, EvriViaUserPointManager.dateTime.Second);
				isOpen	= (gdSpecialDungeonSchedule.startTimespan <= currentTime) && (currentTime <= gdSpecialDungeonSchedule.endTimespan);
			}			
		}
		
		TimeSpan	time2;
		DateTime	date2;
		string		stateText	= string.Empty;
		int			count		= 0;
		
		if (isOpen)
		{
			spriteOpenGauge.color = colorOpen;
			// Open: counts down to the end day at the end time of day.
			date2 = endDate;
			date2 = date2.AddHours(endTime.Hour);
			date2 = date2.AddMinutes(endTime.Minute);
			date2 = date2.AddSeconds(endTime.Second);
			
			stateText = LocalizationManager.GT_Etc("bossdungeon_open_text");
		}
		else
		{
			spriteOpenGauge.color = colorClose;
			// Closed: targets the start time on the start day, or on today if the start day has
			// passed; if that moment has already passed, it targets the next day. Example: now
			// 15:00 with start 10:00 gives tomorrow 10:00, 19 hours away.
			date2 = startDate;
			if (date2 < EvriViaUserPointManager.dateTime.Date)
			{
				date2 = EvriViaUserPointManager.dateTime.Date;
			}
			date2 = date2.AddHours(startTime.Hour);
			date2 = date2.AddMinutes(startTime.Minute);
			date2 = date2.AddSeconds(startTime.Second);			

			if (date2 < EvriViaUserPointManager.dateTime)
			{
				date2 = date2.AddDays(1);
			}
			stateText = LocalizationManager.GT_Etc("bossdungeon_close_text");

			// 끝까지 종료되었으면, 안보이도록 함
			if (startDate != endDate && endDate < EvriViaUserPointManager.dateTime.Date)
			{
				// Once the date range has ended, the entry hides, the category list repositions to
				// close the gap, and the label is not updated.
				this.gameObject.SetActive(false);

				EvriViaEventDungeon eventUI	= EvriViaUIManager.Inst.GetUI<EvriViaEventDungeon>(EvriViaUIManager.Kind.EventDungeonCategory);
				if (eventUI != null)
				{
					eventUI.Reposition();
				}
				
				return;
			}
		}
		
		time2	= date2 - EvriViaUserPointManager.dateTime;
		time	= string.Empty;		
		
		// Nonzero days, hours and minutes are shown; seconds appear only when fewer than two of
		// those were shown. For example, 5h 0m 12s shows hours and seconds, while 1d 2h 3m 4s
		// drops seconds.
		if (time2.Days != 0)
		{
			time	+= string.Format("{0}{1} ", time2.Days, LocalizationManager.GT_Etc("413"));
			count	= count + 1;
		}
		
		if (time2.Hours != 0)
		{
			time	+= string.Format("{0}{1} ", time2.Hours, LocalizationManager.GT_Etc("410"));
			count	= count + 1;			
		}
		
		if (time2.Minutes != 0)
		{
			time	+= string.Format("{0}{1} ", time2.Minutes, LocalizationManager.GT_Etc("411"));
			count	= count + 1;			
		}
		
		if (time2.Seconds != 0 && count < 2)
		{
			time	+= string.Format("{0}{1}", time2.Seconds, LocalizationManager.GT_Etc("412"));
		}
		
		labelOpenTime.text = string.Format("{0} {1}", stateText, time);
	}
		
	void Update()
	{
		// Recomputed every frame so the countdown and open state follow the clock.
		UpdateTimer();
	}
	
	#endregion

	
	#region button callback
	
	// 타이틀로 이동
	private void OnClickObj(GameObject go)
	{		
		// Uses the open state from the latest UpdateTimer.
		if (isOpen == false)
		{
			EvriViaUIManager.Inst.ShowPopup(LocalizationManager.GT_Etc("eventdungeon_close_dungeon"));
			return;
		}
		
		SoundManager.PlaySFX("Snd_UI_Button_Click");				

		EvriViaUI ui				= EvriViaUIManager.Inst.Show(EvriViaUIManager.Kind.EventDungeon);
		EvriViaEventDungeonInfo popUI	= (EvriViaEventDungeonInfo)ui;
		popUI.Set(gdSpecialDungeonSchedule.id);		
	}
	
	#endregion	
}
