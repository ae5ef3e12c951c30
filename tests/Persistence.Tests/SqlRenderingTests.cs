using System;
using System.Data;
using Valvavel.Core.Persistence;
using Valvavel.Core.Persistence.Exceptions;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;
using Valvavel.Examples.Persistence;
using Xunit;

namespace Persistence.Tests
{
    /// <summary>
    /// An entity mapped to two tables (persistence/Entities/Contact.xml); only rendered.
    /// </summary>
    public class Contact : IEntity
    {
        public static readonly IFieldInfo Name = new FieldInfo(typeof(Contact), "Name");
        public static readonly IFieldInfo City = new FieldInfo(typeof(Contact), "City");

        public IEntityData Data { get; set; }
        public IEntityHandle Handle { get { return null; } }
        public IEntityContext Context { get { return null; } }
        public System.Collections.Generic.IDictionary<IRelationInfo, IRelatedEntityCollection> RelatedEntitiesCache { get { return null; } }
    }

    /// <summary>
    /// Queries rendered by each provider's renderer into its dialect.
    /// </summary>
    public class SqlRenderingTests
    {
        private static ISqlRenderer Renderer(string providerType, ColumnAliasMode mode = ColumnAliasMode.ColumnName)
        {
            // Each provider gets a context name of its own, so the dialects do not share one
            // context.
            var context = TestContext.Create("Render" + providerType, providerType, "Data Source=x");
            // ColumnName mode gives plain columns a TABLE_COLUMN alias such as CUSTOMER_NAME.
            // Tests that expect no aliases pass ColumnAliasMode.None instead.
            return context.GetProviderInstance(null).GetSqlRenderer(context, mode);
        }

        /// <summary>
        /// One query covers the aggregate, join, where, group and order clauses, so a single
        /// expected string per dialect checks them all. The summed column gets the alias Sum rather
        /// than a TABLE_COLUMN alias.
        /// </summary>
        private static SelectQuery CustomerOrders()
        {
            var query = new SelectQuery<Customer>();
            query.Columns.Add(Customer.Fields.Name);
            query.Columns.Add(Order.Fields.Amount, SqlAggregationFunction.Sum);
            query.FromClause.Join(JoinType.Left, Customer.Fields.Id, Order.Fields.CustomerId);
            query.WherePhrase.Terms.AddCompare(Customer.Fields.Name, CompareOperator.Like, "A%");
            query.GroupByTerms.Add(Customer.Fields.Name);
            query.OrderByTerms.Add(OrderByDirection.Descending, Customer.Fields.Name);
            return query;
        }

        /// <summary>
        /// The dialects differ only in how they quote identifiers. PostgreSql and Firebird use
        /// double quotes, and Firebird also upper-cases names and the Sum alias. SQLite, SqlServer
        /// and Jet use brackets, and Sybase leaves names bare.
        /// </summary>
        [Theory]
        [InlineData("PostgreSql", "select \"customer\".\"name\" as \"CUSTOMER_NAME\", sum(\"orders\".\"amount\") as \"Sum\" from \"customer\" left outer join \"orders\" on \"customer\".\"id\" = \"orders\".\"customer_id\" where \"customer\".\"name\" like 'A%' group by \"customer\".\"name\" order by \"customer\".\"name\" desc")]
        [InlineData("SQLite", "select [customer].[name] as [CUSTOMER_NAME], sum([orders].[amount]) as [Sum] from [customer] left outer join [orders] on [customer].[id] = [orders].[customer_id] where [customer].[name] like 'A%' group by [customer].[name] order by [customer].[name] desc")]
        [InlineData("Firebird", "select \"CUSTOMER\".\"NAME\" as \"CUSTOMER_NAME\", sum(\"ORDERS\".\"AMOUNT\") as \"SUM\" from \"CUSTOMER\" left outer join \"ORDERS\" on \"CUSTOMER\".\"ID\" = \"ORDERS\".\"CUSTOMER_ID\" where \"CUSTOMER\".\"NAME\" like 'A%' group by \"CUSTOMER\".\"NAME\" order by \"CUSTOMER\".\"NAME\" desc")]
        [InlineData("Sybase", "select customer.name as CUSTOMER_NAME, sum(orders.amount) as Sum from customer left outer join orders on customer.id = orders.customer_id where customer.name like 'A%' group by customer.name order by customer.name desc")]
        [InlineData("SqlServer", "select [customer].[name] as [CUSTOMER_NAME], sum([orders].[amount]) as [Sum] from [customer] left outer join [orders] on [customer].[id] = [orders].[customer_id] where [customer].[name] like 'A%' group by [customer].[name] order by [customer].[name] desc")]
        [InlineData("Jet", "select [customer].[name] as [CUSTOMER_NAME], sum([orders].[amount]) as [Sum] from [customer] left outer join [orders] on [customer].[id] = [orders].[customer_id] where [customer].[name] like 'A%' group by [customer].[name] order by [customer].[name] desc")]
        public void Select_with_join_where_group_and_order_renders_in_the_dialects_quoting(string provider, string expected)
        {
            Assert.Equal(expected, Renderer(provider).RenderSelect(CustomerOrders()));
        }

