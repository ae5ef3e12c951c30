using Valvavel.Core.Common.Properties;
using System;
using System.Globalization;
using System.Reflection;

namespace Valvavel.Core.Common.Dynamics
{
    /// <summary>
    /// Creates objects from fully qualified .NET type references, like "Sample.ApplicationFactory, SampleKernel, Version=2.0.1371.0, Culture=neutral, PublicKeyToken=f56ee6ae9b870ff2"
    /// </summary>
    public static class GenericFactory
    {
        #region Constants and Fields

        /// <summary>
        /// Separates type name and assembly parts. A comma inside a generic type name breaks the
        /// split.
        /// </summary>
        private const string _commaDelimiter = ",";

        #endregion Constants and Fields

        #region Public methods

        /// <summary>
        ///     Creates an object from a fully qualified type reference
        ///     e.g. (Customer.ObjectAdapter,CustomerKernel,Version=2.0.1371.0,Culture=neutral,PublicKeyToken=f56ee6ae9b870ff2)
        /// </summary>
        /// <param name="fullTypeName">
        /// e.g. <c>Customer.ObjectAdapter,CustomerKernel,Version=2.0.1371.0,Culture=neutral,PublicKeyToken=f56ee6ae9b870ff2</c>
        /// </param>
        /// <returns>Returns an instance of the type descriped by <paramref name="fullTypeName" />.</returns>
        public static object Create(string fullTypeName)
        {
            string typeName, assemblyName;

            SplitType(fullTypeName, out typeName, out assemblyName);

            return Create(assemblyName, typeName, null);
        }

        /// <summary>
        ///     Creates an object from a fully qualified type reference
        ///     e.g. (Customer.ObjectAdapter,CustomerKernel,Version=2.0.1371.0,Culture=neutral,PublicKeyToken=f56ee6ae9b870ff2)
        /// </summary>
        /// <param name="fullTypeName">
        /// e.g. <c>Customer.ObjectAdapter,CustomerKernel,Version=2.0.1371.0,Culture=neutral,PublicKeyToken=f56ee6ae9b870ff2</c>
        /// </param>
        /// <param name="constructorArguments">
        /// Arguments used to create type
        /// </param>
        /// <returns>Returns an instance of the type descriped by <paramref name="fullTypeName" />.</returns>
        public static object Create(string fullTypeName, object[] constructorArguments)
        {
            return Create(fullTypeName, constructorArguments, null);
        }

        /// <summary>
        ///     Creates an object from a fully qualified type reference
        ///     e.g. (Customer.ObjectAdapter,CustomerKernel,Version=2.0.1371.0,Culture=neutral,PublicKeyToken=f56ee6ae9b870ff2)
        /// </summary>   
        /// <param name="fullTypeName">
        /// e.g. <c>Customer.ObjectAdapter,CustomerKernel,Version=2.0.1371.0,Culture=neutral,PublicKeyToken=f56ee6ae9b870ff2</c>
        /// </param>
        /// <param name="constructorArguments">
        /// Arguments used to create type
        /// </param>
        /// <param name="genericTypeArguments">Arguments used to create a generic type</param>
        /// <returns>
        /// Returns an instance of the type descriped by <paramref name="fullTypeName" />.
        /// </returns>
        public static object Create(string fullTypeName, object[] constructorArguments, Type[] genericTypeArguments)
        {
            string typeName, assemblyName;

            SplitType(fullTypeName, out typeName, out assemblyName);

            return Create(assemblyName, typeName, constructorArguments, genericTypeArguments);
        }

        /// <summary>
        ///     Creates a object of type <paramref name="typeName" />.
        /// </summary>
        /// <param name="assemblyName">
        /// Assembly name for the type.
        /// </param>
        /// <param name="typeName">
        /// Type name of the type to create.
        /// </param>
        /// <returns>Returns an instance of the type descriped by <paramref name="typeName" />.</returns>
        public static object Create(string assemblyName, string typeName)
        {
            string t2, a2;
            // The parts are joined and split again so the assembly name must have exactly four
            // comma-separated parts. It is then rebuilt with whitespace trimmed.
            SplitType(typeName + _commaDelimiter + assemblyName, out t2, out a2);

            return Create(a2, t2, null);
        }

