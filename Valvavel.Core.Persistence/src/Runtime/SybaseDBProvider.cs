/*
 * Configures data access for SQL Anywhere. It replaces the provider factory with a transactional
 * wrapper and binds each new command to the transaction inside that wrapper. It reports positioned
 * parameters, sends strings as AnsiString and maps generic connection settings to this driver's
 * keywords.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;


namespace Valvavel.Core.Persistence.Runtime
{
	public class SybaseDBProvider : DatabaseProvider
	{
		/// <summary>
		/// Built on the first ProviderFactory read and also stored in base.ProviderFactory, so the
		/// base class and later reads use the same wrapper.
		/// </summary>
		private DbProviderFactory _dbProviderFactory;
		private static readonly IDictionary<DatabaseParameter, string> _connectionStringParameterConversion = InitConnectionStringParameterConversion();

		public SybaseDBProvider(string connectionString, string name)
			: base(connectionString, name, _connectionStringParameterConversion)
		{
		}

		public override string ProviderFactoryName => "Sap.Data.SQLAnywhere";

		public override DbProviderFactory ProviderFactory
		{
			get
			{
				if (_dbProviderFactory == null)
				{
					TransactionalConfiguration transactionalConfig = new TransactionalConfiguration(ProviderFactoryName, "prepare to commit");
					_dbProviderFactory = new TransactionalFactory(transactionalConfig);
					base.ProviderFactory = _dbProviderFactory;
				}

				return _dbProviderFactory;
			}
		}

		public override Parameters ParameterSupport
		{
			get
			{
				// Unlike the other overrides here, this getter has no disposed check. The query
				// mapper handles Positioned through the same replacement path as Named.
				return Parameters.Positioned;
			}
		}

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
			// Password and ShortPassword are separate entries that map to different keywords,
			// "Password" and "pwd".
			return new Dictionary<DatabaseParameter, string>(8)
			{
				{ DatabaseParameter.DatabaseFile, "DatabaseFile" },
				{ DatabaseParameter.DatabaseName, "DatabaseName" },
				{ DatabaseParameter.DataSourceName, "DataSourceName" },
				{ DatabaseParameter.Password, "Password" },
				{ DatabaseParameter.ShortPassword, "pwd" },
				{ DatabaseParameter.ServerName, "servername" },
				{ DatabaseParameter.UserId, "UserID" },
				{ DatabaseParameter.ConnectionPooling, "Pooling" }
			};
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
			Justification = "Reviewed.")]
		public override IDbCommand NewCommand()
		{
			CheckIfObjectIsDisposed();

			IDbCommand command = DbConnection.CreateCommand();
			SetCommandTimeout(command);

			if (DbTransaction != null)
			{
				// The command is given the wrapped inner transaction, and the cast throws if
				// DbTransaction is not a TransactionalTransaction.
				command.Transaction = ((TransactionalTransaction)DbTransaction).InternalTransaction;
			}

			return command;
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
			Justification = "Reviewed. Suppression is OK here.")]
		public override IDbDataParameter CreateParameter(IDbCommand command, string parameterName, object value, DataRow schemaInfo)
		{
			CheckIfObjectIsDisposed();

			DbParameter parameter = ((DbCommand)command).CreateParameter();

			parameter.ParameterName = parameterName;
			// Null becomes DBNull.Value, because ADO.NET parameters represent a database null that
			// way.
			parameter.Value = value ?? DBNull.Value;

			if (value is string)
			{
				// Every string value is sent as AnsiString rather than the provider's default
				// string type.
				parameter.DbType = DbType.AnsiString;
			}

			// schemaInfo is optional; the query mapper always passes null, so no schema details
			// are applied there.
			if (schemaInfo != null)
			{
				OnSetSchemaInfo(parameter, schemaInfo);
			}

			return parameter;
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
			return new SybaseRenderer((EntityContext)context, columnAliasMode);
		}

		public override IDatabaseProvider Clone()
		{
			// Unlike SQLiteDBProvider.Clone, this does not call BuildConnectionString after
			// OnClone.
			return OnClone(new SybaseDBProvider((string)ConnectionString.Clone(), Name));
		}
	}
}
