/*
 * Tests WrapTimeSlotInfo.UpdateOcurrDateTime. Given a current time, it sets OccurDateTime to the
 * start of the slot's next occurrence, or to that time itself while the slot is running. It sets
 * IsExpired once a slot can no longer occur. _slot builds a TimeSlotInfo with a fresh id, AllTimes
 * off and a daily 09:00 to 17:00 window, then wraps it. The tests set the slot's days on Content
 * and recompute against fixed hours of one Friday.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using SignExpress.UI.Utility.Adapter;

namespace SignExpress.Tests
{
    /// <summary>
    /// The schedule page orders time slots by their next occurrence.
    /// </summary>
    public class WrapTimeSlotInfoTests
    {
        // A Friday.
        private static readonly DateTime Friday = new DateTime(2024, 5, 3);

        private static WrapTimeSlotInfo _slot(TimeSlotMode mode, TimeSpan begin, TimeSpan end)
        {
            var info = new TimeSlotInfo(Guid.NewGuid())
            {
                ScheduleType = mode,
                AllTimes = false,
                BeginTime = begin,
                EndTime = end,
            };
            return new WrapTimeSlotInfo(info);
        }

        [Fact]
        public void WeeklySlotOccursTodayLaterNowOrNextWeek()
        {
            var slot = _slot(TimeSlotMode.Weekly, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0));
            // The slot runs only on Fridays, the day of the reference date.
            slot.Content.WorkWDay = new List<DayOfWeek> { DayOfWeek.Friday };

            // At 08:00 the window has not yet begun, so the occurrence is 09:00 the same day.
            slot.UpdateOcurrDateTime(Friday.AddHours(8));
            Assert.Equal(Friday.AddHours(9), slot.OccurDateTime);

            var running = Friday.AddHours(12);
            // At 12:00, inside the 09:00 to 17:00 window, the occurrence is the given time itself,
            // not the window's start.
            slot.UpdateOcurrDateTime(running);
            Assert.Equal(running, slot.OccurDateTime);

            // After 17:00 the Friday window is over, so the next occurrence is seven days later at
            // 09:00. A weekly slot does not expire.
            slot.UpdateOcurrDateTime(Friday.AddHours(18));
            Assert.Equal(Friday.AddDays(7).AddHours(9), slot.OccurDateTime);
            Assert.False(slot.IsExpired);
        }

        [Fact]
        public void WeeklySlotWrapsToItsFirstDayNextWeek()
        {
            var slot = _slot(TimeSlotMode.Weekly, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0));
            slot.Content.WorkWDay = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Wednesday };

            // No listed day remains after Friday this week, so the search wraps to Monday, the
            // earliest listed day of the next week, at 09:00.
            slot.UpdateOcurrDateTime(Friday.AddHours(8));

            Assert.Equal(new DateTime(2024, 5, 6, 9, 0, 0), slot.OccurDateTime);
        }

        [Fact]
        public void MonthlyDayMissingFromAMonthIsSkippedNotMoved()
        {
            var slot = _slot(TimeSlotMode.Monthly, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0));
            slot.Content.WorkMDay = new List<int> { 31 };

            // April has 30 days, so the next 31st is in May.
            slot.UpdateOcurrDateTime(new DateTime(2024, 4, 10));
            Assert.Equal(new DateTime(2024, 5, 31, 9, 0, 0), slot.OccurDateTime);

            // Only this month and the next are searched: 30 January has passed and February has
            // no 30th, so there is no occurrence.
            slot.Content.WorkMDay = new List<int> { 30 };
            slot.UpdateOcurrDateTime(new DateTime(2024, 1, 31));
            // DateTime.MaxValue marks that no occurrence was found, and this is kept apart from
            // expiry.
            Assert.Equal(DateTime.MaxValue, slot.OccurDateTime);
            Assert.False(slot.IsExpired);
        }

        [Fact]
        public void SpecificDaySlotStartsOnItsLastDayAndThenExpires()
        {
            var slot = _slot(TimeSlotMode.SpecificDay, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0));
            slot.Content.BeginDate = Friday.AddDays(-2);
            slot.Content.EndDate = Friday;

            // Friday is EndDate, the last day of the range, so before 09:00 the slot still starts
            // that day at 09:00.
            slot.UpdateOcurrDateTime(Friday.AddHours(8));
            Assert.Equal(Friday.AddHours(9), slot.OccurDateTime);
            Assert.False(slot.IsExpired);

            // After 17:00 on EndDate no day of the range is left, so IsExpired turns true.
            slot.UpdateOcurrDateTime(Friday.AddHours(18));
            Assert.True(slot.IsExpired);
        }
    }
}
