/// <summary>
/// World-map difficulty for UdZone.GetLastZone(byte), where 0 means the last one played.
/// </summary>
public static class DifficultyType
{
    public const byte normal = 1;
}
