using System.Collections.Generic;
using Valvavel.Core.Persistence.Runtime;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
    /// <summary>
    /// Provides access methods for querying IQueryEntity objects.
    /// </summary>
    /// <typeparam name="T">Object to query.</typeparam>
    public class QueryEntityAccessor<T> : ObjectAccessor<T> where T : class, IQueryEntity
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public QueryEntityAccessor()
            : base(null)
        {
        }

        /// <summary>
        /// Internal, so outside callers either use the ambient scope or the obsolete facade's
        /// public overload.
        /// </summary>
        internal QueryEntityAccessor(IEntityContext context)
            : base(context)
        {
        }

        #region SelectInfo Methods

        /// <summary>
        /// Get the manager corresponding to the IEntityContext and type param.
        /// </summary>
        public IQueryEntityManager<T> Manager
        {
            // Resolved again on every access, never cached. Each call picks up the current Context
            // and kernel registration, and when Context is null the manager for the ambient scope
            // is used.
            get { return PersistenceKernel.Instance.GetService<IQueryEntityManagerFactory>().GetManager<T>(Context); }
        }

        /// <summary>
        /// Counts the number of objects returned from the specified SelectInfo.
        /// </summary>
        /// <returns>The count.</returns>
        public int Count(ISelectInfo namedSelect, ISqlParameterCollection queryParameters)
        {
            // Each public method here re-resolves Manager. Two calls in a row may therefore reach
            // different manager instances.
            return Manager.Count(namedSelect, queryParameters);
        }

        /// <summary>
        /// Counts the number of objects returned from the specified IQueryEntityPagingParameters.
        /// </summary>
        /// <returns>The count.</returns>
        public int Count(IQueryEntityPagingParameters query, ISqlParameterCollection queryParameters)
        {
            // Unlike the overload above, the paging parameters decide what is selected.
            return Manager.Count(query, queryParameters);
        }

        /// <summary>
        /// Get a read-only, forward-only cursor utilizing the specified query parameters.
        /// </summary>
        /// <returns>Collection of objects.</returns>
        public IQueryEntityCollection<T> GetEntityReader(ISqlParameterCollection queryParameters)
        {
            // The returned cursor is forward-only and the caller must dispose it. The manager that
            // produced it is not kept here.
            return Manager.GetEntityReader(queryParameters);
        }

        /// <summary>
        /// Get a read-only, forward-only cursor utilizing the specified query parameters.
        /// </summary>
        /// <returns>Collection of objects.</returns>
        public IQueryEntityCollection<T> GetEntityReader(ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
        {
            return Manager.GetEntityReader(queryParameters, namedSelect);
        }

        /// <summary>
        /// Load entities utilizing the specified query parameters.
        /// </summary>
        /// <returns>Collection of objects.</returns>
        public IList<T> LoadEntities(ISqlParameterCollection queryParameters)
        {
            // Returns the filled list. With no matches, it is empty rather than null.
            IList<T> entityCollection = CreateDefaultCollection();
            LoadEntities(entityCollection, queryParameters);
            return entityCollection;
        }

        /// <summary>
        /// Load entities into the specified collection utilizing the specified query parameters.
        /// </summary>
        public void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters)
        {
            // Appends to the caller's collection and does not clear it first.
            Manager.LoadEntities(entityCollection, queryParameters);
        }

        /// <summary>
        /// Load entities utilizing the specified SelectInfo and query parameters.
        /// </summary>
        /// <returns>Collection of objects.</returns>
        public IList<T> LoadEntities(ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
        {
            // A null namedSelect falls back to the manager's default select.
            IList<T> entityCollection = CreateDefaultCollection();
            LoadEntities(entityCollection, queryParameters, namedSelect);
            return entityCollection;
        }

        /// <summary>
        /// Load entities utilizing the specified IQueryEntityPagingParameters and query parameters.
        /// </summary>
        /// <returns>Collection of objects.</returns>
        public IList<T> LoadEntities(ISqlParameterCollection queryParameters, IQueryEntityPagingParameters query)
        {
            // Used by QueryEntityPager when Skip or Take is set.
            IList<T> entityCollection = CreateDefaultCollection();
            LoadEntities(entityCollection, queryParameters, query);
            return entityCollection;
        }

        /// <summary>
        /// Load entities into the specified collection utilizing the specified SelectInfo and query parameters.
        /// </summary>
        public void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
        {
            Manager.LoadEntities(entityCollection, queryParameters, namedSelect);
        }

        /// <summary>
        /// Load entities into the specified collection utilizing the specified IQueryEntityPagingParameters and query parameters.
        /// </summary>
        public void LoadEntities(ICollection<T> entityCollection, ISqlParameterCollection queryParameters, IQueryEntityPagingParameters query)
        {
            Manager.LoadEntities(entityCollection, queryParameters, query);
        }

        /// <summary>
        /// Load entity utilizing the specified query parameters.
        /// </summary>
        /// <returns>The loaded object, or null if nothing was loaded.</returns>
        public T LoadEntity(ISqlParameterCollection queryParameters)
        {
            // The cast selects the ISelectInfo overload. Without it, a null argument would be
            // ambiguous with the paging overload.
            return Manager.LoadEntity(queryParameters, (ISelectInfo)null);
        }

        /// <summary>
        /// Load entity utilizing the specified SelectInfo and query parameters.
        /// </summary>
        /// <returns>The loaded object, or null if nothing was loaded.</returns>
        public T LoadEntity(ISqlParameterCollection queryParameters, ISelectInfo namedSelect)
        {
            return Manager.LoadEntity(queryParameters, namedSelect);
        }

        /// <summary>
        /// Tries to load an object utilizing the specified query parameters.
        /// </summary>
        /// <param name="queryParameters"></param>
        /// <param name="entity">The object created.</param>
        /// <returns>True if the object was created.</returns>
        public bool TryLoadEntity(ISqlParameterCollection queryParameters, out T entity)
        {
            // Returns false instead of throwing when the manager finds no single match.
            return Manager.TryLoadEntity(queryParameters, out entity);
        }

        /// <summary>
        /// Tries to load an object utilizing the specified SelectInfo and query parameters.
        /// </summary>
        /// <param name="queryParameters"></param>
        /// <param name="namedSelect"></param>
        /// <param name="entity">The object created.</param>
        /// <returns>True if the object was created.</returns>
        public bool TryLoadEntity(ISqlParameterCollection queryParameters, ISelectInfo namedSelect, out T entity)
        {
            return Manager.TryLoadEntity(queryParameters, namedSelect, out entity);
        }

        #endregion
    }
}
