using System;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// Holds the base table and joins of a select. It counts as empty only when neither is set.
    /// </summary>
    public class FromClause : IFromClause
    {
        private FromTerm _baseTable = null;
        private JoinCollection _joins = new JoinCollection();
       

        internal FromClause()
        {
        }

        internal JoinCollection Joins
        {
            get
            {
                return this._joins;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the BaseTable and the Joins are both set.
        /// </summary>
        /// <value><c>true</c> if empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty
        {
            get
            {
                return (_baseTable == null) && (_joins.Count == 0);
            }
        }

        /// <summary>
        /// Sets the base table for the query.
        /// </summary>
        /// <value>The base table.</value>
        public IFromTerm BaseTable
        {
            get
            {
                return _baseTable;
            }
            set
            {
                // Only FromTerm instances can be assigned, and other IFromTerm implementations
                // fail the cast. Null is stored as is.
                _baseTable = (FromTerm)value;
            }
        }

        #region Basic Join Methods

        /// <summary>
        /// Performs a inner Join on given parameters.
        /// </summary>
        /// <param name="type">Type of the table operation.</param>
        /// <param name="leftTable">The left table.</param>
        /// <param name="rightTable">The right table.</param>
        /// <param name="conditions">The join condition(s)</param>
        internal void Join(JoinType type, IFromTerm leftTable, IFromTerm rightTable, params IJoinCondition[] conditions)
        {
            // Conditions are combined with AND, each as an equality bound to the given tables. Two
            // conditions give left.A = right.B AND left.C = right.D.
            WhereClause helperWC = new WhereClause(WhereClauseRelationship.And);

            // Each element must be a JoinCondition or the cast throws. An empty array yields an
            // empty clause, which the next overload rejects unless the join is a cross join.
            foreach (JoinCondition jc in conditions)
            {
                helperWC.Terms.Add(WhereTerm.CreateCompare(SqlExpression.Field(jc.LeftField, leftTable), SqlExpression.Field(jc.RightField, rightTable), CompareOperator.Equal));
            }
            Join(type, leftTable, rightTable, helperWC);
        }

        /// <summary>
        /// Performs a join on given parameters.
        /// </summary>
        /// <param name="type">Type of the table operation.</param>
        /// <param name="leftTable">The left table.</param>
        /// <param name="rightTable">The right table.</param>
        /// <param name="conditions">The join condition(s)</param>
        public void Join(JoinType type, IFromTerm leftTable, IFromTerm rightTable, IWhereClause conditions)
        {
            // Null is rejected even for a cross join. Only a cross join may have an empty ON
            // clause.
            if (conditions == null)
            {
                throw new ArgumentNullException("conditions");
            }
            if (conditions.IsEmpty && type != JoinType.Cross)
            {
                throw new Exceptions.InvalidQueryException(ExceptionResources.JoinNoCondition);
            }
            // The casts require the concrete FromTerm and WhereClause types. Joins are kept in
            // call order.
            _joins.Add(new Join((FromTerm)leftTable, (FromTerm)rightTable, (WhereClause)conditions, type));
        }

        #endregion

        #region Advanced Join Methods

        /// <summary>
        /// This method will create a select query with default inner type and "equal" check for the join ON clause
        /// </summary>
        /// <param name="leftField">left field which becomes compared to "right field". ExampleTable.PrimaryKeyField</param>
        /// <param name="rightField">right field which becomes compared to "left field". ExampleTable.ForeignKeyField</param>
        public void Join(IFieldInfo leftField, IFieldInfo rightField)
        {
            // This overload defaults to an inner join.
            Join(new IJoinCondition[] { new JoinCondition(leftField, rightField) });
        }

        /// <summary>
        /// This method will create a select query with given "type" and "equal" check for the join ON clause
        /// </summary>
        /// <param name="type">The type for the join</param>
        /// <param name="leftField">left field which becomes compared to "right field". ExampleTable.PrimaryKeyField</param>
        /// <param name="rightField">right field which becomes compared to "left field". ExampleTable.ForeignKeyField</param>
        public void Join(JoinType type, IFieldInfo leftField, IFieldInfo rightField)
        {
            Join(type, new IJoinCondition[] { new JoinCondition(leftField, rightField) });
        }

        /// <summary>
        /// This method should be use for CROSS or multi-joins without methodchaining
        /// </summary>
        /// <param name="conditions">At least a kind of FieldInfos. The table with its null-able fields (1 element) should the first element. 
        /// This function will get all things out of the defined FieldInfos.
        /// </param>
        public void Join(params IJoinCondition[] conditions)
        {
            Join(JoinType.Inner, conditions);
        }

        /// <summary>
        /// This method should be use on CROSS or multi-joins without methodchaining
        /// </summary>
        /// <param name="type">The type for the join</param>
        /// <param name="conditions">
        ///     Atleast a kind of FieldInfos.
        ///     . The table with its null-able fields (1 element) should the first element. 
        ///     This function will get all things out of the defined FieldInfos.
        /// </param>
        public void Join(JoinType type, params IJoinCondition[] conditions)
        {
            // An empty condition list adds no join and raises no error, unlike the overload taking
            // a where clause.
            if (conditions.Length > 0)
            {
                // Both tables come from the first condition only. Fields of later conditions enter
                // the ON clause as given, without checking their tables.
                FromTerm rTable = FromTerm.Table(conditions[0].RightFieldInfo.ParentType);
                FromTerm lTable = FromTerm.Table(conditions[0].LeftFieldInfo.ParentType);

                WhereClause whereClause = new WhereClause(WhereClauseRelationship.And);

                foreach (JoinCondition jc in conditions)
                {
                    // Fields here are rendered by their FieldInfo alone, not bound to lTable or
                    // rTable as in the internal overload.
                    whereClause.Terms.Add(WhereTerm.CreateCompare(SqlExpression.FieldInfo(jc.LeftFieldInfo), SqlExpression.FieldInfo(jc.RightFieldInfo), CompareOperator.Equal));
                }
                Join(type, lTable, rTable, whereClause);
            }
        }

        #endregion


        public IFromClause Clone()
        {
            var fromClause = new FromClause();

            // This creates a new join list over the same join objects. The base table reference is
            // shared too.
            fromClause._joins = new JoinCollection(this._joins);
            fromClause._baseTable = this._baseTable;

            return fromClause;
        }

        /// <summary>
        /// The explicit interface member lets the public Clone return IFromClause.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
