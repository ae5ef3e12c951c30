/*
 * Ties entity loading and saving to a locking transaction scope. Single loaded entities go through
 * the scope's TryLock, while loaded collections and entities about to be saved go through its
 * Lock.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Persistence
{
    public class LockingEntityAccessor<T> : EntityAccessor<T> where T : class, IEntity
    {
        readonly LockingEntityTransactionScope _lockingScope;

        /// <summary>
        /// A null context is passed to the base class.
        /// </summary>
        public LockingEntityAccessor(LockingEntityTransactionScope lockingScope)
            : base(null)
        {
            _lockingScope = lockingScope;
        }

        protected override bool OnTryLoaded(T entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            // EntityAccessor returns this result from TryLoad and TryLoadEntity, so a failed lock
            // makes them report false.
            return _lockingScope.TryLock(entity);
        }

        protected override bool OnLoaded(T entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            // Load, LoadById and LoadEntities with handles ignore this return value, so a failed
            // lock does not stop the entity from being returned.
            return _lockingScope.TryLock(entity);
        }

        protected override void OnLoaded(ICollection<T> entityList)
        {
            if (entityList == null) throw new ArgumentNullException("entityList");

            _lockingScope.Lock(entityList);
        }

        protected override void OnSaving(T entity)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            _lockingScope.Lock(entity);
        }
    }
}
