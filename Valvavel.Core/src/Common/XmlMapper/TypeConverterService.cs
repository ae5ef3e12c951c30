using System.Collections.ObjectModel;
using System.Drawing;
using System.ComponentModel;
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Provides an ITypeConverterService implementation.
	/// </summary>
	public class TypeConverterService : ITypeConverterService
	{
		#region Fields (4) 

		/// <summary>
		/// This list is static and shared; GetTypeConverterCollection builds its own list per call.
		/// </summary>
		private static List<TypeConverter> _dataMemberTypeConverterList = new List<TypeConverter>();
		private static ReadOnlyCollection<TypeConverter> _dataMemberTypeConverterCollection = new ReadOnlyCollection<TypeConverter>(_dataMemberTypeConverterList);

		#endregion Fields 

		#region Properties (2) 

		/// <summary>
		/// Returns a list of type converters that can be used to convert the 
		/// specified data member to and from a string.
		/// </summary>
		/// <returns>A list of type converters.</returns>
		public static IList<TypeConverter> DataMemberTypeConverterList
		{
			get { return _dataMemberTypeConverterList; }
		}

		/// <summary>
		/// A readonly collection wrapper.
		/// </summary>
		public static ReadOnlyCollection<TypeConverter> DataMemberTypeConverterCollection
		{
			get { return _dataMemberTypeConverterCollection; }
		}

		#endregion Properties 

		#region Methods (3) 

		/// <summary>
		/// Gets a TypeConverter associated with the specified objectType.
		/// </summary>
		/// <param name="objectType">The type of object. This type must be serializable.</param>
		/// <returns>A TypeConverter. This method will never return null.</returns>
		public virtual TypeConverter GetTypeConverter(Type objectType)
		{
			if (objectType == null)
				throw new ArgumentNullException("objectType");

			TypeConverter converter = GetSpecialTypeConverter(objectType);
			if (converter == null)
			{
				converter = TypeDescriptor.GetConverter(objectType);
			}

			return converter;
		}


		/// <summary>
		/// Gets the TypeConverter for the specified data member.
		/// </summary>
		/// <param name="dataMember">The data member to get a type converter for.</param>
		/// <returns>TypeConverter or null if none could be found.</returns>
		public TypeConverter GetTypeConverter(IDataMember dataMember)
		{
			if (dataMember == null)
				throw new ArgumentNullException("dataMember");

			// Order of precedence: special converter for the type, then the member's own
			// converter, then the type's converter.
			TypeConverter converter = GetSpecialTypeConverter(dataMember.DataMemberType);
			if(converter == null)
			{
				converter = dataMember.Converter;
			}
			if (converter == null)
			{
				converter = GetTypeConverter(dataMember.DataMemberType);
			}

			return converter;
		}

		/// <summary>
		/// Gets a read only collection of type converters that can be 
		/// used to convert the specified dataMember to and from a string.
		/// </summary>
		/// <param name="dataMember">The data member to get the type converter collection for.</param>
		/// <returns>A list of type converters.</returns>
		public ReadOnlyCollection<TypeConverter> GetTypeConverterCollection(IDataMember dataMember)
		{
			if (dataMember == null)
				throw new ArgumentNullException("dataMember");

			// A new list per call keeps converters from other calls out of this result.
			List<TypeConverter> converterList = new List<TypeConverter>();

			TypeConverter converter = GetSpecialTypeConverter(dataMember.DataMemberType);
			if (converter != null)
			{
				converterList.Add(converter);
			}

			converter = dataMember.Converter;
			if (converter != null)
			{
				converterList.Add(converter);
			}

			// If the type has a special converter, it appears twice: first here and again through
			// GetTypeConverter.
			converter = GetTypeConverter(dataMember.DataMemberType);
			if (converter != null)
			{
				converterList.Add(converter);
			}

			return new ReadOnlyCollection<TypeConverter>(converterList);
		}

		/// <summary>
		/// Overridable to provide specialized TypeConverter for certain types.
		/// </summary>
		/// <param name="objectType">The type of object to find a TypeConverter for.</param>
		/// <returns>A TypeConverter.</returns>
		protected virtual TypeConverter GetSpecialTypeConverter(Type objectType)
		{
			// Only exact type matches count; a Bitmap member does not get ImageTypeConverter.
			if (objectType == typeof(Image))
				return new ImageTypeConverter();

			if (objectType == typeof(Type))
				return new TypeTypeConverter();

			return null;
		}
		#endregion 
	}
}
