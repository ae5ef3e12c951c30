/*
 * Maps entities of type T onto one or more database tables. It builds SELECT, INSERT, UPDATE,
 * DELETE and row-count queries from the entity configuration, runs them through the database
 * provider inside connection scopes, and wraps failures in persistence exceptions. Save and Delete
 * walk the entity's cached related-entity collections: some relations are handled before the
 * entity's own rows and the rest after them, and a caller-supplied list keeps any entity from
 * being handled twice. Updates can add optimistic-locking conditions built from original values
 * held by the volatile transaction manager. Schema rows and per-thread data accessors are cached
 * and shared under locks.
 */
namespace Valvavel.Core.Persistence.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using System.Text;

    using VALVAVEL.Core.Diagnostics.LoggingV4;

    using Valvavel.Core.Persistence.Configuration;
    using Valvavel.Core.Persistence.SqlQuery;
    using Valvavel.Core.Persistence.Utilities;

    using Resources = VALVAVEL.Core.Persistence.v3._0.Resources;

    /// <content>
    /// EntityMapper.
    /// </content>
    public class EntityMapper<T> : Mapper<T>, IEntityMapper<T>
        where T : class, IEntity
    {
        /// <summary>
        /// Static, so each constructed EntityMapper&lt;T&gt; has one logger. It records key
        /// generator results, the accessor initialization trace and optimistic locking failures.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Data accessors keyed by managed thread id, so each thread reuses its own accessor; Init
        /// binds an accessor to the reader of the query in progress, so two threads must not share
        /// one. GetEntityIDataAccessor fills it lazily, and every read or add happens under a lock
        /// on the dictionary itself.
        /// </summary>
        private readonly Dictionary<int, EntityIDataAccessor<T>> _entiyAccessorDictionary =
            new Dictionary<int, EntityIDataAccessor<T>>();

        /// <summary>
        /// Provider schema tables keyed by table name. GetSchemaRowForField fills them on first use
        /// under a lock on this dictionary, and Dispose disposes them.
        /// </summary>
        private readonly Dictionary<string, DataTable> _schemaTableCache = new Dictionary<string, DataTable>();

        /// <summary>
        /// Guards add and remove of SelectExecuted, so concurrent subscribers can't overwrite each
        /// other's combined delegate.
        /// </summary>
        private readonly object _eventLocker = new object();

        #region Events

        /// <summary>
        /// Backing delegate for SelectExecuted. OnSelectExecuted copies it to a local before
        /// invoking it, so an unsubscribe on another thread between the null check and the call
        /// can't turn it into a null invocation.
        /// </summary>
        private EventHandler<DataAccessEventArgs> _selectExecutedEventHandler;

        /// <summary>
        /// The event is raised when a select command is executed agains the database. If you want to catch
        /// the select event. You have to call the method <see cref="IDisposable.Dispose"/> after using
        /// this class or wrap it inside a using statement, see code example. <br/>
        /// Example:<br/>
        /// public void Test(ICustomer customer)<br/>
        /// {<br/>
        /// 	using (ICustomerMapper mapper = CustomerMapper.GetInstance())<br/>
        /// 	{<br/>
        /// 		mapper.Delete(customer.Handle);<br/>
        /// 	}<br/>
        /// }
        /// </summary>
        /// <include file='XmlContentDoc.xml' path='Members/Event[@name="SelectExecuted"]/*'/>
        public event EventHandler<DataAccessEventArgs> SelectExecuted
        {
            add
            {
                // The disposed check runs inside the lock, so a mapper that is already disposed
                // refuses new subscribers with whatever CheckIfObjectIsDisposed raises.
                lock (_eventLocker)
                {
                    CheckIfObjectIsDisposed();
                    _selectExecutedEventHandler += value;
                }
            }

            remove
            {
                // Removal follows the same rule as add: on a disposed mapper even unsubscribing
                // goes through the disposed check first.
                lock (_eventLocker)
                {
                    CheckIfObjectIsDisposed();
                    _selectExecutedEventHandler -= value;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the entity configuration.
        /// </summary>
        protected EntityConfiguration EntityConfiguration
        {
            get
            {
                // Nothing is cached: the configuration is looked up from the context on every
                // access. Context must be an EntityContext or the cast throws. Every query builder
                // in this class reads its table mappings and primary keys from here.
                CheckIfObjectIsDisposed();
                return ((EntityContext)Context).GetEntityConfiguration(EntityType);
            }
        }

        #endregion

        /// <summary>
        /// Releases the cached schema tables.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            // Cached schema tables are disposed only on the explicit dispose path and only on the
            // first call; base.Dispose runs in every case.
            if (disposing && !Disposed)
            {
                foreach (DataTable schemaTable in _schemaTableCache.Values)
                {
                    if (schemaTable != null)
                    {
                        schemaTable.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        #region IEntityMapper interface

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="Exists"]/*'/>
        public virtual bool Exists(IEntityHandle<T> handle)
        {
            // Runs a select restricted by the handle's key values and reports whether the reader
            // returns at least one row; no entity is built.
            CheckIfObjectIsDisposed();
            return InternalExists(handle);
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="New"]/*'/>
        public virtual T New()
        {
            // The entity is built in memory only and nothing is written. A later Save inserts it
            // while its Handle is still null.
            CheckIfObjectIsDisposed();
            return InternalNew();
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="TryLoad"]/*'/>
        public virtual bool TryLoad(IEntityHandle<T> handle, out T entity)
        {
            CheckIfObjectIsDisposed();
            // Unlike Load, a missing row is reported through the false return and a null entity,
            // not through an exception.
            entity = InternalLoad(handle);
            return entity != null;
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="Load"]/*'/>
        public virtual T Load(IEntityHandle<T> handle)
        {
            CheckIfObjectIsDisposed();

            // Both Load and TryLoad go through InternalLoad; only Load turns a missing row into
            // EntityNotFoundException, carrying the handle's text.
            var entity = InternalLoad(handle);
            if (entity == null)
            {
                throw new EntityNotFoundException(handle.ToString());
            }

            return entity;
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="LoadEntities"]/*'/>
        public virtual void LoadEntities(ICollection<T> entityCollection, IEntityQuery query)
        {
            CheckIfObjectIsDisposed();

            // A null query is accepted. CreateSelectQuery then adds no conditions, so every row of
            // the joined mapped tables is loaded. Loaded entities are appended, and items already
            // in the collection stay.
            if (entityCollection == null)
            {
                throw new ArgumentNullException(nameof(entityCollection));
            }

            InternalLoadList(entityCollection, query);
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="Save_TAndList"]/*'/>
        public virtual void Save(T entity, IList<IEntity> alreadySavedRelatedEntities)
        {
            CheckIfObjectIsDisposed();

            // Both arguments are required. The list is shared through the whole save graph: this
            // method adds to it, and the related collections receive it again, so one entity is
            // written once per save.
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (alreadySavedRelatedEntities == null)
            {
                throw new ArgumentNullException(nameof(alreadySavedRelatedEntities));
            }
            // Only save, if entity hasn't been saved before
            if (EntityNeedsToBeSaved(entity, alreadySavedRelatedEntities))
            {
                // Direct relations whose local keys don't contain this entity's primary key are
                // saved first, so those related rows are written before this entity's own row is
                // inserted or updated.
                SaveDirectRelatedEntities(entity, alreadySavedRelatedEntities);

                // A null handle means the row was never inserted. InternalInsert generates or
                // reads back the key and writes it into the entity.
                if (entity.Handle == null)
                {
                    InternalInsert(entity);
                }
                else
                {
                    // An entity the transaction hasn't saved yet may have changed in the database
                    // since it was read, so its update is also restricted by original timestamp
                    // and key values. One already saved in this transaction is updated by key
                    // only.
                    bool isModifiedExternally = !VolatileTransactionManager.Current.AlreadySavedEntities.Contains(entity);
                    InternalUpdate(entity, isModifiedExternally ? LockingMode.Optimistic : LockingMode.None);
                }

                // The entity joins the list before its related entities are saved, so a relation
                // that leads back to it finds it there and EntityNeedsToBeSaved skips it.
                alreadySavedRelatedEntities.Add(entity);
                SaveAllRelatedEntities(entity, alreadySavedRelatedEntities);
                // A second update without locking writes any properties changed while the related
                // entities were saved. When nothing is left unsaved, InternalUpdate returns at
                // once and does no database work.
                InternalUpdate(entity, LockingMode.None);
            }
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="Delete_TAndList"]/*'/>
        public virtual void Delete(T entity, IList<IEntity> alreadyDeletedEntities)
        {
            CheckIfObjectIsDisposed();

            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            if (alreadyDeletedEntities == null)
            {
                throw new ArgumentNullException(nameof(alreadyDeletedEntities));
            }

            // An entity already in the list returns at once, which ends cycles between related
            // entities that delete one another.
            if (alreadyDeletedEntities.Contains(entity))
            {
                return;
            }

            // The steps below keep a fixed order: relations keyed on this entity's primary key and
            // indirect links first, then the entity's own rows, then a last pass over every cached
            // relation. The entity joins the list only after its rows are gone.
            EntityContextHelper.IsEqualToEntityContextScope(entity.Context);

            // loading all relations, if the user hasn't yet
            RelatedEntityLoader.LoadRelations(entity);

            // First handle all direct relations.
            DeleteDirectRelatedEntities(entity, alreadyDeletedEntities);

            // Delete all indirect relations
            DeleteIndirectRelatedEntities(entity, alreadyDeletedEntities);

            // Now delete entity self, because we can't handle external entities, if entity has zero
            // related entities after .DeleteRelatedEntities(). Entity.Handle needs to exists.
            InternalDelete((IEntityHandle<T>)entity.Handle);

            // Add current entity to list.
            alreadyDeletedEntities.Add(entity);

            // Last but not last, tell all other related entities to update them self. The user has to
            // do some update action. Otherwise related entities will not be deleted/updated.
            DeleteAllRelatedEntities(entity, alreadyDeletedEntities);
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="Delete_Handle"]/*'/>
        public virtual void Delete(IEntityHandle<T> handle)
        {
            // Deletes this entity's rows by key in each mapped table only. Unlike Delete(T,
            // IList), it loads and touches no related entities. The null check comes before the
            // disposed check, so a null handle is reported as ArgumentNullException even on a
            // disposed mapper.
            if (handle == null)
            {
                throw new ArgumentNullException(nameof(handle));
            }

            CheckIfObjectIsDisposed();

            InternalDelete(handle);
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="GetRelatedEntityCollection"]/*'/>
        public IRelatedEntityCollection<TRelated> GetRelatedEntityCollection<TRelated>(T parentEntity, IRelationInfo relationInfo) where TRelated : class, IEntity
        {
            CheckIfObjectIsDisposed();

            // Get related entity collection from EntityCache, which contains all loaded related entity
            // collections for current entity.
            IRelatedEntityCollection<TRelated> relatedEntities;
            // Collections are cached per parent entity and relation, so a relation is queried at
            // most once per parent. The cached instance is cast to the concrete
            // RelatedEntityCollection.
            if (parentEntity.RelatedEntitiesCache.ContainsKey(relationInfo))
            {
                relatedEntities = (RelatedEntityCollection<TRelated>)parentEntity.RelatedEntitiesCache[relationInfo];
            }
            else
            {
                EntityContextHelper.IsEqualToEntityContextScope(parentEntity.Context);
                // The relation configuration is found by relation name in the configuration of the
                // parent's runtime type, not of T.
                IRelationConfiguration c = ((EntityContext)parentEntity.Context).GetEntityConfiguration(parentEntity.GetType()).RelationList[relationInfo.Name];

                // An unsaved parent has no key to filter on, so its collection starts empty but is
                // still cached below, and items added to it stay with the parent.
                if (parentEntity.Handle == null)
                {
                    // If parent entity doesn't have a valid handle, we create an empty list, because
                    // we can't load a related entities.
                    relatedEntities = new RelatedEntityCollection<TRelated>(parentEntity, relationInfo, c);
                }
                else
                {
                    // Fill related entity collection
                    switch (c.RelationMapping)
                    {
                        case RelationMapping.Direct:
                            // A direct relation matches related entities whose foreign-key
                            // properties equal the parent's local-key values.
                            relatedEntities = GetDirectRelatedEntityCollection<TRelated>(parentEntity, relationInfo, c);
                            break;

                        case RelationMapping.Indirect:
                            // An indirect relation joins the related table with the indirection
                            // table that links the two sides.
                            relatedEntities = GetIndirectRelatedEntityCollection<TRelated>(parentEntity, relationInfo, (IndirectRelationConfiguration)c);
                            break;

                        default:
                            // Only Direct and Indirect mappings are handled; any other value is
                            // reported as a configuration error.
                            throw new ConfigurationErrorsException(Resources.ExceptionResources.UnknownRelationMapping);
                    }

                    // Marks the loaded contents as the collection's accepted state before it is
                    // cached.
                    relatedEntities.AcceptChanges();
                }

                // Added only on a cache miss, so each relation of a parent gets one entry.
                parentEntity.RelatedEntitiesCache.Add(relationInfo, relatedEntities);
            }

            // get current collection with new entities, if this entity has some new related entities
            var relatedEntitiesFromManager = (IRelatedEntityCollection<TRelated>)GetRelatedEntitiesFromTransactionManager(parentEntity, relatedEntities);
            // When the transaction manager holds a version of this collection, that version is
            // returned instead. The cache entry is left as it was loaded, so both paths start from
            // the same cached collection.
            if (relatedEntitiesFromManager != null)
            {
                return relatedEntitiesFromManager;
            }

            return relatedEntities;
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="GetRelatedEntity_One"]/*'/>
        public TRelated GetRelatedEntity<TRelated>(T parentEntity, IRelationInfo relationInfo)
            where TRelated : class, IEntity
        {
            CheckIfObjectIsDisposed();

            if (parentEntity == null)
            {
                throw new ArgumentNullException(nameof(parentEntity));
            }

            if (relationInfo == null)
            {
                throw new ArgumentNullException(nameof(relationInfo));
            }

            // get relation collection
            IRelatedEntityCollection<TRelated> entityCollectionOneToOne = GetOneRelatedEntityAsCollection<TRelated>(parentEntity, relationInfo);
            // A null or empty collection yields null; otherwise the first item is returned.
            // GetOneRelatedEntityAsCollection builds the collection with at most one entity.
            if ((entityCollectionOneToOne != null) && (entityCollectionOneToOne.Count > 0))
            {
                return entityCollectionOneToOne[0];    // only one entity valid
            }

            return null;
        }

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="SetRelatedEntity_One"]/*'/>
        public void SetRelatedEntity<TRelated>(T parentEntity, IRelationInfo relationInfo, TRelated value)
            where TRelated : class, IEntity
        {
            CheckIfObjectIsDisposed();

            if (parentEntity == null)
            {
                throw new ArgumentNullException(nameof(parentEntity));
            }

            if (relationInfo == null)
            {
                throw new ArgumentNullException(nameof(relationInfo));
            }

            // get relation collection
            IRelatedEntityCollection<TRelated> entityCollectionOneToOne = GetOneRelatedEntityAsCollection<TRelated>(parentEntity, relationInfo);

            // remove old direct related entity, because there must only be one entity.
            if (entityCollectionOneToOne.Count > 0)
            {
                // Removing the old entry before adding keeps the collection at one item. A
                // non-nullable relation that loaded empty already got a new entity there, and this
                // replaces it.
                entityCollectionOneToOne.RemoveAt(0);
            }

            // add new direct related entity
            entityCollectionOneToOne.Add(value);
        }
        #endregion

        #region protected methods
        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="CreateKeyGenerator"]/*'/>
        protected static IKeyGenerator<T> CreateKeyGenerator(IDatabaseProvider dbProvider, IEntityContext context)
        {
            // The provider is passed as the concrete DatabaseProvider through an as-cast, so any
            // other IDatabaseProvider implementation reaches the factory as null.
            return KeyGeneratorFactory.Instance.GetKeyGenerator<T>(dbProvider as DatabaseProvider, context);
        }

        /// <summary>
        /// No row is read. The only possible database access is the accessor's one-time schema read
        /// in GetEntityIDataAccessor. The entity's properties are reset to defaults inside the
        /// creation scope.
        /// </summary>
        protected T InternalNew()
        {
            // opens the entity creation process scope which is checked in the Entity constructor
            T entity;
            using (new EntityCreationProcessScope())
            {
                entity = CreateEntity(GetEntityIDataAccessor());
            }

            // The scope is already disposed here, so OnNewed overrides run outside the entity
            // creation process.
            OnNewed(entity);

            return entity;
        }

        /// <include file='XmlContentDoc.xml' path='Members/MethodInternal[@name="InternalDelete"]/*'/>
        protected void InternalDelete(IEntityHandle<T> handle)
        {
            // A null handle is reported as EntityDeleteException, not ArgumentNullException.
            // Delete(T, IList) passes the entity's Handle here unchecked, so a never-saved entity
            // ends up on this path.
            if (handle == null)
            {
                throw new EntityDeleteException(Resources.ExceptionResources.UnableToDeleteEntityBecauseHandleIsNull);
            }

            // OnDeleting runs before any connection is opened. OnDeleted runs only if every
            // table's delete succeeded, because any exception leaves through the outer catch.
            OnDeleting(handle);

            try
            {
                var dbProvider = DatabaseProvider;
                // One connection scope wraps the deletes of all mapped tables, which are issued in
                // TableMappingList order.
                using (var connectionScope = new DatabaseConnectionScope(dbProvider))
                {
                    ISqlRenderer renderer = GetSqlRenderer();
                    foreach (TableMappingConfiguration tableMappingConfiguration in EntityConfiguration.TableMappingList)
                    {
                        using (IDbCommand command = dbProvider.NewCommand())
                        {
                            try
                            {
                                // Each table gets its own DELETE keyed by that table's primary key
                                // columns. The values come from the handle by position.
                                DeleteQuery query = CreateDeleteQuery(handle, tableMappingConfiguration);
                                command.CommandText = renderer.RenderDelete(query, command, dbProvider);

                                TraceCommand(command);
                                // The affected-row count is not checked, so a table with no row
                                // for the key is not reported as an error.
                                command.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                // The wrapper keeps the failing command with the exception. The
                                // outer catch then wraps it a second time as
                                // EntityDeleteException, together with the type name and handle.
                                throw new EntityStorageException(e.ToString(), e, command);
                            }
                            finally
                            {
                                // Avoids potential for memory leaks by clearing
                                // references to objects used in this process.
                                SAParameterDisposer.DisposeSAParameters(command);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message carries the entity's full type name and the handle's value, or the
                // text "null".
                string handleString = HandleToString(handle);
                throw new EntityDeleteException(
                    string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        Resources.ExceptionResources.UnableToDeleteEntity,
                        typeof(T).FullName,
                        handleString),
                    e);
            }

            OnDeleted(handle);
        }

        /// <include file='XmlContentDoc.xml' path='Members/MethodInternal[@name="InternalUpdate"]/*'/>
        protected void InternalUpdate(T entity, LockingMode lockingMode)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            EntityContextHelper.IsEqualToEntityContextScope(entity.Context);

            // Only properties the transaction manager holds as modified but not yet written take
            // part. With none, the method returns with no hooks and no database access.
            IDictionary<string, PropertyValueStackItem> unsavedModifiedProperties = VolatileTransactionManager.GetUnsavedModifiedProperties(entity);
            if (unsavedModifiedProperties.Count > 0)
            {
                OnUpdating(entity);

                try
                {
                    var dbProvider = DatabaseProvider;
                    using (var connectionScope = new DatabaseConnectionScope(dbProvider))
                    {
                        // One accessor serves every table mapping of this update and the
                        // optimistic where clause.
                        var entityDataAccessor = GetEntityIDataAccessor();

                        ISqlRenderer renderer = GetSqlRenderer();
                        foreach (TableMappingConfiguration tableMappingConfiguration in EntityConfiguration.TableMappingList)
                        {
                            using (IDbCommand command = dbProvider.NewCommand())
                            {
                                try
                                {
                                    // The SET list holds only this table's modified, writable
                                    // columns, so a table whose columns are all unchanged gets no
                                    // statement.
                                    UpdateQuery query = CreateUpdateQuery(tableMappingConfiguration, entity, entityDataAccessor);

                                    if (query.Terms.Count == 0)
                                    {
                                        // continue leaves the using block, so the command is still
                                        // disposed and its parameters are still cleared in
                                        // finally.
                                        continue;
                                    }

                                    // None restricts by primary key only. Optimistic also compares
                                    // the original timestamp and key values, so the update matches
                                    // no row if someone else has changed a compared column since
                                    // the values were read.
                                    switch (lockingMode)
                                    {
                                        case LockingMode.None:
                                            AddPrimaryKeyRestriction(query.WhereClause, entity.Handle, tableMappingConfiguration);
                                            break;

                                        case LockingMode.Optimistic:
                                            AddOptimisticUpdateRestrictions(query.WhereClause, entity, entityDataAccessor, tableMappingConfiguration);
                                            break;

                                        default:
                                            // Any other locking mode is rejected.
                                            throw new NotImplementedException();
                                    }

                                    command.CommandText = renderer.RenderUpdate(query, command, dbProvider);

                                    TraceCommand(command);

                                    // With LockingMode.None, zero rows can still happen when the
                                    // row was deleted. The zero-row branch below covers both
                                    // modes.
                                    int rowsAffected = command.ExecuteNonQuery();
                                    if (rowsAffected > 0)
                                    {
                                        // After a successful update, read-only timestamp columns
                                        // are read back into the entity. The next optimistic
                                        // update then compares against the values the database now
                                        // holds.
                                        SetNewValuesInReadOnlyOptimisticLockingProperties(entity, tableMappingConfiguration, dbProvider);
                                    }

                                    // A negative count is treated as a provider error and reported
                                    // with its value.
                                    if (rowsAffected < 0)
                                    {
                                        throw new EntitySaveException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ExceptionResources.UnexpectedUpdateError, rowsAffected));
                                    }

                                    // Zero rows means either the row is gone or an optimistic
                                    // condition failed. An exists query tells the two apart; in
                                    // the second case a per-property description of the
                                    // differences is logged and added to the exception.
                                    if (rowsAffected == 0)
                                    {
                                        if (!InternalExists(entity.Handle))
                                        {
                                            throw new EntityOptimisticLockingException(
                                                string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ExceptionResources.MissingDatabaseRecord, tableMappingConfiguration.TableName, entity.Handle.Value));
                                        }

                                        // GetDescriptionForOptimisticLockingException runs another
                                        // select here, still inside this try, so a failure while
                                        // describing the conflict is wrapped like any storage
                                        // error.
                                        string message = string.Format(
                                            System.Globalization.CultureInfo.InvariantCulture,
                                            Resources.ExceptionResources.OptimisticLockingFailed,
                                            typeof(T),
                                            GetDescriptionForOptimisticLockingException(entity));
                                        _log.Error(message);
                                        throw new EntityOptimisticLockingException(message, command);
                                    }
                                }
                                catch (PersistenceException)
                                {
                                    // Persistence exceptions raised above pass through unwrapped.
                                    // Anything else is wrapped with the command that failed.
                                    throw;
                                }
                                catch (Exception e)
                                {
                                    throw new EntityStorageException(e.ToString(), e, command);
                                }
                                finally
                                {
                                    // Avoids potential for memory leaks by clearing
                                    // references to objects used in this process.
                                    SAParameterDisposer.DisposeSAParameters(command);
                                }
                            }
                        }
                    }
                }
                catch (EntityOptimisticLockingException)
                {
                    // Locking conflicts reach the caller unchanged. Every other failure, including
                    // the wrapped storage errors, becomes EntitySaveException with the type name
                    // and handle.
                    throw;
                }
                catch (Exception e)
                {
                    string handleString = HandleToString(entity.Handle);
                    throw new EntitySaveException(
                        string.Format(
                            System.Globalization.CultureInfo.InvariantCulture,
                            Resources.ExceptionResources.UnableToUpdateEntity,
                            typeof(T).FullName,
                            handleString),
                        e);
                }

                // Reached only when every table was updated without error. Marking the properties
                // as written keeps later updates, such as the second one in Save, from writing
                // them again.
                VolatileTransactionManager.MarkModifiedPropertiesAsSavedToDatabase(unsavedModifiedProperties);

                OnUpdated(entity);
            }
        }

        /// <include file='XmlContentDoc.xml' path='Members/MethodInternal[@name="InternalInsert"]/*'/>
        protected void InternalInsert(T entity)
        {
            EntityContextHelper.IsEqualToEntityContextScope(entity.Context);
            // Assigned inside the loop before each table's insert, so the set marked as saved at
            // the end is the one read for the last mapped table.
            IDictionary<string, PropertyValueStackItem> unsavedModifiedProperties = null;
            // -1 means no separate insert statement has run. The outer catch reads a positive
            // count as a failure to fetch the generated id after the row was written, and anything
            // else as a failed insert.
            int rowsInserted = -1;
            // OnInserting runs before any connection is opened; OnInserted runs only after every
            // table was inserted.
            OnInserting(entity);
            try
            {
                var dbProvider = DatabaseProvider;
                using (var connectionScope = new DatabaseConnectionScope(dbProvider))
                {
                    EntityIDataAccessor<T> entityDataAccessor = GetEntityIDataAccessor();
                    // One key generator serves all mapped tables of this insert. OnBeforeGetNewId
                    // and OnAfterGetNewId bracket each table.
                    IKeyGenerator<T> keyGenerator = CreateKeyGenerator(dbProvider, Context);

                    ISqlRenderer renderer = GetSqlRenderer();
                    foreach (TableMappingConfiguration tableMappingConfiguration in EntityConfiguration.TableMappingList)
                    {
                        //// Guid oder other client keygenerators
                        keyGenerator.OnBeforeGetNewId();
                        // Stays null when the key is generated by the database. It is then built
                        // from the value read back after the insert.
                        IEntityHandle<T> newGeneratedEntityHandle = null;

                        bool isAutoIncrement;
                        bool isReadOnly;
                        Type primaryKeyType;
                        // Reads from the schema whether this table's key column is read-only or
                        // auto-increment and what its .NET type is. The type is used below to
                        // convert a returned id.
                        GetPrimaryKeyInfo(tableMappingConfiguration.PrimaryKeyList, tableMappingConfiguration.TableName, out isAutoIncrement, out isReadOnly, out primaryKeyType);

                        // Client-side keys are generated only when the key column is neither
                        // read-only nor auto-increment. The new handle receives this mapper's
                        // context and provider name before it is written into the entity.
                        if ((!isReadOnly) && (!isAutoIncrement))
                        {
                            newGeneratedEntityHandle = keyGenerator.GetNewId(entity, tableMappingConfiguration.PrimaryKeyList, tableMappingConfiguration.TableName);
                            _log.Debug(System.Globalization.CultureInfo.InvariantCulture, "KeyGenerator '{0}' returned IEntityHandle '{1}'.", keyGenerator, newGeneratedEntityHandle);
                            SetAdditionalHandleInformation(newGeneratedEntityHandle);
                            entityDataAccessor.SetPrimaryKey(entity, newGeneratedEntityHandle, true);
                        }

                        using (IDbCommand command = dbProvider.NewCommand())
                        {
                            try
                            {
                                // Read per table right before the query is built, so the INSERT
                                // holds the properties that are unsaved at that moment.
                                unsavedModifiedProperties = VolatileTransactionManager.GetUnsavedModifiedProperties(entity);
                                // AddUpdateTerms decides the columns, so only modified, writable
                                // properties are inserted and the database supplies defaults for
                                // the rest.
                                InsertQuery query = CreateInsertQuery(tableMappingConfiguration, entity, entityDataAccessor);
                                command.CommandText = renderer.RenderInsert(query, command, dbProvider);

                                // determine pre- or postfetch strategy
                                if (dbProvider.IntegratedIdentityStatement)
                                {
                                    // With an integrated identity statement, the provider rewrites
                                    // the INSERT so that one command both inserts and returns the
                                    // id, which ExecuteScalar reads below.
                                    if (dbProvider.UseIdentityStatement)
                                    {
                                        // prefetch (id == null) or postfetch strategy (id != null)
                                        command.CommandText = dbProvider.BuildInsertStatementWihIdentityStatement(command.CommandText, tableMappingConfiguration.PrimaryKeyList);
                                    }
                                }
                                else
                                {
                                    // Without integration, the INSERT runs here on its own and the
                                    // command is reused for the identity query. The insert's
                                    // parameters are cleared before the follow-up text runs.
                                    if (dbProvider.UseIdentityStatement)
                                    {
                                        // postfetch strategy (when using separate identity statements)
                                        TraceCommand(command);
                                        rowsInserted = command.ExecuteNonQuery();
                                        command.CommandText = dbProvider.IdentityStatement;

                                        command.Parameters.Clear();
                                    }
                                    else if (dbProvider.UseIdentitySequence && isAutoIncrement)
                                    {
                                        // postfetch strategy (when using separate identity sequence)
                                        TraceCommand(command);
                                        rowsInserted = command.ExecuteNonQuery();
                                        // The sequence statement is built per table name. It is
                                        // used only for auto-increment keys.
                                        command.CommandText = dbProvider.GetIdentitySequenceStatement(tableMappingConfiguration.TableName);

                                        command.Parameters.Clear();
                                    }
                                }

                                object autoIncrementId = null;
                                TraceCommand(command);

                                // ExecuteScalar runs the id query, or the rewritten insert when
                                // the statement is integrated; otherwise the insert runs here with
                                // its result discarded. For example, UseIdentityStatement with
                                // integration makes one round trip, and without integration makes
                                // two.
                                if (dbProvider.UseIdentityStatement || (dbProvider.UseIdentitySequence && isAutoIncrement))
                                {
                                    autoIncrementId = command.ExecuteScalar();
                                }
                                else
                                {
                                    command.ExecuteNonQuery();
                                }

                                // A returned id is converted to the schema's key type. For
                                // example, a decimal 42 with key type Int64 becomes the handle
                                // value 42L. A conversion that fails as a cast is reported as
                                // EntitySaveException; other conversion errors fall to the generic
                                // catch.
                                if ((newGeneratedEntityHandle == null) && (autoIncrementId != null))
                                {
                                    // read generated id from database - does the return type depend
                                    // on the database used (e.g. decimal for ms sql server)?
                                    try
                                    {
                                        newGeneratedEntityHandle = EntityHandleHelper.CreateHandle<T>(Convert.ChangeType(autoIncrementId, primaryKeyType, System.Globalization.CultureInfo.InvariantCulture), Context, DatabaseProviderName);
                                    }
                                    catch (InvalidCastException e)
                                    {
                                        throw new EntitySaveException(
                                            string.Format(System.Globalization.CultureInfo.InvariantCulture, "Unable to set handle for entity '{0}'. New id is {1}.", typeof(T).FullName, autoIncrementId),
                                            e);
                                    }

                                    // The database-generated key is written into the entity with
                                    // false as the last argument, while the client-generated key
                                    // above is written with true.
                                    entityDataAccessor.SetPrimaryKey(entity, newGeneratedEntityHandle, false);
                                }
                                else if (newGeneratedEntityHandle == null)
                                {
                                    // Neither a client key nor a returned id is available. The
                                    // insert has run, but the entity would have no handle, so the
                                    // save fails.
                                    throw new EntitySaveException(
                                        string.Format(
                                            System.Globalization.CultureInfo.InvariantCulture,
                                            "Unable to set handle for entity '{0}'. New id wasn't returned by the database.",
                                            typeof(T).FullName),
                                        command);
                                }

                                _log.Debug(System.Globalization.CultureInfo.InvariantCulture, "EntityHandle is {0}.", newGeneratedEntityHandle);

                                // Read-only timestamp columns set by the database are copied into
                                // the entity for later optimistic updates.
                                SetNewValuesInReadOnlyOptimisticLockingProperties(entity, tableMappingConfiguration, dbProvider);                                

                                // Called only after this table's insert and key handling
                                // succeeded; a failure skips it.
                                keyGenerator.OnAfterGetNewId();
                            }
                            catch (PersistenceException)
                            {
                                throw;
                            }
                            catch (Exception e)
                            {
                                throw new EntityStorageException(e.ToString(), e, command);
                            }
                            finally
                            {
                                // Avoids potential for memory leaks by clearing
                                // references to objects used in this process.
                                SAParameterDisposer.DisposeSAParameters(command);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The choice of message depends on rowsInserted: a positive value means a separate
                // insert succeeded and the id fetch failed; -1 means the insert itself failed.
                throw new EntitySaveException(
                        rowsInserted > 0 ?
                            string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ExceptionResources.UnableToGetSequenz, typeof(T).FullName) :
                            string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ExceptionResources.UnableToInsertEntity, typeof(T).FullName),
                        e);
            }

            // Marking happens only after all tables are inserted, and OnInserted runs after the
            // marking.
            VolatileTransactionManager.MarkModifiedPropertiesAsSavedToDatabase(unsavedModifiedProperties);
            OnInserted(entity);
        }

        /// <include file='XmlContentDoc.xml' path='Members/MethodInternal[@name="InternalExists"]/*'/>
        protected bool InternalExists(IEntityHandle handle)
        {
            bool dataExists;
            var dbProvider = DatabaseProvider;
            using (new DatabaseConnectionScope(dbProvider))
            {
                using (IDbCommand command = dbProvider.NewCommand())
                {
                    try
                    {
                        ISqlRenderer renderer = GetSqlRenderer();
                        // The select inner-joins all mapped tables on the key, so a row missing
                        // from any secondary table makes the entity count as not existing.
                        SelectQuery query = CreateSelectQuery(handle, null);
                        command.CommandText = renderer.RenderSelect(query, command, dbProvider);

                        using (IDataReader dr = command.ExecuteReader())
                        {
                            // Only the first Read matters; no columns are read.
                            dataExists = dr.Read();
                        }
                    }
                    catch (Exception e)
                    {
                        throw new EntityStorageException(e.ToString(), e, command);
                    }
                    finally
                    {
                        // Avoids potential for memory leaks by clearing references to objects 
                        // used in this process.
                        SAParameterDisposer.DisposeSAParameters(command);
                    }
                }
            }

            // Raised after the connection scope has closed, and only on success, since an
            // exception leaves the method before this line.
            OnSelectExecuted(Context.Name, dbProvider.Name);
            return dataExists;
        }

        /// <include file='XmlContentDoc.xml' path='Members/MethodInternal[@name="InternalLoad"]/*'/>
        protected T InternalLoad(IEntityHandle handle)
        {
            // Checked here as well because callers inside this class, such as CreateAndFillEntity
            // users, reach this method directly.
            CheckIfObjectIsDisposed();

            T entity = null;

            var dbProvider = DatabaseProvider;
            using (new DatabaseConnectionScope(dbProvider))
            {
                using (IDbCommand command = dbProvider.NewCommand())
                {
                    try
                    {
                        ISqlRenderer renderer = GetSqlRenderer();
                        SelectQuery query = CreateSelectQuery(handle, null);
                        command.CommandText = renderer.RenderSelect(query, command, dbProvider);

                        // Taken before the reader opens. On a thread's first use it triggers the
                        // one-time schema read.
                        EntityIDataAccessor<T> entityDataAccessor = GetEntityIDataAccessor();

                        using (IDataReader dr = command.ExecuteReader())
                        {
                            // Init must bind the accessor to this reader before
                            // CreateAndFillEntity reads any columns from it.
                            entityDataAccessor.Init(dr, EntityConfiguration.TableMappingList, EntityConfiguration.MainTableMapping.PrimaryKeyList, dbProvider.UseDatabaseColumnTypes);
                            // Only the first row is used; with no row, entity stays null and is
                            // returned as null.
                            if (dr.Read())
                            {
                                // opens the entity creation process scope which is checked in the Entity constructor
                                using (new EntityCreationProcessScope())
                                {
                                    entity = CreateAndFillEntity(entityDataAccessor);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // 28P01 is PostgreSQL's SQLSTATE for an invalid password. That code and
                        // the German authentication text are matched in the message and replaced
                        // with a fixed message that carries neither the inner exception nor the
                        // command.
                        if (e.Message.Contains("28P01") || e.Message.Contains("Passwort-Authentifizierung"))
                        {
                            throw new EntityStorageException("Invalid username or password for PostgreSQL connection.");
                        }
                        else
                        {
                            throw new EntityStorageException(e.ToString(), e, command);
                        }
                    }
                    finally
                    {
                        // Avoids potential for memory leaks by clearing references to objects 
                        // used in this process.
                        SAParameterDisposer.DisposeSAParameters(command);
                    }
                }
            }

            // Raised after every successful load, whether or not a row was found.
            OnSelectExecuted(Context.Name, dbProvider.Name);

            return entity;
        }

        /// <include file='XmlContentDoc.xml' path='Members/MethodInternal[@name="InternalLoadList"]/*'/>
        private void InternalLoadList(ICollection<T> entityCollection, IEntityQuery query)
        {
            var dbProvider = DatabaseProvider;
            using (new DatabaseConnectionScope(dbProvider))
            {
                using (IDbCommand command = dbProvider.NewCommand())
                {
                    try
                    {
                        // The caller's filters, joins, paging and ordering are merged into the
                        // entity's base select over all mapped tables.
                        SelectQuery selectQuery = CreateSelectQuery(null, query);
                        ISqlRenderer renderer = GetSqlRenderer();
                        command.CommandText = renderer.RenderSelect(selectQuery, command, dbProvider);

                        EntityIDataAccessor<T> entityDataAccessor = GetEntityIDataAccessor();

                        using (IDataReader dr = command.ExecuteReader())
                        {
                            entityDataAccessor.Init(dr, EntityConfiguration.TableMappingList, EntityConfiguration.MainTableMapping.PrimaryKeyList, dbProvider.UseDatabaseColumnTypes);

                            // opens the entity creation process scope which is checked in the Entity constructor
                            using (new EntityCreationProcessScope())
                            {
                                // One creation scope spans all rows, and each row becomes a new
                                // entity appended in reader order. If a later row fails, entities
                                // already added stay in the collection.
                                while (dr.Read())
                                {
                                    entityCollection.Add(CreateAndFillEntity(entityDataAccessor));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The same PostgreSQL authentication mapping as InternalLoad.
                        if (e.Message.Contains("28P01") || e.Message.Contains("Passwort-Authentifizierung"))
                        {
                            throw new EntityStorageException("Invalid username or password for PostgreSQL connection.");
                        }
                        else
                        {
                            throw new EntityStorageException(e.ToString(), e, command);
                        }
                    }
                    finally
                    {
                        // Avoids potential for memory leaks by clearing references to objects 
                        // used in this process.
                        SAParameterDisposer.DisposeSAParameters(command);
                    }
                }
            }

            OnSelectExecuted(Context.Name, dbProvider.Name);
        }

        /// <summary>
        /// Conditional("DEBUG") removes every call to this method from builds compiled without the
        /// DEBUG symbol, so the parameter dump appears only in debug builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void AddDebugInfoFromParameter(IDbCommand command, ref string errorText)
        {
            var sb = new StringBuilder(errorText);
            var count = 0;

            foreach (DbParameter parameter in command.Parameters)
            {
                // Each parameter adds one numbered line after the existing text. For example, @Id
                // = 5 and @Name = null append "0: @Id: 5" and "1: @Name: ".
                sb.AppendLine(count.ToString() + ": " + parameter.ParameterName + ": " + (parameter.Value?.ToString()));

                count++;
            }

            errorText = sb.ToString();
        }
        #endregion

        /// <include file='XmlContentDoc.xml' path='Members/Method[@name="Count"]/*'/>
        public virtual int Count(IEntityQuery query)
        {
            var dbProvider = DatabaseProvider;
            int count;
            using (new DatabaseConnectionScope(dbProvider))
            {
                using (IDbCommand command = dbProvider.NewCommand())
                {
                    try
                    {
                        SelectQuery selectQuery = CreateSelectQuery(null, query);
                        ISqlRenderer renderer = GetSqlRenderer();
                        // The same select as LoadEntities, with the same joins and filters,
                        // rendered as a row count.
                        command.CommandText = renderer.RenderRowCount(selectQuery, command, dbProvider);

                        // Convert.ToInt32 turns the provider's scalar into an int, and a null
                        // scalar gives 0. A count above Int32.MaxValue throws and is wrapped
                        // below.
                        count = Convert.ToInt32(command.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        throw new EntityStorageException(e.ToString(), e, command);
                    }
                    finally
                    {
                        // Avoids potential for memory leaks by clearing references to objects 
                        // used in this process.
                        SAParameterDisposer.DisposeSAParameters(command);
                    }
                }
            }

            // Raised on success like the other queries, so SelectExecuted subscribers also see
            // count queries.
            OnSelectExecuted(Context.Name, dbProvider.Name);
            return count;
        }

        /// <summary>
        /// Creates the delete query.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="tableMappingConfiguration">The table mapping configuration.</param>
        /// <returns>The delete query.</returns>
        private DeleteQuery CreateDeleteQuery(IEntityHandle handle, TableMappingConfiguration tableMappingConfiguration)
        {
            // The DELETE targets one mapped table. Its where clause holds one equality term per
            // key column of that table.
            var deleteQuery = new DeleteQuery(tableMappingConfiguration.TableName);
            ISqlRenderer renderer = GetSqlRenderer();
            int index = 0;
            foreach (var property in tableMappingConfiguration.PrimaryKeyList)
            {
                string key = property.Column;
                DataRow rowSchema = GetSchemaRowForField(tableMappingConfiguration.TableName, key);

                // Parameter names come from the property names and values from the handle by
                // position. For example, key columns OrderId and LineNo with handle values 7 and 3
                // give terms comparing OrderId with 7 and LineNo with 3.
                SqlExpression value = SqlExpression.Parameter(
                    renderer.RenderParameter(property.Property),
                    handle[index++],
                    true,
                    rowSchema);

                IWhereTerm equalTerm = WhereTerm.CreateCompare(SqlExpression.Field(property.Column), value, CompareOperator.Equal);
                deleteQuery.WhereClause.Terms.Add(equalTerm);
            }

            return deleteQuery;
        }

        private InsertQuery CreateInsertQuery(TableMappingConfiguration tableMappingConfiguration, T entity, EntityIDataAccessor<T> entityDataAccessor)
        {
            var insertQuery = new InsertQuery(tableMappingConfiguration.TableName);

            // Shares AddUpdateTerms with updates, so an INSERT holds only the columns of modified,
            // writable properties.
            AddUpdateTerms(tableMappingConfiguration, entity, entityDataAccessor, insertQuery);

            return insertQuery;
        }

        private UpdateQuery CreateUpdateQuery(TableMappingConfiguration tableMappingConfiguration, T entity, EntityIDataAccessor<T> entityDataAccessor)
        {
            var updateQuery = new UpdateQuery(tableMappingConfiguration.TableName);

            // The where clause is left empty here; InternalUpdate adds the key or optimistic
            // restrictions according to the locking mode.
            AddUpdateTerms(tableMappingConfiguration, entity, entityDataAccessor, updateQuery);

            return updateQuery;
        }


        /// <summary>
        /// Creates the select query.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="entityQuery">The entity query.</param>
        /// <returns>The select query.</returns>
        /// <exception cref="InvalidEntityConfigurationException">
        /// Thrown when a handle is given and the main table has no primary key.
        /// </exception>
        private SelectQuery CreateSelectQuery(IEntityHandle handle, IEntityQuery entityQuery)
        {
            TableMappingConfiguration tableMappingConfiguration = EntityConfiguration.MainTableMapping;
            // Only the first primary key column is used as the join column, even when the key has
            // more columns. An empty string turns joining off.
            string primaryKey = tableMappingConfiguration.PrimaryKeyList.Count > 0 ? tableMappingConfiguration.PrimaryKeyList[0].Column : string.Empty;

            var selectQuery = new SelectQuery();
            var from = (FromClause)selectQuery.FromClause;

            FromTerm baseTable = FromTerm.Table(tableMappingConfiguration.TableName);
            from.BaseTable = baseTable;
            if (entityQuery != null)
            {
                // Joins from the caller's query are copied so that its conditions can refer to
                // other tables.
                from.Joins.AddRange(((FromClause)entityQuery.FromClause).Joins);
            }

            // Starts as the base table and switches to each joined table, so every table's columns
            // are qualified by the table term current when its mapping is processed.
            FromTerm fromTerm = baseTable;
            // append rest of the stuff
            foreach (TableMappingConfiguration foreachTableMappingConfiguration in EntityConfiguration.TableMappingList)
            {
                // For example, a main table keyed by CustomerId and a secondary table with
                // ForeignKey CustomerRef join on CustomerId and CustomerRef; with ForeignKey
                // empty, both sides use CustomerId.
                if ((primaryKey.Length > 0) && (tableMappingConfiguration != foreachTableMappingConfiguration))
                {
                    // use searched primary key as join column by default.
                    fromTerm = FromTerm.Table(foreachTableMappingConfiguration.TableName);
                    string tableKey = string.IsNullOrEmpty(foreachTableMappingConfiguration.ForeignKey) ? primaryKey : foreachTableMappingConfiguration.ForeignKey;
                    from.Join(JoinType.Inner, baseTable, fromTerm, new JoinCondition(primaryKey, tableKey));
                }

                foreach (PropertyToColumnAssignmentConfiguration assignment in foreachTableMappingConfiguration.PropertyToColumnAssignmentDictionary.Values)
                {
                    // Every mapped column of every table is selected, which is the column set the
                    // accessor's Init and the schema cache work from.
                    selectQuery.Columns.Add(new SelectColumn(assignment.Column, fromTerm));
                }
            }

            // build the where clause for the main table
            if (handle != null)
            {
                // It's possible, that the main table has no primary key columns in the configuration.
                if (tableMappingConfiguration.PrimaryKeyList.Count == 0)
                {
                    // A handle can't be matched without key columns, so the configuration is
                    // reported as invalid, with entity type, handle and table name.
                    throw new InvalidEntityConfigurationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.ExceptionResources.InvalidEntityConfigurationPrimaryKeyNotFound, handle.EntityType, handle, tableMappingConfiguration.TableName));
                }

                int index = 0;
                foreach (PropertyToColumnAssignmentConfiguration pkConfiguration in tableMappingConfiguration.PrimaryKeyList)
                {
                    var fieldInfo = new FieldInfo(EntityType, pkConfiguration.Property);
                    // Terms refer to properties of the entity type rather than to columns. Handle
                    // values are taken in primary-key order: the first value for the first key
                    // property, and so on.
                    selectQuery.WherePhrase.Terms.AddCompare(fieldInfo, CompareOperator.Equal, handle[index++]);
                }
            }

            if (entityQuery != null)
            {
                var query = (EntityQuery)entityQuery;
                // Top, Skip and Take are copied as they are. The caller's where relationship,
                // sub-clauses, terms and order are appended after any handle restriction.
                selectQuery.Top = query.Top;
                selectQuery.Skip = query.Skip;
                selectQuery.Take = query.Take;
                selectQuery.WherePhrase.Relationship = entityQuery.WherePhrase.Relationship;
                selectQuery.WherePhrase.SubClauses.AddRange(query.WherePhrase.SubClauses);
                selectQuery.WherePhrase.Terms.AddRange(query.WherePhrase.Terms);
                selectQuery.OrderByTerms.AddRange(query.OrderByTerms);
            }

            return selectQuery;
        }

        private void AddUpdateTerms(TableMappingConfiguration tableMappingConfiguration, T entity, EntityIDataAccessor<T> entityDataAccessor, IUpdateQuery query)
        {
            // Read again for each table, so the terms follow the transaction manager's state at
            // the time each table is processed.
            IDictionary<string, PropertyValueStackItem> unsavedModifiedProperties = VolatileTransactionManager.GetUnsavedModifiedProperties(entity);

            //// append rest of the stuff
            foreach (var assignment in tableMappingConfiguration.PropertyToColumnAssignmentDictionary.Values)
            {
                // Unchanged properties are left out, so INSERT and UPDATE never write columns the
                // caller didn't touch.
                if (!unsavedModifiedProperties.Keys.Contains(assignment.Property))
                {
                    continue;
                }

                string dbField = assignment.Column;
                DataRow schemaRow = GetSchemaRowForField(tableMappingConfiguration.TableName, dbField);

                // The schema's IsAutoIncrement flag feeds the provider's read-only test. Columns
                // the provider calls read-only never appear in INSERT or UPDATE.
                bool isAutoIncrement = (bool)schemaRow[SchemaTableOptionalColumn.IsAutoIncrement];
                if (DatabaseProvider.IsDatabaseFieldReadOnly(schemaRow, isAutoIncrement))
                {
                    continue;
                }

                object value = entityDataAccessor.Get(entity, schemaRow, DatabaseProvider);
                // A null auto-increment value is left out, so the database assigns it.
                if (isAutoIncrement && (value == null))
                {
                    continue;
                }

                // Parameters are named after the column, which keeps them apart from the Original_
                // parameters that the optimistic where clause names after properties.
                var sqlExpression = SqlExpression.Parameter(dbField, value, false, schemaRow);

                var term = new UpdateTerm(dbField, sqlExpression);
                query.Terms.Add(term);
            }
        }

        /// <summary>
        /// Called when a select command is executed against the database. This can be used for logging.
        /// </summary>
        /// <param name="entityContextName">Name of the entity context.</param>
        /// <param name="databaseProviderName">Name of the database provider.</param>
        protected void OnSelectExecuted(string entityContextName, string databaseProviderName)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            var eventHandler = _selectExecutedEventHandler;
            eventHandler?.Invoke(this, new DataAccessEventArgs(entityContextName, databaseProviderName));
        }

        /// <summary>
        /// Gets called when an entity has been created.
        /// </summary>
        /// <param name="entity">The newly created entity.</param>
        protected virtual void OnNewed(T entity)
        {
        }

        #region Life cicle events

        /// <summary>
        /// Gets called before an entity gets inserted into the database.
        /// </summary>
        /// <param name="entity">External reference to the inserting entity.</param>
        protected virtual void OnInserting(T entity)
        {
        }

        /// <summary>
        /// Gets called after an entity got inserted into the database.
        /// </summary>
        /// <param name="entity">External reference to the inserted entity.</param>
        protected virtual void OnInserted(T entity)
        {
        }

        /// <summary>
        /// Gets called before an entity gets updated.
        /// </summary>
        /// <param name="entity">External reference to the saving entity.</param>
        protected virtual void OnUpdating(T entity)
        {
        }

        /// <summary>
        /// Gets called after an entity was saved in the database.
        /// </summary>
        /// <param name="entity">External reference to the saved entity.</param>
        protected virtual void OnUpdated(T entity)
        {
        }

        /// <summary>
        /// Gets called before when an entity is about to get deleted from the database.
        /// </summary>
        /// <param name="handle">External reference to the deleting entity.</param>
        protected virtual void OnDeleting(IEntityHandle<T> handle)
        {
        }

        /// <summary>
        /// Gets called after an entity was deleted from the database.
        /// </summary>
        /// <param name="handle">The entity handle of the entity.</param>
        protected virtual void OnDeleted(IEntityHandle<T> handle)
        {
        }

        /// <summary>
        /// Gets called after an entity has been loaded from the database.
        /// </summary>
        /// <param name="entity">The loaded entity.</param>
        protected virtual void OnLoaded(T entity)
        {
        }

        #endregion

        /// <summary>
        /// Re-reads the entity's current row and describes each mapped property whose database
        /// value differs from the original value held by the transaction manager. With no unsaved
        /// modifications, it returns an empty string.
        /// </summary>
        private string GetDescriptionForOptimisticLockingException(T entity)
        {
            var builder = new StringBuilder();
            var dbProvider = DatabaseProvider;
            if (VolatileTransactionManager.GetUnsavedModifiedProperties(entity).Count > 0)
            {
                using (new DatabaseConnectionScope(dbProvider))
                {
                    using (IDbCommand command = dbProvider.NewCommand())
                    {
                        try
                        {
                            SelectQuery query = CreateSelectQuery(entity.Handle, null);
                            command.CommandText = GetSqlRenderer().RenderSelect(query, command, dbProvider);

                            EntityIDataAccessor<T> entityDataAccessor = GetEntityIDataAccessor();

                            using (IDataReader dr = command.ExecuteReader())
                            {
                                entityDataAccessor.Init(dr, EntityConfiguration.TableMappingList, EntityConfiguration.MainTableMapping.PrimaryKeyList, dbProvider.UseDatabaseColumnTypes);
                                // An empty read means the row is gone, and the description says so
                                // instead of listing properties.
                                if (dr.Read())
                                {
                                    foreach (TableMappingConfiguration tableMappingConfiguration in EntityConfiguration.TableMappingList)
                                    {
                                        foreach (PropertyToColumnAssignmentConfiguration property in tableMappingConfiguration.PropertyToColumnAssignmentList)
                                        {
                                            object originalValue = VolatileTransactionManager.Current.GetOriginalPropertyValue(entity, property.Property);
                                            DataRow schemaRow = GetSchemaRowForField(tableMappingConfiguration.TableName, property.Column);
                                            object inEntity = entityDataAccessor.Get(entity, schemaRow, dbProvider);
                                            object inDatabase = dr[property.Column];

                                            bool hasChanged = false;
                                            // A null original and a database DBNull count as
                                            // equal. A null original against any other value
                                            // counts as changed.
                                            if (originalValue == null)
                                            {
                                                if (inDatabase is DBNull)
                                                {
                                                    continue;
                                                }

                                                hasChanged = true;
                                            }
                                            else if (!originalValue.Equals(inDatabase))
                                            {
                                                // Equals on boxed values is type-sensitive. An
                                                // original 3 and a database 4 of the same type give
                                                // a line with the entity value, the original and the
                                                // current value.
                                                hasChanged = true;
                                            }

                                            if (hasChanged)
                                            {
                                                // Each line starts with a newline, on top of
                                                // AppendLine, so properties are separated by a blank
                                                // line in the message.
                                                builder.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "\nProperty '{0}' changed: value in entity = {1}, original value in database {2}, current value in database = {3}", property.Property, inEntity, originalValue, inDatabase));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Uses entity.Handle.Value in the text, so the message names
                                    // the key that was searched.
                                    builder.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Entity with handle {0} does not exists any more in the database", entity.Handle.Value));
                                }
                            }
                        }
                        finally
                        {
                            // Avoids potential for memory leaks by clearing references to objects 
                            // used in this process.
                            SAParameterDisposer.DisposeSAParameters(command);
                        }
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Sets the new field values from database in read only optimistic locking 
        /// entity properties.
        /// </summary>
        /// <param name="entity">The inserted/created entity.</param>
        /// <param name="tableMappingConfiguration">The mapping configuration.</param>
        /// <param name="databaseProvider">The database provider.</param>
        private void SetNewValuesInReadOnlyOptimisticLockingProperties(
             T entity, 
             TableMappingConfiguration tableMappingConfiguration,
             IDatabaseProvider databaseProvider)
        {
            // Select over this one table only, without the joins of CreateSelectQuery.
            var query = new SelectQuery();
            var from = (FromClause)query.FromClause;

            FromTerm baseTable = FromTerm.Table(tableMappingConfiguration.TableName);
            from.BaseTable = baseTable;

            ICollection<PropertyToColumnAssignmentConfiguration> assignments 
                = tableMappingConfiguration.PropertyToColumnAssignmentDictionary.Values;

            var columnToReadFromDatabase 
                = new Collection<PropertyToColumnAssignmentConfiguration>();

            var primaryKeyColumnNames 
                = new List<string>(tableMappingConfiguration.PrimaryKeyList.Count);

            foreach (var primaryKeyAssignment in tableMappingConfiguration.PrimaryKeyList)
            {
                primaryKeyColumnNames.Add(primaryKeyAssignment.Column);
            }

            foreach (var assignment in assignments)
            {
                // Only read-only timestamp columns outside the key are read back. These are the
                // non-key columns the optimistic where clause compares.
                if (assignment.IsTimestamp && assignment.ReadOnly && 
                    !primaryKeyColumnNames.Contains(assignment.Column))
                {
                    query.Columns.Add(new SelectColumn(assignment.Column));
                    columnToReadFromDatabase.Add(assignment);
                }
            }

            // With no such column, no query runs at all.
            if (columnToReadFromDatabase.Count > 0)
            {
                // No connection scope is opened here; both callers call this inside their own
                // DatabaseConnectionScope.
                using (IDbCommand command = databaseProvider.NewCommand())
                {
                    try
                    {
                        // Restricted by the entity's current handle, so after an insert the key
                        // set just above has to be in place.
                        AddPrimaryKeyRestriction(query.WherePhrase, entity.Handle, tableMappingConfiguration);
                        command.CommandText = GetSqlRenderer().RenderSelect(query, command, databaseProvider);

                        using (IDataReader dr = command.ExecuteReader())
                        {
                            // With no matching row, nothing is set.
                            if (dr.Read())
                            {
                                IEntityData entityData = entity.Data;
                                foreach (PropertyToColumnAssignmentConfiguration assignment
                                     in columnToReadFromDatabase)
                                {
                                    // Values are written to the entity's data object by reflection
                                    // on the formatted property name. Properties without a setter
                                    // are skipped.
                                    string propertyName 
                                        = PropertyHelper.FormatDirectPropertyName(assignment.Property);
                                    System.Reflection.PropertyInfo propertyInfo 
                                        = entityData.GetType().GetProperty(propertyName);

                                    if (propertyInfo.CanWrite)
                                    {
                                        object valueFromDatabase = dr[assignment.Column];
                                        
                                        // The reader value is assigned without conversion, so its
                                        // type has to match the data property's type.
                                        propertyInfo.SetValue(entityData, valueFromDatabase, null);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Avoids potential for memory leaks by clearing references to objects 
                        // used in this process.
                        SAParameterDisposer.DisposeSAParameters(command);
                    }
                }
            }
        }

        private T CreateAndFillEntity(EntityIDataAccessor<T> entityDataAccessor)
        {
            // The pattern fails only when CreateEntity returns null, and that case is reported as
            // EntityNotFoundException.
            if (CreateEntity(entityDataAccessor) is T entity)
            {
                // Fills the entity from the reader's current row and ties it to this mapper's
                // context and provider name.
                entityDataAccessor.Set(entity, Context, DatabaseProviderName);
            }
            else
            {
                throw new EntityNotFoundException();
            }

            // OnLoaded runs once per materialised entity, while the caller's creation scope is
            // still open.
            OnLoaded(entity);
            return entity;
        }

        private static T CreateEntity(ObjectIDataAccessor<T> entityDataAccessor)
        {
            // Properties are reset after construction, so every one starts from its default before
            // the accessor fills it.
            var entity = entityDataAccessor.CreateEntity();
            SetPropertiesToDefaultValues(entity);
            return entity;
        }

        private static string HandleToString(IEntityHandle handle)
        {
            // Used only for exception messages. A null handle and a handle with a null value both
            // print as "null".
            string handleString = "null";
            if ((handle != null) && (handle.Value != null))
            {
                handleString = handle.Value.ToString();
            }

            return handleString;
        }

        private void GetPrimaryKeyInfo(IEnumerable<PropertyToColumnAssignmentConfiguration> primaryKeyList, string tableName, out bool isAutoIncrement, out bool isReadOnly, out Type primaryKeyType)
        {
            // Default values
            isAutoIncrement = false;
            isReadOnly = false;
            // Defaults that stay only if the loop sets nothing. An empty key list throws below.
            primaryKeyType = typeof(long);

            bool primaryKeyExists = false;
            foreach (PropertyToColumnAssignmentConfiguration assignment in primaryKeyList)
            {
                primaryKeyExists = true;
                DataRow schemaRow = GetSchemaRowForField(tableName, assignment.Column);
                // Each key column's schema row supplies the auto-increment flag, the provider's
                // read-only verdict and the .NET data type.
                isAutoIncrement = (bool)schemaRow[SchemaTableOptionalColumn.IsAutoIncrement];
                isReadOnly = DatabaseProvider.IsDatabaseFieldReadOnly(schemaRow, isAutoIncrement);
                primaryKeyType = (Type)schemaRow[SchemaTableColumn.DataType];

                // Stops at the first key column that is read-only or auto-increment, so that
                // column's flags and type are returned; otherwise the last column's values remain.
                // For example, keys A (plain int) and B (identity long) give isAutoIncrement true
                // and type long from B.
                if (isReadOnly | isAutoIncrement)
                {
                    return;
                }
                else
                {
                    primaryKeyExists = true;
                }
            }

            // Reached only when the key list was empty.
            if (!primaryKeyExists)
            {
                throw new System.InvalidOperationException("The entity doesn't have a primary key.");
            }
        }

        private DataRow GetSchemaRowForField(string tablename, string dbField)
        {
            DataTable tableSchema;
            // Every read and insert happens under the lock, so no thread reads the Dictionary
            // while another adds to it, and two threads never both fetch the schema.
            lock (_schemaTableCache)
            {
                if (!_schemaTableCache.TryGetValue(tablename, out tableSchema))
                {
                    // The schema comes from the entity's full select over all mapped tables, not
                    // from a query per table, so each table name's entry holds the columns of that
                    // joined select.
                    ISelectQuery query = CreateSelectQuery(null, null);
                    tableSchema = DatabaseProvider.GetSchemaTable(GetSqlRenderer().RenderSelect(query));
                    _schemaTableCache[tablename] = tableSchema;
                }
            }

            // For example, dbField Name gives the filter ColumnName='Name' on the schema table.
            string filter = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}='{1}'", SchemaTableColumn.ColumnName, dbField);
            DataRow[] rowSchemas = tableSchema.Select(filter);
            if (rowSchemas.Length == 0)
            {
                // no table or column mappings, e.g. for queries where the table name is renamed or the column name is aliased
                return null;
            }

            // With several matches the first schema row is used.
            return rowSchemas[0];
        }
        
        private void AddPrimaryKeyRestriction(IWhereClause whereClause, IEntityHandle handle, TableMappingConfiguration tableMappingConfiguration)
        {
            // Builds the same key terms as CreateDeleteQuery, added to a where clause supplied by
            // the caller. Values come from the handle in PrimaryKeyList order.
            ISqlRenderer renderer = GetSqlRenderer();
            int index = 0;
            foreach (PropertyToColumnAssignmentConfiguration assignment in tableMappingConfiguration.PrimaryKeyList)
            {
                string para = renderer.RenderParameter(assignment.Property);
                string key = assignment.Column;
                DataRow rowSchema = GetSchemaRowForField(tableMappingConfiguration.TableName, key);
                SqlExpression value = SqlExpression.Parameter(para, handle[index++], true, rowSchema);
                IWhereTerm equalTerm = WhereTerm.CreateCompare(SqlExpression.Field(assignment.Column), value, CompareOperator.Equal);
                whereClause.Terms.Add(equalTerm);
            }
        }

        private void AddOptimisticUpdateRestrictions(IWhereClause whereClause, IEntity entity, ObjectIDataAccessor<T> entityDataAccessor, TableMappingConfiguration mapping)
        {
            // Compares the table's timestamp and key columns with their original values, so the
            // update fails on zero rows if any of them changed in the database.
            IDictionary<string, PropertyToColumnAssignmentConfiguration> whereClauseColumns = BuildListOfColumnsToIncludeInWhereClause(mapping);

            BuildWhereClauseFromColumnList(whereClauseColumns, entity, entityDataAccessor, mapping, whereClause);
        }

        private static Dictionary<string, PropertyToColumnAssignmentConfiguration> BuildListOfColumnsToIncludeInWhereClause(TableMappingConfiguration mapping)
        {
            // Keyed by property name, so a key that is also a timestamp appears once. For example,
            // timestamp RowVersion and key Id give two terms, while a key Id marked as timestamp
            // gives one.
            var assignmentDictionary = new Dictionary<string, PropertyToColumnAssignmentConfiguration>();

            foreach (PropertyToColumnAssignmentConfiguration assignment in mapping.PropertyToColumnAssignmentList)
            {
                if (assignment.IsTimestamp)
                {
                    if (!assignmentDictionary.ContainsKey(assignment.Property))
                    {
                        assignmentDictionary.Add(assignment.Property, assignment);
                    }
                }
            }

            // Key columns are always added, so the optimistic update still targets one row even
            // when the table has no timestamp column.
            foreach (var pkAssignments in mapping.PrimaryKeyList)
            {
                if (!assignmentDictionary.ContainsKey(pkAssignments.Property))
                {
                    assignmentDictionary.Add(pkAssignments.Property, pkAssignments);
                }
            }

            return assignmentDictionary;
        }

        private void BuildWhereClauseFromColumnList(
            IDictionary<string, PropertyToColumnAssignmentConfiguration> assignments,
            IEntity entity, 
            ObjectIDataAccessor<T> entityDataAccessor,
            TableMappingConfiguration mapping,
            IWhereClause whereClause)
        {
            ISqlRenderer renderer = GetSqlRenderer();
            VolatileTransactionManager manager = VolatileTransactionManager.Current;
            // Original values exist only inside a transaction. Without one, an optimistic update
            // is refused before any term is built.
            if (manager == null)
            {
                throw new System.InvalidOperationException(Resources.ExceptionResources.EntityStateChangeOutsideTransaction);
            }

            foreach (PropertyToColumnAssignmentConfiguration assignment in assignments.Values)
            {
                // The Original_ prefix keeps these names apart from the SET parameters, which are
                // named after columns.
                string para = renderer.RenderParameter(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Original_{0}", assignment.Property));
                object propertyOriginalValue = manager.GetOriginalPropertyValue(entity, assignment.Property);
                object columnOriginalValue = GetColumnOriginalValue(assignment, entityDataAccessor, propertyOriginalValue);

                IWhereTerm comparisonTerm;
                // A null original becomes IS NULL, since an equality with NULL matches no row in
                // SQL.
                if (columnOriginalValue == null)
                {
                    comparisonTerm = WhereTerm.CreateIsNull(SqlExpression.Field(assignment.Column));
                }
                else
                {
                    string key = assignment.Column;
                    // The schema row gives the parameter the column's database type.
                    DataRow rowSchema = GetSchemaRowForField(mapping.TableName, key);
                    SqlExpression value = SqlExpression.Parameter(para, columnOriginalValue, true, rowSchema);
                    comparisonTerm = WhereTerm.CreateCompare(SqlExpression.Field(assignment.Column), value, CompareOperator.Equal);
                }

                whereClause.Terms.Add(comparisonTerm);
            }
        }

        private static object GetColumnOriginalValue(PropertyToColumnAssignmentConfiguration assignment, ObjectIDataAccessor<T> entityDataAccessor, object propertyOriginalValue)
        {
            object columnOriginalValue;
            IPropertyColumnTypeConverter converter = GetPropertyToColumnConverter(assignment, entityDataAccessor);
            // Without a converter, the property value is used as the column value. With one, the
            // original is converted to its column form first, so the comparison uses the value as
            // the column stores it.
            if (converter == null)
            {
                columnOriginalValue = propertyOriginalValue;
            }
            else
            {
                columnOriginalValue = converter.ConvertPropertyToColumn(propertyOriginalValue);
            }

            return columnOriginalValue;
        }

        private static IPropertyColumnTypeConverter GetPropertyToColumnConverter(PropertyToColumnAssignmentConfiguration assignment, ObjectIDataAccessor<T> entityDataAccessor)
        {
            // Found by property name in the accessor. A null converter means the property is
            // stored without conversion.
            return entityDataAccessor.PropertyAccessorsByPropertyName[assignment.Property].PropertyColumnTypeConverter;
        }


        /// <summary>
        /// Gets the one related entity as collection. This method also handle 0..1
        /// relations.<br/>
        /// If there is no realted entity in one relation, the method creates one. This
        /// is necessary, because we can't expect that the relation to other realted
        /// entities is a neccessary relation. If we <b>set</b> the related entity the
        /// entity have to create a related entity. Otherwise the user doesn't know any
        /// set method for this relation.
        /// </summary>
        /// <typeparam name="TRelated">Type of the entity, which should be returned.</typeparam>
        /// <param name="parentEntity">Entity that contains the collection of related entities.</param>
        /// <param name="relationInfo">Identifier of the related entity collection.</param>
        /// <returns>One related entity as collection.</returns>
        /// <exception cref="MultipleEntitiesFoundException">Thrown if the referenced related entity is defined as 1..1 and more than one entity is referenced.</exception>
        private static IRelatedEntityCollection<TRelated> GetOneRelatedEntityAsCollection<TRelated>(T parentEntity, IRelationInfo relationInfo) where TRelated : class, IEntity
        {
            IRelatedEntityCollection<TRelated> relatedEntities;

            // Get related entity collection from EntityCache, which contains all loaded realted entity
            // collections for current entity.
            if (parentEntity.RelatedEntitiesCache.ContainsKey(relationInfo))
            {
                // Uses as, so a cached collection of another element type yields null.
                relatedEntities = parentEntity.RelatedEntitiesCache[relationInfo] as IRelatedEntityCollection<TRelated>;
            }
            else
            {
                EntityContextHelper.IsEqualToEntityContextScope(parentEntity.Context);
                // Accessor for the related type; it loads the related entity and creates a new one
                // when a non-nullable relation is empty.
                var relatedEntityAccessor = new EntityAccessor<TRelated>();

                IRelationConfiguration c = ((EntityContext)parentEntity.Context).GetEntityConfiguration(parentEntity.GetType()).RelationList[relationInfo.Name];

                // Fill related entity collection
                switch (c.RelationMapping)
                {
                    case RelationMapping.Direct:
                        var directRelationConfiguration = (DirectRelationConfiguration)c;
                        var values = new List<object>();
                        foreach (string localKey in directRelationConfiguration.LocalKeys)
                        {
                            // Local key values are read by reflection from the parent's runtime
                            // type, and null values are dropped.
                            object value = TypeHelper.GetProperty(parentEntity.GetType(), localKey).GetValue(parentEntity, null);
                            if (value != null)
                            {
                                values.Add(value);
                            }
                        } 
                        var entities = new List<TRelated>(1);
                        // If every local key is null, no lookup runs. Otherwise the non-null
                        // values form the handle; for example, a local key AddressId of 12 loads
                        // the related entity whose key is 12.
                        if (values.Count > 0)
                        {
                            TRelated relatedEntity;

                            // an exception is raised when the query result has multiple results.
                            if (relatedEntityAccessor.TryLoad(new EntityHandle<TRelated>(values.ToArray()), out relatedEntity))
                            {
                                entities.Add(relatedEntity);
                            }
                        }

                        relatedEntities = new RelatedEntityCollection<TRelated>(entities, parentEntity, relationInfo, c);
                        break;

                    case RelationMapping.Indirect:
                        relatedEntities = GetIndirectRelatedEntityCollection<TRelated>(parentEntity, relationInfo, (IndirectRelationConfiguration)c);
                        // An indirect one-relation with more than one linked entity throws
                        // MultipleEntitiesFoundException.
                        if ((relatedEntities.Count >= 1) && (relatedEntities.Count > 1))
                        {
                            throw new MultipleEntitiesFoundException();
                        }

                        break;

                    default:
                        throw new ConfigurationErrorsException(Resources.ExceptionResources.UnknownRelationMapping);
                }

                // If collection is empty, and there can only be one ore zero entities. Then create one, because
                // if we have no entry in the collection we can't add any related entity. Add()
                // would raise an exception because collection is readonly.
                if ((relatedEntities.Count == 0) && (!c.IsNullable))
                {
                    // create related entity.
                    relatedEntities.Add(relatedEntityAccessor.New());
                }

                // Cached on first access, so a related entity created for an empty non-nullable
                // relation is kept and not created again.
                parentEntity.RelatedEntitiesCache.Add(relationInfo, relatedEntities);
            }

            // get current entity with new related entities, if this entity has some new related entities
            var relatedEntitiesFromManager = (IRelatedEntityCollection<TRelated>)GetRelatedEntitiesFromTransactionManager(parentEntity, relatedEntities);
            if (relatedEntitiesFromManager != null)
            {
                return relatedEntitiesFromManager;
            }

            return relatedEntities;
        }

        private static RelatedEntityCollection<TRelated> GetDirectRelatedEntityCollection<TRelated>(T parentEntity, IRelationInfo relationInfo, IRelationConfiguration relationConfiguration) where TRelated : class, IEntity
        {
            IEntityQuery query = new EntityQuery();
            var localKeys = relationConfiguration.LocalKeys;
            var foreignKeys = relationConfiguration.ForeignKeys;
            // Local and foreign keys pair by index. For example, LocalKeys [Id] and ForeignKeys
            // [CustomerId] select related entities whose CustomerId equals the parent's Id.
            // ForeignKeys needs at least as many entries as LocalKeys.
            for (int i = 0; i < localKeys.Count; i++)
            {
                object localValue = TypeHelper.GetProperty(parentEntity.GetType(), localKeys[i]).GetValue(parentEntity, null);
                query.WherePhrase.Terms.AddCompare(new FieldInfo(typeof(TRelated), foreignKeys[i]), CompareOperator.Equal, localValue);
            }

            return LoadRelatedEntities<TRelated>(parentEntity, relationInfo, query, relationConfiguration);
        }

        private static RelatedEntityCollection<TRelated> GetIndirectRelatedEntityCollection<TRelated>(T parentEntity, IRelationInfo relationInfo, IndirectRelationConfiguration relationConfiguration) where TRelated : class, IEntity
        {
            IEntityQuery query = new EntityQuery();

            var whereClause = new WhereClause();
            // The first loop links the indirection table to the related table:
            // IndirectionTable.ForeignKeys[i] must equal the related entity's ForeignKeys[i]
            // property.
            for (int i = 0; i < relationConfiguration.ForeignKeys.Count; i++)
            {
                if (relationConfiguration.IndirectionTable.ForeignKeys == null)
                {
                    throw new InvalidEntityConfigurationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Missing IndirectionTable.ForeignKeys for indirect table relation; Entity - '{0}'; relatedEntity - '{1}'", parentEntity, typeof(TRelated)));
                }

                string indirectTableForeignKey = relationConfiguration.IndirectionTable.ForeignKeys[i];
                if (string.IsNullOrEmpty(indirectTableForeignKey))
                {
                    throw new InvalidEntityConfigurationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Missing foreign key for indirect table relation; Entity - '{0}'; relatedEntity - '{1}'", parentEntity, typeof(TRelated)));
                }

                ((WhereTermCollection)whereClause.Terms).AddCompare(SqlExpression.Field(indirectTableForeignKey, FromTerm.Table(relationConfiguration.IndirectionTable.Name)), CompareOperator.Equal, new FieldInfo(typeof(TRelated), relationConfiguration.ForeignKeys[i]));
            }

            // The second loop restricts the indirection table to links of this parent:
            // IndirectionTable.LocalKeys[j] must equal the parent's value of LocalKeys[j].
            for (int localCounter = 0; localCounter < relationConfiguration.LocalKeys.Count; localCounter++)
            {
                string localKey = relationConfiguration.LocalKeys[localCounter];
                if (string.IsNullOrEmpty(localKey))
                {
                    throw new InvalidEntityConfigurationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Missing local property for indirect table relation; Entity - '{0}'; relatedEntity - '{1}'", parentEntity, typeof(TRelated)));
                }

                string indirectionTableLocalKey = relationConfiguration.IndirectionTable.LocalKeys[localCounter];
                if (string.IsNullOrEmpty(indirectionTableLocalKey))
                {
                    throw new InvalidEntityConfigurationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Missing local key for indirect table relation; Entity - '{0}'; relatedEntity - '{1}'", parentEntity, typeof(TRelated)));
                }

                var localValue = TypeHelper.GetProperty(parentEntity.GetType(), localKey).GetValue(parentEntity, null);
                ((WhereTermCollection)whereClause.Terms).AddCompare(SqlExpression.Field(indirectionTableLocalKey, FromTerm.Table(relationConfiguration.IndirectionTable.Name)), CompareOperator.Equal, localValue);
            }

            // Both sets of conditions form the condition of one inner join between the related
            // table and the indirection table. For example, a link table with ProductId and
            // OrderId loads the products whose link rows carry this parent's order key.
            query.FromClause.Join(
                JoinType.Inner,
                FromTerm.Table(typeof(TRelated)),
                FromTerm.Table(relationConfiguration.IndirectionTable.Name),
                whereClause);

            return LoadRelatedEntities<TRelated>(parentEntity, relationInfo, query, relationConfiguration);
        }

        private static RelatedEntityCollection<TRelated> LoadRelatedEntities<TRelated>(T parentEntity, IRelationInfo relationInfo, IEntityQuery query, IRelationConfiguration relationConfiguration) where TRelated : class, IEntity
        {
            var entityAccessor = new EntityAccessor<TRelated>();
            // The related entities are loaded at once through a new accessor of the related type
            // and wrapped with the parent and relation.
            return new RelatedEntityCollection<TRelated>(entityAccessor.LoadEntities(query), parentEntity, relationInfo, relationConfiguration);
        }

        /// <summary>Gets initialized entity data accessor</summary>
        /// <returns>Entity data accessor</returns>
        private EntityIDataAccessor<T> GetEntityIDataAccessor()
        {
            EntityIDataAccessor<T> entityAccessor;
            // Managed thread ids can be reused by later threads, and such a thread gets the
            // accessor already stored under that id.
            var threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            bool newEntityAccess = false;

            // Each thread gets its own accessor, because Init binds it to the reader currently in
            // use. Every read and insert happens under the lock, since other threads may write to
            // the Dictionary.
            lock (_entiyAccessorDictionary)
            {
                if (!_entiyAccessorDictionary.TryGetValue(threadId, out entityAccessor))
                {
                    entityAccessor = new EntityIDataAccessor<T>(Context);
                    _entiyAccessorDictionary.Add(threadId, entityAccessor);
                    newEntityAccess = true;
                }
            }

            // Initialization runs outside the lock, so a schema query doesn't block other threads.
            // Only the thread that created the accessor initializes it.
            if (newEntityAccess)
            {
                InitEntityAccessor(entityAccessor);
            }

            return entityAccessor;
        }

        /// <summary>Initializes the entity configuration.</summary>
        /// <param name="entityDataAccessor">The entity data accessor.</param>
        private void InitEntityAccessor(ObjectIDataAccessor<T> entityDataAccessor)
        {
            // Skipped when the accessor already reports Initialized, so the schema query runs at
            // most once per accessor.
            if (!entityDataAccessor.Initialized)
            {
                var dbProvider = DatabaseProvider;
                using (new DatabaseConnectionScope(dbProvider))
                {
                    using (IDbCommand command = dbProvider.NewCommand())
                    {
                        try
                        {
                            ISelectQuery query = CreateSelectQuery(null, null);

                            // For PostgreSQL (that's some dirty hack to avoid a nasty bug in PostgreSQL!!!)
                            if (this.DatabaseProvider.ProviderFactoryName.Equals("Npgsql", StringComparison.OrdinalIgnoreCase))
                            {
                                // For Npgsql the select gets the condition 1 IN (0), which no row
                                // satisfies, so the reader returns metadata without data rows.
                                query.WherePhrase.Terms.Add(WhereTerm.CreateIn(
                                    SqlExpression.Number(1),
                                    new SqlConstantCollection { new SqlConstant(0) }));
                            }

                            command.CommandText = GetSqlRenderer().RenderSelect(query);

                            _log.Trace("ExecuteReader(CommandBehavior.KeyInfo)");
                            // CommandBehavior.KeyInfo asks the provider to include primary key
                            // information with the column metadata that Init reads.
                            using (IDataReader dr = command.ExecuteReader(CommandBehavior.KeyInfo))
                            {
                                var entityConfiguration = EntityConfiguration;
                                entityDataAccessor.Init(dr, entityConfiguration.TableMappingList, entityConfiguration.MainTableMapping.PrimaryKeyList, dbProvider.UseDatabaseColumnTypes);
                                dr.Close();
                            }
                        }
                        catch (TypeConverterException)
                        {
                            // Type converter errors pass through unwrapped. Other errors are
                            // wrapped, and the two PostgreSQL authentication failures become a
                            // fixed message.
                            throw;
                        }
                        catch (Exception e)
                        {
                            if (e.Message.Contains("28P01"))
                            {
                                throw new EntityStorageException("Invalid username or password for PostgreSQL connection.");
                            }
                            else if (e.Message.Contains("Passwort-Authentifizierung"))
                            {
                                throw new EntityStorageException("Invalid username or password for PostgreSQL connection.");
                            }
                            else
                            {
                                throw new EntityStorageException(e.ToString(), e, command);
                            }
                        }
                        finally
                        {
                            // Avoids potential for memory leaks by clearing references to objects 
                            // used in this process.
                            SAParameterDisposer.DisposeSAParameters(command);
                        }
                    }
                }

                // Raised only when the schema query actually ran.
                OnSelectExecuted(Context.Name, DatabaseProvider.Name);
            }
        }

        /// <summary>
        /// Sets the additional handle information.
        /// </summary>
        /// <param name="newHandle">The new handle.</param>
        private void SetAdditionalHandleInformation(IEntityHandle<T> newHandle)
        {
            // A null handle is accepted and left alone; InternalInsert then expects the id to come
            // back from the database.
            if (newHandle != null)
            {
                if (newHandle is EntityBaseHandle entityHandleBase)
                {
                    entityHandleBase.Context = Context;
                    entityHandleBase.DatabaseProviderName = DatabaseProviderName;
                }
                else
                {
                    // Handles must derive from EntityBaseHandle so that context and provider name
                    // can be attached; any other handle type is refused.
                    throw new InvalidOperationException(Resources.ExceptionResources.CustomEntityHandlesAreNotAllowed);
                }
            }
        }

        /// <summary>
        /// Merges the realted entities collections from EntityCache and
        /// TransactionManager.
        /// </summary>
        private static IRelatedEntityCollection GetRelatedEntitiesFromTransactionManager(T parentEntity, IRelatedEntityCollection relatedEntities)
        {
            // A null getter means the transaction manager has no collection versions to offer, and
            // callers fall back to the cached collection.
            VolatileTransactionManager.CollectionPropertyGetter del = VolatileTransactionManager.GetCollectionPropertyGetter();

            // If we have found some post actions or we are in a nested transaction, then the user has changed some values, therefore we
            // change to return the entity data object from the transaction manager.
            if (del != null)
            {
                // get current related entity collection from transaction
                return (IRelatedEntityCollection)del(parentEntity, relatedEntities.RelationInfo.Name, relatedEntities).Value;
            }

            // A null result tells callers to use the collection they passed in.
            return null;
        }

        /// <summary>
        /// Set all properties to default value.
        /// </summary>
        /// <param name="entity">Newly created entity.</param>
        private static void SetPropertiesToDefaultValues(T entity)
        {
            // Looks up a non-public instance method named ResetAllProperties on the runtime type
            // and calls it with no arguments. Types without that method are left unchanged.
            System.Reflection.MethodInfo m = entity.GetType().GetMethod("ResetAllProperties", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (m != null)
            {
                m.Invoke(entity, new object[0]);
            }
        }

        /// <summary>
        /// Save all related entities through all RelatedEntityCollections.
        /// </summary>
        /// <param name="entity">The parent entity, which has all related collections.</param>
        /// <param name="alreadySavedRelatedEntities">Already saved related entities.</param>
        private static void SaveAllRelatedEntities(T entity, IList<IEntity> alreadySavedRelatedEntities)
        {
            // Only collections in the parent's cache are visited, so relations never read through
            // the mapper are not saved. Collections without a transaction-manager version are
            // skipped.
            foreach (IRelatedEntityCollection relatedEntities in entity.RelatedEntitiesCache.Values)
            {
                IRelatedEntityCollection relatedEntitiesFromManager = GetRelatedEntitiesFromTransactionManager(entity, relatedEntities);
                if (relatedEntitiesFromManager != null)
                {
                    relatedEntitiesFromManager.PerformSaveAction(alreadySavedRelatedEntities);
                }
            }
        }

        private void SaveDirectRelatedEntities(T parentEntity, IList<IEntity> alreadySavedRelatedEntities)
        {
            // first save all direct relations
            foreach (IRelatedEntityCollection relatedEntities in parentEntity.RelatedEntitiesCache.Values)
            {
                var relatedEntitiesFromManager = GetRelatedEntitiesFromTransactionManager(parentEntity, relatedEntities);
                if (relatedEntitiesFromManager != null)
                {
                    // Selects direct relations whose local keys don't include the parent's primary
                    // key. These are written before the parent, while the rest wait for
                    // SaveAllRelatedEntities.
                    if ((relatedEntitiesFromManager.RelationConfiguration is DirectRelationConfiguration) && (!IsParentsPrimaryKeyContainedInRelation(relatedEntitiesFromManager.RelationConfiguration)))
                    {
                        relatedEntitiesFromManager.PerformSaveAction(alreadySavedRelatedEntities);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes direct related entities.
        /// </summary>
        /// <param name="entity">The entity which is deleted.</param>
        /// <param name="alreadyHandledEntities">The already handled (mark deleted) entities.</param>
        private void DeleteDirectRelatedEntities(T entity, IList<IEntity> alreadyHandledEntities)
        {
            foreach (IRelatedEntityCollection relatedEntities in entity.RelatedEntitiesCache.Values)
            {
                // The opposite choice from SaveDirectRelatedEntities: direct relations whose local
                // keys include the parent's key get their delete action before the parent's rows
                // are removed. The cached collections are used directly, not the transaction
                // manager's versions.
                if ((relatedEntities.RelationConfiguration is DirectRelationConfiguration) && IsParentsPrimaryKeyContainedInRelation(relatedEntities.RelationConfiguration))
                {
                    relatedEntities.PerformDeleteAction(alreadyHandledEntities);
                }
            }
        }

        private static void DeleteIndirectRelatedEntities(T entity, IList<IEntity> alreadyHandledEntities)
        {
            foreach (IRelatedEntityCollection relatedEntities in entity.RelatedEntitiesCache.Values)
            {
                // Every indirect relation of the parent is handled before the parent's rows are
                // deleted.
                if (relatedEntities.RelationConfiguration is IndirectRelationConfiguration)
                {
                    relatedEntities.PerformDeleteAction(alreadyHandledEntities);
                }
            }
        }

        private static void DeleteAllRelatedEntities(T entity, IList<IEntity> alreadyDeletedEntities)
        {
            foreach (IRelatedEntityCollection relatedEntities in entity.RelatedEntitiesCache.Values)
            {
                // Every cached collection gets the delete action again, including those handled in
                // the earlier passes, now with a list that contains the parent.
                relatedEntities.PerformDeleteAction(alreadyDeletedEntities);
            }
        }

        private bool IsParentsPrimaryKeyContainedInRelation(IRelationConfiguration relationConfiguration)
        {
            // True when any local key of the relation names one of the entity's primary key
            // properties. For example, LocalKeys [Id] with key Id gives true, and LocalKeys
            // [AddressId] gives false.
            var list = new List<string>(relationConfiguration.LocalKeys);
            foreach (var pkName in EntityConfiguration.PrimaryKeyProperties)
            {
                if (list.Contains(pkName))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool EntityNeedsToBeSaved(T entity, ICollection<IEntity> alreadySavedRelatedEntities)
        {
            // An entity is skipped when it is already in the list or is marked for deletion in the
            // current transaction.
            return !alreadySavedRelatedEntities.Contains(entity) && (!VolatileTransactionManager.IsMarkedToDelete(entity));
        }
    }
}
