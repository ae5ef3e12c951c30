/*
 * A List of ICaseTerm that also satisfies ICaseTermCollection. Its three constructors forward to
 * the matching List constructors, and CaseClause starts with an empty one.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    /// <summary>
    /// Represents a collection of case query terms.
    /// </summary>
    public class CaseTermCollection : List<ICaseTerm>, ICaseTermCollection
    {
        public CaseTermCollection()
        {
        }

        public CaseTermCollection(int capacity) : base(capacity)
        {
        }

        public CaseTermCollection(IEnumerable<ICaseTerm> collection) : base(collection)
        {
        }
    }
}
