using System;
using System.Globalization;
using System.Text;
using Valvavel.Core.Persistence.SqlQuery;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// SqlRenderer for Jet (Access) through OLE DB: [quoted] identifiers, positioned "?"
    /// parameters, "top n", iif(isnull()) and, having no row numbers, paging by nested top
    /// selects with the order reversed in the middle one.
    /// </summary>
    internal class JetRenderer : SqlRenderer
    {
        /// <summary>
        /// Identifiers are quoted with '[' and ']'.
        /// </summary>
        public JetRenderer(EntityContext context, ColumnAliasMode columnAliasMode)
            : base(context, columnAliasMode, '[', ']')
        {
        }

        public override string RenderSelect(ISelectQuery query)
        {
            // The query's Top applies here; Skip and Take are handled by RenderSkipTake.
            string sql = RenderSelect((SelectQuery)query, query.Top, true);
            SqlStatementTracer.TraceSqlQuery(sql);
            return sql;
        }

        public override string RenderRowCount(ISelectQuery query)
        {
            // A paged query is counted over its paged SQL. An unpaged one is rendered without
            // order by, which the count does not need.
            string inner = (query.Skip != -1 || query.Take != -1) ? RenderSkipTake(query) : RenderSelect((SelectQuery)query, query.Top, false);
            return RenderRowCount(inner);
        }

        /// <summary>
        /// select * from (select top take * from (select top skip+take ... order by x) t1 order by x desc) t2 order by x
        /// </summary>
        public override string RenderSkipTake(ISelectQuery query)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            var selectQuery = (SelectQuery)query;
            if (selectQuery.OrderByTerms.Count == 0)
            {
                throw new Exceptions.InvalidQueryException(ExceptionResources.OrderByMustBeSpecified);
            }

            // A Skip of -1 (unset) counts as 0.
            int skip = Math.Max(query.Skip, 0);
            // Jet's top needs a row count, so paging here requires Take.
            if (query.Take < 0)
            {
                throw new Exceptions.InvalidQueryException(ExceptionResources.EntityPagerWrongMaxIndex);
            }

            // Example with skip 20, take 10 and order by x. The inner select takes the first 30
            // rows by x. The middle one takes the last 10 of those by x desc. The outer one puts
            // rows 21 to 30 back in x order.
            string inner = RenderSelect(selectQuery, skip + query.Take, true);

            var builder = new StringBuilder();
            builder.AppendFormat(CultureInfo.InvariantCulture, "select * from (select top {0} * from ({1}) t1 order by ", query.Take, inner);
            AppendOuterOrder(builder, selectQuery, true);
            builder.Append(") t2 order by ");
            AppendOuterOrder(builder, selectQuery, false);
            return builder.ToString();
        }

        protected override void IfNull(StringBuilder builder, SqlExpression expr)
        {
            // The first expression is written twice: iif(isnull(a), b, a).
            builder.Append("iif(isnull(");
            AppendExpression(builder, expr.SubExpr1);
            builder.Append("), ");
            AppendExpression(builder, expr.SubExpr2);
            builder.Append(", ");
            AppendExpression(builder, expr.SubExpr1);
            builder.Append(")");
        }

        /// <summary>
        /// Orders the outer selects by the inner order's columns (by their alias where the inner
        /// select gives one), reversed when asked.
        /// </summary>
        private void AppendOuterOrder(StringBuilder builder, SelectQuery query, bool reverse)
        {
            bool first = true;
            foreach (OrderByTerm term in query.OrderByTerms)
            {
                if (!first) builder.Append(", ");
                first = false;
                string name = term.FldInfo != null ? GetColumnName(term.FldInfo) : term.Field;
                // The outer selects see only the inner select's output names, so an aliased column
                // must be named by its alias. If several columns match, the last one's alias is
                // used.
                foreach (ISelectColumn column in query.Columns)
                {
                    if (term.FldInfo != null && column.FieldInfo != null && column.ColumnAlias != null && AllowColumnAlias != ColumnAliasMode.None
                        && column.FieldInfo.FullMemberName == term.FldInfo.FullMemberName)
                    {
                        name = column.ColumnAlias;
                    }
                }
                AppendIdentifier(builder, name);
                bool descending = term.Direction == OrderByDirection.Descending;
                // desc != reverse flips the direction only for the middle select.
                builder.Append(descending != reverse ? " desc" : " asc");
            }
        }

        private string RenderSelect(SelectQuery selectQuery, int top, bool renderOrderBy)
        {
            SelectQuery query = ConvertEntityTypeToTableAndJoins(selectQuery);
            query.Validate();

            var builder = new StringBuilder();
            AppendSelect(builder, query.Distinct);
            // A top of -1 means no limit.
            if (top > -1)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, "top {0} ", top);
            }
            AppendSelectColumns(builder, query.Columns);
            AppendFromClause(builder, query.FromClause, query.TableSpace);
            AppendWhere(builder, query.WherePhrase);
            AppendWhereClause(builder, query.WherePhrase);
            AppendGroupBy(builder, query.GroupByTerms);
            AppendGroupByTerms(builder, query.GroupByTerms);
            AppendHaving(builder, query.HavingPhrase);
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
