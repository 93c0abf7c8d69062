using System;
using System.Collections.Generic;
using Nornenia.Archive.Jobs;
using Npgsql;
using Xunit;

// The tests that start the job-manager stand-in or run jobs read the configuration while others do; Mono's configuration reader is not thread-safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jobs.Tests.Inpoint
{
    /// <summary>SQL on the test database and a recorder for what a job reports to its manager.</summary>
    internal static class Db
    {
        public const string Cs = "Host=127.0.0.1;Port=5432;Database=nornenia;Username=nornenia;Password=nornenia;Enlist=false";

        public static object Scalar(string sql, params object[] nameValues)
        {
            using (var con = new NpgsqlConnection(Cs))
            using (var cmd = con.CreateCommand())
            {
                con.Open();
                cmd.CommandText = sql;
                for (int i = 0; i < nameValues.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                object o = cmd.ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }
    }

    internal class Recorder : IJobManagerForJob
    {
        public readonly List<string> Log = new List<string>();
        public bool Finished;
        public void LogError(string jobId, int errorCount, int processed, string reference, string title, string message) { Log.Add(title + "|" + message); }
        public void SetToFinished(string jobId) { Finished = true; }
        public void SetToFinishedAnDelete(string jobId) { Finished = true; }
        public byte[] LoadJobSettings(string jobId) { return null; }
        public void SaveJobSettings(string jobId, byte[] settings) { }
    }
}
