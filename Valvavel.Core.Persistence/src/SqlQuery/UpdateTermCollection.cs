/*
 * List of update terms used as UpdateQuery.Terms. It adds only the three standard List
 * constructors and no behaviour.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class UpdateTermCollection : List<IUpdateTerm>, IUpdateTermCollection
    {
        public UpdateTermCollection()
        {

        }

        public UpdateTermCollection(int capacity)
            : base(capacity)
        {

        }

        public UpdateTermCollection(IEnumerable<IUpdateTerm> collection)
            : base(collection)
        {

        }

    }
}
