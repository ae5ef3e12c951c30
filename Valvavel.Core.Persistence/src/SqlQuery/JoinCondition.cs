/*
 * Holds the pair of fields that link two tables in a join, given either as plain field names or as
 * IFieldInfo descriptors. The single-argument constructors use one value for both sides, so a join
 * on a same-named column needs one argument. Each instance fills only the string pair or only the
 * descriptor pair, and the other pair stays null.
 */
namespace Valvavel.Core.Persistence.SqlQuery
{
    public class JoinCondition : IJoinCondition
    {
        private string _leftField;
        private string _rightField;
        private IFieldInfo _leftFieldInfo;
        private IFieldInfo _rightFieldInfo;

        public JoinCondition(string field)
            : this(field, field)
        {
        }

        public JoinCondition(string leftField, string rightField)
        {
            _leftField = leftField;
            _rightField = rightField;
        }

        public JoinCondition(IFieldInfo fieldInfo)
            : this(fieldInfo, fieldInfo)
        {
        }

        public JoinCondition(IFieldInfo leftFieldInfo, IFieldInfo rightFieldInfo)
        {
            _leftFieldInfo = leftFieldInfo;
            _rightFieldInfo = rightFieldInfo;
        }

        /// <summary>
        /// Returns null when the instance was built from IFieldInfo descriptors.
        /// </summary>
        internal string LeftField
        {
            get { return _leftField; }
        }

        internal string RightField
        {
            get { return _rightField; }
        }

        public IFieldInfo LeftFieldInfo
        {
            get { return _leftFieldInfo; }
        }

        public IFieldInfo RightFieldInfo
        {
            get { return _rightFieldInfo; }
        }
    }
}
