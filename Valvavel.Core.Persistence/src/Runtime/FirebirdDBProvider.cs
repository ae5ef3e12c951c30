/*
 * Configures the shared database provider for Firebird. It maps generic connection parameters to
 * Firebird connection-string keywords and reports named-parameter support. New identity values
 * come from querying a per-table generator, not from an identity statement. Clone builds a fresh
 * provider from a copy of the connection string and the same name, then passes it through OnClone.
 */
using System.Globalization;
using System.Collections.Generic;


namespace Valvavel.Core.Persistence.Runtime
{
	public class FirebirdDBProvider : DatabaseProvider
	{
		/// <summary>
		/// Built once by a static initializer and shared by every instance; the base constructor
		/// receives it.
		/// </summary>
		private static readonly IDictionary<DatabaseParameter, string> _connectionStringParameterConversion = InitConnectionStringParameterConversion();

		public FirebirdDBProvider( string connectionString, string name )
			: base( connectionString, name, _connectionStringParameterConversion )
		{
		}

		public override string ProviderFactoryName
		{
			get { return "FirebirdSql.Data.FirebirdClient"; }
		}

		public override Parameters ParameterSupport
		{
			get
			{
				CheckIfObjectIsDisposed();

				return Parameters.Named;
			}
		}

		public override bool UseIdentityStatement
		{
			get { return false; }
		}

		public override bool UseIdentitySequence
		{
			get { return true; }
		}

		private static IDictionary<DatabaseParameter, string> InitConnectionStringParameterConversion()
		{
			return new Dictionary<DatabaseParameter, string>( 7 )
			{
				{ DatabaseParameter.DatabaseFile, "Database" },
				{ DatabaseParameter.DatabaseName, "Initial Catalog" },
				{ DatabaseParameter.Password, "Password" },
				{ DatabaseParameter.ServerName, "Data Source" },
				{ DatabaseParameter.UserId, "User ID" },
				{ DatabaseParameter.ConnectionPooling, "Pooling" },
				{ DatabaseParameter.ServerType, "Server Type" }
			};
		}

		public override ISqlRenderer GetSqlRenderer( IEntityContext context, ColumnAliasMode columnAliasMode )
		{
			// The cast needs the concrete EntityContext; any other IEntityContext implementation
			// throws InvalidCastException here.
			return new FirebirdRenderer( (EntityContext)context, columnAliasMode );
		}

		public override string GetIdentitySequenceStatement( string tableName )
		{
			// For table ORDERS this yields SELECT GEN_ID(ORDERS_GENERATOR, 1) AS ID FROM
			// RDB$DATABASE, so each table needs a generator named with the _GENERATOR suffix; the
			// name is inserted as given, without quoting.
			return string.Format( CultureInfo.InvariantCulture, "SELECT GEN_ID({0}_GENERATOR, 1) AS ID FROM RDB$DATABASE", tableName );
		}

		public override IDatabaseProvider Clone()
		{
			return OnClone( new FirebirdDBProvider( (string)ConnectionString.Clone(), Name ) );
		}
	}
}
