using System;
using log4net;

namespace Nornenia.Unify.Common
{
    // Called by the document template service and UnifyWcf (as 'Ex.' or through 'using static').
    // Plain static methods like Debug: the message is built only when the level is on.
    public static partial class Extensions
    {
        /// <summary>Info line built only when info is on.</summary>
        public static void Info(ILog log, Func<object> message)
        {
            if (log != null && log.IsInfoEnabled && message != null)
            {
                log.Info(message().ToStringEx());
            }
        }

        /// <summary>Error line built only when error is on.</summary>
        public static void Error(ILog log, Func<object> message)
        {
            if (log != null && log.IsErrorEnabled && message != null)
            {
                log.Error(message().ToStringEx());
            }
        }
    }
}
