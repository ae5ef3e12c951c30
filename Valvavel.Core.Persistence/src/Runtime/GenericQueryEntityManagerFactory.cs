using System;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence.SqlQuery;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using Valvavel.Core.Common.Dynamics;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Manages the retrieval and caching of generic query managers.
	/// </summary>
	/// <remarks>
	/// Do not create instances of it. Use the <see cref="PersistenceKernel"/>
	/// to obtain the instance of this class. Acquire the component by resolving
	/// <see cref="IGenericQueryEntityManagerFactory"/>.
	/// </remarks>
	internal sealed class GenericQueryEntityManagerFactory : ManagerFactory, IGenericQueryEntityManagerFactory
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		#region IGenericQueryEntityManagerFactory Members

		/// <summary>
		/// Gets the manager for the specified type of query using the specific
		/// context.
		/// </summary>
		/// <remarks>
		/// Managers are thread safe (contain no state) so one manager instance is
		/// usually sufficient for execution, but more instances are permitted.
		/// </remarks>
		/// <typeparam name="T">Type of handled query.</typeparam>
		/// <param name="context">
		/// Entity context. If null is supplied, the manager uses the current (top-most)
		/// EntityContextScope.
		/// </param>
		/// <param name="query">Query.</param>
		/// <returns>An instance of IGenericQueryEntityManager for the specified type of query.</returns>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IGenericQueryEntityManager<T> GetManager<T>(IEntityContext context, ISelectQuery query)
			where T : class, IGenericQueryEntity
		{
			this.CheckIfObjectIsDisposed();

			if (context == null)
			{
				// A null context falls back to the current scope through the query-only overload.
				return GetManager<T>(query);
			}

			return GetManagerFromCache<T>(context, query);
		}

		/// <summary>
		/// Gets the manager for the specified type of query with no context.
		/// </summary>
		/// <remarks>
		/// Managers are thread safe (contain no state) so one manager instance is
		/// usually sufficient for execution, but more instances are permitted.
		/// </remarks>
		/// <typeparam name="T">Type of handled query.</typeparam>
		/// <param name="query">Query.</param>
		/// <returns>An instance of IGenericQueryEntityManager for the specified type of query.</returns>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IGenericQueryEntityManager<T> GetManager<T>(ISelectQuery query)
			where T : class, IGenericQueryEntity
		{
			this.CheckIfObjectIsDisposed();

			return this.GetManagerFromCache<T>(null, query);
		}

		/// <summary>
		/// Gets the manager for the specified type of query using the specific
		/// context.
		/// </summary>
		/// <remarks>
		/// Managers are thread safe (contain no state) so one manager instance is
		/// usually sufficient for execution, but more instances are permitted.
		/// </remarks>
		/// <typeparam name="T">Type of handled query.</typeparam>
		/// <param name="context">Name of the persistence context to use.</param>
		/// <param name="query">Query.</param>
		/// <returns>An instance of IGenericQueryEntityManager for the specified type of query.</returns>
		/// <exception cref="ArgumentNullException">Specified context is null.</exception>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IGenericQueryEntityManager<T> GetManager<T>(string context, ISelectQuery query)
			where T : class, IGenericQueryEntity
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			this.CheckIfObjectIsDisposed();

			return this.GetManager<T>(GetContext(context), query);
		}
		#endregion

		/// <summary>
		/// The cache key also carries the query's base entity type, so one result type T gets a
		/// separate manager per base table type and context.
		/// </summary>
		private IGenericQueryEntityManager<T> GetManagerFromCache<T>(IEntityContext context, ISelectQuery query)
			where T : class, IGenericQueryEntity
		{
			/*
			 * Managers are thread safe (contain no state) so one manager instance
			 * is usually sufficient for execution, but more instances are permitted.
			 */
			EntityContext entityContext = (EntityContext) (context ?? EntityContextScope.SafeCurrent);
			// Requires the query to be a SelectQuery with a base table set; the mapper info is
			// loaded for this base entity type, not for T.
			Type type = ((SelectQuery) query).FromClause.BaseTable.EntityType;

			string key = CreateKeyForManagerCache(typeof(T), entityContext, type.ToString());
			IObjectManager manager;
			if (!_objectManagerCache.TryGetValue(key, out manager))
			{
				// instantiate manager using pessimistic locking approach
				lock (_objectManagerCache)
				{
					// Second check under the lock so concurrent callers never add the same key
					// twice.
					if (!_objectManagerCache.TryGetValue(key, out manager))
					{
						// create manager
						try
						{
							// load object mapper info
							ObjectMapperInfo mapperInfo = entityContext.GetMapperInfo(type);

							// Mapper info loading sits inside the try here, unlike the other
							// factories, but only MissingMethodException is logged.
							manager = new GenericQueryEntityManager<T>(
								(IGenericQueryEntityMapper<T>) CreateMapperForManager(
									typeof(GenericQueryEntityMapper<T>), 
									entityContext, 
									mapperInfo));

							// cache manager
							_objectManagerCache.Add(key, manager);
						}
						catch (MissingMethodException e)
						{
							_log.Error("Can't create the manager: {0}", e.Message);
							throw;
						}
					}
				}
			}

			// The cast holds because this key is only ever stored with a GenericQueryEntityManager
			// of T.
			return (IGenericQueryEntityManager<T>) manager;
		}
	}
}
