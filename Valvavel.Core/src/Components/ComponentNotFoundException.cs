using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Valvavel.Core.Components
{
	/// <summary>
	/// Thrown when a component cannot be resolved by the container.
	/// </summary>
	/// <remarks>
	/// This could happen if the container cannot create a component based on its associated <i>key</i>.
	/// <para>
	/// It's important to consider that the container is not supposed to discover services, and if any error
	/// during registration occurs, it will throw a <see cref="ComponentRegistrationException"/>.
	/// </para>
	/// </remarks>
	[Serializable]
	public class ComponentNotFoundException : Exception
	{

		#region Constructors (5)

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentNotFoundException"/> class.
		/// </summary>
		/// <remarks>
		/// Default constructor, just constructs a new <see cref="ComponentNotFoundException"/>.
		/// </remarks>
		public ComponentNotFoundException() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentNotFoundException"/> class.
		/// </summary>
		public ComponentNotFoundException(String message, Exception innerException) : base(message, innerException) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentNotFoundException"/> class.
		/// </summary>
		/// <remarks>
		/// Constructs a new <see cref="ComponentNotFoundException"/> and prepares
		/// its inner message about the lack of the component.
		/// </remarks>
		/// <exception cref="ArgumentNullException">"name" is null</exception>
		public ComponentNotFoundException(String name)
			: base(name == null ? null
				: String.Format(CultureInfo.CurrentCulture, "No component for key {0} was found", name)) {
			// The base constructor runs before this body, so the message is built only for a
			// non-null name. Null passes a null message up and is then rejected here, which avoids
			// formatting a null key. For example, "Foo" gives "No component for key Foo was
			// found".
			if (name == null) {
				throw new ArgumentNullException("name");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentNotFoundException"/> class.
		/// </summary>
		/// <remarks>
		/// Constructs a new <see cref="ComponentNotFoundException"/> and prepares
		/// its inner message about the lack of the component.
		/// </remarks>
		/// <exception cref="ArgumentNullException">"service" is null</exception>
		public ComponentNotFoundException(Type service) : base(
			service == null ? null
				: String.Format(
					CultureInfo.CurrentCulture,
					"No component for supporting the service {0} was found",
					service.FullName
				)
		) {
			// As with the key overload, a null service sends a null message to the base
			// constructor and is rejected only now. The ternary keeps service.FullName from being
			// read on null. The text is formatted with the current culture.
			if (service == null) {
				throw new ArgumentNullException("service");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentNotFoundException"/> class.
		/// </summary>
		protected ComponentNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		} 

		#endregion Constructors
	}
}
