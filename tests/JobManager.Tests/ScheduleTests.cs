using System;
using Nornenia.Archive.Jobs;
using Nornenia.JobManager.Stub;
using Xunit;

namespace JobManager.Tests
{
    public class ScheduleTests
    {
        [Theory]
        // window 08:00-18:00 on work days, once per window
        [InlineData(8, 0, 18, 0, 0, "2026-12-14 09:00", null, true)]              // Monday, never ran
        [InlineData(8, 0, 18, 0, 0, "2026-12-14 09:00", "2026-12-14 08:30", false)] // ran in this window
        [InlineData(8, 0, 18, 0, 0, "2026-12-15 09:00", "2026-12-14 08:30", true)]  // next day's window
        [InlineData(8, 0, 18, 0, 0, "2026-12-13 09:00", null, false)]              // Sunday
        [InlineData(8, 0, 18, 0, 0, "2026-12-14 19:00", null, false)]              // after the window
        // every 10 minutes
        [InlineData(8, 0, 18, 0, 600, "2026-12-14 09:00", "2026-12-14 08:55", false)]
        [InlineData(8, 0, 18, 0, 600, "2026-12-14 09:05", "2026-12-14 08:55", true)]
        // window over midnight 22:00-02:00: the run at 23:00 covers the hours after midnight
        [InlineData(22, 0, 2, 0, 0, "2026-12-15 01:00", "2026-12-14 23:00", false)]
        [InlineData(22, 0, 2, 0, 0, "2026-12-15 22:30", "2026-12-14 23:00", true)]
        public void JobsAreDueInsideTheirWindowOncePerWindowOrEveryRecurInterval(int startH, int startM, int stopH, int stopM,
            int recur, string now, string lastRun, bool due)
        {
            var desc = new JobDescription { LastRun = lastRun == null ? (DateTime?)null : DateTime.Parse(lastRun) };
            desc.Schedules.Add(new DailySchedule
            {
                ScheduleDays = Days.WorkDays,
                StartTime = new Time(startH, startM),
                StopTime = new Time(stopH, stopM),
                RecurSeconds = recur,
            });
            Assert.Equal(due, JobManagerService.IsDue(desc, DateTime.Parse(now)));
        }
    }
}
