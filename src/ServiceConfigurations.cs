/*
 * Reads service definitions and the system-user details from the application configuration file,
 * and writes run-status lines to the trace output. GetServices pairs each entry of the services
 * section with the settings section it names. It turns each pair into a Service object shaped like
 * the database entity, so the scheduler can build tasks the same way for both sources.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Linq;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public class ServiceConfigurations
    {
        readonly ServiceConfigurationSection _services;

        public ServiceConfigurations()
        {
            _services = new ServiceConfigurationSection();
        }

        public long GetSystemUserID()
        {
            long userID;
            // A missing SystemUserID setting, or one that is not a whole number within the long
            // range, gives -1 instead of an exception.
            if (!Int64.TryParse(ConfigurationManager.AppSettings["SystemUserID"], out userID))
            {
                return -1;
            }

            return userID;
        }

        public string GetSystemUserEmail()
        {
            return ConfigurationManager.AppSettings["SystemUserEmail"];
        }

        public IEnumerable<Service> GetServices()
        {
            // Entries whose sectionName does not resolve to a section readable as a
            // NameValueCollection are dropped without notice. The poll time is stored as
            // TimeSpan.ToString text, which TimeSpan.Parse in the scheduler reads back to the same
            // value. ToList runs the whole query here, so configuration read errors surface on
            // this call.
            return _services.GetServices().Cast<ServiceElement>().Select(
                    service => new
                    {
                        service = service,
                        serviceSettings = ConfigurationManager.GetSection(service.SectionName) as NameValueCollection
                    })
                .Where(e => e.serviceSettings != null)
                .Select(e => new Service
                {
                    ServiceID = -1, // not applicable for local config file
                    ServiceName = e.service.Name,
                    PollFrequencyID = (short)e.service.PollFrequency,
                    PollFrequency = new PollFrequency {PollFrequencyID = (short)e.service.PollFrequency},
                    PollTime = e.service.PollTime.ToString(),
                    ServiceTypeName = e.service.Type,
                    ServiceSettings = e.serviceSettings.AllKeys.Select(s => new ServiceSetting
                    {
                        SettingKey = s, 
                        SettingValue = e.serviceSettings[s]
                    }).ToList()
                }).ToList();
        }

        /// <summary>
        /// The line is stamped with runDate, the time of the run it reports.
        /// </summary>
        public void UpdateRunStatus(string serviceName, DateTime runDate, string traceInfo)
        {
            // The timestamp is a four-digit year, then month, day and 24-hour time, followed by
            // the source name, a dash and the message.
            Trace.WriteLine(String.Format("{0} {1} - {2}", runDate.ToString("yyyy.MM.dd HH:mm:ss"), serviceName, traceInfo));
        }
    }
}
#endregion
