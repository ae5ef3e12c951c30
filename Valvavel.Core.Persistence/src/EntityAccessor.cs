using System;
using System.Collections.Generic;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Base class for a typesafe facade. A typesafe facade contains helper methods for typesafe access to an entities source
    /// </summary>
    /// <typeparam name="T">The type of entity the facade is associated with</typeparam>
    public class EntityAccessor<T> : ObjectAccessor<T>, IEntityAccessor<T>
        where T : class, IEntity
    {
        #region Constructors

        public EntityAccessor() : base(null)
        {
        }

        public EntityAccessor(IEntityContext context) : base(context)
        {
        }

        #endregion

        /// <summary>
        /// Every event forwards to the manager resolved now; remove only works if the same manager
        /// instance comes back.
        /// </summary>
        public event EventHandler<EntityNewEventArgs<T>> NewedEvent
        {
            add { Manager.NewedEvent += value; }
            remove { Manager.NewedEvent -= value; }
        }

        public event EventHandler<EntityLoadEventArgs<T>> LoadedEvent
        {
            add { Manager.LoadedEvent += value; }
            remove { Manager.LoadedEvent -= value; }
        }

        public event EventHandler<EntitySaveEventArgs<T>> SavingEvent
        {
            add { Manager.SavingEvent += value; }
            remove { Manager.SavingEvent -= value; }
        }

        public event EventHandler<EntitySaveEventArgs<T>> SavedEvent
        {
            add { Manager.SavedEvent += value; }
            remove { Manager.SavedEvent -= value; }
        }

        public event EventHandler<EntityDeleteEventArgs<T>> DeletingEvent
        {
            add { Manager.DeletingEvent += value; }
            remove { Manager.DeletingEvent -= value; }
        }

        public event EventHandler<EntityDeleteEventArgs<T>> DeletedEvent
        {
            add { Manager.DeletedEvent += value; }
            remove { Manager.DeletedEvent -= value; }
        }

        protected IEntityManager<T> Manager
        {
            get { return PersistenceKernel.Instance.GetService<IEntityManagerFactory>().GetManager<T>(Context); }
        }

        /// <summary>
        /// Non-generic view of the same manager, needed for lazy deletes.
        /// </summary>
        private IEntityManager EntityManager
        {
            get { return Manager; }
        }

        #region Public methods

        public T New()
        {
            return Manager.New();
        }

        public bool Exists(IEntityHandle<T> handle)
        {
            return Manager.Exists(handle);
        }

        public bool TryLoad(IEntityHandle<T> handle, out T entity)
        {
            // A found entity can still be rejected by the hook, for example when it cannot be
            // locked.
            if (Manager.TryLoad(handle, out entity))
                return OnTryLoaded(entity);

            // Cleared so a rejected entity is never handed back through the out parameter.
            entity = null;

            return false;
        }

        public T Load(IEntityHandle<T> handle)
        {
            T entity = Manager.Load(handle);

            // The hook's result is ignored here, so a failed lock does not stop the entity being
            // returned.
            OnLoaded(entity);

            return entity;
        }

        public T LoadById<THandle>(THandle id) where THandle : struct
        {
            // Wraps the raw key in a typed handle so it goes through the same load path as Load.
            var handle = new EntityHandle<T, THandle>(id);

            T entity = Manager.Load(handle);
            OnLoaded(entity);
            return entity;
        }

        public bool TryLoadEntity(IEntityQuery query, out T entity)
        {
            // The hook runs only when the manager found an entity.
            return Manager.TryLoadEntity(query, out entity) && OnTryLoaded(entity);
        }

        public T LoadEntity(IEntityQuery query)
        {
            T entity = Manager.LoadEntity(query);

            OnLoaded(entity);

            return entity;
        }

        public IList<T> LoadEntities(IEntityHandleCollection<T> handles)
        {
            if (handles == null) throw new ArgumentNullException("handles");
            // Sized up front to the handle count, since one entity is loaded per handle.
            IList<T> entityCollection = CreateDefaultCollection(handles.Count);

            LoadEntities(entityCollection, handles);

            return entityCollection;
        }

        public void LoadEntities(ICollection<T> entityCollection, IEntityHandleCollection<T> handles)
        {
            if (entityCollection == null) throw new ArgumentNullException("entityCollection");

            if (handles == null) throw new ArgumentNullException("handles");

            // Resolved once so every handle in the loop uses the same manager.
            IEntityManager<T> manager = Manager;
            foreach (IEntityHandle<T> handle in handles)
            {
                // Each handle is a separate load; a missing record stops the loop with earlier
                // entities already added.
                var entity = manager.Load(handle);
                OnLoaded(entity);
                entityCollection.Add(entity);
            }
        }

        /// <summary>
        /// Returns a collection of entities. If used against a databaseentity the query is handled by a database. Otherwise
        /// the query will be run on all in-process-entities.
        /// </summary>
        public IList<T> LoadEntities()
        {
            // A null query means no filter, so every record of T is returned.
            return LoadEntities((IEntityQuery)null);
        }

        /// <summary>
        /// Returns a collection of entities. If used against a databaseentity the query is handled by a database. Otherwise
        /// the query will be run on all in-process-entities.
        /// </summary>
        /// <param name="query">The entitysearchinfo to use</param>
        public IList<T> LoadEntities(IEntityQuery query)
        {
            IList<T> entityCollection = CreateDefaultCollection();

            LoadEntities(entityCollection, query);

            return entityCollection;
        }

        public void LoadEntities(ICollection<T> entityCollection)
        {
            LoadEntities(entityCollection, (IEntityQuery)null);
        }

        public void LoadEntities(ICollection<T> entityCollection, IEntityQuery query)
        {
            Manager.LoadEntities(entityCollection, query);
            // The collection hook sees the whole collection, including entries it already held
            // before this call.
            OnLoaded(entityCollection);
        }

        /// <summary>
        /// Loads a paged collection of entities based on an IEntityQuery.
        /// </summary>
        /// <param name="entityQuery">The query wirjhc contain the search which will be executed.</param>
        /// <param name="pageSize">The pagesize</param>
        public IPagedEntityCollection<T> LoadEntities(IEntityQuery entityQuery, int pageSize)
        {
            // Nothing is loaded yet; pages are fetched as the returned collection is used.
            return new PagedEntityCollection<T>(entityQuery, pageSize, this);
        }

        internal void Save(T entity, params T[] entities)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // The hook runs before each save, so one that throws prevents that entity and all
            // later ones from saving.
            OnSaving(entity);
            IEntityManager<T> manager = Manager;
            manager.Save(entity);
            // Entities before a failing one stay saved; nothing here rolls them back.
            if (entities != null)
            {
                foreach (T entitie in entities)
                {
                    OnSaving(entitie);
                    manager.Save(entitie);
                }
            }
        }

        public void Delete(IEntityHandle<T> handle, params IEntityHandle<T>[] handles)
        {
            if (handle == null)
                throw new EntityDeleteException(ExceptionResources.UnableToDeleteEntityBecauseHandleIsNull);

            IEntityManager manager = EntityManager;
            // Deletes are queued through the volatile transaction manager rather than run at once.
            VolatileTransactionManager.LazyDeleteEntity(manager, handle);
            
            if (handles != null)
                foreach (IEntityHandle<T> entityHandle in handles)
                    VolatileTransactionManager.LazyDeleteEntity(manager, entityHandle);
        }

        public void DeleteById<THandle>(THandle id, params THandle[] ids) where THandle : struct
        {
            // The first key goes through EntityHandle<T> while the others use EntityHandle<T,
            // THandle>.
            var handle = new EntityHandle<T>(id);
            IEntityManager manager = EntityManager;
            VolatileTransactionManager.LazyDeleteEntity(manager, handle);
            if (ids != null)
                foreach (THandle handle2 in ids)
                {
                    var handle3 = new EntityHandle<T, THandle>(handle2);
                    VolatileTransactionManager.LazyDeleteEntity(manager, handle3);
                }
        }

        public void Delete(T entity, params T[] entities)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            IEntityManager manager = EntityManager;
            // Null entries in the extra entities are passed on unchecked.
            VolatileTransactionManager.LazyDeleteEntity(manager, entity);

            if (entities != null)
                foreach (T entitie in entities)
                    VolatileTransactionManager.LazyDeleteEntity(manager, entitie);
        }

        public int Count(IEntityQuery query)
        {
            return Manager.Count(query);
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// This method is called when a entity has been loaded.To avoid infinite loops always return true in overrided states.
        /// </summary>
        protected virtual bool OnTryLoaded(T entity)
        {
            return true;
        }

        /// <summary>
        /// This method is called when a entity has been loaded.To avoid infinite loops always return true in overrided states.
        /// </summary>
        protected virtual bool OnLoaded(T entity)
        {
            return true;
        }

        /// <summary>
        /// This method is called when a collection of entities has been loaded.
        /// </summary>
        protected virtual void OnLoaded(ICollection<T> entityList)
        {
        }

        /// <summary>
        /// This method is called when a entity is about to be saved.
        /// </summary>
        protected virtual void OnSaving(T entity)
        {
        }

        #endregion
    }
}
