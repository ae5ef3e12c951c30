/*
 * Builds typed getter and setter delegates from DynamicMethods that call accessor methods found by
 * name on the property's declaring type. Each generated method loads the object argument (and, for
 * setters, the value) and calls the accessor. Each DynamicMethod is attached to the matching
 * PropertyAccessor type. A missing getter or direct setter yields a delegate that throws
 * MissingMethodException when called. A missing normal setter yields null.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Creates setter delegates to set/get property values reflectively. The IL code style is used to
    /// prevent the SecurityExceptions for private members in a non-public instance.
    /// </summary>
    /// <typeparam name="TDbColumnType">The type of the database column.</typeparam>
    /// <typeparam name="TPropertyType">The type of the property in EntityMode or ViewMode.</typeparam>
    internal static class PropertyDelegateHelper<TDbColumnType, TPropertyType>
    {
        /// <summary>
        /// Getters take the target instance as object. Setters add the value typed as
        /// TPropertyType.
        /// </summary>
        private static readonly Type[] _getterParameterType = new[] { typeof(object) };
        private static readonly Type[] _setterParameterType = new[] { typeof(object), typeof(TPropertyType) };

        private static readonly Type _returnParameterType = typeof(TPropertyType);

        /// <summary>
        /// Owner type for every DynamicMethod built here, so each generic instantiation gets its
        /// own owner.
        /// </summary>
        private static readonly Type _dynamicMethodOwnerType = typeof(PropertyAccessor<TDbColumnType, TPropertyType>);

        public static PropertyGetterDelegate<TPropertyType> CreateGetter(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }
            var method = new DynamicMethod(string.Empty, _returnParameterType, _getterParameterType, _dynamicMethodOwnerType);
            var ilGenerator = method.GetILGenerator();

            // Type.GetMethod(string) finds only public methods and throws AmbiguousMatchException
            // if the name is overloaded.
            var getterMethod = propertyInfo.DeclaringType.GetMethod(PropertyHelper.FormatGetterMethodName(propertyInfo.Name));
            if (getterMethod != null)
            {
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.EmitCall(OpCodes.Call, getterMethod, null);
            }
            else
            {
                // The failure is deferred: creating the delegate succeeds, and the exception
                // surfaces only when the getter is invoked.
                ilGenerator.ThrowException(typeof(MissingMethodException));
            }
            ilGenerator.Emit(OpCodes.Ret);
            return (PropertyGetterDelegate<TPropertyType>)method.CreateDelegate(typeof(PropertyGetterDelegate<TPropertyType>));
        }

        public static PropertySetterDelegate<TPropertyType> CreateSetter(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }
            // Passes allowNull true, so a missing setter method gives a null delegate instead of
            // one that throws.
            return CreateSetter(propertyInfo, PropertyHelper.FormatSetterMethodName(propertyInfo.Name), true);
        }

        public static PropertySetterDelegate<TPropertyType> CreateDirectSetter(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }
            // Passes allowNull false, so a missing direct setter gives a delegate that throws
            // MissingMethodException when called.
            return CreateSetter(propertyInfo, PropertyHelper.FormatDirectSetterMethodName(propertyInfo.Name), false);
        }

        private static PropertySetterDelegate<TPropertyType> CreateSetter(PropertyInfo propertyInfo, string propertyName, bool allowNull)
        {
            
            var method = new DynamicMethod(string.Empty, null, _setterParameterType, _dynamicMethodOwnerType);
            var ilGenerator = method.GetILGenerator();

            // Holds whichever method is named by propertyName, whether it is the normal setter or
            // the direct setter, despite the variable's name.
            var getterMethod = propertyInfo.DeclaringType.GetMethod(propertyName);
            if (getterMethod != null)
            {
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Ldarg_1);
                ilGenerator.EmitCall( OpCodes.Call, getterMethod, null );
            }
            else if (allowNull)
            {
                // Returns before any IL is emitted, so no delegate is created at all.
                return null;
            }
            else
            {
                ilGenerator.ThrowException( typeof( MissingMethodException ) );
            }

            ilGenerator.Emit(OpCodes.Ret);
            return (PropertySetterDelegate<TPropertyType>)method.CreateDelegate(typeof(PropertySetterDelegate<TPropertyType>));
        }
    }
}
