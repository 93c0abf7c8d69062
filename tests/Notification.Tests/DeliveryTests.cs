/*
 * Checks how Delivery.CalculateNextDeliveryDate moves a past NextDeliveryDate forward for each
 * Reoccurrence, starting from 31 January 09:15 two years ago.
 */
using System;
using Ixvavik.Notification;
using Xunit;

namespace Notification.Tests
{
    public class DeliveryTests
    {
        private static DateTime Next(Reoccurrence r, DateTime from)
        {
            Delivery d = new Delivery { Message = new Message { Reoccurrence = r }, NextDeliveryDate = from };
            d.CalculateNextDeliveryDate();
            return d.NextDeliveryDate;
        }

        [Fact]
        public void ReoccurringDeliveriesMoveToTheFuture()
        {
            DateTime past = new DateTime(DateTime.Now.Year - 2, 1, 31, 9, 15, 0);
            // Once leaves the date unchanged, even though it lies in the past.
            Assert.Equal(past, Next(Reoccurrence.Once, past));

            DateTime daily = Next(Reoccurrence.Daily, past);
            // Daily lands on today or later and keeps the original 09:15 time of day.
            Assert.True(daily.Date >= DateTime.Now.Date);
            Assert.Equal(past.TimeOfDay, daily.TimeOfDay);

            DateTime work = Next(Reoccurrence.DailyWorkDays, past);
            Assert.NotEqual(DayOfWeek.Saturday, work.DayOfWeek);
            Assert.NotEqual(DayOfWeek.Sunday, work.DayOfWeek);

            // AddMonths clamps Jan 31 to Feb 28 and the day stays there.
            Assert.Equal(28, Next(Reoccurrence.Monthly, past).Day);
        }
    }
}
