using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Components
{
	/// <summary>
	/// Thrown when a component could not be registered properly.
	/// </summary>
	/// <remarks>
	/// A component registering could cause incorrect formation of the object graph,
	/// so if an error during the registration is found, this exception will be thrown.
	/// </remarks>
	[Serializable]
	public class ComponentRegistrationException : Exception
	{
		#region Constructors (4)

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentRegistrationException"/> class.
		/// </summary>
		/// <remarks>
		/// Default constructor, just constructs a new <see cref="ComponentRegistrationException"/>.
		/// </remarks>
		public ComponentRegistrationException() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentRegistrationException"/> class.
		/// </summary>
		public ComponentRegistrationException(String message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentRegistrationException"/> class.
		/// </summary>
		public ComponentRegistrationException(String message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentRegistrationException"/> class.
		/// </summary>
		protected ComponentRegistrationException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		} 

		#endregion Constructors
	}
}
