/*
 * Turns abstract select queries into PostgreSQL text and binds their parameters to a database
 * command. Public RenderSelect and RenderRowCount both go through the private RenderSelect. It
 * resolves entity types to tables and joins, makes parameter names unique and validates the query.
 * It then appends each clause in SQL order and ends with a LIMIT taken from Top. RenderRowCount
 * wraps a select rendered without ORDER BY as subquery "t" and counts its rows, while
 * AppendCommandParameter creates one provider parameter per parameter expression of a query.
 */
using System.Data;
using System.Globalization;
using System.Text;
using Valvavel.Core.Persistence.SqlQuery;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// SqlRenderer for PostgreSQL
    /// </summary>
    internal class PostgreSqlRenderer : SqlRenderer
    {
        /// <summary>
        /// Used only to warn when a null parameter value has no schema row to check its type
        /// against.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Identifiers are quoted with a double quote on both sides, for example "Name".
        /// </summary>
        public PostgreSqlRenderer(EntityContext context, ColumnAliasMode columnAliasMode)
            : base(context, columnAliasMode, '"', '"')
        {

        }

        /// <summary>
        /// Appends parameters to SqlCommand by given sql query and data adapter.
        /// </summary>
        /// <param name="abstractQuery">sql query</param>
        /// <param name="command">database command</param>
        /// <param name="provider">database provider</param>
        public override void AppendCommandParameter(ISqlAbstractQuery abstractQuery, IDbCommand command, IDatabaseProvider provider)
        {
            foreach (SqlExpression expression in abstractQuery.SqlParameterExpressions)
            {
                SqlParameter parameter = (SqlParameter)expression.Value;
                IDbDataParameter param;
                // A rendered name is passed as it stands; otherwise RenderParameter prefixes it,
                // so "id" becomes "@id".
                if (parameter.ParameterInfo.IsRendered)
                {
                    param = provider.CreateParameter(command, parameter.Name, parameter.Value, parameter.ParameterInfo.SchemaRow);
                }
                else
                {
                    param = provider.CreateParameter(command, this.RenderParameter(parameter.Name), parameter.Value, parameter.ParameterInfo.SchemaRow);
                }

                // A null value carries no type of its own, so the schema row's DataType decides:
                // byte[] or byte columns get DbType.Binary, and any other type keeps whatever the
                // provider set.
                if (parameter.Value == null)
                {
                    if (parameter.ParameterInfo.SchemaRow != null)
                    {
                        object val = parameter.ParameterInfo.SchemaRow[System.Data.Common.SchemaTableColumn.DataType];
                        if (val == typeof(byte[]) || val == typeof(byte))
                        {
                            param.DbType = DbType.Binary;
                        }
                    }
                    else
                    {
                        _log.Warn("Parameter {0} has no schema row - not check for type", parameter.Name);
                    }
                }

                command.Parameters.Add(param);
            }
        }

        public override string RenderSelect(ISelectQuery query)
        {
            // true keeps ORDER BY in the output; only this final text is traced.
            string res = this.RenderSelect((SelectQuery)query, true);
            SqlStatementTracer.TraceSqlQuery(res);
            return res;
        }

        public override string RenderRowCount(ISelectQuery query)
        {
            // ORDER BY is left out of the counted subquery, but Top still applies, so with Top 10
            // the count is at most 10.
            var subQ = RenderSelect((SelectQuery)query, false);
            SelectQuery selectQuery = new SelectQuery();
            var cntSelCol = new SelectColumn("*",null,"cnt",SqlAggregationFunction.Count);
            selectQuery.Columns.Add(cntSelCol);
            selectQuery.FromClause.BaseTable = FromTerm.SubQuery(subQ, "t");
            // The outer count query goes through the public overload and is traced, while the
            // inner subquery text is not traced on its own.
            return RenderSelect(selectQuery);
        }

        public override string RenderParameter(string parameterName)
        {
            return string.Format(CultureInfo.InvariantCulture, "@{0}", parameterName);
        }

        /// <summary>
        /// Renders coalesce(a, b), which yields a unless it is null, in which case it yields b.
        /// </summary>
        protected override void IfNull(StringBuilder builder, SqlExpression expr)
        {
            builder.Append("coalesce(");
            AppendExpression(builder, expr.SubExpr1);
            builder.Append(", ");
            AppendExpression(builder, expr.SubExpr2);
            builder.Append(")");
        }

        private string RenderSelect(SelectQuery selectQuery, bool renderOrderBy)
        {
            // The converted query, not the argument, is what gets adjusted, validated and rendered
            // from here on.
            SelectQuery query = this.ConvertEntityTypeToTableAndJoins(selectQuery);
            this.AdjustParameterNames(query);
            query.Validate();

            StringBuilder builder = new StringBuilder();

            this.AppendSelect(builder, query.Distinct);
            this.AppendSelectColumns(builder, query.Columns);

            this.AppendFromClause(builder, query.FromClause, query.TableSpace);

            this.AppendWhere(builder, query.WherePhrase);
            this.AppendWhereClause(builder, query.WherePhrase);

            this.AppendGroupBy(builder, query.GroupByTerms);
            this.AppendGroupByTerms(builder, query.GroupByTerms);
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

            // A Top of -1 means no limit; a Top of 0 still renders "LIMIT 0" and so returns no
            // rows.
            if (query.Top > -1)
            {
                builder.AppendFormat(" LIMIT {0} ", query.Top);
            }
            return builder.ToString();
        }

        protected override void AdjustParameterNames(ISqlAbstractQuery query)
        {
            this.MakeParameterNamesUnique(query);
        }
    }
}
