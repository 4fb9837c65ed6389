using System.Collections.Generic;

namespace Lannera.Afx.Services
{
    /// <summary>
    /// A worker built by type name; Worker.Create sets the user and the job's settings.
    /// </summary>
    public interface IWorker
    {
        long UserID { get; set; }
        string UserEmail { get; set; }
        Dictionary<string, string> Settings { get; set; }
    }
}
