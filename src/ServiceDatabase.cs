/*
 * Data access over ServiceContext that reads system settings and active services from the
 * database, and records run status through the stored procedure.
 */
using Lannera.Afx.ComponentModel;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public class ServiceDatabase : Database<ServiceContext>
    {
        #region Constructors
        public ServiceDatabase() : base(new ServiceContext())
        {
        }
        #endregion

        #region Public methods
        public long GetSystemUserID()
        {
            // long.Parse throws when the stored value is not a whole number.
            return long.Parse(GetByID<Setting>("SystemUserID").SettingValue);
        }

        public string GetSystemUserEmail()
        {
            return GetByID<Setting>("SystemEmail").SettingValue;
        }

        /// <summary>
        /// Returns a query that has not run yet. Each enumeration goes to the database, loads each
        /// service's settings along with it, leaves out cancelled services and sorts by name.
        /// </summary>
        public IEnumerable<Service> GetServices()
        {
            return Context.Services.Include("ServiceSettings")
                    .Where(q => !q.IsCancelled)
                  .OrderBy(q => q.ServiceName);
        }
        #endregion

        #region Public methods
        public void UpdateRunStatus(int? serviceID, System.DateTime runDate, long updatedByID, string traceInfo, string auditInfo)
        {
            Context.Pr_ServiceUpdateStatus(serviceID, runDate, updatedByID, traceInfo, auditInfo);
        }
        #endregion

    }
}
#endregion
