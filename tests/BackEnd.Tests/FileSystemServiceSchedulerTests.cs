/*
 * Starts the scheduler that reads its jobs from the configuration file, waits for the trace line
 * of the configured TestJob, stops the scheduler and checks how that line ends.
 */
using Lannera.Afx.Services;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Timers and database")]
    public class FileSystemServiceSchedulerTests
    {
        [Fact]
        public void ConfiguredJobRunsOnItsScheduleAndTracesItsStatus()
        {
            using (var listener = new RecordingTraceListener())
            {
                var scheduler = new FileSystemServiceScheduler();
                scheduler.Start();
                var line = listener.WaitFor("TestJob - ");
                scheduler.Stop();

                Assert.NotNull(line);
                Assert.EndsWith("TestJob - hello tester@example.com", line);
            }
        }
    }
}
