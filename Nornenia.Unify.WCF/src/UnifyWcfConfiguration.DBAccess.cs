using System;
using System.Data;
using static Nornenia.DB.DBAccess;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcfConfiguration
    {
        /// <summary>
        /// Runs <paramref name="access"/> on the given connection (no transaction), or, when it is null, on a new
        /// connection of this configuration that is closed afterwards (UnifyWcf's field labels).
        /// </summary>
        public T DBAccess<T>(NorneniaDBConnection connection, Func<NorneniaDBConnection, IDbTransaction, T> access)
        {
            if (access == null)
                throw new ArgumentNullException(nameof(access));
            if (connection != null)
                return access(connection, null);
            using (NorneniaDBConnection own = DbConnection)
            {
                return access(own, null);
            }
        }
    }
}