        /// <summary>
        ///     Creates a object of type <paramref name="typeName" />.
        /// </summary>
        /// <param name="assemblyName">
        /// Assembly name for the type.
        /// </param>
        /// <param name="typeName">
        /// Type name of the type to create.
        /// </param>
        /// <param name="constructorArguments">
        /// Arguments used to create type
        /// </param>
        /// <returns>Returns an instance of the type descriped by <paramref name="typeName" />.</returns>
        public static object Create(string assemblyName, string typeName, object[] constructorArguments)
        {
            return Create(assemblyName, typeName, constructorArguments, null);
        }

        /// <summary>
        ///     Creates a object of type <paramref name="typeName" />.
        /// </summary>
        /// <param name="assemblyName">
        /// Assembly name for the type.
        /// </param>
        /// <param name="typeName">
        /// Type name of the type to create.
        /// </param>
        /// <param name="constructorArguments">
        /// Arguments used to create type
        /// </param>
        /// <param name="genericTypeArguments">Arguments used to create a generic type</param>
        /// <returns>Returns an instance of the type descriped by <paramref name="typeName" />.</returns>
        public static object Create(
            string assemblyName,
            string typeName,
            object[] constructorArguments,
            Type[] genericTypeArguments)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            if (assemblyName == null)
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            // Assembly.Load takes a display name; any failure to load throws.
            Assembly all = Assembly.Load(assemblyName.Trim());
            // GetType throws if the type is missing and matches case-sensitively.
            Type type = all.GetType(typeName.Trim(), true, false);
            if (type.IsGenericType)
            {
                // Open generic types cannot be instantiated, so type arguments are required for
                // them.
                if (genericTypeArguments == null)
                {
                    throw new ArgumentNullException(nameof(genericTypeArguments));
                }

                type = type.MakeGenericType(genericTypeArguments);
            }

            object target;
            // A null constructorArguments array selects the parameterless constructor.
            if (constructorArguments != null)
            {
                target = Activator.CreateInstance(type, constructorArguments);
            }
            else
            {
                target = Activator.CreateInstance(type);
            }

            return target;
        }

        #endregion Public methods

        #region Internal helpers

        /// <summary>
        /// Creates a new instance of a specified type from parsing strings.
        /// </summary>
        /// <param name="objectType">The type to create.</param>
        /// <param name="defaultValue">The value to parse.</param>
        /// <returns>The created instance.</returns>
        public static object CreateInstance(Type objectType, string defaultValue)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException(nameof(objectType));
            }

            object result;
            if (objectType == typeof(string))
            {
                // Null and empty both give string.Empty. A non-empty value is copied through the
                // string(char[]) constructor.
                if (string.IsNullOrEmpty(defaultValue))
                {
                    result = string.Empty;
                }
                else
                {
                    object[] args = { defaultValue.ToCharArray() };
                    result = Activator.CreateInstance(objectType, args);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(defaultValue))
                {
                    // With no value, value types get their default and reference types need a
                    // parameterless constructor.
                    result = Activator.CreateInstance(objectType);
                }
                else
                {
                    if (objectType == typeof(double))
                    {
                        // Parsing uses the invariant culture, so "1.5" is read the same way on
                        // every machine locale.
                        result = double.Parse(defaultValue, CultureInfo.InvariantCulture);
                    }
                    else if (objectType == typeof(int))
                    {
                        result = int.Parse(defaultValue, CultureInfo.InvariantCulture);
                    }
                    else if (objectType == typeof(DateTime))
                    {
                        result = DateTime.Parse(defaultValue, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Only string, double, int and DateTime can be created from a non-empty
                        // value.
                        throw new NotImplementedException();
                    }
                }
            }

            return result;
        }

        private static void SplitType(string fullType, out string typeName, out string assemblyName)
        {
            string[] items = fullType.Split(_commaDelimiter.ToCharArray());
            // Exactly five parts are required: the type name, then the assembly's name, Version,
            // Culture and PublicKeyToken. A reference with fewer parts is rejected, for example
            // one with no PublicKeyToken.
            if (items.Length != 5)
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.BadNumberOfArgumentsInTypeDescription,
                        fullType));
            }

            typeName = items[0].Trim();
            assemblyName = items[1].Trim() + _commaDelimiter + items[2].Trim() + _commaDelimiter
                           + items[3].Trim() + _commaDelimiter + items[4].Trim();
        }

        #endregion Internal helpers
    }
}
