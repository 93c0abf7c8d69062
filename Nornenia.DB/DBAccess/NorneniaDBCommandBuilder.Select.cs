using System.Collections.Generic;
using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        public static partial class NorneniaDBCommandBuilder
        {
            /// <summary>
            /// The named form used by the hierarchy module (<c>sqlSelect:</c>, <c>whereConds:</c>): a select on
            /// <paramref name="sqlSelect"/> with one <c>column = value</c> condition per entry of <paramref name="whereConds"/>
            /// (see <see cref="SelectCommand(NorneniaDBConnection, IDbTransaction, string, IDictionary{string, object})"/>);
            /// <paramref name="orderBy"/>, when given, is appended after the conditions.
            /// Positional calls with four arguments keep binding to the form above.
            /// </summary>
            public static NorneniaDBCommand SelectCommand(NorneniaDBConnection con, IDbTransaction trans, string sqlSelect,
                                                          IDictionary<string, object> whereConds, string orderBy = null)
            {
                NorneniaDBCommand cmd = SelectCommand(con, trans, sqlSelect, whereConds);
                if (!string.IsNullOrEmpty(orderBy))
                    cmd.CommandText = cmd.CommandText + " ORDER BY " + orderBy;
                return cmd;
            }
        }
    }
}
