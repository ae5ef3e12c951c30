/*
 * Abstract base for typed accessors that move values between a data reader or an entity and one
 * property. It stores the property name, a nullability flag and an optional column/property
 * converter. Subclasses use these to choose conversions and null handling.
 */
using System.Diagnostics;

namespace Valvavel.Core.Persistence.Runtime
{
    [DebuggerDisplay("PropertyName = {_propertyName}, PropertyIsNullable = {_propertyIsNullable}")]
    internal abstract class PropertyAccessor
    {
        /// <summary>
        /// Fixed at construction; exposed to subclasses only through the protected PropertyName.
        /// </summary>
        private readonly string _propertyName;

        /// <summary>
        /// Optional and settable at any time; when null, subclasses use their default conversion
        /// instead.
        /// </summary>
        private IPropertyColumnTypeConverter _propertyColumnTypeConverter;
        private bool _propertyIsNullable;

        public abstract void SetDbValueDirectlyToProperty(object iData, int ordinal, NullableDataReader dbReader);
        public abstract void SetDbValueDirectlyToProperty(IEntityData entityData, object value);
        public abstract void SetDbValueToProperty(IEntityData entityData, object value);
        public abstract object GetDbValueFromProperty(IEntityData entityData);

		protected PropertyAccessor(string propertyName)
		{
			_propertyName = propertyName;
		}

        public bool PropertyIsNullable
        {
            get { return _propertyIsNullable; }
            set { _propertyIsNullable = value; }
        }

        public IPropertyColumnTypeConverter PropertyColumnTypeConverter
        {
            get { return _propertyColumnTypeConverter; }
            set { _propertyColumnTypeConverter = value; }
        }

        protected string PropertyName
        {
            get { return _propertyName; }
        }
    }
}
