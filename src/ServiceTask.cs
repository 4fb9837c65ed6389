/*
 * Couples one service's identity and schedule with the executable that does its work, and keeps
 * the outcome of the latest run. The scheduler checks IsBusy before starting Run on a worker
 * thread, and it fills in Exceptions itself when Run throws.
 */
using System;
using System.Collections.Generic;

namespace Lannera.Afx.Services
{
    public class ServiceTask
    {
        private readonly IExecutable _executable;
        private readonly object _runLock = new object();

        public ServiceTask(ServiceSchedule serviceSchedule, int serviceID, string serviceName, IExecutable executable)
        {
            Schedule = serviceSchedule;
            ServiceID = serviceID;
            ServiceName = serviceName;
            _executable = executable;
        }

        public int ServiceID { get; private set; }
        public string ServiceName { get; private set; }
        public ServiceSchedule Schedule { get; private set; }
        public string TraceInfo { get; private set; }
        public IEnumerable<Exception> Exceptions { get; internal set; }
        public bool IsBusy { get; private set; }

        /// <summary>
        /// The previous output is cleared before the lock is taken, so it is reset even while
        /// another run holds the lock. Exceptions from the executable propagate after IsBusy is
        /// reset, and TraceInfo then stays null.
        /// </summary>
        public void Run()
        {
            TraceInfo = null;
            Exceptions = null;

            lock (_runLock)
            {
                try
                {
                    IsBusy = true;
                    _executable.Run();
                    TraceInfo = _executable.TraceInfo;
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("{0}    LRT={1:G}", ServiceName, Schedule.LastRunTime);
        }

        /// <summary>
        /// Builds text such as "ST-7-Error Daily - message" from the service ID, the given message
        /// type, the frequency and the message.
        /// </summary>
        public string ToString(string messageType, string message)
        {
            return string.Format("ST-{0}-{1} {2} - {3}", ServiceID, messageType, Schedule.PollFrequency, message);
        }
    }
}
