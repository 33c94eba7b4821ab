/*
 * Wraps the outcome of an SDK call as a numeric code, an optional detail code and a readable
 * message. When no message is given, the constructor fills one from the ResultCode enum through
 * SetResultMessageWithCode. Success is judged only by the code being zero.
 */
using System;

using CaldaNix.Internal;

public class OrangeResult
{
    private string _resultMessage = "";
    private int _resultCode;
    private int _detailResultCode;

    /// <summary>
    /// An explicit message, even an empty one, is kept as given. With a null message, the code is
    /// looked up only if it is a defined ResultCode value; an undefined code keeps the empty
    /// default and never reaches the switch. detailResultCode defaults to 0.
    /// </summary>
    public OrangeResult( int resultCode,  string resultMessage=null,  int detailResultCode=0 )
    {
        _resultCode = resultCode;
        _detailResultCode = detailResultCode;

        if( null == resultMessage )
        {
            if( Enum.IsDefined(typeof(ResultCode), resultCode) )
            {
                SetResultMessageWithCode( (ResultCode)resultCode );
            }
        }
        else
            _resultMessage = resultMessage;
    }

    /////////////////////////////////////////////////
    // Public properties
    /////////////////////////////////////////////////
    public int Code{
        get{ return _resultCode; }
    }

    /// <summary>
    /// The message is the only mutable part of a result; Code and DetailCode are fixed at
    /// construction. This lets a message be supplied later wherever the code mapping left it empty.
    /// </summary>
    public string Message{
        get{ return _resultMessage; }
        set{ _resultMessage = value; }
    }

    public int DetailCode{
        get{ return _detailResultCode; }
    }

    /////////////////////////////////////////////////
    // Methods
    /////////////////////////////////////////////////
    private void SetResultMessageWithCode(ResultCode resultCode)
    {
        switch(resultCode)
        {
        case ResultCode.RESULT_SUCCESS:
            _resultMessage = "Success.";
            break;

        case ResultCode.RESULT_REQUEST_TIMEOUT:
            _resultMessage = "Failed to get response by request timeout.";
            break;

        case ResultCode.RESULT_INVALID_PARAMETER:
            _resultMessage = "Invalid parameter.";
            break;

        case ResultCode.RESULT_SERVER_ERROR:
            _resultMessage = "Server error occurred";
            break;

        case ResultCode.RESULT_NOT_EQUAL_TRANSACTION_ID:
            _resultMessage = "Transaction ID of response message is different.";
            break;

        case ResultCode.RESULT_NOT_SUPPORT_DOMAIN:
            _resultMessage = "Not supported domain.";
            break;

        case ResultCode.RESULT_DUPLICATED_REQUEST:
            _resultMessage = "Duplicated request.";
            break;

        case ResultCode.RESULT_NOT_INITIALIZED:
            _resultMessage = "Not initialized.";
            break;

        case ResultCode.RESULT_NOT_REGISTERED_IN_HSA:
            _resultMessage = "Not registered info in HSA.";
            break;

        case ResultCode.RESULT_AUTH_FAILURE_TOAST_AUTHENTICATION:
            _resultMessage = "Failed to authenticate with Toast";
            break;

        case ResultCode.RESULT_FACEBOOK_FAILURE_LOGIN:
            _resultMessage = "Failed to login with facebook.";
            break;

        case ResultCode.RESULT_FACEBOOK_FAILURE_CANVAS_PAY:
            _resultMessage = "Failed to pay with facebook.";
            break;

        case ResultCode.RESULT_FACEBOOK_FAILURE_GET_USERINFO:
            _resultMessage = "Failed to get facebook user info.";
            break;

        case ResultCode.RESULT_PLAYER_INVALID_PHOTOSERVER_URL:
            _resultMessage = "Invalid photo server URL.";
            break;

        case ResultCode.RESULT_PAYMENT_INVALID_TRANSACTION_ID:
            _resultMessage = "Invalid payment transaction ID.";
            break;

        case ResultCode.RESULT_PAYMENT_INVALID_REQUEST_ID:
            _resultMessage = "Invalid request ID.";
            break;

        case ResultCode.RESULT_PAYMENT_INVALID_PRODUCT_URL:
            _resultMessage = "Invalid product URL.";
            break;

        // This case assigns nothing. Defined codes with no case at all also pass through
        // untouched, so both keep the empty message.
        case ResultCode.RESULT_ERROR_HTTP_STATUS:
            break;
        }
    }

    public bool IsSuccess()
    {
        // Compares the raw code with 0 and ignores DetailCode, so a zero code with any detail code
        // still counts as success.
        return (_resultCode == 0);
    }

    public override string ToString()
    {
        // base.ToString() gives the type name, so new OrangeResult(0, "Success.", 0) prints
        // "OrangeResult [Code=0, DetailCode=0, Message=Success.]".
        return string.Format ("{0} [Code={1}, DetailCode={2}, Message={3}]",
                              base.ToString(), Code, DetailCode, Message);
    }
}
