using System;

namespace Lannera.Afx.Services
{
    /// <summary>
    /// Starts the jobs named in the configuration file, or with the argument "database" those in
    /// the database, and stops them when a line is read from standard input.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "database")
            {
                var databaseScheduler = new DatabaseServiceScheduler();
                databaseScheduler.Start();
                Console.ReadLine();
                databaseScheduler.Stop();
                return;
            }

            var scheduler = new FileSystemServiceScheduler();
            scheduler.Start();
            Console.ReadLine();
            scheduler.Stop();
        }
    }
}
