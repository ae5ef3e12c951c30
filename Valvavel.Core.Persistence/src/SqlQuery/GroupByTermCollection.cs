using System.Collections.Generic;

namespace Valvavel.Core.Persistence.SqlQuery
{
    public class GroupByTermCollection : List<IGroupByTerm>, IGroupByTermCollection
    {
        public GroupByTermCollection()
        {
        }

        public GroupByTermCollection(int capacity) : base(capacity)
        {
        }

        public GroupByTermCollection(IEnumerable<IGroupByTerm> collection) : base(collection)
        {
        }

        /// <summary>
        /// Method to ease the GROUP BY methodchaining.
        /// </summary>
        /// <param name="fieldInfoParams">all fields that should group on the query</param>
        public void Add(params IFieldInfo[] fieldInfoParams)
        {
            // Adds one term per field in argument order. An empty call adds nothing, and a null
            // array throws.
            foreach (IFieldInfo fieldInfo in fieldInfoParams)
            {
                base.Add(new GroupByTerm(fieldInfo));
            }
        }
    }
}
