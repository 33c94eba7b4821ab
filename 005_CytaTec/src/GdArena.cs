/*
 * Holds one arena table row: its start and end day and time, play time limit, stage and cost.
 */
using System;

public struct GdArena : GdBase
{
	public int id{ get; set; }
	public int startDay;
	public TimeSpan startTime;
	public int endDay;
	public TimeSpan endTime;
	public TimeSpan playTimeLimit;
	public string battleStage1;
	public int costDia;
}
