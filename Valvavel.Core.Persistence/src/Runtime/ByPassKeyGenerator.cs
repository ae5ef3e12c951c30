/*
 * Builds an entity handle from the primary key values the entity already holds, instead of
 * generating new ones. Key properties are read by reflection in the order of the configured
 * primary key list.
 */
using System.Collections.Generic;
using System.Reflection;
using Valvavel.Core.Persistence.Configuration;

using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
    public class ByPassKeyGenerator<T> : KeyGenerator<T> where T : class, IEntity
    {
        public ByPassKeyGenerator(IEntityContext entityContext) : base(entityContext)
        {
        }

        public ByPassKeyGenerator(IEntityContext entityContext, string provider) : base(entityContext, provider)
        {
        }

        public override IEntityHandle<T> GetNewId(T entity, IList<PropertyToColumnAssignmentConfiguration> primaryKeyList, string table)
        {
            List<object> keys = new List<object>();

            var type = typeof(T);

            foreach (PropertyToColumnAssignmentConfiguration primaryKeyConfiguration in primaryKeyList)
            {
                // The property name comes from configuration, and a name that T lacks throws
                // KeyGeneratorException.
                PropertyInfo primaryKeyPI = type.GetProperty(primaryKeyConfiguration.Property);

                if (primaryKeyPI == null)
                {
                    throw new KeyGeneratorException(ExceptionResources.PrimaryKeyNotFoundError);
                }

                // The value is taken as it stands, so an unset key yields its default or null in
                // the handle.
                keys.Add(primaryKeyPI.GetValue(entity, null));
            }

            // An empty primary key list produces a handle with an empty key array.
            return new EntityHandle<T>(keys.ToArray());
        }
    }
}
