namespace Valvavel.Core.Persistence.Runtime
{
	using System;
	using System.Globalization;
	using System.Text;
	using Valvavel.Core.Persistence.SqlQuery;
    using VALVAVEL.Core.Persistence.v3._0.Resources;

    /// <summary>
    /// SqlRenderer for SQLite
    /// </summary>
    internal class SQLiteRenderer : SqlRenderer
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteRenderer"/> class.
        /// </summary>
        /// <param name="context">database context</param>
        /// <param name="columnAliasMode">column alias rendering mode</param>
        internal SQLiteRenderer(EntityContext context, ColumnAliasMode columnAliasMode)
            : base(context, columnAliasMode, '[', ']')
        { }

        #endregion

        #region Methods

        /// <summary>
        /// Renders sql ifnull function.
        /// </summary>
        /// <param name="builder">string builder</param>
        /// <param name="expr">expression</param>
        protected override void IfNull(StringBuilder builder, SqlExpression expr)
        {
            builder.Append("ifnull(");
            this.AppendExpression(builder, expr.SubExpr1);
            builder.Append(", ");
            this.AppendExpression(builder, expr.SubExpr2);
            builder.Append(")");
        }

        /// <summary>
        /// Renders the given select query.
        /// </summary>
        /// <param name="selectQuery">the SQLite select query</param>
        /// <returns>the actual sql string to be send to the database</returns>
        public override string RenderSelect(ISelectQuery selectQuery)
        {
            var _sqlSelectQuery = (SelectQuery) selectQuery; 
            
            // The public path always starts at offset 0 and uses Top as the row limit. A Top of -1
            // renders no limit clause at all.
            var res = this.RenderSelect(_sqlSelectQuery, forRowCount: false, offset: 0, limitRows: _sqlSelectQuery.Top);
            SqlStatementTracer.TraceSqlQuery(res);

            return res;
        }

        private string RenderSelect(SelectQuery selectQuery, bool forRowCount, int offset, int limitRows)
        {
            var query = ConvertEntityTypeToTableAndJoins(selectQuery);

            query.Validate();

            StringBuilder builder = new StringBuilder();

            AppendSelect(builder, query.Distinct);
            if (forRowCount)
            {
                // For a row count, the column list is replaced by count(*) with the alias "cnt".
                AppendSelectColumn(builder, new SelectColumn("*", null, "cnt", SqlAggregationFunction.Count));
            }
            else
            {
                AppendSelectColumns(builder, query.Columns);
            }

            AppendFromClause(builder, query.FromClause, query.TableSpace);

            AppendWhere(builder, query.WherePhrase);
            AppendWhereClause(builder, query.WherePhrase);

            AppendGroupBy(builder, query.GroupByTerms);
            AppendGroupByTerms(builder, query.GroupByTerms);

            if (query.GroupByWithCube)
            {
                // WITH CUBE is rejected here with an InvalidQueryException. WITH ROLLUP is still
                // appended.
                throw new Exceptions.InvalidQueryException(ExceptionResources.MySQLWithCube);
            }

            if (query.GroupByWithRollup)
            {
                builder.Append(" with rollup");
            }
            AppendHaving(builder, query.HavingPhrase);
            this.AppendWhereClause(builder, query.HavingPhrase);

            this.AppendOrderBy(builder, query.OrderByTerms);
            this.AppendOrderByTerms(builder, query.OrderByTerms);

            // SQLite's "limit offset, count" form is used. Offset 20 with limitRows 10 gives "
            // limit 20, 10", which returns rows 21 to 30. When limitRows is -1 and an offset is
            // set, the negative count leaves the row count unbounded while the offset still applies.
            if (limitRows > -1 || offset > 0)
            {
                builder.AppendFormat(" limit {0}, {1}",offset,limitRows);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Renders SQL command to get total row count of a given sql command.
        /// </summary>
        /// <param name="query">sql command</param>
        /// <returns>sql command</returns>
        public override string RenderRowCount(ISelectQuery query)
        {
            var subQSQL = string.Empty;
            // -1 means "not set" for both Skip and Take. If either is set, the subquery goes
            // through RenderSkipTake, and a Take of -1 there leaves the row count unbounded
            // while any skip still applies.
            if (query.Skip != -1 || query.Take != -1)
            {
                // specified skip or take 
                subQSQL = this.RenderSkipTake(query);
            }
            else
            {
                // no skip or take specified
                subQSQL = RenderSelect(query);
            }

            SelectQuery selectQuery = new SelectQuery();
            var cntSelCol = new SelectColumn("*", null, "cnt", SqlAggregationFunction.Count);
            selectQuery.Columns.Add(cntSelCol);
            // The ORDER BY and limit stay inside the subquery "t", so the count reflects the same
            // rows the select would return.
            selectQuery.FromClause.BaseTable = FromTerm.SubQuery(subQSQL, "t");
            return RenderSelect(selectQuery);
        }

        /// <summary>
        /// render a complete page
        /// </summary>
        /// <param name="pageIndex">page index to get</param>
        /// <param name="pageSize">page size</param>
        /// <param name="totalRowCount">total row count</param>
        /// <param name="query">sql select query</param>
        /// <returns>the actual internal sql query to be executed</returns>
        public override string RenderPage(int pageIndex, int pageSize, int totalRowCount, ISelectQuery query)
        {
            // pageIndex is zero-based and offset = pageIndex * pageSize. For example, pageIndex 2
            // with pageSize 25 gives " limit 50, 25", which returns rows 51 to 75.
            return this.RenderSelect((SelectQuery)query,forRowCount:false,offset:pageIndex * pageSize,limitRows:pageSize);
        }

        /// <summary>
        /// render a portion of the data available
        /// </summary>
        /// <param name="query">sql select query</param>
        /// <returns>the actual internal sql query to be executed</returns>
        public override string RenderSkipTake(ISelectQuery query)
        {
            // The null check has to come before the cast and before Skip and Take are read.
            if (query == null)
                throw new ArgumentNullException("query");

            return RenderSelect((SelectQuery) query, forRowCount: false, offset: query.Skip, limitRows: query.Take);
        }

        /// <summary>
        /// Renders sql parameter name into string format which is allowed to write into database.
        /// </summary>
        /// <param name="parameterName">name of parameter</param>
        /// <returns>rendered parameter which is allowed to write into sql file</returns>
        public override string RenderParameter(string parameterName)
        {
            // Invariant culture keeps the "@" prefix unaffected by locale, so "id" becomes "@id".
            return string.Format(CultureInfo.InvariantCulture, "@{0}", parameterName);
        }

        /// <summary>
        /// Renders the select column.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="column">The column.</param>
        protected override void AppendSelectColumn(StringBuilder builder, SelectColumn column)
        {
            this.AppendExpression(builder, column.Expression);
            // An explicit alias always wins. Otherwise the expression value itself becomes the
            // alias, so "Name" renders as Name AS [Name].
            if (column.ColumnAlias != null)
            {
                this.AppendAs(builder);
                this.AppendIdentifier(builder, column.ColumnAlias);
            }
            else
            {
                // A bare "*" gets no alias, because one alias cannot name several columns.
                if (column.Expression.Value != null && column.Expression.Value.ToString() != "*")
                {
                    this.AppendAs(builder);
                    this.AppendIdentifier(builder, column.Expression.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Adjusts the names of the parameter to be unique.
        /// </summary>
        /// <param name="query">The query.</param>
        protected override void AdjustParameterNames(ISqlAbstractQuery query)
        {
            this.MakeParameterNamesUnique(query);
        }
        #endregion
    }
}
