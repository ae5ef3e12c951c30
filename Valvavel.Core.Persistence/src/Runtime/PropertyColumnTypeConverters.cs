using System;
using System.ComponentModel;
using System.Globalization;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Converts between a column type and a differing property type (for example a long column
    /// and an int property), through the type's TypeConverter or IConvertible.
    /// </summary>
    internal class PropertyColumnTypeConverter : IPropertyColumnTypeConverter
    {
        private readonly Type _entityType;
        private readonly Type _propertyType;
        private readonly Type _columnType;
        private readonly string _propertyName;

        public PropertyColumnTypeConverter(Type entityType, Type propertyType, Type columnType, string propertyName)
        {
            _entityType = entityType;
            // Nullable types are unwrapped, so an int? property converts as int. Null values are
            // handled before any conversion.
            _propertyType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            _columnType = Nullable.GetUnderlyingType(columnType) ?? columnType;
            _propertyName = propertyName;
        }

        public object ConvertColumnToProperty(object columnValue)
        {
            return Convert(columnValue, _propertyType);
        }

        public object ConvertPropertyToColumn(object propertyValue)
        {
            return Convert(propertyValue, _columnType);
        }

        private object Convert(object value, Type targetType)
        {
            // Null, DBNull and values already of the target type pass through unchanged, except
            // that DBNull becomes null.
            if (value == null || value is DBNull || targetType.IsInstanceOfType(value))
            {
                return value is DBNull ? null : value;
            }

            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(targetType);
                // The type's own TypeConverter is tried first, with the invariant culture.
                if (converter.CanConvertFrom(value.GetType()))
                {
                    return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                }
                if (targetType == typeof(Guid))
                {
                    // A byte array must be 16 bytes long, and any other value must parse as a Guid
                    // string. Failures land in the catch below.
                    return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
                }
                // This is the last resort. A long column value of 5 becomes int 5 for an int
                // property, and an overflow throws.
                return System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new TypeConverterException(string.Format(CultureInfo.InvariantCulture, ExceptionResources.TypeConverterError, targetType, value)
                    + string.Format(CultureInfo.InvariantCulture, " ({0}.{1})", _entityType, _propertyName), e);
            }
        }
    }

    /// <summary>
    /// Converts between a numeric or text column and an enum (or nullable enum) property.
    /// </summary>
    internal class NullableEnumPropertyColumnConverter : IPropertyColumnTypeConverter
    {
        private readonly Type _entityType;
        private readonly Type _columnType;
        private readonly Type _enumType;
        private readonly string _propertyName;

        public NullableEnumPropertyColumnConverter(Type entityType, Type columnType, Type propertyType, string propertyName)
        {
            _entityType = entityType;
            _columnType = Nullable.GetUnderlyingType(columnType) ?? columnType;
            _enumType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            _propertyName = propertyName;
        }

        public object ConvertColumnToProperty(object columnValue)
        {
            if (columnValue == null || columnValue is DBNull)
            {
                return null;
            }

            if (columnValue is string)
            {
                // Member names are matched ignoring case. Enum.Parse also accepts a numeric string
                // such as "2".
                return Enum.Parse(_enumType, (string)columnValue, true);
            }

            // Numbers go to the enum's underlying type first: a long 3 for an int-based enum
            // becomes int 3, then the member. Values that name no member pass through unchecked.
            return Enum.ToObject(_enumType, System.Convert.ChangeType(columnValue, Enum.GetUnderlyingType(_enumType), CultureInfo.InvariantCulture));
        }

        public object ConvertPropertyToColumn(object propertyValue)
        {
            if (propertyValue == null)
            {
                return null;
            }

            if (_columnType == typeof(string))
            {
                // A string column stores the member name, e.g. "Active", not its number.
                return propertyValue.ToString();
            }

            // Enums are IConvertible, so this yields the numeric value in the column type.
            return System.Convert.ChangeType(propertyValue, _columnType, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Local DateTime properties on columns that hold local time.
    /// </summary>
    internal class DateTimePropertyLocalColumnLocalConverter : IPropertyColumnTypeConverter
    {
        public object ConvertColumnToProperty(object columnValue)
        {
            // SpecifyKind only labels the value; the clock time that was read is unchanged.
            return columnValue is DateTime ? DateTime.SpecifyKind((DateTime)columnValue, DateTimeKind.Local) : columnValue;
        }

        public object ConvertPropertyToColumn(object propertyValue)
        {
            // Only UTC values are shifted. Unspecified values are stored as given.
            if (propertyValue is DateTime && ((DateTime)propertyValue).Kind == DateTimeKind.Utc)
            {
                return ((DateTime)propertyValue).ToLocalTime();
            }
            return propertyValue;
        }
    }

    /// <summary>
    /// UTC DateTime properties on columns that hold UTC.
    /// </summary>
    internal class DateTimePropertyUtcColumnUtcConverter : IPropertyColumnTypeConverter
    {
        public object ConvertColumnToProperty(object columnValue)
        {
            return columnValue is DateTime ? DateTime.SpecifyKind((DateTime)columnValue, DateTimeKind.Utc) : columnValue;
        }

        public object ConvertPropertyToColumn(object propertyValue)
        {
            // Only local values are shifted. Unspecified values are stored as given.
            if (propertyValue is DateTime && ((DateTime)propertyValue).Kind == DateTimeKind.Local)
            {
                return ((DateTime)propertyValue).ToUniversalTime();
            }
            return propertyValue;
        }
    }
}
