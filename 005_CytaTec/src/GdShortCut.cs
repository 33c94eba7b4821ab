/// <summary>
/// Data row pairing two move ids under one id; it has no logic of its own.
/// </summary>
public struct GdShortCut : GdBase
{
    public int id { get; set; }
    
    public int moveId1;
    public int moveId2;
}
