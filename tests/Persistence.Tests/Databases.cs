using System;
using System.Data;
using System.IO;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Runtime;

namespace Persistence.Tests
{
    /// <summary>
    /// One context per database, each over the example's schema, emptied before every test.
    /// </summary>
    internal static class Databases
    {
        /// <summary>
        /// Contexts are created once per process and then reused, so each schema script runs only
        /// on a database's first use; every later call only empties the tables.
        /// </summary>
        private static EntityContext _sqlite;
        private static EntityContext _postgres;
        private static EntityContext _firebird;

        public static EntityContext Get(string name)
        {
            switch (name)
            {
                case "SQLite":
                    if (_sqlite == null)
                    {
                        string file = Path.Combine(Path.GetTempPath(), "valvavel-persistence-tests.db");
                        // Deleting the file makes the schema script run against an empty database.
                        // Without it, CREATE statements would meet tables left from an earlier
                        // run.
                        File.Delete(file);
                        _sqlite = TestContext.Create("SQLite", "SQLite", "Data Source=" + file);
                        Execute(_sqlite, File.ReadAllText(Path.Combine(TestContext.ConfigurationPath, "schema.sqlite.sql")));
                    }
                    return Clean(_sqlite);
                case "Postgres":
                    if (_postgres == null)
                    {
                        _postgres = TestContext.Create("Postgres", "PostgreSql", TestContext.PostgresConnectionString);
                        // A server database may still hold tables from an earlier run, and the
                        // schema script creates them again.
                        Execute(_postgres, "DROP TABLE IF EXISTS customer_favorite; DROP TABLE IF EXISTS orders; DROP TABLE IF EXISTS customer;");
                        Execute(_postgres, File.ReadAllText(Path.Combine(TestContext.ConfigurationPath, "schema.postgresql.sql")));
                    }
                    return Clean(_postgres);
                case "Firebird":
                    if (_firebird == null)
                    {
                        _firebird = TestContext.Create("Firebird", "Firebird", TestContext.FirebirdConnectionString);
                        // Each drop runs on its own and its failure is ignored, so a table or
                        // generator that does not exist yet does not stop the schema from being
                        // built.
                        foreach (string drop in new[] { "DROP TABLE customer_favorite", "DROP TABLE orders", "DROP TABLE customer", "DROP GENERATOR customer_GENERATOR", "DROP GENERATOR orders_GENERATOR" })
                        {
                            try { Execute(_firebird, drop); } catch (Exception) { }
                        }
                        Execute(_firebird, File.ReadAllText(Path.Combine(TestContext.ConfigurationPath, "schema.firebird.sql")));
                    }
                    return Clean(_firebird);
                default:
                    throw new ArgumentException(name);
            }
        }

        private static EntityContext Clean(EntityContext context)
        {
            // Rows go in the same order as the drops: customer_favorite and orders before
            // customer.
            Execute(context, "DELETE FROM customer_favorite; DELETE FROM orders; DELETE FROM customer;");
            return context;
        }

        /// <summary>
        /// Runs each ;-separated statement through the context's provider.
        /// </summary>
        public static void Execute(EntityContext context, string sql)
        {
            var provider = (DatabaseProvider)context.GetProviderInstance(null);
            using (new DatabaseConnectionScope(provider))
            {
                // Every ';' ends a statement, so a script must not contain a semicolon inside a
                // literal or a body.
                foreach (string statement in sql.Split(';'))
                {
                    string text = statement.Trim();
                    // Leading "--" lines are removed one at a time. A comment with no newline
                    // takes the rest of the text, and a statement that is only comments ends up
                    // empty and is skipped.
                    while (text.StartsWith("--", StringComparison.Ordinal))
                        text = text.Substring(text.IndexOf('\n') < 0 ? text.Length : text.IndexOf('\n') + 1).Trim();
                    if (text.Length == 0)
                        continue;
                    using (IDbCommand command = provider.NewCommand())
                    {
                        command.CommandText = text;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Runs a query with an optional parameter (name as the SQL names it) and returns its first value.
        /// </summary>
        public static object Scalar(EntityContext context, string sql, string parameterName = null, object value = null)
        {
            var provider = (DatabaseProvider)context.GetProviderInstance(null);
            using (new DatabaseConnectionScope(provider))
            using (IDbCommand command = provider.NewCommand())
            {
                command.CommandText = sql;
                // A parameter is added only when a name is given, and the name must be spelled as
                // the SQL spells it, e.g. "@customer".
                if (parameterName != null)
                {
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.ParameterName = parameterName;
                    parameter.Value = value;
                    command.Parameters.Add(parameter);
                }
                return command.ExecuteScalar();
            }
        }
    }
}
