/*
 * Pages generic query entities by passing the base pager's cloned parameters, cast to
 * ISelectQuery, to an accessor for both the total count and each page's rows.
 */
using System.Collections.Generic;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
    public class GenericQueryEntityPager<T> : BaseEntityPager<T>
         where T : class, IGenericQueryEntity
    {
        private readonly GenericQueryEntityAccessor<T> _accessor;

        public GenericQueryEntityPager(IPagingParameters parameters, int pageSize, GenericQueryEntityAccessor<T> accessor)
            : base(parameters, pageSize)
        {
            // A null accessor is replaced with a default GenericQueryEntityAccessor.
            _accessor = accessor ?? new GenericQueryEntityAccessor<T>();
        }

        #region NonPublicMethods

        protected override int InternalCount()
        {
            return _accessor.Count((ISelectQuery)ClonedParameters);
        }

        protected override IList<T> InternalLoad()
        {
            return _accessor.LoadEntities((ISelectQuery)ClonedParameters);
        }

        #endregion
    }
}
