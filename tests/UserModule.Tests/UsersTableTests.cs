/*
 * Runs the user module's Manager and DataAccess against PostgreSQL with one fixed user row (id
 * 92801, a fixed Guid, tenant 7). The constructor inserts that row and Dispose removes it,
 * together with any group module rows under the same id. xUnit creates a new instance for each
 * test, so every test starts from this single row. Raw SQL goes through UserDataTests.Execute.
 */
using System;
using Nornenia.DB;
using workplace.server.usermodule;
using wpcommon;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace UserModule.Tests
{
    /// <summary>
    /// The user module's reads of the users tables (schema/320_wcf_processes.sql nornenia."Users", schema/345_api_user.sql
    /// nornenia.NorneniaUser) and its writes of a group's modules (schema/290_groupmodule.sql) on PostgreSQL.
    /// </summary>
    public class UsersTableTests : IDisposable
    {
        private const int Id = 92801;
        private static readonly Guid UserGuid = new Guid("0d6c1f3e-28a4-4e0b-9c1d-028000000001");

        public UsersTableTests()
        {
            // Dispose runs first to clear rows a failed earlier run may have left, so the insert
            // does not duplicate them.
            Dispose();
            // The doubled backslash in the C# string puts a single backslash into the SQL, giving
            // the name local\g028user that is read back below.
            Execute($"INSERT INTO nornenia.\"Users\" (\"UserId\", \"Name\", \"Email\", \"userGuid\", \"Description\", \"TenantId\") " +
                $"VALUES ({Id}, 'local\\g028user', 'g028user@local', '{UserGuid}', 'a user', 7)");
        }

        public void Dispose()
        {
            Execute($"DELETE FROM nornenia.\"Users\" WHERE \"UserId\" = {Id}");
            // The group module test writes rows whose group_id is this user id; they are removed
            // here too.
            Execute($"DELETE FROM nornenia.nornenia_groupmoduleref WHERE group_id = {Id}");
        }

        private static void Execute(string sql) => UserDataTests.Execute(sql);

        [Fact]
        public void AUserIsFoundByIdGuidOrEmailAndAFieldIsReadById()
        {
            // The lookups by id, Guid and e-mail must all find the same inserted row.
            var user = Manager.GetNorneniaUserById(Id);
            Assert.Equal(@"local\g028user", user.Name);
            Assert.Equal("g028user@local", user.Email);
            Assert.Equal(UserGuid.ToString(), user.UserGuid);
            Assert.Equal("a user", user.Description);
            Assert.Equal(7, user.TenantId);
            Assert.Equal(Id, Manager.GetNorneniaUser(guid: UserGuid).Id.Value);
            Assert.Equal(Id, Manager.GetNorneniaUser(userEmail: "g028user@local").Id.Value);

            Assert.Equal("g028user@local", new Manager().GetUserFieldByID(Id, "Email"));
        }

        [Fact]
        public void ABareUserNameIsLookedUpWithinTheGivenTenant()
        {
            // No user of that name exists in tenant 1, so the lookup gives null rather than
            // throwing.
            Assert.Null(Manager.FindUserDetailsByNameTenantId("nobody", 1));
        }

        [Fact]
        public void AnEMailIsUniqueForCreateOnlyWhileNoUserReferenceHasIt()
        {
            // The reference table is created if it is absent, because the test needs a row holding
            // a taken e-mail.
            Execute("CREATE TABLE IF NOT EXISTS nornenia.ip_st_userreference (user_id integer, user_email varchar(255))");
            Execute($"DELETE FROM nornenia.ip_st_userreference WHERE user_id = {Id}");
            Execute($"INSERT INTO nornenia.ip_st_userreference (user_id, user_email) VALUES ({Id}, 'g028taken@local')");
            try
            {
                Assert.False(new Manager().UserIsEmailUniqueForCreate("g028taken@local"));
                Assert.True(new Manager().UserIsEmailUniqueForCreate("g028free@local"));
            }
            finally
            {
                Execute($"DELETE FROM nornenia.ip_st_userreference WHERE user_id = {Id}");
            }
        }

        [Fact]
        public void AModuleThatTheGroupHasAlreadyIsNotAddedAgain()
        {
            using (var con = new DBConnectionLogger(ConfigurationFileManager.NorneniaDbConnection.ConnectionString, DatabaseType.PostgreSql, "nornenia."))
            {
                var dataAccess = new DataAccess();
                // The first insert returns 1; the same group and module a second time returns 0.
                Assert.Equal(1, dataAccess.InsertModule4Group(con, null, "nornenia.", Id, "searchbox"));
                Assert.Equal(0, dataAccess.InsertModule4Group(con, null, "nornenia.", Id, "searchbox"));
            }
        }
    }
}
