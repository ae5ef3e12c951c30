using System.ComponentModel;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Provides data for entity Save events.
	/// </summary>
	public class EntitySaveEventArgs<T> : EntityCancelEventArgs<T> where T : class, IEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySaveEventArgs{T}"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="entityManager">The entity manager.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public EntitySaveEventArgs(T entity, IEntityManager<T> entityManager) : base(null, entity, entityManager) { }
	}
}
