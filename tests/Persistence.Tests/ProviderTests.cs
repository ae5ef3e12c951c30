using System;
using System.Data;
using System.IO;
using System.Linq;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Examples.Persistence;
using Xunit;

namespace Persistence.Tests
{
    /// <summary>
    /// The providers without a server here, each created from its context entry.
    /// </summary>
    public class ProviderTests
    {
        [Theory]
        [InlineData("LxSQLite")]
        [InlineData("Btrieve")]
        public void SQLite_dialect_providers_run_entities_through_their_data_provider(string providerType)
        {
            // Each provider type gets its own file, deleted first so the schema script starts from
            // an empty database.
            string file = Path.Combine(Path.GetTempPath(), "valvavel-" + providerType + ".db");
            File.Delete(file);
            // The provider type serves as both the context name and the provider type.
            EntityContext context = TestContext.Create(providerType, providerType, "Data Source=" + file);
            Databases.Execute(context, File.ReadAllText(Path.Combine(TestContext.ConfigurationPath, "schema.sqlite.sql")));
            var customers = new EntityAccessor<Customer>(context);
            using (new EntityContextScope(context))
            {
                using (var scope = new EntityTransactionScope(context))
                {
                    customers.New().Name = providerType;
                    scope.Complete();
                }
                Assert.Equal(providerType, customers.LoadEntities().Single().Name);
            }
        }

        [Fact]
        public void A_provider_whose_parameters_are_reset_still_logs_in_with_its_password()
        {
            EntityContext context = TestContext.Create("FirebirdReset", "Firebird", TestContext.FirebirdConnectionString);
            var provider = (DatabaseProvider)context.GetProviderInstance(null);
            // After its connection string parameters are reset, the provider must still connect
            // with the configured password. rdb$database is Firebird's one-row system table, so
            // the query returns exactly 1.
            provider.ResetConnectionStringParameters();
            using (new DatabaseConnectionScope(provider))
            using (IDbCommand command = provider.NewCommand())
            {
                command.CommandText = "select 1 from rdb$database";
                Assert.Equal(1, Convert.ToInt32(command.ExecuteScalar()));
            }
        }

        [Fact]
        public void Sybase_provider_builds_positioned_commands_releases_their_parameters_and_reports_that_no_server_answers()
        {
            // No server is expected at this host; the connection string only has to be parsable.
            EntityContext context = TestContext.Create("Sybase", "Sybase", "Host=localhost;ServerName=demo;UserID=dba;Password=sql");
            var provider = (DatabaseProvider)context.GetProviderInstance(null);
            IDbCommand command = provider.NewCommand();
            // "?" is the parameter name because this provider supports positioned parameters only,
            // as checked below.
            command.Parameters.Add(provider.CreateParameter(command, "?", 5, null));

            Assert.Equal(Parameters.Positioned, provider.ParameterSupport);
            Assert.Equal("?", provider.GetSqlRenderer(context, ColumnAliasMode.None).RenderParameter("id"));
            // Disposing the parameters clears their values; the first parameter's Value must be
            // null afterwards.
            Valvavel.Core.Persistence.Utilities.SAParameterDisposer.DisposeSAParameters(command);
            Assert.Null(((IDataParameter)command.Parameters[0]).Value);
            // Either opening or disposing the connection scope must fail with
            // PersistenceException, because no server answers.
            Assert.Throws<PersistenceException>(() => new DatabaseConnectionScope(provider).Dispose());
        }
    }
}
