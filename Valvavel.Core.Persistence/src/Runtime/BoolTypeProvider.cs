using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Provides <see cref="BoolTypeDescriptor"/> instances so that boolean values stored in other types can be converted.
	/// </summary>
	[SuppressMessage("Microsoft.MSInternal", "CA905:SystemDotTypeAndSystemDotStringExtendEquals", Justification = "ToString is implemented.")]
	internal sealed class BoolTypeProvider : TypeDescriptionProvider
	{
		/// <summary>
		/// This constructor allows initialization of the provider with a custom <see cref="TypeDescriptionProvider"/> as a base
		/// provider. This is useful if it requires chaining to another provider.
		/// </summary>
		/// <param name="parent"></param>
		internal BoolTypeProvider(TypeDescriptionProvider parent) : base(parent) {}

		/// <summary>
		/// Overrides the base implementation of this method to build a custom type descriptor.
		/// </summary>
		/// <param name="objectType">The type of object for which to retrieve the type descriptor. </param>
		/// <param name="instance">An instance of the type. Can be null if no instance was passed to the runtime type descriptor. </param>
		/// <returns>An <see cref="T:System.ComponentModel.ICustomTypeDescriptor" /> that can provide metadata about the type.</returns>
		public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			// Wraps the parent's descriptor so that all metadata except the converter still comes
			// from the parent chain.
			return new BoolTypeDescriptor(base.GetTypeDescriptor(objectType, instance));
		}
	}
}
