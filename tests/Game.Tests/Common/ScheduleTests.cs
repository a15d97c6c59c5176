using System;
using RentaLia.Server.Schedules;
using Xunit;

namespace Game.Tests.Common
{
    public class ScheduleTests
    {
        static readonly DateTime Day0 = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        // Daily, one hour long, for ten days.
        static Schedule Daily() => new Schedule($"{Day0.EpochMilliseconds()};1440;10;0|3600000");

        [Fact]
        public void DailyScheduleAnswersItsQueries()
        {
            var schedule = Daily();
            var inside = Day0.AddDays(1).AddMinutes(30);
            var outside = Day0.AddDays(1).AddMinutes(90);

            Assert.True(schedule.isActiveAt(inside));
            Assert.False(schedule.isActiveAt(outside));
            Assert.Equal(TimeSpan.FromMinutes(30), schedule.timeRemaining(inside));
            Assert.Equal(TimeSpan.Zero, schedule.timeRemaining(outside));
            Assert.Equal(Day0.AddDays(2), schedule.nextStartTime(outside));
            Assert.Equal(Day0.AddDays(1), schedule.previousStartTime(outside));
            Assert.Equal(Day0.AddDays(1), schedule.currentOrNextStartTime(inside));
            Assert.Equal(Day0.AddDays(2), schedule.currentOrNextStartTime(outside));
        }

        [Fact]
        public void ScheduleEndsAfterItsLastRepeat()
        {
            var schedule = Daily();
            Assert.True(schedule.isActiveAt(Day0.AddDays(10).AddMinutes(1)));
            Assert.False(schedule.isActiveAt(Day0.AddDays(11).AddMinutes(1)));
            Assert.Equal(DateTime.MaxValue, schedule.nextStartTime(Day0.AddDays(12)));
        }

        [Fact]
        public void ReservationsOfOneScheduleJoin()
        {
            // Two one-off windows that touch: 10:00-11:00 and 11:00-12:00, and a third one at 15:00-16:00.
            var ten = Day0.AddHours(10);
            string once(DateTime start) => $"{start.EpochMilliseconds()};60;0;0|3600000";
            var schedule = new Schedule(string.Join(",", once(ten), once(ten.AddHours(1)), once(ten.AddHours(5))));

            Assert.True(schedule.isActiveAt(ten.AddMinutes(90)));
            Assert.Equal(TimeSpan.FromMinutes(90), schedule.timeRemaining(ten.AddMinutes(30)));
            Assert.False(schedule.isActiveAt(ten.AddHours(3)));
            Assert.Equal(ten.AddHours(5), schedule.nextStartTime(ten.AddHours(3)));
            Assert.True(schedule.isActiveAt(ten.AddHours(5).AddMinutes(1)));
        }

        [Fact]
        public void EachReservationKeepsItsOwnRepeats()
        {
            // Daily two-hour windows, each for ten repeats (eleven days): 10:00 with 14:00 (in either order), 10:00 with 11:00.
            string daily(int hour) => $"{Day0.AddHours(hour).EpochMilliseconds()};1440;10;0|7200000";
            var lastDay = Day0.AddDays(10);

            foreach (var schedule in new[] { new Schedule(daily(10) + "," + daily(14)), new Schedule(daily(14) + "," + daily(10)) })
            {
                Assert.True(schedule.isActiveAt(lastDay.AddHours(11)));
                Assert.True(schedule.isActiveAt(lastDay.AddHours(15)));
                Assert.False(schedule.isActiveAt(lastDay.AddDays(1).AddHours(11)));
            }

            var overlapping = new Schedule(daily(10) + "," + daily(11));
            Assert.Equal(TimeSpan.FromHours(3), overlapping.timeRemaining(lastDay.AddHours(10)));
            Assert.False(overlapping.isActiveAt(lastDay.AddDays(1).AddHours(10)));

            // Every second day at 10:00 and every third day at 11:00, overlapping on the first day.
            var uneven = new Schedule($"{Day0.AddHours(10).EpochMilliseconds()};2880;10;0|7200000,{Day0.AddHours(11).EpochMilliseconds()};4320;10;0|7200000");
            Assert.True(uneven.isActiveAt(Day0.AddDays(4).AddHours(10).AddMinutes(30)));
            Assert.False(uneven.isActiveAt(Day0.AddDays(5).AddHours(10).AddMinutes(30)));
        }

        [Fact]
        public void BadSpecificationIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new Schedule("123;60"));
            Assert.Throws<ArgumentException>(() => new Schedule("abc;60;0;0|1"));
            Assert.Throws<ArgumentException>(() => new Schedule("0;1;0;0|3600000"));
        }

        [Fact]
        public void AlwaysAndNever()
        {
            Assert.True(Schedule.Always.isActiveAt(Day0));
            Assert.False(Schedule.Never.isActiveAt(Day0));
            Assert.Equal(DateTime.MaxValue, Schedule.Never.nextStartTime(Day0));
        }
    }
}
