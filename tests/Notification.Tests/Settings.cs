using System;
using System.IO;
using System.Reflection;
using Ixvavik.Notification;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Notification.Tests
{
    /// <summary>
    /// NotificationConfigurationManager keeps its settings in static fields, and once job settings
    /// are set the file is no longer read; each test starts from the settings it needs.
    /// </summary>
    internal static class Settings
    {
        internal static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        internal static void FromFile()
        {
            typeof(NotificationConfigurationManager).GetField("notificationJobsettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            new NotificationConfigurationManager(Path.Combine(Dir, "notification.config"));
        }

        internal static NotificationJobSettings Job(string testRecipient = "")
        {
            NotificationJobSettings s = new NotificationJobSettings
            {
                Server = "127.0.0.1", Port = 2525, Sender = "jobs@nornenia.example", SenderName = "Jobs",
                User = "", Password = "", Retries = 2, TestRecipient = testRecipient,
                BulkMerge = Path.Combine(Dir, "bulk.xslt")
            };
            new NotificationConfigurationManager(s);
            return s;
        }
    }
}
