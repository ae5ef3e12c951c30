using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// KeyGeneratorException is thrown when there is a database-error issue.
	/// </summary>
	[Serializable]
	public class KeyGeneratorException : PersistenceException
	{
		/// <overloads>
		/// Creates a new instance of <c>KeyGeneratorException</c>
		/// </overloads>
		/// <summary>
		/// Creates a new instance of <c>KeyGeneratorException</c>
		/// </summary>
		public KeyGeneratorException()
		{ }

		/// <summary>
		/// Creates a new instance of <c>KeyGeneratorException</c>
		/// </summary>
		/// <param name="messageText">
		/// The message.
		/// </param>
		public KeyGeneratorException(string messageText) : base(messageText)
		{ }

		/// <summary>
		/// Creates a new instance of <c>KeyGeneratorException</c>
		/// </summary>
		/// <param name="messageText">
		/// The message
		/// </param>
		/// <param name="innerException">
		/// The innerException.
		/// </param>
		public KeyGeneratorException(string messageText, Exception innerException) : base(messageText, innerException)
		{ }

		/// <summary>
		/// Creates a new instance of <c>KeyGeneratorException</c>
		/// </summary>
		/// <remarks>
		/// Initializes a new instance of the <see cref="KeyGeneratorException"/> class.
		/// </remarks>
		/// <param name="info">
		/// The SerializationInfo that holds the serialized object data about the exception being thrown.
		/// </param>
		/// <param name="context">
		/// The StreamingContext that contains contextual information about
		/// the source or destination of the exception.
		/// </param>
		protected KeyGeneratorException(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
	}
}
