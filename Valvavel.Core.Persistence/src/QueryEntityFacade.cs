using System;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Provides access methods for querying IQueryEntity objects.
    /// </summary>
    /// <typeparam name="T">Object to query.</typeparam>
    [Obsolete("Use QueryEntityAccessor<T> instead.")]
    public class QueryEntityFacade<T> : QueryEntityAccessor<T> where T : class, IQueryEntity
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public QueryEntityFacade() : base()
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public QueryEntityFacade(IEntityContext context) : base(context)
        {
        }
    }
}
