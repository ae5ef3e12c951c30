using System;
using System.IO;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.Runtime;

namespace Persistence.Tests
{
    /// <summary>
    /// Contexts over the example's mapping (persistence/Entities beside the test assembly).
    /// Servers are found through settings that point at this machine.
    /// </summary>
    internal static class TestContext
    {
        public static readonly string ConfigurationPath = Path.Combine(Path.GetDirectoryName(typeof(TestContext).Assembly.Location), "persistence");

        static TestContext()
        {
            // The PostgreSQL provider connects with a client certificate (localclient.pfx and
            // localclient.key in its settings folder) and its password; pgclient/ holds a test
            // certificate. The password must be set before the provider type is first used.
            VALVAVEL.Core.Persistence.v3._0.Utilities.PostgresOptions.SetSslPassword("valvavel-test");
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Tallatix\PostgreSql\Verzeichnisse"))
            {
                key.SetValue("Settings", Path.Combine(Path.GetDirectoryName(ConfigurationPath), "pgclient"));
            }

            // The PostgreSQL provider reads its data folder (property store with host and port)
            // from this registry value; without a property store it uses localhost:5432.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Tallatix\Tallatix professional\Verzeichnisse"))
            {
                if (key.GetValue("Daten") == null)
                {
                    key.SetValue("Daten", Path.Combine(ConfigurationPath, "data"));
                }
            }
        }

        public static string PostgresConnectionString
        {
            get { return Environment.GetEnvironmentVariable("PERSISTENCE_TEST_PG") ?? "Host=localhost;Port=5432;Database=valvavel_test;Username=valvavel;Password=valvavel;Trust Server Certificate=true"; }
        }

        public static string FirebirdConnectionString
        {
            get { return Environment.GetEnvironmentVariable("PERSISTENCE_TEST_FB") ?? "Data Source=localhost;Database=/var/lib/firebird/3.0/data/valvavel_test.fdb;User ID=valvavel;Password=valvavel"; }
        }

        /// <summary>
        /// A context with one provider of the given type (SQLite, PostgreSql, Firebird ...).
        /// </summary>
        public static EntityContext Create(string name, string providerType, string connectionString)
        {
            var xml = new XmlEntityContext { Name = name, ConfigurationPath = ConfigurationPath, DateTimeRepresentation = DateTimeKind.Local };
            xml.Providers.Add(new XmlDatabaseProvider { Name = "Main", Type = providerType, ConnectionString = connectionString, IsDefault = true });
            return new EntityContext(xml);
        }
    }
}
