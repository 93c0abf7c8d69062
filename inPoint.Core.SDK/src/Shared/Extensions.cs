/*
 * Adds logging helpers keyed by LoggingEvents. Id turns an enum value into an EventId whose number
 * is the enum's integer and whose name is its identifier. The Log overloads pass that EventId to
 * the standard ILogger extensions.
 */
using Microsoft.Extensions.Logging;

namespace inPoint.Core.SDK.Shared
{
    public static partial class Extensions
    {
        public static EventId Id(this LoggingEvents loggingEvent)
        {
            // For example, UPDATE_ITEM becomes EventId(1200, "UPDATE_ITEM").
            return new EventId((int)loggingEvent, loggingEvent.ToString());
        }

        public static void LogInformation(this ILogger logger, LoggingEvents loggingEvent, string message, params object[] args)
        {
            logger.LogInformation(loggingEvent.Id(), message, args);
        }

        public static void LogWarning(this ILogger logger, LoggingEvents loggingEvent, System.Exception ex, string message, params object[] args)
        {
            logger.LogWarning(loggingEvent.Id(), ex, message, args);
        }

        public static void LogError(this ILogger logger, LoggingEvents loggingEvent, System.Exception ex, string message, params object[] args)
        {
            logger.LogError(loggingEvent.Id(), ex, message, args);
        }
    }
}
