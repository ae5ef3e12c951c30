/*
 * Turns select queries into Firebird SQL. Paging is written as FIRST and SKIP counts placed right
 * after the select keyword, and ORDER BY is kept so the paged rows are stable. Row counts wrap the
 * rendered source SQL as subquery "t" and select COUNT(*) AS "cnt" from it. Parameters get an "@"
 * prefix, IfNull becomes COALESCE, and identifiers are forced to upper case.
 */
using System;
using System.Linq;
using System.Text;
using Valvavel.Core.Persistence.SqlQuery;
using System.Data.Common;
using System.Globalization;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
	internal class FirebirdRenderer : SqlRenderer
	{
		/// <summary>
		/// The double-quote character is passed as both characters the base renderer takes.
		/// </summary>
		public FirebirdRenderer(EntityContext context, ColumnAliasMode columnAliasMode)
			: base(context, columnAliasMode,(char) 34, (char) 34)
		{
		}

		public override string RenderSelect(ISelectQuery query)
		{
			var selectSql = RenderSelect((SelectQuery) query, true);
			SqlStatementTracer.TraceSqlQuery(selectSql);
			return selectSql;
		}

		public override string RenderRowCount(ISelectQuery query)
		{
			if (query == null)
			{
				throw new ArgumentNullException("query");
			}

			// render source
			string sourceSql;
			// -1 means unset on either bound, so Skip=20 with Take=-1 still takes the skip-take
			// path.
			if (query.Skip != -1 || query.Take != -1)
			{
				// render skip-take
				sourceSql = RenderSkipTake(query);
			}
			else
			{
				// render raw select sql
				sourceSql = RenderSelect(query);
			}

			// render rowcount
			SelectQuery query2 = new SelectQuery();
			SelectColumn column = new SelectColumn("*", (IFromTerm) null, "cnt", SqlAggregationFunction.Count);
			query2.Columns.Add(column);
			// The source SQL is embedded unchanged as the derived table, so any paging in it
			// limits the rows counted.
			query2.FromClause.BaseTable = FromTerm.SubQuery(sourceSql, "t");

			return RenderSelect(query2);
		}

		public override string RenderParameter(string parameterName)
		{
			return string.Format(CultureInfo.InvariantCulture, "@{0}", parameterName);
		}

		/// <summary>
		/// Renders this expression as COALESCE of the two sub-expressions.
		/// </summary>
		protected override void IfNull(StringBuilder builder, SqlExpression expr)
		{
			builder.Append("COALESCE(");
			AppendExpression(builder, expr.SubExpr1);
			builder.Append(", ");
			AppendExpression(builder, expr.SubExpr2);
			builder.Append(")");
		}

		/// <summary>
		/// Forces upper-case identifiers.
		/// </summary>
		protected override bool UpperCaseIdentifiers
		{
			get { return true; }
		}
	
		#region Private methods

		private string RenderSelect(SelectQuery selectQuery, bool renderOrderBy)
		{
			// Entity types are turned into tables and joins before validation, so validation sees
			// the final form.
			SelectQuery query = this.ConvertEntityTypeToTableAndJoins(selectQuery);
			query.Validate();

			StringBuilder builder = new StringBuilder();
			AppendSelect(builder, query.Distinct);

			// render rowcount
			if (query.Take > -1)
			{
				// Take=0 still emits "first 0", while Skip=0 emits nothing; Take=10 and Skip=20
				// give "first 10 skip 20 ".
				builder.AppendFormat("first {0} ", query.Take);
			}

			// render skip
			if (query.Skip > 0)
			{
				builder.AppendFormat("skip {0} ", query.Skip);
			}

			AppendSelectColumns(builder, query.Columns);
			AppendFromClause(builder, (FromClause) query.FromClause, query.TableSpace);
			AppendWhere(builder, query.WherePhrase);
			AppendWhereClause(builder, query.WherePhrase);
			AppendGroupBy(builder, query.GroupByTerms);
			AppendGroupByTerms(builder, query.GroupByTerms);
			AppendHaving(builder, query.HavingPhrase);
			AppendWhereClause(builder, query.HavingPhrase);
			// Ordering is optional here, but every caller in this class passes true.
			if (renderOrderBy)
			{
				AppendOrderBy(builder, query.OrderByTerms);
				AppendOrderByTerms(builder, query.OrderByTerms);
			}

			return builder.ToString();
		}

		#endregion

		#region Renderer Members

		public override string RenderSkipTake(ISelectQuery query)
		{
			/*
			 * Emit Firebird SKIP/FIRST prefixed SELECT.
			 * We need to preserve order by as it is used for paging.
			 */
			return this.RenderSelect((SelectQuery) query, true);
		}
		#endregion
	}
}
