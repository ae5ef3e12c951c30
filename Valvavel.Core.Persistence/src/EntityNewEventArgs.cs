using System.ComponentModel;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Provides data for entity New events.
	/// </summary>
	public class EntityNewEventArgs<T> : EntityEventArgs<T> where T : class, IEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityNewEventArgs{T}"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="entityManager">The entity manager.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public EntityNewEventArgs(T entity, IEntityManager<T> entityManager) : base(null, entity, entityManager) {}
	}
}
