/*
 * Exercises the manager's page settings for one tenant. It writes a row without an owner and two
 * versions of one user's row. It then checks which row each read returns, and that clearing the
 * user's row brings back the fallback. The constructor creates and empties the tenant table and
 * registers the tenant; Dispose empties the table again, so every test starts with no rows.
 */
using System;
using System.Text;
using Nornenia.DB;
using workplace.server.usermodule;
using wpcommon;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace UserModule.Tests
{
    /// <summary>
    /// User data (page settings) of a tenant on PostgreSQL: tenant 7 is set up as tenant set-up does
    /// (a row in IP_TENANTS and its own table USERDATA_7).
    /// </summary>
    public class UserDataTests : IDisposable
    {
        private const int Tenant = 7;
        private readonly Manager manager = new Manager();

        public UserDataTests()
        {
            // LIKE with INCLUDING ALL copies the base table's columns, defaults, constraints and
            // indexes, so the tenant table has the shared layout.
            Execute("CREATE TABLE IF NOT EXISTS nornenia.userdata_7 (LIKE nornenia.userdata INCLUDING ALL)");
            Execute("DELETE FROM nornenia.userdata_7");
            // ON CONFLICT DO NOTHING keeps the insert from failing when tenant 7 was already
            // registered by an earlier run.
            Execute("INSERT INTO nornenia.ip_tenants (id, name, default_archive_id) VALUES (7, 'test tenant 7', 1) ON CONFLICT (id) DO NOTHING");
        }

        public void Dispose()
        {
            Execute("DELETE FROM nornenia.userdata_7");
        }

        /// <summary>
        /// Opens a fresh connection for each statement, and the using blocks dispose both the
        /// command and the connection.
        /// </summary>
        internal static void Execute(string sql)
        {
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            using (NorneniaDBCommand cmd = con.CreateCommand(null, sql))
                cmd.ExecuteNonQuery();
        }

        private static string Text(byte[] data) => data == null ? null : Encoding.UTF8.GetString(data);

        [Fact]
        public void AUsersOwnRowWinsOverThePageRowWithoutOwner()
        {
            manager.SetUserData(Tenant, null, "inbox", Encoding.UTF8.GetBytes("page default"));
            manager.SetUserData(Tenant, 5, "inbox", Encoding.UTF8.GetBytes("user 5 v1"));
            // A second write for the same user and key replaces the first, so later reads see v2.
            manager.SetUserData(Tenant, 5, "inbox", Encoding.UTF8.GetBytes("user 5 v2"));

            Assert.Equal("user 5 v2", Text(manager.GetUserData(Tenant, 5, "inbox")));
            // Another user falls back to the row without owner; the private read does not.
            Assert.Equal("page default", Text(manager.GetUserData(Tenant, 6, "inbox")));
            Assert.Null(manager.GetUserPrivateData(Tenant, 6, "inbox"));
            Assert.Equal("user 5 v2", Text(manager.GetUserPrivateData(Tenant, 5, "inbox")));

            manager.ClearUserData(Tenant, 5, "inbox");
            Assert.Equal("page default", Text(manager.GetUserData(Tenant, 5, "inbox")));
        }

        [Fact]
        public void AnUnknownTenantIsRefused()
        {
            // No tenant row is set up for 4711, and the read is expected to throw rather than
            // return null.
            Assert.Throws<TenantNotFoundException>(() => manager.GetUserData(4711, 5, "inbox"));
        }
    }
}
