/*
 * Reflection helpers: one reports whether a type can hold null, the other finds a public property
 * by name or throws a formatted error.
 */
using System;
using System.Reflection;
using VALVAVEL.Core.Persistence.v3._0.Resources;
using System.Globalization;

namespace Valvavel.Core.Persistence
{
    internal static class TypeHelper
    {
        public static bool GetTypeIsNullable(Type propertyType)
        {
            bool result = false;
            // Reference types always count as nullable; a value type counts only as Nullable<T>,
            // e.g. int? gives true, int false.
            if (propertyType.IsValueType)
            {
                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    result = true;
            }
            else
                result = true;
            return result;
        }

        public static PropertyInfo GetProperty(Type dataType, string propertyName)
        {
            // Matches public properties only and is case-sensitive.
            var propForward = dataType.GetProperty(propertyName);

            if (propForward == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, ExceptionResources.UnableToFindPropertyInEntity, propertyName, dataType));
            }

            return propForward;
        }
    }
}
