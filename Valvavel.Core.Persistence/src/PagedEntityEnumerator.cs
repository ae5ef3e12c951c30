using System;
using System.Collections;
using System.Collections.Generic;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Walks the collection page by page, moving to the next page's enumerator when the current one
    /// is exhausted.
    /// </summary>
    internal class PagedEntityEnumerator<T> : IEnumerator<T> 
        where T : class, IEntity
    {
        #region Declarations

        private bool _disposed;
        private readonly int _pageCount;
        private int _currentPage;
        private IEnumerator<T> _enumeratorFromCurrentList;
        private readonly PagedEntityCollection<T> _pagedEntityCollection;

        #endregion Declarations

        #region Construction

        public PagedEntityEnumerator(PagedEntityCollection<T> pagedEntityCollection)
        {
            _pagedEntityCollection = pagedEntityCollection;
            // Page count is taken once, so a later cache reset that changes the count is not seen
            // by this enumerator.
            _pageCount = _pagedEntityCollection.PageCount;

            // Reset positions on page 0 at once, so the first page loads as soon as the enumerator
            // is created.
            Reset();
        }
        #endregion Construction

        #region IDisposable

        /// <summary>
        /// Releases the resources used by the <see cref="PagedEntityEnumerator{T}"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources used by the <see cref="PagedEntityEnumerator{T}"/>
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_enumeratorFromCurrentList != null)
                {
                    _enumeratorFromCurrentList.Dispose();
                }
                _enumeratorFromCurrentList = null;
            }
            // Set on both paths, so after the finalizer or Dispose every member throws
            // ObjectDisposedException.
            _disposed = true;
        }

        private void CheckIfObjectIsDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }
        #endregion IDisposable



        /// <summary>
        /// Wird in der <see cref="T:System.Object"/> verwendet.
        /// </summary>
        ~PagedEntityEnumerator()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        #region IEnumerator<T> Members

        /// <summary>
        /// Gets the current element in the collection.
        /// </summary>
        /// <value></value>
        /// <returns>The current element in the collection.</returns>
        public T Current
        {
            get
            {
                this.CheckIfObjectIsDisposed();

                if (_enumeratorFromCurrentList == null)
                {
                    // Null when there are no pages or the first page could not be fetched.
                    return null;
                }

                return _enumeratorFromCurrentList.Current;
            }
        }

        #endregion IEnumerator<T> Members

        #region IEnumerator Members

        /// <summary>
        /// Gets the current element in the collection.
        /// </summary>
        /// <value></value>
        /// <returns>The current element in the collection.</returns>
        object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>
        /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
        /// </returns>
        /// <exception cref="T:System.InvalidOperationException">The collection was modified after the enumerator was created. </exception>
        public bool MoveNext()
        {
            CheckIfObjectIsDisposed();

            if (_enumeratorFromCurrentList == null)
            {
                // No page enumerator means nothing to enumerate, e.g. an empty result with zero
                // pages.
                return false;
            }

            if (_enumeratorFromCurrentList.MoveNext())
            {
                return true;
            }
            // While further pages exist, fetch them in turn, so an empty page does not end the
            // enumeration.
            while (_currentPage < _pageCount)
            {
                GetNextEnumeratorFromList();
                if (_enumeratorFromCurrentList.MoveNext())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">The collection was modified after the enumerator was created. </exception>
        public void Reset()
        {
            CheckIfObjectIsDisposed();
            // Reset keeps the previous page enumerator until the new page is fetched; it disposes
            // it then.
            _currentPage = 0;
            GetNextEnumeratorFromList();
        }
        #endregion IEnumerator Members

        #region Methods

        /// <summary>
        /// Gets the next enumerator from list.
        /// </summary>
        /// <returns></returns>
        private void GetNextEnumeratorFromList()
        {
            if (_currentPage < _pageCount)
            {
                IList<T> currentList = _pagedEntityCollection.EntityPageCache.InternalGetPage(_currentPage);

                // The cache reloads a collected page; a null page leaves the page counter
                // unchanged.
                if (currentList != null)
                {
                    if (_enumeratorFromCurrentList != null)
                    {
                        _enumeratorFromCurrentList.Dispose();
                    }
                    _enumeratorFromCurrentList = currentList.GetEnumerator();
                    // The counter always points at the next page to fetch, not the page being
                    // enumerated.
                    _currentPage++;
                }
            }
        }
        #endregion Methods
    }
}
