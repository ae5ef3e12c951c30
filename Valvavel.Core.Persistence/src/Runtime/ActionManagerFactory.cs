using System;
using System.Collections.Generic;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Persistence.Utilities;
using Valvavel.Core.Common.Dynamics;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Manages the retrieval and caching of action managers.
	/// </summary>
	/// <remarks>
	/// Do not create instances of it. Use the <see cref="PersistenceKernel"/>
	/// to obtain the instance of this class. Acquire the component by resolving
	/// <see cref="IActionManagerFactory"/>.
	/// </remarks>
	internal sealed class ActionManagerFactory : ManagerFactory, IActionManagerFactory
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		#region IActionManagerFactory Members

		/// <summary>
		/// Gets the manager for the specified type of action using the specific
		/// context.
		/// </summary>
		/// <remarks>
		/// Managers are thread safe (contain no state) so one manager instance is
		/// usually sufficient for execution, but more instances are permitted.
		/// </remarks>
		/// <typeparam name="T">Type of handled action.</typeparam>
		/// <param name="context">
		/// Entity context. If null is supplied, the action executes in the context
		/// of the current (top-most) EntityContextScope.
		/// </param>
		/// <returns>An instance of IActionManager for the specified type of entity.</returns>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IActionManager<T> GetManager<T>(IEntityContext context) where T : class, IAction
		{
			// The disposed check runs before the null test so both paths fail the same way on a
			// disposed factory.
			this.CheckIfObjectIsDisposed();

			if (context != null)
			{
				return GetManagerFromCache<T>(context);
			}

			return GetManager<T>();
		}

		/// <summary>
		/// Gets the manager for the specified type of action with no context.
		/// </summary>
		/// <remarks>
		/// Managers are thread safe (contain no state) so one manager instance is
		/// usually sufficient for execution, but more instances are permitted.
		/// </remarks>
		/// <typeparam name="T">Type of handled action.</typeparam>
		/// <returns>An instance of IActionManager for the specified type of entity.</returns>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IActionManager<T> GetManager<T>() where T : class, IAction
		{
			this.CheckIfObjectIsDisposed();

			return this.GetManagerFromCache<T>(null);
		}

		/// <summary>
		/// Gets the manager for the specified type of action using the specific
		/// context.
		/// </summary>
		/// <remarks>
		/// Managers are thread safe (contain no state) so one manager instance is
		/// usually sufficient for execution, but more instances are permitted.
		/// </remarks>
		/// <typeparam name="T">Type of handled action.</typeparam>
		/// <param name="context">Name of the persistence context to use.</param>
		/// <returns>An instance of IActionManager for the specified type of entity.</returns>
		/// <exception cref="ArgumentNullException">Specified context is null.</exception>
		/// <exception cref="ObjectDisposedException">Factory has been disposed.</exception>
		public IActionManager<T> GetManager<T>(string context) where T : class, IAction
		{
			// The name is checked before the disposed check, so a null name on a disposed factory
			// reports ArgumentNullException.
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			this.CheckIfObjectIsDisposed();

			// The resolved context is passed back through the context overload, which still treats
			// a null result as "use the current scope".
			return this.GetManager<T>(GetContext(context));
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

			// Requires the lock-free caller to accept that removal goes through the shared helper,
			// which works on the same cache this class fills.
			return ObjectManagerHelper.RemoveObjectManagers(_objectManagerCache, context);
		}

		#endregion

		/// <summary>
		/// Double-checked caching: an unlocked lookup serves the common case, and the second lookup
		/// under the lock keeps two threads from both adding the same key, which would make Add
		/// throw.
		/// </summary>
		private IActionManager<T> GetManagerFromCache<T>(IEntityContext context) where T : class, IAction
		{
			/*
			 * Managers are thread safe (contain no state) so one manager instance
			 * is usually sufficient for execution, but more instances are permitted.
			 */
			EntityContext entityContext = (EntityContext)(context ?? EntityContextScope.SafeCurrent);
			// The key combines the action type and the resolved context, so each context gets its
			// own manager; with no extra key parts, one manager exists per type and context.
			string key = CreateKeyForManagerCache(typeof(T), entityContext, Array.Empty<string>());
			IObjectManager manager;
			if (!_objectManagerCache.TryGetValue(key, out manager))
			{
				// instantiate manager using pessimistic locking approach
				lock (_objectManagerCache)
				{
					if (!_objectManagerCache.TryGetValue(key, out manager))
					{
						// load object mapper info
						ObjectMapperInfo mapperInfo = entityContext.GetMapperInfo(typeof(T));

						// Only MissingMethodException is logged here; it is rethrown unchanged,
						// and any exception leaves nothing cached, so the next call tries again.
						try
						{
							// create mapper
							manager = new ActionManager<T>(
								(IActionMapper)CreateMapperForManager(
									typeof(ActionMapper<T>),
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

			// The cast holds because a key built from typeof(T) is only ever stored with an
			// ActionManager of that same T.
			return (IActionManager<T>) manager;
		}
	}
}
