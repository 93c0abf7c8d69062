using System;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace Nornenia.DB.Tests
{
    /// <summary>The test database: NORNENIA_TEST_DB, else the one schema/create-db.sh makes on 127.0.0.1.</summary>
    internal static class Db
    {
        public static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("NORNENIA_TEST_DB")
            ?? "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";

        public static NorneniaDBConnection Connect() => ConnectNorneniaDB(ConnectionString, DatabaseType.Postgres);
    }
}
