using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Valvavel.Core.Persistence.Configuration;
using Valvavel.Core.Persistence.SqlQuery;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Base of the dialect renderers: writes the query object model as SQL text. A dialect sets its
    /// identifier quotes and overrides what its SQL does differently (select with its row limit,
    /// row count, parameter names, ifnull).
    /// </summary>
    internal abstract class SqlRenderer : ISqlRenderer
    {
        /// <summary>
        /// AppendIdentifier puts these around every table, column and alias name.
        /// </summary>
        protected readonly char _identifierOpeningQuote;
        protected readonly char _identifierClosingQuote;
        private readonly EntityContext _context;
        private readonly ColumnAliasMode _columnAliasMode;

        protected SqlRenderer(EntityContext context, ColumnAliasMode columnAliasMode, char identifierOpeningQuote, char identifierClosingQuote)
        {
            _context = context;
            _columnAliasMode = columnAliasMode;
            _identifierOpeningQuote = identifierOpeningQuote;
            _identifierClosingQuote = identifierClosingQuote;
        }

        #region ISqlRenderer

        public virtual string DateFormat
        {
            // AppendConstant uses this with the invariant culture for dates whose time of day is
            // zero.
            get { return "yyyy-MM-dd"; }
        }

        public virtual string DateTimeFormat
        {
            get { return "yyyy-MM-dd HH:mm:ss"; }
        }

        public ColumnAliasMode AllowColumnAlias
        {
            get { return _columnAliasMode; }
        }

        public IEntityContext Context
        {
            get { return _context; }
        }

        public abstract string RenderSelect(ISelectQuery query);

        public abstract string RenderRowCount(ISelectQuery query);

        /// <summary>
        /// Used for sub queries in from, where and expressions. A dialect that writes nested
        /// selects differently overrides it.
        /// </summary>
        public virtual string RenderNestedSelect(ISelectQuery query)
        {
            return RenderSelect(query);
        }

        /// <summary>
        /// Renders the select (paged when Skip or Take is set) and adds its parameters to the command.
        /// </summary>
        public virtual string RenderSelect(ISelectQuery query, IDbCommand command, IDatabaseProvider provider)
        {
            // Parameter names are settled before rendering, so the SQL text and the command
            // parameters added after it carry the same names.
            AdjustParameterNames(query);
            // A Skip or Take other than -1 makes the select paged.
            string sql = (query.Skip != -1 || query.Take != -1) ? RenderSkipTake(query) : RenderSelect(query);
            AppendCommandParameter(query, command, provider);
            return sql;
        }

        public virtual string RenderRowCount(ISelectQuery query, IDbCommand command, IDatabaseProvider provider)
        {
            AdjustParameterNames(query);
            string sql = RenderRowCount(query);
            AppendCommandParameter(query, command, provider);
            return sql;
        }

        /// <summary>
        /// Counts the rows of a given SQL text.
        /// </summary>
        public virtual string RenderRowCount(string query)
        {
            // This gives select count(*) as cnt from (query) t, quoted the dialect's way.
            var countQuery = new SelectQuery();
            countQuery.Columns.Add(new SelectColumn("*", null, "cnt", SqlAggregationFunction.Count));
            countQuery.FromClause.BaseTable = FromTerm.SubQuery(query, "t");
            return RenderSelect(countQuery);
        }

        /// <summary>
        /// Renders page pageIndex (zero based) of pageSize rows.
        /// </summary>
        public virtual string RenderPage(int pageIndex, int pageSize, int totalRowCount, ISelectQuery query)
        {
            // The query is cloned, so the caller's Skip and Take stay as they were. pageIndex 2
            // with pageSize 25 gives Skip 50 and Take 25, which is rows 51 to 75.
            var pageQuery = (ISelectQuery)query.Clone();
            pageQuery.Skip = pageIndex * pageSize;
            pageQuery.Take = pageSize;
            return RenderSkipTake(pageQuery);
        }

        /// <summary>
        /// Skips Skip rows and returns Take rows, numbering the rows with row_number() over the
        /// query's order; a paged query needs an order by.
        /// </summary>
        public virtual string RenderSkipTake(ISelectQuery query)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            // Works on a converted copy, so the order by columns are written as mapped table
            // columns.
            SelectQuery selectQuery = ConvertEntityTypeToTableAndJoins((SelectQuery)query);
            if (selectQuery.OrderByTerms.Count == 0)
            {
                throw new Exceptions.InvalidQueryException(ExceptionResources.OrderByMustBeSpecified);
            }

            var orderBy = new StringBuilder();
            AppendOrderByTerms(orderBy, selectQuery.OrderByTerms);

            var innerQuery = (SelectQuery)selectQuery.Clone();
            // The inner select gets no order by and no paging of its own; the row_number over
            // clause carries the order.
            innerQuery.OrderByTerms.Clear();
            innerQuery.Skip = -1;
            innerQuery.Take = -1;
            innerQuery.Columns.Add(new SelectColumn(SqlExpression.PseudoField("row_number() over (order by " + orderBy + ")"), "rownum"));

            var outerQuery = new SelectQuery();
            outerQuery.Columns.Add(new SelectColumn("*"));
            outerQuery.FromClause.BaseTable = FromTerm.SubQuery(RenderSelect(innerQuery), "paged");
            // A Skip of -1 counts as 0. Skip 20 with Take 10 keeps rownum 21 to 30. A Take of -1
            // leaves off the upper bound.
            int skip = Math.Max(query.Skip, 0);
            outerQuery.WherePhrase.Terms.Add(WhereTerm.CreateCompare(SqlExpression.Field("rownum"), SqlExpression.Number(skip), CompareOperator.Greater));
            if (query.Take > -1)
            {
                outerQuery.WherePhrase.Terms.Add(WhereTerm.CreateCompare(SqlExpression.Field("rownum"), SqlExpression.Number(skip + query.Take), CompareOperator.LessOrEqual));
            }
            // Ordering by rownum returns the rows in the query's order.
            outerQuery.OrderByTerms.Add(new OrderByTerm("rownum", null, OrderByDirection.Ascending));
            return RenderSelect(outerQuery);
        }

        public virtual string RenderUpdate(IUpdateQuery query)
        {
            query.Validate();

            var builder = new StringBuilder("update ");
            AppendIdentifier(builder, ((UpdateQuery)query).TableName);
            builder.Append(" set ");
            bool first = true;
            foreach (IUpdateTerm term in query.Terms)
            {
                if (!first) builder.Append(", ");
                first = false;
                AppendIdentifier(builder, term.FieldName);
                builder.Append(" = ");
                AppendExpression(builder, (SqlExpression)term.Value);
            }

            // An empty where clause writes no where, so the update touches every row.
            IWhereClause where = ((UpdateQuery)query).WhereClause;
            AppendWhere(builder, where);
            AppendWhereClause(builder, where);
            return builder.ToString();
        }

        public virtual string RenderUpdate(IUpdateQuery query, IDbCommand command, IDatabaseProvider provider)
        {
            AdjustParameterNames(query);
            string sql = RenderUpdate(query);
            AppendCommandParameter(query, command, provider);
            return sql;
        }

        public virtual string RenderInsert(IInsertQuery query)
        {
            query.Validate();

            var builder = new StringBuilder("insert into ");
            AppendIdentifier(builder, ((InsertQuery)query).TableName);
            builder.Append(" (");
            bool first = true;
            foreach (IUpdateTerm term in query.Terms)
            {
                if (!first) builder.Append(", ");
                first = false;
                AppendIdentifier(builder, term.FieldName);
            }
            builder.Append(") values (");
            first = true;
            // Both loops walk the terms in the same order, so the i-th column gets the i-th value.
            foreach (IUpdateTerm term in query.Terms)
            {
                if (!first) builder.Append(", ");
                first = false;
                AppendExpression(builder, (SqlExpression)term.Value);
            }
            builder.Append(")");
            return builder.ToString();
        }

        public virtual string RenderInsert(IInsertQuery query, IDbCommand command, IDatabaseProvider provider)
        {
            AdjustParameterNames(query);
            string sql = RenderInsert(query);
            AppendCommandParameter(query, command, provider);
            return sql;
        }

        public virtual string RenderDelete(IDeleteQuery query)
        {
            query.Validate();

            var builder = new StringBuilder("delete from ");
            AppendIdentifier(builder, ((DeleteQuery)query).TableName);
            // An empty where clause writes no where, so every row is deleted.
            AppendWhere(builder, query.WhereClause);
            AppendWhereClause(builder, query.WhereClause);
            return builder.ToString();
        }

        public virtual string RenderDelete(IDeleteQuery query, IDbCommand command, IDatabaseProvider provider)
        {
            AdjustParameterNames(query);
            string sql = RenderDelete(query);
            AppendCommandParameter(query, command, provider);
            return sql;
        }

        /// <summary>
        /// Joins the selects with union (Distinct) or union all (All).
        /// </summary>
        public virtual string RenderUnion(ISqlUnion sqlUnion)
        {
            var builder = new StringBuilder();
            bool first = true;
            foreach (ISqlUnionItem item in ((SqlUnion)sqlUnion).Items)
            {
                if (!first)
                {
                    // The first item's modifier is never written; each later item's modifier
                    // decides the operator before it. A, B (All), C (Distinct) gives A union all B
                    // union C.
                    builder.Append(item.RepeatingAction == DistinctModifier.All ? " union all " : " union ");
                }
                first = false;
                builder.Append(RenderSelect(item.Query));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Positioned parameters by default; dialects with named parameters override this.
        /// </summary>
        public virtual string RenderParameter(string parameterName)
        {
            // "?" parameters are matched by position, so command parameters must be added in the
            // order they appear in the text.
            return "?";
        }

        #endregion

        /// <summary>
        /// Adds one command parameter per parameter expression of the query, in query order.
        /// </summary>
        public virtual void AppendCommandParameter(ISqlAbstractQuery abstractQuery, IDbCommand command, IDatabaseProvider provider)
        {
            // Walks the query's parameter expressions in order, matching the "?" positions in the
            // rendered text.
            foreach (SqlExpression expression in abstractQuery.SqlParameterExpressions)
            {
                var parameter = (SqlParameter)expression.Value;
                // A parameter marked rendered keeps its name as it is, the same rule
                // AppendExpression follows in the text.
                string name = parameter.ParameterInfo.IsRendered ? parameter.Name : RenderParameter(parameter.Name);
                command.Parameters.Add(provider.CreateParameter(command, name, parameter.Value, parameter.ParameterInfo.SchemaRow));
            }
        }

        /// <summary>
        /// Forces upper case identifiers when true.
        /// </summary>
        protected virtual bool UpperCaseIdentifiers
        {
            // When true, every quoted name is upper-cased with the invariant culture. "*" is left
            // as it is.
            get { return false; }
        }

        /// <summary>
        /// Lets a dialect rename parameters before rendering; the base keeps the names.
        /// </summary>
        protected virtual void AdjustParameterNames(ISqlAbstractQuery query)
        {
        }

        /// <summary>
        /// Gives a parameter that shares its name with an earlier one of the query the suffix _1, _2 ...
        /// </summary>
        protected void MakeParameterNamesUnique(ISqlAbstractQuery query)
        {
            // Names are compared ignoring case, so "Id" and "id" clash.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var seen = new HashSet<SqlParameter>();
            foreach (SqlExpression expression in query.SqlParameterExpressions)
            {
                var parameter = (SqlParameter)expression.Value;
                // A parameter object met again keeps the name it got the first time.
                if (!seen.Add(parameter))
                {
                    continue;
                }

                if (!names.Add(parameter.Name))
                {
                    string baseName = parameter.Name;
                    // Takes the lowest free suffix: id, id, id gives id, id_1, id_2. If an earlier
                    // parameter is already named id_1, id_2 is used.
                    int i = 1;
                    while (names.Contains(baseName + "_" + i))
                    {
                        i++;
                    }
                    parameter.Name = baseName + "_" + i;
                    names.Add(parameter.Name);
                }
            }
        }

        /// <summary>
        /// Returns a copy of the query in which entity types are replaced by their main tables,
        /// the entity's further tables joined to the main table on its key.
        /// </summary>
        protected SelectQuery ConvertEntityTypeToTableAndJoins(SelectQuery selectQuery)
        {
            // Works on a clone, so the caller's query keeps its entity terms.
            var query = (SelectQuery)selectQuery.Clone();
            var from = (FromClause)query.FromClause;
            // The query's own joins are set aside so the entity's table joins come right after the
            // main table. They are added back afterwards.
            var joins = new List<IJoin>(from.Joins);
            from.Joins.Clear();

            var baseTable = (FromTerm)from.BaseTable;
            if (baseTable != null && baseTable.Type == FromTermType.Entity)
            {
                EntityConfiguration configuration = GetEntityConfiguration(baseTable.EntityType);
                if (configuration != null)
                {
                    TableMappingConfiguration main = configuration.MainTableMapping;
                    FromTerm mainTable = FromTerm.Table(main.TableName);
                    from.BaseTable = mainTable;
                    // Only the first primary key column is used to join the further tables.
                    // Without a primary key, no such joins are added.
                    string primaryKey = main.PrimaryKeyList.Count > 0 ? main.PrimaryKeyList[0].Column : null;
                    foreach (TableMappingConfiguration mapping in configuration.TableMappingList)
                    {
                        if (mapping != main && primaryKey != null)
                        {
                            // A table with no foreign key is joined on a column of the primary
                            // key's name. Main key Id with table B's foreign key MainId pairs the
                            // main table's Id with B's MainId.
                            string tableKey = string.IsNullOrEmpty(mapping.ForeignKey) ? primaryKey : mapping.ForeignKey;
                            from.Join(JoinType.Inner, mainTable, FromTerm.Table(mapping.TableName), new JoinCondition(primaryKey, tableKey));
                        }
                    }
                }
            }

            foreach (IJoin join in joins)
            {
                // Entity terms on either side become their main tables; the conditions and the
                // join type are kept.
                from.Joins.Add(new Join(ToTableTerm((FromTerm)join.LeftTable), ToTableTerm((FromTerm)join.RightTable), (WhereClause)join.Conditions, join.Type));
            }

            return query;
        }

        private FromTerm ToTableTerm(FromTerm term)
        {
            // An entity type without configuration stays an entity term, and AppendFromTerm then
            // throws FromExpressionTypeUnknown for it.
            if (term != null && term.Type == FromTermType.Entity)
            {
                EntityConfiguration configuration = GetEntityConfiguration(term.EntityType);
                if (configuration != null)
                {
                    return FromTerm.Table(configuration.MainTableMapping.TableName);
                }
            }
            return term;
        }

        private EntityConfiguration GetEntityConfiguration(Type entityType)
        {
            // With no context or no type there is no configuration.
            return (_context == null || entityType == null) ? null : _context.GetEntityConfiguration(entityType);
        }

        #region Append helpers

        protected void AppendSelect(StringBuilder builder, bool distinct)
        {
            builder.Append(distinct ? "select distinct " : "select ");
        }

        protected void AppendSelectColumns(StringBuilder builder, ISelectColumnCollection columns)
        {
            bool first = true;
            foreach (SelectColumn column in columns)
            {
                if (!first) builder.Append(", ");
                first = false;
                AppendSelectColumn(builder, column);
            }
        }

        /// <summary>
        /// Writes the column expression and, unless the mode is None, its alias.
        /// </summary>
        protected virtual void AppendSelectColumn(StringBuilder builder, SelectColumn column)
        {
            AppendExpression(builder, column.Expression);
            if (column.ColumnAlias != null && _columnAliasMode != ColumnAliasMode.None)
            {
                AppendAs(builder);
                AppendIdentifier(builder, column.ColumnAlias);
            }
        }

        protected void AppendAs(StringBuilder builder)
        {
            builder.Append(" as ");
        }

        /// <summary>
        /// Quotes a name; "*" stays as it is.
        /// </summary>
        protected virtual void AppendIdentifier(StringBuilder builder, string name)
        {
            // "*" must stay unquoted to mean all columns.
            if (name == "*")
            {
                builder.Append(name);
                return;
            }

            if (UpperCaseIdentifiers)
            {
                name = name.ToUpper(CultureInfo.InvariantCulture);
            }

            builder.Append(_identifierOpeningQuote).Append(name).Append(_identifierClosingQuote);
        }

        protected void AppendFromClause(StringBuilder builder, IFromClause fromClause, string tableSpace)
        {
            var from = (FromClause)fromClause;
            // An empty from clause writes no from keyword at all.
            if (from.IsEmpty)
            {
                return;
            }

            builder.Append(" from ");
            AppendFromTerm(builder, (FromTerm)from.BaseTable, tableSpace);
            foreach (IJoin join in from.Joins)
            {
                switch (join.Type)
                {
                    case JoinType.Left:
                        builder.Append(" left outer join ");
                        break;
                    case JoinType.Right:
                        builder.Append(" right outer join ");
                        break;
                    case JoinType.Full:
                        builder.Append(" full outer join ");
                        break;
                    case JoinType.Cross:
                        builder.Append(" cross join ");
                        break;
                    default:
                        builder.Append(" inner join ");
                        break;
                }

                // Only the right table is written here. The left one is already in the text, as
                // the base table or from an earlier join.
                AppendFromTerm(builder, ToTableTerm((FromTerm)join.RightTable), tableSpace);
                // A cross join takes no condition.
                if (join.Type != JoinType.Cross)
                {
                    builder.Append(" on ");
                    AppendWhereClause(builder, join.Conditions);
                }
            }
        }

        private void AppendFromTerm(StringBuilder builder, FromTerm term, string tableSpace)
        {
            term = ToTableTerm(term);
            switch (term.Type)
            {
                case FromTermType.Table:
                    if (!string.IsNullOrEmpty(tableSpace))
                    {
                        // The table space is written unquoted, in front of the quoted table name.
                        builder.Append(tableSpace).Append('.');
                    }
                    AppendIdentifier(builder, (string)term.Expression);
                    break;
                case FromTermType.SubQuery:
                    // SubQuery holds SQL text, which is written verbatim. SubQueryObj holds a
                    // query object, which is rendered.
                    builder.Append('(').Append((string)term.Expression).Append(')');
                    break;
                case FromTermType.SubQueryObj:
                    builder.Append('(').Append(RenderNestedSelect((ISelectQuery)term.Expression)).Append(')');
                    break;
                default:
                    throw new Exceptions.InvalidQueryException(ExceptionResources.FromExpressionTypeUnknown);
            }

            if (term.Alias != null)
            {
                builder.Append(' ');
                AppendIdentifier(builder, term.Alias);
            }
        }

        protected void AppendWhere(StringBuilder builder, IWhereClause whereClause)
        {
            // This writes only the keyword; AppendWhereClause writes the terms, so callers need
            // both.
            if (!whereClause.IsEmpty)
            {
                builder.Append(" where ");
            }
        }

        protected void AppendHaving(StringBuilder builder, IWhereClause havingClause)
        {
            if (!havingClause.IsEmpty)
            {
                builder.Append(" having ");
            }
        }

        /// <summary>
        /// Writes the terms and the non-empty sub clauses (in parentheses) joined by the clause's relationship.
        /// </summary>
        protected void AppendWhereClause(StringBuilder builder, IWhereClause whereClause)
        {
            if (whereClause == null || whereClause.IsEmpty)
            {
                return;
            }

            // Terms come first and then sub clauses, all joined by the same and or or.
            string relationship = whereClause.Relationship == WhereClauseRelationship.Or ? " or " : " and ";
            bool first = true;
            foreach (WhereTerm term in whereClause.Terms)
            {
                if (!first) builder.Append(relationship);
                first = false;
                AppendWhereTerm(builder, term);
            }

            foreach (IWhereClause subClause in whereClause.SubClauses)
            {
                // Empty sub clauses are skipped, so no "()" is ever written.
                if (subClause.IsEmpty)
                {
                    continue;
                }
                if (!first) builder.Append(relationship);
                first = false;
                // The parentheses keep a sub clause's own and/or apart from the outer one.
                builder.Append('(');
                AppendWhereClause(builder, subClause);
                builder.Append(')');
            }
        }

        private void AppendWhereTerm(StringBuilder builder, WhereTerm term)
        {
            switch (term.Type)
            {
                case WhereTermType.Compare:
                    if (term.Op == CompareOperator.BitwiseAnd)
                    {
                        // Written as (a & b) > 0, which is true when the two share any bit.
                        builder.Append('(');
                        AppendExpression(builder, term.Expr1);
                        builder.Append(" & ");
                        AppendExpression(builder, term.Expr2);
                        builder.Append(") > 0");
                        break;
                    }
                    AppendExpression(builder, term.Expr1);
                    builder.Append(' ').Append(GetOperator(term.Op)).Append(' ');
                    AppendExpression(builder, term.Expr2);
                    break;
                case WhereTermType.Between:
                    AppendExpression(builder, term.Expr1);
                    builder.Append(" between ");
                    AppendExpression(builder, term.Expr2);
                    builder.Append(" and ");
                    AppendExpression(builder, term.Expr3);
                    break;
                case WhereTermType.In:
                case WhereTermType.NotIn:
                    AppendExpression(builder, term.Expr1);
                    builder.Append(term.Type == WhereTermType.In ? " in (" : " not in (");
                    bool first = true;
                    foreach (ISqlConstant constant in term.Values)
                    {
                        if (!first) builder.Append(", ");
                        first = false;
                        // The list is written as literals, not as parameters.
                        AppendConstant(builder, constant);
                    }
                    builder.Append(')');
                    break;
                case WhereTermType.InSubQuery:
                case WhereTermType.NotInSubQuery:
                    AppendExpression(builder, term.Expr1);
                    builder.Append(term.Type == WhereTermType.InSubQuery ? " in " : " not in ");
                    AppendSubQuery(builder, term.SubQuery);
                    break;
                case WhereTermType.IsNull:
                    AppendExpression(builder, term.Expr1);
                    builder.Append(" is null");
                    break;
                case WhereTermType.IsNotNull:
                    AppendExpression(builder, term.Expr1);
                    builder.Append(" is not null");
                    break;
                case WhereTermType.Exists:
                    builder.Append("exists ");
                    AppendSubQuery(builder, term.SubQuery);
                    break;
                case WhereTermType.NotExists:
                    builder.Append("not exists ");
                    AppendSubQuery(builder, term.SubQuery);
                    break;
            }
        }

        private void AppendSubQuery(StringBuilder builder, object subQuery)
        {
            builder.Append('(');
            // A string sub query is written as given; anything else is rendered as a nested
            // select.
            builder.Append(subQuery as string ?? RenderNestedSelect((ISelectQuery)subQuery));
            builder.Append(')');
        }

        private static string GetOperator(CompareOperator op)
        {
            switch (op)
            {
                case CompareOperator.NotEqual: return "<>";
                case CompareOperator.Greater: return ">";
                case CompareOperator.Less: return "<";
                case CompareOperator.LessOrEqual: return "<=";
                case CompareOperator.GreaterOrEqual: return ">=";
                case CompareOperator.Like: return "like";
                // Equal, and any operator not listed above, gives "=".
                default: return "=";
            }
        }

        protected void AppendGroupBy(StringBuilder builder, IGroupByTermCollection groupByTerms)
        {
            if (groupByTerms.Count > 0)
            {
                builder.Append(" group by ");
            }
        }

        protected void AppendGroupByTerms(StringBuilder builder, IGroupByTermCollection groupByTerms)
        {
            bool first = true;
            foreach (IGroupByTerm term in groupByTerms)
            {
                if (!first) builder.Append(", ");
                first = false;
                AppendTermField(builder, term.FldInfo, term.Field, term.Table);
            }
        }

        protected void AppendOrderBy(StringBuilder builder, IOrderByTermCollection orderByTerms)
        {
            if (orderByTerms.Count > 0)
            {
                builder.Append(" order by ");
            }
        }

        protected void AppendOrderByTerms(StringBuilder builder, IOrderByTermCollection orderByTerms)
        {
            bool first = true;
            foreach (OrderByTerm term in orderByTerms)
            {
                if (!first) builder.Append(", ");
                first = false;
                AppendTermField(builder, term.FldInfo, term.Field, term.Table);
                builder.Append(term.Direction == OrderByDirection.Descending ? " desc" : " asc");
            }
        }

        private void AppendTermField(StringBuilder builder, IFieldInfo fieldInfo, string field, IFromTerm table)
        {
            if (fieldInfo != null)
            {
                AppendFieldInfo(builder, fieldInfo);
            }
            else
            {
                AppendField(builder, field, (FromTerm)table);
            }
        }

        /// <summary>
        /// Writes an expression of any kind.
        /// </summary>
        protected void AppendExpression(StringBuilder builder, SqlExpression expr)
        {
            switch (expr.Type)
            {
                case SqlExpressionType.Field:
                    AppendField(builder, (string)expr.Value, expr.Table);
                    break;
                case SqlExpressionType.FieldInfo:
                    AppendFieldInfo(builder, (IFieldInfo)expr.Value);
                    break;
                case SqlExpressionType.Function:
                    // The function is the lower-cased enum name: Count gives count(x).
                    builder.Append(expr.AggregationFunction.ToString().ToLower(CultureInfo.InvariantCulture)).Append('(');
                    AppendExpression(builder, expr.SubExpr1);
                    builder.Append(')');
                    break;
                case SqlExpressionType.Constant:
                    AppendConstant(builder, (ISqlConstant)expr.Value);
                    break;
                case SqlExpressionType.Parameter:
                    var parameter = (SqlParameter)expr.Value;
                    // Uses the same naming rule as AppendCommandParameter, so the text and the
                    // command parameters agree.
                    builder.Append(parameter.ParameterInfo.IsRendered ? parameter.Name : RenderParameter(parameter.Name));
                    break;
                case SqlExpressionType.SubQueryText:
                case SqlExpressionType.SubQueryObject:
                    AppendSubQuery(builder, expr.Value);
                    break;
                case SqlExpressionType.PseudoField:
                    builder.Append((string)expr.Value);
                    break;
                case SqlExpressionType.Case:
                    var caseClause = (CaseClause)expr.Value;
                    builder.Append("case");
                    foreach (ICaseTerm caseTerm in caseClause.Terms)
                    {
                        builder.Append(" when ");
                        AppendWhereClause(builder, caseTerm.Condition);
                        builder.Append(" then ");
                        AppendExpression(builder, (SqlExpression)caseTerm.Value);
                    }
                    // Without an else value, a row that matches no when gives null.
                    if (caseClause.ElseValue != null)
                    {
                        builder.Append(" else ");
                        AppendExpression(builder, caseClause.ElseValue);
                    }
                    builder.Append(" end");
                    break;
                case SqlExpressionType.IfNull:
                    IfNull(builder, expr);
                    break;
                case SqlExpressionType.Null:
                    builder.Append("null");
                    break;
            }
        }

        /// <summary>
        /// Writes the ifnull function of the dialect.
        /// </summary>
        protected virtual void IfNull(StringBuilder builder, SqlExpression expr)
        {
            // coalesce(a, b) returns a unless a is null.
            builder.Append("coalesce(");
            AppendExpression(builder, expr.SubExpr1);
            builder.Append(", ");
            AppendExpression(builder, expr.SubExpr2);
            builder.Append(")");
        }

        private void AppendField(StringBuilder builder, string field, FromTerm table)
        {
            table = ToTableTerm(table);
            // A table with a reference name qualifies the column, as in [t].[c].
            if (table != null && table.RefName != null)
            {
                AppendIdentifier(builder, table.RefName);
                builder.Append('.');
            }
            AppendIdentifier(builder, field);
        }

        /// <summary>
        /// The column a field info stands for: the mapped column of an entity property, else the member name.
        /// </summary>
        protected string GetColumnName(IFieldInfo fieldInfo)
        {
            EntityConfiguration configuration = GetEntityConfiguration(fieldInfo.ParentType);
            if (configuration != null)
            {
                // The first table mapping that maps the member wins.
                foreach (TableMappingConfiguration mapping in configuration.TableMappingList)
                {
                    PropertyToColumnAssignmentConfiguration assignment;
                    if (mapping.PropertyToColumnAssignmentDictionary.TryGetValue(fieldInfo.MemberName, out assignment))
                    {
                        return assignment.Column;
                    }
                }
            }
            return fieldInfo.MemberName;
        }

        /// <summary>
        /// A field of a mapped entity is written as table and column; any other (a column of a
        /// query entity's result) as its bare member name.
        /// </summary>
        private void AppendFieldInfo(StringBuilder builder, IFieldInfo fieldInfo)
        {
            EntityConfiguration configuration = GetEntityConfiguration(fieldInfo.ParentType);
            if (configuration != null)
            {
                foreach (TableMappingConfiguration mapping in configuration.TableMappingList)
                {
                    PropertyToColumnAssignmentConfiguration assignment;
                    if (mapping.PropertyToColumnAssignmentDictionary.TryGetValue(fieldInfo.MemberName, out assignment))
                    {
                        AppendField(builder, assignment.Column, FromTerm.Table(mapping.TableName));
                        return;
                    }
                }
            }
            // Unmapped members are written bare and unquoted.
            builder.Append(fieldInfo.MemberName);
        }

        /// <summary>
        /// Writes a literal; strings and dates quoted, booleans as 1 and 0.
        /// </summary>
        protected void AppendConstant(StringBuilder builder, ISqlConstant constant)
        {
            object value = constant.Value;
            // A null value is written as null, whatever the constant's type.
            if (value == null)
            {
                builder.Append("null");
                return;
            }

            switch (constant.Type)
            {
                case SqlDataType.Number:
                    if (value is bool)
                    {
                        builder.Append((bool)value ? "1" : "0");
                    }
                    else
                    {
                        builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                    }
                    break;
                case SqlDataType.Date:
                    var date = (DateTime)value;
                    // A date at midnight is written with DateFormat only; any other date uses
                    // DateTimeFormat.
                    builder.Append('\'').Append(date.ToString(date.TimeOfDay == TimeSpan.Zero ? DateFormat : DateTimeFormat, CultureInfo.InvariantCulture)).Append('\'');
                    break;
                case SqlDataType.Array:
                    bool first = true;
                    foreach (object item in (IEnumerable)value)
                    {
                        if (!first) builder.Append(", ");
                        first = false;
                        // Items are written comma-separated, strings quoted and the rest as
                        // numbers. No parentheses are added here.
                        AppendConstant(builder, new SqlConstant(item is string ? SqlDataType.String : SqlDataType.Number, item));
                    }
                    break;
                case SqlDataType.Null:
                    builder.Append("null");
                    break;
                default:
                    // Everything else becomes a quoted string with single quotes doubled: it's
                    // becomes 'it''s'.
                    builder.Append('\'').Append(Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''")).Append('\'');
                    break;
            }
        }

        #endregion
    }
}
