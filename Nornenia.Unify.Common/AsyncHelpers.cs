using System;
using System.Threading.Tasks;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Runs an asynchronous call to its end from synchronous service code (WCF operations, which
    /// have no async pipeline here): the task runs on the thread pool, so no synchronization
    /// context of the caller is captured, and exceptions come out unwrapped.
    /// </summary>
    public static partial class AsyncHelpers
    {
        public static T RunSync<T>(Func<Task<T>> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            return Task.Run(func).GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            Task.Run(func).GetAwaiter().GetResult();
        }
    }
}
