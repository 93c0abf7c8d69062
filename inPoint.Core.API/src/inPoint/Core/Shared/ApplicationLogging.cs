/*
 * Holds one process-wide ILoggerFactory for code that has no injected logger. It creates a
 * LoggerFactory with no providers on first read if none was assigned.
 */
using Microsoft.Extensions.Logging;

namespace inPoint.Core.Shared
{
    /// <summary>
    /// Globální handler pro loggování
    /// </summary>
    public static class ApplicationLogging
    {
        private static ILoggerFactory _loggerFactory;

        public static ILoggerFactory LoggerFactory
        {
            get
            {
                if (_loggerFactory == null)
                {
                    // A factory built this way has no providers, so its loggers write nothing
                    // until a configured factory is assigned through the setter.
                    _loggerFactory = new LoggerFactory();
                }
                return _loggerFactory;
            }
            set
            {
                _loggerFactory = value;
            }
        }

        public static ILogger CreateLogger(string categoryName) => LoggerFactory.CreateLogger(categoryName);

        public static ILogger<T> CreateLogger<T>() => LoggerFactory.CreateLogger<T>();
    }
}
