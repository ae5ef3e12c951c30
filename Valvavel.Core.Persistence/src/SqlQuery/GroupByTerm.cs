using System;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// One field of a group by clause.
    /// </summary>
    public class GroupByTerm : IGroupByTerm
    {
        private readonly string _field;
        private readonly FromTerm _table;
        private readonly IFieldInfo _fieldInfo;

        /// <summary>
        /// The table comes from the field's parent type. Field stays null here, so callers read the
        /// name through FldInfo.
        /// </summary>
        public GroupByTerm(IFieldInfo fieldInfo)
        {
            if (fieldInfo == null) throw new ArgumentNullException("fieldInfo");

            _fieldInfo = fieldInfo;
            _table = FromTerm.Table(fieldInfo.ParentType);
        }

        /// <summary>
        /// Here FldInfo stays null and neither argument is checked.
        /// </summary>
        internal GroupByTerm(string field, FromTerm table)
        {
            _field = field;
            _table = table;
        }

        public string Field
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
