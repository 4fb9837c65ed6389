/*
 * Wraps an Entity Framework DbContext in a generic repository for derived database classes. The
 * constructor takes the context, turns off proxy creation and optionally sets a command timeout;
 * Dispose releases the context. Insert and Update only stage changes on the context and upper-case
 * string properties by default, so a caller must follow them with Save. Save<TEntity> and
 * SaveEntity instead copy values onto a found or newly created entity and commit at once. Queries
 * go through Get, which applies the filter, includes and ordering and runs the query before
 * returning.
 */
namespace Lannera.Afx.ComponentModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Entity;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Diagnostics;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    public abstract class Database<TContext> : IDisposable where TContext : DbContext, new()
    {
        private bool _disposed;

        public readonly long NewID = -1;

        protected Database() : this(new TContext())
        {
        }

        protected Database(TContext context) : this(context, null)
        {
        }

        /// <summary>
        /// The timeout is set through the underlying ObjectContext; passing null leaves the
        /// context's default in place.
        /// </summary>
        protected Database(TContext context, int? commandTimeout)
        {
            Context = context;
            ProxyCreationEnabled = false;

            if (commandTimeout.HasValue)
            {
                ObjectContext objectContext = ((IObjectContextAdapter)context).ObjectContext;
                objectContext.CommandTimeout = commandTimeout.Value;
            }
        }

        public TContext Context { get; private set; }

        public ObjectStateManager ContextStateManager
        {
            get { return ((IObjectContextAdapter)this.Context).ObjectContext.ObjectStateManager; }
        }

        public bool ProxyCreationEnabled
        {
            get { return this.Context.Configuration.ProxyCreationEnabled; }
            set { this.Context.Configuration.ProxyCreationEnabled = value; }
        }

        /// <summary>
        /// Failures are written to Trace with a timestamp and then rethrown with their original
        /// stack.
        /// </summary>
        public void Save()
        {
            try
            {
                this.Context.SaveChanges();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} DATABASE ERROR --> {1}", DateTime.Now, ex.ToStringComplete()));
                throw;
            }
        }

        /// <summary>
        /// Upserts by the first key member only. The entity's current key value is looked up with
        /// Find, and a new set entity is created and added when none exists. All scalar values are
        /// then copied over and saved immediately.
        /// </summary>
        public void Save<TEntity>(TEntity entity) where TEntity : class
        {
            DbSet<TEntity> set = this.GetDbSet<TEntity>();
            DbEntityEntry<TEntity> entry = this.Context.Entry<TEntity>(entity);
            string[] keyProperties = this.GetKeyMembers<TEntity>(entity);

            TEntity existing = this.GetByID<TEntity>(entry.Property(keyProperties[0]).CurrentValue);
            if (existing == null)
            {
                existing = set.Add(set.Create());
            }

            DbEntityEntry<TEntity> existingEntry = this.Context.Entry<TEntity>(existing);
            existingEntry.CurrentValues.SetValues(entity);
            this.Context.SaveChanges();
        }

        /// <summary>
        /// Looks up primaryId in the set for value's runtime type. When it is absent, a new entity
        /// is created, added and marked Added; otherwise the found entity is marked Modified. Each
        /// property is then copied by name from value's entry before saving.
        /// </summary>
        public void SaveEntity(object value, object primaryId)
        {
            Type entityType = value.GetType();
            var entityState = EntityState.Modified;

            var entityEntry = this.Context.Entry(value);
            if (entityEntry == null)
            {
                throw new Exception("Error occured while accessing current entry.");
            }

            try
            {
                var oldEntity = this.Context.Set(entityType).Find(primaryId);
                if (oldEntity == null)
                {
                    entityState = EntityState.Added;
                    oldEntity = this.Context.Set(entityType).Create();
                    this.Context.Set(entityType).Add(oldEntity);
                }

                var newEntry = this.Context.Entry(oldEntity);

                foreach (var propName in newEntry.CurrentValues.PropertyNames)
                {
                    newEntry.Property(propName).CurrentValue = entityEntry.Property(propName).CurrentValue;
                }

                newEntry.State = entityState;
                this.Context.SaveChanges();
            }
            catch (Exception ex)
            {
                // When the message points to an inner exception, the inner message is logged
                // instead; the original exception is still rethrown.
                Trace.WriteLine(string.Format(
                    "{0:yyyy-MM-dd HH:mm:ss} DATABASE ENTITY ERROR --> {1}",
                    DateTime.Now,
                    ex.Message.ToLower().Contains("inner exception") ? ex.InnerException.Message : ex.Message));
                throw;
            }
        }

        public TEntity GetByID<TEntity>(object id) where TEntity : class
        {
            return this.GetDbSet<TEntity>().Find(id);
        }

        /// <summary>
        /// Matches the conceptual-model type whose full name is "Model." plus the runtime type
        /// name, e.g. a Customer object matches Model.Customer, and returns its key property names.
        /// If no type matches, the result is an empty array.
        /// </summary>
        public string[] GetKeyMembers<TEntity>(TEntity entity) where TEntity : class
        {
            string entityName = entity.GetType().Name;

            ReadOnlyCollection<EntityType> items = this.ContextStateManager.MetadataWorkspace.GetItems<EntityType>(DataSpace.CSpace);
            if (items != null && items.Count > 0)
            {
                return items
                    .Where(e => e.FullName.Equals("Model." + entityName))
                    .SelectMany(e => e.KeyMembers)
                    .Select(e => e.Name)
                    .ToArray();
            }

            return null;
        }

        public IEnumerable<TEntity> Get<TEntity>(
            Expression<Func<TEntity, bool>> filter = null,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
            string includeProperties = "") where TEntity : class
        {
            IQueryable<TEntity> source = this.GetDbSet<TEntity>();
            if (filter != null)
            {
                source = source.Where(filter);
            }

            // Each comma-separated name adds one Include, e.g. "Orders,Orders.Lines" adds two.
            // Empty pieces are dropped, so the default empty string adds none.
            source = includeProperties.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Aggregate(source,
                (current, includeProperty) => current.Include(includeProperty));

            // ToList runs the query before returning, so the results are already materialized when
            // the caller gets them.
            return orderBy != null ? orderBy(source).ToList() : source.ToList();
        }

        public void Insert<TEntity>(TEntity entity) where TEntity : class
        {
            this.ChangeToUpperCase(entity);
            this.GetDbSet<TEntity>().Add(entity);
        }

        public void Insert<TEntity>(TEntity entity, bool changeToUppercase) where TEntity : class
        {
            if (changeToUppercase)
            {
                this.ChangeToUpperCase(entity);
            }

            this.GetDbSet<TEntity>().Add(entity);
        }

        /// <summary>
        /// Marking the attached entity Modified makes the next SaveChanges write every property,
        /// not just the changed ones.
        /// </summary>
        public void Update<TEntity>(TEntity entityToUpdate) where TEntity : class
        {
            this.ChangeToUpperCase(entityToUpdate);
            this.GetDbSet<TEntity>().Attach(entityToUpdate);
            this.Context.Entry(entityToUpdate).State = EntityState.Modified;
        }

        public void Update<TEntity>(TEntity entityToUpdate, bool changeToUppercase) where TEntity : class
        {
            if (changeToUppercase)
            {
                this.ChangeToUpperCase(entityToUpdate);
            }

            this.GetDbSet<TEntity>().Attach(entityToUpdate);
            this.Context.Entry(entityToUpdate).State = EntityState.Modified;
        }

        /// <summary>
        /// Skips entities the context already tracks, so a second call leaves the existing tracking
        /// state in place.
        /// </summary>
        public void Attach<TEntity>(TEntity entity) where TEntity : class
        {
            if (this.Context.Entry(entity).State == EntityState.Detached)
            {
                this.GetDbSet<TEntity>().Attach(entity);
            }
        }

        private DbSet<TEntity> GetDbSet<TEntity>() where TEntity : class
        {
            return this.Context.Set<TEntity>();
        }

        /// <summary>
        /// The context is disposed only on an explicit Dispose. A finalizer call just sets the
        /// flag, since the context may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed && disposing)
            {
                this.Context.Dispose();
            }

            this._disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Database()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Reads properties from the compile-time type T, not the runtime type. Each non-null
        /// string value is replaced with its ToUpper form, e.g. "smith" becomes "SMITH"; other
        /// property types are left unchanged.
        /// </summary>
        public void ChangeToUpperCase<T>(T entityObject)
        {
            PropertyInfo[] properties = typeof(T).GetProperties();
            foreach (PropertyInfo info in properties)
            {
                object propertyValue = typeof(T).GetProperty(info.Name).GetValue(entityObject, null);
                if (info.PropertyType == typeof(string) && propertyValue != null)
                {
                    string data = Convert.ToString(propertyValue).ToUpper();
                    info.SetValue(entityObject, data, null);
                }
            }
        }
    }
}
