using Lannera.Afx.Services;

namespace Example
{
    /// <summary>
    /// Example job: traces its Message setting and the system user's email.
    /// </summary>
    public class EchoWorker : Worker, IExecutable
    {
        public void Run()
        {
            // A missing Message setting throws, and the scheduler reports the error.
            TraceInfo = string.Format("{0} ({1})", Settings["Message"], UserEmail);
        }
    }
}
