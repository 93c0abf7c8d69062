/*
 * Runs AdSyncJob directly, without a job manager, on three faulty configurations. For each, it
 * checks that Run returns false, that CanContinue is cleared, and that an "Error on reading
 * configuration" entry names the cause. Recorder implements the job's callback interface and keeps
 * only logged titles and messages.
 */
using System.Collections.Generic;
using Nornenia.API;
using Nornenia.Archive.Jobs;
using workplace.server.usermodule.ADSynchronisation;
using Xunit;

namespace Jobs.Tests
{
    public class AdSyncJobTests
    {
        private class Recorder : IJobManagerForJob
        {
            public List<string> Titles = new List<string>();
            /// <summary>
            /// Title and message are joined with '|', so one string can be matched on the title
            /// prefix and on the cause.
            /// </summary>
            public void LogError(string jobId, int errorCount, int processed, string reference, string title, string message) { Titles.Add(title + "|" + message); }
            public void SetToFinished(string jobId) { }
            public void SetToFinishedAnDelete(string jobId) { }
            public byte[] LoadJobSettings(string jobId) { return null; }
            public void SaveJobSettings(string jobId, byte[] settings) { }
        }

        [Theory]
        [InlineData(false, null, 3, "No configuration present")]
        [InlineData(true, "DMS_Users", 0, "TenantGroup must contain")]
        [InlineData(true, null, 0, "Tenant is 0, but TenantGroup is not set")]
        public void ConfigurationErrorsStopTheJob(bool withSettings, string tenantGroup, int tenant, string expected)
        {
            var desc = new JobDescription { JobId = "7", JobName = "ad", Tenant = tenant };
            // The first case writes no settings at all.
            if (withSettings)
                desc.WriteSettingsXML(new AdSyncJobSettings { TenantGroup = tenantGroup });
            var log = new Recorder();
            // CanContinue starts as true, so the later assertion shows that Run itself cleared it.
            var job = new AdSyncJob { CanContinue = true };
            job.Init(desc, log);

            Assert.False(job.Run());
            Assert.False(job.CanContinue);
            Assert.Contains(log.Titles, t => t.StartsWith("Error on reading configuration|") && t.Contains(expected));
        }
    }
}
