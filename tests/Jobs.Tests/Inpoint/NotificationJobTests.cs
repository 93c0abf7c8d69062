using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using inPoint.Jobs;
using Ixvavik.Notification;
using Nornenia.Archive.Jobs;
using Nornenia.JobManager.Stub;
using Nornenia.MailServer.Stub;
using Xunit;
using IJobManager = Nornenia.Archive.Jobs.IJobManager;

namespace Jobs.Tests.Inpoint
{
    public class NotificationJobTests
    {
        /// <summary>
        /// Binding to port 0 lets the operating system assign an unused loopback port, which is
        /// read back and released so the caller can bind it.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Creates and starts NotificationJob, with SMTP settings naming <paramref name="smtpPort"/>, through the job-manager stand-in over HTTP.</summary>
        private static void RunJob(int smtpPort)
        {
            // The job manager's URL gets its own free port, separate from the SMTP port handed in.
            string url = "http://127.0.0.1:" + FreePort() + "/JobManager";
            using (var host = new JobManagerHost(url, TimeSpan.Zero))
            using (ChannelFactory<IJobManager> factory = Nornenia.Archive.Jobs.JobManager.CreateChannelFactory(url))
            {
                var desc = new JobDescription { JobClass = typeof(NotificationJob).AssemblyQualifiedName, AppBase = AppDomain.CurrentDomain.BaseDirectory, Active = true };
                desc.WriteSettingsXML(new NotificationJobSettings { Server = "127.0.0.1", Port = smtpPort, Sender = "jobs@nornenia.test", SenderName = "Jobs", Retries = 2 });
                IJobManager client = factory.CreateChannel();
                string id = client.CreateJob(desc);
                client.StartJob(id);
                // The test fails unless the job reports finished within 60 seconds, before the
                // host and channel factory are disposed.
                Assert.True(host.Service.WaitForJob(id, TimeSpan.FromSeconds(60)));
            }
        }

        /// <summary>Status and tries of the delivery of a queued message; the message is then deleted (with its deliveries).</summary>
        private static string DeliveryAndDelete(Guid message)
        {
            // Joins the delivery to its message by GUID and joins status and retry count into one
            // text such as "Sent:0" or "Error:1". Scalar returns the first row, so one delivery
            // per message is expected.
            object status = Db.Scalar("SELECT d.status || ':' || d.retries FROM nornenia.notificationdelivery d JOIN nornenia.messages m ON m.idmessage = d.idmessage WHERE m.guid = @g", "g", message.ToString());
            // Scalar is used here only to run the DELETE; its result is ignored.
            Db.Scalar("DELETE FROM nornenia.messages WHERE guid = @g", "g", message.ToString());
            return (string)status;
        }

        [Fact]
        public void QueuedMailsAreSentToTheMailServerAndMarkedSent()
        {
            // An 8-character tag from a fresh GUID keeps the folder, attachment and subject names
            // apart from other runs, so the assertions match only this test's mails.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(Path.GetTempPath(), "notification-mails-" + tag);
            // Port 0 lets the mail server choose its own port, which RunJob later reads back
            // through mailServer.Port.
            var mailServer = new MailServer(0, folder);
            mailServer.Start();
            string file = Path.Combine(Path.GetTempPath(), "report-" + tag + ".txt");
            File.WriteAllText(file, "attached text");
            // The body holds the %RECIPIENTNAME% placeholder, and the assertion below expects it
            // to be replaced by the recipient name "Anna".
            Guid text = Services.SendEmailAsText("Archive", "archive@nornenia.test", "Nornenia.Archive", "anna", "Anna", "anna@nornenia.test", "Text " + tag, "Hello %RECIPIENTNAME%", Priority.Medium, DateTime.Now);
            Guid html = Services.SendWithAttachment("Archive", "archive@nornenia.test", "Nornenia.Archive", "bert@nornenia.test", "HTML " + tag, "<html><body><b>Report</b></body></html>", new[] { file });

            RunJob(mailServer.Port);

            // Every file the mail server wrote is read whole, so each string is one received mail
            // including its headers.
            string[] mails = Directory.GetFiles(folder).Select(File.ReadAllText).ToArray();
            Assert.Contains(mails, m => m.Contains("X-Envelope-To: anna@nornenia.test") && m.Contains("Subject: Text " + tag) && m.Contains("Hello Anna"));
            // The attachment is checked only by its file name appearing in the mail text.
            Assert.Contains(mails, m => m.Contains("X-Envelope-To: bert@nornenia.test") && m.Contains("Subject: HTML " + tag) && m.Contains("report-" + tag + ".txt"));
            // Sent with a retry count of 0 means the mail went out on the first try.
            Assert.Equal("Sent:0", DeliveryAndDelete(text));
            Assert.Equal("Sent:0", DeliveryAndDelete(html));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AFailedDeliveryLeavesTheDeliverySentBeforeItMarkedSent()
        {
            string folder = Path.Combine(Path.GetTempPath(), "notification-mails-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var mailServer = new MailServer(0, folder);
            mailServer.Start();
            Guid sent = Services.SendEmailAsText("Archive", "archive@nornenia.test", "Nornenia.Archive", "anna", "Anna", "anna@nornenia.test", "First", "Hello", Priority.Low, DateTime.Now);
            // "no address" is not a usable recipient, so this delivery fails. The first delivery,
            // queued earlier, must still end up marked Sent.
            Guid failed = Services.SendEmailAsText("Archive", "archive@nornenia.test", "Nornenia.Archive", "carl", "Carl", "no address", "Second", "Hello", Priority.Low, DateTime.Now);

            RunJob(mailServer.Port);

            Assert.Equal("Sent:0", DeliveryAndDelete(sent));
            // After this single run the failed delivery has status Error and a retry count of 1,
            // although the settings allow 2 retries.
            Assert.Equal("Error:1", DeliveryAndDelete(failed));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WithTheSmtpPortClosedTheDeliveryIsMarkedFailedWithItsTry()
        {
            Guid id = Services.SendEmailAsText("Archive", "archive@nornenia.test", "Nornenia.Archive", "anna", "Anna", "anna@nornenia.test", "Closed", "Hello", Priority.Low, DateTime.Now);

            // A port that was just freed has no listener, so the job cannot reach an SMTP server.
            RunJob(FreePort());

            Assert.Equal("Error:1", DeliveryAndDelete(id));
        }

        [Fact]
        public void WithoutMailServerTheJobFinishesItself()
        {
            var log = new Recorder();
            // The job is driven in-process: CanContinue is set before Init, and the Recorder takes
            // the manager's calls.
            var job = new NotificationJob { CanContinue = true };
            var desc = new JobDescription { JobId = "n1", JobName = "notify" };
            desc.WriteSettingsXML(new NotificationJobSettings());
            job.Init(desc, log);

            // Run returns true, yet it clears CanContinue, reports the job finished and logs
            // exactly one title|message entry.
            Assert.True(job.Run());
            Assert.False(job.CanContinue);
            Assert.True(log.Finished);
            Assert.Equal("Not configured|No SMTP Server or Sender is configured!", Assert.Single(log.Log));
        }
    }
}
