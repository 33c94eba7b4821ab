/// <summary>
/// Declares ducking choices and whether a sound pocket adds or subtracts.
/// </summary>
public enum SoundDuckingSetting
{
    DoNotDuck = 0,
    OnlyDuckSFX = 1,
    OnlyDuckMusic = 2,
    DuckAll = 3,
}

public enum SoundPocketType
{
    Additive = 0,
    Subtractive = 1,
}
