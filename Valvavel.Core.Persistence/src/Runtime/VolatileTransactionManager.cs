/*
 * Buffers entity property changes and deletions for each thread inside nested entity transactions,
 * and applies them when the outermost level commits. Each manager makes itself the thread's
 * current one when constructed, and entities call the static getter methods to obtain delegates
 * that route their reads and writes through it. Values live in a per-entity, per-property stack
 * that the whole nesting chain shares, with one item for each nesting level that changed the
 * property; each manager also keeps its own changed names and pending deletes. On commit, a nested
 * manager folds its entries into its parent, while one without a parent writes the top values back
 * into the entities and clears the stacks. Prepare first saves and deletes in the database when
 * the transaction's CompleteMode is SaveOnDispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Transactions;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Implements IEnlistmentNotification, so the enclosing transaction drives Prepare, Commit,
	/// Rollback and InDoubt. The debugger display shows the runtime id, the root flag, whether
	/// there is a parent and the completed state.
	/// </summary>
	[System.Diagnostics.DebuggerDisplayAttribute("Id = {RuntimeId}; IsRoot = {_isRoot}; HasParent = {(_parentVolatileTransactionManager != null)}; Completed = {_completed};")]
	public class VolatileTransactionManager : IEnlistmentNotification, ICompletable
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// ThreadStatic gives each thread its own helper. A field initializer would run only for
		/// the first thread, so the CurrentHelper getter creates the helper lazily instead.
		/// </summary>
		[ThreadStatic]
		private static CurrentHelper<VolatileTransactionManager> _current;

		/// <summary>
		/// Names of the properties changed at this nesting level only, per entity. They decide
		/// whether a write replaces this level's stack item or pushes a new one.
		/// </summary>
		private readonly Dictionary<IEntity, ModifiedPropertyList> _modifiedPropertyNames = new Dictionary<IEntity, ModifiedPropertyList>();
		/// <summary>
		/// Shared by reference with the parent, so the whole nesting chain uses one dictionary.
		/// Each property stack holds one item per nesting level that changed it, with the innermost
		/// on top; for example, an outer write of A followed by an inner write of B gives [A, B].
		/// </summary>
		private readonly Dictionary<IEntity, Dictionary<string, PropertyValueStack>> _modifiedPropertiesStack;
		/// <summary>
		/// Deletes queued at this level and keyed by handle: entities that already had a handle
		/// when they were marked, and bare handles from the handle overload.
		/// </summary>
		private readonly Dictionary<IEntityHandle, EntityDeleteInformation> _entitiesToDeleteByHandle = new Dictionary<IEntityHandle, EntityDeleteInformation>();
		/// <summary>
		/// Deletes queued at this level for entities that had no handle when they were marked,
		/// including unsaved related entities added by DeleteUnsavedRelatedEntities.
		/// </summary>
		private readonly Dictionary<IEntity, EntityDeleteInformation> _entitiesToDelete = new Dictionary<IEntity, EntityDeleteInformation>();
		private bool _completed;
		/// <summary>
		/// True only while a Commit without a parent writes values back;
		/// GetCollectionPropertyGetter returns null during that time.
		/// </summary>
		private bool _committing;
		/// <summary>
		/// Set by GetOriginalPropertyValue, so GetPropertyGetter returns null while the entity data
		/// is being read directly.
		/// </summary>
		private bool _gettingOriginalValue;
		private readonly EntityTransaction _entityTransaction;
		private readonly VolatileTransactionManager _parentVolatileTransactionManager;
		/// <summary>
		/// Created by a root manager and handed down to nested ones, so every level adds to the
		/// same list.
		/// </summary>
		private readonly IList<IEntity> _alreadySavedEntities;
		private readonly bool _isRoot;

		#region Constructor

		/// <summary>
		/// A root creates a new saved-entity list, while any other manager takes its parent's list,
		/// so a non-root manager needs a parent. The property stacks follow the parent rather than
		/// the flag: a manager without a parent starts a fresh dictionary.
		/// </summary>
		internal VolatileTransactionManager(EntityTransaction entityTransaction, VolatileTransactionManager parentVolatileTransactionManager, bool isRoot = false)
		{
			_log.Debug("Creating new VolatileTransactionManager Id = '{0}'; IsRoot: '{1}';", RuntimeId, isRoot);

			_entityTransaction = entityTransaction;
			_parentVolatileTransactionManager = parentVolatileTransactionManager;
			_isRoot = isRoot;

			if (_isRoot)
			{
				_alreadySavedEntities = new List<IEntity>();
			}
			else
			{
				_alreadySavedEntities = _parentVolatileTransactionManager.AlreadySavedEntities;
			}

			_modifiedPropertiesStack = _parentVolatileTransactionManager == null ? new Dictionary<IEntity, Dictionary<string, PropertyValueStack>>() : _parentVolatileTransactionManager._modifiedPropertiesStack;
			// Makes this manager the thread's current one; every static member below reaches it
			// through Current.
			CurrentHelper.Current = this;
		}
		#endregion

		#region Properties

		public bool IsRoot
		{
			get { return _isRoot; }
		}

		private Dictionary<IEntity, ModifiedPropertyList> ModifiedPropertyNames
		{
			get { return _modifiedPropertyNames; }
		}
		/// <summary>
		/// Counts the entities that have pending stack entries across the whole nesting chain,
		/// because the dictionary is shared.
		/// </summary>
		internal int NumberOfModifiedEntityPropertyStates
		{
			get
			{
				return _modifiedPropertiesStack.Count;
			}
		}

		internal IList<IEntity> AlreadySavedEntities
		{
			get { return _alreadySavedEntities; }
		}
		private Dictionary<IEntityHandle, EntityDeleteInformation> EntitiesToDeleteByHandle
		{
			get { return _entitiesToDeleteByHandle; }
		}

		private Dictionary<IEntity, EntityDeleteInformation> EntitiesToDelete
		{
			get { return _entitiesToDelete; }
		}
		internal static VolatileTransactionManager Current
		{
			get { return CurrentHelper.Current; }
		}

		private static CurrentHelper<VolatileTransactionManager> CurrentHelper
		{
			get
			{
				if (_current == null)
				{
					_current = new CurrentHelper<VolatileTransactionManager>();
				}

				// The debug message reports -1 when the thread has no current manager.
				if (_log.IsDebugEnabled)
				{
					VolatileTransactionManager volatileTransactionManager = _current.Current;
					_log.Debug("Current VolatileTransactionManager is InstanceId = '{0}';", (volatileTransactionManager != null) ? volatileTransactionManager.RuntimeId : -1);
				}

				return _current;
			}
		}

		/// <summary>
		/// Returns -1 when there is no entity transaction; otherwise returns the transaction's
		/// runtime id, which must then have a value.
		/// </summary>
		internal long RuntimeId
		{
			get
			{
				if (_entityTransaction == null)
				{
					return -1;
				}
				else
				{
					return _entityTransaction.RuntimeId.Value;
				}
			}
		}

		public bool Completed
		{
			get { return _completed; }
		}

		#endregion

		// This delegate gets returned to the entity which is changing, so it can call back to the volatiletransactionmanager to store it's value.
		public delegate void PropertySetter(IEntity entity, string propertyName, object value);

		/// <summary>
		/// Hands entities a setter bound to the current manager. Inside an
		/// EntityCreationProcessScope it returns null. It throws when there is no entity
		/// transaction or when the innermost journal entry is a sideline scope.
		/// </summary>
		public static PropertySetter GetPropertySetter()
		{
			if (EntityCreationProcessScope.Current != null)
				return null;

			if (EntityTransaction.Current != null
				&& !EntityTransactionScopeJournal.TopElementIsEntityTransactionScopeSideline())
				return new PropertySetter(Current.SetPropertyValue);
			else
				throw new InvalidOperationException(ExceptionResources.EntityStateChangeOutsideTransaction);
		}

		public delegate object PropertyGetter(IEntity entity, string propertyName);
		public delegate TransactionStateHolder CollectionPropertyGetter(IEntity entity, string propertyName, IStateSaveable value);

		/// <summary>
		/// Returns a getter only when the current manager holds a stacked value for exactly this
		/// entity and property and is not reading original values; null means there is no
		/// transactional value. The key checks here let GetPropertyValue peek without failing.
		/// </summary>
		public static PropertyGetter GetPropertyGetter(IEntity entity, string propertyName)
		{
			VolatileTransactionManager volatileTransactionManager = Current;
			if (EntityTransaction.Current != null
			    && volatileTransactionManager != null
			    && !volatileTransactionManager._gettingOriginalValue
			    && volatileTransactionManager._modifiedPropertiesStack.ContainsKey(entity)
			    && volatileTransactionManager._modifiedPropertiesStack[entity].ContainsKey(propertyName))
			{
				return new PropertyGetter(GetPropertyValue);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns null while a commit writes values back, so collection reads during the
		/// write-back get no getter and add no stack entries.
		/// </summary>
		public static CollectionPropertyGetter GetCollectionPropertyGetter()
		{
			VolatileTransactionManager volatileTransactionManager = Current;
			if (EntityTransaction.Current != null
			    && volatileTransactionManager != null
			    && !volatileTransactionManager._committing)
			{
				return new CollectionPropertyGetter(volatileTransactionManager.GetCollectionPropertyValue);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Checks only this manager's handle-keyed deletes, not those of its parents.
		/// </summary>
		internal bool IsMarkedToDelete(IEntityHandle entityHandle)
		{
			if (entityHandle == null)
			{
				throw new ArgumentNullException("entityHandle");
			}

			return EntitiesToDeleteByHandle.ContainsKey(entityHandle);
		}

		/// <summary>
		/// Looks only at the current manager. An entity with a handle is checked under both keys,
		/// because it may have been queued as an object while it had no handle, or queued by its
		/// handle.
		/// </summary>
		internal static bool IsMarkedToDelete(IEntity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			VolatileTransactionManager volatileTransactionManager = Current;
			if (volatileTransactionManager != null)
			{
				if (entity.Handle != null)
				{
					return volatileTransactionManager.EntitiesToDelete.ContainsKey(entity) || volatileTransactionManager.EntitiesToDeleteByHandle.ContainsKey(entity.Handle);
				}
				else
				{
					return volatileTransactionManager.EntitiesToDelete.ContainsKey(entity);
				}
			}

			return false;
		}

		/// <summary>
		/// Requires an entity transaction and a current manager; the queuing itself happens in the
		/// instance method.
		/// </summary>
		internal static void LazyDeleteEntity(IEntityManager entityManager, IEntity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			if (entityManager == null)
			{
				throw new ArgumentNullException("entityManager");
			}
			
			if (EntityTransaction.Current == null)
			{
				throw new InvalidOperationException(ExceptionResources.EntityDeleteOutsideTransaction);
			}

			VolatileTransactionManager volatileTransactionManager = Current;
			if (volatileTransactionManager == null)
			{
				throw new InvalidOperationException(ExceptionResources.NoCurrentVolatileTransactionManagerFound);
			}

			volatileTransactionManager.InternalLazyDeleteEntity(entityManager, entity);
		}

		/// <summary>
		/// Queues the entity by handle when it has one and by the object otherwise; a second call
		/// for the same key is ignored. Unsaved related entities are queued in both cases.
		/// </summary>
		private void InternalLazyDeleteEntity(IEntityManager entityManager, IEntity entity)
		{
			if (entity.Handle == null)
			{
				if (! EntitiesToDelete.ContainsKey(entity))
				{
					EntitiesToDelete.Add(entity, new EntityDeleteInformation(entityManager, entity));
				}
			}
			else if (! EntitiesToDeleteByHandle.ContainsKey(entity.Handle))
			{
				EntitiesToDeleteByHandle.Add(entity.Handle, new EntityDeleteInformation(entityManager, entity));
			}
			DeleteUnsavedRelatedEntities(entity, entityManager);
		}
		/// <summary>
		/// For each cached relation whose configured DeleteParentAction is Delete, queues the
		/// related entities that have no handle. Reading the collection through the collection
		/// getter uses the transactional view and also registers its state on this level's stacks.
		/// </summary>
		private void DeleteUnsavedRelatedEntities(IEntity entity, IEntityManager entityManager)
		{
			foreach (KeyValuePair<IRelationInfo, IRelatedEntityCollection> pair in entity.RelatedEntitiesCache)
			{
				IRelatedEntityCollection relatedEntityCollection = pair.Value;
				IRelatedEntityCollection value = (IRelatedEntityCollection)GetCollectionPropertyGetter().Invoke(
						entity, relatedEntityCollection.RelationInfo.Name,
						relatedEntityCollection).Value;
				if (((EntityContext)entity.Context).GetEntityConfiguration(entity.GetType()).RelationList[relatedEntityCollection.RelationInfo.Name].DeleteParentAction
					== RelationAction.Delete)
				{
					foreach (IEntity e in value)
					{
						// Only entities without a handle are queued here; related entities that
						// have a handle are left alone by this cascade.
						if (e.Handle == null
						    && !EntitiesToDelete.ContainsKey(e))
						{
							EntitiesToDelete.Add(e, new EntityDeleteInformation(entityManager, e));
						}

					}
				}
			}
		}

		/// <summary>
		/// Handle-only variant: the queued information carries no entity object, so
		/// DeleteEntitiesInDatabase deletes through the handle. A null handle raises
		/// EntityDeleteException rather than ArgumentNullException.
		/// </summary>
		internal static void LazyDeleteEntity(IEntityManager entityManager, IEntityHandle entityHandle)
		{
			if (entityManager == null)
			{
				throw new ArgumentNullException("entityManager");
			}
			if (entityHandle == null)
			{
				throw new EntityDeleteException(ExceptionResources.UnableToDeleteEntityBecauseHandleIsNull);
			}
			if (EntityTransaction.Current != null)
			{
				VolatileTransactionManager volatileTransactionManager = Current;
				if (!volatileTransactionManager.EntitiesToDeleteByHandle.ContainsKey(entityHandle))
				{
					volatileTransactionManager.EntitiesToDeleteByHandle.Add(entityHandle, new EntityDeleteInformation(entityManager, entityHandle));
				}
			}
			else
			{
				throw new InvalidOperationException(ExceptionResources.EntityStateChangeOutsideTransaction);
			}
		}
		#region IEnlistmentNotification Members

		/// <summary>
		/// Database work happens only for SaveOnDispose, and saves run before deletes. Any
		/// exception propagates before Prepared is called.
		/// </summary>
		public void Prepare(PreparingEnlistment preparingEnlistment)
		{
			if (preparingEnlistment == null)
			{
				throw new ArgumentNullException("preparingEnlistment");
			}

			if (_entityTransaction.CompleteMode == CompleteMode.SaveOnDispose)
			{
				SaveEntitiesToDatabase();
				DeleteEntitiesInDatabase();
			}

			preparingEnlistment.Prepared();
		}

		/// <summary>
		/// Without a parent, the top stack values become the entities' real values; with a parent,
		/// the changes are merged into the parent and stay pending.
		/// </summary>
		public void Commit(Enlistment enlistment)
		{
			if (enlistment == null)
			{
				throw new ArgumentNullException("enlistment");
			}

			try
			{
				if (_parentVolatileTransactionManager == null)
				{
					try
					{
						// Set before the write-back and cleared in the finally block together with
						// the stacks, so even a failed write-back discards all pending values.
						_committing = true;

						if (_log.IsDebugEnabled)
						{
							_log.Debug("No outer VolatileTransactionManager found. Accepting changes to entities; InstanceId = '{0}'; ManagedThreadId = '{1}';", RuntimeId, Thread.CurrentThread.ManagedThreadId);
						}

						UpdateEntityWithNewValues();
					}
					finally
					{
						// Clears the dictionary that is shared with every nested manager.
						ClearModifiedPropertiesStack();
						_committing = false;
					}
				}
				else
				{
					if (_log.IsDebugEnabled)
					{
						_log.Debug("Outer VolatileTransactionManager found. Sending changes up one level; InstanceId = '{0}'; ManagedThreadId = '{1}';", RuntimeId, Thread.CurrentThread.ManagedThreadId);
					}

					PushTopLevelValuesOneLevelDown();
				}
			}
			finally
			{
				// Must always set the objects to completed, even if there are commit errors. Otherwise the user can't abort this transaction.
				_completed = true;
			}

			// Done is reached only when no exception escaped, although _completed is already set
			// either way.
			enlistment.Done();
		}
		/// <summary>
		/// Without a parent, all pending values are dropped and the entity data stays untouched; a
		/// nested manager removes only its own level's items.
		/// </summary>
		public void Rollback(Enlistment enlistment)
		{
			if (enlistment == null)
			{
				throw new ArgumentNullException("enlistment");
			}

			try
			{
				if (_parentVolatileTransactionManager == null)
				{
					_log.Debug("No outer VolatileTransactionManager found. Dropping changes; InstanceId = '{0}'; ManagedThreadId = '{1}';", RuntimeId, Thread.CurrentThread.ManagedThreadId);

					ClearModifiedPropertiesStack();
				}
				else
				{
					if (_log.IsDebugEnabled)
					{
						_log.Debug("Outer VolatileTransactionManager found. Reject current changes; InstanceId = '{0}'; ManagedThreadId = '{1}';", RuntimeId, Thread.CurrentThread.ManagedThreadId);
					}

					RejectEntityChanges();
				}
			}
			finally
			{
				// Must always set the objects to completed, even if there are rollback errors. Otherwise the user can't abort this transaction.
				_completed = true;
			}

			enlistment.Done();
		}

		/// <summary>
		/// Acknowledges the enlistment and leaves every pending value as it is.
		/// </summary>
		public void InDoubt(Enlistment enlistment)
		{
			if (enlistment == null)
			{
				throw new ArgumentNullException("enlistment");
			}

			enlistment.Done();
		}
		#endregion
		/// <summary>
		/// Adds each entity once to the list shared by the whole chain, and throws when there is no
		/// current manager.
		/// </summary>
		internal static void MarkEntityAsAlreadySaved(IEntity entity)
		{
			VolatileTransactionManager volatileTransactionManager = Current;
			if (volatileTransactionManager != null)
			{
				if (!volatileTransactionManager.AlreadySavedEntities.Contains(entity))
				{
					volatileTransactionManager.AlreadySavedEntities.Add(entity);
				}
			}
			else
			{
				throw new InvalidOperationException(ExceptionResources.EntityStateChangeOutsideTransaction);
			}
		}
		/// <summary>
		/// Reads the value from the entity's data object by reflection, using the plain property
		/// name. While the flag is set, a data getter that asks for a transactional getter receives
		/// none, so the stored value is returned. The finally block resets the flag even when the
		/// property is missing.
		/// </summary>
		internal object GetOriginalPropertyValue(IEntity entity, string propertyName)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}
			if (propertyName == null)
			{
				throw new ArgumentNullException("propertyName");
			}

			object propertyValue;

			_gettingOriginalValue = true;
			try
			{
				IEntityData entityData = entity.Data;
				PropertyInfo propertyInfo = entityData.GetType().GetProperty(propertyName);
				if (propertyInfo != null)
				{
					propertyValue = propertyInfo.GetValue(entityData, null);
				}
				else
				{
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, ExceptionResources.UnableToFindPropertyInEntity, propertyName, entity.GetType()));
				}
			}
			finally
			{
				_gettingOriginalValue = false;
			}

			return propertyValue;
		}

		/// <summary>
		/// Collects the top stack items whose SavedToDatabase is false, keyed by property name; the
		/// top item may belong to an outer level. The items are the stack's own objects, so
		/// MarkModifiedPropertiesAsSavedToDatabase flags them in place. The result is empty when
		/// there is no current manager or no entry for the entity.
		/// </summary>
		internal static IDictionary<string, PropertyValueStackItem> GetUnsavedModifiedProperties(IEntity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			Dictionary<string, PropertyValueStackItem> result = new Dictionary<string, PropertyValueStackItem>();

			VolatileTransactionManager volatileTransactionManager = Current;
			if (volatileTransactionManager != null)
			{
				Dictionary<string, PropertyValueStack> valueStackDictionary;
				if (volatileTransactionManager._modifiedPropertiesStack.TryGetValue(entity, out valueStackDictionary))
				{
					foreach (string propertyName in valueStackDictionary.Keys)
					{
						PropertyValueStackItem valueStackItem = valueStackDictionary[propertyName].Peek();
						if (valueStackItem.SavedToDatabase == false)
						{
							result.Add(propertyName, valueStackItem);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Null input is ignored.
		/// </summary>
		internal static void MarkModifiedPropertiesAsSavedToDatabase(IDictionary<string, PropertyValueStackItem> modifiedPropertyNames)
		{
			if (modifiedPropertyNames != null)
			{
				foreach (PropertyValueStackItem propertyValueStackItem in modifiedPropertyNames.Values)
				{
					propertyValueStackItem.SavedToDatabase = true;
				}
			}
		}

		/// <summary>
		/// Returns only the names changed at the current manager's level, as a copy, so callers
		/// cannot alter the stored list.
		/// </summary>
		public static IList<string> GetModifiedProperties(IEntity entity)
		{
			ModifiedPropertyList modifiedPropertyList = GetModifiedPropertyList(Current, entity);
			return modifiedPropertyList != null ? new List<string>(modifiedPropertyList) : new List<string>();
		}
		/// <summary>
		/// True once the current level has recorded any change for the entity, because names are
		/// never removed from the list.
		/// </summary>
		public static bool IsModified(IEntity entity)
		{
			return GetModifiedPropertyList(Current, entity) != null;
		}
		/// <summary>
		/// Pops the top item of each property this level changed, which leaves the outer level's
		/// value on top. For example, [A, C] becomes [A], while [C] becomes empty and is removed,
		/// along with an entity entry that has no properties left.
		/// </summary>
		private void RejectEntityChanges()
		{

			foreach (IEntity entity in _modifiedPropertyNames.Keys)
			{
				foreach (string propertyName in _modifiedPropertyNames[entity])
				{
					Dictionary<string, PropertyValueStack> valueStackDictionary = _modifiedPropertiesStack[entity];
					if (valueStackDictionary.ContainsKey(propertyName))
					{
						PropertyValueStack stack = valueStackDictionary[propertyName];
						stack.Pop();
						if (stack.Count == 0)
						{
							valueStackDictionary.Remove(propertyName);
						}
						if (valueStackDictionary.Count == 0)
						{
							_modifiedPropertiesStack.Remove(entity);
						}
					}
				}
			}

			// Resets SavedToDatabase on each of the parent's top items so that
			// GetUnsavedModifiedProperties reports them again; flags set during this level are not
			// otherwise undone.
			if (_parentVolatileTransactionManager != null)
			{
				foreach (IEntity entity in _parentVolatileTransactionManager._modifiedPropertyNames.Keys)
				{
					foreach (string propertyName in _parentVolatileTransactionManager._modifiedPropertyNames[entity])
					{
						Dictionary<string, PropertyValueStack> valueStackDictionary = _parentVolatileTransactionManager._modifiedPropertiesStack[entity];
						if (valueStackDictionary.ContainsKey(propertyName))
						{
							valueStackDictionary[propertyName].Peek().SavedToDatabase = false;
						}
					}
				}
			}
		}

		private static ModifiedPropertyList GetModifiedPropertyList(VolatileTransactionManager currentVolatileTransactionManager, IEntity entity)
		{
			ModifiedPropertyList result = null;

			if (currentVolatileTransactionManager != null)
			{
				currentVolatileTransactionManager.ModifiedPropertyNames.TryGetValue(entity, out result);
			}

			return result;
		}

		/// <summary>
		/// Merges this level into the parent. Queued deletes are added where the parent has none
		/// under the same key, property names join the parent's lists, and saved entities are
		/// copied.
		/// </summary>
		private void PushTopLevelValuesOneLevelDown()
		{
			if (_parentVolatileTransactionManager != null)
			{
				foreach (IEntity entity in _entitiesToDelete.Keys)
				{
					if (! _parentVolatileTransactionManager.EntitiesToDelete.ContainsKey(entity))
					{
						_parentVolatileTransactionManager.EntitiesToDelete.Add(entity, _entitiesToDelete[entity]);
					}
				}

				foreach (IEntityHandle entityHandle in _entitiesToDeleteByHandle.Keys)
				{
					if (! _parentVolatileTransactionManager.EntitiesToDeleteByHandle.ContainsKey(entityHandle))
					{
						_parentVolatileTransactionManager.EntitiesToDeleteByHandle.Add(entityHandle, _entitiesToDeleteByHandle[entityHandle]);
					}
				}

				foreach (IEntity entity in ModifiedPropertyNames.Keys)
				{
					foreach (string propertyName in ModifiedPropertyNames[entity])
					{
						// The parent never touched this entity, so the child's stack item simply
						// becomes the parent level's item.
						if (! _parentVolatileTransactionManager.ModifiedPropertyNames.ContainsKey(entity))
						{
							// This is the way to add a new element.
							_parentVolatileTransactionManager.ModifiedPropertyNames.Add(entity, new ModifiedPropertyList());
							_parentVolatileTransactionManager.ModifiedPropertyNames[entity].Add(propertyName);
						}
						else if (_parentVolatileTransactionManager.ModifiedPropertyNames[entity].Contains(propertyName))
						{
							// This is the way to modify an existing element.
							PropertyValueStack stack = _modifiedPropertiesStack[entity][propertyName];
							// Both levels changed the property, so the child's item sits on top of
							// the parent's. Removing the parent's item keeps one item per level;
							// for example, [A, C] becomes [C].
							if (stack.Count > 1)
							{
								PropertyValueStackItem topItem = stack.Pop();
								stack.Pop();
								stack.Push(topItem);
							}
						}
						else
						{
							// The parent has the entity but not this property, so the child's item
							// becomes the parent's.
							_parentVolatileTransactionManager.ModifiedPropertyNames[entity].Add(propertyName);
						}
					}
				}

				// Adds anything only when this manager has its own list; a non-root manager shares
				// its parent's list, so each Contains check succeeds.
				foreach (IEntity entity in _alreadySavedEntities)
				{
					if (! _parentVolatileTransactionManager.AlreadySavedEntities.Contains(entity))
					{
						_parentVolatileTransactionManager.AlreadySavedEntities.Add(entity);
					}
				}

			
			}
		}

		// This method is only called from Commit when the transaction is accepted. Thus at this point every
		// entity which has been changed will have only one element on its stack.
		private void UpdateEntityWithNewValues()
		{
			// Pops the top item of each property. The direct property name is looked up on the
			// data object first, and a read-only match throws NotImplementedException.
			foreach (IEntity entity in _modifiedPropertiesStack.Keys)
			{
				foreach (string propertyName in _modifiedPropertiesStack[entity].Keys)
				{
					// Get the new property value.
					PropertyValueStackItem stackItem = _modifiedPropertiesStack[entity][propertyName].Pop();

					IEntityData entityData = entity.Data;
					PropertyInfo propertyInfo =
						entityData.GetType().GetProperty(PropertyHelper.FormatDirectPropertyName(propertyName));
					if (propertyInfo != null)
					{
						if (propertyInfo.CanWrite)
						{
							propertyInfo.SetValue(entityData, stackItem.Value, null);
						}
						else
						{
							throw new NotImplementedException(
								string.Format(CultureInfo.InvariantCulture,
								              "Property '{0}' of entity '{1}' has no setter. Unable to set the new value.",
								              propertyName, entity.GetType()));
						}
					}
					else
					{
						// Is this a IRelatedEntityCollection?
						TransactionStateHolder stateHolder = stackItem.Value as TransactionStateHolder;
						// No data property matched. A TransactionStateHolder that wraps a related
						// collection is applied to the entity's cached collection for the same
						// relation and then accepted; a holder with any other content is ignored.
						if (stateHolder != null)
						{
							IRelatedEntityCollection relatedEntityCollection = stateHolder.Value as IRelatedEntityCollection;
							if (relatedEntityCollection != null)
							{
								IRelatedEntityCollection relatedEntityCollectionInCache = entity.RelatedEntitiesCache[relatedEntityCollection.RelationInfo];                            
								relatedEntityCollectionInCache.SetState(stateHolder);
								relatedEntityCollectionInCache.AcceptChanges();
							}
						}
						else
						{
							// Any other value goes to a writable public property or public field
							// of the entity itself under the plain name; if neither exists, the
							// value is dropped.
							SetProperty(entity, stackItem.Value, propertyName);
						}
					}
				}
			}
		}

		/// <summary>
		/// A repeated write at the same level replaces that level's item, while the first write at
		/// a level pushes on top of any outer level's item. For example, an outer write of A gives
		/// [A], an inner write of B gives [A, B], and a second inner write of C gives [A, C].
		/// </summary>
		private void SetPropertyValue(IEntity entity, string propertyName, object propertyValue)
		{
			Dictionary<string, PropertyValueStack> valueStackDictionary;
			if (_modifiedPropertiesStack.ContainsKey(entity))
			{
				valueStackDictionary = _modifiedPropertiesStack[entity];
			}
			else
			{
				valueStackDictionary = new Dictionary<string, PropertyValueStack>();
				_modifiedPropertiesStack.Add(entity, valueStackDictionary);
			}

			ModifiedPropertyList propertyNames = GetPropertyNames(entity);

			PropertyValueStack stack;
			if (propertyNames.Contains(propertyName))
			{
				stack = valueStackDictionary[propertyName];
				stack.Pop();
			}
			else
			{
				propertyNames.Add(propertyName);
				if (valueStackDictionary.ContainsKey(propertyName))
				{
					stack = valueStackDictionary[propertyName];
				}
				else
				{
					stack = new PropertyValueStack();
					valueStackDictionary.Add(propertyName, stack);
				}
			}
			stack.Push(
				new PropertyValueStackItem(propertyValue));
		}

		/// <summary>
		/// Peeks the current manager's top value, whichever level pushed it, and throws if the
		/// checks made in GetPropertyGetter no longer hold.
		/// </summary>
		private static object GetPropertyValue(IEntity entity, string propertyName)
		{
			VolatileTransactionManager volatileTransactionManager = Current;
			if (volatileTransactionManager != null && volatileTransactionManager._modifiedPropertiesStack.ContainsKey(entity))
			{
				Dictionary<string, PropertyValueStack> valueStackDictionary = volatileTransactionManager._modifiedPropertiesStack[entity];
				if (valueStackDictionary.ContainsKey(propertyName))
				{
					return valueStackDictionary[propertyName].Peek().Value;
				}
			}
			throw new InvalidOperationException(
				string.Format(CultureInfo.InvariantCulture, "No value for property {0}.{1} found in VolatileTransactionManager.", entity.GetType().FullName, propertyName));
		}

		/// <summary>
		/// Copy-on-write per level. The first access at a level pushes a clone of the outer level's
		/// state, or the collection's own state when there is no stack yet. Later accesses at the
		/// same level return the same holder, so changes accumulate in it.
		/// </summary>
		private TransactionStateHolder GetCollectionPropertyValue(IEntity entity, string propertyName, IStateSaveable value)
		{
			Dictionary<string, PropertyValueStack> valueStackDictionary;
			if (_modifiedPropertiesStack.ContainsKey(entity))
			{
				valueStackDictionary = _modifiedPropertiesStack[entity];
			}
			else
			{
				valueStackDictionary = new Dictionary<string, PropertyValueStack>();
				_modifiedPropertiesStack.Add(entity, valueStackDictionary);
			}

			ModifiedPropertyList propertyNames = GetPropertyNames(entity);
            
			PropertyValueStack stack;
			if (propertyNames.Contains(propertyName))
			{
				stack = valueStackDictionary[propertyName];
			}
			else
			{
				propertyNames.Add(propertyName);
				TransactionStateHolder collection;
				if (valueStackDictionary.ContainsKey(propertyName))
				{
					stack = valueStackDictionary[propertyName];
					collection = (TransactionStateHolder)((TransactionStateHolder)stack.Peek().Value).Clone();
				}
				else
				{
					stack = new PropertyValueStack();
					valueStackDictionary.Add(propertyName, stack);
					collection = value.GetState();
				}

				stack.Push(new PropertyValueStackItem(collection));
			}
			return stack.Peek().Value as TransactionStateHolder;
		}

		/// <summary>
		/// Gets this level's name list for the entity, creating and registering it on first use.
		/// </summary>
		private ModifiedPropertyList GetPropertyNames(IEntity entity)
		{
			ModifiedPropertyList result;
			if (_modifiedPropertyNames.ContainsKey(entity))
			{
				result = _modifiedPropertyNames[entity];
			}
			else
			{
				result = new ModifiedPropertyList();
				_modifiedPropertyNames.Add(entity, result);
			}
			return result;
		}
		private static void SetProperty(IEntity entity, object topElementOnStack, string propertyName)
		{
			Type type = entity.GetType();
			PropertyInfo propertyInfo = type.GetProperty(propertyName);
			if (propertyInfo != null && propertyInfo.CanWrite)
			{
				propertyInfo.SetValue(entity, topElementOnStack, null);
			}
			else
			{
				System.Reflection.FieldInfo fieldInfo = type.GetField(propertyName);
				if (fieldInfo != null)
					fieldInfo.SetValue(entity, topElementOnStack);
			}
		}

		private void ClearModifiedPropertiesStack()
		{
			_modifiedPropertiesStack.Clear();
		}

		/// <summary>
		/// Handle-keyed entries are deleted before entity-keyed ones. Entity entries whose entity
		/// still has no handle are skipped, and entries from the handle overload delete by handle.
		/// </summary>
		private void DeleteEntitiesInDatabase()
		{
			if (_log.IsDebugEnabled)
			{
				_log.Debug("No outer VolatileTransactionManager found. Deleting entities in the database; InstanceId = '{0}'; ManagedThreadId = '{1}';", RuntimeId, Thread.CurrentThread.ManagedThreadId);
			}
			EntityTransactionScope.PrepareRootScopeForSaving();

			List<EntityDeleteInformation> entitiesToDelete = new List<EntityDeleteInformation>(_entitiesToDeleteByHandle.Values);
			entitiesToDelete.AddRange(_entitiesToDelete.Values);
			foreach (EntityDeleteInformation entityDeleteInformation in entitiesToDelete)
			{
				// Every entry needs its manager; otherwise the loop stops with an exception and
				// later entries stay undeleted.
				if (entityDeleteInformation.EntityManager == null)
				{
					throw new InvalidOperationException("EntityManager is null");
				}
                
				if (entityDeleteInformation.Entity != null)
				{
					if (entityDeleteInformation.Entity.Handle != null)
					{
						IEntity entity = entityDeleteInformation.Entity;
						if (_log.IsDebugEnabled)
						{
							_log.Debug("Deleting entity '{0}' with handle '{1}'; ManagedThreadId = '{2}'; InstanceId = {3}",
							           entity.GetType(),
							           entity.Handle != null ? entity.Handle.ToString() : "no handle", Thread.CurrentThread.ManagedThreadId, RuntimeId);
						}
						entityDeleteInformation.EntityManager.Delete(entityDeleteInformation.Entity);
					}
				}
				else if (entityDeleteInformation.Handle != null)
				{
					if (_log.IsDebugEnabled)
					{
						_log.Debug("Deleting entity with handle '{0}'; ManagedThreadId = '{1}'; InstanceId = {2}",
						           entityDeleteInformation.Handle.ToString(), Thread.CurrentThread.ManagedThreadId, RuntimeId);
					}
					entityDeleteInformation.EntityManager.Delete(entityDeleteInformation.Handle);
				}
				else
				{
					throw new NotImplementedException("entityDeleteInformation.Entity and entityDeleteInformation.Handle are null");
				}
			}
			

		}

		/// <summary>
		/// Saves each entity this level changed unless the current manager has it queued for
		/// deletion. It uses the entity's non-public Manager property, read by reflection. The keys
		/// are copied first, so changes to the dictionary during saving do not disturb the loop.
		/// </summary>
		private void SaveEntitiesToDatabase()
		{
			if (_log.IsDebugEnabled)
			{
				_log.Debug("No outer VolatileTransactionManager found. Saving changes to database. InstanceId = '{0}'; ManagedThreadId = '{1}';", RuntimeId, Thread.CurrentThread.ManagedThreadId);
			}
			EntityTransactionScope.PrepareRootScopeForSaving();

			List<IEntity> entities = new List<IEntity>(_modifiedPropertyNames.Keys);
			foreach (IEntity entity in entities)
			{
				_log.Debug("Saving entity '{0}' with handle '{1}'; ManagedThreadId = '{2}', InstanceId = '{3}'", entity.GetType(), entity.Handle != null ? entity.Handle.ToString() : "no handle", Thread.CurrentThread.ManagedThreadId, RuntimeId);
				if (! IsMarkedToDelete(entity))
				{
					IEntityManager manager = (IEntityManager)entity.GetType().GetProperty("Manager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(entity, null);
					manager.Save(entity);
				}
				       
			}
		}

		#region Nested type: ModifiedPropertyList

		/// <summary>
		/// A plain list of names; callers keep it free of duplicates by checking Contains before
		/// Add.
		/// </summary>
		private class ModifiedPropertyList : List<string>
		{
		}

		#endregion

		#region Nested type: PropertyValueStack

		/// <summary>
		/// Holds one item per nesting level that changed the property, with the innermost level on
		/// top.
		/// </summary>
		private class PropertyValueStack : Stack<PropertyValueStackItem>
		{
		}

		#endregion

        #region Nested type: EntityDeleteInformation
        /// <summary>
        /// Carries either an entity or a handle, set by the matching constructor and never both.
        /// DeleteEntitiesInDatabase chooses the delete call by which one is set.
        /// </summary>
        private class EntityDeleteInformation
        {
            private readonly IEntityManager _entityManager;
            private readonly IEntityHandle _entityHandle;
            private readonly IEntity _entity;

            public EntityDeleteInformation(IEntityManager entityManager, IEntityHandle entityHandle)
            {
                _entityManager = entityManager;
                _entityHandle = entityHandle;            
            }
            public EntityDeleteInformation(IEntityManager entityManager, IEntity entity)
            {
                _entityManager = entityManager;                
                _entity = entity;
            }

            public IEntity Entity
            {
                get { return _entity; }
            }

            public IEntityHandle Handle
            {
                get { return _entityHandle; }
            }

            public IEntityManager EntityManager
            {
                get { return _entityManager; }
            }
        }
        #endregion
    }
}
