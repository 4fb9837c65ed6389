/*
 * Carries the task an event refers to and the time that goes with it. The constructor is internal,
 * so only code in this assembly creates these arguments.
 */
using System;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public class ServiceTaskEventArgs : EventArgs
    {
        internal ServiceTaskEventArgs(ServiceTask serviceTask, DateTime signalTime)
        {
            ServiceTask = serviceTask;
            SignalTime = signalTime;
        }

        public ServiceTask ServiceTask { get; private set; }
        public DateTime SignalTime { get; private set; }
    }
}
#endregion
