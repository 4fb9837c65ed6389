/*
 * Checks through a recording trace listener that UpdateRunStatus writes the run date as
 * year.month.day and 24-hour time, then the job name, a dash and the status.
 */
using System;
using Lannera.Afx.Services;
using Xunit;

namespace BackEnd.Tests
{
    public class ServiceConfigurationsTests
    {
        [Fact]
        public void UpdateRunStatusStampsTheLineWithTheRunDate()
        {
            using (var listener = new RecordingTraceListener())
            {
                new ServiceConfigurations().UpdateRunStatus("StampedJob", new DateTime(2020, 1, 2, 3, 4, 5), "done");

                Assert.Equal("2020.01.02 03:04:05 StampedJob - done", listener.WaitFor("StampedJob"));
            }
        }
    }
}
