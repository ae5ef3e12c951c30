using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Components
{
	/// <summary>
	/// Wraps any kind of generic exceptions, like NullReference, C#-generated, for example.
	/// </summary>
	/// <remarks>
	/// This exception is thrown when an error occurs during the handling of internal components,
	/// in resolvers, handlers, etc.
	/// <para>
	/// In any case you should look at the inner exception to know the real error.
	/// </para>
	/// </remarks>
	[Serializable]
	public class KernelException : Exception
	{

		#region Constructors (4)

		/// <summary>
		/// Initializes a new instance of the <see cref="KernelException"/> class.
		/// </summary>
		public KernelException() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KernelException"/> class.
		/// </summary>
		public KernelException(String message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KernelException"/> class.
		/// </summary>
		public KernelException(String message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KernelException"/> class.
		/// </summary>
		protected KernelException(SerializationInfo info, StreamingContext context) : base(info, context) {
		} 

		#endregion Constructors
	}
}
