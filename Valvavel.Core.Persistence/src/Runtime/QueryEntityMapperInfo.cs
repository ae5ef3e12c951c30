/*
 * Reads the mapper type name and database provider name for a query entity type in a given context
 * from that context's query entity configuration, storing both in the base class; no key generator
 * name is read here.
 */
using System;

using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	internal class QueryEntityMapperInfo : ObjectMapperInfo
	{
		#region Constructor

		public QueryEntityMapperInfo(Type entityType, IEntityContext context)
		{
			Read(entityType, context);
		}

		#endregion




		#region Private Methods

		private void Read(Type entityType, IEntityContext context)
		{
			if (entityType == null)
			{
				throw new ArgumentNullException("entityType");
			}
			// The type must implement IQueryEntity, matched by the interface's full name.
			if (entityType.GetInterface(typeof(IQueryEntity).FullName) == null)
			{
				throw new ArgumentException(ExceptionResources.NotAnIQueryEntity, entityType.FullName);
			}
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			QueryEntityConfiguration queryConfig = ((EntityContext)context).GetQueryEntityConfiguration(entityType);
			// With no configuration for the type, both names stay null.
			if (queryConfig != null)
			{
				MapperTypeName = queryConfig.Mapper;
				DatabaseProviderName = queryConfig.Provider;
			}
		}

		#endregion
	}
}
