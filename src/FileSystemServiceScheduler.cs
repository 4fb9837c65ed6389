/*
 * Runs the services listed in the application configuration file on their schedules and writes
 * each outcome to the trace log. Start reads the service entries through ServiceConfigurations and
 * turns each one into a ServiceTask that pairs a ServiceSchedule with an executable worker. It
 * hands the task list to a ServiceTaskScheduler, whose busy, completed and error events all lead
 * to UpdateRunStatus. The scheduler and task fields are set by Start and cleared by Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public class FileSystemServiceScheduler
    {
        private List<ServiceTask> _serviceTasks;
        private ServiceTaskScheduler _serviceTaskScheduler;
        private readonly ServiceConfigurations _serviceConfigurations;

        #region Constructors
        public FileSystemServiceScheduler()
        {
            _serviceConfigurations = new ServiceConfigurations();
        }
        #endregion

        #region Start & Stop methods

        public void Start()
        {
            var services = _serviceConfigurations.GetServices();
            // With no entries this message is logged, but startup still goes on with an empty task
            // list. The scheduler then throws when it looks for the earliest next run, and the
            // catch below records that error too.
            if (services.Count() == 0)
            {
                UpdateRunStatus("Start", DateTime.Now, "No services configured in application configuration file.");
            }

            try
            {
                // Each entry's numeric frequency is cast back to the enum, and its poll-time text
                // is parsed as a TimeSpan. The worker is cast to IExecutable, so a type that does
                // not implement it raises InvalidCastException before any scheduler exists.
                _serviceTasks = new List<ServiceTask>(services.Select(service =>
                        new ServiceTask(new ServiceSchedule((PollFrequencyEnum) service.PollFrequencyID,
                                                            TimeSpan.Parse(service.PollTime)),
                                        service.ServiceID,
                                        service.ServiceName,
                                        (IExecutable)Worker.Create(service.ServiceTypeName, _serviceConfigurations.GetSystemUserID(), _serviceConfigurations.GetSystemUserEmail(), service.Settings))));

                _serviceTaskScheduler = new ServiceTaskScheduler(_serviceTasks);
                _serviceTaskScheduler.TaskBusy += OnServiceTaskBusy;
                _serviceTaskScheduler.TaskCompleted += OnServiceTaskCompleted;
                _serviceTaskScheduler.UnhandledError += OnUnhandledError;
                _serviceTaskScheduler.Start();
            }
            catch (Exception ex)
            {
                // This does a case-insensitive search for "inner excep". On a match, the inner
                // exception's message is logged in place of the outer one.
                UpdateRunStatus("Start", DateTime.Now, ex.Message.ToLower().IndexOf("inner excep") != -1 ? ex.InnerException.Message : ex.Message);
            }
        }

        public void Stop()
        {
            // Stopping the scheduler first waits for any tick in progress. Only after that are the
            // handlers detached and the list cleared, so no tick can still be reading the list.
            if (_serviceTaskScheduler != null)
            {
                _serviceTaskScheduler.Stop();
                _serviceTaskScheduler.TaskBusy -= OnServiceTaskBusy;
                _serviceTaskScheduler.TaskCompleted -= OnServiceTaskCompleted;
                _serviceTaskScheduler.UnhandledError -= OnUnhandledError;
                _serviceTaskScheduler = null;
            }

            if (_serviceTasks != null)
            {
                _serviceTasks.Clear();
                _serviceTasks = null;
            }
        }
        #endregion
        
        #region ServiceScheduler events
        private void OnServiceTaskBusy(object sender, ServiceTaskEventArgs e)
        {
            UpdateRunStatus(e.ServiceTask.ServiceName, e.SignalTime, "Service is busy");
        }

        /// <summary>
        /// This runs on a thread-pool continuation. Each captured exception is logged first, then
        /// TraceInfo, which is null after a failed run. Every line is stamped with the dispatch
        /// time that was stored in LastRunTime.
        /// </summary>
        private void OnServiceTaskCompleted(object sender, ServiceTaskEventArgs e)
        {
            if (e.ServiceTask.Exceptions != null)
            {
                foreach (var exception in e.ServiceTask.Exceptions)
                {
                    UpdateRunStatus(e.ServiceTask.ServiceName, e.ServiceTask.Schedule.LastRunTime, exception.Message.ToLower().IndexOf("inner excep") != -1 ? exception.InnerException.Message : exception.Message);
                }
            }

            UpdateRunStatus(e.ServiceTask.ServiceName, e.ServiceTask.Schedule.LastRunTime, e.ServiceTask.TraceInfo);
        }

        /// <summary>
        /// Raised for a task exception that nobody observed. The current time stamps the line,
        /// because there is no run time to use.
        /// </summary>
        private void OnUnhandledError(object sender, System.IO.ErrorEventArgs e)
        {
            var ex = e.GetException();
            UpdateRunStatus("Unhandled", DateTime.Now, ex.Message.ToLower().IndexOf("inner excep") != -1 ? ex.InnerException.Message : ex.Message);
        }
        #endregion

        public void UpdateRunStatus(string sourceName, DateTime runDate, string traceInfo)
        {
            _serviceConfigurations.UpdateRunStatus(sourceName, runDate, traceInfo);
        }

    }
}
#endregion
