/*
 * Drives the service tasks from one single-shot timer that is re-armed after every tick. Each tick
 * runs under a lock shared with Stop. It finds the tasks whose next run falls between the previous
 * tick and now, reports the ones still running as busy, and starts the rest on the thread pool
 * with a continuation that records exceptions and raises TaskCompleted. The timer then waits until
 * the earliest next run, for at most one minute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public class ServiceTaskScheduler
    {
        /// <summary>
        /// Caps every wait so the schedules are checked at least once a minute; it also replaces a
        /// computed wait that is zero or negative.
        /// </summary>
        private static readonly TimeSpan MaxInterval = new TimeSpan(0, 1, 0);

        private Timer _timer;
        private bool _stopped;
        private DateTime _lastTime;
        private readonly List<ServiceTask> _serviceTasks;
        private readonly object _tickLock = new object();

        public event EventHandler<ServiceTaskEventArgs> TaskCompleted;
        public event EventHandler<ServiceTaskEventArgs> TaskBusy;
        public event EventHandler<ErrorEventArgs> UnhandledError;

        public ServiceTaskScheduler(List<ServiceTask> serviceTasks)
        {
            _stopped = true;
            _serviceTasks = serviceTasks;
        }

        public void Start()
        {
            _stopped = false;
            // This is a process-wide static event. It must be detached in Stop, or this scheduler
            // stays reachable and keeps receiving exceptions from other components.
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            // This constructor passes the timer object itself as the callback state, and it leaves
            // the timer idle until Change is called.
            _timer = new Timer(OnTimerElapsed);
            QueueNextTime(DateTime.Now, isStarting: true);
        }

        public void Stop()
        {
            // Waits for a tick that is running, so the caller may clear the task list afterwards.
            lock (_tickLock)
            {
                _stopped = true;
                TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Flatten merges nested aggregate exceptions into one level. SetObserved keeps the
            // runtime from treating the exception as unhandled.
            var ex = e.Exception.Flatten();
            e.SetObserved();

            if (UnhandledError != null)
            {
                UnhandledError(this, new ErrorEventArgs(ex));
            }
        }

        private void OnTimerElapsed(object state)
        {
            lock (_tickLock)
            {
                // A callback queued before Stop disposed this timer does nothing.
                if (state != _timer) return;

                var signalTime = DateTime.Now;
                StopTimer((Timer) state);

                foreach (
                    var serviceTask in
                        _serviceTasks.Where(serviceTask => serviceTask.Schedule.IsDue(_lastTime, signalTime)))
                {
                    // A task whose previous run is still going is not started again. Only TaskBusy
                    // is raised, and LastRunTime keeps its earlier value.
                    if (serviceTask.IsBusy)
                    {
                        if (TaskBusy != null)
                        {
                            TaskBusy(this, new ServiceTaskEventArgs(serviceTask, signalTime));
                        }
                    }
                    else
                    {
                        // This is set before the task starts, so later NextRunTime calls work from
                        // this tick and the completion event reports this time.
                        serviceTask.Schedule.LastRunTime = signalTime;

                        Task.Factory
                            .StartNew(taskState => ((ServiceTask) taskState).Run(), serviceTask)
                            .ContinueWith(task =>
                            {
                                var tsk = (ServiceTask) task.AsyncState;

                                // Reading task.Exception marks the fault as observed, so failures
                                // in Run are reported through TaskCompleted rather than through
                                // UnobservedTaskException.
                                if (task.Exception != null)
                                {
                                    var exception = task.Exception.Flatten();
                                    tsk.Exceptions = exception.InnerExceptions;
                                }

                                // The continuation runs on a thread-pool thread outside _tickLock,
                                // so TaskCompleted handlers can run at the same time as a tick or
                                // as Stop.
                                if (TaskCompleted != null)
                                {
                                    TaskCompleted(this, new ServiceTaskEventArgs(tsk, tsk.Schedule.LastRunTime));
                                }
                            });
                    }
                }

                if (!_stopped)
                {
                    QueueNextTime(signalTime);
                }
            }
        }

        private void QueueNextTime(DateTime thisTime, bool isStarting = false)
        {
            // This becomes the start of the next IsDue window, so a run that falls between two
            // ticks is still found.
            _lastTime = thisTime;

            // Set the start date times for all services
            if (isStarting)
            {
                foreach (var serviceTask in _serviceTasks)
                {
                    serviceTask.Schedule.LastRunTime = thisTime;
                }
            }

            // Min throws InvalidOperationException when the task list is empty.
            var nextTime = _serviceTasks.Min(st => st.Schedule.NextRunTime(thisTime));

            // For a next run at 10:00:20 and thisTime 10:00:05 the wait is 15 seconds. A next run
            // three hours away gives a one-minute wait instead.
            var interval = nextTime - thisTime;
            if (interval > MaxInterval || interval.TotalMilliseconds <= 0)
            {
                interval = MaxInterval;
            }

            StartTimer(_timer, interval.TotalMilliseconds);
        }

        private static void StopTimer(Timer timer)
        {
            // Timeout.Infinite turns the timer off. A period of 0 makes each Change a single shot.
            timer.Change(Timeout.Infinite, 0);
        }

        private static void StartTimer(Timer timer, double interval)
        {
            // The cast drops fractional milliseconds.
            timer.Change((long) interval, 0);
        }
    }
}
#endregion
