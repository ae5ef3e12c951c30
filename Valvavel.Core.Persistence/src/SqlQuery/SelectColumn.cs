/*
 * Builds one select-list entry by pairing a SQL expression with the alias under which its value
 * appears in results, optionally wrapped in an aggregation function. The public constructors start
 * from field metadata and derive the alias themselves. The internal ones start from a raw column
 * name (with optional table and alias) or a ready-made expression, and leave FieldInfo null.
 */
using System;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// Represents a column in the select list of a select statement.
    /// </summary>
    public class SelectColumn : ISelectColumn
    {
        /// <summary>
        /// Assigned only by the public constructors; columns built from a name or expression keep
        /// it null.
        /// </summary>
        private IFieldInfo _fieldInfo;
        private SqlExpression _expression;
        private string _alias;

        /// <summary>
        /// Creates a new instance of SelectColumn.
        /// </summary>
        /// <param name="fieldInfo"></param>
         public SelectColumn(IFieldInfo fieldInfo) :
            this(fieldInfo,
                 SqlAggregationFunction.None) { }

        /// <summary>
        /// Creates a new instance of SelectColumn.
        /// </summary>
        /// <param name="fieldInfo"></param>
        /// <param name="function"></param>
        public SelectColumn(IFieldInfo fieldInfo,
                             SqlAggregationFunction function)
        {
            // The aggregation choice decides both the expression and the alias.
            switch (function)
            {
                case SqlAggregationFunction.None:
                    // Only the plain-field case rejects a null fieldInfo, because its alias is
                    // read from the field.
                    if (fieldInfo == null)
                        throw new ArgumentNullException("fieldInfo");
                    _expression = SqlExpression.FieldInfo(fieldInfo);
                    _alias = fieldInfo.FullMemberName;
                    break;
                // COUNT always counts "*", so the field takes no part in the expression and may be
                // null; the alias becomes "Count".
                case SqlAggregationFunction.Count:
                    _expression = SqlExpression.Function(function,
                                                          SqlExpression.Field("*"));
                    _alias = function.ToString();
                    break;
                default:
                    // Other aggregations wrap the field, and the alias is the enum name, so a Sum
                    // column is aliased "Sum" and two Sum columns share that alias.
                    _expression = SqlExpression.Function(function,
                                                          SqlExpression.FieldInfo(fieldInfo));
                    _alias = function.ToString();
                    break;
            }
            // Kept even for Count, although the expression does not use it.
            _fieldInfo = fieldInfo;
        }

        internal SelectColumn(string columnName) :
            this(columnName, null) { }

        internal SelectColumn(string columnName, IFromTerm table) :
            this(columnName, table, null) { }

        internal SelectColumn(string columnName, IFromTerm table, string columnAlias) :
            this(columnName, table, columnAlias, SqlAggregationFunction.None) { }

        internal SelectColumn(string columnName,
                             IFromTerm table,
                             string columnAlias,
                             SqlAggregationFunction function)
        {
            if (function == SqlAggregationFunction.None)
                _expression = SqlExpression.Field(columnName, table);
            else
                _expression = SqlExpression.Function(function,
                                                      SqlExpression.Field(columnName, table));
            // Unlike the public constructors, this path does not derive an alias; the shorter
            // overloads pass null.
            _alias = columnAlias;
        }

        internal SelectColumn(SqlExpression expr, string columnAlias)
        {
            // The expression is used as given and FieldInfo stays null.
            _expression = expr;
            _alias = columnAlias;
        }

        /// <summary>
        /// Context by which the column will accessible in query results.
        /// </summary>
        public string ColumnAlias { get { return _alias; } }
        internal SqlExpression Expression { get { return _expression; } }
        /// <summary>
        /// Corresponding FieldInfo.
        /// </summary>
        public IFieldInfo FieldInfo { get { return _fieldInfo; } }
    }
}
