/*
 * Extends the SQLite provider, changing only the reported factory name and making clones of this
 * subclass.
 */
namespace Valvavel.Core.Persistence.Runtime
{
    public class BtrieveDBProvider : SQLiteDBProvider
    {
        public BtrieveDBProvider(string connectionString, string name) : base(connectionString,name)
        {
        }

        public override IDatabaseProvider Clone()
        {
            // Builds a fresh instance of this subclass, then hands it to OnClone.
            return OnClone(new BtrieveDBProvider((string)ConnectionString.Clone(), Name));
        }

        public override string ProviderFactoryName
        {
            get { return "Valvavel.Persistence.Data.Btrieve"; }
        }
    }
}
