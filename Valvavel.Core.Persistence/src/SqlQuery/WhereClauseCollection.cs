/*
 * Serializable list of where clauses, used for WhereClause.SubClauses, with List's standard
 * constructors. The explicit AddRange exposes List.AddRange through IWhereClauseCollection, so
 * callers holding only the interface can append several clauses.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    [Serializable]
    public sealed class WhereClauseCollection : List<IWhereClause>, IWhereClauseCollection
    {
        public WhereClauseCollection()
        {

        }

        public WhereClauseCollection(int capacity)
            : base(capacity)
        {

        }

        public WhereClauseCollection(IEnumerable<IWhereClause> collection)
            : base(collection)
        {

        }

        void IWhereClauseCollection.AddRange(IEnumerable<IWhereClause> collection)
        {
            AddRange(collection);
        }
    }
}
