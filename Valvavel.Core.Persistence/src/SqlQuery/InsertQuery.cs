using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// Represents a sql insert query
    /// </summary>
    internal class InsertQuery : SqlAbstractQuery, IInsertQuery
    {
        /// <summary>
        /// The list is never replaced, so Terms always returns the same collection.
        /// </summary>
        private readonly UpdateTermCollection _terms = new UpdateTermCollection();

        /// <summary>
        /// Creates a new empty sql insert query.
        /// </summary>
        public InsertQuery() : this(null)
        {
        }

        /// <summary>
        /// Creates a new empty sql insert query.
        /// </summary>
        public InsertQuery(string tableName) : base(tableName)
        {
        }

        /// <summary>
        /// Gets the collection containing the update terms for the query.
        /// </summary>
        /// <value>The update terms.</value>
        public IUpdateTermCollection Terms
        {
            get
            {
                return this._terms;
            }
        }

        public IList<ISqlExpression> SqlParameterExpressions
        {
            get
            {
                // The list is built afresh on each read and holds, in term order, the values of
                // parameter terms only. Changing it does not change the query.
                var result = new List<ISqlExpression>();
                foreach (var t in this.Terms)
                {
                    if (t.IsParameterTerm)
                    {
                        result.Add(t.Value);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Performs some basis validation checking to help ensure that the query is valid.
        /// </summary>
        public override void Validate()
        {
            // An insert needs a table name and at least one term. Only a null name is rejected
            // here.
            if (this.TableName == null)
            {
                throw new Exceptions.InvalidQueryException(VALVAVEL.Core.Persistence.v3._0.Resources.ExceptionResources.QueryTableNameIsEmpty);
            }

            if (this._terms.Count == 0)
            {
                throw new Exceptions.InvalidQueryException(VALVAVEL.Core.Persistence.v3._0.Resources.ExceptionResources.QueryTermsCollectionIsEmpty);
            }
        }
    }
}
