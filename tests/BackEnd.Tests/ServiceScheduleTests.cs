using System;
using Lannera.Afx.Services;
using Xunit;

namespace BackEnd.Tests
{
    public class ServiceScheduleTests
    {
        private static DateTime Next(PollFrequencyEnum frequency, string pollTime, DateTime lastRun)
        {
            var schedule = new ServiceSchedule(frequency, TimeSpan.Parse(pollTime)) { LastRunTime = lastRun };
            return schedule.NextRunTime(lastRun);
        }

        [Fact]
        public void NextRunTimeFollowsEachFrequency()
        {
            var at = new DateTime(2026, 12, 16, 10, 30, 20, 300); // a Wednesday

            Assert.Equal(new DateTime(2026, 12, 16, 10, 30, 25), Next(PollFrequencyEnum.Seconds, "00:00:05", at));
            Assert.Equal(new DateTime(2026, 12, 16, 10, 45, 0), Next(PollFrequencyEnum.Minutes, "00:15:00", at));
            Assert.Equal(new DateTime(2026, 12, 16, 10, 40, 0), Next(PollFrequencyEnum.Hourly, "00:40:00", at));
            Assert.Equal(new DateTime(2026, 12, 16, 11, 20, 0), Next(PollFrequencyEnum.Hourly, "00:20:00", at));
            Assert.Equal(new DateTime(2026, 12, 17, 2, 0, 0), Next(PollFrequencyEnum.Daily, "02:00:00", at));
            // Weekly: the day count is the weekday; Friday is still ahead, Monday has passed.
            Assert.Equal(new DateTime(2026, 12, 18, 2, 0, 0), Next(PollFrequencyEnum.Weekly, "5.02:00:00", at));
            Assert.Equal(new DateTime(2026, 12, 21, 2, 0, 0), Next(PollFrequencyEnum.Weekly, "1.02:00:00", at));
            // Monthly: day 31 is capped at the 30 days of April.
            Assert.Equal(new DateTime(2026, 4, 30, 2, 0, 0), Next(PollFrequencyEnum.Monthly, "31.02:00:00", new DateTime(2026, 4, 10)));
        }

        [Fact]
        public void MonthlyStepLandsOnThePollDayOfTheNextMonth()
        {
            // Run on 30 April, day 31 capped: the next run is 31 May, not 30 May.
            var ranAt = new DateTime(2026, 4, 30, 2, 0, 0, 500);
            Assert.Equal(new DateTime(2026, 5, 31, 2, 0, 0), Next(PollFrequencyEnum.Monthly, "31.02:00:00", ranAt));
        }
    }
}
