/*
 * Specializes the OLE DB provider for Jet databases. It supplies the Jet SQL renderer, maps only
 * database file, password and user id to connection-string keys, and disallows enlisted
 * transactions. Clone rebuilds a provider from a copy of the connection string and the name, then
 * passes it to OnClone.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.Runtime
{
	public class JetDBProvider : OleDBProvider
	{
		private static readonly IDictionary<DatabaseParameter, string> _connectionStringParameterConversion = InitConnectionStringParameterConversion();

		public JetDBProvider( string strConnection, string name )
			: base( strConnection, name, _connectionStringParameterConversion )
		{
		}

		public override ISqlRenderer GetSqlRenderer( IEntityContext context, ColumnAliasMode columnAliasMode )
		{
			// Requires the concrete EntityContext; another IEntityContext implementation throws
			// InvalidCastException.
			return new JetRenderer( (EntityContext)context, columnAliasMode );
		}

		public override IDatabaseProvider Clone()
		{
			return OnClone( new JetDBProvider( (string)ConnectionString.Clone(), Name ) );
		}

		private static IDictionary<DatabaseParameter, string> InitConnectionStringParameterConversion()
		{
			return new Dictionary<DatabaseParameter, string>( 3 )
			{
				{ DatabaseParameter.DatabaseFile, "Data Source" },
				{ DatabaseParameter.Password, "Password" },
				{ DatabaseParameter.UserId, "User ID" }
			};
		}

		protected override bool AllowEntlistedTransaction()
		{
			return false;
		}
	}
}
