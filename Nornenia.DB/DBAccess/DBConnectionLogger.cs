/*
 * A connection subclass whose Create...Logger methods make commands and command builders that
 * route execution through LogStatement. LogStatement first appends the statement text to the
 * script held in CurrentScript, if one is set, and then writes it with its parameters to log4net
 * at debug level. Factory lazily makes one script factory per connection.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// A connection whose commands write each statement they run, with its parameters, to the log4net logger
        /// <c>Nornenia.DB.DBConnectionLogger</c> (debug level). Otherwise it behaves like <see cref="NorneniaDBConnection"/>.
        /// </summary>
        public partial class DBConnectionLogger : NorneniaDBConnection
        {
            /// <summary>
            /// One logger is shared by all instances; its debug level decides whether LogStatement
            /// formats parameters at all.
            /// </summary>
            internal static readonly log4net.ILog Log = log4net.LogManager.GetLogger("Nornenia.DB.DBConnectionLogger");

            public DBConnectionLogger(string connectionString, DatabaseType dbType, string schema)
                : base(connectionString, dbType)
            {
                Schema = schema;
            }

            /// <summary>The schema of the archive this connection serves.</summary>
            public string Schema { get; }

            /// <summary>Begins change scripts that record what this connection runs.</summary>
            public Scripting.DBScriptFactory Factory => _factory ?? (_factory = new Scripting.DBScriptFactory(this));

            /// <summary>
            /// Created on the first read of Factory and reused for the life of this connection.
            /// </summary>
            private Scripting.DBScriptFactory _factory;

            /// <summary>The script that records this connection's statements, or null.</summary>
            internal Scripting.DBScript CurrentScript { get; set; }

            public DBCommandLogger CreateCommandLogger()
            {
                return CreateCommandLogger(null, null);
            }

            public DBCommandLogger CreateCommandLogger(IDbTransaction trans)
            {
                return CreateCommandLogger(trans, null);
            }

            public DBCommandLogger CreateCommandLogger(IDbTransaction trans, string commandText)
            {
                // The base connection builds the command; only its inner DbCommand is kept and
                // wrapped in a DBCommandLogger, so execution passes through OnExecuting and is
                // logged.
                NorneniaDBCommand cmd = CreateCommand(trans, commandText);
                return new DBCommandLogger(this, cmd.DbCommand);
            }

            public DBCommandBuilderLogger.Update CreateUpdateLogger(IDbTransaction trans, string tableName, IDictionary<string, object> values, IDictionary<string, object> conditions)
            {
                DBCommandBuilderLogger.Update update = new DBCommandBuilderLogger.Update(this, trans, tableName);
                // Either dictionary may be null and is then skipped; each entry of values becomes
                // a SET column and each entry of conditions an equality condition.
                if (values != null)
                    foreach (KeyValuePair<string, object> v in values)
                        update.AddSet(v.Key, v.Value);
                if (conditions != null)
                    foreach (KeyValuePair<string, object> c in conditions)
                        update.AddConditionEqual(c.Key, c.Value);
                return update;
            }

            public DBCommandBuilderLogger.Insert CreateInsertLogger(IDbTransaction trans, string tableName)
            {
                return new DBCommandBuilderLogger.Insert(this, trans, tableName, null);
            }

            public DBCommandBuilderLogger.Insert CreateInsertLogger(IDbTransaction trans, string tableName, IDictionary<string, object> values)
            {
                return new DBCommandBuilderLogger.Insert(this, trans, tableName, values);
            }

            public DBCommandBuilderLogger.Update CreateUpdateLogger(IDbTransaction trans, string tableName)
            {
                return new DBCommandBuilderLogger.Update(this, trans, tableName);
            }

            public DBCommandBuilderLogger.Delete CreateDeleteLogger(IDbTransaction trans, string tableName)
            {
                return new DBCommandBuilderLogger.Delete(this, trans, tableName);
            }

            public DBCommandBuilderLogger.StoredProcedure CreateProcLogger(IDbTransaction trans, string procedureName, IDictionary<string, object> args)
            {
                return new DBCommandBuilderLogger.StoredProcedure(this, trans, procedureName, args);
            }

            /// <summary>A context owning this connection, without transaction.</summary>
            public DBContextLogger CreateContextLogger()
            {
                return DBContextLogger.CreateOwnDBContext(this);
            }

            /// <summary>
            /// The script records the text before the debug check, so it gets every statement even
            /// when debug logging is off; a command whose connection is not a DBConnectionLogger is
            /// only logged.
            /// </summary>
            internal static void LogStatement(NorneniaDBCommand cmd)
            {
                (cmd.Connection as DBConnectionLogger)?.CurrentScript?.Record(cmd.CommandText);
                if (!Log.IsDebugEnabled)
                    return;
                // Parameters are listed as name=value with DBNull shown as NULL, e.g. @id = 5 and
                // @name = DBNull append " [@id=5, @name=NULL]" to the text; values are formatted
                // with the current culture.
                List<string> ps = new List<string>();
                foreach (IDataParameter p in cmd.Parameters)
                    ps.Add(p.ParameterName + "=" + (p.Value == DBNull.Value ? "NULL" : Convert.ToString(p.Value)));
                Log.Debug(cmd.CommandText + (ps.Count > 0 ? " [" + string.Join(", ", ps) + "]" : string.Empty));
            }
        }
    }
}
