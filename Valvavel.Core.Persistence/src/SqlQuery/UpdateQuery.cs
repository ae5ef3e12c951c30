/*
 * An UPDATE query made of a table name from the base class plus a list of field assignments.
 * Validate throws InvalidQueryException for a null table name or an empty term list. The parameter
 * hook adds the value expression of each assignment whose value is a parameter, and these come
 * ahead of the WHERE parameters.
 */
using System.Collections.Generic;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class UpdateQuery : SqlAbstractQuery, IUpdateQuery
    {
        /// <summary>
        /// Passes null to the string constructor, so TableName must be set before Validate can
        /// succeed.
        /// </summary>
        public UpdateQuery()
            : this(null)
        {
        }

        private readonly UpdateTermCollection _terms = new UpdateTermCollection();


        public UpdateQuery(string tableName)
            : base(tableName)
        {
        }

        public IUpdateTermCollection Terms
        {
            get { return _terms; }
        }

        public override void Validate()
        {
            if (TableName == null)
            {
                throw new Exceptions.InvalidQueryException(ExceptionResources.QueryTableNameIsEmpty);
            }
            if (_terms.Count == 0)
            {
                throw new Exceptions.InvalidQueryException(ExceptionResources.QueryTermsCollectionIsEmpty);
            }
        }

        protected override void AddUpdateTermParameterExpressions(IList<ISqlExpression> parameterList)
        {
            foreach (IUpdateTerm updateTerm in Terms)
            {
                if (updateTerm.IsParameterTerm)
                {
                    parameterList.Add(updateTerm.Value);
                }
            }
        }
    }
}
