/*
 * Tracks purchases of one event offer. Reading buyCount first runs ValidityCheck against
 * EvriViaUserPointManager.dateTime, so the read itself can reset a monthly count.
 */
using System;

using GameDB;

using Newtonsoft.Json;

public struct UdEvent
{
	public string sNo;

	public int eventId;

	public int eventType;

	public int storeId;

	#region buyCount
	private int _buyCount;

	public int buyCount
	{
		get 
		{ 
			ValidityCheck(EvriViaUserPointManager.dateTime);

			return _buyCount; 
		}

		set { _buyCount = value; }
	}
	#endregion
	public string lastBuyDate;

	public void ValidityCheck(DateTime currentDate)
	{
		if (_buyCount > 0)
		{
			GdEvent gdEvent = DataManager.instance.GdEventInfo[eventId];

			// For period-30 events only: characters 6 and 7 of lastBuyDate are removed, and the
			// rest is compared with currentDate as a four-digit year and two-digit month. On a
			// mismatch, storeId becomes eventId01 and the count clears.
			if (gdEvent.period == 30 && !string.IsNullOrEmpty(lastBuyDate) && lastBuyDate.Length >= 8)
			{
				string strA = lastBuyDate.Remove(6, 2);
				string b = string.Format("{0:0000}{1:00}", currentDate.Year, currentDate.Month);

				if (strA != b)
				{
					storeId = gdEvent.eventId01;
					_buyCount = 0;
				}
			}
		}
	}

	public bool CheckDate(DateTime currentDate)
	{
		GdEvent gdEvent = DataManager.instance.GdEventInfo[eventId];

		if (gdEvent.id > 0)
		{
			return gdEvent.startTime <= currentDate && gdEvent.endTime >= currentDate;
		}

		return false;
	}
}
