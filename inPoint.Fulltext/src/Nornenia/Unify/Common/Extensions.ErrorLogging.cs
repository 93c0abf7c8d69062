using System;
using System.Linq;
using log4net;
using Newtonsoft.Json;

namespace Nornenia.Unify.Common
{
    // MyError and ToPrettyStringEx as UnifyWcf calls them.
    public static partial class Extensions
    {
        /// <summary>
        /// Error line: the message and the further parts joined with " | ", with the exception (only when error is on).
        /// </summary>
        public static void MyError(ILog log, object message, System.Exception ex, params object[] parts)
        {
            if (log != null && log.IsErrorEnabled)
            {
                var all = new[] { message }.Concat(parts ?? new object[0]);
                log.Error(string.Join(" | ", all.Select(p => p.ToStringEx())), ex);
            }
        }

        /// <summary>
        /// Multi-line form of a value for debug logs: text as it is, "null" for null, other values as indented JSON;
        /// a value that JSON cannot write falls back to its ToStringEx form.
        /// </summary>
        public static string ToPrettyStringEx(this object value)
        {
            if (value == null || value is string || value is IFormattable)
            {
                return ObjectExtensions.ToStringEx(value);
            }
            try
            {
                return JsonConvert.SerializeObject(value, Formatting.Indented,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            }
            catch (System.Exception)
            {
                return ObjectExtensions.ToStringEx(value);
            }
        }
    }
}
