using System;
using System.Linq;
using Ixvavik.Notification;
using Xunit;

namespace Notification.Tests
{
    public class IntervalTests
    {
        [Fact]
        public void DaysAndHoursAreParsedFromListsAndRanges()
        {
            IntervalDB i = new IntervalDB(1, "Work", null, "1-3;5", "08:30 - 10:00");
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Friday }, i.Days.ToArray());
            // A range repeats the start minutes on every hour up to the end hour.
            Assert.Equal(new[] { new TimeSpan(8, 30, 0), new TimeSpan(9, 30, 0), new TimeSpan(10, 30, 0) }, i.Hours.ToArray());

            Assert.Throws<ApplicationException>(() => new IntervalDB(2, "Wrap", null, "5-1", "08:00"));
            Assert.Throws<ApplicationException>(() => new IntervalDB(3, "Day7", null, "7", "08:00"));
            Assert.Throws<ApplicationException>(() => new IntervalDB(4, "Hour", null, "1", "8:00"));
            // The immediate interval (-1) is not parsed at all.
            Assert.Null(new IntervalDB(-1, "Immediately", null, null, null).Days);
        }

        [Fact]
        public void NextDeliveryIsTheNextListedTimeOrNextWeek()
        {
            DateTime now = DateTime.Now;
            IntervalDB hourly = new IntervalDB(5, "Hourly", null, "0-6", "00:00 - 23:00");
            Assert.InRange(hourly.NextDelivery, now, now.AddHours(1));
            Assert.Equal(0, hourly.NextDelivery.Minute);

            // Only today at midnight, which has passed: the same day next week.
            IntervalDB weekly = new IntervalDB(6, "Weekly", null, ((int)now.DayOfWeek).ToString(), "00:00");
            Assert.Equal(now.Date.AddDays(7), IntervalManager.CalculateNextDelivery(weekly));
        }

        [Fact]
        public void NextDeliveryIsTheEarliestOfDaysListedOutOfOrder()
        {
            // Every day at midnight, listed from Saturday down: the next one is tomorrow's.
            IntervalDB daily = new IntervalDB(7, "Daily", null, "6;5;4;3;2;1;0", "00:00");
            Assert.Equal(DateTime.Today.AddDays(1), daily.NextDelivery);
            Assert.Equal(DateTime.Today.AddDays(1), IntervalManager.CalculateNextDelivery(daily));
        }
    }
}
