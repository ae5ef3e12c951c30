/*
 * Reads and writes entity data objects through a data class that is generated at runtime and
 * implements the entity's data interface. OnCreateIDataImplementationType emits that class. It has
 * one public backing field per interface property, plus fields holding the owning entity and its
 * handle. Its property accessors first ask VolatileTransactionManager for an override and fall
 * back to the backing field only when none is returned. OnCreateIDataType then compiles small
 * delegates that store a handle into the generated class and assign an entity's Data.
 * SetPrimaryKeyInfo records the key columns from a data reader the first time it runs.
 * CreateEntityHandle and SetPrimaryKey use that list to build handles from the current row and to
 * copy key values back into properties.
 */
namespace Valvavel.Core.Persistence.Runtime
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Reflection;
    using System.Reflection.Emit;
    using Configuration;

    #endregion

    internal sealed class EntityIDataAccessor<T> : ObjectIDataAccessor<T> where T : class, IEntity
    {
        /// <summary>
        /// Signature of the compiled delegate that assigns an entity's Data through
        /// IEntityDataHandler.
        /// </summary>
        internal delegate void IEntityDataFieldSetter(IEntity obj, IEntityData data);

        /// <summary>
        /// Signature of the compiled delegate that writes a handle directly into the generated data
        /// class's public handle field.
        /// </summary>
        internal delegate void IEntityHandleFieldSetter(IEntityData obj, IEntityHandle data);

        #region Constructors

        public EntityIDataAccessor(IEntityContext entityContext) : base(entityContext) {
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Sets primary key for the given entity
        /// </summary>
        /// <param name="entity">
        ///     <see cref="IEntity" />
        /// </param>
        /// <param name="objHandle">
        ///     <see cref="IEntityHandle" />
        /// </param>
        /// <param name="setModifiedFlag">Should ModifiedFlag be set to false</param>
        public void SetPrimaryKey(T entity, IEntityHandle<T> objHandle, bool setModifiedFlag) {
            // A null handle is an error, but a null entity is simply ignored.
            if (objHandle == null) {
                throw new ArgumentNullException(nameof(objHandle));
            }

            if (entity == null) {
                return; //silently ignore
            }

            // The handle is stored first, and then each of its components is written to a
            // property. Components are matched by position, so handle index n goes to the n-th
            // entry of _primaryKeyInfoList.
            SetEntityHandle(entity.Data, objHandle);
            var index = 0;
            foreach (var pk in _primaryKeyInfoList) {
                var o = objHandle[index++];

                // Accessors are looked up by the column ordinal recorded in PrimaryKeyInfo.
                // Columns without an accessor are skipped, but the handle index still advances.
                var property = PropertyAccessorCache[pk.Index];
                if (property == null) {
                    continue;
                }

                // The flag selects between the two accessor calls, SetDbValueToProperty and
                // SetDbValueDirectlyToProperty.
                if (setModifiedFlag) {
                    property.SetDbValueToProperty(entity.Data, o);
                }
                else {
                    property.SetDbValueDirectlyToProperty(entity.Data, o);
                }
            }
        }

        public void Set(T target, IEntityContext entityContext, string databaseProviderName) {
            if (target == null) {
                throw new ArgumentNullException(nameof(target));
            }

            // The handle is built from the current row of NullableDataReader, and only then are
            // the remaining properties filled from that row.
            var handle = CreateEntityHandle(entityContext, databaseProviderName);
            SetEntityHandle(target.Data, handle);
            SetProperties(target.Data);
        }

        public object Get(T entity, DataRow schemaRow, DatabaseProvider provider = null) {
            if (schemaRow == null) {
                throw new ArgumentNullException(nameof(schemaRow));
            }

            if (entity == null) {
                throw new ArgumentNullException(nameof(entity));
            }

            // A provider can map a schema row to its own field index; without a provider, the
            // schema's ColumnOrdinal is used directly.
            var fieldIndex = provider != null ? provider.GetFieldIndex(schemaRow) : (int)schemaRow[SchemaTableColumn.ColumnOrdinal];

            var property = PropertyAccessorCache[fieldIndex];
            // A column with no matching property yields null instead of an error.
            if (property == null) {
                return null;
            }

            return property.GetDbValueFromProperty(entity.Data);
        }

        protected override bool AcceptMissingColumns() {
            return false;
        }

        protected override void SetIDataImplementation(T target, object data) {
            if (_entityDataFieldSetter != null) {
                // The `as` cast means an object that is not IEntityData is passed on as null.
                // Before OnCreateIDataType has run, the call does nothing.
                _entityDataFieldSetter(target, data as IEntityData);
            }
        }

        protected override void SetPrimaryKeyInfo(IDataReader reader, IList<PropertyToColumnAssignmentConfiguration> primaryKeyList) {
            // The key layout is captured only once, from the first reader, and later calls leave
            // the recorded ordinals and field types unchanged.
            if (_primaryKeyInfoList.Count == 0) {
                foreach (var assignment in primaryKeyList) {
                    var idx = reader.GetOrdinal(assignment.Column);
                    var pType = reader.GetFieldType(idx);
                    // The reader's field type is recorded, not the property's type, so
                    // CreateEntityHandle chooses its handle type from what the database returns.
                    _primaryKeyInfoList.Add(new PrimaryKeyInfo(assignment.Property, pType, idx));
                }
            }
        }

        protected override void OnCreateIDataType(Type dataType) {
            // The first delegate takes (IEntityData, IEntityHandle) and stores the second argument
            // into the handle field. It is emitted in dataType's module and relies on the field
            // that OnCreateIDataImplementationType defined on that type.
            var parameterTypes = new[] { typeof(IEntityData), typeof(IEntityHandle) };
            var dynamicMethod = new DynamicMethod("", null, parameterTypes, dataType.Module);
            var g = dynamicMethod.GetILGenerator();
            g.Emit(OpCodes.Ldarg_0);
            g.Emit(OpCodes.Ldarg_1);
            // The null-forgiving operator assumes dataType was produced by
            // OnCreateIDataImplementationType. A type without this field would make the Stfld emit
            // fail.
            var fieldInfo = dataType.GetField(PropertyDelegateConstants.EntityHandleField)!;
            g.Emit(OpCodes.Stfld, fieldInfo);
            g.Emit(OpCodes.Ret);
            _entityHandleFieldSetter =
                (IEntityHandleFieldSetter)dynamicMethod.CreateDelegate(typeof(IEntityHandleFieldSetter));

            // The second delegate passes the data object to the entity's Data setter through a
            // virtual call on IEntityDataHandler.
            parameterTypes = new[] { typeof(IEntity), typeof(IEntityData) };
            dynamicMethod = new DynamicMethod("", null, parameterTypes, typeof(ObjectIDataAccessor<T>).Module);
            g = dynamicMethod.GetILGenerator();
            g.Emit(OpCodes.Ldarg_0);
            g.Emit(OpCodes.Ldarg_1);
            g.Emit(OpCodes.Callvirt, typeof(IEntityDataHandler).GetMethod("set_Data"));
            g.Emit(OpCodes.Ret);
            _entityDataFieldSetter =
                (IEntityDataFieldSetter)dynamicMethod.CreateDelegate(typeof(IEntityDataFieldSetter));
        }

        protected override Type OnCreateIDataImplementationType(Type dataInterface, Type entityType) {
            var dataClass = CreateIDataImplementationClass(entityType);
            dataClass.AddInterfaceImplementation(dataInterface);

            // Every generated accessor reads the owning entity from this public field, which is
            // always passed to the VolatileTransactionManager hooks.
            var entityField = dataClass.DefineField(PropertyDelegateConstants.EntityField, typeof(IEntity),
                FieldAttributes.Public);

            var entityHandleField = dataClass.DefineField(PropertyDelegateConstants.EntityHandleField,
                typeof(IEntityHandle), FieldAttributes.Public);

            var ctor = typeof(object).GetConstructor(Type.EmptyTypes)!;
            // The generated constructor takes the owning entity as object and casts it to IEntity.
            // Any other argument type throws InvalidCastException when the constructor runs.
            var constructor = dataClass.DefineConstructor(
                MethodAttributes.Public,
                CallingConventions.Standard,
                new Type[] { typeof(object) });

            // IL
            var cgen = constructor.GetILGenerator();
            // Calls the object base constructor before storing the entity field.
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Call, ctor);
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Ldarg_1);
            cgen.Emit(OpCodes.Castclass, typeof(IEntity));
            cgen.Emit(OpCodes.Stfld, entityField);
            cgen.Emit(OpCodes.Ret);

            // create underlying fields and properties
            var propertyInfos = dataInterface.GetProperties();

            foreach (var pInfo in propertyInfos) {
                // Each interface property gets a public backing field named with a leading
                // underscore, for example Name becomes _Name. This field is what the accessors use
                // when no override hook is returned.
                var privateName = "_" + pInfo.Name;
                var dataField = dataClass.DefineField(privateName, pInfo.PropertyType, FieldAttributes.Public);

                GenerateDirectProperty(dataClass, pInfo.Name, pInfo.PropertyType, dataField);

                var prop = dataClass.DefineProperty(pInfo.Name, System.Reflection.PropertyAttributes.HasDefault, pInfo.PropertyType, null);

                if (pInfo.CanRead) {
                    var getterBuilder = GenerateDataPropertyGetter(dataClass, dataField, pInfo, entityField);
                    // The emitted accessor is bound explicitly to the interface method of the same
                    // name through DefineMethodOverride.
                    var parentMethodInfo = dataInterface.GetMethod(getterBuilder.Name)!;
                    dataClass.DefineMethodOverride(getterBuilder, parentMethodInfo);

                    prop.SetGetMethod(getterBuilder);
                }

                if (pInfo.CanWrite) {
                    var typeSetter = GenerateDataPropertySetter(dataClass, dataField, pInfo, entityField);
                    var parentMethodInfo = dataInterface.GetMethod(typeSetter.Name)!;
                    dataClass.DefineMethodOverride(typeSetter, parentMethodInfo);

                    prop.SetSetMethod(typeSetter);
                }
            }

            // Handle exposes the handle field as a read-only property to satisfy
            // IEntityHandleProvider.
            dataClass.AddInterfaceImplementation(typeof(IEntityHandleProvider));
            GenerateFieldGetterOnlyProperty(dataClass, "Handle", typeof(IEntityHandle), entityHandleField!);

            dataClass.AddInterfaceImplementation(typeof(IModifiedFlagProvider));

            // The IModifiedFlagProvider members keep no state of their own; both forward the
            // entity field to VolatileTransactionManager.
            GenerateIsModifiedProperty(dataClass, entityField);
            GenerateModifiedPropertiesProperty(dataClass, entityField);

            // CreateType seals the builder, so every field, property and override must be defined
            // before this call.
            return dataClass.CreateType()!;
        }

        private static void GenerateIsModifiedProperty(TypeBuilder dataClass, FieldInfo entityField) {
            var type = typeof(bool);
            var property = GenerateGetterOnlyProperty(dataClass, "IsModified", type);

            var getter = typeof(VolatileTransactionManager).GetMethod("IsModified",
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(IEntity) }, null)!;

            // The emitted getter is equivalent to `return
            // VolatileTransactionManager.IsModified(this.entity);`. The local and the branch only
            // pass the result through.
            var cgen = property.GetILGenerator();
            cgen.DeclareLocal(type);
            var retLabel = cgen.DefineLabel();

            cgen.Emit(OpCodes.Nop);
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Ldfld, entityField);
            cgen.Emit(OpCodes.Call, getter);
            cgen.Emit(OpCodes.Stloc_0);
            cgen.Emit(OpCodes.Br_S, retLabel);
            cgen.MarkLabel(retLabel);
            cgen.Emit(OpCodes.Ldloc_0);
            cgen.Emit(OpCodes.Ret);
        }

        private static void GenerateModifiedPropertiesProperty(TypeBuilder dataClass, FieldInfo entityField) {
            var type = typeof(IList<>).MakeGenericType(typeof(string));
            var property = GenerateGetterOnlyProperty(dataClass, "ModifiedProperties", type);

            var getter = typeof(VolatileTransactionManager).GetMethod("GetModifiedProperties",
                BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public, null
                , new[] { typeof(IEntity) }, null)!;

            // Same pattern as IsModified: `return
            // VolatileTransactionManager.GetModifiedProperties(this.entity);`, typed as
            // IList<string>.
            var cgen = property.GetILGenerator();
            cgen.DeclareLocal(type);
            var retLabel = cgen.DefineLabel();

            cgen.Emit(OpCodes.Nop);
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Ldfld, entityField);
            cgen.Emit(OpCodes.Call, getter);
            cgen.Emit(OpCodes.Stloc_0);
            cgen.Emit(OpCodes.Br_S, retLabel);
            cgen.MarkLabel(retLabel);
            cgen.Emit(OpCodes.Ldloc_0);
            cgen.Emit(OpCodes.Ret);
        }

        private static MethodBuilder GenerateDataPropertyGetter(TypeBuilder dataClass, FieldInfo dataField,
            PropertyInfo
                pInfo
            , FieldInfo entityField) {
            // Family (4) OR FamANDAssem (2) gives the access value 6, which is
            // MethodAttributes.Public, so the getter is public and virtual.
            var property =
                dataClass.DefineMethod(PropertyHelper.FormatGetterMethodName(pInfo.Name),
                    MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Virtual, pInfo.PropertyType, null);

            var cgen = property.GetILGenerator();
            // Local 0 holds the hook, local 1 the result and local 2 the null test. The Stloc and
            // Ldloc indexes below depend on this declaration order.
            var maybeData = cgen.DeclareLocal(typeof(VolatileTransactionManager.PropertyGetter));
            var propertyValue = cgen.DeclareLocal(pInfo.PropertyType);
            var condition = cgen.DeclareLocal(typeof(bool));

            var finalLabel = cgen.DefineLabel();
            var actualLabel = cgen.DefineLabel();

            cgen.Emit(OpCodes.Nop);
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Ldfld, entityField);
            cgen.Emit(OpCodes.Ldstr, pInfo.Name);
            // GetPropertyGetter(entity, propertyName) is asked for a hook each time the getter
            // runs.
            cgen.Emit(OpCodes.Call,

                typeof(VolatileTransactionManager).GetMethod(
                    "GetPropertyGetter",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null,
                    new[] { typeof(IEntity), typeof(string) }, null)!);

            cgen.Emit(OpCodes.Stloc_0);
            cgen.Emit(OpCodes.Ldloc_0);
            cgen.Emit(OpCodes.Ldnull);
            cgen.Emit(OpCodes.Ceq);
            cgen.Emit(OpCodes.Stloc_2);
            cgen.Emit(OpCodes.Ldloc_2);
            // When no hook is returned, control jumps to the fallback, which returns the backing
            // field.
            cgen.Emit(OpCodes.Brtrue_S, finalLabel);
            cgen.Emit(OpCodes.Nop);
            cgen.Emit(OpCodes.Ldloc_0);
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Ldfld, entityField);
            cgen.Emit(OpCodes.Ldstr, pInfo.Name);
            // A returned hook is invoked with the same entity and property name, and its object
            // result is converted to the property type.
            cgen.Emit(OpCodes.Callvirt
                , typeof(VolatileTransactionManager.PropertyGetter).GetMethod("Invoke",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null,
                    new[] { typeof(IEntity), typeof(string) }, null)!);

            if (pInfo.PropertyType.IsValueType) {
                // For value types, unbox.any throws if the hook returns null or a different boxed
                // type.
                cgen.Emit(OpCodes.Unbox_Any, pInfo.PropertyType);
            }
            else {
                // For reference types, isinst turns a value of the wrong type into null instead of
                // throwing.
                cgen.Emit(OpCodes.Isinst, pInfo.PropertyType);
            }

            cgen.Emit(OpCodes.Stloc_1);
            cgen.Emit(OpCodes.Br_S, actualLabel);
            cgen.MarkLabel(finalLabel);
            cgen.Emit(OpCodes.Nop);
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Ldfld, dataField);
            cgen.Emit(OpCodes.Stloc_1);
            cgen.Emit(OpCodes.Br_S, actualLabel);
            cgen.MarkLabel(actualLabel);
            cgen.Emit(OpCodes.Ldloc_1);
            cgen.Emit(OpCodes.Ret);

            return property;
        }

        private static MethodBuilder GenerateDataPropertySetter(TypeBuilder dataClass, FieldInfo dataField, PropertyInfo
                pInfo
            , FieldInfo entityField) {
            var method = dataClass.DefineMethod(PropertyHelper.FormatSetterMethodName(pInfo.Name),
                MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.Virtual, null
                , new[] { pInfo.PropertyType });

            var cgen = method.GetILGenerator();

            var finalLabel = cgen.DefineLabel();
            var actualLabel = cgen.DefineLabel();

            // Local 0 holds the setter hook and local 1 the null test. GetPropertySetter takes no
            // arguments, unlike the getter lookup.
            cgen.DeclareLocal(typeof(VolatileTransactionManager.PropertySetter));
            cgen.DeclareLocal(typeof(bool));

            cgen.Emit(OpCodes.Nop);

            cgen.Emit(OpCodes.Call,
                typeof(VolatileTransactionManager).GetMethod("GetPropertySetter",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null)!);

            cgen.Emit(OpCodes.Stloc_0);
            cgen.Emit(OpCodes.Ldloc_0);
            cgen.Emit(OpCodes.Ldnull);
            cgen.Emit(OpCodes.Ceq);
            cgen.Emit(OpCodes.Stloc_1);
            cgen.Emit(OpCodes.Ldloc_1);
            // With no hook, control goes to the fallback, which writes the new value into the
            // backing field.
            cgen.Emit(OpCodes.Brtrue_S, actualLabel);
            cgen.Emit(OpCodes.Nop);
            cgen.Emit(OpCodes.Ldloc_0);
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Ldfld, entityField);
            cgen.Emit(OpCodes.Ldstr, pInfo.Name);
            // A hook is called with (entity, propertyName, value). Value types are boxed first,
            // and in this path the backing field is not written.
            cgen.Emit(OpCodes.Ldarg_1);
            if (pInfo.PropertyType.IsValueType) {
                cgen.Emit(OpCodes.Box, pInfo.PropertyType);
            }

            cgen.Emit(OpCodes.Callvirt
                , typeof(VolatileTransactionManager.PropertySetter).GetMethod("Invoke",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null,
                    new[] { typeof(IEntity), typeof(string), typeof(object) }, null)!);

            cgen.Emit(OpCodes.Nop);
            cgen.Emit(OpCodes.Nop);
            cgen.Emit(OpCodes.Br_S, finalLabel);
            cgen.MarkLabel(actualLabel);
            cgen.Emit(OpCodes.Ldarg_0);
            cgen.Emit(OpCodes.Ldarg_1);
            cgen.Emit(OpCodes.Stfld, dataField);
            cgen.Emit(OpCodes.Nop);
            cgen.MarkLabel(finalLabel);
            cgen.Emit(OpCodes.Ret);

            return method;
        }

        /// <summary>
        /// Does nothing until OnCreateIDataType has compiled the delegate, so handles set earlier
        /// are dropped.
        /// </summary>
        private void SetEntityHandle(IEntityData data, IEntityHandle handle) {
            if (_entityHandleFieldSetter != null) {
                _entityHandleFieldSetter(data, handle);
            }
        }

        private IEntityHandle<T> CreateEntityHandle(IEntityContext entityContext, string databaseProviderName) {
            IEntityHandle<T> handle;
            // A single key column whose reader type is int, ushort, long, uint, short or string
            // gets a typed handle read with the matching NullableDataReader getter. Any other
            // type, such as Guid, falls back to a handle holding one object value.
            if (_primaryKeyInfoList.Count == 1) {
                var type = _primaryKeyInfoList[0].Type;
                var index = _primaryKeyInfoList[0].Index;

                if (type == typeof(int)) {
                    handle = new EntityHandle<T, int>(NullableDataReader.GetInt32(index), entityContext
                        , databaseProviderName);
                }
                else if (type == typeof(ushort)) {
                    handle = new EntityHandle<T, ushort>(NullableDataReader.GetUshort(index), entityContext
                        , databaseProviderName);
                }
                else if (type == typeof(long)) {
                    handle = new EntityHandle<T, long>(NullableDataReader.GetInt64(index), entityContext
                        , databaseProviderName);
                }
                else if (type == typeof(uint)) {
                    handle = new EntityHandle<T, uint>(NullableDataReader.GetUint(index), entityContext
                        , databaseProviderName);
                }
                else if (type == typeof(short)) {
                    handle = new EntityHandle<T, short>(NullableDataReader.GetInt16(index), entityContext
                        , databaseProviderName);
                }
                else if (type == typeof(string)) {
                    handle = new EntityHandle<T, string>(NullableDataReader.GetString(index), entityContext
                        , databaseProviderName);
                }
                else {
                    handle = new EntityHandle<T>(entityContext, databaseProviderName,
                        new[] { NullableDataReader.GetValue(index) });
                }
            }
            else {
                // Compound keys are read in the order of _primaryKeyInfoList, the same order
                // SetPrimaryKey uses to copy them back. If the list is empty, this builds a handle
                // with no values.
                var values = new List<object>();
                foreach (var pk in _primaryKeyInfoList) {
                    values.Add(NullableDataReader.GetValue(pk.Index));
                }

                handle = new EntityHandle<T>(entityContext, databaseProviderName, values.ToArray());
            }

            return handle;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Both delegates stay null until OnCreateIDataType runs, and the methods that use them
        /// check for null first.
        /// </summary>
        private IEntityHandleFieldSetter _entityHandleFieldSetter;
        private IEntityDataFieldSetter _entityDataFieldSetter;

        /// <summary>
        /// Filled once by SetPrimaryKeyInfo. Each entry pairs a property name with the reader field
        /// type and the column ordinal.
        /// </summary>
        private readonly List<PrimaryKeyInfo> _primaryKeyInfoList = new();

        #endregion
    }
}
