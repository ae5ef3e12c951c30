using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;

namespace Valvavel.Core.Persistence
{
	/// <summary>
	/// Provides data for cancellable entity events such as Saving and Deleting.
	/// </summary>
	public abstract class EntityCancelEventArgs<T> : EntityEventArgs<T> where T : class, IEntity
	{
		/// <summary>
		/// Messages are kept in the order listeners add them and are joined by ErrorMessage with no
		/// separator, so each reason should carry its own punctuation or spacing.
		/// </summary>
		private StringCollection _errorMessages = new StringCollection();
		private bool _bCancel;

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityCancelEventArgs{T}"/> class.
		/// </summary>
		/// <param name="entity">The entity.</param>
		/// <param name="entityManager">The entity manager.</param>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		protected EntityCancelEventArgs(IEntityHandle<T> entityHandle, T entity, IEntityManager<T> entityManager) : base(entityHandle, entity, entityManager) {}

		/// <summary>
		/// Gets or sets a value indicating whether the event should be cancelled.
		/// </summary>
		/// <value><see langword="true"/> if the event should be cancelled; otherwise <see langword="false"/>.</value>
		public bool Cancel
		{
			// Cancel and the reasons are independent: adding a reason without setting Cancel does
			// not stop the operation, and setting Cancel with no reasons yields an empty message.
			get {return _bCancel;}
			set {_bCancel = value;}
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <value>The error message.</value>
		public string ErrorMessage
		{
			get
			{
				// With no reasons added this returns an empty string; two reasons "A." and "B."
				// come back as "A.B.".
				StringBuilder builder = new StringBuilder();
				foreach (string errorMessage in _errorMessages)
				{
					builder.Append(errorMessage);
				}
				return builder.ToString();
			}
		}

		/// <summary>
		/// Adds a reas string to the error messages.
		/// </summary>
		/// <param name="errorMessage">The reason string to add.</param>
		public void AddReason(string errorMessage)
		{
			_errorMessages.Add(errorMessage);
		}
	}
}
