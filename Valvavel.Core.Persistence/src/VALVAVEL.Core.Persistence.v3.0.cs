/*
 * Declares only contracts for an entity persistence layer: enums, interfaces and delegates, with
 * no method bodies, so all behavior lives in the types that implement them. The SqlQuery namespace
 * is the shared query model. Clauses, terms and paging values are composed into IEntityQuery or
 * ISelectQuery objects, and the same objects are accepted by the mapper interfaces for loading and
 * counting and by ISqlRenderer for producing command text. The manager factories hand out typed
 * managers scoped by nothing, by an IEntityContext, or by a context string. There are no fields
 * here, so nothing holds shared state.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Data;
using System.Security.Cryptography;
using System.Configuration;
using System.Transactions;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Data.Common;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using System.Data.SqlClient;

namespace Valvavel.Core.Persistence
{
public enum LockErrorReason
{
	/// <summary>
	/// Every member has an explicit number, so reordering members keeps their values. Changing a
	/// number alters any value already stored or compared as an integer. None is 0, which makes it
	/// the value of an unset field of this type.
	/// </summary>
	None = 0, InvalidHandle = 1, NotSupported = 2, DatabaseFault = 3, AccessDenied = 4, ConflictingLock = 5
}

public enum LockingMode
{
	/// <summary>
	/// A field of this type that is never assigned reads as None, because that member is 0.
	/// </summary>
	None = 0, Optimistic = 1
}

public enum TransactionCreationMode
{
	Lazy = 0, Immediate = 1
}
}

namespace Valvavel.Core.Persistence.Configuration
{
[Serializable]
public enum Cardinality
{
	OneToOne = 0, OneToMany = 1
}

/// <summary>
/// The contract includes INotifyPropertyChanged, so implementers are expected to raise
/// PropertyChanged when a settable property changes. LocalKeys and ForeignKeys have no setter, so
/// callers change their contents instead of replacing the lists. They sit alongside the
/// single-valued LocalKey and ForeignKey.
/// </summary>
public interface IRelationConfiguration : INotifyPropertyChanged
{
	// Property Name
	String Name { get; set; }
	// Property ForeignEntityTypeName
	String ForeignEntityTypeName { get; set; }
	// Property Cardinality
	Cardinality Cardinality { get; set; }
	// Property RelationMapping
	RelationMapping RelationMapping { get; set; }
	// Property RemoveChildAction
	RelationAction RemoveChildAction { get; set; }
	// Property DeleteParentAction
	RelationAction DeleteParentAction { get; set; }
	// Property LocalKey
	String LocalKey { get; set; }
	// Property ForeignKey
	String ForeignKey { get; set; }
	// Property IsNullable
	Boolean IsNullable { get; set; }
	// Property CascadeLocks
	Boolean CascadeLocks { get; set; }
	// Property LocalKeys
	IList<String> LocalKeys { get; }
	// Property ForeignKeys
	IList<String> ForeignKeys { get; }

}

[Serializable]
public enum RelationAction
{
	/// <summary>
	/// The same action set is used for both RemoveChildAction and DeleteParentAction on
	/// IRelationConfiguration.
	/// </summary>
	NoAction = 0, SetDefault = 1, SetNull = 2, Delete = 3
}

[Serializable]
public enum RelationMapping
{
	Direct = 0, Indirect = 1
}
}

namespace Valvavel.Core.Persistence.Runtime
{
public enum ColumnAliasMode
{
	None = 0, ColumnName = 1, GenericQuery = 2
}

/// <summary>
/// Delegates declared without a modifier are internal, so they can be used only within this
/// assembly.
/// </summary>
delegate object ConstructorWithIEntityContext(IEntityContext context);

/// <summary>
/// This matches the shape of IDataRecord getters such as GetInt32(int), so a method group like
/// reader.GetInt32 binds to DataReaderGetMethod&lt;Int32&gt; without a wrapper.
/// </summary>
delegate TDbColumnType DataReaderGetMethod<TDbColumnType>(Int32 columnOrdinal);

delegate object DefaultConstructor(object entity);

/// <summary>
/// Each factory below follows the same three-overload pattern: no scope, an IEntityContext, or a
/// context string. The generic constraint ties the returned manager to one kind of model type.
/// </summary>
public interface IActionManagerFactory
{
	IActionManager<T> GetManager<T>()
		where T : class, IAction;
	IActionManager<T> GetManager<T>(IEntityContext context)
		where T : class, IAction;
	IActionManager<T> GetManager<T>(String context)
		where T : class, IAction;
}

public interface IActionMapper : IMapper, IDisposable
{
	/// <summary>
	/// The command overload returns an Int32, while the stored procedure overload returns nothing,
	/// so callers get a count only from the command form.
	/// </summary>
	Int32 Execute(ICommandInfo commandInfo, ISqlParameterCollection parameters);
	void Execute(IStoredProcedureInfo storedProcedureInfo, ISqlParameterCollection parameters);
}

interface ICompletable
{
	// Property Completed
	Boolean Completed { get; }

}

public interface IEntityManagerFactory : IDisposable
{
	IEntityManager<T> GetManager<T>()
		where T : class, IEntity;
	IEntityManager<T> GetManager<T>(IEntityContext context)
		where T : class, IEntity;
	IEntityManager<T> GetManager<T>(String context)
		where T : class, IEntity;
}

/// <summary>
/// Save and Delete take a list owned by the caller as well as the target. A caller working through
/// several related entities can pass the same list to each call. TryLoad reports a miss through its
/// bool result instead of by exception, which sets it apart from Load.
/// </summary>
public interface IEntityMapper<T> : IMapper, IDisposable
	where T : class, IEntity
{
	event EventHandler<DataAccessEventArgs> SelectExecuted;
	T New();
	Boolean Exists(IEntityHandle<T> handle);
	T Load(IEntityHandle<T> handle);
	bool TryLoad(IEntityHandle<T> handle, out T entity);
	void LoadEntities(ICollection<T> entityCollection, Valvavel.Core.Persistence.SqlQuery.IEntityQuery query);
	void Save(T entity, IList<IEntity> alreadySavedRelatedEntities);
	void Delete(T entity, IList<IEntity> alreadyDeletedEntities);
	void Delete(IEntityHandle<T> handle);
	Int32 Count(Valvavel.Core.Persistence.SqlQuery.IEntityQuery query);
	/// <summary>
	/// The related type is constrained separately from T, so one mapper can serve relations to any
	/// entity type. Which relation is meant comes from the IRelationInfo argument.
	/// </summary>
	IRelatedEntityCollection<TRelated> GetRelatedEntityCollection<TRelated>(T parentEntity, IRelationInfo relationInfo)
		where TRelated : class, IEntity;
	TRelated GetRelatedEntity<TRelated>(T parentEntity, IRelationInfo relationInfo)
		where TRelated : class, IEntity;
	void SetRelatedEntity<TRelated>(T parentEntity, IRelationInfo relationInfo, TRelated value)
		where TRelated : class, IEntity;
}

public interface IGenericQueryEntityManagerFactory : IDisposable
{
	/// <summary>
	/// Unlike the other factories, every overload here also takes an ISelectQuery, so a manager is
	/// bound to one query when it is created.
	/// </summary>
	IGenericQueryEntityManager<T> GetManager<T>(Valvavel.Core.Persistence.SqlQuery.ISelectQuery query)
		where T : class, IGenericQueryEntity;
	IGenericQueryEntityManager<T> GetManager<T>(IEntityContext context, Valvavel.Core.Persistence.SqlQuery.ISelectQuery query)
		where T : class, IGenericQueryEntity;
	IGenericQueryEntityManager<T> GetManager<T>(String context, Valvavel.Core.Persistence.SqlQuery.ISelectQuery query)
		where T : class, IGenericQueryEntity;
}

public interface IGenericQueryEntityMapper<T> : IMapper, IDisposable
	where T : class, IGenericQueryEntity
{
	/// <summary>
	/// GetEntityReader returns a collection of its own, while LoadEntities fills a collection the
	/// caller supplies.
	/// </summary>
	IQueryEntityCollection<T> GetEntityReader(Valvavel.Core.Persistence.SqlQuery.ISelectQuery select);
	void LoadEntities(ICollection<T> entityCollection, Valvavel.Core.Persistence.SqlQuery.ISelectQuery selectQuery);
	Int32 Count(Valvavel.Core.Persistence.SqlQuery.ISelectQuery selectQuery);
}

public interface IKeyGenerator<T>
	where T : class, IEntity
{
	IEntityContext Context { get; }

	void OnBeforeGetNewId();
	void OnAfterGetNewId();
	/// <summary>
	/// The new key comes back as a typed handle. The inputs are the entity, its primary-key column
	/// assignments and a table name.
	/// </summary>
	IEntityHandle<T> GetNewId(T entity, IList<Valvavel.Core.Persistence.Configuration.PropertyToColumnAssignmentConfiguration> primaryKeyList, String table);
}

public interface ILockManager
{
	IEntityContext EntityContext { get; set; }

	/// <summary>
	/// Lock overloads return void and TryLock overloads return bool, so a caller picks between
	/// exception-style and result-style failure. Retries and timeout always travel together.
	/// LockErrorReason lists the reasons a lock can fail.
	/// </summary>
	void Lock(ILockHandle handle, Int32 retries, TimeSpan timeout);
	void Lock(ILockHandle handle);
	void Lock(ILockHandle handle, LockManagerOptions options);
	void Lock(IEnumerable<ILockHandle> handles, Int32 retries, TimeSpan timeout);
	void Lock(IEnumerable<ILockHandle> handles, LockManagerOptions options);
	void Lock(IEnumerable<ILockHandle> handles);
	bool TryLock(ILockHandle handle, Int32 retries, TimeSpan timeout);
	bool TryLock(ILockHandle handle);
	bool TryLock(IEnumerable<ILockHandle> handles, Int32 retries, TimeSpan timeout);
	bool TryLock(IEnumerable<ILockHandle> handles);
	void Unlock(ILockHandle handle);
	Boolean IsLocked(ILockHandle handle);
	void Shutdown();
}

public interface IMapper : IDisposable
{
	// Property EntityType
	Type EntityType { get; }
	// Property Context
	IEntityContext Context { get; set; }
	// Property DatabaseProviderName
	String DatabaseProviderName { get; set; }

}

/// <summary>
/// The two methods convert in opposite directions between a database column value and a property
/// value. Both take and return object, so no type checking happens at compile time.
/// </summary>
public interface IPropertyColumnTypeConverter
{
	object ConvertColumnToProperty(object columnValue);
	object ConvertPropertyToColumn(object propertyValue);
}

delegate void IQueryEntityDataFieldSetter(IQueryEntity obj, IQueryEntityData data);

public interface IQueryEntityManagerFactory : IDisposable
{
	IQueryEntityManager<T> GetManager<T>()
		where T : class, IQueryEntity;
	IQueryEntityManager<T> GetManager<T>(IEntityContext context)
		where T : class, IQueryEntity;
	IQueryEntityManager<T> GetManager<T>(String context)
		where T : class, IQueryEntity;
}

public interface IQueryEntityMapper<T> : IMapper, IDisposable
	where T : class, IQueryEntity
{
	IQueryEntityCollection<T> GetEntityReader(ISqlParameterCollection queryParameters, ISelectInfo namedSelect);
	void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, ISelectInfo namedSelect);
	void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, Valvavel.Core.Persistence.SqlQuery.IQueryEntityPagingParameters query);
	Int32 Count(ISelectInfo namedSelect, ISqlParameterCollection queryParameters);
	Int32 Count(Valvavel.Core.Persistence.SqlQuery.IQueryEntityPagingParameters query, ISqlParameterCollection queryParameters);
}

interface IRemovableKeyGenerator
{
	/// <summary>
	/// Given a context, this returns whatever it removed as an untyped sequence.
	/// </summary>
	IEnumerable<object> RemoveKeyGenerators(IEntityContext context);
}

interface IRemovableObjectManager
{
	IEnumerable<IObjectManager> RemoveObjectManagers(IEntityContext context);
}

/// <summary>
/// Most render methods come in two forms: one taking only the query object, and one that also
/// receives the IDbCommand and IDatabaseProvider. RenderRowCount has a third form that takes raw
/// query text. AllowColumnAlias reports one of the three ColumnAliasMode values.
/// </summary>
public interface ISqlRenderer
{
	String DateFormat { get; }
	String DateTimeFormat { get; }
	ColumnAliasMode AllowColumnAlias { get; }
	IEntityContext Context { get; }

	String RenderSelect(Valvavel.Core.Persistence.SqlQuery.ISelectQuery query);
	String RenderNestedSelect(Valvavel.Core.Persistence.SqlQuery.ISelectQuery query);
	String RenderSelect(Valvavel.Core.Persistence.SqlQuery.ISelectQuery query, IDbCommand command, IDatabaseProvider provider);
	String RenderRowCount(Valvavel.Core.Persistence.SqlQuery.ISelectQuery query);
	String RenderRowCount(Valvavel.Core.Persistence.SqlQuery.ISelectQuery query, IDbCommand command, IDatabaseProvider provider);
	String RenderRowCount(String query);
	/// <summary>
	/// Paging here is by page index, page size and an already known total row count. RenderSkipTake
	/// instead reads Skip and Take from the query.
	/// </summary>
	String RenderPage(Int32 pageIndex, Int32 pageSize, Int32 totalRowCount, Valvavel.Core.Persistence.SqlQuery.ISelectQuery query);
	String RenderSkipTake(Valvavel.Core.Persistence.SqlQuery.ISelectQuery query);
	String RenderUpdate(Valvavel.Core.Persistence.SqlQuery.IUpdateQuery query);
	String RenderUpdate(Valvavel.Core.Persistence.SqlQuery.IUpdateQuery query, IDbCommand command, IDatabaseProvider provider);
	String RenderInsert(Valvavel.Core.Persistence.SqlQuery.IInsertQuery query);
	String RenderInsert(Valvavel.Core.Persistence.SqlQuery.IInsertQuery query, IDbCommand command, IDatabaseProvider provider);
	String RenderDelete(Valvavel.Core.Persistence.SqlQuery.IDeleteQuery query);
	String RenderDelete(Valvavel.Core.Persistence.SqlQuery.IDeleteQuery query, IDbCommand command, IDatabaseProvider provider);
	String RenderUnion(Valvavel.Core.Persistence.SqlQuery.ISqlUnion sqlUnion);
	String RenderParameter(String parameterName);
}

public enum Parameters
{
	None = 0, Named = 1, Positioned = 2
}

delegate PropertyAccessor PropertyAccessorCreatorDelegate(PropertyInfo property);

/// <summary>
/// The getter reads from an IEntityData, while the setter writes to an untyped target object.
/// </summary>
delegate TPropertyType PropertyGetterDelegate<TPropertyType>(IEntityData entityData);

delegate void PropertySetterDelegate<TPropertyType>(object target, TPropertyType value);

}

namespace Valvavel.Core.Persistence.SqlQuery
{
public enum CompareOperator
{
	/// <summary>
	/// BitwiseAnd and Like sit next to the ordering comparisons, so code that switches on this enum
	/// must handle all eight members.
	/// </summary>
	Equal = 0, NotEqual = 1, Greater = 2, Less = 3, LessOrEqual = 4, GreaterOrEqual = 5, BitwiseAnd = 6, Like = 7
}

public enum DistinctModifier
{
	/// <summary>
	/// The value passed to ISqlUnion.Add and exposed by ISqlUnionItem.RepeatingAction.
	/// </summary>
	Distinct = 0, All = 1
}

enum FromTermType
{
	Table = 0, SubQuery = 1, SubQueryObj = 2, Entity = 3
}

public interface ICaseClause
{
	// Property Terms
	ICaseTermCollection Terms { get; }

}

public interface ICaseTerm
{
	// Property Condition
	IWhereClause Condition { get; }
	// Property Value
	ISqlExpression Value { get; }

}

public interface IDeleteQuery : ISqlAbstractQuery
{
	// Property WhereClause
	IWhereClause WhereClause { get; }

}

/// <summary>
/// This is a narrower form of ISelectQuery. It has no column list, grouping, HAVING or DISTINCT,
/// only a from clause, ordering, a filter and paging.
/// </summary>
public interface IEntityQuery : IPagingParameters, ICloneable
{
	// Property FromClause
	IFromClause FromClause { get; }
	// Property OrderByTerms
	IOrderByTermCollection OrderByTerms { get; }
	// Property WherePhrase
	IWhereClause WherePhrase { get; }

}

public interface IFromClause : ICloneable
{
	// Property IsEmpty
	Boolean IsEmpty { get; }
	// Property BaseTable
	IFromTerm BaseTable { get; set; }

	void Join(JoinType type, IFromTerm leftTable, IFromTerm rightTable, IWhereClause conditions);
	void Join(IFieldInfo leftField, IFieldInfo rightField);
	void Join(JoinType type, IFieldInfo leftField, IFieldInfo rightField);
	/// <summary>
	/// Because the conditions are a params array, calling Join() with no arguments compiles and
	/// passes an empty array. Implementers must decide what that means. The IFieldInfo overload
	/// without a JoinType leaves the join type to the implementer.
	/// </summary>
	void Join(params IJoinCondition[] conditions);
	void Join(JoinType type, params IJoinCondition[] conditions);
}

public interface IFromTerm
{
	// Property EntityType
	Type EntityType { get; }

}

public interface IGroupByTerm
{
	// Property Field
	String Field { get; }
	// Property Table
	IFromTerm Table { get; }
	// Property FldInfo
	IFieldInfo FldInfo { get; }

}

public interface IGroupByTermCollection : IList<IGroupByTerm>, ICollection<IGroupByTerm>, IEnumerable<IGroupByTerm>, IEnumerable
{

	void Add(params IFieldInfo[] fieldInfoParams);
}

public interface IJoin
{
	// Property LeftTable
	IFromTerm LeftTable { get; }
	// Property Conditions
	IWhereClause Conditions { get; }
	// Property RightTable
	IFromTerm RightTable { get; }
	// Property Type
	JoinType Type { get; }

}

public interface IJoinCondition
{
	// Property LeftFieldInfo
	IFieldInfo LeftFieldInfo { get; }
	// Property RightFieldInfo
	IFieldInfo RightFieldInfo { get; }

}

public interface IOrderByTerm
{
	// Property Direction
	OrderByDirection Direction { get; }
	// Property Table
	IFromTerm Table { get; }
	// Property FldInfo
	IFieldInfo FldInfo { get; }

}

public interface IOrderByTermCollection : IList<IOrderByTerm>, ICollection<IOrderByTerm>, IEnumerable<IOrderByTerm>, IEnumerable
{
	void AddRange(IEnumerable<IOrderByTerm> param0);
	void Add(OrderByDirection orderDirection, params IFieldInfo[] fieldInfoParams);
}

/// <summary>
/// Top, Skip and Take are plain settable Int32 values. The interface enforces no range and gives no
/// meaning to negative values.
/// </summary>
public interface IPagingParameters : ICloneable
{
	// Property Top
	Int32 Top { get; set; }
	// Property Skip
	Int32 Skip { get; set; }
	// Property Take
	Int32 Take { get; set; }

}

public interface IQueryEntityPagingParameters : IPagingParameters, ICloneable
{
	// Property SelectInfo
	ISelectInfo SelectInfo { get; }

}

public interface ISelectColumn
{
	// Property ColumnAlias
	String ColumnAlias { get; }
	// Property FieldInfo
	IFieldInfo FieldInfo { get; }

}

public interface ISelectColumnCollection : IList<ISelectColumn>, ICollection<ISelectColumn>, IEnumerable<ISelectColumn>, IEnumerable
{

	void Add(params IFieldInfo[] items);
	void Add(IFieldInfo fieldInfo, SqlAggregationFunction function);
	void Add(IEnumerable<IFieldInfo> collection);
}

/// <summary>
/// GroupByWithRollup and GroupByWithCube are independent flags, so nothing in this contract stops
/// both from being set at once.
/// </summary>
public interface ISelectQuery : ISqlAbstractQuery, IPagingParameters, ICloneable
{
	// Property FromClause
	IFromClause FromClause { get; }
	// Property GroupByTerms
	IGroupByTermCollection GroupByTerms { get; }
	// Property OrderByTerms
	IOrderByTermCollection OrderByTerms { get; }
	// Property WherePhrase
	IWhereClause WherePhrase { get; }
	// Property HavingPhrase
	IWhereClause HavingPhrase { get; }
	// Property Columns
	ISelectColumnCollection Columns { get; }
	// Property GroupByWithRollup
	Boolean GroupByWithRollup { get; set; }
	// Property GroupByWithCube
	Boolean GroupByWithCube { get; set; }
	// Property Distinct
	Boolean Distinct { get; set; }

}

public interface ISqlAbstractQuery
{

	/// <summary>
	/// Validate returns nothing, so a failed check must be reported through an exception rather
	/// than a result.
	/// </summary>
	void Validate();
	// Property SqlParameterExpressions
	IList<ISqlExpression> SqlParameterExpressions { get; }

}

public interface ISqlConstant
{
	// Property Type
	SqlDataType Type { get; }
	// Property Value
	Object Value { get; }

}

public interface ISqlTerm
{
	// Property IsParameterTerm
	Boolean IsParameterTerm { get; }

}

public interface ISqlUnion
{

	void Add(ISelectQuery query);
	void Add(ISelectQuery query, DistinctModifier repeatingAction);
}

public interface ISqlUnionItem
{
	// Property Query
	ISelectQuery Query { get; }
	// Property RepeatingAction
	DistinctModifier RepeatingAction { get; }

}

public interface IUpdateQuery : ISqlAbstractQuery
{
	// Property Terms
	IUpdateTermCollection Terms { get; }

}

public interface IUpdateTerm : ISqlTerm
{
	// Property FieldName
	String FieldName { get; }
	// Property Value
	ISqlExpression Value { get; }

}

/// <summary>
/// SubClauses holds further IWhereClause objects, so a filter can nest into a tree of any depth.
/// Each level has its own And or Or relationship.
/// </summary>
public interface IWhereClause
{
	// Property Relationship
	WhereClauseRelationship Relationship { get; set; }
	// Property Terms
	IWhereTermCollection Terms { get; }
	// Property SubClauses
	IWhereClauseCollection SubClauses { get; }
	// Property IsEmpty
	Boolean IsEmpty { get; }
}

public interface IWhereClauseCollection : IList<IWhereClause>, ICollection<IWhereClause>, IEnumerable<IWhereClause>, IEnumerable
{

	void AddRange(IEnumerable<IWhereClause> param0);
}

/// <summary>
/// Overload resolution decides which AddCompare runs. An Int32 goes to the Int32 overload. An Int64
/// goes to the Double overload, because Double converts implicitly to object but not the other way.
/// A decimal matches none of the typed overloads and falls through to the object one.
/// </summary>
public interface IWhereTermCollection : IList<IWhereTerm>, ICollection<IWhereTerm>, IEnumerable<IWhereTerm>, IEnumerable
{
	void AddRange(IEnumerable<IWhereTerm> param0);
	void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, IFieldInfo value);
	void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, String value);
	void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, Int32 value);
	void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, Double value);
	void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, DateTime value);
	void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, object value);
	void AddBetween(IFieldInfo fieldInfo, IFieldInfo value1, IFieldInfo value2);
	void AddBetween(IFieldInfo fieldInfo, String value1, String value2);
	void AddBetween(IFieldInfo fieldInfo, Int32 value1, Int32 value2);
	void AddBetween(IFieldInfo fieldInfo, Double value1, Double value2);
	void AddBetween(IFieldInfo fieldInfo, DateTime value1, DateTime value2);
	void AddIsNotNull(IFieldInfo fieldInfo);
	void AddIsNull(IFieldInfo fieldInfo);
}

public enum JoinType
{
	/// <summary>
	/// Cross is listed with the other join types even though IFromClause.Join always takes
	/// conditions or fields.
	/// </summary>
	Inner = 0, Left = 1, Right = 2, Full = 3, Cross = 4
}

public enum OrderByDirection
{
	Ascending = 0, Descending = 1
}

public enum SqlAggregationFunction
{
	None = 0, Sum = 1, Count = 2, Avg = 3, Min = 4, Max = 5, Grouping = 6
}

public enum SqlDataType
{
	String = 0, Number = 1, Date = 2, Null = 3, Array = 4, Object = 5
}

enum SqlExpressionType
{
	/// <summary>
	/// The members are numbered 0 through 10 without gaps, and FieldInfo, the last of them, is 10.
	/// </summary>
	Function = 0, Field = 1, Constant = 2, SubQueryText = 3, SubQueryObject = 4, PseudoField = 5, Parameter = 6, Case = 7, IfNull = 8, Null = 9, FieldInfo= 10
}

public enum WhereClauseRelationship
{
	And = 0, Or = 1
}

enum WhereTermType
{
	Compare = 0, Between = 1, In = 2, NotIn = 3, InSubQuery = 4, NotInSubQuery = 5, IsNull = 6, IsNotNull = 7, Exists = 8, NotExists = 9
}

}

namespace Valvavel.Core.Persistence.Transactions
{
public enum EnlistmentOptions
{
	/// <summary>
	/// None (0) is currently the only member.
	/// </summary>
	None = 0
}

/// <summary>
/// There is one preparation step and three outcome callbacks. Prepare is the only method that
/// receives the preparing type.
/// </summary>
public interface IEnlistmentNotification
{
	void Prepare(PreparingEnlistment preparingEnlistment);
	void Commit(Enlistment enlistment);
	void InDoubt(Enlistment enlistment);
	void Rollback(Enlistment enlistment);
}

/// <summary>
/// This matches the signature of Commit, InDoubt and Rollback above, so any of those method groups
/// can be bound to it.
/// </summary>
delegate void EnlistmentCallback(Enlistment enlistment);
}
