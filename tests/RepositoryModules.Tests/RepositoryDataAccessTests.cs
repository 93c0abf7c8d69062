/*
 * Runs RepositoryDB.DataAccess import, lookup and DDL calls against a live PostgreSQL database,
 * passing the schema prefix to each call. The first two tests work inside one transaction and roll
 * it back, so their rows and their scratch table do not persist. CreateMasterItemColumn is handed
 * no connection, so its test makes and drops a randomly named table outside any transaction.
 * Random repository ids and component names keep the counts from seeing rows of other runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using HierarchyCommon;
using Nornenia.DB;
using RepositoryDB;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace RepositoryModules.Tests
{
    /// <summary>
    /// Loader import jobs of RepositoryDB.DataAccess on the test database (schema/create-db.sh;
    /// NORNENIA_TEST_DB overrides the connection string).
    /// </summary>
    public class RepositoryDataAccessTests
    {
        /// <summary>
        /// Includes the trailing dot because it is pasted straight in front of table names, both in
        /// the test SQL and inside DataAccess.
        /// </summary>
        private const string Schema = "nornenia.";

        private static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";

        /// <summary>
        /// This connection gets the schema name without the dot.
        /// </summary>
        private static DBConnectionLogger Connect() => new DBConnectionLogger(ConnectionString, DatabaseType.PostgreSql, "nornenia");

        [Fact]
        public void RepositoryFieldImportInsertsThenUpdatesAndRemovesByComponent()
        {
            var access = new DataAccess();
            // The upper bound of Next is exclusive, so ids range from 100000 to int.MaxValue - 1.
            // The COUNT queries below filter on this id.
            int repositoryId = new Random().Next(100000, int.MaxValue);
            // Tied to the id, so that RemoveOldRepositoryFields removes only this test's fields.
            string component = "test-" + repositoryId;
            using (var con = Connect())
            using (IDbTransaction trans = con.BeginTransaction())
            {
                var field = new RepositoryField { RepositoryID = repositoryId, ColumnName = "DOCNO", IsPrimaryKey = true, ComponentID = component };
                access.ImportRepositoryField(con, trans, Schema, field);
                // ImportRepositoryField writes the generated key back into the object it was
                // given.
                int firstId = field.RepositoryFieldID;
                Assert.True(firstId > 0);

                // The same repository and column again is an update of that row, not a second row.
                var again = new RepositoryField { RepositoryID = repositoryId, ColumnName = "DOCNO", Tokenize = true, ComponentID = component };
                access.ImportRepositoryField(con, trans, Schema, again);
                // Matching on repository and column, the import reuses the first row's key and
                // writes that key into the second object.
                Assert.Equal(firstId, again.RepositoryFieldID);
                Assert.Equal(1L, Convert.ToInt64(con.ExecuteScalar(trans, $"SELECT COUNT(*) FROM {Schema}AmsRepositoryField WHERE RepositoryID = {repositoryId}")));
                // The stored Tokenize comes from the second import. ExecuteScalar returns a boxed
                // bool here, which is why it is compared with true.
                Assert.Equal(true, con.ExecuteScalar(trans, $"SELECT Tokenize FROM {Schema}AmsRepositoryField WHERE RepositoryFieldID = {firstId}"));

                // Removal is keyed by component id. Both imports used the same component, so the
                // one row goes.
                access.RemoveOldRepositoryFields(con, trans, Schema, component);
                Assert.Equal(0L, Convert.ToInt64(con.ExecuteScalar(trans, $"SELECT COUNT(*) FROM {Schema}AmsRepositoryField WHERE RepositoryID = {repositoryId}")));
                trans.Rollback();
            }
        }

        [Fact]
        public void LookupContentsAreCopiedOnlyIntoAnEmptyTable()
        {
            var access = new DataAccess();
            using (var con = Connect())
            using (IDbTransaction trans = con.BeginTransaction())
            {
                // PostgreSQL DDL is transactional, so the rollback at the end also drops this
                // table.
                access.ExecuteDDLCommand(con, trans, $"CREATE TABLE {Schema}reptest_lookup (CODE varchar(10) PRIMARY KEY, LABEL varchar(50))");
                con.ExecuteNonQuery(trans, $"INSERT INTO {Schema}reptest_lookup VALUES ('A', 'Alpha'), ('B', NULL)");
                // A Repository with only tableName set is enough to read the table's rows.
                LookUpContents contents = access.GetLookUpTableContentList(con, trans, Schema, new Repository { tableName = "reptest_lookup" });
                Assert.Equal(2, contents.Contents.Count);

                // Into a table that holds rows nothing is copied; into an empty one every row is.
                access.ImportLookUpTableContents(con, trans, Schema, contents);
                // The table still holds both rows, so the import adds nothing. The count stays 2,
                // with no duplicates and no key error raised.
                Assert.Equal(2, access.GetLookUpTableContentCount(con, trans, Schema, "reptest_lookup"));
                con.ExecuteNonQuery(trans, $"DELETE FROM {Schema}reptest_lookup");
                // Once the table is emptied, the same contents fill it again.
                access.ImportLookUpTableContents(con, trans, Schema, contents);
                Assert.Equal(2, access.GetLookUpTableContentCount(con, trans, Schema, "reptest_lookup"));
                // The NULL label comes back as DBNull, not as an empty string.
                Assert.Equal(DBNull.Value, con.ExecuteScalar(trans, $"SELECT LABEL FROM {Schema}reptest_lookup WHERE CODE = 'B'"));
                trans.Rollback();
            }
        }

        [Fact]
        public void MasterItemColumnIsAddedWithTheEnginesTypeName()
        {
            // An eight-character hex suffix keeps concurrent or repeated runs from colliding on
            // the table name.
            string table = Schema + "reptest_master_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var con = Connect())
            {
                // A null transaction commits the table at once. CreateMasterItemColumn gets no
                // connection or transaction through which it could see uncommitted work.
                con.ExecuteNonQuery(null, $"CREATE TABLE {table} (ID integer)");
                try
                {
                    Assert.True(new DataAccess().CreateMasterItemColumn(table, "AMOUNT", DbType.Int32));
                    // The column's existence is checked through a separate call on the test's own
                    // connection.
                    Assert.True(con.CheckTableColumn(null, table, "AMOUNT"));
                }
                finally
                {
                    // In finally, so a failed assertion does not leave the table behind.
                    con.ExecuteNonQuery(null, $"DROP TABLE {table}");
                }
            }
        }

        [Fact]
        public void MasterItemColumnWithUnsafeNameIsRefusedBeforeTheDatabase()
        {
            // A name that holds a semicolon and a second statement is expected to give false
            // rather than an exception.
            Assert.False(new DataAccess().CreateMasterItemColumn("nornenia.items; DROP TABLE x", "COL", DbType.Int32));
        }
    }
}
