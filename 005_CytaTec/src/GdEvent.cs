/*
 * Event row with a DateTime window; CheckDate tests a moment against it.
 */
using System;

public struct GdEvent : GdBase
{
    public int id { get; set; }
	public int eventType;
	public int eventId01;
	public int eventId02;
	public int limitedSellCount;
	public int period;
	public DateTime startTime;
	public DateTime endTime;

	/// <summary>
	/// Both ends are inclusive.
	/// </summary>
	public bool CheckDate( DateTime currentDate)
	{
		return startTime <= currentDate && endTime >= currentDate;
	}
}
