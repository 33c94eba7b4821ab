/*
 * Fills one special-dungeon list cell from either a schedule table row (SetData) or explicit
 * schedule values (Set). It shows the name, images, entry counts and a closed overlay. Both entry
 * points look up the dungeon group, take its first entry, store the identifying ids on public
 * fields and clear the selection highlight. Only Set stores the start and end dates and calls
 * UpdateTimer. UpdateTimer writes the remaining-time label once and, when the countdown has
 * already passed, asks the special dungeon UI to reload its current tab.
 */
using UnityEngine;
using System;

public class EvriViaSpDungeon_Cell : MonoBehaviour
{
	public UILabel labelName;
	public UILabel labelTime;
	public UILabel labelDay;
	public UILabel labelEnterCount;
	public UISprite spriteGauge;
	public UITexture textureBG;
	public UITexture textureMain;
	public GameObject objClosed;
	public UISprite spriteSelect;

	/// <summary>
	/// Gauge tints picked by UpdateTimer: the first while the dungeon is open, the second while it
	/// is closed.
	/// </summary>
	private Color colorOpen = new Color(0.09019608f, 0.7882353f, 0.59607846f);
	private Color colorClose = new Color(0.75686276f, 0.101960786f, 0.101960786f);

	public DateTime startDate;
	public DateTime endDate;
	public int openScheduleId;
	public int scheduleId;
	public int dungeonId;
	public int groupId;
	public int dungeonType;
	public bool isOpen;
	public string dungeonInfo;

	public void SetData(GdDailyDungeonSchedule data, bool isOpen)
	{
		gameObject.SetActive(true);
		// The name starts with 0 for open and 1 for closed, followed by the display order. For
		// example, an open cell with order 3 becomes "0_3", so ordering by name puts open cells
		// before closed ones.
		gameObject.name = string.Format("{0}_{1}", isOpen ? 0 : 1, data.displayOrder);

		var ddungeonList = GdDailyDungeon.GetData(data.dungeonInfo);
		// An empty group logs and returns, leaving the cell active with whatever fields and labels
		// a previous call set.
		if (ddungeonList.Length == 0)
		{
			Debug.LogError(string.Format("Table Error! groupId {0}", data.dungeonInfo));
			return;
		}

		// Only the first dungeon of the group supplies the id, name and play counts.
		var ddungeon = ddungeonList[0];

		this.dungeonId = ddungeon.id;
		this.groupId = data.dungeonInfo;
		this.isOpen = isOpen;
		this.scheduleId = data.id;
		this.dungeonType = data.dungeonType;

		if (labelName != null)
			labelName.text = ddungeon.name;

		if (labelDay != null)
			labelDay.text = LocalizationManager.GT_Etc(string.Format("day_{0}", data.playDay));

		int todayCount = 0;
		int totalCount = 0;

		ddungeon.GetPlayCount(out todayCount, out totalCount);

		if (labelEnterCount != null)
		{
			// The counter's parent object is hidden when totalCount is 0.
			labelEnterCount.transform.parent.gameObject.SetActive(totalCount > 0);
			labelEnterCount.text = string.Format("{0}/{1}", todayCount, totalCount);
		}

		textureBG.mainTexture = Resources.Load(string.Format("DungeonCategory/{0}", data.image1)) as Texture;
		textureMain.mainTexture = Resources.Load(string.Format("DungeonBoss/{0}", data.image2)) as Texture;

		if (objClosed != null)
			objClosed.SetActive(!isOpen);

		SetSelect(false);
	}

