/*
 * Describes one ORDER BY entry: a column, the table it belongs to and a sort direction. The public
 * constructor starts from an IFieldInfo and gets the table from its ParentType. The internal one
 * takes a raw field name and a table, so an instance has either FldInfo or Field set, not both.
 */
using System;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class OrderByTerm : IOrderByTerm
    {
        private string _field;
        private FromTerm _table;
        private OrderByDirection _direction;
        private IFieldInfo _fieldInfo;

        public OrderByTerm(IFieldInfo fieldInfo, OrderByDirection dir)
        {
            // Checked first because ParentType is read from it on the next lines.
            if (fieldInfo == null) throw new ArgumentNullException("fieldInfo");

            _fieldInfo = fieldInfo;
            _table = FromTerm.Table(fieldInfo.ParentType);
            _direction = dir;
        }

        internal OrderByTerm(string field, FromTerm table, OrderByDirection dir)
        {
            _field = field;
            _table = table;
            _direction = dir;
        }

        public OrderByDirection Direction
        {
            get { return _direction; }
        }

        internal string Field
        {
            get { return _field; }
        }

        public IFromTerm Table
        {
            get { return _table; }
        }

        public IFieldInfo FldInfo
        {
            get { return _fieldInfo; }
        }
    }
}
