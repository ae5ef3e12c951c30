/*
 * Configures SQL Server access on top of DatabaseProvider with fixed settings: named parameters,
 * the SqlClient factory name, the enlist parameter and a SQL Server renderer. A static table,
 * built once and shared by every instance through the base constructor, translates the generic
 * connection parameters into SqlClient connection-string keywords. Clone builds a new provider
 * with the same connection string and name and passes it to OnClone.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// SQL Server settings: named parameters, identity read with SCOPE_IDENTITY in the same batch.
	/// </summary>
	public class SqlServerDBProvider : DatabaseProvider
	{
		private static readonly IDictionary<DatabaseParameter, string> _connectionStringParameterConversion = InitConnectionStringParameterConversion();

		public SqlServerDBProvider(string connectionString, string name)
			: base(connectionString, name, _connectionStringParameterConversion)
		{
		}

		public override string IdentityStatement
		{
			get
			{
				CheckIfObjectIsDisposed();
				// SCOPE_IDENTITY returns the last identity value created in the current scope, so
				// identities inserted by triggers don't affect it. It returns NULL when no
				// identity insert has run.
				return "SELECT SCOPE_IDENTITY() AS [ID]";
			}
		}

		/// <summary>
		/// Reserved: <see cref="ColumnAliasMode"/>
		/// </summary>
		/// <param name="context"></param>
		/// <param name="columnAliasMode"></param>
		/// <returns></returns>
		[SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
		public override ISqlRenderer GetSqlRenderer(IEntityContext context, ColumnAliasMode columnAliasMode)
		{
			return new SqlServerRenderer((EntityContext)context, columnAliasMode);
		}

		/// <summary>
		/// Sets the SqlClient-specific SqlDbType from the schema row's ProviderType before the base
		/// applies the rest. The cast throws if the parameter is not a SqlClient SqlParameter.
		/// </summary>
		protected override void OnSetSchemaInfo(DbParameter parameter, DataRow schemaInfo)
		{
			((System.Data.SqlClient.SqlParameter)parameter).SqlDbType = (SqlDbType)schemaInfo[SchemaTableColumn.ProviderType];
			base.OnSetSchemaInfo(parameter, schemaInfo);
		}

		public override bool IntegratedIdentityStatement => true;

		public override Parameters ParameterSupport
		{
			get
			{
				CheckIfObjectIsDisposed();
				return Parameters.Named;
			}
		}

		public override string ProviderFactoryName => "System.Data.SqlClient";

		protected override bool UseEnlistConnectionParameter
		{
			get
			{
				CheckIfObjectIsDisposed();
				return true;
			}
		}

		private static IDictionary<DatabaseParameter, string> InitConnectionStringParameterConversion()
		{
			// Server maps to Data Source here, while for SQLite Data Source is the database file.
			return new Dictionary<DatabaseParameter, string>(6)
			{
				{ DatabaseParameter.DatabaseFile, "AttachDbFilename" },
				{ DatabaseParameter.DatabaseName, "Initial Catalog" },
				{ DatabaseParameter.Password, "Password" },
				{ DatabaseParameter.ServerName, "Data Source" },
				{ DatabaseParameter.UserId, "User ID" },
				{ DatabaseParameter.ConnectionPooling, "Pooling" }
			};
		}
		public override IDatabaseProvider Clone()
		{
			return OnClone(new SqlServerDBProvider((string)ConnectionString.Clone(), Name));
		}
	}
}
