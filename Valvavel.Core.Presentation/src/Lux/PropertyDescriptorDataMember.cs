/*
 * Adapts a PropertyDescriptor to the XML mapper's IDataMember interface so the mapper can read,
 * write and convert component properties found through TypeDescriptor, as
 * LuxDeserializer.GetDataMember does for each property name. Every member forwards to the wrapped
 * descriptor except CanRead and IsPublic, which return true for any property.
 */
namespace Valvavel.Core.Presentation.Lux
{
    using System;
    using System.ComponentModel;
    using Valvavel.Core.Common.XmlMapper;

    /// <summary>
    /// Provides a <see cref="IDataMember"/> implementation based on a <see cref="PropertyDescriptor"/>.
    /// </summary>
    public class PropertyDescriptorDataMember : IDataMember
    {
        private PropertyDescriptor _descriptor;

        public PropertyDescriptorDataMember(PropertyDescriptor descriptor)
        {
            // A null descriptor is rejected here, so the other members can use the field without
            // null checks.
            if (descriptor == null)
            {
                throw new ArgumentNullException("descriptor");
            }

            this._descriptor = descriptor;
        }

        #region IDataMember Members

        public bool CanRead
        {
            get { return true; }
        }

        public bool CanWrite
        {
            get { return !this._descriptor.IsReadOnly; }
        }

        public TypeConverter Converter
        {
            get
            {
				try
				{
					return this._descriptor.Converter;
				}
				catch
				{
					// Some property types throw when their converter is requested;
					// fall back to the converter registered for the property type.
					return TypeDescriptor.GetConverter(this._descriptor.PropertyType);
				}
            }
        }

        public Type DataMemberType
        {
            get { return this._descriptor.PropertyType; }
        }

        public object[] GetAttributes(Type attributeType, bool inherit)
        {
            // The inherit argument is ignored. A null lookup gives an empty array and any other
            // result gives a one-element array.
            Attribute attribute = this._descriptor.Attributes[attributeType];
            return attribute == null ? new object[0] : new object[] { attribute };
        }

        public object GetValue(object instance)
        {
            return this._descriptor.GetValue(instance);
        }

        public bool IsPublic
        {
            get { return true; }
        }

        public string Name
        {
            get { return this._descriptor.Name; }
        }

        public Type OwnerType
        {
            get { return this._descriptor.ComponentType; }
        }

        public void SetValue(object instance, object value)
        {
            this._descriptor.SetValue(instance, value);
        }

        public object UnderlyingMember
        {
            // Callers get the PropertyDescriptor itself, which is not a reflection MemberInfo, so
            // casting it to one would fail.
            get { return this._descriptor; }
        }

        #endregion
    }
}
