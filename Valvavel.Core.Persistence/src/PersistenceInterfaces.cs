using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Transactions;
using System.Xml;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
/// <summary>
/// A connection to one database through its ADO.NET provider, as DatabaseProvider implements it.
/// </summary>
public interface IDatabaseProvider : IDisposable
{
	ISqlRenderer GetSqlRenderer(IEntityContext context, ColumnAliasMode columnAliasMode);
	IDatabaseProvider Clone();
	string Name { get; }
	int ConnectionOpenCount { get; }
	void BeginTransaction();
	void Commit();
	void Rollback();
	void EnlistTransaction(Transaction transaction);
	string BuildInsertStatementWihIdentityStatement(string commandText, Collection<PropertyToColumnAssignmentConfiguration> primaryKeyList);
	IDbCommand NewCommand();
	IDbDataParameter CreateParameter(IDbCommand command, string parameterName, object value, DataRow schemaInfo);
	IDbDataParameter CreateParameter(IDbCommand command, string name, Object value, DbType type, Int32 size, ParameterDirection direction);
}

public interface IObjectManager : IDisposable
{
	Type EntityType { get; }
	IMapper Mapper { get; }
	IEntityContext Context { get; }
}

public interface IDatabaseManager
{
	IDatabaseProvider DatabaseProvider { get; }
	string DatabaseProviderName { get; set; }
	void BeginTransaction();
	void Commit();
	void Rollback();
}

/// <summary>
/// The entity type independent part of an entity manager, used where the type is known only at run time.
/// </summary>
public interface IEntityManager : IObjectManager, IDatabaseManager
{
	void Save(IEntity entity);
	void Delete(IEntity entity);
	void Delete(IEntityHandle handle);
}

public interface IEntityManager<T> : IEntityManager where T : class, IEntity
{
	event EventHandler<EntityNewEventArgs<T>> NewedEvent;
	event EventHandler<EntityLoadEventArgs<T>> LoadedEvent;
	event EventHandler<EntitySaveEventArgs<T>> SavingEvent;
	event EventHandler<EntitySaveEventArgs<T>> SavedEvent;
	event EventHandler<EntityDeleteEventArgs<T>> DeletingEvent;
	event EventHandler<EntityDeleteEventArgs<T>> DeletedEvent;
	T New();
	bool Exists(IEntityHandle<T> handle);
	bool TryLoad(IEntityHandle<T> handle, out T entity);
	T Load(IEntityHandle<T> handle);
	bool TryLoadEntity(IEntityQuery query, out T entity);
	T LoadEntity(IEntityQuery query);
	void LoadEntities(ICollection<T> entityCollection, IEntityQuery query);
	void Save(T entity);
	void Save(T entity, IList<IEntity> alreadySavedRelatedEntities);
	void Delete(T entity);
	void Delete(T entity, IList<IEntity> alreadyDeletedEntities);
	void Delete(IEntityHandle<T> handle);
	int Count(IEntityQuery query);
	void RegisterKeyGenerator(IKeyGenerator<T> keyGenerator);
	IRelatedEntityCollection<TRelated> GetRelatedEntityCollection<TRelated>(T parentEntity, IRelationInfo relation) where TRelated : class, IEntity;
	TRelated GetRelatedEntity<TRelated>(T parentEntity, IRelationInfo relation) where TRelated : class, IEntity;
	void SetRelatedEntity<TRelated>(T parentEntity, IRelationInfo relationInfo, TRelated value) where TRelated : class, IEntity;
}

public interface IEntityAccessor<T> where T : class, IEntity
{
	event EventHandler<EntityNewEventArgs<T>> NewedEvent;
	event EventHandler<EntityLoadEventArgs<T>> LoadedEvent;
	event EventHandler<EntitySaveEventArgs<T>> SavingEvent;
	event EventHandler<EntitySaveEventArgs<T>> SavedEvent;
	event EventHandler<EntityDeleteEventArgs<T>> DeletingEvent;
	event EventHandler<EntityDeleteEventArgs<T>> DeletedEvent;
	T New();
	bool Exists(IEntityHandle<T> handle);
	bool TryLoad(IEntityHandle<T> handle, out T entity);
	T Load(IEntityHandle<T> handle);
	T LoadById<THandle>(THandle id) where THandle : struct;
	bool TryLoadEntity(IEntityQuery query, out T entity);
	T LoadEntity(IEntityQuery query);
	IList<T> LoadEntities(IEntityHandleCollection<T> handles);
	void LoadEntities(ICollection<T> entityCollection, IEntityHandleCollection<T> handles);
	IList<T> LoadEntities();
	IList<T> LoadEntities(IEntityQuery query);
	void LoadEntities(ICollection<T> entityCollection);
	void LoadEntities(ICollection<T> entityCollection, IEntityQuery query);
	IPagedEntityCollection<T> LoadEntities(IEntityQuery entityQuery, int pageSize);
	void Delete(IEntityHandle<T> handle, params IEntityHandle<T>[] handles);
	void DeleteById<THandle>(THandle id, params THandle[] ids) where THandle : struct;
	void Delete(T entity, params T[] entities);
	int Count(IEntityQuery query);
}

