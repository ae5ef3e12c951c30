using System;
using System.Collections.Generic;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Defines QueryEntity management methods.
    /// </summary>
    internal class QueryEntityManager<T> :
        DatabaseManager<T, IQueryEntityMapper<T>>, IQueryEntityManager<T>
        where T : class, IQueryEntity
    {
        /// <summary>
        /// Manager for entities loaded through a named select or paging parameters plus SQL
        /// parameters. Overloads without a select forward with a null ISelectInfo, meaning the
        /// mapper's default.
        /// </summary>
        private bool _disposed;

        public QueryEntityManager(IQueryEntityMapper<T> mapper)
            : base(mapper)
        {
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or
        /// resetting unmanaged resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Base cleanup runs before the flag is set, so the manager counts as disposed even if
            // base.Dispose had partly run.
            base.Dispose(disposing);

            _disposed = true;
        }

        /// <summary>
        /// Called at the start of every public member, including ones that forward to another
        /// overload. The repeated check is harmless and keeps each entry point guarded on its own.
        /// </summary>
        private void CheckIfObjectIsDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        #region IEnumerableLevelManager Members

        /// <summary>
        /// Tries to create an instance of the specified type.
        /// </summary>
        /// <param name="queryParameters"></param>
        /// <param name="entity">The object created.</param>
        /// <returns>True if the object was created.</returns>
        /// <exception cref="ArgumentNullException">queryParameters is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">If this object has been disposed.</exception>        
        public bool TryLoadEntity(ISqlParameterCollection queryParameters, out T entity)
        {
            // The cast is needed because a bare null would match both the ISelectInfo and the
            // paging overload.
            CheckIfObjectIsDisposed();

            return TryLoadEntity(queryParameters, (ISelectInfo)null, out entity);
        }

        /// <summary>
        /// Tries to create an instance of the specified type.
        /// </summary>
        /// <param name="queryParameters"></param>
        /// <param name="namedSelect"></param>
        /// <param name="entity">The object created.</param>
        /// <returns>True if the object was created.</returns>
        /// <exception cref="ArgumentNullException">queryParameters is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">If this object has been disposed.</exception>        
        public bool TryLoadEntity(ISqlParameterCollection queryParameters, ISelectInfo namedSelect, out T entity)
        {
            CheckIfObjectIsDisposed();
            // Loads all matching rows. TryReturnOneObject then decides success, so a query with
            // several matches still reads every row.
            IList<T> coll = CreateDefaultCollection();
            LoadEntities(coll, queryParameters, namedSelect);
            return TryReturnOneObject(coll, out entity);
        }

        /// <summary>
        /// Load entity utilizing the specified query parameters.
        /// </summary>
        /// <returns>The loaded object, or null if nothing was loaded.</returns>
        public T LoadEntity(ISqlParameterCollection queryParameters)
        {
            CheckIfObjectIsDisposed();

            // Same forwarding pattern as TryLoadEntity. The result depends on ReturnOneObject for
            // zero or several rows.
            return LoadEntity(queryParameters, (ISelectInfo)null);
        }

        /// <summary>
        /// Load entity utilizing the specified SelectInfo and query parameters.
        /// </summary>
        /// <returns>The loaded object, or null if nothing was loaded.</returns>
        public T LoadEntity(ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
        {
            CheckIfObjectIsDisposed();

            IList<T> coll = CreateDefaultCollection();
            LoadEntities(coll, queryParameters, namedSelect);
            // Null when nothing was loaded, as the summary states.
            return ReturnOneObject(coll);
        }

        /// <summary>
        /// Get a read-only, forward-only cursor utilizing the specified query parameters.
        /// </summary>
        /// <returns>Collection of objects.</returns>
        public IQueryEntityCollection<T> GetEntityReader(ISqlParameterCollection queryParameters)
        {
            CheckIfObjectIsDisposed();

            // A null select makes the mapper use its default select.
            return GetEntityReader(queryParameters, (ISelectInfo)null);
        }

        /// <summary>
        /// Get a read-only, forward-only cursor utilizing the specified query parameters.
        /// </summary>
        /// <returns>Collection of objects.</returns>
        public IQueryEntityCollection<T> GetEntityReader(ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
        {
            CheckIfObjectIsDisposed();

            // Ownership of the open reader passes to the caller.
            return Mapper.GetEntityReader(queryParameters, namedSelect);
        }

        /// <summary>
        /// Load entities into the specified collection utilizing the specified query parameters.
        /// </summary>
        public void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters)
        {
            CheckIfObjectIsDisposed();

            // The collection is filled in place and existing items stay.
            LoadEntities(entityCollection, queryParameters, (ISelectInfo)null);
        }

        /// <summary>
        /// Load entities into the specified collection utilizing the specified SelectInfo and query parameters.
        /// </summary>
        public void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
        {
            CheckIfObjectIsDisposed();

            // Null checks on the arguments are left to the mapper.
            Mapper.LoadEntities(entityCollection, queryParameters, namedSelect);
        }

        /// <summary>
        /// Load entities into the specified collection utilizing the specified IQueryEntityPagingParameters and query parameters.
        /// </summary>
        public void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, IQueryEntityPagingParameters query)
        {
            CheckIfObjectIsDisposed();

            // Paging form: the mapper applies the Skip/Take held in the query.
            Mapper.LoadEntities(entityCollection, queryParameters, query);
        }

        /// <summary>
        /// Counts the number of records returned from the specified SelectInfo.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">namedSelect is a null reference.</exception>
        /// <exception cref="ObjectDisposedException">If this object has been disposed.</exception>
        public int Count(ISelectInfo namedSelect, ISqlParameterCollection queryParameters)
        {
            CheckIfObjectIsDisposed();

            // Any ArgumentNullException for namedSelect comes from the mapper.
            return Mapper.Count(namedSelect, queryParameters);
        }

        /// <summary>
        /// Counts the number of records returned from the specified IQueryEntityPagingParameters.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="ObjectDisposedException">If this object has been disposed.</exception>
        public int Count(IQueryEntityPagingParameters query, ISqlParameterCollection queryParameters)
        {
            CheckIfObjectIsDisposed();

            // Counts without applying paging limits, as a pager needs for its total.
            return Mapper.Count(query, queryParameters);
        }

        #endregion
    }
}
