using System;
using System.Collections.Generic;
using System.Globalization;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// A named unit of database access: the providers its context file names (each created when
    /// first asked for) and the entity, query entity and action configurations of its folder.
    /// </summary>
    public class EntityContext : IEntityContext
    {
        private readonly XmlEntityContext _xmlEntityContext;
        private readonly Guid _id = Guid.NewGuid();
        /// <summary>
        /// Holds the providers created so far, with names compared case-sensitively. It is written
        /// only under a lock on itself.
        /// </summary>
        private readonly Dictionary<string, IDatabaseProvider> _providers = new Dictionary<string, IDatabaseProvider>(StringComparer.Ordinal);
        private readonly List<string> _providerNames = new List<string>();
        private readonly Dictionary<string, EntityConfiguration> _entityConfigurations = new Dictionary<string, EntityConfiguration>(StringComparer.Ordinal);
        private readonly Dictionary<string, QueryEntityConfiguration> _queryEntityConfigurations = new Dictionary<string, QueryEntityConfiguration>(StringComparer.Ordinal);
        private readonly Dictionary<string, ActionConfiguration> _actionConfigurations = new Dictionary<string, ActionConfiguration>(StringComparer.Ordinal);
        private string _defaultProviderName;
        private bool _disposed;

        public EntityContext(XmlEntityContext xmlEntityContext)
        {
            if (xmlEntityContext == null)
            {
                throw new ArgumentNullException("xmlEntityContext");
            }

            _xmlEntityContext = xmlEntityContext;

            foreach (XmlDatabaseProvider provider in xmlEntityContext.Providers)
            {
                _providerNames.Add(provider.Name);
                // The first provider is the default until a later one marked Default comes along.
                // Of several marked providers, the last wins: A, B (Default), C (Default) gives C.
                if (provider.IsDefault || _defaultProviderName == null)
                {
                    _defaultProviderName = provider.Name;
                }
            }

            // The configuration files are read here, once per instance. A context read from a
            // stream or a document has no path and uses the configured xml path.
            XmlConfigurationReader.Read(xmlEntityContext.ConfigurationPath ?? AppConfigEnvironment.XmlPath,
                _entityConfigurations, _queryEntityConfigurations, _actionConfigurations);
        }

        public string Name
        {
            get { return _xmlEntityContext.Name; }
        }

        /// <summary>
        /// Differs for every instance, clones included.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        public bool IsDefault
        {
            get { return _xmlEntityContext.IsDefault; }
        }

        public DateTimeKind DateTimeRepresentation
        {
            get { return _xmlEntityContext.DateTimeRepresentation; }
        }

        public IEnumerable<string> ProviderNames
        {
            // Returns a copy, so callers can enumerate it while SetProviderInstance adds names.
            get { return _providerNames.ToArray(); }
        }

        /// <summary>
        /// The provider of that name, created on first use; null or empty names the default provider.
        /// </summary>
        public IDatabaseProvider GetProviderInstance(string providerName)
        {
            CheckIfObjectIsDisposed();
            // With no providers the name is empty, no definition matches, and the lookup throws.
            string name = string.IsNullOrEmpty(providerName) ? _defaultProviderName ?? string.Empty : providerName;
            // The lock makes sure each provider is created only once, even when first calls come
            // in concurrently.
            lock (_providers)
            {
                IDatabaseProvider provider;
                if (!_providers.TryGetValue(name, out provider))
                {
                    XmlDatabaseProvider definition = null;
                    // There is no break, so if several definitions share the name, the last one is
                    // used.
                    foreach (XmlDatabaseProvider candidate in _xmlEntityContext.Providers)
                    {
                        if (candidate.Name == name)
                        {
                            definition = candidate;
                        }
                    }

                    if (definition == null)
                    {
                        throw new InvalidEntityContextException(string.Format(CultureInfo.InvariantCulture,
                            "EntityContext '{0}' has no database provider '{1}'.", Name, providerName));
                    }

                    // The provider is created before it is cached. A constructor that throws
                    // leaves nothing in the cache, and the next call tries again.
                    provider = CreateProvider(definition);
                    _providers.Add(name, provider);
                }
                return provider;
            }
        }

        /// <summary>
        /// Adds the provider or replaces the one of the same name.
        /// </summary>
        public void SetProviderInstance(IDatabaseProvider provider)
        {
            // Duplicate names are kept out of the list. A provider set here is disposed with this
            // context, just like a created one.
            if (!_providerNames.Contains(provider.Name))
            {
                _providerNames.Add(provider.Name);
            }
            lock (_providers)
            {
                _providers[provider.Name] = provider;
            }
        }

        public EntityConfiguration GetEntityConfiguration(Type entityType)
        {
            EntityConfiguration configuration;
            // Keyed by the type's FullName. Returns null when the folder configures no such type.
            _entityConfigurations.TryGetValue(entityType.FullName, out configuration);
            return configuration;
        }

        public QueryEntityConfiguration GetQueryEntityConfiguration(Type entityType)
        {
            QueryEntityConfiguration configuration;
            _queryEntityConfigurations.TryGetValue(entityType.FullName, out configuration);
            return configuration;
        }

        public ActionConfiguration GetActionConfiguration(Type entityType)
        {
            ActionConfiguration configuration;
            _actionConfigurations.TryGetValue(entityType.FullName, out configuration);
            return configuration;
        }

        /// <summary>
        /// Mapper, provider (and key generator) names configured for an entity, query entity or
        /// action type; null for other types, which use the default mapper and provider.
        /// </summary>
        internal ObjectMapperInfo GetMapperInfo(Type type)
        {
            // IEntity is tested first, so a type that implements several of these interfaces gets
            // entity mapper info.
            if (typeof(IEntity).IsAssignableFrom(type))
            {
                return new EntityMapperInfo(type, this);
            }
            if (typeof(IQueryEntity).IsAssignableFrom(type))
            {
                return new QueryEntityMapperInfo(type, this);
            }
            if (typeof(IAction).IsAssignableFrom(type))
            {
                return new ActionMapperInfo(type, this);
            }
            return null;
        }

        /// <summary>
        /// A new context from the same definition, with providers of its own.
        /// </summary>
        internal EntityContext DeepClone()
        {
            // Runs the constructor again, so the configuration files are read anew and no provider
            // instance is shared.
            return new EntityContext(_xmlEntityContext);
        }

        public void Dispose()
        {
            // Only the providers created or set so far are disposed. A second call does nothing.
            if (!_disposed)
            {
                _disposed = true;
                foreach (IDatabaseProvider provider in _providers.Values)
                {
                    provider.Dispose();
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }

        private void CheckIfObjectIsDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        private static IDatabaseProvider CreateProvider(XmlDatabaseProvider provider)
        {
            // A type name without a dot is a short name: "PostgreSql" becomes PostgreSqlDBProvider
            // in DatabaseProvider's namespace. A dotted name is used as given.
            string typeName = provider.Type.IndexOf('.') < 0
                ? typeof(DatabaseProvider).Namespace + "." + provider.Type + "DBProvider"
                : provider.Type;
            // Type.GetType finds the name in the calling assembly or the core library, or as an
            // assembly-qualified name. Otherwise DatabaseProvider's assembly is searched, and a
            // miss there throws.
            Type type = Type.GetType(typeName, false) ?? typeof(DatabaseProvider).Assembly.GetType(typeName, true);
            // The provider type needs a public constructor that takes the connection string and
            // then the name.
            return (IDatabaseProvider)Activator.CreateInstance(type, provider.ConnectionString, provider.Name);
        }
    }
}
