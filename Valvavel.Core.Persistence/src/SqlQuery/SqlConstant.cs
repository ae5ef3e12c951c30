/*
 * Wraps a literal value with a SqlDataType tag. Each public constructor picks the tag from the CLR
 * type: bool and the numeric types, with their nullable forms, map to Number; string and Guid map
 * to String; DateTime maps to Date; and int, string and double arrays map to Array. They all feed
 * the internal constructor, which lets package code pair any object with any tag.
 */
using System;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class SqlConstant : ISqlConstant
    {
        private SqlDataType _sqlDataType;
        private object _value;

        /// <summary>
        /// A bool gets the Number tag rather than its own type, while Value keeps the boxed bool.
        /// </summary>
        public SqlConstant(bool val)
            : this(SqlDataType.Number, val)
        {
        }

        /// <summary>
        /// A null argument still carries the Number tag, and Value is then null.
        /// </summary>
        public SqlConstant(bool? val)
            : this(SqlDataType.Number, val)
        {
        }

        public SqlConstant(double val)
            : this(SqlDataType.Number, val)
        {
        }

        public SqlConstant(double? val)
            : this(SqlDataType.Number, val)
        {
        }

        public SqlConstant(decimal val)
            : this(SqlDataType.Number, val)
        {
        }

        public SqlConstant(decimal? val)
            : this(SqlDataType.Number, val)
        {
        }

        public SqlConstant(int val)
            : this(SqlDataType.Number, val)
        {
        }

        public SqlConstant(int? val)
            : this(SqlDataType.Number, val)
        {
        }

        public SqlConstant(string val)
            : this(SqlDataType.String, val)
        {
        }

        public SqlConstant(DateTime val)
            : this(SqlDataType.Date, val)
        {
        }


        public SqlConstant(DateTime? val)
            : this(SqlDataType.Date, val)
        {
        }

        /// <summary>
        /// A Guid gets the String tag, while Value keeps the boxed Guid itself.
        /// </summary>
        public SqlConstant(Guid val)
            : this(SqlDataType.String, val)
        {
        }

        public SqlConstant(Guid? val)
            : this(SqlDataType.String, val)
        {
        }

        public SqlConstant(int[] val)
            : this(SqlDataType.Array, val)
        {
        }

        public SqlConstant(string[] val)
            : this(SqlDataType.Array, val)
        {
        }

        public SqlConstant(double[] val)
            : this(SqlDataType.Array, val)
        {
        }

        internal SqlConstant(SqlDataType type, object val)
        {
            _sqlDataType = type;
            _value = val;
        }

        public SqlDataType Type
        {
            get { return _sqlDataType; }
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
