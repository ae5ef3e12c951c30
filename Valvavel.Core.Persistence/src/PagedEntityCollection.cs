/*
 * Exposes a paged query result as a read-only list by forwarding reads, counts and cache events to
 * an EntityPageCache, which loads pages on demand and keeps them only through weak references.
 * Enumeration goes through PagedEntityEnumerator, which pulls pages from that same cache one after
 * another. Every member that would change the list, and several non-generic IList and ICollection
 * members, throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
    internal class PagedEntityCollection<T> : IPagedEntityCollection<T>, IList<T>, IList
        where T : class, IEntity
    {
        /// <summary>
        /// Created once per collection and shared with every enumerator through the EntityPageCache
        /// property.
        /// </summary>
        private readonly EntityPageCache<T> _entityPageCache;

		public PagedEntityCollection(IEntityQuery entityQuery, int pageSize, IEntityAccessor<T> accessor)
        {
            _entityPageCache = new EntityPageCache<T>(entityQuery, pageSize, accessor);
        }

        #region IList<T> Members

        bool IList.IsFixedSize
        {
            get { throw new NotSupportedException(); }
        }

        bool IList.IsReadOnly
        {
            get { return ((ICollection<T>)this).IsReadOnly; }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            // The cast runs before the typed setter, which always throws NotSupportedException; a
            // value of another type fails first with InvalidCastException.
            set { this[index] = (T) value; }
        }

        int IList.Add(object value)
        {
            ((ICollection<T>)this).Add((T) value);
            // Not reached, since the typed Add throws first.
            return 0;
        }

        void IList.Clear()
        {
            ((ICollection<T>)this).Clear();
        }

        bool IList.Contains(object value)
        {
            return ((ICollection<T>)this).Contains((T) value);
        }

        int IList.IndexOf(object value)
        {
            return ((IList<T>)this).IndexOf((T) value);
        }

        void IList.Insert(int index, object value)
        {
            ((IList<T>)this).Insert(index, (T) value);
        }

        void IList.Remove(object value)
        {
            Remove((T) value);
        }

        void IList.RemoveAt(int index)
        {
            ((IList<T>)this).RemoveAt(index);
        }

        object ICollection.SyncRoot
        {
            get { throw new NotSupportedException(); }
        }

        bool ICollection.IsSynchronized
        {
            get { throw new NotSupportedException(); }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public T this[int index]
        {
            get
            {
                // Out-of-range indexes raise ArgumentException from the cache; with page size 10,
                // index 23 reads page 2, slot 3.
                return _entityPageCache[index];
            }
            set { throw new NotSupportedException(); }
        }

        public int PageCount
        {
            get
            {
                // The page count is fixed when the cache's pager is built, and an enumerator
                // copies it when it is created.
                return _entityPageCache.PageCount;
            }
        }
        #endregion IList<T> Members

        #region IEntityCollection Members

        #region Events

        public event EventHandler<EntityCacheResetEventArgs> ResetEntityCache
        {
            add
            {
                // Handlers are attached to the cache itself, so the sender they receive is the
                // EntityPageCache, not this collection.
                _entityPageCache.ResetEntityCache += value;
            }
            remove
            {
                _entityPageCache.ResetEntityCache -= value;
            }
        }

        public event EventHandler<EntityCacheResetEventArgs> ResettingEntityCache
        {
            add
            {
                // The cache checks Validate on these arguments after the handlers run; if it is
                // false, the pages are kept and ResetEntityCache is not raised.
                _entityPageCache.ResettingEntityCache += value;
            }
            remove
            {
                _entityPageCache.ResettingEntityCache -= value;
            }
        }

        #endregion Events

        #endregion

        int IList<T>.IndexOf(T item)
        {
            throw new NotSupportedException();
        }

        void IList<T>.Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void ResetCache()
        {
            // Raises ResettingEntityCache, then, if allowed, replaces the weak-reference array
            // with an empty one sized from the pager's page count, so every page reloads on its
            // next access.
            _entityPageCache.ResetCache();
        }


        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Each call builds a new enumerator that starts at page 0; pages still held in the
            // cache are reused rather than reloaded.
            return new PagedEntityEnumerator<T>(this);
        }

        #endregion IEnumerable<T> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable Members

        #region ICollection<T> Members

        #region Properties

        /// <summary>
        /// Total number of objects in the collection.
        /// </summary>
        /// <value>Total number of objects in the collection.</value>
        public int Count
        {
            // The total across all pages as reported by the pager, not the number of items loaded
            // so far.
            get { return _entityPageCache.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether this collection is read only.
        /// </summary>
        /// <value>
        /// <c>true</c> if this collection is read only; otherwise, <c>false</c>.
        /// </value>
        bool ICollection<T>.IsReadOnly
        {
            get
            {
                return true;
            }
        }

        #endregion Properties

        #endregion

        public EntityPageCache<T> EntityPageCache
        {
            // Exposed for PagedEntityEnumerator, which calls InternalGetPage directly to walk the
            // pages in order.
            get { return _entityPageCache; }
        }


        void ICollection<T>.Add(T item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T>.Contains(T item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }
    }
}
