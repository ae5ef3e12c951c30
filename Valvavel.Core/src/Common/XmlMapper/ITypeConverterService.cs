using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Used by various components of VALVAVEL assemblies to get type converters
	/// of the registered types.
	/// </summary>
	public interface ITypeConverterService
	{
		/// <summary>
		/// Gets the type converter for the specified object type.
		/// </summary>
		TypeConverter GetTypeConverter(Type objectType);

		/// <summary>
		/// Gets a type converter for the member using its attributes
		/// </summary>
		TypeConverter GetTypeConverter(IDataMember dataMember);

		/// <summary>
		/// Gets the collection of type converters for the data member
		/// </summary>
		ReadOnlyCollection<TypeConverter> GetTypeConverterCollection(IDataMember dataMember);
	}
}
