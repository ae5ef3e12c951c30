/*
 * Splits query results into pages of a set size. Subclasses supply the total count and the loading
 * of one page. This class tracks the current page and writes Skip and Take into a cloned copy of
 * the paging parameters before each load. The count is fetched once and cached, and PageCount,
 * HasMorePages and every range check go through it. Navigation methods set the current page, check
 * it against PageCount and then call LoadPage.
 */
using System.Collections.Generic;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
    public abstract class BaseEntityPager<T> : IEntityPager<T> where T : class
    {
        readonly IPagingParameters _clonedParameters;
        readonly int _offset;
        int? _count;
        int _currentPage;
        int _pageSize;

        #region Constructors

        protected BaseEntityPager(IPagingParameters parameters, int pageSize)
        {
            // Cloned so paging never changes the caller's parameters; the caller's original Skip
            // is kept as the base offset (an unset Skip of -1 counts as 0).
            _clonedParameters = (IPagingParameters) parameters.Clone();
            _offset = parameters.Skip < 0 ? 0 : parameters.Skip;
            _pageSize = pageSize;
        }

        #endregion

        #region Properties

        protected IPagingParameters ClonedParameters
        {
            get { return _clonedParameters; }
        }

        protected int Offset
        {
            get { return _offset; }
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Called on the first read of Count; after that the cached value is used.
        /// </summary>
        protected abstract int InternalCount();

        /// <summary>
        /// Expected to read ClonedParameters, whose Skip and Take LoadPage has just set for the
        /// requested page.
        /// </summary>
        protected abstract IList<T> InternalLoad();

        #endregion

        #region IEntityPager<T> Members

        public int Count
        {
            get
            {
                if (!_count.HasValue)
                {
                    _count = InternalCount();
                }

                return _count.Value;
            }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
        }

        public bool HasMorePages
        {
            // True while a page after the current one exists; e.g. Count 25 and page size 10 give
            // 3 pages, so from page 1 this is 3 - 2 = 1 > 0.
            get { return PageCount - (_currentPage + 1) > 0; }
        }

        public int PageCount
        {
            // Rounds up so a partial last page counts: 25 / 10 = 2.5 becomes 3. A Count of 0 gives
            // 0 pages, so even page 0 fails the range check in MoveTo and LoadPage.
            get { return System.Convert.ToInt32(System.Math.Ceiling(System.Convert.ToDouble(Count)/System.Convert.ToDouble(_pageSize))); }
        }

        public int PageSize
        {
            get { return _pageSize; }
            // Changing the size does not reset the current page, so later loads combine the new
            // size with the old page number.
            set { _pageSize = value; }
        }

        /// <summary>
        /// Yields the first page, then one more page through NextPage for as long as HasMorePages
        /// holds.
        /// </summary>
        public IEnumerator<IList<T>> GetEnumerator()
        {
            yield return FirstPage();

            while (HasMorePages)
            {
                yield return NextPage();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IList<T> FirstPage()
        {
            return MoveTo(0);
        }

        public IList<T> LastPage()
        {
            return MoveTo(PageCount - 1);
        }

        public IList<T> LoadPage(int pageNumber)
        {
            if (pageNumber < 0)
                throw new System.ArgumentException("The min value for pageNumber is 0.");

            if (PageCount <= pageNumber)
                throw
                    new System.ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "The max value for pageNumber is {0}.", (PageCount - 1)));

            //Load the count if it has not been loaded yet.
            if (!_count.HasValue)
                _count = PageCount;

            // Pages are counted from the caller's original Skip: offset 5, page 2 and size 10 give
            // Skip 25 and Take 10.
            _clonedParameters.Skip = _offset + (pageNumber*_pageSize);
            _clonedParameters.Take = PageSize;

            return InternalLoad();
        }

        public IList<T> MoveTo(int pageNumber)
        {
            if (pageNumber < 0)
                throw new System.ArgumentException("The min value for pageNumber is 0.");

            if (PageCount <= pageNumber)
                throw
                    new System.ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "The max value for pageNumber is {0}.", (PageCount - 1)));

            // Recorded before the page is loaded through LoadPage, which repeats the range checks.
            _currentPage = pageNumber;

            return LoadPage(pageNumber);
        }

        public IList<T> NextPage()
        {
            // The new value is checked against PageCount by MoveTo, which throws past the last
            // page.
            _currentPage++;

            return MoveTo(_currentPage);
        }

        public IList<T> PreviousPage()
        {
            // Below page 0 the new value makes MoveTo throw an ArgumentException.
            _currentPage--;

            return MoveTo(_currentPage);
        }

        #endregion
    }
}
