namespace Talvovik
{
    /// <summary>
    /// Sign-in kinds. ToString().ToLower() gives the stored "guest"/"facebook"/"hangame".
    /// </summary>
    public enum LoginType
    {
        GUEST,
        FACEBOOK,
        HANGAME
    }

    /// <summary>
    /// Launch server zones; OrangeGameInfo.ServerAddress maps each to its address.
    /// </summary>
    public enum ServiceZone
    {
        ALPHA_KR,
        ALPHA_JP,
        DEV_KR,
        REAL_TOAST,
        REAL_US
    }

    /// <summary>
    /// Stores; OrangeGameInfo.SetMarketCode maps each to a market code and store id.
    /// </summary>
    public enum MarketType
    {
        GOOGLE,
        APPLE,
        FACEBOOK,
        HANGAME
    }

    /// <summary>
    /// The client's platform, sent as the header's osNo.
    /// </summary>
    public enum Platform
    {
        Unknown,
        Standalone
    }

    /// <summary>
    /// Called once with the result of an SDK request.
    /// </summary>
    public delegate void OrangeDelegate(OrangeResult result);
}
