using System;
using System.Collections.Generic;
using Valvavel.Core.Common.Dynamics;
using Valvavel.Core.Common;
using System.Text;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// BO Manager Factory Object
    /// </summary>
    internal abstract class ManagerFactory : IDisposable
    {
        #region Fields

        /// <summary>
        /// Disposed Flag. True if disposed; otherwise, False.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Instance of an obejct manager cache
        /// </summary>
        protected Dictionary<string, IObjectManager> _objectManagerCache = new Dictionary<string, IObjectManager>();

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Standard Dispose implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Managers are disposed before the cache is cleared. After the clear, a second
                // Dispose call finds nothing left to dispose.
                foreach (KeyValuePair<string, IObjectManager> entry in _objectManagerCache)
                {
                    entry.Value.Dispose();
                }
                _objectManagerCache.Clear();
            }
            _disposed = true;
        }

        /// <summary>
        /// Check If This Object Is Disposed
        /// </summary>
        /// <exception cref="ObjectDisposedException">Thrown when an Object Disposed error condition occurs.</exception>
        protected void CheckIfObjectIsDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().ToString());
        }

        /// <summary>
        /// The finalizer passes false so that it leaves the cached managers alone, because they may
        /// already have been finalized.
        /// </summary>
        ~ManagerFactory()
        {
            Dispose(false);
        }

        #endregion

        #region Manager Utility Methods

        protected static EntityContext GetContext(string contextName)
        {
            IContextManager ctxManager = GetContextManager();
            // This cast throws if the returned context is not an EntityContext.
            return (EntityContext)ctxManager.GetContext(contextName);
        }

        /// <summary>
        /// Creates the concrete mapper for a new manager.
        /// </summary>
        /// <param name="defaultMapperType">Type of the default mapper.</param>
        /// <param name="entityContext">The context for the new manager.</param>
        /// <param name="mapInfo">Mapping information for the mapper to be created.</param>
        /// <returns></returns>
        protected static IMapper CreateMapperForManager(Type defaultMapperType,
                    IEntityContext entityContext, ObjectMapperInfo mapInfo)
        {
            IMapper mapper;
            // The default type is used when there is no mapping info or its type name is empty. It
            // needs a parameterless constructor and must implement IMapper, or the cast throws.
            if (mapInfo == null || String.IsNullOrEmpty(mapInfo.MapperTypeName))
            {
                mapper = (IMapper)Activator.CreateInstance(defaultMapperType);
            }
            else
            {
                mapper = (IMapper)GenericFactory.Create(mapInfo.MapperTypeName);
            }

            // The provider name is set only from mapping info. Otherwise the mapper keeps its own
            // value.
            if (mapInfo != null)
            {
                mapper.DatabaseProviderName = mapInfo.DatabaseProviderName;
            }

            mapper.Context = entityContext;

            return mapper;
        }

        /// <summary>
        /// Creates the cache key for the object manager's symbol.
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="context">Context information for the business object manager.</param>
        /// <param name="keyParameters">Additional parameters to create a key for the cache.</param>
        /// <returns></returns>
        protected static string CreateKeyForManagerCache(Type objectType, IEntityContext context,
                    params string[] keyParameters)
        {            
            // The key joins the context Id, the type's full name and every extra parameter with no
            // separator. For example, Id 5, type Foo.Bar and parameters "a", "b" give
            // "5Foo.Barab", so parameters "ab" alone give the same key.
            StringBuilder cacheKey = new StringBuilder(context.Id.ToString());

            cacheKey.AppendFormat("{0}", objectType);
            foreach (string parameter in keyParameters)
            {
                cacheKey.Append(parameter);
            }

            return cacheKey.ToString();
        }

        #endregion

        #region Helper Methods
        private static IContextManager GetContextManager()
        {
            return PersistenceKernel.Instance.GetService<IContextManager>();
        }
        #endregion
    }
}
