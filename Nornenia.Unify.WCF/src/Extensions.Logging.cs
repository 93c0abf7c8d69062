/*
 * Writes log4net messages only when the logger is non-null and its level is enabled, turning each
 * message into text with Text or Join, both of which fall back to Format for non-strings. Debug,
 * Info, Warn and Error take the ILog as a plain argument, while Exception, MyInfo and MyError are
 * extension methods on ILog.
 */
using System;
using System.Linq;
using log4net;
using Newtonsoft.Json;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// The service's log helpers. Messages are built lazily (only when the level is on); a message
    /// that is not a string is written as JSON. MyInfo/MyError join their parts with " | ".
    /// </summary>
    public static partial class Extensions
    {
        public static void Debug(ILog log, Func<object> message)
        {
            if (log != null && log.IsDebugEnabled) log.Debug(Text(message));
        }

        public static void Info(ILog log, Func<object> message)
        {
            if (log != null && log.IsInfoEnabled) log.Info(Text(message));
        }

        public static void Warn(ILog log, Func<object> message)
        {
            if (log != null && log.IsWarnEnabled) log.Warn(Text(message));
        }

        public static void Error(ILog log, Func<object> message)
        {
            if (log != null && log.IsErrorEnabled) log.Error(Text(message));
        }

        public static void Exception(this ILog log, Exception ex, string message = null)
        {
            if (log == null || !log.IsErrorEnabled) return;
            // An empty or null message falls back to the exception's own message; with both null
            // the entry is logged without text.
            log.Error(string.IsNullOrEmpty(message) ? ex?.Message : message, ex);
        }

        public static void MyInfo(this ILog log, params object[] parts)
        {
            if (log != null && log.IsInfoEnabled) log.Info(Join(parts));
        }

        /// <summary>Logs the parts as an error; an Exception among them is logged as the error's exception.</summary>
        public static void MyError(this ILog log, params object[] parts)
        {
            if (log == null || !log.IsErrorEnabled) return;
            // Only the first exception is attached, but every exception is filtered out of the
            // joined text, so any later exceptions are not logged at all.
            Exception ex = parts?.OfType<Exception>().FirstOrDefault();
            log.Error(Join(parts?.Where(p => !(p is Exception)).ToArray()), ex);
        }

        private static string Join(object[] parts)
        {
            if (parts == null || parts.Length == 0) return string.Empty;
            // Strings are taken as they are, so they are not wrapped in JSON quotes; null parts
            // become "null".
            return string.Join(" | ", parts.Select(p => p is string s ? s : Format(p)));
        }

        private static string Text(Func<object> message)
        {
            object value;
            try
            {
                // A throwing message delegate is caught, so a log call never passes that failure
                // to its caller; a null delegate gives null, logged as "null".
                value = message?.Invoke();
            }
            catch (Exception ex)
            {
                return "(log message failed: " + ex.Message + ")";
            }
            return value as string ?? Format(value);
        }

        private static string Format(object value)
        {
            if (value == null) return "null";
            try
            {
                return JsonConvert.SerializeObject(value, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 4 });
            }
            catch (Exception)
            {
                // Values the serializer cannot handle are still logged by their ToString.
                return value.ToString();
            }
        }
    }
}
