using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using Valvavel.Core.Persistence.SqlQuery;
using Valvavel.Core.Persistence.Utilities;

using VALVAVEL.Core.Diagnostics.LoggingV4;


namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Maps configured SQL commands of a query entity type to read-only entities. Every public
	/// member checks disposal first and resolves the statement by its select name, "Default" when
	/// none is given.
	/// </summary>
	public class QueryEntityMapper<T> : Mapper<T>,IQueryEntityMapper<T>
		where T : class, IQueryEntity
	{
		private readonly Dictionary<string, QueryObjectIDataAccessor<T>> _queryAccessorDictionary = new Dictionary<string, QueryObjectIDataAccessor<T>>();
		private readonly ConcurrentDictionary<string, ObjectPool<QueryObjectIDataAccessor<T>>> _queryAccessorPool = new ConcurrentDictionary<string, ObjectPool<QueryObjectIDataAccessor<T>>>();
		private static readonly ISelectInfo _namedSelectNull = new SelectInfo("Default");

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Implementation of IQueryEntityMapper<T>

		/// <summary>
		/// Count all Entities loaded with an <see cref="ISelectInfo"/> and filtered by an <see cref="ISqlParameter"/>.
		/// </summary>
		/// <param name="namedSelect">An <see cref="ISelectInfo"/> that is used to load the Entity.</param>
		/// <param name="queryParameters">An <see cref="ISqlParameterCollection"/> that is used to filter the Entities.</param>
		/// <returns>The int indicating how many Entities have been loaded.</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Reviewed. Suppression is OK here.")]
		public int Count(ISelectInfo namedSelect, ISqlParameterCollection queryParameters)
		{
			CheckIfObjectIsDisposed();

			ISqlRenderer renderer = GetSqlRenderer(false);

			string sqlQuery;
			// The returned collection replaces the caller's and holds only parameters that occur
			// in the statement, including ones expanded from arrays.
			queryParameters = CreateSqlStatement(renderer, queryParameters, namedSelect, out sqlQuery);

			DatabaseProvider database = DatabaseProvider;
			using (new DatabaseConnectionScope(database))
			using (IDbCommand command = database.NewCommand())
			{
				try
				{
					CreateParameters(renderer, queryParameters, database, command);

					// The row count wraps the already rendered statement text, so the parameters
					// must be on the command before it runs.
					command.CommandText = renderer.RenderRowCount(sqlQuery);
					return Convert.ToInt32(command.ExecuteScalar(),CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					// Any failure is wrapped together with the command so the SQL text and
					// parameters reach the caller.
					throw new EntityStorageException(e.ToString(), e, command);
				}
				finally
				{
					// SQL Anywhere parameters are released even when the command fails.
					SAParameterDisposer.DisposeSAParameters(command);
				}
			}
		}

		/// <summary>
		/// Count all Entities loaded with the <see cref="ISelectInfo"/> of the <see cref="IQueryEntityPagingParameters"/> and filter for <see cref="StatementTerm"/>.
		/// </summary>
		/// <param name="query">An <see cref="IQueryEntityPagingParameters"/> for paging and the <see cref="ISelectInfo"/> and <see cref="StatementTerm"/>.</param>
		/// <param name="queryParameters">An <see cref="ISqlParameterCollection"/> that is used to filter the Entities.</param>
		/// <returns>The int indicating how many Entities have been loaded.</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Reviewed. Suppression is OK here.")]
		public int Count(IQueryEntityPagingParameters query, ISqlParameterCollection queryParameters)
		{
			CheckIfObjectIsDisposed();

			ISqlRenderer renderer = GetSqlRenderer(false);

			// Paging rewrites the configured statement into a subquery, so its parameters are
			// renamed as well and passed back through the ref argument.
			ISelectQuery selectQuery = CreateSelectQuery(query, ref queryParameters);

			DatabaseProvider database = DatabaseProvider;
			using (new DatabaseConnectionScope(database))
			using (IDbCommand command = database.NewCommand())
			{
				try
				{
					CreateParameters(renderer, queryParameters, database, command);

					// This overload is given the command and provider because the paged SQL may
					// depend on the engine.
					command.CommandText = renderer.RenderRowCount(selectQuery, command, database);
					return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
				}
				catch (Exception e)
				{
					throw new EntityStorageException(e.ToString(), e, command);
				}
				finally
				{
					SAParameterDisposer.DisposeSAParameters(command);
				}
			}
		}

		/// <summary>
		/// Load type T entities from database.
		/// </summary>
		/// <param name="queryParameters">An <see cref="ISqlParameterCollection"/> that is used to set the parameters into the SQL command.</param>
		/// <returns>An instance of  <see cref="QueryObjectCollection{T}"/> filled with the loaded entities.</returns>
		/// <param name="namedSelect">An <see cref="ISelectInfo"/> that is used to get the Sql Statement from the Entity.</param>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",Justification="Reviewed. Suppression is OK here.")]
		public virtual IQueryEntityCollection<T> GetEntityReader(ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
		{
			CheckIfObjectIsDisposed();

			ISqlRenderer renderer = GetSqlRenderer(false);

			string sqlQuery;
			ISqlParameterCollection modifiedParameters = CreateSqlStatement(renderer, queryParameters, namedSelect, out sqlQuery);

			return CreateQueryCollection(renderer, sqlQuery, modifiedParameters, namedSelect);
		}

		/// <summary>
		/// Loads all entities of T matching the given criteria from database.
		/// </summary>
		/// <param name="entityCollection">The collection to fill with the entities.</param>
		/// <param name="queryParameters">An <see cref="ISqlParameterCollection"/> that is used to set the parameters into the SQL command.</param>
		/// <param name="namedSelect">An <see cref="ISelectInfo"/> that is used to get the Sql Statement from the Entity.</param>
		public void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
		{
			CheckIfObjectIsDisposed();

			if (entityCollection == null)
			{
				throw new ArgumentNullException("entityCollection");
			}

			ISqlRenderer renderer = GetSqlRenderer(false);

			string sqlQuery;
			ISqlParameterCollection modifiedParameters = CreateSqlStatement(renderer, queryParameters, namedSelect, out sqlQuery);

			DatabaseProvider database = DatabaseProvider;
			using (new DatabaseConnectionScope(database))
			using (IDbCommand command = database.NewCommand())
			{
				try
				{
					InternalLoad(entityCollection, renderer, namedSelect, sqlQuery, modifiedParameters, command);
				}
				finally
				{
					SAParameterDisposer.DisposeSAParameters(command);
				}
			}
		}

		/// <summary>
		/// Loads all entities of T matching the given criteria from database.
		/// </summary>
		/// <param name="entityCollection">The collection to fill with the entities.</param>
		/// <param name="queryParameters">An <see cref="ISqlParameterCollection"/> that is used to set the parameters into the SQL command.</param>
		/// <param name="query">An <see cref="IQueryEntityPagingParameters"/> that is loaded from the database within the <see cref="ISelectQuery"/> and <see cref="StatementTerm"/>.</param>
		public void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, IQueryEntityPagingParameters query)
		{
			CheckIfObjectIsDisposed();

			if (entityCollection == null)
			{
				throw new ArgumentNullException("entityCollection");
			}

			ISqlRenderer renderer = GetSqlRenderer(false);

			ISelectQuery selectQuery = CreateSelectQuery(query, ref queryParameters);

			DatabaseProvider database = DatabaseProvider;
			using (new DatabaseConnectionScope(database))
			using (IDbCommand command = database.NewCommand())
			{
				try
				{
					if (queryParameters != null)
					{
						foreach (ISqlParameter parameter in queryParameters)
						{
							IDbDataParameter dataParameter = database.CreateParameter(command, renderer.RenderParameter(parameter.Name), parameter.Value, null);
							command.Parameters.Add(dataParameter);
						}
					}

					string sqlQuery = renderer.RenderSelect(selectQuery, command, database);

					// Null is passed for the parameters because they were already added to the
					// command above; adding them again would duplicate them.
					InternalLoad(entityCollection, renderer, query.SelectInfo, sqlQuery, null, command);
				}
				finally
				{
					SAParameterDisposer.DisposeSAParameters(command);
				}
			}
		}

		#endregion

		private static ISqlParameterCollection ReplaceNamedParameters(ISqlRenderer renderer, IEnumerable<ISqlParameter> queryParameters, ref string sqlQuery)
		{
			SqlParameterReplacer replacer = new SqlParameterReplacer(renderer, queryParameters);

			// IN parameters are expanded before the general pass, so the generated names such as
			// @ids0 and @ids1 are picked up by the second regex. The lookbehind skips @@ system
			// variables.
			Regex regex = new Regex(@"(?<!@)(?<=\sIN\s)@\w+", RegexOptions.IgnoreCase);
			sqlQuery = regex.Replace(sqlQuery, replacer.ReplaceInParameter);

			// Every remaining @name must exist in the supplied parameters; the replacer adds each
			// occurrence to the result in text order, which positional engines rely on.
			regex = new Regex(@"(?<!@)@\w+");
			sqlQuery = regex.Replace(sqlQuery, replacer.ReplaceParameter);

			return replacer.Result;
		}

		
		/// <summary>
		/// Looks the command up by exact, case-sensitive name. A null select means "Default". An
		/// unknown name throws instead of falling back.
		/// </summary>
		protected virtual string LoadSqlStatement(ISelectInfo namedSelect)
		{
			string sqlStatementName = namedSelect == null ? "Default" : namedSelect.Name;
			foreach (CommandConfiguration commandElement in ((EntityContext)Context).GetQueryEntityConfiguration(typeof(T)).CommandList)
			{
				if (commandElement.Name == sqlStatementName)
				{
					return commandElement.CommandText;
				}
			}

			throw new InvalidSelectStatementException(
				string.Format(CultureInfo.InvariantCulture,
					ExceptionResources.InvalidSelectStatement,
					EntityType,
					sqlStatementName));
		}

		private IQueryEntityCollection<T> CreateQueryCollection(ISqlRenderer renderer, string sqlSelect, ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
		{
			QueryEntityConfiguration queryEntityConfiguration = ((EntityContext)Context).GetQueryEntityConfiguration(typeof(T));

			DatabaseProvider database = DatabaseProvider;
			IDbCommand command = null;

			// The scope is not in a using block because the returned collection owns it, together
			// with the reader and the command, and disposes them later. It is disposed here only
			// if creating the reader fails.
			DatabaseConnectionScope databaseConnectionScope = new DatabaseConnectionScope(database);

			QueryObjectIDataAccessor<T> accessor = RegistryHelper.UseAccessorPooling ? GetObjectPool(namedSelect).Take() : new QueryObjectIDataAccessor<T>(Context, namedSelect);

			try
			{
				command = database.NewCommand();

				IDataReader reader = GetDataReaderFromSelect(renderer, sqlSelect, queryParameters, command);

				return new QueryObjectCollection<T>(Context, databaseConnectionScope, reader, command, queryEntityConfiguration, accessor, sqlSelect);
			}
			catch
			{
				databaseConnectionScope.Dispose();
				// The accessor goes back to the pool only when no collection was made; a returned
				// collection keeps it, since it reads with it after this method ends.
				if (RegistryHelper.UseAccessorPooling && accessor != null)
				{
					GetObjectPool(namedSelect).Return(accessor);
				}
				throw;
			}
		}

		private ISelectQuery CreateSelectQuery(IQueryEntityPagingParameters query, ref ISqlParameterCollection queryParameters)
		{
			ISqlRenderer renderer = GetSqlRenderer(false);

			// Die Anfrage, wie sie in Abfragepar. Steht, zerlegen, um das Orderby dynamisch einzusetzen
			string sqlQuery;
			queryParameters = CreateSqlStatement(renderer, queryParameters, query.SelectInfo, out sqlQuery);
			List<string> dynamicOrderBy = new List<string>();
			// -1 means no paging. The paged form needs an order, so order columns are taken from
			// ORDER BY or, when there is none, from the first column in the select list.
			if (query.Skip != -1 || query.Take != -1)
			{
				Regex orderByRegEx = new Regex("order by", RegexOptions.IgnoreCase);
				// Splits the SQL into tokens: quoted strings, numbers, dotted identifiers,
				// two-character operators and single symbols.
				Regex wordSplitRegEx = new Regex(@"(?:(['])(?:\|\1|(?!\1).|\1\1)*\1|(?:(?<!\d)-)?\d+(?:\.\d+)?(?:[eE]-?\d+)?|\.\.|(?:\w+\.)*\w+|[<>=|]{2}|\S)", RegexOptions.IgnoreCase);
				MatchCollection columns;
				bool hasOrder = false;
				if (!orderByRegEx.IsMatch(sqlQuery))
				{
					columns = wordSplitRegEx.Matches(sqlQuery);
				}
				else
				{
					hasOrder = true;
					// Only the first ORDER BY is cut off. The outer query orders again by the same
					// columns, and this works only while they keep their plain names in the
					// subquery.
					int orderbyIndex = sqlQuery.IndexOf("ORDER BY", StringComparison.InvariantCultureIgnoreCase);
					string orderbyPart = sqlQuery.Substring(orderbyIndex, sqlQuery.Length - orderbyIndex);
					sqlQuery = sqlQuery.Substring(0, orderbyIndex);
					columns = wordSplitRegEx.Matches(orderbyPart);
				}

				int columnCount = columns.Count;
				for (int i = 0; i < columnCount; i++)
				{
					string match = columns[i].Value.ToUpper(CultureInfo.InvariantCulture);
					// Substring test: a token such as "A" or "OR" is also a substring of this list
					// and gets skipped.
					if (!"SELECT DISTINCT UNIQUE ALL , ( ) % ASC DESC LIMIT UNION ALL ORDER BY".Contains(match))
					{
						if (match.Equals("FROM"))
						{
							break;
						}
						// The token after AS is an alias and is skipped together with AS.
						if (match.Equals("AS")) // wenn das nächste wort ein alias ist, muss es games ausgelassen weden
						{
							i++;
						}
						else
						{
							dynamicOrderBy.Add(match);
							if (!hasOrder)
							{
								// Without an ORDER BY, only the first select column is used, and
								// the loop stops there.
								break;
							}
						}
					}
				}
			}

			ISelectQuery selectQuery = new SelectQuery();
			ISelectColumn column = new SelectColumn("*");
			selectQuery.Columns.Add(column);

			selectQuery.FromClause.BaseTable = FromTerm.SubQuery(sqlQuery, "selectQuery");
			selectQuery.Top = query.Top;
			selectQuery.Skip = query.Skip;
			selectQuery.Take = query.Take;

			// Orderby anfügen
			foreach (string order in dynamicOrderBy)
			{
				FieldInfo fieldInfo = new FieldInfo(typeof(T), order);
				// Directions from the original ORDER BY are dropped; every column is sorted
				// ascending.
				selectQuery.OrderByTerms.Add(new OrderByTerm(fieldInfo, OrderByDirection.Ascending));
			}
			return selectQuery;
		}

		private ISqlParameterCollection CreateSqlStatement(ISqlRenderer renderer, ISqlParameterCollection queryParameters, ISelectInfo namedSelect, out string sqlQuery)
		{
			ISqlParameterCollection result = queryParameters;
			string query = LoadSqlStatement(namedSelect);

			if (queryParameters != null)
			{
				// Named and positioned engines go through the same replacement; any other kind of
				// parameter support throws.
				switch (DatabaseProvider.ParameterSupport)
				{
					case Parameters.Named:
						{
							result = ReplaceNamedParameters(renderer, queryParameters,ref query);
							break;
						}
					case Parameters.Positioned:
						{
							result = ReplaceNamedParameters(renderer, queryParameters, ref query);
							break;
						}
					default:
						{
							throw new NotImplementedException();
						}
				}
			}

			sqlQuery = query;
			return result;
		}

		private QueryObjectIDataAccessor<T> GetAccessorInstance(ISelectInfo namedSelect)
		{
			ISelectInfo useSelectInfo = namedSelect ?? _namedSelectNull;
			QueryObjectIDataAccessor<T> result;
			// The key holds the thread id, so each thread gets its own accessor per select, since
			// an accessor keeps per-reader state.
			string key = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", useSelectInfo.Name, System.Threading.Thread.CurrentThread.ManagedThreadId);
			// Every read and insert happens under the lock, since other threads may write to the
			// Dictionary.
			lock (_queryAccessorDictionary)
			{
				if (!_queryAccessorDictionary.TryGetValue(key, out result))
				{
					result = new QueryObjectIDataAccessor<T>(Context, namedSelect);
					_queryAccessorDictionary.Add(key, result);
				}
			}

			return result;
		}

		private ObjectPool<QueryObjectIDataAccessor<T>> GetObjectPool(ISelectInfo namedSelect)
		{
			// The key is the select name, so selects with the same name share a pool. The factory
			// captures the first caller's namedSelect, which may be null.
			return _queryAccessorPool.GetOrAdd((namedSelect ?? _namedSelectNull).Name, key => new ObjectPool<QueryObjectIDataAccessor<T>>(() => new QueryObjectIDataAccessor<T>(Context, namedSelect), 2));
		}

		private void InternalLoad(ICollection<T> entityCollection, ISqlRenderer renderer, ISelectInfo namedSelect, string sqlQuery, ISqlParameterCollection modifiedParameters, IDbCommand command)
		{
			using (IDataReader selectReader = GetDataReaderFromSelect(renderer, sqlQuery, modifiedParameters, command))
			{
				QueryEntityConfiguration queryEntityConfiguration = ((EntityContext)Context).GetQueryEntityConfiguration(EntityType);

				QueryObjectIDataAccessor<T> accessor = RegistryHelper.UseAccessorPooling ? GetObjectPool(namedSelect).Take() : GetAccessorInstance(namedSelect);

				try
				{
					// Init must run on every call before reading, because a pooled or per-thread
					// accessor is reused across readers.
					accessor.Init(selectReader, queryEntityConfiguration.TableMappingList, queryEntityConfiguration.MainTableMapping.PrimaryKeyList, DatabaseProvider.UseDatabaseColumnTypes);
					while (selectReader.Read())
					{
						T entity = accessor.CreateEntity();
						accessor.Set(entity);
						entityCollection.Add(entity);
					}
				}
				finally
				{
					if (RegistryHelper.UseAccessorPooling && accessor != null)
					{
						GetObjectPool(namedSelect).Return(accessor);
					}
				}
			}
		}

		private static void CreateParameters(ISqlRenderer renderer, IEnumerable<ISqlParameter> queryParameters, IDatabaseProvider databaseProvider, IDbCommand command)
		{
			if (queryParameters != null)
			{
				foreach (ISqlParameter parameter in queryParameters)
				{
					IDbDataParameter dataParameter = databaseProvider.CreateParameter(command, renderer.RenderParameter(parameter.Name), parameter.Value, null);
					command.Parameters.Add(dataParameter);
				}
			}
		}
	}
}
