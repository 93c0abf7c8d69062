/*
 * Starts the workplace server Manager from ModuleStart.config in the output folder and checks how
 * far its module start gets on PostgreSQL. It then runs the group module's per-user module lookup
 * against reference rows the test inserts. Both tests call Start first. That sets and loads the
 * configuration and checks the database version before the Manager is taken, and the later module
 * and connection calls rely on that setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nornenia.API;
using Nornenia.DB;
using workplace;
using workplace.server;
using wpcommon;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace ServerModules.Tests
{
    /// <summary>
    /// Workplace server: the module start that ModulesManagerLoader runs, with the settings
    /// file shipped beside the main code (workplace.server/ModuleStart.config).
    /// </summary>
    public class ModuleStartTests
    {
        /// <summary>
        /// The order matters: the configuration file option is set and loaded before the version
        /// check, and the manager is taken only after both.
        /// </summary>
        private static Manager Start()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModuleStart.config");
            ConfigurationFileManagerOptions.ConfigFile = config;
            ConfigurationFileManager.LoadConfiguration(config);
            IPVersion.VerifyDBVersion(); // the 'DB' row of schema/310_modulestart.sql
            return Manager.instance();
        }

        [Fact]
        public void InitializedStopsAtHiddenStringsAndTheHierarchyModuleTheOtherModulesStartWithTheirIds()
        {
            Manager manager = Start();

            // initialized() reads the localization first; its logger name is a hidden string.
            Exception start = Assert.ThrowsAny<Exception>(() => manager.initialized());
            // GetBaseException reaches the innermost exception, whatever wraps it.
            Assert.IsType<NotSupportedException>(start.GetBaseException());

            // loadModules starts the hierarchy module first: its repository procedure has no PostgreSQL name
            // (SQL Server's and Oracle's are hidden), and a failed start leaves no module loaded.
            Exception load = Assert.Throws<Exception>(() => manager.loadModules());
            // The database error comes wrapped in a plain Exception.
            Assert.IsType<NorneniaDBException>(load.InnerException);
            Assert.Empty(manager.modules);
            // No result box is there either, since no module was loaded.
            Assert.Null(manager.resultbox());

            // The other modules of the list start on their own, except access control (SQL Server SQL).
            IModuleModel[] others =
            {
                new workplace.searchboxmodule.SearchBoxModule(), new workplace.searchenginemodule.SearchEngineModule(),
                new workplace.resultbox.ResultBoxModule(), new workplace.server.usermodule.UserModule(),
                new workplace.server.docdeskmodule.DocDeskModule(), new workplace.server.repository.RepositoryModule()
            };
            // The ids are collected in start order, and the assert below compares them in that
            // order.
            List<string> ids = new List<string>();
            foreach (IModuleModel module in others)
            {
                // Every module is started with the same manager object.
                module.initialized(manager);
                ids.Add(module.id);
            }
            // These are the ids the modules report, which are not their class names; for example
            // DocDeskModule reports "myDesk".
            Assert.Equal(new[] { "searchbox", "searchengine", "Results", "usermodule", "myDesk", "RepositoryModule" }, ids);
            // Access control throws NorneniaDBException directly, unwrapped.
            Assert.Throws<NorneniaDBException>(() => new workplace.AccessControlModule.AccessControlModule().initialized(manager));
        }

        [Fact]
        public void GroupModuleGivesTheModulesOfTheUsersGroupsOnce()
        {
            Manager manager = Start();
            // The user id lies between 700000 and 799999. The same value and the one after it also
            // serve as group ids.
            int user = 700000 + new Random().Next(100000);
            workplace.groupmodule.server.Manager groups = new workplace.groupmodule.server.Manager(manager);
            groups.initialized();
            using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
            {
                // Rows left by an earlier run with the same id are removed before inserting.
                con.ExecuteNonQuery(null, "DELETE FROM nornenia.nornenia_usergroupref WHERE user_id = " + user);
                con.ExecuteNonQuery(null, "DELETE FROM nornenia.nornenia_groupmoduleref WHERE group_id IN (" + user + ", " + (user + 1) + ")");
                // The user belongs to two groups: user and user + 1.
                con.ExecuteNonQuery(null, "INSERT INTO nornenia.nornenia_usergroupref (group_id, user_id) VALUES (" + user + ", " + user + "), (" + (user + 1) + ", " + user + ")");
                // Both groups grant searchbox, so the lookup below meets it twice.
                con.ExecuteNonQuery(null, "INSERT INTO nornenia.nornenia_groupmoduleref (group_id, module_name) VALUES (" + user + ", 'searchbox'), ("
                    + user + ", 'resultbox'), (" + (user + 1) + ", 'searchbox')");

                // searchbox comes back once although two groups grant it, in the order resultbox,
                // searchbox. Cast is used because the result is not a generic sequence.
                Assert.Equal(new[] { "resultbox", "searchbox" }, groups.modules4user(new NorneniaUser(user, "u", "u", "u@example.org")).Cast<string>());
                // user + 2 is in no group, so the list is empty.
                Assert.Empty(groups.modules4user(new NorneniaUser(user + 2, "v", "v", "v@example.org")));
                // The reference rows are removed again before the connection is disposed.
                con.ExecuteNonQuery(null, "DELETE FROM nornenia.nornenia_usergroupref WHERE user_id = " + user);
                con.ExecuteNonQuery(null, "DELETE FROM nornenia.nornenia_groupmoduleref WHERE group_id IN (" + user + ", " + (user + 1) + ")");
            }
        }
    }
}
