using System;
using System.Data;
using System.Globalization;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// One operand of a query: a field, a constant, a parameter, a function or a sub query. The
    /// static factories build each kind; the renderer writes it by its Type.
    /// </summary>
    public class SqlExpression : ISqlExpression
    {
        private SqlExpressionType _type;
        private object _value;
        private FromTerm _table;
        private SqlExpression _subExpr1;
        private SqlExpression _subExpr2;
        private SqlAggregationFunction _function;

        private SqlExpression()
        {
        }

        internal SqlExpressionType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// The field name, the constant, the SqlParameter, the sub query or the CaseClause.
        /// </summary>
        public object Value
        {
            get { return _value; }
        }

        internal FromTerm Table
        {
            get { return _table; }
        }

        internal SqlExpression SubExpr1
        {
            get { return _subExpr1; }
        }

        internal SqlExpression SubExpr2
        {
            get { return _subExpr2; }
        }

        internal SqlAggregationFunction AggregationFunction
        {
            get { return _function; }
        }

        public static SqlExpression Field(string fieldName)
        {
            return Field(fieldName, null);
        }

        public static SqlExpression Field(string fieldName, IFromTerm table)
        {
            return new SqlExpression { _type = SqlExpressionType.Field, _value = fieldName, _table = (FromTerm)table };
        }

        /// <summary>
        /// A field named by an entity type and its property; the renderer maps it to table and column.
        /// </summary>
        public static SqlExpression FieldInfo(IFieldInfo fieldInfo)
        {
            return new SqlExpression { _type = SqlExpressionType.FieldInfo, _value = fieldInfo };
        }

        public static SqlExpression Function(SqlAggregationFunction function, SqlExpression param)
        {
            return new SqlExpression { _type = SqlExpressionType.Function, _function = function, _subExpr1 = param };
        }

        public static SqlExpression Number(long value)
        {
            return Constant(new SqlConstant(SqlDataType.Number, value));
        }

        public static SqlExpression Number(double value)
        {
            return Constant(new SqlConstant(value));
        }

        public static SqlExpression Boolean(bool value)
        {
            return Constant(new SqlConstant(value));
        }

        public static SqlExpression String(string value)
        {
            return Constant(new SqlConstant(value));
        }

        public static SqlExpression Date(DateTime value)
        {
            return Constant(new SqlConstant(value));
        }

        public static SqlExpression Constant(ISqlConstant constant)
        {
            return new SqlExpression { _type = SqlExpressionType.Constant, _value = constant };
        }

        public static SqlExpression Null()
        {
            return new SqlExpression { _type = SqlExpressionType.Null };
        }

        /// <summary>
        /// A parameter; its value is handed to the command, never written into the SQL text.
        /// </summary>
        public static SqlExpression Parameter(string name, object value)
        {
            return Parameter(name, value, false, null);
        }

        public static SqlExpression Parameter(string name, object value, bool isRendered, DataRow schemaRow)
        {
            var parameter = new SqlParameter(new ParameterInfo(name, isRendered, schemaRow), new SqlConstant(SqlDataType.Object, value));
            return new SqlExpression { _type = SqlExpressionType.Parameter, _value = parameter };
        }

        /// <summary>
        /// SQL text written as it is.
        /// </summary>
        public static SqlExpression PseudoField(string sql)
        {
            return new SqlExpression { _type = SqlExpressionType.PseudoField, _value = sql };
        }

        public static SqlExpression SubQuery(string sql)
        {
            return new SqlExpression { _type = SqlExpressionType.SubQueryText, _value = sql };
        }

        public static SqlExpression SubQuery(ISelectQuery query)
        {
            return new SqlExpression { _type = SqlExpressionType.SubQueryObject, _value = query };
        }

        public static SqlExpression Case(CaseClause caseClause)
        {
            return new SqlExpression { _type = SqlExpressionType.Case, _value = caseClause };
        }

        public static SqlExpression IfNull(SqlExpression test, SqlExpression val)
        {
            return new SqlExpression { _type = SqlExpressionType.IfNull, _subExpr1 = test, _subExpr2 = val };
        }
    }
}
