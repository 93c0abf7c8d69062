using System;
using System.Linq;
using log4net;

namespace Nornenia.Unify.Common
{
    // UnifyWcf calls these as Nornenia.Unify.Common.Extensions.X(log, ...). Plain static methods, not extensions, so
    // they add no candidates to log.X(...) calls elsewhere.
    public static partial class Extensions
    {
        /// <summary>Info line of the parts joined with " | " (only when info is on).</summary>
        public static void MyInfo(ILog log, params object[] parts)
        {
            if (log != null && log.IsInfoEnabled)
            {
                log.Info(parts == null ? string.Empty : string.Join(" | ", parts.Select(p => p.ToStringEx())));
            }
        }

        /// <summary>Debug line built only when debug is on.</summary>
        public static void Debug(ILog log, Func<object> message)
        {
            if (log != null && log.IsDebugEnabled && message != null)
            {
                log.Debug(message().ToStringEx());
            }
        }

        /// <summary>Error line with the exception; its message when no text is given.</summary>
        public static void Exception(ILog log, System.Exception ex, string message = null)
        {
            if (log != null && log.IsErrorEnabled)
            {
                log.Error(string.IsNullOrEmpty(message) ? ex?.Message : message, ex);
            }
        }

        /// <summary>The items' texts joined with ", " (the one-argument form of ToStringJoin, as UnifyWcf calls it).</summary>
        public static string ToStringJoin<T>(this System.Collections.Generic.IEnumerable<T> items)
        {
            return ToStringJoin(items, ", ");
        }

        /// <summary>The value for a log line ("null" for null), as ObjectExtensions.ToStringEx writes it.</summary>
        public static string ToStringEx(object value)
        {
            return ObjectExtensions.ToStringEx(value);
        }
    }
}
