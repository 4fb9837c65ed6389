/*
 * Loads the configured services from the service database, builds a scheduled task for each, and
 * hands them to a task scheduler whose events are written back as run status rows. Start reads the
 * system user's ID and email once, keeps the ID in a field for every later log write, and passes
 * both into each created worker. Stop reverses Start: it stops the scheduler, detaches its three
 * handlers and drops the task list. Every log write goes through UpdateRunStatus, which opens its
 * own ServiceDatabase for each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Services
{
    public class DatabaseServiceScheduler
    {
        private List<ServiceTask> _serviceTasks;
        private ServiceTaskScheduler _serviceTaskScheduler;
        /// <summary>
        /// Written in Start before any service loads, and passed as the updater ID on every status
        /// row this class writes.
        /// </summary>
        private long _systemUserID;

        public void Start()
        {
            _serviceTasks = new List<ServiceTask>();

            try
            {
                using (var database = new ServiceDatabase())
                {
                    _systemUserID = database.GetSystemUserID();
                    string systemUserEmail = database.GetSystemUserEmail();

                    foreach (var service in database.GetServices())
                    {
                        // Failures are caught per service. A bad poll time, an unresolved worker
                        // type or a worker that is not IExecutable logs that service's ID and
                        // skips it, while the other services still load.
                        try
                        {
                            var serviceTask = new ServiceTask(
                                new ServiceSchedule(
                                    (PollFrequencyEnum)service.PollFrequencyID,
                                    TimeSpan.Parse(service.PollTime)),
                                service.ServiceID,
                                service.ServiceName,
                                (IExecutable)Worker.Create(
                                    service.ServiceTypeName,
                                    _systemUserID,
                                    systemUserEmail,
                                    service.Settings));

                            _serviceTasks.Add(serviceTask);
                        }
                        catch (Exception ex)
                        {
                            UpdateAuditLog("Start", ex, service.ServiceID);
                        }
                    }
                }

                // Built only after the database is closed, from whichever tasks loaded. If the
                // outer try fails before this line, no scheduler exists and Stop skips it.
                _serviceTaskScheduler = new ServiceTaskScheduler(_serviceTasks);
                _serviceTaskScheduler.TaskBusy += new EventHandler<ServiceTaskEventArgs>(OnServiceTaskBusy);
                _serviceTaskScheduler.TaskCompleted += new EventHandler<ServiceTaskEventArgs>(OnServiceTaskCompleted);
                _serviceTaskScheduler.UnhandledError += new EventHandler<ErrorEventArgs>(OnUnhandledError);
                _serviceTaskScheduler.Start();
            }
            catch (Exception ex)
            {
                UpdateAuditLog("Start", ex);
            }
        }

        public void Stop()
        {
            if (_serviceTaskScheduler != null)
            {
                // Stopped first, as in FileSystemServiceScheduler, so that its timer ends.
                _serviceTaskScheduler.Stop();
                // A new delegate with the same target and method compares equal, so these lines
                // remove the handlers added in Start.
                _serviceTaskScheduler.TaskBusy -= new EventHandler<ServiceTaskEventArgs>(OnServiceTaskBusy);
                _serviceTaskScheduler.TaskCompleted -= new EventHandler<ServiceTaskEventArgs>(OnServiceTaskCompleted);
                _serviceTaskScheduler.UnhandledError -= new EventHandler<ErrorEventArgs>(OnUnhandledError);
                _serviceTaskScheduler = null;
            }

            if (_serviceTasks == null) return;
            _serviceTasks.Clear();
            _serviceTasks = null;
        }

        private void OnServiceTaskBusy(object sender, ServiceTaskEventArgs e)
        {
            UpdateTraceLog(e.ServiceTask.ServiceID, e.SignalTime, "Service is busy");
        }

        private void OnServiceTaskCompleted(object sender, ServiceTaskEventArgs e)
        {
            // One audit row is written per exception, then one trace row. All of them are stamped
            // with the schedule's last run time rather than the current time.
            if (e.ServiceTask.Exceptions != null)
            {
                foreach (var ex in e.ServiceTask.Exceptions)
                {
                    UpdateAuditLog("run", ex, e.ServiceTask.ServiceID, e.ServiceTask.Schedule.LastRunTime);
                }
            }

            UpdateTraceLog(e.ServiceTask.ServiceID, e.ServiceTask.Schedule.LastRunTime, e.ServiceTask.TraceInfo);
        }

        private void OnUnhandledError(object sender, ErrorEventArgs e)
        {
            UpdateAuditLog("Unhandled", e.GetException());
        }

        /// <summary>
        /// Used for errors outside a run and stamped with the current time. serviceID is null for
        /// failures not tied to one service.
        /// </summary>
        private void UpdateAuditLog(string source, Exception ex, int? serviceID = null)
        {
            UpdateAuditLog(source, ex, serviceID, DateTime.Now);
        }

        /// <summary>
        /// The full exception text goes to the trace column and only the message goes to the audit
        /// column. Both are prefixed with the source, e.g. "Service run error: ...".
        /// </summary>
        private void UpdateAuditLog(string source, Exception ex, int? serviceID, DateTime runDate)
        {
            UpdateRunStatus(
                serviceID,
                runDate,
                _systemUserID,
                string.Format("Service {0} error: {1}", source, ex.ToStringComplete()),
                string.Format("Service {0} error: {1}", source, ex.Message));
        }

        private void UpdateTraceLog(int serviceID, DateTime runDate, string traceInfo)
        {
            UpdateRunStatus(serviceID, runDate, _systemUserID, traceInfo, null);
        }

        private static void UpdateRunStatus(
            int? serviceID,
            DateTime runDate,
            long updatedByID,
            string traceInfo,
            string auditInfo)
        {
            using (var database = new ServiceDatabase())
            {
                database.UpdateRunStatus(serviceID, runDate, updatedByID, traceInfo, auditInfo);
            }
        }
    }
}
