/*
 * Drives ServiceTaskScheduler with a single task polled every second and watches its events. One
 * test checks that an exception thrown by the job is handed to TaskCompleted in the task's
 * Exceptions, with no TraceInfo. The other checks that a task still running when it falls due
 * raises TaskBusy, and that Stop returns only after that handler has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lannera.Afx.Services;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Timers and database")]
    public class ServiceTaskSchedulerTests
    {
        private static ServiceTask EverySecond(Action action)
        {
            return new ServiceTask(new ServiceSchedule(PollFrequencyEnum.Seconds, TimeSpan.FromSeconds(1)),
                1, "EverySecond", new ActionExecutable(action));
        }

        [Fact]
        public void TaskThatThrowsCompletesWithItsException()
        {
            var scheduler = new ServiceTaskScheduler(new List<ServiceTask> { EverySecond(() => { throw new InvalidOperationException("boom"); }) });
            ServiceTaskEventArgs completed = null;
            var signal = new ManualResetEventSlim();
            scheduler.TaskCompleted += (sender, e) => { completed = e; signal.Set(); };

            scheduler.Start();
            var raised = signal.Wait(TimeSpan.FromSeconds(10));
            scheduler.Stop();

            Assert.True(raised);
            Assert.Equal("boom", completed.ServiceTask.Exceptions.Single().Message);
            Assert.Null(completed.ServiceTask.TraceInfo);
        }

        [Fact]
        public void TaskStillRunningWhenDueRaisesBusyAndStopWaitsForThatTick()
        {
            var release = new ManualResetEventSlim();
            var task = EverySecond(() => release.Wait(TimeSpan.FromSeconds(20)));
            var scheduler = new ServiceTaskScheduler(new List<ServiceTask> { task });
            var busy = new ManualResetEventSlim();
            var tickEnded = false;
            scheduler.TaskBusy += (sender, e) =>
            {
                busy.Set();
                // The half-second pause makes tickEnded a check that Stop waited for the handler
                // rather than returning while it ran.
                Thread.Sleep(500);
                tickEnded = true;
            };

            // Running already, so the first due tick finds it busy.
            ThreadPool.QueueUserWorkItem(state => task.Run());
            scheduler.Start();
            var raised = busy.Wait(TimeSpan.FromSeconds(10));
            // The schedulers clear the task list after Stop, under a tick that is still running.
            scheduler.Stop();
            // Lets the blocked job return, since its wait would otherwise hold a pool thread for
            // up to 20 seconds.
            release.Set();

            Assert.True(raised);
            Assert.True(tickEnded);
        }
    }
}
