using System;
using System.Collections.Generic;
using System.Globalization;

using Valvavel.Core.Persistence.SqlQuery;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Read-only view over a paged query result: each page is loaded once through the pager and
    /// held only by a weak reference, so a garbage collection can drop it and the next access
    /// reloads it.
    /// </summary>
    internal class EntityPageCache<T> 
        where T : class, IEntity
    {
        private readonly EntityPager<T> _entityPager;
        private EventHandler<EntityCacheResetEventArgs> _resetEntityCacheEventHandler;
        private EventHandler<EntityCacheResetEventArgs> _resettingEntityCacheEventHandler;
        /// <summary>
        /// One slot per page, sized from the pager's page count when the cache is (re)created; a
        /// null slot means the page was never loaded.
        /// </summary>
        private WeakReference[] _cache;

        #region Construction

        public EntityPageCache(IEntityQuery entityQuery, int pageSize, IEntityAccessor<T> accessor)
        {
            _entityPager = new EntityPager<T>(entityQuery, pageSize, accessor);

            CreateCache();
        }

        #endregion Construction

        public T this[int index]
        {
            get
            {
                if (index < 0)
                {
                    throw new ArgumentException(ExceptionResources.EntityPagerWrongMinIndex);
                }

                // Valid indexes run from 0 to Count - 1; with Count 0 every index is rejected.
                if (index > _entityPager.Count - 1)
                {
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,
                                                              ExceptionResources.EntityPagerWrongMaxIndex, _entityPager.Count - 1));
                }
                int pageIndex = GetPageIndex(index);


                IList<T> entityListCurrent = InternalGetPage(pageIndex);

                //
                //	Position of the element within its page
                //
                int currentIndex = index % _entityPager.PageSize;

                return entityListCurrent[currentIndex];
            }

        }

        public int PageCount
        {
            get
            {
                return _entityPager.PageCount;
            }
        }

        public event EventHandler<EntityCacheResetEventArgs> ResetEntityCache
        {
            add
            {
                _resetEntityCacheEventHandler = (EventHandler<EntityCacheResetEventArgs>)System.Delegate.Combine(_resetEntityCacheEventHandler, value);
            }
            remove
            {
                _resetEntityCacheEventHandler = (EventHandler<EntityCacheResetEventArgs>)System.Delegate.Remove(_resetEntityCacheEventHandler, value);
            }
        }
        public event EventHandler<EntityCacheResetEventArgs> ResettingEntityCache
        {
            add
            {
                _resettingEntityCacheEventHandler = (EventHandler<EntityCacheResetEventArgs>)System.Delegate.Combine(_resettingEntityCacheEventHandler, value);
            }
            remove
            {
                _resettingEntityCacheEventHandler = (EventHandler<EntityCacheResetEventArgs>)System.Delegate.Remove(_resettingEntityCacheEventHandler, value);
            }
        }
        public void ResetCache()
        {
            InternalResetCache();
        }

        #region Properties

        /// <summary>
        /// Total number of objects in the collection.
        /// </summary>
        /// <value>Total number of objects in the collection.</value>
        public int Count
        {
            get { return _entityPager.Count; }
        }

        #endregion Properties


        /// <summary>
        /// Reads Target once and reloads the page when it is null, so a collection cannot
        /// yield a null page; the enumerator checks for null before using a page.
        /// </summary>
        public IList<T> InternalGetPage(int index)
        {
            IList<T> resultList = null;
            WeakReference referenceCurrent = _cache[index];
            if (referenceCurrent != null)
            {
                resultList = (IList<T>)referenceCurrent.Target;
            }

            if (resultList == null)
            {
                // A reload runs the query page again, so a page dropped by the collector may come
                // back with different rows if the data changed.
                resultList = _entityPager.LoadPage(index);
                _cache[index] = new WeakReference(resultList);
                return resultList;
            }
            return resultList;
        }


        private void CreateCache()
        {
            _cache = new WeakReference[_entityPager.PageCount];
        }



        /// <summary>
        /// Calculate the page index based on the element index depending on the <b>original</b> page size
        /// Idea: If the first page holds 10 elements (page size = 10) and we want to select single element #20,
        /// we need to take the <b>second</b> page since index starts with 0
        /// </summary>
        /// <param name="elementIndex">Element index.</param>
        /// <returns></returns>
        private int GetPageIndex(int elementIndex)
        {
            // For non-negative indexes this is plain integer division: element 20 with page size
            // 10 gives page 2, the third page.
            return Convert.ToInt32(Math.Floor(Convert.ToDouble(elementIndex) / Convert.ToDouble(_entityPager.PageSize)));
        }

        /// <summary>
        /// Resetting handlers may veto by clearing Validate; the cache is rebuilt and Reset raised
        /// only when it stays true.
        /// </summary>
        private void InternalResetCache()
        {
            EntityCacheResetEventArgs args = new EntityCacheResetEventArgs(true);
            var resettingEntityCache = _resettingEntityCacheEventHandler;
            
            if (resettingEntityCache != null)
            {
                resettingEntityCache(this, args);
            }
            
            if (args.Validate)
            {
                // The new slot array takes the pager's current page count and drops every cached
                // page, so all pages reload on next access.
                CreateCache();

                var resetEntityCache = _resetEntityCacheEventHandler;
                if (resetEntityCache != null)
                {
                    resetEntityCache(this, args);
                }
            }
        }
    }
}
