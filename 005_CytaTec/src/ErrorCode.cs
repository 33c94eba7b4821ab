/// <summary>
/// Result codes of the chat server (ReturnMessage.result; 0 is success).
/// CH_SESSION_ERROR and CH_INVALID_EXECUTION_ENVIRONMENT take the numbers of the texts the chat
/// manager shows for them ("error_code_1010", "error_code_1244"). The other three have no text of
/// their own; their numbers are this build's, shared with the stand-in chat server, and clash with
/// no code the game names.
/// </summary>
public enum ErrorCode
{
    CH_SESSION_ERROR = 1010,
    CH_INVALID_EXECUTION_ENVIRONMENT = 1244,
    CH_DUPLICATE_LOGIN = 1300,
    CH_CHAT_CHANNEL_FULL = 1301,
    CH_CHAT_CHANNEL_NOT_FOUND = 1302,
}
