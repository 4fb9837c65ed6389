/*
 * Works out when a service should next run from its polling frequency, a poll time and the time of
 * its last run, and says whether a run falls inside a given window. The poll time's parts are
 * captured once. NextRunTime fixes a candidate to LastRunTime's date, returns it if it is not yet
 * past, and otherwise moves it one period forward. LastRunTime starts at DateTime.MinValue, so the
 * scheduler sets it before asking.
 */
using System;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public class ServiceSchedule
    {
        private readonly int _pollDays;
        private readonly int _pollHours;
        private readonly int _pollMinutes;
        private readonly int _pollSeconds;

        public ServiceSchedule(PollFrequencyEnum pollFrequency, TimeSpan pollTime)
        {
            PollFrequency = pollFrequency;

            _pollDays = pollTime.Days;
            _pollHours = pollTime.Hours;
            _pollMinutes = pollTime.Minutes;
            _pollSeconds = pollTime.Seconds;

            // For Weekly, the day part is a weekday index from 0 for Sunday to 6 for Saturday. For
            // Monthly, it is a day of the month, clamped to 1 through 31 and later also to that
            // month's length. Other frequencies keep the day part but never read it.
            switch (pollFrequency)
            {
                case PollFrequencyEnum.Weekly:
                    if (_pollDays < 0)
                    {
                        _pollDays = 0;
                    }
                    else if (_pollDays > 6)
                    {
                        _pollDays = 6;
                    }
                    break;

                case PollFrequencyEnum.Monthly:
                    if (_pollDays < 1)
                    {
                        _pollDays = 1;
                    }
                    else if (_pollDays > 31)
                    {
                        _pollDays = 31;
                    }
                    break;
            }
        }

        public PollFrequencyEnum PollFrequency { get; private set; }
        public DateTime LastRunTime { get; set; }

        public DateTime NextRunTime(DateTime signalTime)
        {
            double daysDiff;
            var candidateTime = signalTime;

            switch (PollFrequency)
            {
                // Seconds keeps LastRunTime to the whole second and Minutes to the whole minute.
                // Only _pollSeconds or _pollMinutes set the step added later. For example, with
                // poll time 00:05 and LastRunTime 10:07:30 the candidate is 10:07:00, and a signal
                // at 10:07:45 gives 10:12:00.
                case PollFrequencyEnum.Seconds:
                    candidateTime = new DateTime(LastRunTime.Year, LastRunTime.Month, LastRunTime.Day,
                                        LastRunTime.Hour, LastRunTime.Minute, LastRunTime.Second);
                    break;

                case PollFrequencyEnum.Minutes:
                    candidateTime = new DateTime(LastRunTime.Year, LastRunTime.Month, LastRunTime.Day, 
                                        LastRunTime.Hour, LastRunTime.Minute, 0);
                    break;

                // Hourly keeps LastRunTime's hour with the poll minute. Poll time 00:20 and a last
                // run at 10:05 give 10:20, which is returned unchanged while the signal is
                // earlier.
                case PollFrequencyEnum.Hourly:
                    candidateTime = new DateTime(LastRunTime.Year, LastRunTime.Month, LastRunTime.Day,
                                        LastRunTime.Hour, _pollMinutes, 0);
                    break;

                // Daily takes LastRunTime's date at the poll hour and minute. With poll time 02:30
                // and a last run at 10:15, the candidate 02:30 that day is already past for a
                // later signal, so 02:30 on the next day is returned.
                case PollFrequencyEnum.Daily:
                    candidateTime = new DateTime(LastRunTime.Year, LastRunTime.Month, LastRunTime.Day,
                                        _pollHours, _pollMinutes, 0);
                    break;

                case PollFrequencyEnum.Weekly:
                    candidateTime = new DateTime(LastRunTime.Year, LastRunTime.Month, LastRunTime.Day, 
                                        _pollHours, _pollMinutes, 0);

                    // This moves the candidate to the poll day within the same Sunday-to-Saturday
                    // week. From a Wednesday (3), poll day 1 goes back two days to Monday, and
                    // poll day 5 goes forward two days to Friday.
                    daysDiff = (int)candidateTime.DayOfWeek - _pollDays;
                    candidateTime = candidateTime.AddDays(-daysDiff);
                    break;

                case PollFrequencyEnum.Monthly:
                    candidateTime = new DateTime(LastRunTime.Year, LastRunTime.Month, 1, 
                                        _pollHours, _pollMinutes, 0);

                    // With poll day 31 in a 30-day month, Math.Min gives 30, and adding 29 days to
                    // the 1st lands on the 30th.
                    var daysInMonth = DateTime.DaysInMonth(candidateTime.Year, candidateTime.Month);
                    daysDiff = Math.Min(_pollDays, daysInMonth);
                    candidateTime = candidateTime.AddDays(daysDiff-1);
                    break;
            }

            // If candidate time is equal to signal time, just return the signal time.
            // Indicates this exact moment was chosen to run this package.
            if (candidateTime == signalTime)
            {
                return signalTime;
            }

            // Otherwise ... if the candidate time is greater than signal time, 
            // return the candidate time that this package is due
            if (candidateTime > signalTime)
            {
                return candidateTime;
            }

            // Otherwise, add the duration once to move the candidate time forward.
            switch (PollFrequency)
            {
                // Only one period is added, so when LastRunTime is more than a period old the
                // result can still be before signalTime. The Seconds and Minutes steps are zero
                // when that part of the poll time is zero.
                case PollFrequencyEnum.Seconds:
                    return candidateTime.AddSeconds(_pollSeconds);
                case PollFrequencyEnum.Minutes:
                    return candidateTime.AddMinutes(_pollMinutes);
                case PollFrequencyEnum.Hourly:
                    return candidateTime.AddHours(1);
                case PollFrequencyEnum.Daily:
                    return candidateTime.AddDays(1);
                case PollFrequencyEnum.Weekly:
                    return candidateTime.AddDays(7);
                case PollFrequencyEnum.Monthly:
                    // The poll day of the next month, capped at that month's length.
                    var nextMonth = candidateTime.AddDays(1 - candidateTime.Day).AddMonths(1);
                    return nextMonth.AddDays(Math.Min(_pollDays, DateTime.DaysInMonth(nextMonth.Year, nextMonth.Month)) - 1);
            }

            return signalTime;
        }

        /// <summary>
        /// This asks for the next run after begin, which is the scheduler's previous tick, and
        /// reports it due when that run is no later than end, the current tick. A next run at 10:20
        /// is due for the window 10:19 to 10:21, but not for 10:18 to 10:19.
        /// </summary>
        public bool IsDue(DateTime begin, DateTime end)
        {
            var nextRunTime = NextRunTime(begin);

            // Is package (whatever it is) due to run?
            return (nextRunTime <= end);
        }
    }
}
#endregion
