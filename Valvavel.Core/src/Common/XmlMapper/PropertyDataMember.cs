using System.ComponentModel;
using System;
using System.Reflection;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Provides a IDataMember implementation based on a PropertyInfo.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("PropertyDataMember, Name = {Name}, Type={TypeName}")]
	public class PropertyDataMember : IDataMember
	{
		private PropertyInfo _property;

		/// <summary>
		/// Initializes an IDataMember instance with the PropertyInfo object.
		/// </summary>
		/// <param name="info">The property information used to fill in a data member.</param>
		public PropertyDataMember(PropertyInfo info)
		{
			if (info == null)
				throw new ArgumentNullException("info");
			
			_property = info;
		}

		#region IDataMember Members

		/// <summary>
		/// Return the type of the property.
		/// </summary>
		public Type DataMemberType
		{
			get { return _property.PropertyType; }
		}

		/// <summary>
		/// Returns th type of the owner of the property.
		/// </summary>
		public Type OwnerType
		{
			// ReflectedType is the type the PropertyInfo was obtained from, which can be a
			// subclass of the declaring type.
			get { return _property.ReflectedType; }
		}

		/// <summary>
		/// The PropertyInfo object.
		/// </summary>
		public object UnderlyingMember
		{
			get { return _property; }
		}
	
		/// <summary>
		/// Returns a type converter that is defined on the data memeber. If one cannot be found
		/// use the converter for the datamember's type.
		/// 
		/// According to MSDN:
		/// 
		/// The TypeConverter is normally retrieved through the 
		/// use of a TypeConverterAttribute attached to the type, 
		/// but the TypeDescriptor always returns a valid 
		/// TypeConverter, so even if a TypeConverter is not 
		/// attached, a valid TypeConverter is always returned.
		/// 
		/// A type converter is retrieved in the following manner:
		/// 
		/// 1. A type converter attribute is on the $TypeConverterAttribute using the 
		/// ConverterTypeName property. 
		/// TypeConverterAttribute(typeof(Temperature).AssemblyQualifiedName)
		/// 
		/// If there isn't an attribute 
		/// 2. Use the type converter that is registeredy with the property object's TypeDescriptor.
		/// 
		/// Note: A type converter and type editor cannot be defined simultaenously on a property.
		/// </summary>
		public TypeConverter Converter
		{
			get
			{
				// An attribute declared on the property overrides the converter of the property's
				// type.
				TypeConverterAttribute converterAttr = GetAttribute<TypeConverterAttribute>();
				if (converterAttr == null)
				{
					return TypeDescriptor.GetConverter(DataMemberType);
				}

				// create the type converter
				Type type = Type.GetType(converterAttr.ConverterTypeName);
				// A converter type name that cannot be resolved yields null instead of falling
				// back to the type's converter; TypeConverterService then falls back itself.
				if (type == null)
				{
					return null;
				}

				ConstructorInfo info = type.GetConstructor(Type.EmptyTypes);
				if (info == null)
				{
					return null;
				}

				// A type with a public parameterless constructor that is not a TypeConverter also
				// yields null through the as cast.
				return info.Invoke(null) as TypeConverter;
			}
		}
		
		/// <summary>
		/// Returns the name of the property.
		/// </summary>
		public string Name
		{
			get { return _property.Name; }
		}

		/// <summary>
		/// Returns whether or not the property can be read.
		/// </summary>
		public bool CanRead
		{
			get 
			{ 
				// DeserializerReadOnlyAttribute blocks reading as well as writing.
				return GetAttribute<DeserializerReadOnlyAttribute>() == null 
					&& _property.CanRead; 
			}
		}

		/// <summary>
		/// Returns whether of not the property can be written to.
		/// 
		/// DeserializerReadOnlyAttribute takes precedence over Property.CanWrite.
		/// </summary>
		public bool CanWrite
		{
			get 
			{ 
				return GetAttribute<DeserializerReadOnlyAttribute>() == null 
					&& _property.CanWrite; 
			}
		}

		/// <summary>
		/// Returns whether or not the property is public.
		/// </summary>
		public bool IsPublic
		{
			// GetGetMethod() with no argument returns only a public getter, so a property with
			// just a public setter counts as not public.
			get { return this._property.GetGetMethod() != null; }
		}

		/// <summary>
		/// Calls the underlying PropertyInfo.SetValue method.
		/// </summary>
		/// <param name="instance">The instance to set the property on.</param>
		/// <param name="value">The value to set the property to.</param>
		public void SetValue(object instance, object value)
		{
			this._property.SetValue(instance, value, null);
		}

		/// <summary>
		/// Calls the underlying PropertyInfo.GetValue method.
		/// </summary>
		/// <param name="instance">The instance to get the property for.</param>
		/// <returns>The value of the property.</returns>
		public object GetValue(object instance)
		{
			return this._property.GetValue(instance, null);
		}

		/// <summary>
		/// Returns a collection of attributes of a specified type for the property.
		/// </summary>
		/// <param name="attributeType">The type of attribute to get.</param>
		/// <param name="inherit">Specifies whether or not to search the inheritance chain for attributes.</param>
		/// <returns>An array of objects.</returns>
		public object[] GetAttributes(Type attributeType, bool inherit)
		{
			return _property.GetCustomAttributes(attributeType, inherit);
		}
		#endregion

		#region Helper

		/// <summary>
		/// Finds the first object of the specification type.
		/// </summary>
		/// <typeparam name="T">The type of attribute to find.</typeparam>
		/// <returns></returns>
		private T GetAttribute<T>() where T : Attribute
		{
			// Returns the first attribute found, searching inherited attributes too; any further
			// ones are ignored.
			foreach (T attr in GetAttributes(typeof(T), true))
				return attr;
			return null;
		}

		/// <summary>
		/// Returns the name of the property's type.
		/// </summary>
		private string TypeName
		{
			get { return DataMemberType.Name; }
		}
		#endregion
	}
}
