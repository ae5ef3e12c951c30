/*
 * Turns the rows of a query's data reader into query entities through a data accessor that is
 * initialized with the reader and the configured table mappings.
 */
using System.Diagnostics;
using System.Data;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Core.Persistence
{
	[DebuggerDisplay("sql = {_sqlStatement}")]
	internal class QueryObjectCollection<T> : QueryObjectBaseCollection<T>
		where T : class, IQueryEntity
	{
        internal QueryObjectCollection(IEntityContext context, DatabaseConnectionScope databaseConnectionScope, IDataReader queryResult, IDbCommand command,
									   QueryEntityConfiguration queryEntityConfiguration, QueryObjectIDataAccessor<T> objectDataAccessor, string sqlStatement)
            : base(context, databaseConnectionScope, queryResult, command, sqlStatement)
        {
			_queryEntityConfiguration = queryEntityConfiguration;
            _queryObjectDataAccessor = objectDataAccessor;
        }

		private readonly QueryEntityConfiguration _queryEntityConfiguration;
		private readonly QueryObjectIDataAccessor<T> _queryObjectDataAccessor;
		public override T Current
		{
			get
			{
				// Each read of Current creates a new entity and hands it to the accessor's Set, so
				// repeated reads give distinct objects.
				T entity = _queryObjectDataAccessor.CreateEntity();
				_queryObjectDataAccessor.Set(entity);
				return entity;
			}
		}

		protected override void InternalInit()
		{
            // Without a configuration the accessor is not initialized here, and Current relies on
            // whatever state it already has.
            if (_queryEntityConfiguration != null)
            {
				IQueryObjectResultReader resultReader = this;
				// Binds the accessor to the reader, the table mappings, the main table's primary
				// keys and the provider's column-type flag.
				_queryObjectDataAccessor.Init(resultReader.QueryResult, _queryEntityConfiguration.TableMappingList, _queryEntityConfiguration.MainTableMapping.PrimaryKeyList, DatabaseConnectionScope.DatabaseProvider.UseDatabaseColumnTypes);
            }
            
		}
	}
}
