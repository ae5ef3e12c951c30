namespace Valvavel.Core.Persistence.SqlQuery
{
    public class CaseClause : ICaseClause
    {
        /// <summary>
        /// Null means no ELSE value is set.
        /// </summary>
        private SqlExpression _elseVal = null;
        /// <summary>
        /// The terms collection is never replaced, so callers add to it rather than assign it.
        /// </summary>
        private ICaseTermCollection _terms = new CaseTermCollection();

        public CaseClause()
        {
        }

        /// <summary>
        /// Gets the collection containing the case terms.
        /// </summary>
        /// <value>The terms.</value>
        public ICaseTermCollection Terms
        {
            get
            {
                return _terms;
            }
        }

        /// <summary>
        /// A value that is returned if none of the terms where applied. default value is null.
        /// </summary>
        public SqlExpression ElseValue
        {
            get
            {
                return _elseVal;
            }
            set
            {
                _elseVal = value;
            }
        }
    }
}
