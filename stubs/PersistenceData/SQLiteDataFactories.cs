// Stand-in for the maker's own ADO.NET data providers registered under the invariant names
// "Valvavel.Persistence.Data.SQLite" (LxSQLiteDBProvider) and "Valvavel.Persistence.Data.Btrieve"
// (BtrieveDBProvider), which are not served. Both providers speak the SQLite dialect (they derive
// from SQLiteDBProvider), so these factories hand connections and data adapters on to the SQLite provider
// registered under "System.Data.SQLite" (Mono.Data.Sqlite here): the data lives in the SQLite
// file the connection string names. No Btrieve engine is involved.
using System.Data.Common;

namespace Valvavel.Stubs.PersistenceData
{
    public abstract class SQLiteDataFactory : DbProviderFactory
    {
        private DbProviderFactory _sqlite;

        private DbProviderFactory Sqlite
        {
            get { return _sqlite ?? (_sqlite = DbProviderFactories.GetFactory("System.Data.SQLite")); }
        }

        public override DbConnection CreateConnection() { return Sqlite.CreateConnection(); }
        public override DbDataAdapter CreateDataAdapter() { return Sqlite.CreateDataAdapter(); }
    }

    /// <summary>Registered as "Valvavel.Persistence.Data.SQLite".</summary>
    public sealed class LxSQLiteFactory : SQLiteDataFactory
    {
        public static readonly LxSQLiteFactory Instance = new LxSQLiteFactory();
    }

    /// <summary>Registered as "Valvavel.Persistence.Data.Btrieve".</summary>
    public sealed class BtrieveFactory : SQLiteDataFactory
    {
        public static readonly BtrieveFactory Instance = new BtrieveFactory();
    }
}
