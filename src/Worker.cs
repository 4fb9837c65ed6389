/*
 * Base for workers that hold the user ID, email, settings and trace text, each read and written
 * under one shared lock. Create builds a worker from a type name and fills in the first three of
 * these.
 */
using System;
using System.Collections.Generic;

namespace Lannera.Afx.Services
{
    public abstract class Worker : IWorker
    {
        private long _userID;
        private string _userEmail;
        private Dictionary<string, string> _settings;
        private string _traceInfo;

        /// <summary>
        /// Protected so that derived workers can lock on the same object. It guards the Settings
        /// reference, not the dictionary's contents.
        /// </summary>
        protected readonly object PropertyLock = new object();

        public long UserID
        {
            get { lock (PropertyLock) { return _userID; } }
            set { lock (PropertyLock) { _userID = value; } }
        }

        public string UserEmail
        {
            get { lock (PropertyLock) { return _userEmail; } }
            set { lock (PropertyLock) { _userEmail = value; } }
        }

        public Dictionary<string, string> Settings
        {
            get { lock (PropertyLock) { return _settings; } }
            set { lock (PropertyLock) { _settings = value; } }
        }

        public string TraceInfo
        {
            get { lock (PropertyLock) { return _traceInfo; } }
            set { lock (PropertyLock) { _traceInfo = value; } }
        }

        public static IWorker Create(
            string typeName,
            long userID,
            string userEmail,
            Dictionary<string, string> settings)
        {
            // A name that Type.GetType cannot resolve yields null, and CreateInstance then throws.
            var type = Type.GetType(typeName);
            var worker = (IWorker)Activator.CreateInstance(type);
            worker.UserID = userID;
            worker.UserEmail = userEmail;
            worker.Settings = settings;

            return worker;
        }
    }
}