        /// <summary>
        /// Top = 5 renders as "LIMIT 5 " with a trailing space on PostgreSql and as "limit 0, 5"
        /// (offset, count) on SQLite. The others use "top 5" right after select.
        /// </summary>
        [Theory]
        [InlineData("PostgreSql", "select \"customer\".\"name\" as \"CUSTOMER_NAME\" from \"customer\" order by \"customer\".\"name\" asc LIMIT 5 ")]
        [InlineData("SQLite", "select [customer].[name] as [CUSTOMER_NAME] from [customer] order by [customer].[name] asc limit 0, 5")]
        [InlineData("Sybase", "select top 5 customer.name as CUSTOMER_NAME from customer order by customer.name asc")]
        [InlineData("SqlServer", "select top 5 [customer].[name] as [CUSTOMER_NAME] from [customer] order by [customer].[name] asc")]
        [InlineData("Jet", "select top 5 [customer].[name] as [CUSTOMER_NAME] from [customer] order by [customer].[name] asc")]
        public void Top_renders_as_the_dialects_row_limit(string provider, string expected)
        {
            var query = new SelectQuery<Customer> { Top = 5 };
            query.Columns.Add(Customer.Fields.Name);
            query.OrderByTerms.Add(OrderByDirection.Ascending, Customer.Fields.Name);
            Assert.Equal(expected, Renderer(provider).RenderSelect(query));
        }

        /// <summary>
        /// Skip = 20 and Take = 10 select rows 21 to 30. The row_number forms keep rownum &gt; 20
        /// and &lt;= 30 (20 + 10). Jet takes the top 30 (skip + take) and reverses them to take the
        /// top 10. It then reverses again to restore ascending order.
        /// </summary>
        [Theory]
        [InlineData("SQLite", "select [customer].[name] as [CUSTOMER_NAME] from [customer] order by [customer].[name] asc limit 20, 10")]
        [InlineData("Firebird", "select first 10 skip 20 \"CUSTOMER\".\"NAME\" as \"CUSTOMER_NAME\" from \"CUSTOMER\" order by \"CUSTOMER\".\"NAME\" asc")]
        [InlineData("PostgreSql", "select * from (select \"customer\".\"name\" as \"CUSTOMER_NAME\", row_number() over (order by \"customer\".\"name\" asc) as \"rownum\" from \"customer\") \"paged\" where \"rownum\" > 20 and \"rownum\" <= 30 order by \"rownum\" asc")]
        [InlineData("SqlServer", "select * from (select [customer].[name] as [CUSTOMER_NAME], row_number() over (order by [customer].[name] asc) as [rownum] from [customer]) [paged] where [rownum] > 20 and [rownum] <= 30 order by [rownum] asc")]
        [InlineData("Jet", "select * from (select top 10 * from (select top 30 [customer].[name] as [CUSTOMER_NAME] from [customer] order by [customer].[name] asc) t1 order by [CUSTOMER_NAME] desc) t2 order by [CUSTOMER_NAME] asc")]
        public void Skip_and_take_page_in_the_dialects_form(string provider, string expected)
        {
            // Paging comes from RenderSkipTake, not RenderSelect. The row_number and Jet forms are
            // both built from this order-by term.
            var query = new SelectQuery<Customer> { Skip = 20, Take = 10 };
            query.Columns.Add(Customer.Fields.Name);
            query.OrderByTerms.Add(OrderByDirection.Ascending, Customer.Fields.Name);
            Assert.Equal(expected, Renderer(provider).RenderSkipTake(query));
        }

