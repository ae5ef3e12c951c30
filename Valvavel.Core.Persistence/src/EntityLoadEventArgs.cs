using System.ComponentModel;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Provides data for entity Load events.
	/// </summary>
	public class EntityLoadEventArgs<T> : EntityEventArgs<T> where T : class, IEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityLoadEventArgs{T}"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="entityManager">The entity manager.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public EntityLoadEventArgs(T entity, IEntityManager<T> entityManager) : base(null,entity, entityManager) {}
	}
}
