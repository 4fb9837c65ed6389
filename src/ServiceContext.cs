/*
 * Entity Framework context over the service tables, using the connection string named
 * ServiceContext in the configuration file. It exposes sets for poll frequencies, services, their
 * settings and general settings, and it wraps the stored procedure that records a service's run
 * status.
 */
using Lannera.Afx.ComponentModel;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

#region NAMESPACE: Lannera.Afx.Services

namespace Lannera.Afx.Services
{
    public class ServiceContext : DbContext
    {
        #region Constructors
        public ServiceContext()
            : base("name=ServiceContext")
        {
        }
        #endregion

        #region DbContext event handlers
        /// <summary>
        /// Throwing here stops Entity Framework from building the model from these classes by
        /// convention. The context works only when the named connection string supplies the model;
        /// otherwise this exception is raised the first time the model is needed.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
        #endregion

        #region DbSet properties
        public DbSet<PollFrequency> PollFrequencies { get; set; }
        public DbSet<Service> Services { get; set; }
        public DbSet<ServiceSetting> ServiceSettings { get; set; }
        public DbSet<Setting> Settings { get; set; }
        #endregion

        #region Stored Procedures and Functions
        /// <summary>
        /// Each argument becomes an ObjectParameter named as the procedure expects. A null argument
        /// becomes a parameter that carries only a type, which is sent as database NULL. The call
        /// goes through the underlying ObjectContext and returns the number of rows affected that
        /// ExecuteFunction reports.
        /// </summary>
        public virtual int Pr_ServiceUpdateStatus(Nullable<long> serviceID, Nullable<global::System.DateTime> runDate, Nullable<long> updatedByID, string traceInfo, string auditInfo)
        {
            var serviceIDParameter = serviceID.HasValue ?
                new ObjectParameter("ServiceID", serviceID) :
                new ObjectParameter("ServiceID", typeof(long));

            var runDateParameter = runDate.HasValue ?
                new ObjectParameter("RunDate", runDate) :
                new ObjectParameter("RunDate", typeof(global::System.DateTime));

            var updatedByIDParameter = updatedByID.HasValue ?
                new ObjectParameter("UpdatedByID", updatedByID) :
                new ObjectParameter("UpdatedByID", typeof(long));

            var traceInfoParameter = traceInfo != null ?
                new ObjectParameter("TraceInfo", traceInfo) :
                new ObjectParameter("TraceInfo", typeof(string));

            var auditInfoParameter = auditInfo != null ?
                new ObjectParameter("AuditInfo", auditInfo) :
                new ObjectParameter("AuditInfo", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("Pr_ServiceUpdateStatus", serviceIDParameter, runDateParameter, updatedByIDParameter, traceInfoParameter, auditInfoParameter);
        }
        #endregion

    }
}
#endregion
