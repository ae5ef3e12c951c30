/*
 * Builds, once per accessor instance, a table of typed property accessors indexed by column
 * ordinal, which copy values from a data reader into a generated data object attached to each new
 * entity. Init runs the one-time build on its first call: it resolves the entity's data
 * implementation type, or asks the subclass to emit it, then walks the table mappings. For each
 * mapping it picks a reader getter by column type and a converter, and stores the accessor at its
 * column ordinal. CreateEntity builds the entity through a compiled constructor taking the entity
 * context, builds its data object through a compiled constructor taking the entity, and hands both
 * to the subclass. SetProperties fills a data object from the reader's current row by walking that
 * table, and later Init calls only swap the reader inside the shared NullableDataReader the
 * accessors are bound to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Valvavel.Core.Persistence.Configuration;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Valvavel.Core.Common.Dynamics;
using System.Globalization;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Hold deep IL insights for fast data accessing.
    /// </summary>
    /// <typeparam name="TEntity">The entity type to build data accessing insights for.</typeparam>
    internal abstract class ObjectIDataAccessor<TEntity>
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        #region Fields

        /// <summary>
        /// Compiled as this instance's field initializer runs, so an entity type without a
        /// constructor taking a single IEntityContext makes the accessor's construction fail, not
        /// the first CreateEntity call.
        /// </summary>
        private readonly ConstructorWithIEntityContext _entityConstructorWithContext = CreateConstructorWithContext(typeof(TEntity));
        /// <summary>
        /// Compiled delegate calling the data implementation's constructor that takes one object
        /// argument; CreateEntity passes the new entity as that argument. It is set together with
        /// _iDataImplementation inside the lock.
        /// </summary>
        private DefaultConstructor _iDataImplementationConstructor;
        /// <summary>
        /// Column count of the first reader passed to Init; SetProperties iterates exactly this
        /// many ordinals, so every later reader must have the same column layout as the first.
        /// </summary>
        private int _numberOfFieldsInDataReader;
        /// <summary>
        /// Single wrapper whose Reader is swapped on each Init call. The cached accessors are built
        /// from this instance's getter methods, so they read from whatever reader it currently
        /// holds.
        /// </summary>
        private readonly NullableDataReader _nullableDataReader = new NullableDataReader();

        /// <summary>
        /// Null until CreateIDataImplementation runs; it is the value both null tests in that
        /// method check, and the type on which AddPropertyAccessorToCache looks up each mapped
        /// property.
        /// </summary>
        private Type _iDataImplementation;

        /// <summary>
        /// Holds the same accessors as the cache, keyed by property name; Add throws if two
        /// assignments with the same property name reach two different columns.
        /// </summary>
        private readonly Dictionary<string, PropertyAccessor> _propertyAccessorsByPropertyName = new Dictionary<string, PropertyAccessor>();
        /// <summary>
        /// Indexed by column ordinal; an entry stays null for a column with no mapped property, and
        /// SetProperties skips it. Non-null means Init's one-time build has started.
        /// </summary>
        private PropertyAccessor[] _propertyAccessorCache;

        /// <summary>
        /// Maps a database column type, by exact Type match with nullable variants listed
        /// separately, to the method that builds the typed accessor for it; filled in the
        /// constructor.
        /// </summary>
        private readonly Dictionary<Type, PropertyAccessorCreatorDelegate> _propertyAccessorCreators = new Dictionary<Type, PropertyAccessorCreatorDelegate>(30);

        /// <summary>
        /// Static, so one lock object is shared by all accessor instances of the same closed
        /// TEntity; it serializes creation of the data implementation type.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Passed to every entity constructor and read for its DateTimeRepresentation when DateTime
        /// converters are chosen.
        /// </summary>
        private readonly IEntityContext _entityContext;

        #endregion

        /// <summary>
        /// Consulted for each mapped column the reader cannot resolve: true skips that column,
        /// false rethrows the IndexOutOfRangeException out of Init.
        /// </summary>
        protected abstract bool AcceptMissingColumns();

        /// <summary>
        /// Runs once per closed TEntity before the first instance is created, so the type converter
        /// manager is initialized before any accessor for this entity type is built.
        /// </summary>
        static ObjectIDataAccessor()
        {
            // we should make sure that the kernel is initialized at this point. 
            // If we build dataaccessing insights with static assembly, we could possibly run into 
            // chicken ggs problem if the object provider tried to access it.
            PersistenceKernel.Instance.GetService<ITypeConverterManager>().Initialize();
        }

        #region Construction

        /// <summary>
        /// Field initializers have already compiled the entity constructor delegate at this point;
        /// the creator map is filled here so it exists before Init needs it.
        /// </summary>
        protected ObjectIDataAccessor(IEntityContext entityContext)
        {
            _entityContext = entityContext;

            InitPropertyAccessorCreatorMap();
        }

        #endregion Construction

        #region Properties
        
        /// <summary>
        /// True once the first Init call has allocated the accessor cache array.
        /// </summary>
        public bool Initialized
        {
            get { return _propertyAccessorCache != null; }
        }

        protected NullableDataReader NullableDataReader
        {
            get { return _nullableDataReader; }
        }

        protected PropertyAccessor[] PropertyAccessorCache
        {
            get { return _propertyAccessorCache; }
        }

        public Dictionary<string, PropertyAccessor> PropertyAccessorsByPropertyName
        {
            get { return _propertyAccessorsByPropertyName; }
        }

        protected IEntityContext Context
        {
            get { return _entityContext; }
        }
        #endregion Properties

        /// <summary>
        /// Each call points the shared NullableDataReader at the new reader; the accessor build
        /// runs only on the first call. primaryKeyList is only handed to SetPrimaryKeyInfo, and
        /// useDatabaseColumnTypes decides whether column types come from the reader's schema or are
        /// taken to equal the property types.
        /// </summary>
        public virtual void Init(IDataReader reader, IList<TableMappingConfiguration> tableMappings, IList<PropertyToColumnAssignmentConfiguration> primaryKeyList, bool useDatabaseColumnTypes)
        {
            // Done before the Initialized check so that already-built accessors, bound to this
            // wrapper, read from the new reader.
            _nullableDataReader.Reader = reader;

            if (!Initialized)
            {
                _numberOfFieldsInDataReader = reader.FieldCount;

                // Initialize AccessorCache.
                _propertyAccessorCache = new PropertyAccessor[_numberOfFieldsInDataReader];

                // The data implementation type must exist before the mapping loop, because
                // AddPropertyAccessorToCache resolves each mapped property on it.
                CreateIDataImplementation();

                DataTable schemaTable = null;
                try
                {
                    // Without the schema table, AddPropertyAccessorToCache uses each property type
                    // as its column type, so no type conversion is chosen except for DateTime.
                    if (useDatabaseColumnTypes)
                        schemaTable = _nullableDataReader.Reader.GetSchemaTable();

                    foreach (TableMappingConfiguration tableMapping in tableMappings)
                    {
                        foreach (PropertyToColumnAssignmentConfiguration assignment in tableMapping.PropertyToColumnAssignmentDictionary.Values)
                        {
                            IPropertyColumnTypeConverter typeConverter = null;
                            // A named converter replaces the automatic choice made in
                            // AddPropertyAccessorToCache; failing to create or cast it is wrapped
                            // in a TypeConverterException naming the converter and the entity
                            // type.
                            if (!string.IsNullOrEmpty(assignment.TypeConverterName))
                            {
                                try
                                {
                                    typeConverter = (IPropertyColumnTypeConverter)GenericFactory.Create(assignment.TypeConverterName);
                                }
                                catch (Exception ex)
                                {
                                    throw new TypeConverterException(string.Format(CultureInfo.InvariantCulture, VALVAVEL.Core.Persistence.v3._0.Resources.ExceptionResources.InvalidTypeConverter,
                                    assignment.TypeConverterName, typeof(TEntity)), ex);
                                }
                            }

                            // Assignments are processed in mapping order; when two assignments hit
                            // the same column ordinal, only the first gets an accessor.
                            AddPropertyAccessorToCache(
                                _nullableDataReader,
                                schemaTable,
                                assignment.Property,
                                assignment.Column,
                                typeConverter
                                );
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A message containing either of these two markers is replaced by an
                    // InvalidOperationException with a fixed message; any other exception
                    // propagates unchanged.
                    if (ex.Message.Contains("28P01") || ex.Message.Contains("Passwort-Authentifizierung"))
                    {
                        throw new InvalidOperationException("Invalid username or password for PostgreSQL connection.");
                    }
                    throw;
                }
                finally
                {
                    // The schema table is only needed while accessors are built, so it is disposed
                    // whether the build succeeded or threw.
                    if (schemaTable != null)
                    {
                        schemaTable.Dispose();
                    }
                }

                // Both hooks run once, after the accessor cache is complete, and do nothing unless
                // a subclass overrides them.
                TraceOrphanedColumns(reader);

                SetPrimaryKeyInfo(reader, primaryKeyList);
            }
        }

        /// <summary>
        /// Order matters: the entity is built through its IEntityContext constructor, the data
        /// object is built with the entity as its constructor argument, and only then does the
        /// subclass attach one to the other. CreateIDataImplementation is called here too, so this
        /// works even before Init.
        /// </summary>
        public TEntity CreateEntity()
        {
            TEntity entity = (TEntity)_entityConstructorWithContext(Context);

            CreateIDataImplementation();

            object dataObj = _iDataImplementationConstructor.Invoke(entity);

            SetIDataImplementation(entity, dataObj);
            return entity;
        }

        /// <summary>
        /// Subclass hook that wires the freshly built data object into the entity.
        /// </summary>
        protected abstract void SetIDataImplementation(TEntity target, object data);

        protected virtual void TraceOrphanedColumns(IDataReader reader)
        {}

        /// <summary>
        /// Copies the wrapped reader's current row into iEntityData, ordinal by ordinal, skipping
        /// columns without an accessor. Init must have run first, since the cache is null before
        /// that, and the reader must be positioned on a row.
        /// </summary>
        protected void SetProperties(object iEntityData)
        {
            for (int i = 0; i < _numberOfFieldsInDataReader; i++)
            {
                PropertyAccessor propertyAccessor = _propertyAccessorCache[i];
                if (propertyAccessor != null)
                {
                    // The ordinal tells the accessor which column to read through the wrapper.
                    propertyAccessor.SetDbValueDirectlyToProperty(iEntityData, i, _nullableDataReader);
                }
            }
        }

        #region Create IL delegates using TypeBuilder (Introspection on compile time)

        /// <summary>
        /// Defines a getter-only property whose getter returns fieldToGet directly.
        /// </summary>
        protected static void GenerateFieldGetterOnlyProperty(TypeBuilder dataClass, string propertyName, Type propertyType, FieldBuilder fieldToGet)
        {
            EmitGetFieldCode(GenerateGetterOnlyProperty(dataClass, propertyName, propertyType), fieldToGet);
        }

        /// <summary>
        /// Emits a setter body that stores the single argument into fieldToSet on the instance.
        /// </summary>
        private static void EmitSetFieldCode(MethodBuilder propertySetMethod, System.Reflection.FieldInfo fieldToSet)
        {//        this.Id = value;
            ILGenerator ilGenerator = propertySetMethod.GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldarg_0); // load this on stack
            ilGenerator.Emit(OpCodes.Ldarg_1); // fiast first param on top of stack
            ilGenerator.Emit(OpCodes.Stfld, fieldToSet);  // set field 'Id'
            ilGenerator.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Emits a getter body that loads fieldToGet from the instance and returns it; the method
        /// must take no parameters besides the instance.
        /// </summary>
        protected static void EmitGetFieldCode(MethodBuilder propertyGetMethod, System.Reflection.FieldInfo fieldToGet)
        {
            ILGenerator ilGenerator = propertyGetMethod.GetILGenerator();
            ilGenerator.Emit(OpCodes.Ldarg_0); // load this on stack
            ilGenerator.Emit(OpCodes.Ldfld, fieldToGet);  // load field 'Id'
            ilGenerator.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Defines the property and its getter but emits no body; the caller must emit IL into the
        /// returned MethodBuilder before the type is created, as GenerateFieldGetterOnlyProperty
        /// does.
        /// </summary>
        protected static MethodBuilder GenerateGetterOnlyProperty(TypeBuilder dataClass, string propertyName, Type propertyType)
        {
            PropertyBuilder property = dataClass.DefineProperty(propertyName, System.Reflection.PropertyAttributes.HasDefault, propertyType, null);

            // FamANDAssem (0x2) OR Family (0x4) sets the access bits to 0x6, which is FamORAssem,
            // so the getter is protected internal as well as virtual.
            const MethodAttributes attributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual;
            MethodBuilder fooGetMethod = dataClass.DefineMethod(PropertyHelper.FormatGetterMethodName(propertyName), attributes, propertyType, Type.EmptyTypes);

            property.SetGetMethod(fooGetMethod);

            return fooGetMethod;
        }

        /// <summary>
        /// Defines a public get and set pair that reads and writes memberVariable with no extra
        /// logic; the property and method names come from the PropertyHelper direct-name
        /// formatters.
        /// </summary>
        protected static void GenerateDirectProperty(TypeBuilder dataClass, string propertyName, Type propertyType, FieldBuilder memberVariable)
        {
            Type[] setMethodParams = new Type[1] { propertyType };

            PropertyBuilder property = dataClass.DefineProperty(PropertyHelper.FormatDirectPropertyName(propertyName), System.Reflection.PropertyAttributes.HasDefault, propertyType, null);
            MethodBuilder getMethod = dataClass.DefineMethod(PropertyHelper.FormatDirectGetterMethodName(propertyName), MethodAttributes.Public, propertyType, Type.EmptyTypes);

            EmitGetFieldCode(getMethod, memberVariable);

            MethodBuilder setMethod = dataClass.DefineMethod(PropertyHelper.FormatDirectSetterMethodName(propertyName),  MethodAttributes.Public, null, setMethodParams);
                
            EmitSetFieldCode(setMethod, memberVariable);

            property.SetGetMethod(getMethod);
            property.SetSetMethod(setMethod);
        }

        #endregion Create IL code delegates (define methods and properties)



        /// <summary>
        /// Called inside the lock with the data implementation type, whether it was found in the
        /// module or newly built.
        /// </summary>
        protected abstract void OnCreateIDataType(Type dataType);

        /// <summary>
        /// Called only when the module has no DataImpl type for this entity yet. It must return a
        /// type with a constructor taking one object argument, because CreateDefaultConstructor
        /// compiles a call to that constructor.
        /// </summary>
        protected abstract Type OnCreateIDataImplementationType(Type dataInterface, Type entityType);

        /// <summary>
        /// Double-checked locking: the outer null test avoids the lock after the type is set, and
        /// the inner test stops a thread that waited on the lock from redoing the work.
        /// _iDataImplementation is assigned after the constructor delegate because it is the value
        /// both tests check.
        /// </summary>
        private void CreateIDataImplementation()
        {
            if (_iDataImplementation == null)
            {
                lock (_locker)
                {
                    if (_iDataImplementation == null)
                    {
                        Type entityType = typeof(TEntity);

                        // Only a nested interface declared under
                        // PropertyDelegateConstants.IDataName on the entity type leads to an
                        // implementation type being found or built.
                        Type dataInterface = entityType.GetNestedType(PropertyDelegateConstants.IDataName);

                        // When the entity declares no nested interface with the IData name, no
                        // implementation type is created here. The implementation type then stays
                        // null when passed to CreateDefaultConstructor.
                        Type implementation = null;
                        if (dataInterface != null && dataInterface.IsInterface)
                        {
                            //Allows multiple types implementing the interface, because we don't know, which one is declared for the entity-type.
                            //But: actually there is supposed to be only one type implementing the interface.
                            implementation = GetIDataImplementationType(entityType);

                            // A type already defined in the shared module for this entity, for
                            // example by another accessor instance, is reused; defining a second
                            // type with the same name in a ModuleBuilder would throw.
                            if (implementation == null)
                            {
                                implementation = OnCreateIDataImplementationType(dataInterface, entityType);
                            }

                            OnCreateIDataType(implementation);
                        }

                        _iDataImplementationConstructor = CreateDefaultConstructor(implementation);
                        _iDataImplementation = implementation;
                    }
                }
            }
        }
        
        /// <summary>
        /// No-op hook; receives the primary key assignments given to Init and is called once, after
        /// the accessors are built.
        /// </summary>
        protected virtual void SetPrimaryKeyInfo(IDataReader reader, IList<PropertyToColumnAssignmentConfiguration> primaryKeyList){}

        #region Type builder helper statics

        /// <summary>
        /// Defines a public type in the shared dynamic module under the name
        /// GetIDataImplementationTypeName produces, so GetIDataImplementationType can find it
        /// later.
        /// </summary>
        protected static TypeBuilder CreateIDataImplementationClass(Type entityType)
        {
            return DataAccessorAssembly.ModuleBuilder.DefineType(GetIDataImplementationTypeName(entityType), TypeAttributes.Public);
        }

        private static Type GetIDataImplementationType(Type entityType)
        {
            // Null while no type of that name exists in the module, which sends
            // CreateIDataImplementation to the subclass factory.
            return DataAccessorAssembly.ModuleBuilder.GetType(GetIDataImplementationTypeName(entityType));
        }

        /// <summary>
        /// Appends .DataImpl to the entity type's name; for an entity type Shop.Order this yields
        /// Shop.Order.DataImpl.
        /// </summary>
        private static string GetIDataImplementationTypeName(Type entityType)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", entityType, "DataImpl");
        }

        #endregion Type builder helpers, statics

        /// <summary>
        /// Chooses the automatic converter. Differing types get the enum converter when the
        /// property is an enum or a generic type whose first argument is an enum, the general one
        /// otherwise. Equal types need none except DateTime and DateTime?. Example: an int?
        /// property over a nullable int column returns null; a MyEnum? property over that column
        /// returns the enum converter.
        /// </summary>
        private IPropertyColumnTypeConverter GetTypeConverter(Type propertyType, Type columnType, string propertyName)
        {
            // if the types don't agree create a conversion object.  If their are the same no conversion is neccessary
            if (propertyType != columnType)
            {
                // if the property type is nullable the underlying type must also be the enum.  If not then just compare
                // the types
                if ((propertyType.IsGenericType && propertyType.GetGenericArguments()[0].IsEnum) ||
                    (propertyType.IsEnum))
                {
                    return new NullableEnumPropertyColumnConverter(typeof(TEntity), columnType, propertyType, propertyName);
                }

                return new PropertyColumnTypeConverter(typeof(TEntity), propertyType, columnType, propertyName);
            }
            else if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
            {
                switch (_entityContext.DateTimeRepresentation)
                {
                    case DateTimeKind.Local:
                        return new DateTimePropertyLocalColumnLocalConverter();
                    case DateTimeKind.Utc:
                        return new DateTimePropertyUtcColumnUtcConverter();
                    // DateTimeKind.Unspecified, or any other value, throws here, so Init fails for
                    // entities with equal-typed DateTime columns under such a context.
                    default:
                        throw new NotImplementedException();
                }
            }

            return null;
        }

        /// <summary>
        /// Compiles a delegate that loads its one argument and emits newobj on the type's
        /// constructor taking a single object. The binding flags find non-public constructors, and
        /// the dynamic method skips visibility checks to call them. A missing constructor leaves
        /// constructorInfoObj null, so Emit throws ArgumentNullException, an ArgumentException,
        /// which is logged and rethrown.
        /// </summary>
        private static DefaultConstructor CreateDefaultConstructor(Type type)
        {
            try
            {
                Type[] signature = new Type[] { typeof(object) };
                ConstructorInfo constructorInfoObj = type.GetConstructor(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, signature, null);

                DynamicMethod dynamic = new DynamicMethod(
                        "Ctor",
                        type,
                        signature,
                        typeof(ObjectIDataAccessor<TEntity>).Module,
                        true);

                ILGenerator ilGenerator = dynamic.GetILGenerator();
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Newobj, constructorInfoObj);
                ilGenerator.Emit(OpCodes.Ret);

                return (DefaultConstructor)dynamic.CreateDelegate(typeof(DefaultConstructor));
            }
            catch (ArgumentException ex)
            {
                _log.Error("Could not find non public constructor! Entities must have a private or protected constructor. {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Same pattern as CreateDefaultConstructor, for a constructor taking a single
        /// IEntityContext; it runs from the field initializer, so a failure here aborts
        /// construction of the accessor.
        /// </summary>
        private static ConstructorWithIEntityContext CreateConstructorWithContext(Type type)
        {
            try
            {
                Type[] signature = new Type[] { typeof(IEntityContext) };
                ConstructorInfo constructorInfoObj = type.GetConstructor(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, signature, null);

                DynamicMethod dynamic = new DynamicMethod(
                        "Ctor",
                        type,
                        signature,
                        typeof(ObjectIDataAccessor<TEntity>).Module,
                        true);

                ILGenerator ilGenerator = dynamic.GetILGenerator();
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Newobj, constructorInfoObj);
                ilGenerator.Emit(OpCodes.Ret);

                return (ConstructorWithIEntityContext)dynamic.CreateDelegate(typeof(ConstructorWithIEntityContext));
            }
            catch (ArgumentException ex)
            {
                _log.Error("Could not find non public constructor! Entities must have a private or protected constructor. {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Resolves the property on the data implementation type and the column's ordinal, builds
        /// an accessor keyed by the column's database type, and stores it both at that ordinal and
        /// under the property name. A property name not found on the implementation type is only
        /// logged, and the column stays unmapped.
        /// </summary>
        private void AddPropertyAccessorToCache(NullableDataReader nullableDataReader, DataTable schemaTable, string propertyName, string columnName, IPropertyColumnTypeConverter propertyColumnTypeConverter)
        {
            PropertyInfo property = _iDataImplementation.GetProperty(propertyName);

            if (property != null)
            {
                try
                {
                    // A column the reader cannot resolve is handled by the
                    // IndexOutOfRangeException catch below.
                    int columnOrdinal = nullableDataReader.GetOrdinal(columnName);

                    if (_propertyAccessorCache[columnOrdinal] == null)
                    {
                        Type propertyType = property.PropertyType;
                        // Without a schema table the property type is used as the column type, so
                        // the accessor lookup and the converter choice both see the property type.
                        Type dbColumnType = schemaTable != null ? GetDbColumnType(columnOrdinal, nullableDataReader, schemaTable) : propertyType;
                        bool isNullable = TypeHelper.GetTypeIsNullable(propertyType);

                        // The getter is picked by the column type, not the property type: an int
                        // column behind a long property uses GetInt32, and the converter bridges
                        // the two types.
                        PropertyAccessor propertyAccessor =  CreatePropertyAccessor(dbColumnType, property);
                        if (propertyColumnTypeConverter != null)
                        {
                            propertyAccessor.PropertyColumnTypeConverter = propertyColumnTypeConverter;
                        }
                        else
                        {
                            propertyAccessor.PropertyColumnTypeConverter = GetTypeConverter(propertyType, dbColumnType, propertyName);
                        }
                        propertyAccessor.PropertyIsNullable = isNullable;
                        _propertyAccessorCache[columnOrdinal] = propertyAccessor;
                        _propertyAccessorsByPropertyName.Add(propertyName, propertyAccessor);
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    if (!AcceptMissingColumns())
                    {
                        throw;
                    }
                }
            }
            else
            {
                // No exception is thrown; the error is written only when error logging is enabled.
                StringBuilder errorMessageSb = new StringBuilder();
                errorMessageSb.AppendFormat(CultureInfo.InvariantCulture, "PropertyInfo ({0}) for column {1} not found!\n" +
                            "Your property to column assignment must have a bug.", propertyName, columnName);
                if (_log.IsErrorEnabled)
                {
                    _log.Error(errorMessageSb.ToString());
                }
            }
        }

        /// <summary>
        /// The schema row at index describes the same column as reader ordinal index. Example: an
        /// int column allowing nulls gives int from GetFieldType, is wrapped to int?, and so
        /// selects PropertyCacheIntNullable; a nullable string column stays string because string
        /// is not a value type.
        /// </summary>
        private static Type GetDbColumnType(int index, NullableDataReader nullableDataReader, DataTable schemaTable)
        {
            bool isDbTypeNullable = IsDbTypeNullable(schemaTable.Rows[index]);

            // the value returned by GetFieldType is the unwrapped value for nullable types
            Type dataBaseType = nullableDataReader.GetFieldType(index);

            // if the type is nullable convert to the nullable type
            if (isDbTypeNullable && dataBaseType.IsValueType)
            {
                return typeof(Nullable<>).MakeGenericType(dataBaseType);
            }

            return dataBaseType;
        }

        /// <summary>
        /// A DBNull value in AllowDBNull counts as nullable; any other non-bool value counts as not
        /// nullable.
        /// </summary>
        private static bool IsDbTypeNullable(DataRow schemaRowForCurrentField)
        {
            object isColumnNullableObj = schemaRowForCurrentField[SchemaTableColumn.AllowDBNull];

            // it should be a boolean... but just to be safe call is Nullable with Is
            if (!(isColumnNullableObj is bool))
                return isColumnNullableObj is DBNull;
            return (bool)isColumnNullableObj;
        }

        #region IL generators per data type signature

        /// <summary>
        /// Each of these methods binds one getter of the shared NullableDataReader to the property;
        /// the getter's value type becomes the first type argument of the PropertyAccessor built by
        /// the generic CreatePropertyAccessor.
        /// </summary>
        private PropertyAccessor PropertyCacheInt(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetInt32, property);
        }

        /// <summary>
        /// Nullable variants use the nullable getters, matching the nullable column types produced
        /// by GetDbColumnType for columns that allow nulls.
        /// </summary>
        private PropertyAccessor PropertyCacheIntNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableInt32, property);
        }

        private PropertyAccessor PropertyCacheGuid(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetGuid, property);
        }

        private PropertyAccessor PropertyCacheGuidNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableGuid, property);
        }

        private PropertyAccessor PropertyCacheDecimal(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetDecimal, property);
        }

        private PropertyAccessor PropertyCacheDecimalNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableDecimal, property);
        }
        private PropertyAccessor PropertyCacheUshort(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetUshort, property);
        }

        private PropertyAccessor PropertyCacheUshortNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableUshort, property);
        }

        private PropertyAccessor PropertyCacheUint(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetUint, property);
        }

        private PropertyAccessor PropertyCacheUintNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableUint, property);
        }

        private PropertyAccessor PropertyCacheLong(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetInt64, property);
        }

        private PropertyAccessor PropertyCacheLongNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableInt64, property);
        }

        private PropertyAccessor PropertyCacheShort(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetInt16, property);
        }

        private PropertyAccessor PropertyCacheShortNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableInt16, property);
        }

        private PropertyAccessor PropertyCacheBool(PropertyInfo propertyInfo)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetBoolean, propertyInfo);
        }

        private PropertyAccessor PropertyCacheBoolNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableBoolean, property);
        }

        private PropertyAccessor PropertyCacheChar(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetChar, property);
        }

        private PropertyAccessor PropertyCacheCharNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableChar, property);
        }

        private PropertyAccessor PropertyCacheDouble(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetDouble, property);
        }

        private PropertyAccessor PropertyCacheDoubleNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableDouble, property);
        }

        private PropertyAccessor PropertyCacheFloat(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetFloat, property);
        }

        private PropertyAccessor PropertyCacheFloatNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableFloat, property);
        }

        private PropertyAccessor PropertyCacheString(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetString, property);
        }

        private PropertyAccessor PropertyCacheDateTime(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetDateTime, property);
        }

        private PropertyAccessor PropertyCacheDateTimeNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableDateTime, property);
        }

        private PropertyAccessor PropertyCacheTimeSpan(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetTimeSpan, property);
        }

        private PropertyAccessor PropertyCacheTimeSpanNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableTimeSpan, property);
        }

        private PropertyAccessor PropertyCacheByte(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetByte, property);
        }

        private PropertyAccessor PropertyCacheByteNullable(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetNullableByte, property);
        }
        /// <summary>
        /// byte[] has a single entry because GetDbColumnType wraps only value types, so a nullable
        /// binary column still maps to byte[].
        /// </summary>
        private PropertyAccessor PropertyCacheByteArray(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetBytes, property);
        }

        /// <summary>
        /// Registered under typeof(object), so it applies only when the column type is exactly
        /// object.
        /// </summary>
        private PropertyAccessor PropertyCacheObject(PropertyInfo property)
        {
            return CreatePropertyAccessor(_nullableDataReader.GetValue, property);
        }
        #endregion IL generators per data type signature

        /// <summary>
        /// Dynamic generic method creation is not supported within C#. We need to make direct call to
        /// generic constructor via CreateInstance method.
        /// </summary>
        /// <typeparam name="TDbColumnType"></typeparam>
        /// <param name="dataReaderGetMethod"></param>
        /// <param name="propertyInfo"></param>
        /// <returns></returns>
        private static PropertyAccessor CreatePropertyAccessor<TDbColumnType>(DataReaderGetMethod<TDbColumnType> dataReaderGetMethod, PropertyInfo propertyInfo)
        {
            // Example: PropertyCacheInt for a long? property closes this as PropertyAccessor<int,
            // long?>, with int taken from the getter and long? from the property.
            Type type = typeof(PropertyAccessor<,>);

            // C#-cast problem:
            // Casting types generic type.MakeGeneric<int> to Type => becuase generic cast to type object loses generic attributes
            Type[] typeArgs = { typeof(TDbColumnType), propertyInfo.PropertyType };
            Type objectType = type.MakeGenericType(typeArgs);

            object[] parameterArray = { dataReaderGetMethod, propertyInfo };
            // Activator.CreateInstance only finds a public constructor on the closed type taking
            // the getter delegate and then the PropertyInfo.
            return (PropertyAccessor) Activator.CreateInstance(objectType, parameterArray);
        }

        /// <summary>
        /// Registers one accessor builder per supported column type, 31 in all. Keys match exactly,
        /// so an enum, ulong, sbyte or any other unlisted column type makes CreatePropertyAccessor
        /// throw.
        /// </summary>
        private void InitPropertyAccessorCreatorMap()
        {
            _propertyAccessorCreators.Add(typeof(int), PropertyCacheInt);
            _propertyAccessorCreators.Add(typeof(int?), PropertyCacheIntNullable);
            _propertyAccessorCreators.Add(typeof(uint), PropertyCacheUint);
            _propertyAccessorCreators.Add(typeof(uint?), PropertyCacheUintNullable);
            _propertyAccessorCreators.Add(typeof(long), PropertyCacheLong);
            _propertyAccessorCreators.Add(typeof(long?), PropertyCacheLongNullable);
            _propertyAccessorCreators.Add(typeof(short), PropertyCacheShort);
            _propertyAccessorCreators.Add(typeof(short?), PropertyCacheShortNullable);
            _propertyAccessorCreators.Add(typeof(ushort), PropertyCacheUshort);
            _propertyAccessorCreators.Add(typeof(ushort?), PropertyCacheUshortNullable);
            _propertyAccessorCreators.Add(typeof(bool), PropertyCacheBool);
            _propertyAccessorCreators.Add(typeof(bool?), PropertyCacheBoolNullable);
            _propertyAccessorCreators.Add(typeof(char), PropertyCacheChar);
            _propertyAccessorCreators.Add(typeof(char?), PropertyCacheCharNullable);
            _propertyAccessorCreators.Add(typeof(double), PropertyCacheDouble);
            _propertyAccessorCreators.Add(typeof(double?), PropertyCacheDoubleNullable);
            _propertyAccessorCreators.Add(typeof(float), PropertyCacheFloat);
            _propertyAccessorCreators.Add(typeof(float?), PropertyCacheFloatNullable);
            _propertyAccessorCreators.Add(typeof(string), PropertyCacheString);
            _propertyAccessorCreators.Add(typeof(DateTime), PropertyCacheDateTime);
            _propertyAccessorCreators.Add(typeof(DateTime?), PropertyCacheDateTimeNullable);
            _propertyAccessorCreators.Add(typeof(TimeSpan), PropertyCacheTimeSpan);
            _propertyAccessorCreators.Add(typeof(TimeSpan?), PropertyCacheTimeSpanNullable);
            _propertyAccessorCreators.Add(typeof(decimal), PropertyCacheDecimal);
            _propertyAccessorCreators.Add(typeof(decimal?), PropertyCacheDecimalNullable);
            _propertyAccessorCreators.Add(typeof(Guid), PropertyCacheGuid);
            _propertyAccessorCreators.Add(typeof(Guid?), PropertyCacheGuidNullable);
            _propertyAccessorCreators.Add(typeof(byte), PropertyCacheByte);
            _propertyAccessorCreators.Add(typeof(byte?), PropertyCacheByteNullable);
            _propertyAccessorCreators.Add(typeof(byte[]), PropertyCacheByteArray);
            _propertyAccessorCreators.Add(typeof(object), PropertyCacheObject);
        }

        /// <summary>
        /// Looks up the builder by exact column type. With useDatabaseColumnTypes false the key is
        /// the property type itself, so an enum property reaches the NotImplementedException
        /// branch.
        /// </summary>
        private PropertyAccessor CreatePropertyAccessor(Type dbColumnType, PropertyInfo property)
        {
            PropertyAccessorCreatorDelegate propertyAccessorCreator;
            _propertyAccessorCreators.TryGetValue(dbColumnType, out propertyAccessorCreator);
            if (propertyAccessorCreator != null)
            {
                return propertyAccessorCreator(property);
            }
            throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, "Type '{0}' not implemented.", dbColumnType));
        }

        /// <summary>
        /// Counts cache entries that received an accessor without returning the count; the
        /// Conditional attribute removes calls to it unless DEBUG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void TestPropertyCacheCount()
        {
            // Test if all properties have accessors :
            int accessors = 0;
            for (int index = 0; index < _propertyAccessorCache.Length; index++)
            {
                if (_propertyAccessorCache[index] != null)
                {
                    accessors++;
                }
            }
        }
    }
}
