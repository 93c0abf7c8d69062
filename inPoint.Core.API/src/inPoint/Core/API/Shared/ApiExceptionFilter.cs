/*
 * Turns exceptions thrown by MVC actions into a JSON ApiError result, an HTTP status code and a
 * log entry with an event id. OnException tests the exception type in a fixed order. An
 * ApiException supplies its own status and message, and unauthorized exceptions give 403. inPoint
 * WCF faults and inPointException translate their status through RetrieveHttpErrorCode, and
 * anything else gives a generic 500. Every branch ends with the built ApiError placed in
 * context.Result.
 */
using System;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using NotAuthorizedException = Nornenia.Archive.Exceptions.NotAuthorizedException;

namespace inPoint.Core.API.Shared
{
    public class ApiExceptionFilter : ExceptionFilterAttribute
    {
        private ILogger<ApiExceptionFilter> _Logger;

        public ApiExceptionFilter(ILogger<ApiExceptionFilter> logger)
        {
            _Logger = logger;
        }

        /// <summary>
        /// Maps an inPoint status to an HTTP code, starting from 500 for any status not listed. For
        /// example, InvalidFileName gives 400, IntegrationAccessDenied gives 403, and a status
        /// absent from both case groups stays 500.
        /// </summary>
        private static int RetrieveHttpErrorCode(inPointStatus status)
        {
            int res = 500;

            switch (status)
            {
                // Success and Failed are grouped with the validation statuses, so they also map to
                // 400.
                case inPointStatus.Success:
                case inPointStatus.Failed:
                case inPointStatus.InvalidArgument:
                case inPointStatus.InvalidArsArgument:
                case inPointStatus.InvalidAuthenticationMethod:
                case inPointStatus.InvalidEventType:
                case inPointStatus.InvalidFax:
                case inPointStatus.InvalidFileName:
                case inPointStatus.InvalidFolderPath:
                case inPointStatus.InvalidFolderType:
                case inPointStatus.InvalidInfo:
                case inPointStatus.TransformFailed:
                    res = 400;
                    break;
                case inPointStatus.IntegrationAccessDenied:
                case inPointStatus.IntegrationAccessDeniedToAddEvent:
                    res = 403;
                    break;
            }

            return res;
        }

        public override void OnException(ExceptionContext context)
        {
            ApiError apiError = null;

            Exception contextException = context.Exception;

            //Handle the most common exceptions types thrown by ApiException and WCF services
            if (contextException is ApiException apiException)
            {
                // The exception is cleared on the context here, so the rest of this branch reads
                // it through the local contextException copy.
                context.Exception = null;
                apiError = new ApiError(apiException.Message)
                {
                    eventId = apiException.EventId
                };
                // The status code comes from the ApiException itself rather than from a fixed
                // value.
                context.HttpContext.Response.StatusCode = apiException.StatusCode;
                _Logger.LogError(apiError.eventId, apiException.GetBaseException(),
                    $"{apiException.ApiMessage}. {contextException.Message}");
            }
            else if (contextException is UnauthorizedAccessException || contextException is NotAuthorizedException)
            {
                // The system and the archive unauthorized exceptions share this fixed message and
                // the 403 status.
                apiError = new ApiError("inPoint Integration: Insufficient privilege for requested operation")
                {
                    eventId = LoggingEvents.Unauthorized.Id()
                };

                context.HttpContext.Response.StatusCode = 403;
                _Logger.LogError(apiError.eventId, context.Exception, "Unauthorized");
            }
            else if (contextException is System.ServiceModel.FaultException<inPointFault> serviceException)
            {
                // Unlike the fallback branch, fault and inPoint exception responses carry the
                // exception message and stack trace in detail, and they set isError.
                apiError = new ApiError(context.Exception.Message)
                {
                    eventId = LoggingEvents.WcfService.Id(), //WCF service point
                    isError = true,
                    detail = context.Exception.StackTrace
                };
                // The status is read from the fault's Detail error code, so a fault whose detail
                // reports InvalidArgument yields 400.
                context.HttpContext.Response.StatusCode = RetrieveHttpErrorCode(serviceException.Detail.ErrorCode);
                _Logger.LogError(apiError.eventId, context.Exception, $"WCF Exception: {context.Exception.Message}");
            }
            else if (contextException is inPointException inPointException1)
            {
                apiError = new ApiError(context.Exception.Message)
                {
                    eventId = LoggingEvents.WcfService.Id(), //WCF service point
                    isError = true,
                    detail = context.Exception.StackTrace
                };
                // inPointException carries its error code directly and is mapped the same way as a
                // WCF fault.
                context.HttpContext.Response.StatusCode = RetrieveHttpErrorCode(inPointException1.ErrorCode);
                _Logger.LogError(apiError.eventId, context.Exception, $"InPoint Exception: {context.Exception.Message}");
            }
            else
            {
                string error = "Undhandled Exception";
                string details = null; //Do not expose the cause of the exception, only return the generic 'error' message

                apiError = new ApiError(error)
                {
                    eventId = LoggingEvents.General.Id(),
                    detail = details
                };
                context.HttpContext.Response.StatusCode = 500;
                _Logger.LogError(apiError.eventId, context.Exception, error);
            }

            // Exactly one of the branches above sets apiError, so the result body is never null.
            context.Result = new JsonResult(apiError);

            base.OnException(context);
        }
    }
}
