using System;
using System.ComponentModel;
using System.Reflection;

namespace Valvavel.Core.Common.XmlMapper
{
	/// <summary>
	/// Represents a class field or property.
	/// </summary>
	public interface IDataMember
	{
		/// <summary>
		/// Gets a <see cref="Type"/> that represents the type of the member.
		/// </summary>
		Type DataMemberType { get; }

		/// <summary>
		/// Gets a <see cref="Type"/> that represents the the type of the class
		/// to which the member belongs to.
		/// </summary>
		Type OwnerType { get; }

		/// <summary>
		/// Gets the underlying member. This is an object of type PropertyInfo or
		/// FieldInfo depending on the type of the member.
		/// </summary>
		object UnderlyingMember { get; }

		/// <summary>
		/// A type converter that can be applied to this member.
		/// </summary>
		TypeConverter Converter { get; }

		/// <summary>
		/// Member name.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// True if the value of this member can be read, otherwise False.
		/// </summary>
		bool CanRead { get; }

		/// <summary>
		/// True if the value of this member can be written, otherwise False.
		/// </summary>
		bool CanWrite { get; }

		/// <summary>
		/// True if this property is a public property.
		/// </summary>
		bool IsPublic { get; }

		/// <summary>
		/// Sets the value of the field or property on the given object.
		/// </summary>
		/// <param name="instance">The object on which to set the value.</param>
		/// <param name="value">Value to set.</param>
		void SetValue(object instance, object value);

		/// <summary>
		/// Gets the value of the field of property on the given object.
		/// </summary>
		/// <param name="instance">The object from which to get the value.</param>
		/// <returns>The member value.</returns>
		object GetValue(object instance);

		/// <summary>
		/// Gets all custom attributes of the object.
		/// </summary>
		/// <param name="attributeType">Only attributes of this type is returned.</param>
		/// <param name="inherit">Whether or not the attribute type should be
		/// searched in the parent types chain for this member.</param>
		/// <returns>Returns an array of objects, where the elements are of the type
		/// attributeType.</returns>
		Object[] GetAttributes(Type attributeType, bool inherit);
	}
}
