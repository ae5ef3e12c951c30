using System;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Facade for the <see cref="EntityAccessor{T}"/> class.
	/// </summary>
	[Obsolete("Use EntityAccessor<T> instead.")]
	public class EntityFacade<T> : EntityAccessor<T> where T : class, IEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityFacade{T}"/> class.
		/// </summary>
		public EntityFacade() : base(null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityFacade{T}"/> class.
		/// </summary>
		/// <param name="context">Context of the entity facade.</param>
		public EntityFacade(IEntityContext context) : base(context) {}

		/// <summary>
		/// Starts a database transaction according to the current transaction snapshot isolation level.
		/// </summary>
		/// <remarks>
		/// You must invoke the <see cref="Commit"/> method once you have finished using the transaction.
		/// An exception is thrown if you attempt to call <see cref="BeginTransaction"/> twice on the same 
		/// <see cref="EntityFacade{T}"/> instance without committing your transaction.
		/// </remarks>
		public void BeginTransaction()
		{
			// Delegates to the manager, so the single-open-transaction rule described above is
			// enforced there, not in this class.
			this.Manager.BeginTransaction();
		}


		/// <summary>
		/// Commits all changes made since the last call to <see cref="BeginTransaction"/>
		/// </summary>
		public void Commit()
		{
			// Commit and Rollback only forward to the manager and do not check that
			// BeginTransaction was called on this instance.
			this.Manager.Commit();
		}

		/// <summary>
		/// Rolls back all changes made since the last call to <see cref="BeginTransaction"/>.
		/// </summary>
		public void Rollback()
		{
			this.Manager.Rollback();
		}
	}
}
