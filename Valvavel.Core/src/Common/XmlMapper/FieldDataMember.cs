using System.ComponentModel;
using System;
using System.Reflection;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Provides a IDataMember implementation based on a FieldInfo.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("FieldDataMember, Name = {Name}, Type={TypeName}")]
	public class FieldDataMember : IDataMember
	{
		private FieldInfo _field;

		/// <summary>
		/// Initializes an IDataMember instance with the FieldInfo object.
		/// </summary>
		/// <param name="info">The field information used to fill in a data member.</param>
		public FieldDataMember(FieldInfo info)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			_field = info;
		}

		#region IDataMember Members

		/// <summary>
		/// Return the type of the field.
		/// </summary>
		public Type DataMemberType
		{
			get { return _field.FieldType; }
		}

		/// <summary>
		/// Returns the type of the owner of the field.
		/// </summary>
		public Type OwnerType
		{
			get { return _field.ReflectedType; }
		}

		/// <summary>
		/// The FieldInfo object.
		/// </summary>
		public object UnderlyingMember
		{
			get { return _field; }
		}

		/// <summary>
		/// Returns the type converter named on the field, else the converter of the field's type.
		/// </summary>
		public TypeConverter Converter
		{
			get
			{
				TypeConverterAttribute converterAttr = GetAttribute<TypeConverterAttribute>();
				if (converterAttr == null)
				{
					return TypeDescriptor.GetConverter(DataMemberType);
				}

				Type type = Type.GetType(converterAttr.ConverterTypeName);
				if (type == null)
				{
					return null;
				}

				ConstructorInfo info = type.GetConstructor(Type.EmptyTypes);
				if (info == null)
				{
					return null;
				}

				return info.Invoke(null) as TypeConverter;
			}
		}

		/// <summary>
		/// Returns the name of the field.
		/// </summary>
		public string Name
		{
			get { return _field.Name; }
		}

		/// <summary>
		/// A field can always be read unless it carries the DeserializerReadOnlyAttribute.
		/// </summary>
		public bool CanRead
		{
			get { return GetAttribute<DeserializerReadOnlyAttribute>() == null; }
		}

		/// <summary>
		/// A field can be written unless it is read-only (initonly or const) or carries the DeserializerReadOnlyAttribute.
		/// </summary>
		public bool CanWrite
		{
			get
			{
				return GetAttribute<DeserializerReadOnlyAttribute>() == null
					&& !_field.IsInitOnly && !_field.IsLiteral;
			}
		}

		/// <summary>
		/// Returns whether or not the field is public.
		/// </summary>
		public bool IsPublic
		{
			get { return _field.IsPublic; }
		}

		/// <summary>
		/// Calls the underlying FieldInfo.SetValue method.
		/// </summary>
		public void SetValue(object instance, object value)
		{
			_field.SetValue(instance, value);
		}

		/// <summary>
		/// Calls the underlying FieldInfo.GetValue method.
		/// </summary>
		public object GetValue(object instance)
		{
			return _field.GetValue(instance);
		}

		/// <summary>
		/// Returns a collection of attributes of a specified type for the field.
		/// </summary>
		public object[] GetAttributes(Type attributeType, bool inherit)
		{
			return _field.GetCustomAttributes(attributeType, inherit);
		}
		#endregion

		#region Helper

		private T GetAttribute<T>() where T : Attribute
		{
			foreach (T attr in GetAttributes(typeof(T), true))
				return attr;
			return null;
		}

		private string TypeName
		{
			get { return DataMemberType.Name; }
		}
		#endregion
	}
}
