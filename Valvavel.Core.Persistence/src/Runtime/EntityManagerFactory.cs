using System;
using System.Collections.Generic;
using System.Globalization;
using Valvavel.Core.Common.Dynamics;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence.Utilities;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Manages the retrieval and caching of managers.
	/// </summary>
	/// <remarks>
	///		<para>
	///			Do not create instances of it. Use the <see cref="PersistenceKernel"/>
	///			to obtain the instance of this class. Acquire the component by resolving
	///			<see cref="IEntityManagerFactory"/>.
	///		</para>
	///		<para>
	///			Managers are thread safe (contain no state) so one manager instance is
	///			usually sufficient for execution, but more instances are permitted.
	///		</para>
	/// </remarks>
	internal sealed class EntityManagerFactory : ManagerFactory, IEntityManagerFactory
	{
		/// <summary>
		/// Instance of the <strong>Logger</strong> class.
		/// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		#region IEntityManagerFactory Members

		/// <summary>
		/// Gets the manager for the specified type of entity using the specific
		/// context.
		/// </summary>
		/// <typeparam name="T">Type of handled entity.</typeparam>
		/// <param name="context">
		/// Entity context. If null is supplied, the manager uses the current (top-most)
		/// EntityContextScope.
		/// </param>
		/// <returns>An instance of IEntityManager for the specified type of entity.</returns>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IEntityManager<T> GetManager<T>(IEntityContext context)
			where T : class, IEntity
		{
			this.CheckIfObjectIsDisposed();

			// A null context is routed to the parameterless overload, which resolves the current
			// scope.
			if (context == null)
			{
				return GetManager<T>();
			}

			return GetManagerFromCache<T>(context);
		}

		/// <summary>
		/// Gets the manager for the specified type of entity with no context.
		/// </summary>
		/// <typeparam name="T">Type of handled entity.</typeparam>
		/// <returns>An instance of IEntityManager for the specified type of entity.</returns>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IEntityManager<T> GetManager<T>()
			where T : class, IEntity
		{
			this.CheckIfObjectIsDisposed();

			return this.GetManagerFromCache<T>(null);
		}

		/// <summary>
		/// Gets the manager for the specified type of entity using the specific
		/// context.
		/// </summary>
		/// <typeparam name="T">Type of handled entity.</typeparam>
		/// <param name="context">Name of the persistence context to use.</param>
		/// <returns>An instance of IEntityManager for the specified type of entity.</returns>
		/// <exception cref="ArgumentNullException">Specified context is null.</exception>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IEntityManager<T> GetManager<T>(string context)
			where T : class, IEntity
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			this.CheckIfObjectIsDisposed();

			// A named context is resolved first, then handled like any explicit context.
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
		/// Same double-checked scheme as the other factories, plus optional registration of a
		/// custom key generator before the manager is cached.
		/// </summary>
		private IEntityManager<T> GetManagerFromCache<T>(IEntityContext context)
			where T : class, IEntity
		{
			EntityContext ctx = (EntityContext) (context ?? EntityContextScope.SafeCurrent);
			Type type = typeof(T);

			// One cache entry per entity type and context; no extra key parts are used.
			string key = ManagerFactory.CreateKeyForManagerCache(type, ctx, Array.Empty<string>());
			IObjectManager manager;
			if (!_objectManagerCache.TryGetValue(key, out manager))
			{
				// instantiate manager using pessimistic locking approach
				lock (_objectManagerCache)
				{
					if (!_objectManagerCache.TryGetValue(key, out manager))
					{
						// load object mapper info
						var mapperInfo = (EntityMapperInfo) ctx.GetMapperInfo(type);

						// A manager is added to the cache only after its key generator registered,
						// so a failing generator never leaves a half-built manager behind.
						try
						{
							// create mapper
							var mapper = (IEntityMapper<T>) CreateMapperForManager(typeof(EntityMapper<T>), ctx, mapperInfo);

							// create manager
							manager = new EntityManager<T>(mapper);

							// register sequence generator
							if (!string.IsNullOrEmpty(mapperInfo.KeyGeneratorTypeName))
							{
								try
								{
									// Arguments passed to the generator's constructor, in order:
									// the context, then the mapper's database provider name; the
									// one generic argument is the entity type.
									object[] values = new object[] {ctx, mapper.DatabaseProviderName};
									var types = new Type[] {type};
									var keyGenerator = (IKeyGenerator<T>) GenericFactory.Create(mapperInfo.KeyGeneratorTypeName, values, types);
									((EntityManager<T>) manager).RegisterKeyGenerator(keyGenerator);
								}
								catch (Exception e)
								{
									// Any failure while creating or registering the generator is
									// wrapped with the generator type name, entity type and
									// provider name; it is not cached, so the next call retries.
									throw new KeyGeneratorException(
										string.Format(
											CultureInfo.InvariantCulture,
											ExceptionResources.InvalidKeyGenerator,
											mapperInfo.KeyGeneratorTypeName,
											type,
											mapper.DatabaseProviderName),
										e);
								}
							}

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

			// Safe cast: the key includes typeof(T) and only EntityManager<T> is stored under it.
			return (IEntityManager<T>) manager;
		}
	}
}
