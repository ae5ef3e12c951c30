using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// Used to allow ADO.NET that stores booleans in different types than <see cref="bool"/> to save these in <see cref="bool"/>
	/// properties.
	/// </summary>
	[SuppressMessage("Microsoft.MSInternal", "CA905:SystemDotTypeAndSystemDotStringExtendEquals", Justification = "ToString is implemented.")]
	internal sealed class BoolTypeDescriptor : CustomTypeDescriptor
	{
		internal BoolTypeDescriptor(ICustomTypeDescriptor parent) : base(parent) {}

		/// <summary>
		/// Every type routed through this descriptor gets the numeric-aware boolean converter.
		/// </summary>
		public override TypeConverter GetConverter()
		{
			return new BooleanConverterEx();
		}
	}
}