        [Theory]
        [InlineData("PostgreSql", "insert into \"orders\" (\"article\", \"amount\") values (@article, @amount)", "@article")]
        [InlineData("SQLite", "insert into [orders] ([article], [amount]) values (@article, @amount)", "@article")]
        [InlineData("Sybase", "insert into orders (article, amount) values (?, ?)", "?")]
        [InlineData("SqlServer", "insert into [orders] ([article], [amount]) values (@article, @amount)", "@article")]
        public void Insert_renders_parameters_and_hands_their_values_to_the_command(string provider, string expected, string firstParameterName)
        {
            var insert = new InsertQuery("orders");
            insert.Terms.Add(new UpdateTerm("article", SqlExpression.Parameter("article", "Pen")));
            insert.Terms.Add(new UpdateTerm("amount", SqlExpression.Parameter("amount", 2.5m)));
            // The same command class serves every provider here; the renderer adds the parameters
            // it renders to whichever command it is given.
            var command = new Sap.Data.SQLAnywhere.SACommand();

            var context = TestContext.Create("Insert" + provider, provider, "Data Source=x");
            IDatabaseProvider database = context.GetProviderInstance(null);
            string sql = database.GetSqlRenderer(context, ColumnAliasMode.None).RenderInsert(insert, command, database);

            Assert.Equal(expected, sql);
            // Both terms become command parameters, and the first keeps its value.
            Assert.Equal(2, command.Parameters.Count);
            Assert.Equal(firstParameterName, ((IDataParameter)command.Parameters[0]).ParameterName);
            Assert.Equal("Pen", ((IDataParameter)command.Parameters[0]).Value);
        }

        [Fact]
        public void Update_and_delete_render_their_where_clause_and_repeated_parameter_names_become_unique()
        {
            var update = new UpdateQuery("customer");
            // The parameter name "name" is used both in set and in where. The second use is
            // renamed @name_1 so the values "B" and "A" stay separate.
            update.Terms.Add(new UpdateTerm("name", SqlExpression.Parameter("name", "B")));
            update.WhereClause.Terms.Add(WhereTerm.CreateCompare(SqlExpression.Field("name"), SqlExpression.Parameter("name", "A"), CompareOperator.Equal));
            var delete = new DeleteQuery("customer");
            // Numbers are inlined as literals, not parameters. Terms of one where clause are
            // joined with "and".
            delete.WhereClause.Terms.Add(WhereTerm.CreateBetween(SqlExpression.Field("id"), SqlExpression.Number(1), SqlExpression.Number(9)));
            delete.WhereClause.Terms.Add(WhereTerm.CreateIsNull(SqlExpression.Field("name")));

            var context = TestContext.Create("Update", "PostgreSql", "Host=localhost");
            IDatabaseProvider database = context.GetProviderInstance(null);
            ISqlRenderer renderer = database.GetSqlRenderer(context, ColumnAliasMode.None);

            Assert.Equal("update \"customer\" set \"name\" = @name where \"name\" = @name_1", renderer.RenderUpdate(update, new Sap.Data.SQLAnywhere.SACommand(), database));
            Assert.Equal("delete from \"customer\" where \"id\" between 1 and 9 and \"name\" is null", renderer.RenderDelete(delete));
        }

        [Fact]
        public void Unions_case_terms_constants_in_lists_and_or_subclauses_render()
        {
            var first = new SelectQuery<Customer>();
            first.Columns.Add(Customer.Fields.Id);
            // An Or clause added as a sub-clause renders in parentheses inside the outer where.
            var orClause = new WhereClause(WhereClauseRelationship.Or);
            // The apostrophe in the inlined string constant is doubled when rendered.
            orClause.Terms.AddCompare(Customer.Fields.Name, CompareOperator.Equal, "O'Neil");
            orClause.Terms.Add(WhereTerm.CreateIn(SqlExpression.FieldInfo(Customer.Fields.Id), new SqlConstantCollection { new SqlConstant(1), new SqlConstant(2) }));
            first.WherePhrase.SubClauses.Add(orClause);
            var second = new SelectQuery<Order>();
            var caseClause = new CaseClause { ElseValue = SqlExpression.String("small") };
            var condition = new WhereClause(WhereClauseRelationship.And);
            condition.Terms.AddCompare(Order.Fields.Amount, CompareOperator.Greater, 100);
            caseClause.Terms.Add(new CaseTerm(condition, SqlExpression.String("big")));
            // The case column takes the explicit alias "size" instead of a derived TABLE_COLUMN
            // alias.
            second.Columns.Add(new SelectColumn(SqlExpression.Case(caseClause), "size"));
            var union = new SqlUnion();
            union.Add(first);
            // DistinctModifier.All yields "union all". The first query added gets no union keyword
            // before it.
            union.Add(second, DistinctModifier.All);

            Assert.Equal("select [customer].[id] as [CUSTOMER_ID] from [customer] where ([customer].[name] = 'O''Neil' or [customer].[id] in (1, 2))"
                + " union all select case when [orders].[amount] > 100 then 'big' else 'small' end as [size] from [orders]",
                Renderer("SqlServer").RenderUnion(union));
        }

