/*
 * Base for database-backed managers. The provider is found through the mapper's context by the
 * mapper's provider name, and transaction calls are passed to that provider. The provider lookup
 * and the transaction methods first check a disposed flag. Static helpers reduce a query result
 * list to one entity, either throwing or using a try-pattern when zero or several entities match.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Persistence.Runtime;

namespace Valvavel.Core.Persistence
{
    public abstract class DatabaseManager<T, TMapper> : ObjectManager<T, TMapper>,
                                                IDatabaseManager
        where T : class
        where TMapper : IMapper
    {
        private bool _disposed;

        protected DatabaseManager(TMapper mapper) : base(mapper)
        {
        }

        #region Properties

        public IDatabaseProvider DatabaseProvider
        {
            get
            {
                CheckIfObjectIsDisposed();
                // Looked up again on every access, so a change to DatabaseProviderName takes
                // effect on the next transaction call.
                return Mapper.Context.GetProviderInstance(DatabaseProviderName);
            }
        }

        public string DatabaseProviderName
        {
            get { return Mapper.DatabaseProviderName; }
            // Writes straight through to the mapper; this manager keeps no copy of the name.
            set
            {
                Mapper.DatabaseProviderName = value;
            }
        }

        #endregion

        #region IDatabaseManager Members

        public void BeginTransaction()
        {
            CheckIfObjectIsDisposed();
            DatabaseProvider.BeginTransaction();
        }

        public void Commit()
        {
            CheckIfObjectIsDisposed();
            DatabaseProvider.Commit();
        }

        public void Rollback()
        {
            CheckIfObjectIsDisposed();
            DatabaseProvider.Rollback();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _disposed = true;
        }

        private void CheckIfObjectIsDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().ToString());
        }

        protected static IList<T> CreateDefaultCollection()
        {
            return new List<T>();
        }

        /// <summary>
        /// Exactly one item is returned; an empty list throws EntityNotFoundException, and two or
        /// more items throw MultipleEntitiesFoundException.
        /// </summary>
        protected static T ReturnOneObject(IList<T> queryResult)
        {
            switch (queryResult.Count)
            {
                case 0:
                    throw new EntityNotFoundException();
                case 1:
                    return queryResult[0];
                default:
                    throw new MultipleEntitiesFoundException();
            }
        }

        /// <summary>
        /// Unlike ReturnOneObject, an empty list is not an error here: it yields false with a null
        /// entity. Two or more matches still throw.
        /// </summary>
        protected static bool TryReturnOneObject(IList<T> queryResult, out T entity)
        {
            switch (queryResult.Count)
            {
                case 0:
                    entity = null;
                    return false;
                case 1:
                    entity = queryResult[0];
                    return true;
                default:
                    throw new MultipleEntitiesFoundException();
            }
        }
    }
}