public interface IQueryEntityManager<T> : IObjectManager, IDatabaseManager where T : class, IQueryEntity
{
	bool TryLoadEntity(ISqlParameterCollection queryParameters, out T entity);
	bool TryLoadEntity(ISqlParameterCollection queryParameters, ISelectInfo namedSelect, out T entity);
	T LoadEntity(ISqlParameterCollection queryParameters);
	T LoadEntity(ISqlParameterCollection queryParameters, ISelectInfo namedSelect);
	IQueryEntityCollection<T> GetEntityReader(ISqlParameterCollection queryParameters);
	IQueryEntityCollection<T> GetEntityReader(ISqlParameterCollection queryParameters, ISelectInfo namedSelect);
	void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters);
	void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, ISelectInfo namedSelect);
	void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, IQueryEntityPagingParameters query);
	int Count(ISelectInfo namedSelect, ISqlParameterCollection queryParameters);
	int Count(IQueryEntityPagingParameters query, ISqlParameterCollection queryParameters);
}

public interface IGenericQueryEntityManager<T> : IObjectManager, IDatabaseManager where T : class, IGenericQueryEntity
{
	bool TryLoadEntity(ISelectQuery query, out T entity);
	T LoadEntity(ISelectQuery query);
	IQueryEntityCollection<T> GetEntityReader(ISelectQuery query);
	void LoadEntities(ICollection<T> entityCollection, ISelectQuery query);
	int Count(ISelectQuery query);
}

public interface IActionManager<T> : IObjectManager, IDatabaseManager where T : class, IAction
{
	int Execute(ICommandInfo commandInfo, ISqlParameterCollection parameters);
	void Execute(IStoredProcedureInfo storedProcedureInfo, ISqlParameterCollection parameters);
}

/// <summary>
/// Holds the entity contexts read from the context files.
/// </summary>
public interface IContextManager : IDisposable
{
	IEntityContext Default { get; }
	bool IsInitialized { get; }
	void Initialize(ContextFileInitMode initMode, params string[] customContextFiles);
	void Initialize(ContextFileInitMode initMode, params Stream[] customContextFiles);
	void Initialize(ContextFileInitMode initMode, params XmlDocument[] customContextFiles);
	IEntityContext GetContext(string contextName);
	IEntityContext CloneContext(string contextName);
	IDictionary<string, IEntityContext> CreateDetachedEntityContexts(string contextFileName);
	IDictionary<string, IEntityContext> CreateDetachedEntityContexts(XmlDocument xmlContextFile);
	IDictionary<string, IEntityContext> CreateDetachedEntityContexts(Stream contextFile);
}

public interface IRelatedEntityCollection : IStateSaveable, IEnumerable
{
	IRelationInfo RelationInfo { get; }
	IRelationConfiguration RelationConfiguration { get; }
	void PerformSaveAction(IList<IEntity> alreadySavedRelatedEntities);
	void PerformDeleteAction(IList<IEntity> alreadyDeletedEntities);
	void AcceptChanges();
}

public interface IRelatedEntityCollection<T> : IRelatedEntityCollection, IList<T> where T : class, IEntity
{
}

public interface IPagedEntityCollection<T> : IList<T> where T : class, IEntity
{
	int PageCount { get; }
	event EventHandler<EntityCacheResetEventArgs> ResetEntityCache;
	event EventHandler<EntityCacheResetEventArgs> ResettingEntityCache;
	void ResetCache();
}

public interface IEntityPager<T> : IEnumerable<IList<T>> where T : class
{
	int Count { get; }
	int CurrentPage { get; }
	bool HasMorePages { get; }
	int PageCount { get; }
	int PageSize { get; set; }
	IList<T> FirstPage();
	IList<T> LastPage();
	IList<T> LoadPage(int pageNumber);
	IList<T> MoveTo(int pageNumber);
	IList<T> NextPage();
	IList<T> PreviousPage();
}

/// <summary>
/// Identifies one stored entity by its key values.
/// </summary>
public interface IEntityHandle
{
	Type EntityType { get; }
	object Value { get; }
	object this[int index] { get; }
	IEntityContext Context { get; }
	string DatabaseProviderName { get; }
}

public interface IEntityHandle<T> : IEntityHandle where T : class, IEntity
{
}

public interface IEntityHandleCollection<T> : IList<IEntityHandle<T>> where T : class, IEntity
{
}

