using System;
using System.Globalization;
using System.Text;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// SqlRenderer for SQL Server: [quoted] identifiers, @named parameters, "top n" and isnull.
    /// Skip and take use the base's row_number() paging.
    /// </summary>
    internal class SqlServerRenderer : SqlRenderer
    {
        /// <summary>
        /// The base class quotes identifiers with [ and ], so a column named order renders as
        /// [order].
        /// </summary>
        public SqlServerRenderer(EntityContext context, ColumnAliasMode columnAliasMode)
            : base(context, columnAliasMode, '[', ']')
        {
        }

        public override string RenderSelect(ISelectQuery query)
        {
            // The public select always renders its order by. Row counts call the private overload
            // with false, since ordering cannot change a count.
            string sql = RenderSelect((SelectQuery)query, true);
            SqlStatementTracer.TraceSqlQuery(sql);
            return sql;
        }

        /// <summary>
        /// Counts the rows of the query (of its page when Skip or Take is set).
        /// </summary>
        public override string RenderRowCount(ISelectQuery query)
        {
            // -1 means Skip or Take is unset. When either is set, the count covers only the paged
            // rows, not the whole result.
            string inner = (query.Skip != -1 || query.Take != -1) ? RenderSkipTake(query) : RenderSelect((SelectQuery)query, false);
            return RenderRowCount(inner);
        }

        public override string RenderParameter(string parameterName)
        {
            // The name is used as given with @ in front, so "id" becomes "@id". The invariant
            // culture keeps the output the same under any current culture.
            return string.Format(CultureInfo.InvariantCulture, "@{0}", parameterName);
        }

        protected override void IfNull(StringBuilder builder, SqlExpression expr)
        {
            // SQL Server's isnull(a, b) yields b when a is null.
            builder.Append("isnull(");
            AppendExpression(builder, expr.SubExpr1);
            builder.Append(", ");
            AppendExpression(builder, expr.SubExpr2);
            builder.Append(")");
        }

        private string RenderSelect(SelectQuery selectQuery, bool renderOrderBy)
        {
            // Entity types become tables and joins before Validate runs, so validation checks the
            // converted query.
            SelectQuery query = ConvertEntityTypeToTableAndJoins(selectQuery);
            query.Validate();

            var builder = new StringBuilder();
            AppendSelect(builder, query.Distinct);
            // -1 means no limit. A Top of 0 still renders "top 0". The trailing space separates it
            // from the column list.
            if (query.Top > -1)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, "top {0} ", query.Top);
            }
            AppendSelectColumns(builder, query.Columns);
            AppendFromClause(builder, query.FromClause, query.TableSpace);
            AppendWhere(builder, query.WherePhrase);
            AppendWhereClause(builder, query.WherePhrase);
            AppendGroupBy(builder, query.GroupByTerms);
            AppendGroupByTerms(builder, query.GroupByTerms);
            // When both flags are set, only "with cube" is rendered. Either suffix follows the
            // group by terms.
            if (query.GroupByWithCube)
            {
                builder.Append(" with cube");
            }
            else if (query.GroupByWithRollup)
            {
                builder.Append(" with rollup");
            }
            AppendHaving(builder, query.HavingPhrase);
            // Having conditions use the same renderer as where conditions.
            AppendWhereClause(builder, query.HavingPhrase);
            if (renderOrderBy)
            {
                AppendOrderBy(builder, query.OrderByTerms);
                AppendOrderByTerms(builder, query.OrderByTerms);
            }
            return builder.ToString();
        }
    }
}
