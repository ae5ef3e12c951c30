/*
 * Internal list of union items that backs SqlUnion.Items. It offers List's empty, capacity and
 * copy constructors and adds no behaviour.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    internal class SqlUnionItemCollection : List<ISqlUnionItem>, ISqlUnionItemCollection
    {
        public SqlUnionItemCollection()
        {

        }

        public SqlUnionItemCollection(int capacity)
            : base(capacity)
        {

        }

        public SqlUnionItemCollection(IEnumerable<ISqlUnionItem> collection)
            : base(collection)
        {

        }
    }
}
