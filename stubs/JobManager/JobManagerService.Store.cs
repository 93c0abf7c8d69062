// Stand-in for the NORNENIA job-manager service: the job table. The real service keeps its jobs in the
// database table DBO.JOB_QUEUE, which CleanUpJob reads (finished jobs: JOB_STATUS 3, FINISH_DATE). With a
// connection string the stand-in writes every change of a job into dbo.job_queue (schema/300_jobs.sql);
// the jobs themselves (schedules, instances, log) stay in memory.
using Npgsql;

namespace Nornenia.JobManager.Stub
{
    public partial class JobManagerService
    {
        public JobManagerService()
        {
        }

        /// <param name="connectionString">PostgreSQL database holding dbo.job_queue; null keeps everything in memory</param>
        public JobManagerService(string connectionString)
        {
            // Not enlisted: under Mono a completed ambient TransactionScope can be left on a thread (seen after
            // WCF calls), and Npgsql's auto-enlist then fails with "The current TransactionScope is already complete".
            ConnectionString = connectionString == null ? null : new NpgsqlConnectionStringBuilder(connectionString) { Enlist = false }.ToString();
        }

        public string ConnectionString { get; }

        private void Changed(Entry e)
        {
            if (ConnectionString == null)
                return;
            using (var con = new NpgsqlConnection(ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText =
                    "INSERT INTO dbo.job_queue (job_id, job_name, job_class, tenant, active, job_status, cur_errors, processed, settings, last_run, finish_date) " +
                    "VALUES (@id, @name, @class, @tenant, @active, @status, @errors, @processed, @settings, @lastRun, @finishDate) " +
                    "ON CONFLICT (job_id) DO UPDATE SET job_name = EXCLUDED.job_name, job_class = EXCLUDED.job_class, tenant = EXCLUDED.tenant, " +
                    "active = EXCLUDED.active, job_status = EXCLUDED.job_status, cur_errors = EXCLUDED.cur_errors, processed = EXCLUDED.processed, " +
                    "settings = EXCLUDED.settings, last_run = EXCLUDED.last_run, finish_date = EXCLUDED.finish_date";
                cmd.Parameters.AddWithValue("id", e.Desc.JobId);
                cmd.Parameters.AddWithValue("name", (object)e.Desc.JobName ?? System.DBNull.Value);
                cmd.Parameters.AddWithValue("class", (object)e.Desc.JobClass ?? System.DBNull.Value);
                cmd.Parameters.AddWithValue("tenant", e.Desc.Tenant);
                cmd.Parameters.AddWithValue("active", e.Desc.Active);
                cmd.Parameters.AddWithValue("status", (int)e.Desc.Status);
                cmd.Parameters.AddWithValue("errors", e.Desc.CurErrors);
                cmd.Parameters.AddWithValue("processed", e.Desc.Processed);
                cmd.Parameters.AddWithValue("settings", NpgsqlTypes.NpgsqlDbType.Bytea, (object)e.Desc.Settings ?? System.DBNull.Value);
                cmd.Parameters.AddWithValue("lastRun", NpgsqlTypes.NpgsqlDbType.Timestamp, (object)e.Desc.LastRun ?? System.DBNull.Value);
                cmd.Parameters.AddWithValue("finishDate", NpgsqlTypes.NpgsqlDbType.Timestamp, (object)e.Desc.FinishDate ?? System.DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        private void Removed(string jobId)
        {
            if (ConnectionString == null)
                return;
            using (var con = new NpgsqlConnection(ConnectionString))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = "DELETE FROM dbo.job_queue WHERE job_id = @id";
                cmd.Parameters.AddWithValue("id", jobId);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
