/*
 * Builds the accessor method names that the property delegates look up with Type.GetMethod, by
 * joining a get or set prefix, an underscore, an optional Direct marker and the property name in
 * the invariant culture.
 */
using System.Globalization;

namespace Valvavel.Core.Persistence.Runtime
{
    internal static class PropertyHelper
    {

        /// <summary>
        /// These prefixes follow the compiler's accessor naming, so a changed value stops GetMethod
        /// from finding the accessors.
        /// </summary>
        private const string _getterMethodName = "get";
        private const string _setterMethodName = "set";
        private const string _directSetterPropertyName = "Direct";

        public static string FormatGetterMethodName(string propertyName)
        {
            // Example: "Name" gives "get_Name".
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", _getterMethodName, propertyName);
        }

        public static string FormatSetterMethodName(string propertyName)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", _setterMethodName, propertyName);
        }

        public static string FormatDirectGetterMethodName(string propertyName)
        {
            // Example: "Name" gives "get_DirectName"; the direct setter form gives
            // "set_DirectName".
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}", _getterMethodName, _directSetterPropertyName, propertyName);
        }

        public static string FormatDirectSetterMethodName(string propertyName)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}", _setterMethodName, _directSetterPropertyName, propertyName);
        }

        public static string FormatDirectPropertyName(string propertyName)
        {
            // Example: "Name" gives "DirectName".
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", _directSetterPropertyName, propertyName);
        }
    }
}
