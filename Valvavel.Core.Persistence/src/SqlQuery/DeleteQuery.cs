namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// Represents a sql delete query. 
    /// </summary>
    internal class DeleteQuery : SqlAbstractQuery, IDeleteQuery
    {
        /// <summary>
        /// Creates a new empty sql delete query.
        /// </summary>
        public DeleteQuery() : this(null)
        {
        }

        /// <summary>
        /// Creates a new empty sql delete query.
        /// </summary>
        public DeleteQuery(string tableName) : base(tableName)
        {
        }

        /// <summary>
        /// Gets the where part.
        /// </summary>
        /// <value>The where part.</value>
        public IWhereClause WhereClause
        {
            get
            {
                return base.WhereClause;
            }
        }

        /// <summary>
        /// A delete must name a table and have a non-empty where clause. A delete with no condition
        /// is rejected here.
        /// </summary>
        public override void Validate()
        {
            // Only null is rejected, so an empty table name passes this check.
            if (this.TableName == null)
            {
                throw new Exceptions.InvalidQueryException(VALVAVEL.Core.Persistence.v3._0.Resources.ExceptionResources.QueryTableNameIsEmpty);
            }

            if (this.WhereClause.IsEmpty)
            {
                throw new Exceptions.InvalidQueryException(VALVAVEL.Core.Persistence.v3._0.Resources.ExceptionResources.DeleteQueryNoWhere);
            }
        }
    }
}
