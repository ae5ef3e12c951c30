namespace Valvavel.Core.Persistence.Runtime
{
    using System;
    using System.Text;
    using System.Data.Common;
    using Valvavel.Core.Persistence.SqlQuery;
	using System.Globalization;

    /// <summary>
    /// Helper class for creating query text for Sybase server.
    /// </summary>
    internal class SybaseRenderer : SqlRenderer
    {
        #region Constructors and Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SybaseRenderer"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="columnAliasMode">The column alias mode.</param>
        public SybaseRenderer(EntityContext context, ColumnAliasMode columnAliasMode)
            : base(context, columnAliasMode, '[', ']')
        {
        }

        /// <summary>
        /// Renders the select.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public override string RenderSelect(ISelectQuery query)
        {
            // The public override always renders ORDER BY. The private overload lets callers leave
            // it out.
            string sql = RenderSelect((SelectQuery)query, true);
            SqlStatementTracer.TraceSqlQuery(sql);
            
            return sql;
        }

        /// <summary>
        /// Renders a query that counts the rows of the given query. The query (including skip and take)
        /// is rendered first and then used as a subquery of the counting query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public override string RenderRowCount(ISelectQuery query)
        {
            string strQuery = string.Empty;

            // Add the Skip/Take syntax
            if (query.Skip != -1 || query.Take != -1)
            {
                // Skip or Take is in use when either is not -1. The paged text is counted, so the
                // result is the row count of that page, not of the whole result.
                strQuery = RenderSkipTake(query);
            }
            else
            {
                strQuery = RenderSelect((SelectQuery)query, false);
            }

            // Now instead of using this query for the result set, we will use it as a sub query to count the records.
            // Use the count aggregation function for the count
            SelectQuery wrapperQuery = new SelectQuery();

            // Create a temporary parent column (we just need the CountAll setting)
            SelectColumn parentCountColumn = new SelectColumn(null, SqlAggregationFunction.Count);
            // This column carries no name. Only its Count aggregation is used, and it counts the
            // rows of the derived table.
            wrapperQuery.Columns.Add(parentCountColumn);

            // Add the table to the from clause
            wrapperQuery.FromClause.BaseTable = FromTerm.SubQuery(strQuery, "t");

            // The inner text becomes a derived table aliased "t". This call goes through the
            // public RenderSelect, so the counting query is traced as well. The inner query was
            // rendered without its ORDER BY when no skip or take is in use.
            return RenderSelect(wrapperQuery);
        }
        
        #endregion Constructors and Destructor

        #region Methods

        protected override void AppendIdentifier(StringBuilder builder, string name)
        {
            // "*" is passed through as is: never upper-cased, never quoted.
            if (name == "*")
            {
                builder.Append(name);
                return;
            }
            else
            {
                if (this.UpperCaseIdentifiers)
                {
                    // Invariant culture keeps the casing independent of the thread's culture, for
                    // example the Turkish dotted and dotless i.
                    name = name.ToUpper(CultureInfo.InvariantCulture);
                }

                // Quote the column name only if it contains a space (like "customer id") and it has not been quoted already and is not an expression
                if (name.Contains(" ") && (name.IndexOf(this._identifierOpeningQuote) == -1) && !name.Contains(" over "))
                {
                    // Examples: "customer id" becomes "[customer id]". "[customer id]" is left
                    // alone because it already holds the opening quote. Text containing " over "
                    // is treated as an expression and left unquoted.
                    builder.AppendFormat("{0}{1}{2}", this._identifierOpeningQuote, name, this._identifierClosingQuote);
                    return;
                }
                else
                {
                    builder.AppendFormat("{0}", name);
                    return;
                }
            }
        }

        protected override void IfNull(StringBuilder builder, SqlExpression expr)
        {
            builder.Append("isnull(");
            this.AppendExpression(builder, expr.SubExpr1);
            builder.Append(", ");
            this.AppendExpression(builder, expr.SubExpr2);
            builder.Append(")");
        }

        /// <summary>
        /// Renders the select.
        /// </summary>
        /// <param name="selectQuery">The select query.</param>
        /// <param name="renderOrderBy">if set to <c>true</c> [render order by].</param>
        /// <returns></returns>
        private string RenderSelect(SelectQuery selectQuery, bool renderOrderBy)
        {
            // Entity types are replaced by tables and joins before validation, so Validate checks
            // the query that is actually rendered.
            SelectQuery query = this.ConvertEntityTypeToTableAndJoins(selectQuery);
            query.Validate();

            StringBuilder builder = new StringBuilder();

            this.AppendSelect(builder, query.Distinct);

            // -1 means no limit. A Top of 0 still renders "top 0".
            if (query.Top > -1)
            {
                builder.AppendFormat("top {0} ", query.Top);
            }

            this.AppendSelectColumns(builder, query.Columns);
            
            // Clauses are appended in SQL grammar order: from, where, group by, cube/rollup,
            // having, order by. Each keyword appender is followed by the matching terms appender
            // on the same phrase. Reordering these calls produces invalid text.
            this.AppendFromClause(builder, (Valvavel.Core.Persistence.SqlQuery.FromClause)query.FromClause, query.TableSpace);
            this.AppendWhere(builder, query.WherePhrase);
            this.AppendWhereClause(builder, query.WherePhrase);
            this.AppendGroupBy(builder, query.GroupByTerms);
            this.AppendGroupByTerms(builder, query.GroupByTerms);

            // When both flags are set, cube wins and rollup is dropped.
            if (query.GroupByWithCube)
            {
                builder.Append(" with cube");
            }
            else if (query.GroupByWithRollup)
            {
                builder.Append(" with rollup");
            }

            this.AppendHaving(builder, query.HavingPhrase);
            this.AppendWhereClause(builder, query.HavingPhrase);

            if (renderOrderBy)
            {
                this.AppendOrderBy(builder, query.OrderByTerms);
                this.AppendOrderByTerms(builder, query.OrderByTerms);
            }

            return builder.ToString();
        }

        #endregion Methods
    }
}
