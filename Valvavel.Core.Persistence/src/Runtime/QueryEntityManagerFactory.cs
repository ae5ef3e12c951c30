using System;
using System.Collections.Generic;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using Valvavel.Core.Common.Dynamics;
using Valvavel.Core.Persistence.Utilities;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Manages the retrieval and caching of query managers.
	/// </summary>
	/// <remarks>
	///		<para>
	///			Do not create instances of it. Use the <see cref="PersistenceKernel"/>
	///			to obtain the instance of this class. Acquire the component by resolving
	///			<see cref="IQueryEntityManagerFactory"/>.
	///		</para>
	///		<para>
	///			Managers are thread safe (contain no state) so one manager instance is
	///			usually sufficient for execution, but more instances are permitted.
	///		</para>
	/// </remarks>
	internal sealed class QueryEntityManagerFactory : ManagerFactory, IQueryEntityManagerFactory
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();
		
		#region IQueryEntityManagerFactory Members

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
		/// <returns>An instance of IQueryEntityManager for the specified type of query.</returns>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IQueryEntityManager<T> GetManager<T>(IEntityContext context) where T : class, IQueryEntity
		{
			this.CheckIfObjectIsDisposed();

			// Null falls back to the current scope via the parameterless overload.
			if (context == null)
			{
				return GetManager<T>();
			}

			return GetManagerFromCache<T>(context);
		}

		/// <summary>
		/// Gets the manager for the specified type of query with no context.
		/// </summary>
		/// <remarks>
		/// Managers are thread safe (contain no state) so one manager instance is
		/// usually sufficient for execution, but more instances are permitted.
		/// </remarks>
		/// <typeparam name="T">Type of handled query.</typeparam>
		/// <returns>An instance of IQueryEntityManager for the specified type of query.</returns>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IQueryEntityManager<T> GetManager<T>() where T : class, IQueryEntity
		{
			this.CheckIfObjectIsDisposed();

			return GetManagerFromCache<T>(null);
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
		/// <returns>An instance of IQueryEntityManager for the specified type of query.</returns>
		/// <exception cref="ArgumentNullException">Specified context is null.</exception>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IQueryEntityManager<T> GetManager<T>(string context) where T : class, IQueryEntity
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			this.CheckIfObjectIsDisposed();

			return this.GetManager<T>(ManagerFactory.GetContext(context));
		}

		/// <summary>
		/// Removes all managers created in the scope of the given context.
		/// </summary>
		/// <param name="context">Entity context. Must not be null.</param>
		/// <returns>Removed managers, if any.</returns>
		/// <exception cref="ArgumentNullException">Specified context is null.</exception>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IEnumerable<IObjectManager> RemoveObjectManagers(IEntityContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			CheckIfObjectIsDisposed();

			return ObjectManagerHelper.RemoveObjectManagers(_objectManagerCache, context);
		}

		#endregion

		/// <summary>
		/// Double-checked caching: one query manager per query type and context, created under a
		/// lock on the cache.
		/// </summary>
		private IQueryEntityManager<T> GetManagerFromCache<T>(IEntityContext context) where T : class, IQueryEntity
		{
			/*
			 * Managers are thread safe (contain no state) so one manager instance
			 * is usually sufficient for execution, but more instances are permitted.
			 */
			EntityContext entityContext = (EntityContext) (context ?? EntityContextScope.SafeCurrent);
			// No extra key parts, so the key depends only on the query type and context.
			string key = CreateKeyForManagerCache(typeof(T), entityContext, Array.Empty<string>());
			IObjectManager manager;
			if (!_objectManagerCache.TryGetValue(key, out manager))
			{
				// instantiate manager using pessimistic locking approach
				lock (_objectManagerCache)
				{
					// Re-checked under the lock because another thread may have added the manager
					// after the first lookup.
					if (!_objectManagerCache.TryGetValue(key, out manager))
					{
						// load object mapper info
						ObjectMapperInfo mapperInfo = entityContext.GetMapperInfo(typeof(T));

						try
						{
							// create mapper
							manager = new QueryEntityManager<T>(
								(IQueryEntityMapper<T>) CreateMapperForManager(
									typeof(QueryEntityMapper<T>), 
									entityContext, 
									mapperInfo));

							// cache manager
							_objectManagerCache.Add(key, manager);
						}
						catch (MissingMethodException e)
						{
							// Logged and rethrown unchanged; nothing is cached, so a later call
							// retries.
							_log.Error("Can't create the manager: {0}", e.Message);
							throw;
						}
					}
				}
			}

			// The cast holds because only QueryEntityManager of T is stored under a key built from
			// typeof(T).
			return (IQueryEntityManager<T>) manager;
		}
	}
}
