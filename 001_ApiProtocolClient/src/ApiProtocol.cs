/*
 * Shared types for the payment commands: error codes, the result envelope, and request and notify
 * classes for ordering, cancelling and completing a purchase. Each of the three concrete request
 * classes carries a ProtocolMember attribute, and its Command string is sent next to the request's
 * JSON. The notify classes are the matching reply payloads. Every class is [Serializable], so its
 * public fields are what gets turned into JSON.
 */
using System;

namespace ApiProtocol
{
    /// <summary>
    /// Error codes of a protocol result.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// NoError has to stay 0, because ApiResult counts only code 0 as success.
        /// </summary>
        NoError = 0,
        DataBase_Error = 1,
        WebRequest_TimeOut = 2,
    }

    /// <summary>
    /// Store the purchase is made in.
    /// </summary>
    public enum STORE_TYPE
    {
        GPS,
    }

    /// <summary>
    /// Result of a protocol request; data holds the notify (encrypted on the wire).
    /// </summary>
    [Serializable]
    public class ApiResult
    {
        /// <summary>
        /// The constructors derive success from code, and nothing else updates it afterwards.
        /// </summary>
        public bool success;
        public int code;
        public string message;
        public string data;

        /// <summary>
        /// For example, new ApiResult(2, "timeout") gives success false and code 2, and leaves data
        /// null.
        /// </summary>
        public ApiResult(int code, string message)
        {
            this.success = code == (int)ErrorType.NoError;
            this.code = code;
            this.message = message;
        }

        public ApiResult(ErrorType code, string message) : this((int)code, message)
        {
        }

        /// <summary>
        /// Returns the stored flag and does not compare code again.
        /// </summary>
        public bool IsSuccess()
        {
            return success;
        }
    }

    /// <summary>
    /// Protocol command of a request type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProtocolMember : Attribute
    {
        /// <summary>
        /// Travels as the separate command form field of a request, not inside the request's JSON.
        /// </summary>
        public string Command;

        public ProtocolMember(string command)
        {
            Command = command;
        }
    }

    [Serializable]
    public class BaseRequest
    {
    }

    [Serializable]
    public class BaseNotify
    {
    }

    /// <summary>
    /// The command for a request is read from this attribute at send time, not from a field of the
    /// request.
    /// </summary>
    [Serializable]
    [ProtocolMember("PayOrder")]
    public class ApiPayOrderRequest : BaseRequest
    {
        public string product_id;
        public STORE_TYPE store_type;
        public string user_id;
    }

    [Serializable]
    public class ApiPayOrderNotify : BaseNotify
    {
        public string order_id;
    }

    [Serializable]
    [ProtocolMember("PayCancel")]
    public class ApiPayCancelRequest : BaseRequest
    {
        public string order_id;
    }

    [Serializable]
    public class ApiPayCancelNotify : BaseNotify
    {
    }

    [Serializable]
    [ProtocolMember("PayComplete")]
    public class ApiPayCompleteRequest : BaseRequest
    {
        public string order_id;
        public string receipt;
        public string signature;
    }

    [Serializable]
    public class ApiPayCompleteNotify : BaseNotify
    {
    }
}