	public void Set(int openScheduleId, int scheduleId, int dungeonType, int groupId, bool isOpen, DateTime startTime, DateTime endTime)
	{
		gameObject.SetActive(true);
		gameObject.name = string.Format("{0}_{1}", isOpen ? 0 : 1, groupId);

		var ddungeonList = GdDailyDungeon.GetData(groupId);
		if (ddungeonList.Length == 0)
		{
			Debug.LogError(string.Format("Table Error! groupId {0}", groupId));
			return;
		}

		var ddungeon = ddungeonList[0];

		dungeonId = ddungeon.id;
		this.openScheduleId = openScheduleId;
		this.groupId = groupId;
		this.isOpen = isOpen;
		this.scheduleId = scheduleId;
		this.dungeonType = dungeonType;
		startDate = startTime;
		endDate = endTime;

		if (labelName != null)
			labelName.text = ddungeon.name;

		// The category background is derived from the type, e.g. type 2 gives
		// Img_dungeon_category_02.
		var image1 = string.Format("Img_dungeon_category_{0:00}", dungeonType);
		textureBG.mainTexture = Resources.Load(string.Format("DungeonCategory/{0}", image1)) as Texture;

		var image2 = string.Empty;
		switch ((SPDungeonType)dungeonType)
		{
		case SPDungeonType.Class:
			// The boss icon uses the last digit of groupNo, e.g. groupNo 13 gives
			// Img_dungeon_Icon_class03; other dungeon types leave the image name empty.
			image2 = string.Format("Img_dungeon_Icon_class{0:00}", ddungeon.groupNo % 10);
			break;

		case SPDungeonType.Jewel:
			image2 = string.Format("Img_dungeon_Icon_jewel{0:00}", ddungeon.groupNo % 10);
			break;

		default:
			image2 = string.Empty;
			break;
		}
		textureMain.mainTexture = Resources.Load(string.Format("DungeonBoss/{0}", image2)) as Texture;

		UpdateTimer();
		SetSelect(false);
	}

	/// <summary>
	/// Empty, so the timer label is only refreshed when Set runs.
	/// </summary>
	void Update()
	{
	}

	/// <summary>
	/// Open cells count down to endDate; closed cells count down to startDate plus the schedule's
	/// open-day count for this open schedule and group.
	/// </summary>
	void UpdateTimer()
	{
		var now = EvriViaUserPointManager.dateTime;

		string strInfo = string.Empty;
		string strTime = string.Empty;
		var timerCount = 0;

		DateTime endTime;
		if (isOpen)
		{
			endTime = endDate;
			strInfo = LocalizationManager.GT_Etc("bossdungeon_open_text");
		}
		else
		{
			endTime = startDate;
			endTime = endTime.AddDays(GdSpecialDungeonSchedule.GetOpenDay(openScheduleId, groupId));
			strInfo = LocalizationManager.GT_Etc("bossdungeon_close_text");
		}

		// Once the target time has passed, the label is left untouched and the parent UI reloads
		// its current tab, unless that UI reports IsSender.
		if (endTime < now)
		{
			var dungeon = EvriViaUIManager.Inst.GetUI<EvriViaSpDungeon>(EvriViaUIManager.Kind.SPDungeon);
			if (dungeon != null && dungeon.IsSender == false)
				dungeon.OnClickTab(dungeon.CurrentDungeonType, true);
			return;
		}

		var time = endTime - now;
		// Days, hours and minutes are each added only when non-zero, and seconds only when fewer
		// than two of them were added. E.g. 1 day 0 h 5 min 30 s shows days and minutes only,
		// while 0 h 3 min 20 s shows minutes and seconds.
		if (time.Days != 0)
		{
			strTime += string.Format("{0}{1} ", time.Days, LocalizationManager.GT_Etc("413"));
			timerCount++;
		}
		if (time.Hours != 0)
		{
			strTime += string.Format("{0}{1} ", time.Hours, LocalizationManager.GT_Etc("410"));
			timerCount++;
		}
		if (time.Minutes != 0)
		{
			strTime += string.Format("{0}{1} ", time.Minutes, LocalizationManager.GT_Etc("411"));
			timerCount++;
		}
		if (time.Seconds != 0 && timerCount < 2)
		{
			strTime += string.Format("{0}{1}", time.Seconds, LocalizationManager.GT_Etc("412"));
		}

		var color = isOpen ? colorOpen : colorClose;
		// The color is assigned only when it differs from the current one.
		if (spriteGauge.color != color)
			spriteGauge.color = color;

		labelTime.text = string.Format("{0} {1}", strInfo, strTime);
	}

	public void SetSelect(bool isActive)
	{
		spriteSelect.gameObject.SetActive(isActive);
	}
}
