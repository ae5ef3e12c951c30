using System;
using System.ComponentModel;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Provides data for entity events.
	/// </summary>
	public abstract class EntityEventArgs<T> : EventArgs where T : class, IEntity
	{
		private readonly IEntityManager<T> _entityManager;
		private readonly IEntityHandle<T> _entityHandle;
		private readonly T _entity;

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityEventArgs{T}"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="entityManager">The entity manager.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected EntityEventArgs(IEntityHandle<T> entityHandle, T entity, IEntityManager<T> entityManager)
		{
			_entityManager = entityManager;
			_entity = entity;

			// An explicit handle wins; otherwise the handle is read from the entity, so
			// delete-by-handle callers can pass a null entity as long as they supply the handle.
			if (entityHandle != null)
			{
				_entityHandle = entityHandle;
			}
			else
			{
				if (entity == null)
				{
					throw new ArgumentNullException("entity");
				}
				// The cast throws InvalidCastException if the entity's handle is not an
				// IEntityHandle of the same T.
				_entityHandle = (IEntityHandle<T>) entity.Handle;
			}
		}

		/// <summary>
		/// Gets the entity.
		/// </summary>
		/// <value>The entity.</value>
		public T Entity
		{
			get {return _entity;}
		}

		/// <summary>
		/// Gets the manager.
		/// </summary>
		/// <value>The manager.</value>
		public IEntityManager<T> Manager
		{
			get {return _entityManager;}
		}

		public IEntityHandle<T> EntityHandle
		{
			get { return _entityHandle; }
		}
	}
}
