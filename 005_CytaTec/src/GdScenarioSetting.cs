/*
 * One data row holding a questId, an NPC id plus start, end and NpcDead strings for each of r1 to
 * r3, and endStory.
 */
using System;

public struct GdScenarioSetting : GdBase
{
    public int id { get; set; }
    public int questId;
    public String r1Start;
    public String r1End;
    public String r1NpcDead;
    public String r2Start;
    public String r2End;
    public String r2NpcDead;
    public String r3Start;
    public String r3End;
    public String r3NpcDead;
    public int r1NpcId;
    public int r2NpcId;
    public int r3NpcId;
    public String endStory;
}
