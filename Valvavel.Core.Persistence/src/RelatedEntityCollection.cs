using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.Utilities;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Child collection of one parent relation that records which items were added or removed since
	/// the last save, so a save writes only link rows for changes while still saving every current
	/// child.
	/// </summary>
	internal class RelatedEntityCollection<T> : List<T>, IRelatedEntityCollection<T>, ICloneable where T : class, IEntity
	{
		#region Readonly and Static Fields

		/// <summary>
		/// Items added since the last AcceptChanges; an item removed and re-added before a save
		/// appears in neither this list nor the removed list.
		/// </summary>
		private readonly List<T> _addedEntities = new List<T>();

		private readonly List<T> _removedEntities = new List<T>();

		private readonly IEntityManager<T> _entityManager =
			PersistenceKernel.Instance.GetService<IEntityManagerFactory>().GetManager<T>();

		private readonly IEntityAccessor<T> _entityAccessor = new EntityAccessor<T>();

		#endregion

		#region Fields

		private IEntity _parentEntity;

		private readonly EntityConfiguration _parentEntityConfiguration;

		private IRelationConfiguration _relationConfiguration;

		private DatabaseProvider _databaseProvider;

		private readonly IRelationInfo _relationInfo;

		#endregion

		/// <summary>
		/// The supplied initial entity list will be regarded as having already been saved, that is, none of 
		/// the entities will be in the list of added or removed entities.
		/// </summary>
		public RelatedEntityCollection(IEnumerable<T> initialEntityList,
			IEntity parentEntity, IRelationInfo relationInfo, IRelationConfiguration relationConfiguration)
			: base(initialEntityList)
		{
			_parentEntity = parentEntity;
			_relationConfiguration = relationConfiguration;
			_relationInfo = relationInfo;

			// The cast assumes the parent's context is an EntityContext; any other context type
			// throws InvalidCastException here.
			_parentEntityConfiguration = ((EntityContext)_parentEntity.Context).GetEntityConfiguration(_parentEntity.GetType());
			// The "as" cast leaves this null when the provider is not a DatabaseProvider, and the
			// first SQL command built from it will then throw.
			_databaseProvider =
				_parentEntity.Context.GetProviderInstance(_parentEntityConfiguration.Provider) as DatabaseProvider;
		}

		public RelatedEntityCollection(IEntity parentEntity, IRelationInfo relationInfo, IRelationConfiguration relationConfiguration)
		{
			_parentEntity = parentEntity;
			_relationConfiguration = relationConfiguration;
			_relationInfo = relationInfo;

			_parentEntityConfiguration = ((EntityContext)_parentEntity.Context).GetEntityConfiguration(_parentEntity.GetType());
			_databaseProvider =
				_parentEntity.Context.GetProviderInstance(_parentEntityConfiguration.Provider) as DatabaseProvider;
		}

		/// <summary>
		/// Copy constructor used by Clone; the change lists are copied into new lists, but the
		/// entity references are shared.
		/// </summary>
		private RelatedEntityCollection(RelatedEntityCollection<T> relatedEntityCollection) :
			base(relatedEntityCollection)
		{
			_databaseProvider = relatedEntityCollection._databaseProvider;
			_relationConfiguration = relatedEntityCollection._relationConfiguration;
			_parentEntity = relatedEntityCollection._parentEntity;
			_relationInfo = relatedEntityCollection._relationInfo;
			_parentEntityConfiguration = relatedEntityCollection._parentEntityConfiguration;
			_addedEntities.AddRange(relatedEntityCollection._addedEntities);
			_removedEntities.AddRange(relatedEntityCollection._removedEntities);
		}

		public IRelationInfo RelationInfo
		{
			get { return _relationInfo; }
		}

		public IRelationConfiguration RelationConfiguration
		{
			get { return _relationConfiguration; }
		}

		#region Method overrides

		/// <summary>
		/// "new" hides List.Add, so calls through a List&lt;T&gt; or IList&lt;T&gt; reference skip
		/// the OneToOne check and the change tracking.
		/// </summary>
		public new void Add(T item)
		{
			// A one-to-one relation holds at most one child; adding a second throws instead of
			// replacing the first.
			if (_relationConfiguration.Cardinality == Cardinality.OneToOne && this.Count > 0)
			{
				throw new InvalidOperationException(ExceptionResources.OneToOneMeansToOne);
			}

			base.Add(item);
			// Re-adding an item removed since the last save cancels the removal rather than
			// recording a new addition.
			if (_removedEntities.Contains(item))
			{
				_removedEntities.Remove(item);
			}
			else
			{
				_addedEntities.Add(item);
			}
		}

		/// <summary>
		/// Like Add, this only tracks changes when called through this type; base List methods
		/// bypass it.
		/// </summary>
		public new bool Remove(T item)
		{
			if (!base.Contains(item))
			{
				return false;
			}

			base.Remove(item);
			// Removing an unsaved addition just forgets it, so no link row or child action is run
			// for it on save.
			if (_addedEntities.Contains(item))
			{
				_addedEntities.Remove(item);
			}
			else
			{
				_removedEntities.Add(item);
			}

			// deal with automatic entity deletion on removal from collection
			if (_relationConfiguration.RemoveChildAction == RelationAction.Delete)
			{
				// With RemoveChildAction Delete the child is deleted at once, not deferred to the
				// next save, which is why the save path ignores Delete.
				_entityAccessor.Delete(item);
			}

			return true;
		}

		/// <summary>
		/// Routed through Remove so removal by index is tracked the same way; an out-of-range index
		/// throws from the indexer.
		/// </summary>
		public new void RemoveAt(int index)
		{
			Remove(this[index]);
		}
		#endregion

		#region Saving, deletion and state methods

		public void PerformSaveAction(IList<IEntity> alreadySavedRelatedEntities)
		{
			// Captured before AcceptChanges clears the lists, which the one-to-one key copy below
			// depends on.
			bool collectionIsChanged =
				_addedEntities.Count > 0 || _removedEntities.Count > 0;

			// Foreign keys are set on added children before they are saved, so the saved rows
			// already hold the parent key.
			SaveDirectRelations();

			SaveEntitites(alreadySavedRelatedEntities);

			// Link rows are written after the children are saved, so their key values are
			// available for the insert.
			SaveIndirectRelations();

			// Clears tracking only after every write succeeds; an exception leaves the lists
			// intact for a later retry.
			AcceptChanges();

			// if collection was changed and relation is 1:1 direct, we need to save foreign
			// keys in parent entity
			if (collectionIsChanged)
			{
				SetParentForeignKeyForOneToOneDirectRelation();
			}
		}

		/// <summary>
		/// Runs while the parent is deleted: link rows are removed first, then each child gets
		/// DeleteParentAction.
		/// </summary>
		public void PerformDeleteAction(IList<IEntity> alreadyDeletedEntities)
		{
			IndirectRelationConfiguration indirectRelationConfiguration =
				_relationConfiguration as IndirectRelationConfiguration;

			// Iterates the collection itself, so PerformDeleteParentActionOnDeleting must not
			// change its membership.
			foreach (var entity in this)
			{
				// perform action on foreign table (delete foreign key)
				if (null != indirectRelationConfiguration)
				{
					DeleteRecordFromIndirectionTable(indirectRelationConfiguration,
						entity);
				}

				PerformDeleteParentActionOnDeleting(entity, alreadyDeletedEntities);
			}
		}

		/// <summary>
		/// Snapshot for rolling back a transaction; SetState puts the membership and change lists
		/// back from it.
		/// </summary>
		public TransactionStateHolder GetState()
		{
			// return a deep copy of this object so that state of object is stored correctly
			return new TransactionStateHolder((ICloneable)this.Clone());
		}

		/// <summary>
		/// Replaces the contents in place so references held to this collection see the restored
		/// state.
		/// </summary>
		public void SetState(TransactionStateHolder stateHolder)
		{
			var currentState = (RelatedEntityCollection<T>)stateHolder.Value;
			// Copy the current state of this collection into a new collection.
			// This is done so that the entire state off the collection can
			// be restored in a single command (see below)
			currentState._databaseProvider = _databaseProvider;
			currentState._relationConfiguration = _relationConfiguration;
			currentState._parentEntity = _parentEntity;
			// Clear the entire collection without deleting the entities.
			// We can do this because the current state copy keeps entity references
			// for us. When commiting *that* state, we must delete the entities, but not
			// this state, because we clear it completly and add the referenced items anew
			// in the below reset action.
			this.Clear();
			// Reinstate from state holder
			this.AddRange(currentState);
			this._addedEntities.Clear();
			this._addedEntities.AddRange(currentState._addedEntities);
			this._removedEntities.Clear();
			this._removedEntities.AddRange(currentState._removedEntities);
		}

		#endregion

		public object Clone()
		{
			// Make a deep copy of this entity collection. Do not duplicate the state of the
			// entities contained in this collection.
			return new RelatedEntityCollection<T>(this);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RelatedEntityCollection<{0}>[{1}]", typeof(T).Name, this.Count);
		}

		public void AcceptChanges()
		{
			_addedEntities.Clear();
			_removedEntities.Clear();
		}

		#region Private methods

		private void SaveEntitites(IList<IEntity> alreadySavedRelatedEntities)
		{
			// save all current in the collection
			foreach (var entity in this)
			{
				_entityManager.Save(entity, alreadySavedRelatedEntities);
			}
		}

		/// <summary>
		/// For a direct one-to-one relation whose key lives in the parent, copies each child key
		/// into the parent's matching local key, paired by index; ForeignKeys and LocalKeys must be
		/// the same length.
		/// </summary>
		private void SetParentForeignKeyForOneToOneDirectRelation()
		{
			// Does nothing once the child was removed (Count 0), so the parent's local key keeps
			// its old value.
			if (_relationConfiguration.RelationMapping == RelationMapping.Direct &&
			    _relationConfiguration.Cardinality == Cardinality.OneToOne &&
			    this.Count == 1)
			{
				for (int i = 0; i < _relationConfiguration.ForeignKeys.Count; i++)
				{
					var newForeignKeyValue = GetPropertyValue(this[0],
						_relationConfiguration.ForeignKeys[i]);
					SetPropertyValue(_parentEntity, _relationConfiguration.LocalKeys[i],
						newForeignKeyValue);
				}
			}
		}

		private static object GetPropertyValue(IEntityDataHandler entity, string propertyName)
		{
			return GetPropertyInfo(entity, propertyName).GetValue(entity.Data, new object[] { });
		}

		private static void SetPropertyValue(IEntityDataHandler entity, string propertyName,
			object value)
		{
			GetPropertyInfo(entity, propertyName).SetValue(entity.Data, value, new object[] { });
		}

		private static PropertyInfo GetPropertyInfo(IEntityDataHandler entity, string propertyName)
		{
			return TypeHelper.GetProperty(entity.Data.GetType(), propertyName);
		}

		/// <summary>
		/// Calls a non-public instance method named "Reset" plus the property name, e.g.
		/// ResetParentId for ParentId; the property is left unchanged when no such method exists.
		/// </summary>
		private static void SetPropertyDefault(IEntity entity, string propertyName)
		{
			string resetMethodName = string.Format(
				CultureInfo.InvariantCulture,
				"Reset{0}", propertyName);
			MethodInfo resetMethodInfo = entity.GetType().GetMethod(resetMethodName,
			                                                        BindingFlags.Instance | BindingFlags.NonPublic);
			if (resetMethodInfo != null)
			{
				resetMethodInfo.Invoke(entity, new object[] { });
			}
		}

		/// <summary>
		/// Column alias mode None is used because the SQL statement builder can't reliably read
		/// aliases.
		/// </summary>
		private ISqlRenderer GetSqlRenderer()
		{
			// Don't use table alias mode in the commands. SqlStatementBuilder can't reliably
			// access the alias and would have to hack it out.
			return _databaseProvider.GetSqlRenderer(_parentEntity.Context, ColumnAliasMode.None);
		}

		private void SaveDirectRelations()
		{
			if (_relationConfiguration.RelationMapping == RelationMapping.Direct)
			{
				// set foreign keys on added entities (only if foreign key is in parent entity)
				SetForeignKeysOnAddedEntities();

				// deal with RemoveChildAction
				foreach (var removedEntity in _removedEntities)
				{
					PerformRemovedChildActionOnSaving(removedEntity);
				}
			}
		}

		private void SaveIndirectRelations()
		{
			// if many-to-many collection
			if (_relationConfiguration.RelationMapping == RelationMapping.Indirect)
			{
				var tableRelationConfiguration =
					(IndirectRelationConfiguration)_relationConfiguration;

				// Save relations from all added entities.
				foreach (var addedEntity in _addedEntities)
				{
					InsertRecordIntoIndirectionTable(tableRelationConfiguration,
						addedEntity);
				}

				foreach (var removedEntity in _removedEntities)
				{
					// perform action on foreign table (delete foreign key)
					DeleteRecordFromIndirectionTable(tableRelationConfiguration, removedEntity);
				}
			}
		}

		/// <summary>
		/// Only local keys that are primary keys of the parent are copied into the child, paired by
		/// index with the foreign keys; others are skipped.
		/// </summary>
		private void SetForeignKeysOnAddedEntities()
		{
			IList<string> parentPrimaryKeyNames = _parentEntityConfiguration.PrimaryKeyProperties;

			foreach (var entity in _addedEntities)
			{
				int index = 0;
				foreach (string foreignKeyName in _relationConfiguration.ForeignKeys)
				{
					string localKeyName = _relationConfiguration.LocalKeys[index];

					bool isPrimaryKeyLocalKey = parentPrimaryKeyNames.Contains(localKeyName);
					if (isPrimaryKeyLocalKey)
					{
						// get primary key value of parent
						object primaryKeyValue = GetPropertyValue(_parentEntity, localKeyName);
						// and set it as the foreign key value of the child entity
						SetPropertyValue(entity, foreignKeyName, primaryKeyValue);
					}
					index++;
				}
			}
		}

		/// <summary>
		/// Adds one link row whose columns are the parent's local key values followed by the
		/// child's foreign key values.
		/// </summary>
		private void InsertRecordIntoIndirectionTable(
			IndirectRelationConfiguration indirectRelationConfiguration,
			T addedEntity)
		{
			var insertQuery = new Valvavel.Core.Persistence.SqlQuery.InsertQuery(indirectRelationConfiguration.IndirectionTable.Name);
			// set keys to referencing (parent) entity
			for (int i = 0; i < indirectRelationConfiguration.LocalKeys.Count; i++)
			{
				object parameterValue = GetPropertyValue(_parentEntity, indirectRelationConfiguration.LocalKeys[i]);
				// Parameter names are prefixed with the relation name for parent keys and the
				// foreign type name for child keys, so a key property named the same on both sides
				// still gives distinct parameters.
				var value = Valvavel.Core.Persistence.SqlQuery.SqlExpression.Parameter(indirectRelationConfiguration.Name + indirectRelationConfiguration.LocalKeys[i],
				                                        parameterValue);
				insertQuery.Terms.Add(new Valvavel.Core.Persistence.SqlQuery.UpdateTerm(indirectRelationConfiguration.IndirectionTable.LocalKeys[i], value));
			}
			// set foreign keys to entity being added
			for (int i = 0; i < indirectRelationConfiguration.ForeignKeys.Count; i++)
			{
				object parameterValue = GetPropertyValue(addedEntity, indirectRelationConfiguration.ForeignKeys[i]);
				var value = Valvavel.Core.Persistence.SqlQuery.SqlExpression.Parameter(indirectRelationConfiguration.ForeignEntityTypeName + indirectRelationConfiguration.ForeignKeys[i],
				                                        parameterValue);
                insertQuery.Terms.Add(new Valvavel.Core.Persistence.SqlQuery.UpdateTerm(indirectRelationConfiguration.IndirectionTable.ForeignKeys[i], value));
			}

			using (IDbCommand cmd = _databaseProvider.NewCommand())
			{
				try
				{
					//==========
					// Perform
					//==========

					cmd.CommandText = GetSqlRenderer().RenderInsert(insertQuery, cmd, _databaseProvider);

					using (new DatabaseConnectionScope(_databaseProvider))
					{
						cmd.ExecuteNonQuery();
					}
				}
				catch (Exception ex)
				{
					// Wraps any failure together with the command so the SQL that failed stays
					// available.
					throw new EntityStorageException(ex.Message, ex, cmd);
				}
				finally
				{
					// Remove SA parameters from command
					SAParameterDisposer.DisposeSAParameters(cmd);
				}
			}
		}

		/// <summary>
		/// Deletes the link row whose key columns all equal the parent's local keys and this
		/// child's foreign keys.
		/// </summary>
		private void DeleteRecordFromIndirectionTable(IndirectRelationConfiguration indirectRelationConfiguration,
			T removedEntity)
		{
			var deleteQuery = new Valvavel.Core.Persistence.SqlQuery.DeleteQuery(indirectRelationConfiguration.IndirectionTable.Name);
			// set keys to referencing (parent) entity
			for (int i = 0; i < indirectRelationConfiguration.LocalKeys.Count; i++)
			{
				object parameterValue = GetPropertyValue(_parentEntity, indirectRelationConfiguration.LocalKeys[i]);
				var value = Valvavel.Core.Persistence.SqlQuery.SqlExpression.Parameter(indirectRelationConfiguration.Name + indirectRelationConfiguration.LocalKeys[i].ToString(),
																	  parameterValue);
				deleteQuery.WhereClause.Terms.Add(Valvavel.Core.Persistence.SqlQuery.WhereTerm.CreateCompare(Valvavel.Core.Persistence.SqlQuery.SqlExpression.Field(indirectRelationConfiguration.IndirectionTable.LocalKeys[i]),
															  value, Valvavel.Core.Persistence.SqlQuery.CompareOperator.Equal));
			}
			// set foreign keys on removed entity
			for (int i = 0; i < indirectRelationConfiguration.ForeignKeys.Count; i++)
			{
				object parameterValue = GetPropertyValue(removedEntity, indirectRelationConfiguration.ForeignKeys[i]);
				var value = Valvavel.Core.Persistence.SqlQuery.SqlExpression.Parameter(indirectRelationConfiguration.ForeignEntityTypeName + indirectRelationConfiguration.ForeignKeys[i],
																	  parameterValue);
				deleteQuery.WhereClause.Terms.Add(Valvavel.Core.Persistence.SqlQuery.WhereTerm.CreateCompare(Valvavel.Core.Persistence.SqlQuery.SqlExpression.Field(indirectRelationConfiguration.IndirectionTable.ForeignKeys[i]),
															  value, Valvavel.Core.Persistence.SqlQuery.CompareOperator.Equal));
			}

			using (IDbCommand cmd = _databaseProvider.NewCommand())
			{
				try
				{
					//==========
					// Perform
					//==========

					cmd.CommandText = GetSqlRenderer().RenderDelete(deleteQuery,
																	cmd, _databaseProvider);

					using (new DatabaseConnectionScope(_databaseProvider))
					{
						cmd.ExecuteNonQuery();
					}
				}
				catch (Exception ex)
				{
					throw new EntityStorageException(ex.Message, ex, cmd);
				}
				finally
				{
					// Remove SA parameters from command
					SAParameterDisposer.DisposeSAParameters(cmd);
				}
			}
		}

		/// <summary>
		/// SetNull and SetDefault change only the in-memory child and write nothing here; Delete
		/// removes the child through the entity manager.
		/// </summary>
		private void PerformDeleteParentActionOnDeleting(T entity, IList<IEntity> alreadyDeletedEntities)
		{
			RelationAction deleteAction = _relationConfiguration.DeleteParentAction;
			switch (deleteAction)
			{
				case RelationAction.SetNull:
					foreach (string propertyName in _relationConfiguration.ForeignKeys)
					{
						// Setting null fails via reflection when the foreign key property is a
						// non-nullable value type.
						SetPropertyValue(entity, propertyName, null);
					}
					break;
				case RelationAction.SetDefault:
					foreach (string propertyName in _relationConfiguration.ForeignKeys)
					{
						SetPropertyDefault(entity, propertyName);
					}
					break;
				case RelationAction.Delete:
					_entityManager.Delete(entity, alreadyDeletedEntities);
					break;
				case RelationAction.NoAction:
					break;
			}
		}

		/// <summary>
		/// Delete is a no-op here because Remove has already deleted the child.
		/// </summary>
		private void PerformRemovedChildActionOnSaving(T removedEntity)
		{
			RelationAction removeAction = _relationConfiguration.RemoveChildAction;
			switch (removeAction)
			{
				case RelationAction.SetNull:
					foreach (string propertyName in _relationConfiguration.ForeignKeys)
					{
						SetPropertyValue(removedEntity, propertyName, null);
					}
					break;
				case RelationAction.SetDefault:
					foreach (string propertyName in _relationConfiguration.ForeignKeys)
					{
						SetPropertyDefault(removedEntity, propertyName);
					}
					break;
				case RelationAction.NoAction:
				case RelationAction.Delete:
					break;
			}
		}

		#endregion
	}

}
