using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// <para>Internal implementation of the <see cref="IEntityManager{T}"/> interface.</para>
	/// <para>External developers shuld not use this class directly, use the <see cref="EntityAccessor{T}"/> or <see cref="EntityFacade{T}"/> classes instead.</para>
	/// </summary>
	internal class EntityManager<T> : DatabaseManager<T, IEntityMapper<T>>, IEntityManager<T> where T : class, IEntity
	{
		#region fields
		/// <summary>
		/// Each event has its own lock object, so subscribing to one event never waits on another;
		/// raising reads the delegate field without locking.
		/// </summary>
		private EventHandler<EntityDeleteEventArgs<T>> _deletedEventHandler;
		private EventHandler<EntityDeleteEventArgs<T>> _deletingEventHandler;
		private bool _disposed = false;
		private EventHandler<EntityLoadEventArgs<T>> _loadedEventHandler;
		private EventHandler<EntityNewEventArgs<T>> _newedEventHandler;
		private EventHandler<EntitySaveEventArgs<T>> _savedEventHandler;
		private EventHandler<EntitySaveEventArgs<T>> _savingEventHandler;
		private readonly object _deletedEventLock = new object();
		private readonly object _deletingEventLock = new object();
		private readonly object _loadedEventLock = new object();
		private readonly object _newedEventLock = new object();
		private readonly object _savedEventLock = new object();
		private readonly object _savingEventLock = new object();
		#endregion fields

		#region constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityManager{T}"/> class.
		/// </summary>
		/// <param name="mapper">Mapper of the entity.</param>
		public EntityManager(IEntityMapper<T> mapper) : base(mapper) {}
		#endregion constructors

		#region methods
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Set after the base disposes, so any later subscribe, unsubscribe or data call throws
			// ObjectDisposedException.
			_disposed = true;
		}

		/// <summary>
		/// Checks if the object is disposed and raises an <see cref="ObjectDisposedException"/> if it is.
		/// </summary>
		private void CheckIfObjectIsDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(this.GetType().ToString());
			}
		}
		#endregion


		#region IEntityManager<T> Members

		/// <summary>
		/// An entity has been created.
		/// </summary>
		public event EventHandler<EntityNewEventArgs<T>> NewedEvent 
		{
			add
			{
				this.CheckIfObjectIsDisposed();
				lock(_newedEventLock)
				{
					_newedEventHandler += value;
				}
			}
			remove
			{
				this.CheckIfObjectIsDisposed();
				lock(_newedEventLock)	
				{
					_newedEventHandler -= value;
				}
			}
		}

		/// <summary>
		/// An entity has been loaded.
		/// </summary>
		public event EventHandler<EntityLoadEventArgs<T>> LoadedEvent 
		{
			add
			{
				this.CheckIfObjectIsDisposed();
				lock(_loadedEventLock)
				{
					_loadedEventHandler += value;
				}
			}
			remove
			{
				this.CheckIfObjectIsDisposed();
				lock(_loadedEventLock)
				{
					_loadedEventHandler -= value;
				}
			}
		}

		/// <summary>
		/// An entity is about to be saved.
		/// </summary>
		public event EventHandler<EntitySaveEventArgs<T>> SavingEvent 
		{
			add
			{
				this.CheckIfObjectIsDisposed();
				lock(_savingEventLock)
				{
					_savingEventHandler += value;
				}
			}
			remove
			{
				this.CheckIfObjectIsDisposed();
				lock(_savingEventLock)
				{
					_savingEventHandler -= value;
				}
			}
		}

		/// <summary>
		/// An entity has been saved.
		/// </summary>
		public event EventHandler<EntitySaveEventArgs<T>> SavedEvent 
		{
			add
			{
				this.CheckIfObjectIsDisposed();
				lock(_savedEventLock)
				{
					_savedEventHandler += value;
				}
			}
			remove
			{
				this.CheckIfObjectIsDisposed();
				lock(_savedEventLock)
				{
					_savedEventHandler -= value;
				}
			}
		}

		/// <summary>
		/// An entity is about to be deleted.
		/// </summary>
		public event EventHandler<EntityDeleteEventArgs<T>> DeletingEvent 
		{
			add
			{
				this.CheckIfObjectIsDisposed();
				lock(_deletingEventLock)
				{
					_deletingEventHandler += value;
				}
			}
			remove
			{
				this.CheckIfObjectIsDisposed();
				lock(_deletingEventLock)
				{
					_deletingEventHandler -= value;
				}
			}
		}

		/// <summary>
		/// An entity has been deleted.
		/// </summary>
		public event EventHandler<EntityDeleteEventArgs<T>> DeletedEvent 
		{
			add
			{
				this.CheckIfObjectIsDisposed();
				lock(_deletedEventLock)
				{
					_deletedEventHandler += value;
				}
			}
			remove
			{
				this.CheckIfObjectIsDisposed();
				lock(_deletedEventLock)
				{
					_deletedEventHandler -= value;
				}
			}
		}


		/// <summary>
		/// Creates a new instance of entity <c>T</c>.
		/// </summary>
		/// <returns>A new <c>T</c>.</returns>
		public T New()
		{
			this.CheckIfObjectIsDisposed();
			T entity = Mapper.New();
			OnNewed(entity);
			return entity;
		}

		/// <summary>
		/// Determines whether an entity <c>T</c> with the specified handle exists. 
		/// </summary>
		/// <param name="handle">Handle of the entity.</param>
		/// <returns><see langword="True"/> if the entity exists.</returns>
		public bool Exists(IEntityHandle<T> handle)
		{
			this.CheckIfObjectIsDisposed();
			if (handle == null) 
			{
				throw new ArgumentNullException("handle");
			}
			return Mapper.Exists(handle);
		}

		/// <summary>
		/// Tries to load an entity <c>T</c> with the specified handle. 
		/// </summary>
		/// <param name="handle">Handle of the entity to get.</param>
		/// <param name="entity">Entity of the handle.</param>
		/// <returns><see langword="True"/> if an entity has been found otherwise <see langword="false"/></returns>
		public bool TryLoad(IEntityHandle<T> handle, out T entity) 
		{
			// Here the null check runs before the disposed check, unlike Exists, so a null handle
			// on a disposed manager reports ArgumentNullException.
			if (handle == null) 
			{
				throw new ArgumentNullException("handle");
			}

			this.CheckIfObjectIsDisposed();

			// Loaded is raised only when the mapper finds the entity; a miss raises nothing.
			if (Mapper.TryLoad(handle, out entity)) 
			{
				OnLoaded(entity);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns an entity <c>T</c> with the specified handle.
		/// </summary>
		/// <param name="handle">Handle of the entity to get.</param>
		/// <exception cref="EntityHandleNotFoundException">The handle was not found in the data store.</exception>
		/// <returns>The entity of the handle.</returns>
		public T Load(IEntityHandle<T> handle)
		{
			if (handle == null) 
			{
				throw new ArgumentNullException("handle");
			}

			this.CheckIfObjectIsDisposed();
			T entity = Mapper.Load(handle);
			OnLoaded(entity);
			return entity;
		}

		/// <summary>
		/// Tries to load an entity <c>T</c> according to the specified <see cref="IEntityQuery"/>. 
		/// </summary>
		/// <param name="query">Query to load the entity.</param>
		/// <param name="entity">Entity that has been loaded.</param>
		/// <returns><see langword="True"/> if an entity has been found otherwise <see langword="false"/>.</returns>
		/// <remarks>Available clauses include: Where, OrderBy, SetSelectedClasses, SetSelectedProperties
		/// and paging parameters like the ones provided by the <see cref="EntityCollection{T}"/> class.</remarks>
		/// <exception cref="EntityAmbiguousFilterException">More than one entity was found according to the query.</exception>
		public bool TryLoadEntity(IEntityQuery query, out T entity) 
		{
			if (query == null) 
			{
				throw new ArgumentNullException("query");
			}

		    // The whole result set is loaded and Loaded fires for every row before the one-result
		    // rule is checked, so listeners may see entities from an ambiguous query that then
		    // throws.
		    IList<T> entityCollection = CreateDefaultCollection();
			LoadEntities(entityCollection, query);

			return TryReturnOneObject(entityCollection, out entity);
		}

		/// <summary>
		/// Loads an entity <c>T</c> according to the specified <see cref="IEntityQuery"/>. 
		/// </summary>
		/// <param name="query">Query to load the entity.</param>
		/// <returns>The entity found according to the query.</returns>
		/// <remarks>Available clauses include: Where, OrderBy, SetSelectedClasses, SetSelectedProperties
		/// and paging parameters like the ones provided by the <see cref="EntityCollection{T}"/> class.</remarks>
		/// <exception cref="EntityNotFoundException">No entity was found according to the query.</exception>
		/// <exception cref="EntityAmbiguousFilterException">More than one entity was found according to the query.</exception>
		public T LoadEntity(IEntityQuery query) 
		{
			if (query == null) 
			{
				throw new ArgumentNullException("query");
			}

			IList<T> entityCollection = CreateDefaultCollection();
			LoadEntities(entityCollection, query);

			return ReturnOneObject(entityCollection);
		}


		/// <summary>
		/// Loads a collection of entities <c>T</c> according to the specified <see cref="IEntityQuery"/>. 
		/// </summary>
		/// <param name="entityCollection">Collection that receives the loaded entities.</param>
		/// <param name="query">Query to load the entities.</param>
		/// <remarks>Available clauses include: Where, OrderBy, SetSelectedClasses, SetSelectedProperties
		/// and paging parameters like the ones provided by the <see cref="EntityCollection{T}"/> class.</remarks>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "Mapper", Justification = "Reviewed")]
		public void LoadEntities(ICollection<T> entityCollection, IEntityQuery query) 
		{
			this.CheckIfObjectIsDisposed();
			// Loaded fires only after the mapper has filled the whole collection, once per entity
			// it holds, including any items already present before the call.
			Mapper.LoadEntities(entityCollection, query);
			OnLoaded(entityCollection);
		}

		/// <summary>
		/// Saves an entity <c>T</c> to the data store.
		/// </summary>
		/// <param name="entity">The entity to save.</param>
		/// <exception cref="EntityHandleNotFoundException">One of the related entities does not exist.</exception>
		public void Save(T entity)
		{
			this.CheckIfObjectIsDisposed();
			if (entity == null) 
			{
				throw new ArgumentNullException("entity");
			}
			// Starts with an empty exclusion list so the mapper may save every related entity it
			// reaches.
			this.Save(entity, new List<IEntity>());
		}

		/// <summary>
		/// Saves an entity <c>T</c> and its related entities to the data store.
		/// </summary>
		/// <param name="entity">The entity to save.</param>
		/// <param name="alreadySavedRelatedEntities">Entities that should not be saved.</param>
		/// <exception cref="EntityHandleNotFoundException">One of the related entities does not exist.</exception>
		public void Save(T entity, IList<IEntity> alreadySavedRelatedEntities)
		{
			this.CheckIfObjectIsDisposed();
			if (entity == null) 
			{
				throw new ArgumentNullException("entity");
			}

			if (alreadySavedRelatedEntities == null)
			{
				throw new ArgumentNullException("alreadySavedRelatedEntities");
			}

			// Checked before the root scope is prepared and before Saving fires, so a refused save
			// leaves no trace on the scope and notifies no listener.
			if (EntityTransactionScopeJournal.TopElementIsEntityVolatileScope()) 
			{
				throw new EntitySaveException("save is not allowed inside an EntityVolatileScope");
			}

			// The root scope is prepared before listeners run, so a veto from Saving happens
			// inside the prepared scope.
			EntityTransactionScope.PrepareRootScopeForSaving();

			// A listener that sets Cancel throws EntitySaveException here, before the mapper
			// writes anything.
			OnSaving(entity);

			Mapper.Save(entity, alreadySavedRelatedEntities);

			// Marked only after the mapper returns; if Mapper.Save throws, the entity is not
			// marked and Saved is not raised.
			VolatileTransactionManager.MarkEntityAsAlreadySaved(entity);

			// Saved listeners can also set Cancel, but the row is already written, so the throw
			// only reports failure to the caller.
			OnSaved(entity);

		}

		/// <summary>
		/// Deletes an entity to the data store.
		/// </summary>
		/// <param name="entity">The entity to delete.</param>
		public void Delete(T entity)
		{
			this.CheckIfObjectIsDisposed();
			if (entity == null) 
			{
				throw new ArgumentNullException("entity");
			}

			this.Delete(entity, new List<IEntity>());
		}
		/// <summary>
		/// Deletes an entity <c>T</c> and it's related entities from the data store.
		/// </summary>
		/// <param name="entity">The entity to delete.</param>
		/// <param name="alreadyDeletedEntities">Entities that should not be deleted.</param>
		public void Delete(T entity, IList<IEntity> alreadyDeletedEntities)
		{
			this.CheckIfObjectIsDisposed();
			if (entity == null) 
			{
				throw new ArgumentNullException("entity");
			}

			if (alreadyDeletedEntities == null)
			{
				throw new ArgumentNullException("alreadyDeletedEntities");
			}

			// Deletes prepare the root scope as well, but unlike Save they are not refused inside
			// a volatile scope.
			EntityTransactionScope.PrepareRootScopeForSaving();

			// The handle is taken from the entity before deleting so both events get the same
			// handle even if the entity changes.
			OnDeleting((IEntityHandle<T>)entity.Handle, entity);

			Mapper.Delete(entity, alreadyDeletedEntities);

			OnDeleted((IEntityHandle<T>)entity.Handle, entity);
		}

		/// <summary>
		/// Deletes an entity <c>T</c> with the specified handle from the data store.
		/// </summary>
		/// <param name="handle">Handle of the entity to delete.</param>
		public void Delete(IEntityHandle<T> handle)
		{
			this.CheckIfObjectIsDisposed();
			if (handle == null) 
			{
				throw new ArgumentNullException("handle");
			}

			EntityTransactionScope.PrepareRootScopeForSaving();

			// With a null entity the event args carry only the handle; listeners must not assume
			// Entity is set.
			OnDeleting(handle, null);

			Mapper.Delete(handle);

			OnDeleted(handle, null);
		}

		/// <summary>
		/// Counts the number of entities <c>T</c>  according to the specified <see cref="IEntityQuery"/>. 
		/// </summary>
		/// <param name="query">Query to load the entities.</param>
		/// <remarks>Only filter clauses are supported.</remarks>
		public int Count(IEntityQuery query)
		{
			// No disposed or null check here; both are left to the mapper.
			return Mapper.Count(query);
		}

		/// <summary>
		/// Registers a new key generator for the specific type 'T' in the current context
		/// </summary>
		/// <param name="keyGenerator"></param>
		public void RegisterKeyGenerator(IKeyGenerator<T> keyGenerator)
		{
            // The generator is registered for this manager's context, not globally.
            KeyGeneratorFactory.Instance.RegisterKeyGenerator(keyGenerator, Context);
        }


		public IRelatedEntityCollection<TRelated> GetRelatedEntityCollection<TRelated>(T parentEntity, IRelationInfo relation) where TRelated : class, IEntity
		{
			return Mapper.GetRelatedEntityCollection<TRelated>(parentEntity, relation);
		}

		public TRelated GetRelatedEntity<TRelated>(T parentEntity, IRelationInfo relation) where TRelated : class, IEntity
		{
			return Mapper.GetRelatedEntity<TRelated>(parentEntity, relation);
		}

		public void SetRelatedEntity<TRelated>(T parentEntity, IRelationInfo relationInfo, TRelated value) where TRelated : class, IEntity
		{
			Mapper.SetRelatedEntity<TRelated>(parentEntity, relationInfo, value);
		}

		/// @cond INTERNAL
		
		public void Save(IEntity entity)
		{
			// The cast throws InvalidCastException when the entity is not a T.
			this.Save((T) entity);
		}

		public void Delete(IEntity entity)
		{
			this.Delete((T) entity);
		}

		public void Delete(IEntityHandle handle)
		{
			this.Delete((IEntityHandle<T>) handle);
		}
		/// @endcond

		#endregion

		#region event handling
		/// <summary>
		/// Raises the <see cref="Valvavel.Core.Persistence.Runtime.IEntityManager{T}.NewedEvent"/> event.
		/// </summary>
		/// <param name="entity">The entity.</param>
		protected void OnNewed(T entity)
		{
			// The delegate is copied first so an unsubscribe on another thread between the null
			// test and the call cannot cause a NullReferenceException.
			EventHandler<EntityNewEventArgs<T>> handler = _newedEventHandler;
			if (handler != null)
			{
				handler(this, new EntityNewEventArgs<T>(entity, this));
			}
		}


		/// <summary>
		/// Raises the <see cref="Valvavel.Core.Persistence.Runtime.IEntityManager{T}.LoadedEvent"/> event.
		/// </summary>
		/// <param name="entity">The entity.</param>
		protected void OnLoaded(T entity)
		{
			EventHandler<EntityLoadEventArgs<T>> handler = _loadedEventHandler;
			if (handler != null)
			{
				handler(this, new EntityLoadEventArgs<T>(entity, this));
			}
		}

		/// <summary>
		/// Raises a <see cref="Valvavel.Core.Persistence.Runtime.IEntityManager{T}.LoadedEvent"/> for each element in the <paramref name="entityList"/>.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "entityList", Justification = "Reviewed")]
		protected void OnLoaded(ICollection<T> entityList)
		{
			// Skips enumerating the collection when nobody listens; each entity still re-reads the
			// handler field.
			if (_loadedEventHandler != null)
			{
				foreach (T entity in entityList) 
				{
					this.OnLoaded(entity);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="Valvavel.Core.Persistence.Runtime.IEntityManager{T}.SavingEvent"/> event.
		/// </summary>
		/// <param name="entity">The entity.</param>
		protected void OnSaving(T entity)
		{
			this.OnSaveEvent(entity, _savingEventHandler);
		}

		/// <summary>
		/// Raises the <see cref="Valvavel.Core.Persistence.Runtime.IEntityManager{T}.SavedEvent"/> event.
		/// </summary>
		/// <param name="entity">The entity.</param>
		protected void OnSaved(T entity)
		{
			this.OnSaveEvent(entity, _savedEventHandler);
		}

		/// <summary>
		/// Raises the <see cref="Valvavel.Core.Persistence.Runtime.IEntityManager{T}.DeletingEvent"/> event.
		/// </summary>
		/// <param name="handle">The handle.</param>
		/// <param name="entity">The entity.</param>
		protected void OnDeleting(IEntityHandle<T> handle, T entity)
		{
			this.OnDeleteEvent(handle, entity, _deletingEventHandler);
		}

		/// <summary>
		/// Raises the <see cref="Valvavel.Core.Persistence.Runtime.IEntityManager{T}.DeletedEvent"/> event.
		/// </summary>
		/// <param name="handle">The handle.</param>
		/// <param name="entity">The entity.</param>
		protected void OnDeleted(IEntityHandle<T> handle, T entity)
		{
			this.OnDeleteEvent(handle, entity, _deletedEventHandler);
		}

		private void OnSaveEvent(T entity, EventHandler<EntitySaveEventArgs<T>> saveEventHandler)
		{
			if (saveEventHandler != null)
			{
				// One args instance is shared by all subscribers, so later handlers see Cancel and
				// reasons set by earlier ones, and any one of them can veto.
				EntitySaveEventArgs<T> e = new EntitySaveEventArgs<T>(entity, this);
				saveEventHandler(this, e);
				if (e.Cancel)
				{
					// Every handler runs before Cancel is checked; the exception carries all
					// collected reasons joined.
					throw new EntitySaveException(e.ErrorMessage);
				}
			}
		}


		private void OnDeleteEvent(IEntityHandle<T> handle, T entity, EventHandler<EntityDeleteEventArgs<T>> deleteEventHandler)
		{
			if (deleteEventHandler != null)
			{
				EntityDeleteEventArgs<T> e = new EntityDeleteEventArgs<T>(handle, entity, this);
				deleteEventHandler(this, e);
				if (e.Cancel)
				{
					throw new EntityDeleteException(e.ErrorMessage);
				}
			}
		}


		#endregion event handling
	}
}
