using Microsoft.Extensions.Logging;

namespace inPoint.Core.SDK.Shared
{
    public static partial class Extensions
    {
        /// <summary>
        /// Plain static form for callers that import this class with "using static" and call
        /// LogInformation(logger, event, message, arg) by its simple name (extension methods are not
        /// found that way).
        /// </summary>
        public static void LogInformation(ILogger logger, LoggingEvents loggingEvent, string message, object arg)
        {
            logger.LogInformation(loggingEvent.Id(), message, arg);
        }
    }
}
