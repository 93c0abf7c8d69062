using System;
using System.Globalization;
using log4net;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Writes the ILogger-style calls of the code taken over from inPoint.Core.API (UnifyWcf.BuildToken:
    /// LogInformation(eventId, format, args)) to the service's log4net logger.
    /// </summary>
    internal sealed class LogWrapper
    {
        private readonly ILog log;

        public LogWrapper(ILog log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>Logs at info level as "[eventId] message", the message formatted with the arguments ({0}, {1}, ...).</summary>
        public void LogInformation(int eventId, string format, params object[] args)
        {
            if (!log.IsInfoEnabled)
            {
                return;
            }
            string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            log.Info("[" + eventId + "] " + message);
        }
    }
}