        [Fact]
        public void An_entity_of_two_tables_joins_its_further_table_on_the_key()
        {
            // Contact is mapped to two tables. Selecting or filtering on a column of the second
            // table adds an inner join on contact.id = contact_address.contact_id.
            var query = new SelectQuery<Contact>();
            query.Columns.Add(Contact.Name);
            query.Columns.Add(Contact.City);
            query.WherePhrase.Terms.AddCompare(Contact.City, CompareOperator.Equal, "Bonn");
            Assert.Equal("select [contact].[name] as [CONTACT_NAME], [contact_address].[city] as [CONTACT_CITY] from [contact]"
                + " inner join [contact_address] on [contact].[id] = [contact_address].[contact_id] where [contact_address].[city] = 'Bonn'",
                Renderer("SqlServer").RenderSelect(query));
        }

        [Fact]
        public void Row_count_wraps_the_select()
        {
            var query = new SelectQuery<Customer>();
            query.Columns.Add(Customer.Fields.Id);
            // The select becomes a derived table aliased "t", so the count is of the inner
            // select's result rows.
            Assert.Equal("select count(*) as \"cnt\" from (select \"customer\".\"id\" as \"CUSTOMER_ID\" from \"customer\") \"t\"", Renderer("PostgreSql").RenderRowCount(query));
        }

        [Theory]
        [InlineData("PostgreSql", "insert into \"x\" (\"a\") values (@a) returning id")]
        [InlineData("SQLite", "insert into \"x\" (\"a\") values (@a); select last_insert_rowid()")]
        public void Identity_statement_is_joined_to_the_insert(string provider, string expected)
        {
            var context = TestContext.Create("Identity" + provider, provider, "Data Source=x");
            // The key property Id maps to column id, which the PostgreSql form names in "returning
            // id".
            var keys = new System.Collections.ObjectModel.Collection<Valvavel.Core.Persistence.Configuration.PropertyToColumnAssignmentConfiguration>
            {
                new Valvavel.Core.Persistence.Configuration.PropertyToColumnAssignmentConfiguration { Property = "Id", Column = "id" }
            };
            // PostgreSql appends a returning clause to the insert. SQLite appends a second
            // statement that selects last_insert_rowid().
            Assert.Equal(expected, context.GetProviderInstance(null).BuildInsertStatementWihIdentityStatement("insert into \"x\" (\"a\") values (@a)", keys));
        }

        [Fact]
        public void A_skip_without_a_take_skips_rows_on_SQLite()
        {
            EntityContext context = Databases.Get("SQLite");
            Databases.Execute(context, "INSERT INTO customer (name) VALUES ('Anna'); INSERT INTO customer (name) VALUES ('Bert')");
            // With Skip = 1 and no Take, only the second of the two rows in ascending name order
            // remains. The order-by fixes which row is skipped.
            var query = new SelectQuery<Customer> { Skip = 1 };
            query.Columns.Add(Customer.Fields.Name);
            query.OrderByTerms.Add(OrderByDirection.Ascending, Customer.Fields.Name);
            using (new EntityContextScope(context))
            {
                var rows = new GenericQueryEntityAccessor().LoadEntities(query);
                Assert.Equal(new[] { "Bert" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(rows, r => (string)r[Customer.Fields.Name])));
            }
        }

        [Fact]
        public void If_null_gives_the_fallback_for_a_null_column_on_Firebird()
        {
            EntityContext context = Databases.Get("Firebird");
            // Article is not listed in the insert, so it stays null and IfNull returns the
            // fallback "none".
            Databases.Execute(context, "INSERT INTO orders (id, customer_id, amount) VALUES (1, 1, 0)");
            var query = new SelectQuery<Order>();
            query.Columns.Add(new SelectColumn(SqlExpression.IfNull(SqlExpression.FieldInfo(Order.Fields.Article), SqlExpression.String("none")), "article"));
            string sql = context.GetProviderInstance(null).GetSqlRenderer(context, ColumnAliasMode.ColumnName).RenderSelect(query);
            Assert.Equal("none", Databases.Scalar(context, sql));
        }

        [Fact]
        public void Incomplete_queries_are_refused()
        {
            var delete = new DeleteQuery("customer");
            var paged = new SelectQuery<Customer> { Skip = 0, Take = 10 };
            paged.Columns.Add(Customer.Fields.Id);
            var cube = new SelectQuery<Customer> { GroupByWithCube = true };
            cube.Columns.Add(Customer.Fields.Id);

            // A delete without a where clause is refused.
            Assert.Throws<InvalidQueryException>(() => Renderer("PostgreSql").RenderDelete(delete));
            // SqlServer refuses this paged query, which has Skip 0 and no order-by term.
            Assert.Throws<InvalidQueryException>(() => Renderer("SqlServer").RenderSkipTake(paged));
            // SQLite refuses grouping with cube.
            Assert.Throws<InvalidQueryException>(() => Renderer("SQLite").RenderSelect(cube));
            // A select with no entity type and no columns is refused.
            Assert.Throws<InvalidQueryException>(() => Renderer("PostgreSql").RenderSelect(new SelectQuery()));
        }
    }
}
