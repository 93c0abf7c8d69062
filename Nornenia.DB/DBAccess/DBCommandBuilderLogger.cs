/*
 * Four command builders for insert, update, stored procedure and delete, each passing its
 * constructor arguments to the matching NorneniaDBCommandBuilder base and overriding only Execute.
 * Execute writes the built text into the command, hands the command to
 * DBConnectionLogger.LogStatement, which records and logs it, and then lets the base run it.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>The command builders of a <see cref="DBConnectionLogger"/>: they log each statement before running it.</summary>
        public static partial class DBCommandBuilderLogger
        {
            public partial class Insert : NorneniaDBCommandBuilder.Insert
            {
                /// <summary>
                /// values may be null; DBConnectionLogger.CreateInsertLogger passes null in its
                /// two-argument form.
                /// </summary>
                public Insert(NorneniaDBConnection con, IDbTransaction trans, string tableName, IDictionary<string, object> values)
                    : base(con, trans, tableName, values)
                {
                }

                public override int Execute()
                {
                    // The text must be set before logging, since LogStatement reads
                    // Command.CommandText; logging comes before base.Execute, so a statement that
                    // then fails is still in the log and in the current script.
                    Command.CommandText = BuildCommandText();
                    DBConnectionLogger.LogStatement(Command);
                    return base.Execute();
                }
            }

            public partial class Update : NorneniaDBCommandBuilder.Update
            {
                public Update(NorneniaDBConnection con, IDbTransaction trans, string tableName)
                    : base(con, trans, tableName)
                {
                }

                public override int Execute()
                {
                    Command.CommandText = BuildCommandText();
                    DBConnectionLogger.LogStatement(Command);
                    return base.Execute();
                }
            }

            public partial class StoredProcedure : NorneniaDBCommandBuilder.StoredProcedure
            {
                public StoredProcedure(NorneniaDBConnection con, IDbTransaction trans, string procedureName, IDictionary<string, object> args)
                    : base(con, trans, procedureName, args)
                {
                }

                public override int Execute()
                {
                    // The same order holds here: the procedure's command text is logged before it
                    // runs.
                    Command.CommandText = BuildCommandText();
                    DBConnectionLogger.LogStatement(Command);
                    return base.Execute();
                }
            }

            public partial class Delete : NorneniaDBCommandBuilder.Delete
            {
                public Delete(NorneniaDBConnection con, IDbTransaction trans, string tableName)
                    : base(con, trans, tableName)
                {
                }

                public override int Execute()
                {
                    Command.CommandText = BuildCommandText();
                    DBConnectionLogger.LogStatement(Command);
                    return base.Execute();
                }
            }
        }
    }
}
