using inPoint.Core.SDK.Shared;

namespace inPoint.Core.SDK.ApiErrors
{
    public partial class ApiException
    {
        /// <summary>A server error (500) with only a message, for callers that name no event.</summary>
        public ApiException(string message) : this(message, LoggingEvents.UNKNOWN, 500)
        {
        }
    }
}
