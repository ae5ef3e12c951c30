using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Diagnostics;
using System.Threading;
using Valvavel.Core.Common;
using Valvavel.Core.Common.Diagnostics;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.Configuration;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// The LockingEntityTransactionScope is the locking equivalent of the <see cref="EntityTransactionScope"/>. Same as the
	/// EntityTransactionScope this scope is wrapped around a TransactionScope class that is 
	/// part of the System.Transactions name space. Therefore care should be taken regarding 
	/// potentially conflicting transaction scopes. All scopes should inherit from the 
	/// TransactionalEntityScopeBase class. See the <see cref="EntityTransactionScope"/> implementation for more information.
	/// </summary>
	[DebuggerDisplay("Id = {_instanceId.Value}; ")]
	public sealed class LockingEntityTransactionScope : IDisposable
	{
		/// <summary>
		/// Timeout used when none is given, 60 seconds.
		/// </summary>
		private const int _scopeTimeoutInSeconds = 60;
		private readonly TimeSpan _scopeTimeout;
		/// <summary>
		/// Retry count passed to every Lock and TryLock call on the lock manager.
		/// </summary>
		private const int _numberOfRetries = 20;
		private EntityTransactionScope _entityTransactionScope;
		private Scope<LockingEntityTransactionScope> _scope;
		/// <summary>
		/// Every lock-manager call is wrapped in a scope with this option, so lock state is kept
		/// outside the ambient transaction and outlives its rollback.
		/// </summary>
		private const TransactionScopeOption _transactionScopeOption = TransactionScopeOption.Suppress;
		private readonly Dictionary<string, ILockHandle> _lockedEntities = new Dictionary<string, ILockHandle>();
		private readonly ILockManager _lockManager = PersistenceKernel.Instance.GetService<ILockManager>();
		private readonly RuntimeId<LockingEntityTransactionScope> _instanceId = new RuntimeId<LockingEntityTransactionScope>();

		/// <summary>
		/// Initializes a new instance of the <see cref="LockingEntityTransactionScope"/> class.
		/// </summary>
		public LockingEntityTransactionScope()
			: this(TimeSpan.FromSeconds(_scopeTimeoutInSeconds))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockingEntityTransactionScope"/> class with the specified
		/// scope timeout in seconds.
		/// </summary>
		/// <param name="scopeTimeout">The scope timeout.</param>
		public LockingEntityTransactionScope(TimeSpan scopeTimeout)
			: this(scopeTimeout, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockingEntityTransactionScope"/> class with the specified
		/// entities.
		/// </summary>
		/// <param name="entities">The entities to add a lock for while creating the scope.</param>
		public LockingEntityTransactionScope(params IEntity[] entities)
			: this(TimeSpan.FromSeconds(_scopeTimeoutInSeconds), Array.ConvertAll(entities, input => CreateLockHandle(input, true)))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockingEntityTransactionScope"/> class with the specified
		/// lock handles.
		/// </summary>
		/// <param name="handles">The lock handles to add a lock for while creating the scope.</param>
		public LockingEntityTransactionScope(params ILockHandle[] handles)
			: this(TimeSpan.FromSeconds(_scopeTimeoutInSeconds), handles)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockingEntityTransactionScope"/> class with the specified
		/// scopetimeout and lock handles.
		/// </summary>
		/// <param name="scopeTimeout">The scope timeout.</param>
		/// <param name="handles">The lock handles to add a lock for while creating the scope.</param>
		public LockingEntityTransactionScope(TimeSpan scopeTimeout, params ILockHandle[] handles)
		{
			_entityTransactionScope = new EntityTransactionScope();

			// Registers this instance so that Current returns it while the scope is open.
			_scope = new Scope<LockingEntityTransactionScope>(this, false);

			_scopeTimeout = scopeTimeout;

			// The timeout-only constructor passes null. An empty params array locks nothing.
			if (handles != null)
			{
				try
				{
					Lock(handles);
				}
				catch
				{
					Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Dispose the LockingEntityTransactionScope.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposing flag is true from Dispose and false from the finalizer. Only the first
		/// call does any work.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// The entity transaction is disposed before any lock is released, so the locks
					// stay held until that transaction has ended.
					try
					{
						if (_entityTransactionScope != null)
						{
							_entityTransactionScope.Dispose();
						}
					}
					finally
					{
						_entityTransactionScope = null;

						try
						{
							// Locks are released in a suppressed scope, like every other
							// lock-manager call, so the unlock does not enlist in any surrounding
							// transaction and is not rolled back with it.
							using (new TransactionScope(_transactionScopeOption))
							{
								foreach (var handle in _lockedEntities.Values)
								{
									// The handle is not removed here because changing
									// _lockedEntities while enumerating its values would throw
									// InvalidOperationException.
									InternalUnlock(handle, false);
								}
							}
						}
						finally
						{
							if (_scope != null)
							{
								_scope.Dispose();
								_scope = null;
							}
						}
					}
				}
				else
				{
					// On the finalizer path no managed objects are touched, so the entity
					// transaction is not disposed and the held locks are not released here.
					DisposeDiagnostic.ReportForgottenDispose(this, _instanceId);
				}
				_disposed = true;
			}
		}

		void CheckIfObjectIsDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().ToString());
			}
		}

		~LockingEntityTransactionScope()
		{
			Dispose(false);
		}

		#region ENLISTMENT

		/// <summary>
		/// Gets the current LockingEntityTransactionScope in the call stack. If no 
		/// scope is present, null will be returned.
		/// </summary>
		public static LockingEntityTransactionScope Current
		{
			get { return Scope<LockingEntityTransactionScope>.Current; }
		}

		/// <summary>
		/// Gets the locking accessor.
		/// </summary>
		public IEntityAccessor<T> GetLockingAccessor<T>() where T : class, IEntity
		{
			CheckIfObjectIsDisposed();

			return new LockingEntityAccessor<T>(this);
		}

		/// <summary>
		/// Completes this instance.
		/// </summary>
		public void Complete()
		{
			CheckIfObjectIsDisposed();

			if (_entityTransactionScope != null)
			{
				_entityTransactionScope.Complete();
			}
		}
		#endregion

		#region IDisposable Members
		private bool _disposed;

		#endregion

		/// <summary>
		/// Locks multiple entities.
		/// </summary>
		/// <typeparam name="T">The type of the entities.</typeparam>
		/// <param name="entities">The entities.</param>
		public void Lock<T>(IEnumerable<T> entities) where T : class, IEntity
		{
			if (entities == null)
			{
				throw new ArgumentNullException("entities");
			}

			CheckIfObjectIsDisposed();

			using (new TransactionScope(_transactionScopeOption))
			{
				foreach (T entity in entities)
				{
					InternalLock(CreateLockHandle(entity, true));
				}
			}
		}

		/// <summary>
		/// Locks multiple entities.
		/// </summary>
		/// <param name="entities">The entities.</param>
		public void Lock(params IEntity[] entities)
		{
			if (entities == null)
			{
				throw new ArgumentNullException("entities");
			}

			CheckIfObjectIsDisposed();

			Lock(Array.ConvertAll(entities, input => CreateLockHandle(input, true)));
		}

		/// <summary>
		/// Locks mulitple locking handles.
		/// </summary>
		/// <param name="handles">The handles.</param>
		public void Lock(params ILockHandle[] handles)
		{
			if (handles == null)
			{
				throw new ArgumentNullException("handles");
			}

			CheckIfObjectIsDisposed();

			using (new TransactionScope(_transactionScopeOption))
			{
				foreach (ILockHandle handle in handles)
				{
					InternalLock(handle);
				}
			}
		}

		/// <summary>
		/// Tries the lock on multiple entities.
		/// </summary>
		/// <param name="entities">The entities.</param>
		/// <returns>True if the lock could be established.</returns>
		public bool TryLock(params IEntity[] entities)
		{
			if (entities == null)
			{
				throw new ArgumentNullException("entities");
			}

			CheckIfObjectIsDisposed();

			return TryLock(Array.ConvertAll(entities, input => CreateLockHandle(input, true)));
		}

		/// <summary>
		/// Tries to lock multiple locking handles.
		/// </summary>
		/// <param name="handles">The handles.</param>
		/// <returns>True if the lock could be established.</returns>
		public bool TryLock(params ILockHandle[] handles)
		{
			if (handles == null)
			{
				throw new ArgumentNullException("handles");
			}

			CheckIfObjectIsDisposed();

			using (new TransactionScope(_transactionScopeOption))
			{
				foreach (ILockHandle handle in handles)
				{
					if (!InternalTryLock(handle))
					{
						// Returns on the first failure. Handles already locked in this call stay
						// held and listed until the scope is disposed.
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Determines whether the specified entity is locked.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <returns>True if the entity is locked; otherwise false.</returns>
		public bool IsLocked(IEntity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			using (new TransactionScope(_transactionScopeOption))
			{
				// Dependents are not followed here, so only the entity's own handle is checked and
				// no relations are loaded.
				return (IsLocked(CreateLockHandle(entity, false)));
			}
		}

		/// <summary>
		/// Determines whether the specified lockhandle is locked.
		/// </summary>
		/// <param name="handle">The handle.</param>
		/// <returns>True if the entity is locked according to that lockhandle; otherwise false.</returns>
		public bool IsLocked(ILockHandle handle)
		{
			if (handle == null)
			{
				throw new ArgumentNullException("handle");
			}

			using (new TransactionScope(_transactionScopeOption))
			{
				return (_lockManager.IsLocked(handle));
			}
		}

		void InternalLock(ILockHandle handle)
		{
			// The retry count and the scope timeout go to the lock manager. The handle is recorded
			// only if this call returns.
			_lockManager.Lock(handle, _numberOfRetries, _scopeTimeout);

			AddToLockedList(handle);
		}

		bool InternalTryLock(ILockHandle handle)
		{
			if (handle == null)
			{
				throw new ArgumentNullException("handle");
			}

			if (_lockManager.TryLock(handle, _numberOfRetries, _scopeTimeout))
			{
				AddToLockedList(handle);
				return true;
			}

			return false;
		}

		void InternalUnlock(ILockHandle handle, bool removeFromList)
		{
			if (handle == null)
			{
				throw new ArgumentNullException("handle");
			}

			if (removeFromList)
			{
				RemoveFromLockedList(handle);
			}

			_lockManager.Unlock(handle);
		}

		#region Handle Dictionary Management

		void AddToLockedList(ILockHandle handle)
		{
			var handleStringification = CreateEntityDictionaryKey(handle);
			// Handles are keyed by their string form. A second handle with the same string is not
			// stored, so it is unlocked only once, at dispose.
			if (!_lockedEntities.ContainsKey(handleStringification))
			{
				_lockedEntities.Add(handleStringification, handle);
			}
		}

		void RemoveFromLockedList(ILockHandle handle)
		{
			_lockedEntities.Remove(CreateEntityDictionaryKey(handle));
		}

		static string CreateEntityDictionaryKey(ILockHandle handle)
		{
			return handle.ToString();
		}

		/// <summary>
		/// Creates a lockhandle for the specified entity.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="includeDependents">Determines whether or not related entities that are mapped by a relationmap that has the CascadeLocks = true flag set should also be locked, and recursively through that relation, until no new linked items are found.</param>
		static ILockHandle CreateLockHandle(IEntity entity, bool includeDependents)
		{
			var relatedEntities = new List<IEntity>();
			if (includeDependents)
			{
				GetRelatedEntities(entity, relatedEntities);
			}

			// Dependents are flattened into one level. Each dependent handle carries no dependents
			// of its own, whatever its depth in the relation graph.
			var dependentHandles = new List<ILockHandle>();
			foreach (var relatedEntity in relatedEntities)
			{
				dependentHandles.Add(new LockHandle(relatedEntity.Handle.ToString(), EntityLockType.EntityLock, null));
			}

			return new LockHandle(entity.Handle.ToString(), EntityLockType.EntityLock, dependentHandles);
		}

		static void GetRelatedEntities(IEntity entity, IList<IEntity> relatedEntities)
		{
			// The context must be an EntityContext, otherwise the cast throws
			// InvalidCastException.
			var entityConfiguration = ((EntityContext)entity.Context).GetEntityConfiguration(entity.GetType());

			// go over all mappings that reference another class and have the CascadeLocks = true flag set.

			foreach (IRelationConfiguration relationConfiguration in entityConfiguration.RelationList)
			{
				if (relationConfiguration.CascadeLocks)
				{
					// Loading the relation fills entity.RelatedEntitiesCache, which the loop below
					// reads.
					RelatedEntityLoader.LoadRelation(entity, relationConfiguration.Name);

					foreach (IRelatedEntityCollection relatedMappedEntries in entity.RelatedEntitiesCache.Values.Where(related => related.RelationInfo.Name == relationConfiguration.Name))
					{
						foreach (IEntity relatedMappedEntry in relatedMappedEntries)
						{
							// The visited list stops endless recursion on cyclic relations.
							// Contains is linear, so a graph of n related entities costs on the
							// order of n² comparisons.
							if (relatedMappedEntry != entity && !relatedEntities.Contains(relatedMappedEntry))
							{
								relatedEntities.Add(relatedMappedEntry);
								GetRelatedEntities(relatedMappedEntry, relatedEntities);
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
