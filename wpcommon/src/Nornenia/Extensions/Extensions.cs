/*
 * Small extension helpers: Each calls an action on every item of a sequence in order and disposes
 * the enumerator afterwards. CreateCommand makes a command on a DBContext's connection that is
 * bound to that context's transaction.
 */
using System;
using System.Collections.Generic;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace Nornenia.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Exec action on each of the values in IEnumerable
        /// </summary>
        public static void Each<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            using (var enumerator = enumerable.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    action(item);
                }
            }
        }

        public static NorneniaDBCommand CreateCommand(this DBContext ctx)
        {
            return ctx.Connection.CreateCommand(ctx.Transaction);
        }
    }
}
