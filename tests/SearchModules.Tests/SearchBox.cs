using System;
using Nornenia.DB;
using workplace;
using workplace.searchboxmodule;
using wpcommon;
using static Nornenia.DB.DBAccess;

namespace SearchModules.Tests
{
    /// <summary>
    /// The search box module started once per test run on the test database, as the module manager starts it
    /// (system archive and schema from NorneniaConfigSection in App.config).
    /// </summary>
    internal static class SearchBox
    {
        internal const string ConnectionString = "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";

        private class Manager : IWorkplaceManager
        {
            public DatabaseType dbtype() { return DatabaseType.PostgreSql; }
            public string dbconnectionstring() { return ConnectionString; }
            public string dbschema() { return "nornenia"; }
        }

        static SearchBox()
        {
            new SearchBoxModule().initialized(new Manager());
        }

        internal static Services Services
        {
            get { return SearchBoxModule.GetServices(); }
        }

        /// <summary>A user id of this test's own, so that rows of other runs do not count.</summary>
        internal static int NewUserId()
        {
            return new Random().Next(1000000, int.MaxValue);
        }

        internal static object Scalar(string sql)
        {
            using (NorneniaDBConnection con = ConnectNorneniaDB(ConnectionString, DatabaseType.PostgreSql))
            {
                return con.ExecuteScalar(null, sql);
            }
        }
    }
}
