/*
 * Describes one scheduled service, with its schedule fields, audit fields and key/value settings.
 * It is filled either as an entity or from configuration entries. Settings turns the
 * ServiceSettings rows into a dictionary on the first read and returns that same dictionary
 * afterwards.
 */
using System;
using System.Collections.Generic;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public class Service
    {
        #region Fields
        private Dictionary<string, string> _settings;
        private readonly object _propertyLock = new object();
        #endregion

        #region Constructors
        public Service()
        {
            ServiceSettings = new HashSet<ServiceSetting>();
        }
        #endregion

        #region Properties
        public int ServiceID { get; set; }
        public string ServiceName { get; set; }
        public string ServiceTypeName { get; set; }
        public short PollFrequencyID { get; set; }
        public string PollTime { get; set; }
        public DateTime? LastRunDate { get; set; }
        public bool IsCancelled { get; set; }
        public long CreatedByID { get; set; }
        public DateTime CreatedDate { get; set; }
        public long UpdatedByID { get; set; }
        public DateTime UpdatedDate { get; set; }

        public virtual PollFrequency PollFrequency { get; set; }
        public virtual ICollection<ServiceSetting> ServiceSettings { get; set; }
        #endregion

        #region Init methods
        /// <summary>
        /// The lock means concurrent first reads build the dictionary only once. Because the result
        /// is cached, rows added to ServiceSettings after the first read do not appear. Two rows
        /// with the same SettingKey make Dictionary.Add throw ArgumentException, and _settings is
        /// then left assigned with only the rows added so far.
        /// </summary>
        public Dictionary<string, string> Settings
        {
            get
            {
                lock ( _propertyLock )
                {
                    if ( _settings == null )
                    {
                        _settings = new Dictionary<string, string>();
                        foreach ( var serviceSetting in ServiceSettings )
                        {
                            _settings.Add( serviceSetting.SettingKey, serviceSetting.SettingValue );
                        }
                    }

                    return _settings;
                }
            }
        }
        #endregion

    }
}
#endregion
