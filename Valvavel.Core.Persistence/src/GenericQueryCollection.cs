/*
 * Builds generic query entities from the current row of a query's data reader, handing every
 * entity the same map from member names to array positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Data;

namespace Valvavel.Core.Persistence
{
	[DebuggerDisplay("sql = {_sqlStatement}")]
	internal class GenericQueryCollection<T> : QueryObjectBaseCollection<T>
		where T : class, IGenericQueryEntity
	{
		private readonly Dictionary<string, int> _memberNameToArrayIndex;

		public GenericQueryCollection(IEntityContext context,
			DatabaseConnectionScope databaseConnectionScope, IDataReader queryResult, IDbCommand command, String sqlStatement, Dictionary<string, int> memberNameToArrayIndex)
			: base(context, databaseConnectionScope, queryResult, command, sqlStatement)
		{
			_memberNameToArrayIndex = memberNameToArrayIndex;
		}

		public override T Current
		{
			get 
			{
				IDataReader queryResult = ((IQueryObjectResultReader)this).QueryResult;
				// A new array on each read, so each entity owns its values and reading Current
				// twice gives two separate objects.
				object[] values = new object[FieldCount];
				queryResult.GetValues(values);
				// T must offer a public constructor taking the context, the map and the values, as
				// GenericQueryEntity does.
				return (T)Activator.CreateInstance(typeof(T), Context, _memberNameToArrayIndex, values);
			}
		}
	}
}
