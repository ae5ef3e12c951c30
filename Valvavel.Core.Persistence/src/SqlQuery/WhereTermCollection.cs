/*
 * Holds the conditions of a SQL WHERE clause as a list of IWhereTerm and offers helpers that wrap
 * fields and literal values in SqlExpression operands before appending the built term. Each helper
 * checks its reference arguments, builds operands with SqlExpression.FieldInfo, String, Number,
 * Date or Boolean, and adds exactly one term through a WhereTerm factory. The object-typed
 * AddCompare chooses the literal kind from the value's runtime type, while the typed overloads
 * choose it at compile time. Terms keep their insertion order, as in any List.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Valvavel.Core.Persistence.SqlQuery
{
    [Serializable]
    public sealed class WhereTermCollection : List<IWhereTerm>, IWhereTermCollection
    {
        #region Constructors

        public WhereTermCollection()
        {
        }

        public WhereTermCollection(int capacity)
            : base(capacity)
        {
        }

        public WhereTermCollection(IEnumerable<IWhereTerm> collection)
            : base(collection)
        {
        }

        #endregion

        #region Methods

        #region AddCompare<Something>

        /// <summary>
        /// Core of the object-typed comparison: it maps the runtime type of value to a literal
        /// operand and appends one compare term with sqlExpression on the left. A null value is
        /// rejected, so tests for NULL need AddIsNull or AddIsNotNull.
        /// </summary>
        internal void AddCompare(SqlExpression sqlExpression, CompareOperator compOperator, object value)
        {
            if (sqlExpression == null)
            {
                throw new ArgumentNullException(nameof(sqlExpression));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            SqlExpression rightOperand;
            Type valueType = value.GetType();
            // Boxed primitives are split three ways: float and double become double numbers, bool
            // becomes a boolean literal, and every other primitive, such as byte, short, int, long
            // or char, is widened to a 64-bit integer.
            if (valueType.IsPrimitive)
            {
                if ((value is float) || (value is double))
                {
                    rightOperand = SqlExpression.Number(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                }
                else if (value is bool)
                {
                    rightOperand = SqlExpression.Boolean(Convert.ToBoolean(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    // Convert.ToInt64 throws OverflowException for a ulong above long.MaxValue,
                    // and a char becomes its numeric code, so 'A' gives 65.
                    rightOperand = SqlExpression.Number(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
            }
            else if (valueType == typeof(string))
            {
                rightOperand = SqlExpression.String((string)value);
            }
            else if (valueType == typeof(DateTime))
            {
                rightOperand = SqlExpression.Date((DateTime)value);
            }
            else if (valueType == typeof(decimal))
            {
                // Decimal is not primitive, so it is handled here and sent as a double; for
                // example, 12.50m becomes the number 12.5.
                rightOperand = SqlExpression.Number(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else if (valueType == typeof(Guid))
            {
                // The D format gives 32 hex digits in 8-4-4-4-12 groups separated by hyphens, so
                // GUIDs are compared as text.
                rightOperand = SqlExpression.String(((Guid)value).ToString("D"));
            }
            else
            {
                // Any other runtime type ends here, including enums, which are not primitive, and
                // byte arrays.
                throw new NotImplementedException();
            }

            Add(WhereTerm.CreateCompare(sqlExpression, rightOperand, compOperator));
        }

        /// <summary>
        /// Takes values whose type is known only at run time; a call with a statically typed int,
        /// double, string or DateTime binds to the matching overload instead.
        /// </summary>
        public void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, object value)
        {
            AddCompare(SqlExpression.FieldInfo(fieldInfo), compOperator, value);
        }

        /// <summary>
        /// Compares two columns with each other, such as field = otherField, so no literal is
        /// built.
        /// </summary>
        public void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, IFieldInfo value)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateCompare(SqlExpression.FieldInfo(fieldInfo), SqlExpression.FieldInfo(value), compOperator));
        }

        /// <summary>
        /// Internal counterpart that compares an arbitrary left-hand expression with a column.
        /// </summary>
        internal void AddCompare(SqlExpression sqlExpression, CompareOperator compOperator, IFieldInfo value)
        {
            if (sqlExpression == null)
            {
                throw new ArgumentNullException(nameof(sqlExpression));
            }

            Add(WhereTerm.CreateCompare(sqlExpression, SqlExpression.FieldInfo(value), compOperator));
        }

        public void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, string value)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateCompare(SqlExpression.FieldInfo(fieldInfo), SqlExpression.String(value), compOperator));
        }

        public void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, int value)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateCompare(SqlExpression.FieldInfo(fieldInfo), SqlExpression.Number(value), compOperator));
        }

        public void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, double value)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateCompare(SqlExpression.FieldInfo(fieldInfo), SqlExpression.Number(value), compOperator));
        }

        public void AddCompare(IFieldInfo fieldInfo, CompareOperator compOperator, DateTime value)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateCompare(SqlExpression.FieldInfo(fieldInfo), SqlExpression.Date(value), compOperator));
        }

        #endregion

        #region AddBetween<Something>

        /// <summary>
        /// Builds a BETWEEN term whose bounds are other columns, and all three fields are required.
        /// The bounds are passed in the order given and are never swapped, so value1 is always the
        /// first bound.
        /// </summary>
        public void AddBetween(IFieldInfo fieldInfo, IFieldInfo value1, IFieldInfo value2)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            if (value1 == null)
            {
                throw new ArgumentNullException(nameof(value1));
            }

            if (value2 == null)
            {
                throw new ArgumentNullException(nameof(value2));
            }

            Add(WhereTerm.CreateBetween(
                SqlExpression.FieldInfo(fieldInfo),
                SqlExpression.FieldInfo(value1),
                SqlExpression.FieldInfo(value2)));
        }

        /// <summary>
        /// String bounds are null-checked here because, unlike the bounds of the int, double and
        /// DateTime overloads below, they can be null.
        /// </summary>
        public void AddBetween(IFieldInfo fieldInfo, string value1, string value2)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            if (value1 == null)
            {
                throw new ArgumentNullException(nameof(value1));
            }

            if (value2 == null)
            {
                throw new ArgumentNullException(nameof(value2));
            }

            Add(WhereTerm.CreateBetween(
                SqlExpression.FieldInfo(fieldInfo),
                SqlExpression.String(value1),
                SqlExpression.String(value2)));
        }

        /// <summary>
        /// Value-type bounds cannot be null, so only the field is checked.
        /// </summary>
        public void AddBetween(IFieldInfo fieldInfo, int value1, int value2)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateBetween(
                SqlExpression.FieldInfo(fieldInfo),
                SqlExpression.Number(value1),
                SqlExpression.Number(value2)));
        }

        public void AddBetween(IFieldInfo fieldInfo, double value1, double value2)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateBetween(
                SqlExpression.FieldInfo(fieldInfo),
                SqlExpression.Number(value1),
                SqlExpression.Number(value2)));
        }

        public void AddBetween(IFieldInfo fieldInfo, DateTime value1, DateTime value2)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateBetween(
                SqlExpression.FieldInfo(fieldInfo),
                SqlExpression.Date(value1),
                SqlExpression.Date(value2)));
        }

        #endregion

        #region IsNot/IsNull

        /// <summary>
        /// Adds a unary term that needs no right operand; this is the way to test for NULL, since
        /// AddCompare rejects a null value.
        /// </summary>
        public void AddIsNotNull(IFieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateIsNotNull(SqlExpression.FieldInfo(fieldInfo)));
        }

        public void AddIsNull(IFieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException(nameof(fieldInfo));
            }

            Add(WhereTerm.CreateIsNull(SqlExpression.FieldInfo(fieldInfo)));
        }

        #endregion

        /// <summary>
        /// Explicit implementation so that the interface member maps onto List.AddRange; callers
        /// holding the class type reach the inherited method directly.
        /// </summary>
        void IWhereTermCollection.AddRange(IEnumerable<IWhereTerm> collection)
        {
            base.AddRange(collection);
        }

        #endregion
    }
}
