namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// Represents a sql select query.
    /// </summary>
    public class EntityQuery : SqlAbstractQuery, IEntityQuery
    {
        private OrderByTermCollection _orderByTerms = new OrderByTermCollection();
        private FromClause _fromClause = new FromClause();
        private int _top = -1;

        /// <summary>
        /// Gets the from part.
        /// </summary>
        /// <value>The from part.</value>
        public IFromClause FromClause
        {
            get
            {
                return this._fromClause;
            }
        }

        /// <summary>
        /// Gets the collection containing order by terms.
        /// </summary>
        /// <value>The order by terms.</value>
        public IOrderByTermCollection OrderByTerms
        {
            get
            {
                return this._orderByTerms;
            }
        }

        /// <summary>
        /// Gets the where phrase.
        /// </summary>
        /// <value>The where phrase.</value>
        public IWhereClause WherePhrase
        {
            get
            {
                return WhereClause;
            }
        }

        

        public object Clone()
        {
            EntityQuery entityQuery = new EntityQuery();
            
            // This creates a new list over the same term objects. Editing a term affects both
            // queries, while adding or removing terms does not.
            entityQuery._orderByTerms = new OrderByTermCollection(_orderByTerms);
            entityQuery.WhereClause = (WhereClause)this.WhereClause.Clone();
            // FromClause.Clone copies the join list but shares the join objects and the base
            // table.
            entityQuery._fromClause = (FromClause)_fromClause.Clone();
            entityQuery._top = _top;
            // Paging values are copied as plain values.
            entityQuery.Skip = Skip;
            entityQuery.Take = Take;

            return entityQuery;
        }

    }
}
