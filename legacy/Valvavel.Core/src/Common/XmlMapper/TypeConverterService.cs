namespace Valvavel.Core.Common.XmlMapper {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	/// <summary>	
	/// Implementation of ITypeConverterService	
	/// </summary>	
	public class TypeConverterService : ITypeConverterService {

		/// <summary>
		/// These lists are static and shared by all instances and threads; GetTypeConverterCollection
		/// builds a separate list on each call.
		/// </summary>
		private static List<TypeConverter> _dataMemberTypeConverterList = new List<TypeConverter>();
		private static ReadOnlyCollection<TypeConverter> _dataMemberTypeConverterCollection = new ReadOnlyCollection<TypeConverter>(_dataMemberTypeConverterList);

		/// <summary>
		/// List of converters used with the current data member	
		/// </summary>
		public static IList<TypeConverter> DataMemberTypeConverterList {
			get { return _dataMemberTypeConverterList; }
		}

		/// <summary>
		/// List of converters used with the current data member	
		/// </summary>
		public static ReadOnlyCollection<TypeConverter> DataMemberTypeConverterCollection {
			get { return _dataMemberTypeConverterCollection; }
		}

		/// <summary>	
		/// Method used to get a generic type converter	
		/// </summary>	
		/// <param name="objectType">The type for which to get the converter</param>	
		/// <returns>The type converter</returns>	
		public virtual TypeConverter GetTypeConverter(Type objectType) {
			if (objectType == null) {
				throw new ArgumentNullException("objectType");
			}
			TypeConverter converter = GetSpecialTypeConverter(objectType);
			if (converter == null) {
				converter = TypeDescriptor.GetConverter(objectType);
			}
			return converter;
		}

		/// <summary>	
		/// Method used to get a converter for a datamember	
		/// </summary>	
		/// <param name="dataMember">The datamember for which to get the converter</param>	
		/// <returns>The type converter</returns>	
		public TypeConverter GetTypeConverter(IDataMember dataMember) {
			if (dataMember == null) {
				throw new ArgumentNullException("dataMember");
			}
			// Prepare
			TypeConverter converter = null;
			// Get the special converter
			converter = GetSpecialTypeConverter(dataMember.DataMemberType);
			// Get the converter for the type
			if (converter == null) {
				converter = dataMember.Converter;
			}
			// Get the converter for the type
			if (converter == null) {
				converter = GetTypeConverter(dataMember.DataMemberType);
			}
			return converter;
		}

		/// <summary>	
		/// Method used to get converters for a datamember	
		/// </summary>	
		/// <param name="dataMember">The datamember for which to get the converters</param>	
		/// <returns>List of converters</returns>	
		public ReadOnlyCollection<TypeConverter> GetTypeConverterCollection(IDataMember dataMember) {
			if (dataMember == null) {
				throw new ArgumentNullException("dataMember");
			}
			// The returned collection is a view of a list owned by this call only.
			List<TypeConverter> converterList = new List<TypeConverter>();
			// Get the special converter
			TypeConverter converter = GetSpecialTypeConverter(dataMember.DataMemberType);
			// Get the converter for the type
			if (converter != null) {
				converterList.Add(converter);
			}
			converter = dataMember.Converter;
			// Get the converter for the type
			if (converter != null) {
				converterList.Add(converter);
			}
			// This converter is added even when a special or member converter was found, so a type
			// with a special converter can appear twice in the list.
			converter = GetTypeConverter(dataMember.DataMemberType);
			// Get the converter for the type
			if (converter != null) {
				converterList.Add(converter);
			}
			return new ReadOnlyCollection<TypeConverter>(converterList);
		}

		/// <summary>	
		/// Method used to get a special type converter	
		/// </summary>	
		/// <param name="objectType">The type for which to get the converter</param>	
		/// <returns>The converter</returns>	
		protected virtual TypeConverter GetSpecialTypeConverter(Type objectType) {
			// Image and Type get a new converter on each call; all other types fall back to
			// TypeDescriptor.
			if (objectType == typeof(Image)) {
				return new ImageTypeConverter();
			}
			else if (objectType == typeof(Type)) {
				return new TypeTypeConverter();
			}
			return null;
		}

	}
}
