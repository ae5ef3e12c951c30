/*
 * Pages query entities through a QueryEntityAccessor and passes an optional SQL parameter
 * collection with every count and load. Counting always uses the cloned paging parameters. Loading
 * uses them only when Skip or Take is not -1, and otherwise runs the named select taken from the
 * constructor's parameters.
 */
using System.Collections.Generic;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
    public class QueryEntityPager<T> : BaseEntityPager<T> where T : class, IQueryEntity
    {
        private readonly QueryEntityAccessor<T> _accessor;
        private readonly ISqlParameterCollection _parameterCollection;
        private readonly ISelectInfo _selectInfo;

        public QueryEntityPager(IPagingParameters parameters, int pageSize)
            : this(parameters, null, pageSize, null)
        {
        }

        public QueryEntityPager(IPagingParameters parameters, ISqlParameterCollection parameterCollection, int pageSize)
            : this(parameters, parameterCollection, pageSize, null)
        {
        }

        public QueryEntityPager(IPagingParameters parameters, ISqlParameterCollection parameterCollection, int pageSize, QueryEntityAccessor<T> accessor)
            : base(parameters, pageSize)
        {
            _accessor = accessor ?? new QueryEntityAccessor<T>();
            _parameterCollection = parameterCollection;
            // The parameters must be a SqlQueryEntity, or this cast throws InvalidCastException;
            // its SelectInfo is captured once here.
            _selectInfo = ((SqlQueryEntity)parameters).SelectInfo;
        }

        #region NonPublicMethods

        protected override int InternalCount()
        {
            return _accessor.Count((IQueryEntityPagingParameters)ClonedParameters, _parameterCollection);
        }

        protected override IList<T> InternalLoad()
        {
            // For example, Skip 20 with Take 10 loads one page through the paging overload, while
            // -1 for both runs the captured select.
            if (ClonedParameters.Skip != -1 || ClonedParameters.Take != -1)
            {
                return _accessor.LoadEntities(_parameterCollection, (IQueryEntityPagingParameters)ClonedParameters);
            }

            return _accessor.LoadEntities(_parameterCollection, _selectInfo);
        }

        #endregion
    }
}
