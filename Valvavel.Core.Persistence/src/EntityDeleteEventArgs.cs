using System.ComponentModel;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Provides data for entity Delete events.
	/// </summary>
	public class EntityDeleteEventArgs<T> : EntityCancelEventArgs<T> where T : class, IEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityDeleteEventArgs{T}"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="entityManager">The entity manager.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public EntityDeleteEventArgs(IEntityHandle<T> entityHandle, T entity, IEntityManager<T> entityManager) : base(entityHandle, entity, entityManager) {}
	}
}
