/*
 * A list of ORDER BY terms with a shortcut that wraps several IFieldInfo descriptors in
 * OrderByTerm objects that share one direction. They are appended in argument order.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public sealed class OrderByTermCollection : List<IOrderByTerm>, IOrderByTermCollection
    {
        public OrderByTermCollection()
        {

        }

        public OrderByTermCollection(int capacity)
            : base(capacity)
        {

        }

        public OrderByTermCollection(IEnumerable<IOrderByTerm> collection)
            : base(collection)
        {

        }

        public void Add(OrderByDirection orderDirection, params IFieldInfo[] fieldInfoParams)
        {
            foreach (var fieldInfo in fieldInfoParams)
            {
                // A null descriptor makes OrderByTerm throw ArgumentNullException, and terms added
                // before it stay in the list.
                Add(new OrderByTerm(fieldInfo, orderDirection));
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to List.AddRange.
        /// </summary>
        void IOrderByTermCollection.AddRange(IEnumerable<IOrderByTerm> collection)
        {
            this.AddRange(collection);
        }
    }
}
