/*
 * A List of ISqlConstant values with the usual empty, capacity and copy constructors and no
 * behaviour of its own.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class SqlConstantCollection : List<ISqlConstant>, ISqlConstantCollection
    {
        public SqlConstantCollection()
        {

        }

        public SqlConstantCollection(int capacity)
            : base(capacity)
        {

        }

        public SqlConstantCollection(IEnumerable<ISqlConstant> collection)
            : base(collection)
        {

        }
    }
}
