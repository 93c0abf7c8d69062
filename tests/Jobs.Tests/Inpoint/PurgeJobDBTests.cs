/*
 * Checks PurgeJobDB against the purge tables. Requests for one tenant are inserted by SQL, the job
 * picks the next request, reads its items and finishes it, and the outcome is verified by SQL.
 */
using System;
using System.Collections.Generic;
using PurgeStatus = inPoint.Common.Purge.PurgeStatus;
using inPoint.Jobs.Purge;
using Nornenia.DB;
using wpcommon;
using Xunit;

namespace Jobs.Tests.Inpoint
{
    /// <summary>The purge tables of inPoint.Jobs (PurgeJobDB, schema/315_purge.sql).</summary>
    public class PurgeJobDBTests
    {
        /// <summary>
        /// Inserts a purge request with a fresh GUID as pid and returns the generated id through
        /// RETURNING. The int cast expects an integer id column.
        /// </summary>
        private static int Request(int tenant, string name, int status, int priority)
        {
            return (int)Db.Scalar("INSERT INTO nornenia.ip_purge_request (tenant_id, pid, name, creation_date, status, priority) VALUES (@t, @p, @n, now(), @s, @pr) RETURNING id",
                "t", tenant, "p", Guid.NewGuid().ToString("N"), "n", name, "s", status, "pr", priority);
        }

        [Fact]
        public void TheJobTakesReleasedRequestsByPriorityAndFinishingDropsTheItems()
        {
            const int tenant = 32;
            // Tenant 32's requests are deleted before and after the test, so rows from earlier
            // runs cannot be picked.
            Db.Scalar("DELETE FROM nornenia.ip_purge_request WHERE tenant_id=@t", "t", tenant);
            // This request has the highest priority, 9, but is only validated, so the job must
            // skip it. Between the other two, priority 5 beats 1, and "high" is chosen.
            Request(tenant, "in preparation", (int)PurgeStatus.StatusValidated, 9);
            Request(tenant, "low", (int)PurgeStatus.Verify, 1);
            int high = Request(tenant, "high", (int)PurgeStatus.Supercede, 5);
            Db.Scalar("INSERT INTO nornenia.ip_purge_items (purge_id, uri) VALUES (@id, 'nornenia-item://hierarchy=1@path=2$5'), (@id, 'nornenia-item://hierarchy=1@path=2$6')", "id", high);

            var db = new PurgeJobDB(tenant, "nornenia");
            using (DBAccess.NorneniaDBConnection conn = ConfigurationFileManager.NorneniaDbConnection)
            {
                // Taking the next request stamps this machine's name on it.
                PurgeRequest next = db.FindPurgeRequestNext(conn, null);
                Assert.Equal("high", next.Name);
                Assert.Equal(Environment.MachineName, next.Machine);

                List<PurgeItemSimple> items, extra;
                // Two items were inserted, but the call with 1 yields a single item: the first
                // URI, ending in $5.
                Assert.True(db.FindPurgeItems(false, conn, null, high, 1, out items, out extra));
                Assert.Equal("nornenia-item://hierarchy=1@path=2$5", Assert.Single(items).TextUri);
                Assert.False(db.LockPurgeItems(conn, null, ref next)); // cancelled, not released for verification

                next.Status = PurgeStatus.Superseded;
                // KeepRequestEnum.Request keeps the request row, now Superseded with a finished
                // date, while its items are removed, as the queries below show.
                db.FinishRequest(conn, null, next, KeepRequestEnum.Request);
            }
            Assert.Equal((int)PurgeStatus.Superseded, Db.Scalar("SELECT status FROM nornenia.ip_purge_request WHERE id=@id", "id", high));
            Assert.NotNull(Db.Scalar("SELECT finished_date FROM nornenia.ip_purge_request WHERE id=@id", "id", high));
            // count(*) comes back from Npgsql as a long, hence 0L.
            Assert.Equal(0L, Db.Scalar("SELECT count(*) FROM nornenia.ip_purge_items WHERE purge_id=@id", "id", high));
            Db.Scalar("DELETE FROM nornenia.ip_purge_request WHERE tenant_id=@t", "t", tenant);
        }
    }
}
