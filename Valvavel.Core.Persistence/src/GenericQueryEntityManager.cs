/*
 * Runs select queries for generic query entities of type T by checking arguments and handing them
 * to the mapper given at construction. Single-entity loads fill a fresh collection through
 * LoadEntities and let the base class reduce it to one object. GetEntityReader returns the
 * mapper's reader directly. After disposal, calls that reach LoadEntities or GetEntityReader throw
 * ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
    internal class GenericQueryEntityManager<T> :
        DatabaseManager<T, IGenericQueryEntityMapper<T>>, IGenericQueryEntityManager<T>
        where T : class, IGenericQueryEntity
    {
        /// <summary>
        /// Set only by Dispose and never cleared; read by CheckIfObjectIsDisposed.
        /// </summary>
        private bool _disposed;

        public GenericQueryEntityManager(IGenericQueryEntityMapper<T> mapper)
            : base(mapper)
        {
        }

        /// <summary>
        /// The flag is set after base disposal, so later guarded calls fail with
        /// ObjectDisposedException naming the runtime type.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _disposed = true;
        }

        private void CheckIfObjectIsDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        #region IEnumerableLevelManager Members

        /// <summary>
        /// Has no disposal check of its own: the null check runs first, then LoadEntities checks
        /// disposal before the mapper fills the list.
        /// </summary>
        public bool TryLoadEntity(ISelectQuery query, out T entity)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            IList<T> coll = CreateDefaultCollection();
            LoadEntities(coll, query);
            return TryReturnOneObject(coll, out entity);
        }

        public T LoadEntity(ISelectQuery query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            IList<T> coll = CreateDefaultCollection();
            LoadEntities(coll, query);
            return ReturnOneObject(coll);
        }

        public IQueryEntityCollection<T> GetEntityReader(ISelectQuery query)
        {
            CheckIfObjectIsDisposed();
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            return Mapper.GetEntityReader(query);
        }

        public void LoadEntities(ICollection<T> entityCollection, ISelectQuery query)
        {
            CheckIfObjectIsDisposed();
            if (entityCollection == null)
            {
                throw new ArgumentNullException("entityCollection");
            }
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            Mapper.LoadEntities(entityCollection, query);
        }

        public int Count(ISelectQuery query)
        {
            return Mapper.Count(query);
        }

        #endregion

    }
}
