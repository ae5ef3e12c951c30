/*
 * Integration tests for query entities, generic queries and actions. The tests run on SQLite and
 * PostgreSQL, and the first test also runs on Firebird. Each test takes a context from Databases,
 * runs inside an EntityContextScope, fills it with two customers and four orders through Fill, and
 * then checks the rows returned or changed. CustomerTotal receives its row values through Data.
 * OrderActions supplies the command and stored procedure descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;
using Valvavel.Examples.Persistence;
using Xunit;

namespace Persistence.Tests
{
    /// <summary>
    /// A query entity filled by the command of QueryEntities/CustomerTotal.xml.
    /// </summary>
    public class CustomerTotal : IQueryEntity, IQueryEntityDataHandler
    {
        /// <summary>
        /// Row shape that the query framework is expected to place in Data; the Name and Total
        /// properties read through it.
        /// </summary>
        public interface IData : IQueryEntityData
        {
            string Name { get; }
            decimal Total { get; }
        }

        /// <summary>
        /// The body is empty and the context argument is not kept.
        /// </summary>
        protected CustomerTotal(IEntityContext context)
        {
        }

        public IQueryEntityData Data { get; set; }

        public string Name
        {
            // Casts on each read, so a Data of another type throws InvalidCastException and a null
            // Data throws NullReferenceException.
            get { return ((IData)Data).Name; }
        }

        public decimal Total
        {
            get { return ((IData)Data).Total; }
        }
    }

    /// <summary>
    /// The commands and stored procedure of Actions/OrderActions.xml.
    /// </summary>
    public class OrderActions : IAction
    {
        /// <summary>
        /// The name passed to ActionAccessor.Execute selects the configured command.
        /// </summary>
        public static readonly ICommandInfo Reprice = new CommandInfo("Reprice");
        /// <summary>
        /// Passed to ActionFacade.Execute in the PostgreSQL stored procedure test.
        /// </summary>
        public static readonly IStoredProcedureInfo CountOrders = new StoredProcedureInfo("CountOrders");
    }

    /// <summary>
    /// Query entities, generic query entities and actions on PostgreSQL and SQLite.
    /// </summary>
    public class QueryTests
    {
        /// <summary>
        /// Adds Anna with orders of 10 and 5, and Bert with orders of 7 and 1. Returns Anna so that
        /// tests can use her Id.
        /// </summary>
        private static Customer Fill(EntityContext context)
        {
            var customers = new EntityAccessor<Customer>(context);
            var orders = new EntityAccessor<Order>(context);
            Customer anna = null, bert = null;
            // Customers are committed in their own scope before the second scope reads their Id
            // into the orders.
            using (var scope = new EntityTransactionScope(context))
            {
                anna = customers.New(); anna.Name = "Anna";
                bert = customers.New(); bert.Name = "Bert";
                scope.Complete();
            }
            using (var scope = new EntityTransactionScope(context))
            {
                foreach (var item in new[] { Tuple.Create(anna, 10m), Tuple.Create(anna, 5m), Tuple.Create(bert, 7m), Tuple.Create(bert, 1m) })
                {
                    Order order = orders.New();
                    order.CustomerId = item.Item1.Id;
                    order.Amount = item.Item2;
                    // Article is set on every order even though no assertion reads it.
                    order.Article = "x";
                }
                scope.Complete();
            }
            return anna;
        }

        private static ISqlParameterCollection Minimum(int value)
        {
            return new SqlParameterCollection { new SqlParameter(new ParameterInfo("minimum"), value) };
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        [InlineData("Firebird")]
        public void Query_entities_run_their_configured_command_with_parameters_and_page(string database)
        {
            EntityContext context = Databases.Get(database);
            using (new EntityContextScope(context))
            {
                Fill(context);
                var accessor = new QueryEntityAccessor<CustomerTotal>();

                // The expected totals count only orders of at least the minimum. With 5, Bert's
                // order of 1 drops out, so Bert shows 7 rather than 8, while Anna keeps 10 + 5 =
                // 15.
                IList<CustomerTotal> totals = accessor.LoadEntities(Minimum(5));
                // decimal.ToInt32 truncates the total so that the expected strings carry no
                // decimal places.
                Assert.Equal(new[] { "Anna:15", "Bert:7" }, totals.Select(t => t.Name + ":" + decimal.ToInt32(t.Total)).ToArray());

                // With a minimum of 8, only Anna's order of 10 qualifies. Single() asserts one row
                // as well as its name.
                using (IQueryEntityCollection<CustomerTotal> reader = accessor.GetEntityReader(Minimum(8)))
                {
                    Assert.Equal("Anna", reader.Single().Name);
                }

                // A minimum of 0 gives two rows, and a page size of 1 makes two pages. LoadPage(1)
                // returns the second row, Bert, so page numbers start at 0.
                var pager = new QueryEntityPager<CustomerTotal>(new SqlQueryEntity(null), Minimum(0), 1, accessor);
                Assert.Equal(2, pager.PageCount);
                Assert.Equal("Bert", pager.LoadPage(1).Single().Name);
            }
        }

        [Fact]
        public void Two_entity_readers_open_at_once_each_read_their_own_rows()
        {
            EntityContext context = Databases.Get("SQLite");
            using (new EntityContextScope(context))
            {
                Fill(context);
                var accessor = new QueryEntityAccessor<CustomerTotal>();
                using (IQueryEntityCollection<CustomerTotal> first = accessor.GetEntityReader(Minimum(8)))
                using (IQueryEntityCollection<CustomerTotal> second = accessor.GetEntityReader(Minimum(0)))
                {
                    // The calls are interleaved: first reads one row while second reads two. Each
                    // reader must keep its own position while both are open.
                    Assert.True(first.MoveNext());
                    Assert.True(second.MoveNext());
                    Assert.True(second.MoveNext());
                    Assert.Equal("Anna", first.Current.Name);
                    Assert.Equal("Bert", second.Current.Name);
                }
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void An_in_parameter_with_one_value_selects_its_row(string database)
        {
            EntityContext context = Databases.Get(database);
            using (new EntityContextScope(context))
            {
                Fill(context);
                // The array holds a single element, which tests an IN list with only one value.
                var names = new SqlParameterCollection { new SqlParameter(new ParameterInfo("names"), new[] { "Anna" }) };

                // SelectInfo picks the configured select named ByNames instead of the default
                // command.
                IList<CustomerTotal> totals = new QueryEntityAccessor<CustomerTotal>().LoadEntities(names, new SelectInfo("ByNames"));
                Assert.Equal(new[] { "Anna:15" }, totals.Select(t => t.Name + ":" + decimal.ToInt32(t.Total)).ToArray());
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void Generic_queries_select_fields_into_generic_query_entities_and_page(string database)
        {
            EntityContext context = Databases.Get(database);
            using (new EntityContextScope(context))
            {
                Fill(context);
                var query = new SelectQuery<Customer>();
                query.Columns.Add(Customer.Fields.Name);
                // Sums Amount for each customer name over the joined orders, giving Anna 15 and
                // Bert 8.
                query.Columns.Add(Order.Fields.Amount, SqlAggregationFunction.Sum);
                query.FromClause.Join(Customer.Fields.Id, Order.Fields.CustomerId);
                query.GroupByTerms.Add(Customer.Fields.Name);
                // The descending name order puts Bert first, so rows[1][1] below is Anna's sum,
                // read by column position.
                query.OrderByTerms.Add(OrderByDirection.Descending, Customer.Fields.Name);
                var accessor = new GenericQueryEntityAccessor();

                IList<GenericQueryEntity> rows = accessor.LoadEntities(query);
                Assert.Equal(new[] { "Bert", "Anna" }, rows.Select(r => (string)r[Customer.Fields.Name]).ToArray());
                Assert.Equal(15m, Convert.ToDecimal(rows[1][1]));
                // Count returns the number of grouped rows, which is 2, not the four order rows.
                Assert.Equal(2, accessor.Count(query));

                var pager = new GenericQueryEntityPager<GenericQueryEntity>(query, 1, accessor);
                // Page 1 with a page size of 1 is the second row in descending order, which is
                // Anna.
                Assert.Equal("Anna", (string)pager.LoadPage(1).Single()[Customer.Fields.Name]);
            }
        }

        [Theory]
        [InlineData("SQLite")]
        [InlineData("Postgres")]
        public void Actions_run_their_configured_command(string database)
        {
            EntityContext context = Databases.Get(database);
            using (new EntityContextScope(context))
            {
                Customer anna = Fill(context);
                var parameters = new SqlParameterCollection
                {
                    new SqlParameter(new ParameterInfo("factor"), 2),
                    new SqlParameter(new ParameterInfo("customer"), anna.Id)
                };

                // The expected return of 2 matches Anna's two orders. After doubling, her sum is
                // (10 + 5) × 2 = 30.
                Assert.Equal(2, new ActionAccessor<OrderActions>().Execute(OrderActions.Reprice, parameters));
                Assert.Equal(30m, Convert.ToDecimal(Databases.Scalar(context, "select sum(amount) from orders where customer_id = @customer", "@customer", anna.Id)));
            }
        }

        [Fact]
        public void Stored_procedures_run_through_the_action_on_postgres_with_their_output_parameters()
        {
            EntityContext context = Databases.Get("Postgres");
            // CREATE OR REPLACE lets repeated runs redefine the function without failing.
            Databases.Execute(context, "CREATE OR REPLACE FUNCTION count_orders(p_customer integer, OUT p_result integer) AS 'SELECT count(*)::int FROM orders WHERE customer_id = p_customer' LANGUAGE sql");
            using (new EntityContextScope(context))
            {
                Customer anna = Fill(context);
                var parameters = new SqlParameterCollection { new SqlParameter(new ParameterInfo("customer"), anna.Id) };

                new ActionFacade<OrderActions>().Execute(OrderActions.CountOrders, parameters);

                // The collection held only "customer" before the call. Execute must add the output
                // parameter named "result", whose value equals Anna's order count of 2.
                Assert.Equal(2, parameters.Single(p => p.Name == "result").Value);
            }
        }
    }
}
