/*
 * Runs the database layer against PostgreSQL on a fresh table for each test: xUnit builds a new
 * class instance per test, so the constructor creates the table and Dispose drops it. The tests
 * cover parameter markers and output parameters, the insert, update, delete and select builders,
 * and column metadata read into a table-info class. They also cover unique-key error
 * classification, statement logging inside a script, transaction contexts, and SQL Server-style
 * brackets and dotted procedure names passed on to PostgreSQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.DB;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace Nornenia.DB.Tests
{
    /// <summary>Parameters, builders and transactions on a table of its own in the test database.</summary>
    public class CommandTests : IDisposable
    {
        /// <summary>
        /// The first 8 hex digits of a hyphen-free Guid give a table name unique enough that
        /// concurrent runs do not share rows.
        /// </summary>
        private readonly string _table = "nornenia.dbtest_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// ID is serial, so inserts get ascending keys starting at 1, and NAME is UNIQUE, so the
        /// duplicate-key test can provoke a violation.
        /// </summary>
        public CommandTests()
        {
            using (var con = Db.Connect())
                con.ExecuteNonQuery(null, $"CREATE TABLE {_table} (ID serial PRIMARY KEY, NAME varchar(50) UNIQUE, AMOUNT numeric(10,2), DELETED smallint)");
        }

        public void Dispose()
        {
            using (var con = Db.Connect())
                con.ExecuteNonQuery(null, $"DROP TABLE IF EXISTS {_table}");
        }

        private int Count(NorneniaDBConnection con, string where = "1 = 1") =>
            Convert.ToInt32(con.ExecuteScalar(null, $"SELECT COUNT(*) FROM {_table} WHERE {where}"));

        [Fact]
        public void ParametersInAndOut()
        {
            using (var con = Db.Connect())
            {
                using (var cmd = con.CreateCommand())
                {
                    string marker = cmd.AddParameterIn("@amount", DbType.Decimal, 2.5m);
                    Assert.Equal("@amount", marker);
                    // The returned markers are spliced into the SQL; a name given without @ is
                    // later addressed by that bare name. Worked value: 2.5 * 4 is numeric 10.0,
                    // and with suffix x the result is the string 10.0x.
                    cmd.CommandText = $"SELECT {marker} * {cmd.AddParameterInValue("factor", 4)} || {cmd.AddParameterIn("suffix", DbType.String, null)}";
                    Assert.Equal(DBNull.Value, cmd.ExecuteScalar()); // NULL suffix: DBNull (no row would be null)
                    cmd.SetParamValue("suffix", "x");
                    Assert.Equal("10.0x", cmd.ExecuteScalar());
                }

                // A function in pg_temp belongs to this session only; 7 / 2 gives half 3 and 7 % 2
                // gives rest 1.
                con.ExecuteNonQuery(null, "CREATE FUNCTION pg_temp.dbtest_split(total int, OUT half int, OUT rest int) AS 'SELECT total / 2, total % 2' LANGUAGE sql");
                using (var proc = con.CreateProc(null, "pg_temp.dbtest_split", new Dictionary<string, object> { { "@total", 7 } }))
                {
                    // The two output parameters are added with and without @ and read back with
                    // the other spelling, so both spellings must reach the same parameter.
                    proc.AddParam("@half", DbType.Int32, ParameterDirection.Output);
                    proc.AddParamOut("rest", DbType.Int32, 0);
                    proc.Execute();
                    Assert.Equal(3, proc.GetParamValue("half"));
                    Assert.Equal(1, Convert.ToInt32(proc.GetParamValue("@rest")));
                }
            }
        }

        [Fact]
        public void BuildersInsertUpdateDeleteAndSelect()
        {
            using (var con = Db.Connect())
            {
                int id;
                using (var insert = con.CreateInsert(null, _table))
                {
                    insert.AddValue("NAME", DbType.String, "first").AddValue("AMOUNT", 1.25m).AddValue("DELETED", DbType.Int16, false);
                    // ID is left to the serial column, and its generated value is read back
                    // through AutoKeyValue after each Execute.
                    insert.SetAutoKeyParameter("ID", DbType.Int32, 0);
                    Assert.Equal(1, insert.Execute());
                    id = (int)insert.AutoKeyValue;
                    // Running the same builder again with only NAME changed inserts a second row,
                    // whose key is the next serial value, id + 1.
                    insert.SetParamValue("NAME", "second");
                    insert.Execute();
                    Assert.Equal(id + 1, insert.AutoKeyValue);
                }

                using (var update = con.CreateUpdate(null, _table))
                {
                    // Only the row with the first id changes: AMOUNT becomes NULL, and DELETED,
                    // inserted as false and stored as 0, goes to 1 through raw SQL text.
                    update.AddConditionEqual("ID", id).AddSet("AMOUNT", DbType.Decimal, null).AddSetString("DELETED = DELETED + 1");
                    Assert.Equal(1, update.Execute());
                }
                Assert.Equal(1, Count(con, $"AMOUNT IS NULL AND DELETED = 1 AND ID = {id}"));

                using (var select = NorneniaDBCommandBuilder.SelectCommand(con, null, $"SELECT NAME FROM {_table} WHERE ID = @ID",
                    new Dictionary<string, object> { { "ID", id + 1 } }))
                    Assert.Equal("second", select.ExecuteScalar());

                using (var delete = con.CreateDelete(null, _table, new Dictionary<string, object> { { "NAME", "first" } }))
                    Assert.Equal(1, delete.Execute());
                Assert.Equal(1, Count(con));
                Assert.True(con.TableExists(_table, null));
                // The lower-case column name is expected to match, since PostgreSQL folds the
                // unquoted AMOUNT of the CREATE TABLE to lower case.
                Assert.True(con.CheckTableColumn(null, _table, "amount"));
            }
        }

        /// <summary>
        /// Public ColumnInfo fields are named after the table's columns. The base constructor is
        /// expected to fill them from the database, replacing even the declared money type of
        /// AMOUNT.
        /// </summary>
        private class Items : NorneniaDBTableInfo
        {
            public ColumnInfo ID;
            public ColumnInfo NAME;
            public ColumnInfo AMOUNT = new ColumnInfo("AMOUNT", DbType.Currency, "money", LenType.Len0, 0, 0, true);

            public Items(string fullName, NorneniaDBConnection con) : base(fullName, con) { }
        }

        [Fact]
        public void TableInfoReadsColumnTypesFromTheDatabase()
        {
            using (var con = Db.Connect())
            {
                var items = new Items(_table, con);
                Assert.Equal("ID", items.ID.Name);
                Assert.Equal(DbType.Int32, items.ID.DataType);
                Assert.Equal(50, items.NAME.DataLength);
                Assert.Equal(10, items.AMOUNT.DataPrecision); // the database's numeric(10,2), not the declared money
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = $"SELECT COUNT(*) FROM {items.TableName} WHERE {items.NAME.Name} = {cmd.AddParameterIn(items.NAME, "none")}";
                    // COUNT(*) is bigint in PostgreSQL, so the scalar is a long.
                    Assert.Equal(0L, cmd.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void DuplicateKeyIsReportedAsUniqueKeyError()
        {
            using (var con = Db.Connect())
            {
                con.ExecuteInsert(null, "", _table, "NAME", "twice");
                // The second row repeats the UNIQUE NAME, so the insert fails, and the exception
                // must classify itself both as a unique-key error and as an integrity error.
                var ex = Assert.Throws<NorneniaDBException>(() => con.ExecuteInsert(null, "", _table, "NAME", "twice"));
                Assert.True(ex.IsUniqueKeyException());
                Assert.True(ex.IsIntegrityViolationException());
                Assert.Contains("INSERT INTO", ex.Message);
            }
        }

        [Fact]
        public void LoggingConnectionRecordsTheStatementsOfAScript()
        {
            using (var con = ConnectDBLogger(SetupType.Undefined, Db.ConnectionString, DatabaseType.PostgreSql, "nornenia"))
            using (var script = con.Factory.BeginScript(ScriptType.NorneniaConfiguration))
            {
                using (var update = con.CreateUpdateLogger(null, _table))
                    update.AddSet("NAME", "x").AddConditionEqual("ID", -1).Execute();
                Assert.Single(script.Statements);
                Assert.StartsWith("UPDATE " + _table + " SET NAME = @NAME", script.Statements[0]);
                script.CommitScript("done");
                Assert.Throws<InvalidOperationException>(() => script.SetAsFailed("late"));
            }
        }

        [Fact]
        public void OwnContextRollsBackUnlessCommitted()
        {
            // The context is disposed without Commit, so its insert is expected to roll back.
            using (var ctx = DBContext.CreateOwnDBContext(Db.Connect(), true))
            using (var insert = ctx.Connection.CreateInsert(ctx.Transaction, _table))
            {
                insert.AddValue("NAME", "rolled back").Execute();
            }
            using (var ctx = DBContext.CreateOwnDBContext(Db.Connect(), true))
            {
                ctx.Connection.ExecuteInsert(ctx.Transaction, "", _table, "NAME", "kept");
                using (var outer = DBContext.CreateExternalDBContext(ctx.Connection, ctx.Transaction))
                    outer.Commit(); // an external context leaves the commit to the owner
                ctx.Commit();
                Assert.Null(ctx.Connection.Transaction);
                Assert.Equal(1, Convert.ToInt32(ctx.Connection.ExecuteScalar(null, "SELECT 1"))); // no stale transaction
            }
            using (var con = Db.Connect())
                Assert.Equal(1, Count(con, "NAME = 'kept'") + Count(con, "NAME = 'rolled back'"));
        }

        [Fact]
        public void SqlServerBracketsAndThreeDotProcedureNamesReachPostgreSqlAsPlainNames()
        {
            string name = _table.Substring("nornenia.".Length);
            using (var con = Db.Connect())
            {
                // The user module's lookup: "[" + schema + "].[NorneniaTenants]" and AdSynchronizer's schema + "[NAME]" (schema "nornenia.").
                con.ExecuteNonQuery(null, $"INSERT INTO nornenia.[{name}] (NAME) VALUES ('[kept]')");
                // Brackets inside string literals, such as '[kept]' and the LIKE pattern '[%',
                // must pass through unchanged while the bracketed schema and table names still
                // resolve.
                Assert.Equal("[kept]", con.ExecuteScalar(null, $"SELECT t.NAME FROM [nornenia.].[{name}] t WHERE t.NAME LIKE '[%'"));

                // Ixvavik.Notification's procedure names: NorneniaDbSchemaDot + "" (no Oracle package) + ".NAME".
                con.ExecuteNonQuery(null, $"CREATE FUNCTION {_table}_fn(total int) RETURNS int AS 'SELECT total * 2' LANGUAGE sql");
                try
                {
                    // Three dots between schema and name are expected to collapse to one; the
                    // function doubles 21 to 42.
                    using (var proc = con.CreateProc(null, $"nornenia...{name}_fn", new Dictionary<string, object> { { "total", 21 } }))
                        Assert.Equal(42, proc.ExecuteScalar());
                }
                finally
                {
                    // Unlike the pg_temp function, this one sits in the nornenia schema, so the
                    // finally block drops it even when the assertion fails.
                    con.ExecuteNonQuery(null, $"DROP FUNCTION {_table}_fn(int)");
                }
            }
        }
    }
}
