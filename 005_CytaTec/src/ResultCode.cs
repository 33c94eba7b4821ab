/// <summary>
/// サーバーの結果コード
/// </summary>
internal static class ResultCode
{
    /// <summary>
    /// Codes are numeric strings, so a match must equal the text exactly; "0" and "00" differ.
    /// </summary>
    public const string RESULT_SUCCESS = "0";

    public const string RESULT_ERROR = "9999";

    public const string RESULT_LACK_OF_DIAMOND = "1016";

    public const string RESULT_LACK_OF_GOLD = "1006";

    public const string RESULT_STAMINA_MAX = "1129";

    public const string RESULT_LACK_OF_TICKET = "1003";

    public const string RESULT_NOT_FOUND_TICKET = "1094";

    public const string RESULT_ALREADY_OPENED_DAILY = "1134";

    public const string RESULT_ALREADY_USED_TICKET = "1135";

    /// <summary>
    /// Shares "1135" with RESULT_ALREADY_USED_TICKET, so a check against either constant matches
    /// the same code.
    /// </summary>
    public const string RESULT_CANNOT_USE_TICKET = "1135";

    public const string RESULT_MAX_UNIT_ENCHANT = "1053";

    public const string RESULT_STRUCTURE_ALREADY_COMPLETE = "1074";
}
