/*
 * Defines an exception that carries an HTTP status code, 500 unless given, along with a logging
 * event id and an optional message for API callers. Every constructor chains to the first one. The
 * static helpers build instances with fixed codes of 412, 304, 409, 400 or 500.
 */
using System;
using Microsoft.Extensions.Logging;
using inPoint.Core.SDK.Shared;

namespace inPoint.Core.SDK.ApiErrors
{
    public partial class ApiException : Exception
    {
        public int StatusCode { get; set; } = 500;
        public EventId EventId { get; set; } = LoggingEvents.UNKNOWN.Id();
        public string ApiMessage { get; set; } = string.Empty;

        public ApiException(string message,
                            LoggingEvents eventId,
                            int statusCode = 500) : base(message)
        {
            StatusCode = statusCode; 
            EventId = eventId.Id();
        }

        /// <summary>
        /// A null exception gives a null base message because of the null-conditional access.
        /// </summary>
        public ApiException(System.Exception ex,
                            LoggingEvents eventId,
                            int statusCode = 500)
            : this(ex?.Message, eventId, statusCode)
        {
        }

        /// <summary>
        /// The status is fixed at 500. Only the inner exception's message is copied; the base call
        /// does not keep it as InnerException.
        /// </summary>
        public ApiException(LoggingEvents eventId, System.Exception ex, string apiMessage="") 
            : this(ex?.Message, eventId, 500) 
                 => ApiMessage = apiMessage;

        /// <summary>
        /// The API message also becomes the exception's Message.
        /// </summary>
        public ApiException(LoggingEvents eventId, int statusCode = 500, string apiMessage="") 
            : this(apiMessage, eventId, statusCode) 
                 => ApiMessage = apiMessage;

        public static ApiException IfMatchError(LoggingEvents eventId, string message) 
            => new ApiException(eventId, 412, message);

        public static ApiException NotModifiedInfo(LoggingEvents eventId, string message) 
            => new ApiException(eventId, 304, message);
            
        /// <summary>
        /// The three patch helpers return the base Exception type and default to UPDATE_ITEM. They
        /// differ only in status: 409, 400 or 500.
        /// </summary>
        public static System.Exception PatchFailedCheck(string message, LoggingEvents eventId = LoggingEvents.UPDATE_ITEM) 
            => new ApiException(eventId, 409, message);

        public static System.Exception PatchFailedAccess(string message, LoggingEvents eventId = LoggingEvents.UPDATE_ITEM) 
            => new ApiException(eventId, 400, message);

        public static System.Exception PatchFailedOther(string message, LoggingEvents eventId = LoggingEvents.UPDATE_ITEM) 
            => new ApiException(eventId, 500, message);
    }
}
