using System;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// One condition of a where clause, built by the Create factories.
    /// </summary>
    public class WhereTerm : IWhereTerm, ISqlTerm
    {
        private WhereTermType _type;
        private SqlExpression _expr1;
        private SqlExpression _expr2;
        private SqlExpression _expr3;
        private CompareOperator _op;
        private ISqlConstantCollection _values;
        private object _subQuery;

        /// <summary>
        /// Only the factories create terms. Each one sets just the fields its type uses and leaves
        /// the rest null.
        /// </summary>
        private WhereTerm()
        {
        }

        internal WhereTermType Type
        {
            get { return _type; }
        }

        internal SqlExpression Expr1
        {
            get { return _expr1; }
        }

        internal SqlExpression Expr2
        {
            get { return _expr2; }
        }

        internal SqlExpression Expr3
        {
            get { return _expr3; }
        }

        internal CompareOperator Op
        {
            get { return _op; }
        }

        internal ISqlConstantCollection Values
        {
            get { return _values; }
        }

        /// <summary>
        /// SQL text or an ISelectQuery.
        /// </summary>
        internal object SubQuery
        {
            get { return _subQuery; }
        }

        /// <summary>
        /// True when one of the operands is a parameter.
        /// </summary>
        public bool IsParameterTerm
        {
            get
            {
                // Only the three expressions are checked. Values and SubQuery never count as
                // parameters.
                return IsParameter(_expr1) || IsParameter(_expr2) || IsParameter(_expr3);
            }
        }

        private static bool IsParameter(SqlExpression expr)
        {
            // Unused operand slots are null and are not parameters.
            return expr != null && expr.Type == SqlExpressionType.Parameter;
        }

        public static WhereTerm CreateCompare(SqlExpression expr1, SqlExpression expr2, CompareOperator op)
        {
            return new WhereTerm { _type = WhereTermType.Compare, _expr1 = expr1, _expr2 = expr2, _op = op };
        }

        public static WhereTerm CreateBetween(SqlExpression expr, SqlExpression lowBound, SqlExpression highBound)
        {
            // Expr1 is the tested value, Expr2 the low bound and Expr3 the high bound.
            return new WhereTerm { _type = WhereTermType.Between, _expr1 = expr, _expr2 = lowBound, _expr3 = highBound };
        }

        public static WhereTerm CreateIn(SqlExpression expr, ISqlConstantCollection values)
        {
            // A constant list gives type In. A subquery gives the separate InSubQuery type.
            return new WhereTerm { _type = WhereTermType.In, _expr1 = expr, _values = values };
        }

        public static WhereTerm CreateIn(SqlExpression expr, ISelectQuery subQuery)
        {
            // This factory only stores an ISelectQuery, never SQL text.
            return new WhereTerm { _type = WhereTermType.InSubQuery, _expr1 = expr, _subQuery = subQuery };
        }

        public static WhereTerm CreateIsNull(SqlExpression expr)
        {
            return new WhereTerm { _type = WhereTermType.IsNull, _expr1 = expr };
        }

        public static WhereTerm CreateIsNotNull(SqlExpression expr)
        {
            return new WhereTerm { _type = WhereTermType.IsNotNull, _expr1 = expr };
        }
    }
}
