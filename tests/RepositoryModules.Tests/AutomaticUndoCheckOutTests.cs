/*
 * Runs one pass of AutomaticUndoCheckOutSV's private AutomaticUndoCheckOut through reflection,
 * against rows placed in nornenia.tab_checkout, and checks which rows remain. Each test creates a
 * temporary table nornenia.tab_object_9_ followed by a random suffix, and writes that suffix into
 * the job's SharedCakvesPath field. The checkout ids it uses are deleted before and after the run,
 * so leftovers of an interrupted run do not interfere. In both tests, the only rows removed are
 * purpose 2 FILE_OPERATION rows whose object id is absent from that table.
 */
using System;
using System.Reflection;
using Ixvavik;
using Nornenia.DB;
using Xunit;
using static Nornenia.DB.DBAccess;

namespace RepositoryModules.Tests
{
    /// <summary>
    /// The daily automatic undo-checkout of the doc desk module (Ixvavik.AutomaticUndoCheckOutSV) on the test
    /// database; the job's settings are set as Start() would read them, and one run is made.
    /// </summary>
    public class AutomaticUndoCheckOutTests
    {
        // The same database as App.config, which the job reaches through wpcommon.ConfigurationFileManager.
        private const string ConnectionString = "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia";

        [Fact]
        public void OneRunClearsTheCheckOutsOfObjectsThatAreGone()
        {
            // A random eight-digit hex suffix gives each test its own object table, so concurrent
            // or repeated runs do not collide.
            string type = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (NorneniaDBConnection con = ConnectNorneniaDB(ConnectionString, DatabaseType.PostgreSql))
            {
                con.ExecuteNonQuery(null, $"CREATE TABLE nornenia.tab_object_9_{type} (id integer PRIMARY KEY)");
                try
                {
                    // Removes rows left by an interrupted earlier run, because the fixed ids below
                    // would otherwise fail as duplicate keys.
                    con.ExecuteNonQuery(null, "DELETE FROM nornenia.tab_checkout WHERE id BETWEEN 900001 AND 900004");
                    con.ExecuteNonQuery(null, $"INSERT INTO nornenia.tab_object_9_{type} VALUES (900002)");
                    // Each row's objectid equals its id.
                    con.ExecuteNonQuery(null, "INSERT INTO nornenia.tab_checkout VALUES "
                        + "(900001, 900001, 1, NULL, NULL, NULL, NULL), "                 // purpose 1, not a file operation: kept
                        + "(900002, 900002, 2, 'FILE_OPERATION', 'x', 1, 1), "            // object still there: kept
                        + "(900003, 900003, 2, 'FILE_OPERATION', 'x', 1, 1), "            // object gone: cleared
                        + "(900004, 900004, 3, 'FILE_OPERATION', 'x', 1, 1)");            // other purpose: kept

                    var job = new AutomaticUndoCheckOutSV();
                    SetField(job, "NorneniaDbSchema", "nornenia");
                    SetField(job, "SharedCakvesPath", type);
                    // The method is non-public and Start() is not called, so the fields it would
                    // fill are set by hand before the single pass is invoked.
                    typeof(AutomaticUndoCheckOutSV).GetMethod("AutomaticUndoCheckOut", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(job, null);

                    // string_agg with ORDER BY gives a stable comma-separated list of the
                    // surviving ids; only 900003 is removed.
                    Assert.Equal("900001,900002,900004", Convert.ToString(con.ExecuteScalar(null,
                        "SELECT string_agg(id::text, ',' ORDER BY id) FROM nornenia.tab_checkout WHERE id BETWEEN 900001 AND 900004")));
                }
                finally
                {
                    con.ExecuteNonQuery(null, "DELETE FROM nornenia.tab_checkout WHERE id BETWEEN 900001 AND 900004");
                    con.ExecuteNonQuery(null, $"DROP TABLE nornenia.tab_object_9_{type}");
                }
            }
        }

        [Fact]
        public void ACheckOutIsClearedByItsOwnIdAndAPurposeOneCheckOutOfAnExistingObjectStays()
        {
            string type = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (NorneniaDBConnection con = ConnectNorneniaDB(ConnectionString, DatabaseType.PostgreSql))
            {
                con.ExecuteNonQuery(null, $"CREATE TABLE nornenia.tab_object_9_{type} (id integer PRIMARY KEY)");
                try
                {
                    con.ExecuteNonQuery(null, "DELETE FROM nornenia.tab_checkout WHERE id BETWEEN 900011 AND 900013");
                    // Checkout ids and object ids differ in this test, so the result shows which
                    // id the job checks and which one it deletes by.
                    con.ExecuteNonQuery(null, $"INSERT INTO nornenia.tab_object_9_{type} VALUES (800012)");
                    con.ExecuteNonQuery(null, "INSERT INTO nornenia.tab_checkout VALUES "
                        + "(900011, 900013, 2, 'FILE_OPERATION', 'x', 1, 1), "            // object 900013 gone: cleared
                        + "(900012, 800012, 1, 'FILE_OPERATION', 'x', 1, 1), "            // purpose 1, object there: kept
                        + "(900013, 800013, 3, 'FILE_OPERATION', 'x', 1, 1)");            // other purpose: kept

                    var job = new AutomaticUndoCheckOutSV();
                    SetField(job, "NorneniaDbSchema", "nornenia");
                    SetField(job, "SharedCakvesPath", type);
                    typeof(AutomaticUndoCheckOutSV).GetMethod("AutomaticUndoCheckOut", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(job, null);

                    // Only 900011 goes, because its object 900013 is absent; checkout 900013 also
                    // points at a missing object (800013) but stays because of its purpose 3.
                    Assert.Equal("900012,900013", Convert.ToString(con.ExecuteScalar(null,
                        "SELECT string_agg(id::text, ',' ORDER BY id) FROM nornenia.tab_checkout WHERE id BETWEEN 900011 AND 900013")));
                }
                finally
                {
                    con.ExecuteNonQuery(null, "DELETE FROM nornenia.tab_checkout WHERE id BETWEEN 900011 AND 900013");
                    con.ExecuteNonQuery(null, $"DROP TABLE nornenia.tab_object_9_{type}");
                }
            }
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a renamed field makes this throw
        /// NullReferenceException instead of silently skipping.
        /// </summary>
        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
