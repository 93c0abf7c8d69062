using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        public static partial class NorneniaDBCommandBuilder
        {
            /// <summary>
            /// The table of a builder given as a statement head, e.g. "INSERT INTO s.T", "UPDATE s.T SET" or
            /// "DELETE FROM s.T" (the hierarchy module and RepositoryDB pass it so): the verb and a trailing SET are
            /// dropped; a plain table name is kept.
            /// </summary>
            internal static string TableOfStatement(string tableName)
            {
                if (string.IsNullOrEmpty(tableName))
                    return tableName;
                Match m = Regex.Match(tableName, @"^\s*(?:INSERT\s+INTO|UPDATE|DELETE\s+FROM|DELETE)\s+(?<t>.+?)(?:\s+SET)?\s*$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return m.Success ? m.Groups["t"].Value : tableName;
            }

            /// <summary>
            /// An argument of <see cref="SelectCommand"/> is a WHERE condition (column = value) when it is named
            /// like a column (no parameter prefix) and the statement does not use its parameter; arguments the
            /// statement names (@NAME) stay plain parameters.
            /// </summary>
            internal static bool IsWhereArgument(string sql, string name, string marker)
            {
                if (string.IsNullOrEmpty(sql) || string.IsNullOrEmpty(name))
                    return false;
                if (name[0] == '@' || name[0] == ':' || name[0] == '?')
                    return false;
                foreach (string m in new[] { marker, "@" + name, ":" + name })
                {
                    if (!string.IsNullOrEmpty(m) && Regex.IsMatch(sql, Regex.Escape(m) + @"(?![\w$#])", RegexOptions.IgnoreCase))
                        return false;
                }
                return true;
            }

            internal static string WhereCondition(string column, object value, string marker)
            {
                return value == null || value == DBNull.Value ? column + " IS NULL" : column + " = " + marker;
            }

            /// <summary>Adds the conditions to the statement's WHERE (or starts one), before a closing ORDER BY / GROUP BY.</summary>
            internal static string AppendConditions(string sql, List<string> conditions)
            {
                string joined = string.Join(" AND ", conditions);
                Match tail = Regex.Match(sql, @"\s(ORDER|GROUP)\s+BY\s", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
                string head = tail.Success ? sql.Substring(0, tail.Index) : sql;
                string rest = tail.Success ? sql.Substring(tail.Index) : string.Empty;
                bool hasWhere = Regex.IsMatch(head, @"\sWHERE\s", RegexOptions.IgnoreCase);
                return head + (hasWhere ? " AND " : " WHERE ") + joined + rest;
            }
        }
    }
}
