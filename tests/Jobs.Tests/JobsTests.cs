/*
 * Tests Nornenia.Archive.Jobs helpers that need no database: XML settings stored in a
 * JobDescription, the JobInfo attribute, the daily schedule window, and the WCF binding chosen by
 * URL scheme. The small classes at the top are fixtures for these tests.
 */
using System;
using System.ServiceModel;
using Nornenia.Archive.Jobs;
using Xunit;

namespace Jobs.Tests
{
    /// <summary>
    /// Two unrelated settings types, so that reading one job's settings as the other type can be
    /// tested.
    /// </summary>
    public class SettingsA { public int JobsQueueId; }
    public class SettingsB { public string Name; }

    /// <summary>
    /// The three attributed classes use a named doc argument, three positional arguments and two
    /// positional arguments, and JobInfoIsRead reads back each form.
    /// </summary>
    [JobInfo("Doc job", doc: "jobs.html#doc")]
    public class DocJob { }

    [JobInfo("Three", "jobs.html#three", null)]
    public class ThreeJob { }

    [JobInfo("Two", "jobs.html#two")]
    public class TwoJob { }

    public class JobsTests
    {
        [Fact]
        public void SettingsRoundTripAndForeignSettings()
        {
            var jd = new JobDescription { JobName = "j" };
            // A description with no settings yet reads as null.
            Assert.Null(jd.ReadSettingsXML<SettingsA>(false));

            jd.WriteSettingsXML(new SettingsA { JobsQueueId = 42 });
            Assert.Equal(42, jd.ReadSettingsXML<SettingsA>(false).JobsQueueId);

            // another job's settings: null when errors are suppressed, an exception otherwise
            Assert.Null(jd.ReadSettingsXML<SettingsB>(true));
            Assert.Throws<InvalidOperationException>(() => jd.ReadSettingsXML<SettingsB>(false));

            // Bytes that are not XML also yield null when errors are suppressed.
            jd.Settings = new byte[] { 1, 2, 3 };
            Assert.Null(jd.ReadSettingsXML<SettingsA>(true));
        }

        [Fact]
        public void JobInfoIsRead()
        {
            Assert.Equal("jobs.html#doc", JobInfoAttribute.Get(typeof(DocJob)).DocumentationLink);
            Assert.Equal("jobs.html#two", JobInfoAttribute.Get(typeof(TwoJob)).DocumentationLink);
            Assert.Equal("Three", JobInfoAttribute.GetDisplayName(typeof(ThreeJob)));
            // A type without JobInfo shows its class name as its display name.
            Assert.Equal("SettingsA", JobInfoAttribute.GetDisplayName(typeof(SettingsA)));
        }

        [Fact]
        public void ScheduleWindowRunsOverMidnight()
        {
            // StartTime is later than StopTime, so the window crosses midnight: it opens at 22:00
            // on a scheduled day and closes at 02:00 the next day.
            var s = new DailySchedule { ScheduleDays = Days.Friday, StartTime = new Time(22, 0), StopTime = new Time(2, 0) };
            Assert.True(s.IsInWindow(new DateTime(2026, 12, 11, 23, 0, 0)));   // Friday night
            Assert.True(s.IsInWindow(new DateTime(2026, 12, 12, 1, 30, 0)));   // Saturday morning, Friday's window
            // A time after midnight belongs to the previous day's window, so Friday 01:30 falls in
            // Thursday's, and Thursday is not scheduled.
            Assert.False(s.IsInWindow(new DateTime(2026, 12, 11, 1, 30, 0)));  // Friday morning, Thursday's window
            Assert.False(s.IsInWindow(new DateTime(2026, 12, 11, 12, 0, 0)));
            var all = new DailySchedule { ScheduleDays = Days.All, StartTime = new Time(0, 0), StopTime = new Time(23, 59) };
            // 23:59:30 is still inside a window that stops at 23:59, so the whole stop minute
            // counts.
            Assert.True(all.IsInWindow(new DateTime(2026, 12, 13, 23, 59, 30)));
        }

        [Fact]
        public void ChannelFactoryFollowsScheme()
        {
            // net.tcp selects NetTcpBinding and http selects BasicHttpBinding.
            Assert.IsType<NetTcpBinding>(JobManager.CreateChannelFactory("net.tcp://localhost:8733/JobManager").Endpoint.Binding);
            Assert.IsType<BasicHttpBinding>(JobManager.CreateChannelFactory("http://localhost:8733/JobManager").Endpoint.Binding);
            // An empty URL and an unknown scheme throw different exception types.
            Assert.Throws<InvalidOperationException>(() => JobManager.CreateChannelFactory(""));
            Assert.Throws<NotSupportedException>(() => JobManager.CreateChannelFactory("ftp://x/y"));
        }
    }
}
