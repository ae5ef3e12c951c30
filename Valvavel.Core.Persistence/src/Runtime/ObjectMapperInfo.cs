using System.Runtime.Remoting.Messaging;

using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Holds the mapper and provider names that a subclass reads from configuration in its
	/// constructor.
	/// </summary>
	internal abstract class ObjectMapperInfo
	{
		#region Private Fields

		private string _databaseProviderName;
		private string _mapperTypeName;

		#endregion

		#region Constructor

		/// <summary>
		/// Protected so only subclasses, which fill the names from configuration, can create it.
		/// </summary>
		protected ObjectMapperInfo()
		{
		}

		#endregion




		/// <summary>
		/// The name of the database provider that should be used for this entity.
		/// </summary>
		public string DatabaseProviderName
		{
			get
			{
				return _databaseProviderName;
			}
			// Set only by subclasses while reading configuration; read-only to callers.
			protected set
			{
				_databaseProviderName = value;
			}
		}

		/// <summary>
		/// For entities, this is the name of the entity mapper type
		/// that should be used for this entity.  For queries, this is the name
		/// of the query entity mapper type that should be used for this query entity.
		/// </summary>
		public string MapperTypeName
		{
			get
			{
				return _mapperTypeName;
			}
			protected set
			{
				_mapperTypeName = value;
			}
		}
	}
}
