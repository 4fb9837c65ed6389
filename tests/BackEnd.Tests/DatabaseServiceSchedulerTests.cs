/*
 * Runs the database-driven scheduler against a test PostgreSQL database seeded with the system
 * user settings, one job whose worker type loads and one whose type does not. It then checks what
 * reaches the ServiceLog and Service tables. StartJobs waits until the good job has logged a trace
 * row, so both tests begin after at least one real run. The first test reads the results after
 * Stop. The second checks that after Stop an unobserved task exception still arrives unmarked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lannera.Afx.Services;
using Npgsql;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so these tests never share the
    /// database or timers with the other classes named in it.
    /// </summary>
    [Collection("Timers and database")]
    public class DatabaseServiceSchedulerTests
    {
        /// <summary>Starts a good and a bad job and waits for the good one's first trace row.</summary>
        private static DatabaseServiceScheduler StartJobs()
        {
            TestDatabase.Clear();
            using (var database = new ServiceDatabase())
            {
                database.Insert(new Setting { SettingName = "SystemUserID", SettingValue = "7" }, false);
                database.Insert(new Setting { SettingName = "SystemEmail", SettingValue = "db@example.com" }, false);
                database.Insert(TestDatabase.NewService("Good", "BackEnd.Tests.GreetingWorker, BackEnd.Tests",
                    new ServiceSetting { SettingKey = "Greeting", SettingValue = "hi" }), false);
                database.Insert(TestDatabase.NewService("Bad", "No.Such.Worker, Nowhere"), false);
                database.Save();
            }

            var scheduler = new DatabaseServiceScheduler();
            scheduler.Start();
            // Polls every 100 ms for up to 15 seconds; on timeout it returns anyway, and the
            // assertions that follow fail instead.
            for (var deadline = DateTime.Now.AddSeconds(15); DateTime.Now < deadline && TraceRows(1) == 0; Thread.Sleep(100))
            {
            }

            return scheduler;
        }

        [Fact]
        public void DatabaseJobRunsAndReportsThroughTheProcedure()
        {
            StartJobs().Stop();

            var id = new NpgsqlParameter("id", 1L);
            var good = TestDatabase.Query("SELECT \"TraceInfo\", \"UpdatedByID\" FROM \"ServiceLog\" WHERE \"ServiceID\" = @id", id);
            // Expects the job's Greeting setting and the SystemEmail value in TraceInfo and the
            // SystemUserID in UpdatedByID; the job may have run more than once, so only one row is
            // compared.
            Assert.Equal(Tuple.Create<object, object>("hi db@example.com", 7L), good.First());
            // Npgsql refuses a parameter that already belongs to another command's collection, so
            // a clone is passed.
            var lastRun = TestDatabase.Query("SELECT \"LastRunDate\" FROM \"Service\" WHERE \"ServiceID\" = @id", id.Clone());
            Assert.IsType<DateTime>(lastRun.Single().Item1);
            var bad = TestDatabase.Query("SELECT \"AuditInfo\" FROM \"ServiceLog\" WHERE \"ServiceID\" = @id", new NpgsqlParameter("id", 2L));
            Assert.StartsWith("Service Start error: ", (string)bad.Single().Item1);
        }

        [Fact]
        public void StopStopsTheTaskScheduler()
        {
            StartJobs().Stop();

            // A ServiceTaskScheduler left running stays subscribed and marks every unobserved task
            // exception as observed.
            var observed = new List<bool>();
            EventHandler<UnobservedTaskExceptionEventArgs> record = (sender, e) => observed.Add(e.Observed);
            TaskScheduler.UnobservedTaskException += record;
            // Dropped on a thread of its own, whose stack keeps no reference to the task.
            var dropper = new Thread(DropFaultedTask);
            dropper.Start();
            dropper.Join();
            for (var i = 0; i < 3; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            TaskScheduler.UnobservedTaskException -= record;

            Assert.Equal(new[] { false }, observed);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DropFaultedTask()
        {
            Task.FromException(new InvalidOperationException("dropped"));
        }

        private static long TraceRows(int serviceID)
        {
            return (long)TestDatabase.Query("SELECT count(*) FROM \"ServiceLog\" WHERE \"ServiceID\" = @id AND \"AuditInfo\" IS NULL",
                new NpgsqlParameter("id", (long)serviceID)).Single().Item1;
        }
    }
}
