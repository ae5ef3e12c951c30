using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Components
{
	/// <summary>
	/// Thrown when a circular dependency has been detected inside the container.
	/// </summary>
	/// <remarks>
	/// This could happen if two or more components have, directly or indirectly, 
	/// a constructor dependency to be resolved or a public properties with a [Dependency] 
	/// attribute on it.
	/// <para>
	/// It is important that the container can walk the object graph and perform this 
	/// verification in order to provide a robust algorithm that is able to resolve object dependencies.
	/// </para>
	/// </remarks>
	[Serializable]
	public class CircularDependencyException : Exception
	{

		#region Constructors (4)

		/// <summary>
		/// Initializes a new instance of the <see cref="CircularDependencyException"/> class.
		/// </summary>
		/// <remarks>
		/// Default constructor, just constructs a new <see cref="CircularDependencyException"/>.
		/// </remarks>
		public CircularDependencyException() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CircularDependencyException"/> class.
		/// </summary>
		public CircularDependencyException(String message) : base(message) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CircularDependencyException"/> class.
		/// </summary>
		public CircularDependencyException(String message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CircularDependencyException"/> class.
		/// </summary>
		protected CircularDependencyException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		} 

		#endregion Constructors
	}
}
