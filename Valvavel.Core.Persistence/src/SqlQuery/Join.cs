namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// Holds a single join, with both tables, the ON clause and the join type fixed at
    /// construction.
    /// </summary>
    internal class Join : IJoin
    {
        private FromTerm _leftTable = null;
        private FromTerm _rightTable = null;
        private WhereClause _whereClause = null;
        private JoinType _joinType;

        public Join(FromTerm leftTable, FromTerm rightTable, WhereClause conditions, JoinType type)
        {
            // Arguments are stored without checks. FromClause.Join already rejects a null clause,
            // and an empty one for non-cross joins.
            _leftTable = leftTable;
            _rightTable = rightTable;
            _whereClause = conditions;
            _joinType = type;
        }

        #region Join Members

        /// <summary>
        /// Identifies the left side (all fields left of the join type specifier) of the From clause. Returns a FromTerm.
        /// </summary>
        /// <value>The left table, as a FromTerm.</value>
        public IFromTerm LeftTable
        {
            get
            {
                return _leftTable;
            }
        }

        /// <summary>
        /// Returns a value that represents the ON clause to the join statement.
        /// </summary>
        /// <value>The whereclause object</value>
        public IWhereClause Conditions
        {
            get
            {
                return _whereClause;
            }
        }

        /// <summary>
        /// Identifies the right side (all fields right of the join type specifier) of the From clause. Returns a FromTerm.
        /// </summary>
        /// <value>The right table, as a FromTerm.</value>
        public IFromTerm RightTable
        {
            get
            {
                return _rightTable;
            }
        }

        /// <summary>
        /// Gets the join type set on initialize.
        /// </summary>
        public JoinType Type
        {
            get
            {
                return _joinType;
            }
        }
        #endregion

    }
}
