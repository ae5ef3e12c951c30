using System.ComponentModel;
using System;
using System.Globalization;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Provides a type converter specifically for types.
	/// </summary>
	public class TypeTypeConverter : TypeConverter
	{
		#region Methods (3) 

		/// <summary>
		/// Returns whether or not the type converter can convert a 
		/// string to a Type object.
		/// </summary>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Strings convert only within a deserializer context, which supplies the XML element
			// whose prefixes are resolved.
			if (context is DeserializerTypeDescriptorContext && sourceType == typeof(string))
			{
				return true;
			}

			if (sourceType == typeof(Type))
				return true;

			return false;
		}

		/// <summary>
		/// Returns whether or not the type converter can convert a
		/// Type to a destinationType.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(Type))
				return true;

			return false;
		}

		/// <summary>
		/// Converts a string type representation to a Type object.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value == null) 
				throw new ArgumentNullException("value");

			if (value is Type)
				return value;

			string typeRep = value as string;
			if (typeRep == null)
				throw new InvalidOperationException();

			DeserializerTypeDescriptorContext typeContext = context as DeserializerTypeDescriptorContext;
			if (typeContext == null)
				throw new InvalidOperationException();

			// see if we have an XmlPrefix
			string prefix = String.Empty;

			if (typeRep.Contains(":"))
			{
				// "ns:Foo" gives prefix "ns" and name "Foo"; anything after a second colon is
				// dropped.
				string [] result = typeRep.Split(new char [] { ':'});
				prefix = result[0];
				typeRep = result[1];
			}

			// get the xml namespace associated with the prefix
			string xmlNamespace = typeContext.IParsingContext.RelatedXmlElement.GetNamespaceOfPrefix(prefix);
			return typeContext.IParsingContext.Deserializer.GetType(typeContext.IParsingContext,
				typeRep, xmlNamespace);
		}
		#endregion 
	}
}
