namespace Valvavel.Core.Persistence
{
	using System;
	using System.Runtime.Serialization;
	
	/// <summary>
	/// Is thrown when a user aborts a transaction.
	/// </summary>
	[Serializable]
	public class EntityTransactionAbortedException : EntityStorageException
	{
		#region Constructors/Destructors

		/// <summary>
		/// Creates a new instance of the EntityTransactionAbortedException class.
		/// </summary>
		public EntityTransactionAbortedException()
		{}

		/// <summary>
		/// Creates a new instance of the EntityTransactionAbortedException class.
		/// </summary>
		/// <param name="messageText">Text describing the cause of the exception.</param>
		public EntityTransactionAbortedException(string messageText) : base(messageText)
		{}

		/// <summary>
		/// Creates a new instance of the EntityTransactionAbortedException class.
		/// </summary>
		/// <param name="messageText">Text describing the cause of the exception.</param>
		/// <param name="innerException">The real error that caused the exception to be thrown.</param>
		public EntityTransactionAbortedException(string messageText, Exception innerException) : base(messageText, innerException)
		{}

		/// <summary>
		/// Creates a new instance of the EntityTransactionAbortedException class.
		/// </summary>
		/// <param name="info">SerializationInfo containing the serialized object data.</param>
		/// <param name="context">StreamingContext structure containing the source and destination of the serialized stream associated with the EntityTransactionAbortedException.</param>
		protected EntityTransactionAbortedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
		#endregion
	}

}
