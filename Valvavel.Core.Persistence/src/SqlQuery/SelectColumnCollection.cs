/*
 * A list of select columns whose Add overloads wrap IFieldInfo descriptors in SelectColumn
 * objects. Each descriptor in an array or sequence becomes one column, or a single descriptor can
 * be paired with an aggregation function.
 */
using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class SelectColumnCollection : List<ISelectColumn>, ISelectColumnCollection
    {
        public SelectColumnCollection()
        {
        }

        public SelectColumnCollection(int capacity)
            : base(capacity)
        {

        }

        public SelectColumnCollection(IEnumerable<ISelectColumn> collection)
            : base(collection)
        {

        }

        /// <summary>
        /// With params, callers can pass descriptors one by one, and each is wrapped by the
        /// one-argument SelectColumn constructor.
        /// </summary>
        public void Add(params IFieldInfo[] items)
        {
            foreach (var fieldInfo in items)
            {
                base.Add(new SelectColumn(fieldInfo));
            }
        }

        public void Add(IFieldInfo fieldInfo, SqlAggregationFunction function)
        {
            base.Add(new SelectColumn(fieldInfo, function));
        }

        /// <summary>
        /// Wraps descriptors the same way as the params overload, but takes any enumerable source.
        /// </summary>
        public void Add(IEnumerable<IFieldInfo> collection)
        {
            foreach (var fieldInfo in collection)
            {
                base.Add(new SelectColumn(fieldInfo));
            }
        }
    }
}
