using System;
using System.ComponentModel;
using System.Globalization;

namespace Valvavel.Core.Persistence.Runtime
{
	/// <summary>
	/// A converter for boolean values. The reason is, that ADO.NET can return char, short, int and long values instead of a real boolean value. This class handles that cases.
	/// </summary>
	/// <remarks>
	/// Probably the most elegant solution here would be to create an class derived from a "BooleanValue" class with an
	/// implicit "operator bool ()" and use this class as the property type. But unfortunately the TypeConverters want to
	/// cast back from bool to this class to perform a SetValue() action. This cast works when an implicit "operator bool ()"
	/// exists, but doesn't when using an explicit cast.
	/// </remarks>
	internal sealed class BooleanConverterEx : BooleanConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof (char) ||
			    sourceType == typeof (int) ||
			    sourceType == typeof (short) ||
			    sourceType == typeof (long))
			{
				return true;
			}
			else
			{
				return base.CanConvertFrom(context, sourceType);
			}
		}

		/// <summary>
		/// Only exactly 1 (or '1') becomes true; every other number or character, including 2 or
		/// -1, becomes false.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is char)
			{
				return ((char) value == '1');
			}
			if (value is int)
			{
				return ((int) value == 1);
			}
			if (value is short)
			{
				return ((short) value == 1);
			}
			if (value is long)
			{
				return ((long) value == 1);
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof (char) ||
			    destinationType == typeof (int) ||
			    destinationType == typeof (short) ||
			    destinationType == typeof (long))
			{
				return true;
			}
			else
			{
				return base.CanConvertTo(context, destinationType);
			}
		}

		/// <summary>
		/// Writes true as 1 or '1' and false as 0 or '0'. Integer targets are returned boxed as the
		/// requested int, long or short type.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof (char))
			{
				return ((bool) value) ? '1' : '0';
			}
			if (destinationType == typeof (int) || destinationType == typeof (long) || destinationType == typeof (short))
			{
				return Convert.ChangeType(((bool) value) ? 1 : 0, destinationType, culture);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
