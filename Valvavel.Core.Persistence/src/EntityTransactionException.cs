namespace Valvavel.Core.Persistence
{
	using System;
	using System.Runtime.Serialization;
	
	/// <summary>
	/// Is thrown when an error occurs while trying to communicate with the database.
	/// </summary>
	[Serializable]
	public class EntityTransactionException : EntityStorageException
	{
		#region Constructors/Destructors
		/// <summary>
		/// Creates a new instance of the EntityTransactionException class.
		/// </summary>
		public EntityTransactionException()
		{}

		/// <summary>
		/// Creates a new instance of the EntityTransactionException class.
		/// </summary>
		/// <param name="messageText">Text describing the cause of the exception.</param>
		public EntityTransactionException(string messageText) : base(messageText)
		{}

		/// <summary>
		/// Creates a new instance of the EntityTransactionException class.
		/// </summary>
		/// <param name="messageText">Text describing the cause of the exception.</param>
		/// <param name="innerException">The real error that caused the exception to be thrown.</param>
		public EntityTransactionException(string messageText, Exception innerException) : base(messageText, innerException)
		{}

		/// <summary>
		/// Creates a new instance of the EntityTransactionException class.
		/// </summary>
		/// <param name="info">SerializationInfo containing the serialized object data.</param>
		/// <param name="context">StreamingContext structure containing the source and destination of the serialized stream associated with the EntityTransactionException.</param>
		protected EntityTransactionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{}
		#endregion
	}

}
