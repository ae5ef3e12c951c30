using System.Collections.Generic;
using Valvavel.Core.Persistence.SqlQuery;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Provides methods to navigate pages of entities.
	/// </summary>
	public class EntityPager<T> : BaseEntityPager<T> where T : class, IEntity 
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityPager{T}"/> class.
		/// </summary>
		/// <param name="parameters">Paging parameters to use when querying the database.</param>
		/// <param name="pageSize">Number of entities per page.</param>
		public EntityPager(IPagingParameters parameters, int pageSize) : this (parameters, pageSize, null) {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityPager{T}"/> class.
		/// </summary>
		/// <param name="parameters">Paging parameters to use when querying the database.</param>
		/// <param name="pageSize">Number of entities per page.</param>
		/// <param name="accessor">Accessor to use when querying the database.</param>
		public EntityPager(IPagingParameters parameters, int pageSize, IEntityAccessor<T> accessor) : base(parameters, pageSize) 
		{
			// With no accessor given, a default one without an explicit context is used.
			_accessor = accessor ?? new EntityAccessor<T>();
		}

		private readonly IEntityAccessor<T> _accessor;
		
		#region overwrites
		/// <summary>
		/// Counts the number of entities according to the query parameters. 
		/// </summary>
		/// <returns>The number of entities found.</returns>
		protected override int InternalCount()
		{
			// The cloned parameters are cast to IEntityQuery; parameters of another kind fail with
			// InvalidCastException.
			return _accessor.Count((IEntityQuery)this.ClonedParameters);
		}

		/// <summary>
		/// Loads entites according to the query parameters. 
		/// </summary>
		/// <returns>A collection of entites that have been loaded.</returns>
		protected override IList<T> InternalLoad() {
			// Loads only the page described by the cloned parameters, so the pager's own parameter
			// object is not changed by the query.
			return _accessor.LoadEntities((IEntityQuery)this.ClonedParameters);
		}
		#endregion overwrites
	}
}
