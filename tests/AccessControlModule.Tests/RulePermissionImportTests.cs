using System;
using Nornenia.DB;
using workplace.AccessControlCommon;
using workplace.AccessControlModule;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace AccessControlModule.Tests
{
    /// <summary>Rule permission import (DataAccess.AddRulePermission) on PostgreSQL.</summary>
    public class RulePermissionImportTests
    {
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";

        private static RulePermission Rule(string owner, int aclId)
        {
            return new RulePermission { TableName = "acltest", Owner = owner, ColumnName = "status", ColumnValue = "open", AclID = aclId };
        }

        private static object Scalar(DBConnectionLogger con, string sql)
        {
            using (var cmd = con.CreateCommand(null)) { cmd.CommandText = sql; return cmd.ExecuteScalar(); }
        }

        [Fact]
        public void ImportInsertsThenUpdatesTheRuleOfTheOwnersTable()
        {
            using (DBConnectionLogger con = ConnectDBLogger(SetupType.Undefined, ConnectionString, DatabaseType.PostgreSql, "nornenia"))
            {
                Scalar(con, "CREATE TABLE IF NOT EXISTS nornenia.fa_acltest_permtable (id integer, owner varchar(50))");
                Scalar(con, "DELETE FROM nornenia.fa_acltest_permtable");
                Scalar(con, "INSERT INTO nornenia.fa_acltest_permtable VALUES (7, 'alice')");
                Scalar(con, "DELETE FROM nornenia.fa_permount WHERE table_name = 'acltest'");
                var dataAccess = new DataAccess();

                dataAccess.Consinsert(con, null, "nornenia.", Rule("alice", 5));
                dataAccess.Consinsert(con, null, "nornenia.", Rule("alice", 9));
                dataAccess.Consinsert(con, null, "nornenia.", Rule("bob", 11)); // no owner row: nothing written

                Assert.Equal(1L, Convert.ToInt64(Scalar(con, "SELECT COUNT(*) FROM nornenia.fa_permount WHERE table_name = 'acltest'")));
                Assert.Equal(9, Convert.ToInt32(Scalar(con, "SELECT acl_id FROM nornenia.fa_permount WHERE table_name = 'acltest'")));
                Assert.Equal(7, Convert.ToInt32(Scalar(con, "SELECT table_id FROM nornenia.fa_permount WHERE table_name = 'acltest'")));
            }
        }
    }
}
