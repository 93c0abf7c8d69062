using System;
using log4net;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// log4net shortcuts used by the services.
    /// </summary>
    public static partial class LogExtensions
    {
        /// <summary>
        /// Logs the exception as error; the message defaults to the exception's message.
        /// </summary>
        public static void Exception(this ILog log, Exception exception, string message = null)
        {
            if (log == null) return;
            log.Error(message ?? exception?.Message, exception);
        }
    }
}
