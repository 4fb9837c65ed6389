namespace Lannera.Afx.Services
{
    /// <summary>
    /// A job that a ServiceTask runs; TraceInfo is read after each run that returns normally.
    /// </summary>
    public interface IExecutable
    {
        string TraceInfo { get; }

        void Run();
    }
}
