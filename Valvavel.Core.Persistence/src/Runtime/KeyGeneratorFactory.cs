using System;
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    ///     Manages the retrieval and caching of key generators.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Do not create instances of it. Use the <see cref="KeyGeneratorFactory.Instance" />
    ///         to obtain the instance of this class.
    ///     </para>
    ///     <para>
    ///         Managers are thread safe (contain no state) so one manager instance is
    ///         usually sufficient for execution, but more instances are permitted.
    ///     </para>
    /// </remarks>
    internal sealed class KeyGeneratorFactory : IRemovableKeyGenerator
    {
        /// <summary>
        /// Created once at type initialisation; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly KeyGeneratorFactory _singleton = new KeyGeneratorFactory();
        /// <summary>
        /// Maps entity type to a map of context id to generator; the inner values are stored as
        /// object and cast back to IKeyGenerator of T on lookup.
        /// </summary>
        public readonly IDictionary<Type, IDictionary<Guid, object>> _keyGeneratorsForType = new Dictionary<Type, IDictionary<Guid, object>>();

        private KeyGeneratorFactory()
        {
        }

        /// <summary>
        ///     Instance of the singleton.
        /// </summary>
        public static KeyGeneratorFactory Instance
        {
            get { return _singleton; }
        }

        #region IKeyGeneratorFactory Members

        /// <summary>
        /// Returns a registered generator for this type and context, otherwise a fresh default
        /// generator that is not cached.
        /// </summary>
        public IKeyGenerator<T> GetKeyGenerator<T>(DatabaseProvider databaseProvider, IEntityContext context)
            where T : class, IEntity
        {
            if (databaseProvider == null)
            {
                throw new ArgumentNullException("databaseProvider");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var type = typeof(T);
            IDictionary<Guid, object> keyGeneratorForContext;
            object keyGenerator;
            // Both levels must hit; a type registered only for other contexts still falls through
            // to the default.
            if (_keyGeneratorsForType.TryGetValue(type, out keyGeneratorForContext))
            {
                if (keyGeneratorForContext.TryGetValue(context.Id, out keyGenerator))
                {
                    return (IKeyGenerator<T>)keyGenerator;
                }
            }

            // create default generator
            return new DefaultKeyGenerator<T>(context, databaseProvider);
        }

        /// <summary>
        /// Registers one generator per type and context id; registering twice for the same pair
        /// makes Add throw.
        /// </summary>
        public void RegisterKeyGenerator<T>(IKeyGenerator<T> keyGenerator, IEntityContext context)
            where T : class, IEntity
        {
            if (keyGenerator == null)
            {
                throw new ArgumentNullException("keyGenerator");
            }

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            Type type = typeof(T);
            IDictionary<Guid, object> keyGeneratorForContext;
            if (_keyGeneratorsForType.TryGetValue(type, out keyGeneratorForContext))
            {
                keyGeneratorForContext.Add(context.Id, keyGenerator);
            }
            else
            {
                keyGeneratorForContext = new Dictionary<Guid, object>();
                keyGeneratorForContext.Add(context.Id, keyGenerator);
                _keyGeneratorsForType.Add(type, keyGeneratorForContext);
            }
        }

        /// <summary>
        /// Removes the context's generator from every type and returns what was removed; an unknown
        /// context yields an empty list.
        /// </summary>
        public IEnumerable<object> RemoveKeyGenerators(IEntityContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // get all registered generators for context
            var removedGenerators = new List<object>();
            foreach (var item in _keyGeneratorsForType)
            {
                // remove them
                object keyGenerator;
                // TryGetValue captures the generator before Remove so it can be returned to the
                // caller.
                if (item.Value.TryGetValue(context.Id, out keyGenerator) && item.Value.Remove(context.Id))
                {
                    removedGenerators.Add(keyGenerator);
                }
            }

            return removedGenerators;
        }

        #endregion
    }
}
