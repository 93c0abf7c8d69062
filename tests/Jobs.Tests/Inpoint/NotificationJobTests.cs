using inPoint.Jobs;
using Nornenia.Archive.Jobs;
using Xunit;

namespace Jobs.Tests.Inpoint
{
    public class NotificationJobTests
    {
        [Fact]
        public void WithoutMailServerTheJobFinishesItself()
        {
            var log = new Recorder();
            var job = new NotificationJob { CanContinue = true };
            job.Init(new JobDescription { JobId = "n1", JobName = "notify" }, log);

            Assert.True(job.Run());
            Assert.False(job.CanContinue);
            Assert.True(log.Finished);
            Assert.Equal("Not configured|No SMTP Server or Sender is configured!", Assert.Single(log.Log));
        }
    }
}
