using System;
using log4net;

namespace Nornenia.Unify.Common
{
    public static partial class LogExtensions
    {
        /// <summary>Writes a warning (built only when warnings are logged), prefixed with the method name.</summary>
        public static void WarnCmn(this ILog log, Func<string> message, string method)
        {
            if (log != null && log.IsWarnEnabled)
            {
                log.Warn(method + ": " + message());
            }
        }

        /// <summary>Writes an error with its exception, prefixed with the method name.</summary>
        public static void Error(this ILog log, Exception exception, string message, string method)
        {
            if (log != null)
            {
                log.Error(method + ": " + (message ?? exception?.Message), exception);
            }
        }
    }
}
