/*
 * Holds one CASE branch as a pair fixed at construction: a where-clause condition and the
 * expression that branch yields. Neither argument is checked, so either may be null.
 */
namespace Valvavel.Core.Persistence.SqlQuery
{
    public class CaseTerm : ICaseTerm
    {
        private IWhereClause _whereClause;
        private ISqlExpression _value;

        public CaseTerm(IWhereClause condition, ISqlExpression val)
        {
            _whereClause = condition;
            _value = val;
        }

        public IWhereClause Condition
        {
            get
            {
                return _whereClause;
            }
        }

        public ISqlExpression Value
        {
            get
            {
                return _value;
            }
        }
    }
}
