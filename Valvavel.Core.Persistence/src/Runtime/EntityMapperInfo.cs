/*
 * Reads three names for an entity type in a given context from that context's entity
 * configuration: mapper type, database provider and key generator type. The constructor does the
 * reading, so the values are fixed once built; the mapper and provider names are kept in the base
 * class.
 */
using System;

using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	internal class EntityMapperInfo : ObjectMapperInfo
	{
		#region Private Fields

		private string _keyGeneratorTypeName;

		#endregion

		#region Constructor

		public EntityMapperInfo(Type entityType, IEntityContext context)
		{
			Read(entityType, context);
		}

		#endregion

		/// <summary>
		/// For entities, this is the name of the entity key generator type
		/// that should be used for this entity.
		/// </summary>
		public string KeyGeneratorTypeName
		{
			get
			{
				return _keyGeneratorTypeName;
			}
		}




		#region Private Methods

		private void Read(Type entityType, IEntityContext context)
		{
			if (entityType == null)
			{
				throw new ArgumentNullException("entityType");
			}
			// The type must implement IEntity, matched by the interface's full name.
			if (entityType.GetInterface(typeof(IEntity).FullName) == null)
			{
				throw new ArgumentException(ExceptionResources.NotAnIEntity, entityType.FullName);
			}
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}

			EntityConfiguration entityConfig = ((EntityContext)context).GetEntityConfiguration(entityType);
			// With no configuration for the type, all three names stay null.
			if (entityConfig != null)
			{
				MapperTypeName = entityConfig.Mapper;
				DatabaseProviderName = entityConfig.Provider;
				_keyGeneratorTypeName = entityConfig.KeyGenerator;
			}
		}

		#endregion
	}
}
