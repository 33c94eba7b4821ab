/// <summary>
/// Option values: Quality is the QualitySettings level the options screen sets (3 for high).
/// </summary>
public static class NOption
{
    public enum Quality
    {
        HIGH = 3,
    }
}
