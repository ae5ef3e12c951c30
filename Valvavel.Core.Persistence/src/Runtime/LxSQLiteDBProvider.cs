namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// The data specific base class for SQLite
	/// </summary>
	public class LxSQLiteDBProvider : SQLiteDBProvider
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LxSQLiteDBProvider"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="name">The name.</param>
		public LxSQLiteDBProvider(string connectionString, string name) : base(connectionString, name)
		{ }

		/// <summary>
		/// Get the provider factory name.
		/// </summary>
		/// <value>
		/// The provider factory name.
		/// </value>
		public override string ProviderFactoryName
		{
			get
			{
				// Fixed name, overriding the one from SQLiteDBProvider.
				return "Valvavel.Persistence.Data.SQLite";
			}
		}

		/// <summary>
		/// Use database column types
		/// </summary>
		/// <value>
		/// true or false.
		/// </value>
		public override bool UseDatabaseColumnTypes
		{
			get
			{
				// Always false for this provider, replacing whatever SQLiteDBProvider returns.
				return false;
			}
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>
		/// A new object that is a copy of this instance.
		/// </returns>
		public override IDatabaseProvider Clone()
		{
			// Builds a new LxSQLiteDBProvider rather than a base SQLiteDBProvider so the clone
			// keeps this subclass's overrides; the result is then passed through OnClone.
			return this.OnClone(new LxSQLiteDBProvider((string)ConnectionString.Clone(), Name));
		}
	}
}
