/*
 * Enumerates Android and iOS store identifiers plus log verbosity levels; store names beginning
 * with a digit carry a leading underscore because C# identifiers cannot start with one.
 */
namespace EVDANO.Renrelia
{
    public enum RENRELIAAndroidMarkets
    {
        GOOGLE = 0,
        TSTORE = 1,
        _360 = 2,
        BAIDU = 3,
        XIAOMI = 4,
        UC = 5,
        BILIBILI = 6,
        FLYME = 7,
        _37 = 8,
        RAKUTEN = 9,
        HUAWEI = 10,
        OPPO = 11,
        WANDOU = 12,
        ANZHI = 13,
        OTAKU = 14,
        OTAKUCHANNEL = 15,
    }

    public enum HSPIOSMarkets
    {
        APPLE = 0,
        _91 = 1,
    }

    public enum LogLevelType
    {
        DEBUG = 0,
        INFO = 1,
        WARN = 2,
        ERROR = 3,
        NONE = 4,
    }
}
