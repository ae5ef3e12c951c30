/*
 * Configures data access for SQLite. It maps the generic database parameters onto SQLite
 * connection-string keywords and reports named parameter support. Inserts fetch the new row id in
 * the same command text. Renderers are SQLiteRenderer instances, and clones rebuild their
 * connection string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;

using Valvavel.Core.Persistence.Configuration;

namespace Valvavel.Core.Persistence.Runtime
{
	public class SQLiteDBProvider : DatabaseProvider
	{
		/// <summary>
		/// Static, so every instance shares one mapping, which is handed to the base constructor.
		/// </summary>
		private static readonly IDictionary<DatabaseParameter, string> _connectionStringParameterConversion = InitConnectionStringParameterConversion();

		public SQLiteDBProvider(string connectionString, string name)
			: base(connectionString, name, _connectionStringParameterConversion)
		{
		}

		public override string ProviderFactoryName => "System.Data.SQLite";

		public override Parameters ParameterSupport
		{
			get
			{
				CheckIfObjectIsDisposed();
				// Named support makes the query mapper rewrite @name placeholders through
				// SqlParameterReplacer.
				return Parameters.Named;
			}
		}

		public override string IdentityStatement => "select last_insert_rowid()";

		public override bool UseIdentityStatement => true;

		public override bool IntegratedIdentityStatement => true;

		public override bool UseIdentitySequence => false;

		protected override bool UseEnlistConnectionParameter
		{
			get
			{
				CheckIfObjectIsDisposed();
				return true;
			}
		}

		protected override bool ManuallyRemoveEnlistmentFromConnection
		{
			get
			{
				CheckIfObjectIsDisposed();
				return false;
			}
		}

		private static IDictionary<DatabaseParameter, string> InitConnectionStringParameterConversion()
		{
			return new Dictionary<DatabaseParameter, string>(3)
			{
				{ DatabaseParameter.DatabaseFile, "Data Source" },
				{ DatabaseParameter.ConnectionPooling, "Pooling" },
				{ DatabaseParameter.Password, "Password" }
			};
		}

		public override string BuildInsertStatementWihIdentityStatement(string commandText, Collection<PropertyToColumnAssignmentConfiguration> primaryKeyList)
		{
			// For example, "insert into t(a) values(@a)" becomes "insert into t(a) values(@a);
			// select last_insert_rowid()".
			return $"{commandText}; {IdentityStatement}";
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
			return new SQLiteRenderer((EntityContext)context, columnAliasMode);
		}

		public override IDatabaseProvider Clone()
		{
			// The connection string is copied before construction, and BuildConnectionString runs
			// on the clone only after OnClone has returned.
			SQLiteDBProvider sqliteDBProvider = (SQLiteDBProvider)OnClone(new SQLiteDBProvider((string)ConnectionString.Clone(), Name));
			sqliteDBProvider.BuildConnectionString();
			return sqliteDBProvider;
		}
	}
}