public interface IFieldInfo
{
	Type ParentType { get; }
	string ParentTypeName { get; }
	string MemberName { get; }
	string FullMemberName { get; }
}

public interface IParameterInfo
{
	string Name { get; }
	bool IsRendered { get; }
	DataRow SchemaRow { get; }
}

public interface ISqlParameter
{
	string Name { get; }
	object Value { get; }
	IParameterInfo ParameterInfo { get; }
}

public interface ISqlParameterCollection : IList<ISqlParameter>
{
	ISqlParameter this[IParameterInfo parameterInfo] { get; }
}

public interface ISelectInfo
{
	string Name { get; }
}

public interface IRelationInfo
{
	string Name { get; }
}

public interface ICommandInfo
{
	string Name { get; }
}

public interface IStoredProcedureInfo
{
	string Name { get; }
}

public interface ILockErrorInfo
{
	LockErrorReason ErrorReason { get; }
	ICollection<ILockInfo> LockInfos { get; }
}

public interface IGenericQueryEntity
{
	object this[IFieldInfo fieldInfo] { get; }
	object this[int propertyPosition] { get; }
	IEnumerable<string> Members { get; }
	int NumberOfProperties { get; }
	IEntityContext Context { get; }
}

/// <summary>
/// A persistent object. Its values live in Data, an implementation of the entity's nested IData
/// interface that the mapper generates; Handle identifies the stored row.
/// </summary>
public interface IEntity : IEntityDataHandler
{
	IEntityHandle Handle { get; }
	IEntityContext Context { get; }
	IDictionary<IRelationInfo, IRelatedEntityCollection> RelatedEntitiesCache { get; }
}
/// <summary>
/// A named unit of database access with its database providers.
/// </summary>
public interface IEntityContext : IDisposable
{
	string Name { get; }
	Guid Id { get; }
	bool IsDefault { get; }
	DateTimeKind DateTimeRepresentation { get; }
	IEnumerable<string> ProviderNames { get; }
	IDatabaseProvider GetProviderInstance(string providerName);
	void SetProviderInstance(IDatabaseProvider provider);
}
/// <summary>
/// A read-only object filled from a configured query.
/// </summary>
public interface IQueryEntity : IQueryEntityDataHandler
{
}

/// <summary>
/// Holds the generated data object of an entity.
/// </summary>
public interface IEntityDataHandler
{
	IEntityData Data { get; set; }
}

/// <summary>
/// Holds the generated data object of a query entity.
/// </summary>
public interface IQueryEntityDataHandler
{
	IQueryEntityData Data { get; set; }
}

/// <summary>
/// Implemented by the generated data objects: the handle of the row they were loaded from.
/// </summary>
public interface IEntityHandleProvider
{
	IEntityHandle Handle { get; }
}

/// <summary>
/// Implemented by the generated data objects: whether and which properties were changed.
/// </summary>
public interface IModifiedFlagProvider
{
	bool IsModified { get; }
	IList<string> ModifiedProperties { get; }
}
/// <summary>
/// A value whose state the volatile transaction manager saves and restores.
/// </summary>
public interface IStateSaveable
{
	TransactionStateHolder GetState();
	void SetState(TransactionStateHolder stateHolder);
}
public interface ITypeConverterManager
{
	void Initialize();
}
/// <summary>
/// Query results read row by row from an open reader; dispose it to release the connection.
/// </summary>
public interface IQueryEntityCollection<T> : IEnumerable<T>, IEnumerator<T> where T : class
{
}

/// <summary>
/// Gives the open reader behind a query result collection.
/// </summary>
public interface IQueryObjectResultReader
{
	IDataReader QueryResult { get; }
}
/// <summary>
/// Base of an entity's nested IData interface, whose properties are the mapped values.
/// </summary>
public interface IEntityData
{
}

/// <summary>
/// Base of a query entity's nested IData interface.
/// </summary>
public interface IQueryEntityData
{
}
public interface IAction {}
/// <summary>
/// A lock that stands in the way of another.
/// </summary>
public interface ILockInfo
{
	ILockHandle LockHandle { get; }
}
}

namespace Valvavel.Core.Persistence.SqlQuery
{
public interface IWhereTerm {}
public interface ISqlExpression {}
/// <summary>
/// An insert sets its columns through update terms, like an update.
/// </summary>
public interface IInsertQuery : IUpdateQuery
{
}
public interface IUpdateTermCollection : IList<IUpdateTerm> {}
public interface ICaseTermCollection : IList<ICaseTerm> {}
public interface ISqlUnionItemCollection : IList<ISqlUnionItem> {}
public interface ISqlConstantCollection : IList<ISqlConstant> {}
public interface IJoinCollection : IList<IJoin> {}
}
