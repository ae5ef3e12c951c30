using System;
using System.IO;
using System.Linq;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;
using Valvavel.Examples.Persistence;

/// <summary>
/// Saves a customer with two orders through the entity context "SQLite" (or the one named by the
/// second argument) of persistence/EntityContext/Contexts.xml, loads it back and sums its orders.
/// </summary>
public static class PersistenceExample
{
    public static int Run(string[] args)
    {
        // args[0] names the example; args[1], if given, selects the entity context.
        string contextName = args.Length > 1 ? args[1] : "SQLite";
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "persistence");
        IEntityContext context = PersistenceKernel.Instance.GetService<IContextManager>().GetContext(contextName);

        using (new EntityContextScope(context))
        {
            var provider = (DatabaseProvider)context.GetProviderInstance(null);
            // Every context other than "SQLite" gets the PostgreSQL schema.
            string schema = contextName == "SQLite" ? "schema.sqlite.sql" : "schema.postgresql.sql";
            using (new DatabaseConnectionScope(provider))
            {
                // The schema is split at ';'. The DELETEs then empty the tables, referencing
                // tables first, so every run starts with no rows.
                foreach (string sql in File.ReadAllText(Path.Combine(folder, schema)).Split(';')
                    .Concat(new[] { "DELETE FROM customer_favorite", "DELETE FROM orders", "DELETE FROM customer" }))
                {
                    // Drops "--" comment lines. The whitespace after the last ';' becomes empty
                    // and is skipped below.
                    string statement = string.Join("\n", sql.Split('\n').Where(line => !line.TrimStart().StartsWith("--"))).Trim();
                    if (statement.Length == 0) continue;
                    using (var command = provider.NewCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }

            var customers = new EntityAccessor<Customer>(context);
            var orders = new EntityAccessor<Order>(context);
            Customer alice;
            // The customer is committed in its own transaction before orders are added to it.
            using (var scope = new EntityTransactionScope(context))
            {
                alice = customers.New();
                alice.Name = "Alice";
                scope.Complete();
            }
            using (var scope = new EntityTransactionScope(context))
            {
                var list = alice.Orders;
                foreach (var item in new[] { Tuple.Create("Pen", 2.5m), Tuple.Create("Ink", 4m) })
                {
                    Order order = orders.New();
                    list.Add(order);
                    order.Article = item.Item1;
                    order.Amount = item.Item2;
                }
                scope.Complete();
            }

            // Reloads by Id to print what was stored.
            Customer loaded = customers.LoadById(alice.Id);
            Console.WriteLine("Context {0}: customer {1} has {2} orders: {3}", contextName, loaded.Name, loaded.Orders.Count,
                string.Join(", ", loaded.Orders.Select(o => o.Article + " " + o.Amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture))));

            var total = new SelectQuery<Customer>();
            total.Columns.Add(Customer.Fields.Name);
            total.Columns.Add(Order.Fields.Amount, SqlAggregationFunction.Sum);
            total.FromClause.Join(Customer.Fields.Id, Order.Fields.CustomerId);
            total.GroupByTerms.Add(Customer.Fields.Name);
            // Single relies on the DELETEs above leaving exactly one customer, so the query
            // returns one group. row[1] is the second column, the sum.
            GenericQueryEntity row = new GenericQueryEntityAccessor().LoadEntities(total).Single();
            // Convert.ToDecimal accepts whatever numeric type the database returns for the sum:
            // 2.50 + 4.00 prints 6.50.
            Console.WriteLine("Total of {0}: {1:0.00}", row[Customer.Fields.Name], Convert.ToDecimal(row[1], System.Globalization.CultureInfo.InvariantCulture));
        }
        return 0;
    }
}
