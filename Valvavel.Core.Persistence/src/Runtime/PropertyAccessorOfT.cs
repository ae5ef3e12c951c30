using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using VALVAVEL.Core.Persistence.v3._0.Resources;

namespace Valvavel.Core.Persistence.Runtime
{
    /// <summary>
    /// Verwaltet die Reflectionsbasierten Getter und Setter
    /// für Properties (nicht Felder) einer Entity oder
    /// eines ViewModel. Die konvertierten Delegates werden
    /// über die Properties bereitgestellt.
    /// </summary>
    /// <typeparam name="TDbColumnType">
    /// Der Typ der Spalte in Datenbank.
    /// </typeparam>
    /// <typeparam name="TPropertyType">
    /// Der Typ der Entitäts-Property welche mit 
    /// den Werten der obigen Spalte gefüllt
    /// werden soll.
    /// </typeparam>
    [DebuggerDisplay("PropertyName = {PropertyName}, DbColumnType = {typeof(TDbColumnType)}, PropertyType = {typeof(TPropertyType)}")]
    internal class PropertyAccessor<TDbColumnType, TPropertyType> : PropertyAccessor
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Dieses Delegate wird benutzt um aus dem DataReader Daten
        /// für den Entitäts-Setter zu verwenden, also zur Datenbank-
        /// und System-Laufzeit.
        /// </summary>
        private readonly DataReaderGetMethod<TDbColumnType> _dataReaderGetMethod;

        /// <summary>
        /// Direkter Setter für die Entität. Zur Laufzeit im
        /// ADO.NET Datenbank-Lesen verwenden.
        /// </summary>
        private readonly PropertySetterDelegate<TPropertyType> _iDataSetPropertyDirectly;

        /// <summary>
        /// Setter mit IData-Validierung und Änderungs-Notifizierung, 
        /// i.E. warten beim wechseln des Wertes gerne und benachrichtige 
        /// bevor du die vollenzogene Änderung benachrichtigst.
        /// </summary>
        private readonly PropertySetterDelegate<TPropertyType> _iDataSetProperty;

        private readonly PropertyGetterDelegate<TPropertyType> _iDataGetProperty;

        private readonly PropertySetterDelegate<TDbColumnType> _iDataSetPropertyDirectlyNoBoxing;

        private readonly PropertySetterDelegate<TDbColumnType> _iDataSetPropertyNoBoxing;

        private readonly PropertyGetterDelegate<TDbColumnType> _iDataGetPropertyNoBoxing;

        private readonly bool _propertyTypeEqualsColumnType;

        /// <summary>
        /// Initialisiert eine neue, nach den Angaben übergebenen,
        /// Instanz der PropertyAccessor-Klasse.
        /// Instanziierung des Datenbank-Verwalters in Abhängigkeit der
        /// im Konstruktor angegebenen Getter- und Setter-Methoden.
        /// </summary>
        /// <param name="dataReaderGetMethod">
        /// Getter zum Lesen von Daten der Datenbank.
        /// </param>
        /// <param name="propertyInfo">
        /// Property der Entität in der Datenbank für Getter und Setter.
        /// </param>
		public PropertyAccessor(DataReaderGetMethod<TDbColumnType> dataReaderGetMethod, PropertyInfo propertyInfo)
            : base(propertyInfo.Name)
        {
            _dataReaderGetMethod = dataReaderGetMethod;
            // Decides once which delegate set is built; only the matching set is non-null, and
            // every method branches on this flag.
            _propertyTypeEqualsColumnType = typeof(TDbColumnType) == typeof(TPropertyType);
            
			// Avoid boxing when property type and column type are equal
			if (PropertyTypeEqualsColumnType)
			{
				_iDataSetPropertyDirectlyNoBoxing = PropertyDelegateHelper<TDbColumnType, TDbColumnType>.CreateDirectSetter(propertyInfo);
				_iDataSetPropertyNoBoxing = PropertyDelegateHelper<TDbColumnType, TDbColumnType>.CreateSetter(propertyInfo);
                _iDataGetPropertyNoBoxing = PropertyDelegateHelper<TDbColumnType, TDbColumnType>.CreateGetter(propertyInfo);
			}
			else
			{
				_iDataSetPropertyDirectly = PropertyDelegateHelper<TDbColumnType, TPropertyType>.CreateDirectSetter(propertyInfo);
				_iDataSetProperty = PropertyDelegateHelper<TDbColumnType, TPropertyType>.CreateSetter(propertyInfo);
                _iDataGetProperty = PropertyDelegateHelper<TDbColumnType, TPropertyType>.CreateGetter(propertyInfo);
			}
        }

        private bool PropertyTypeEqualsColumnType
        {
            get { return _propertyTypeEqualsColumnType; }
        }

        /// <summary>
        /// Returns the db value of the given <paramref name="entityData"/> from the entity.
        /// </summary>
        public override object GetDbValueFromProperty(IEntityData entityData)
        {
            if (entityData == null)
            {
                throw new ArgumentNullException("entityData");
            }

            if (PropertyTypeEqualsColumnType)
            {
                var value = _iDataGetPropertyNoBoxing(entityData);
                if (PropertyColumnTypeConverter != null)
                {
                    return PropertyColumnTypeConverter.ConvertPropertyToColumn(value);
                }
                return value;
            }
            else
            {
                var value = _iDataGetProperty(entityData);
                if (PropertyColumnTypeConverter != null)
                {
                    return PropertyColumnTypeConverter.ConvertPropertyToColumn(value);
                }
                // Without a converter the property value is converted to the column type with
                // invariant culture, so formats do not depend on the thread culture.
                return Convert.ChangeType(value, typeof(TDbColumnType), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the underlying value in sepcified DbColumn and invokes
        /// an entity-setter with specified data, passing normal validations.
        /// (boxing equals datatypes)
        /// </summary>
        /// <param name="entityData">
        /// The entity to set the value in.
        /// May not be <see langword="null"/>.
        /// </param>
        /// <param name="ordinal">
        /// The ordinal of the DbColumn to copy value from.
        /// </param>
        /// <param name="dataReader">
        /// The DataReader to copy value from.
        /// </param>
        public override void SetDbValueDirectlyToProperty(object entityData, int ordinal, NullableDataReader dataReader)
        {
            if (entityData == null)
            {
                throw new ArgumentNullException("entityData");
            }

            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            if (PropertyTypeEqualsColumnType)
            {
                SetPropertyWithSameTypes(entityData, ordinal, dataReader);
            }
            else
            {
                SetPropertyWithDifferentTypes(entityData, ordinal, dataReader);
            }
        }
        
        /// <summary>
        /// Invokes an entity-setter with specified data.
        /// </summary>
        /// <param name="entityData">
        /// The entity to set the value in.
        /// May not be <see langword="null"/>.
        /// </param>
        /// <param name="value">
        /// The value to use for the setter.
        /// </param>
        public override void SetDbValueToProperty(IEntityData entityData, object value)
        {
            if (entityData == null)
            {
                throw new ArgumentNullException("entityData");
            }
            SetProperty(entityData, value, false);
        }

        /// <summary>
        /// Invokes an direct entity-setter with specified data.
        /// </summary>
        /// <param name="entityData">
        /// The entity to set the value in.
        /// May not be <see langword="null"/>.
        /// </param>
        /// <param name="value">
        /// The value to use for the setter.
        /// </param>
        public override void SetDbValueDirectlyToProperty(IEntityData entityData, object value)
        {
            if (entityData == null)
            {
                throw new ArgumentNullException("entityData");
            }
            SetProperty(entityData, value, true);
        }

        void SetProperty(IEntityData entityData, object value, bool directly)
        {
            if (PropertyColumnTypeConverter != null)
            {
                // The column-to-property direction is applied here because the value is going
                // into the property.
                value = PropertyColumnTypeConverter.ConvertColumnToProperty(value);
            }

            if (PropertyTypeEqualsColumnType)
            {
                if (directly)
                {
                    _iDataSetPropertyDirectlyNoBoxing(entityData, (TDbColumnType)Convert.ChangeType(value, typeof(TDbColumnType), CultureInfo.InvariantCulture));
                }
                else
                {
                    _iDataSetPropertyNoBoxing(entityData, (TDbColumnType)Convert.ChangeType(value, typeof(TDbColumnType), CultureInfo.InvariantCulture));
                }
            }
            else
            {
                if (directly)
                {
                    _iDataSetPropertyDirectly(entityData, (TPropertyType)Convert.ChangeType(value, typeof(TPropertyType), CultureInfo.InvariantCulture));
                }
                else
                {
                    _iDataSetProperty(entityData, (TPropertyType)Convert.ChangeType(value, typeof(TPropertyType), CultureInfo.InvariantCulture));
                }
            }
        }

        void SetPropertyWithSameTypes(object entityData, int ordinal, NullableDataReader dataReader)
        {
            var outValue = default(TDbColumnType);
            // For a null column without a converter nothing is written, so the property keeps its
            // current value.
            if (dataReader.IsDBNull(ordinal))
            {
                if (!ConvertColumnToProperty(ref outValue, outValue, entityData))
                {
                    // Direct setting: no null-check
                    return;
                }
            }
            else
            {
                var inValue = _dataReaderGetMethod.Invoke(ordinal);
                // When a converter is set, its result replaces the read value; otherwise the read
                // value is used unchanged.
                ConvertColumnToProperty(ref inValue, inValue, entityData);
                outValue = inValue;
            }
            _iDataSetPropertyDirectlyNoBoxing(entityData, outValue);
        }

        void SetPropertyWithDifferentTypes(object entityData, int ordinal, NullableDataReader dataReader)
        {
            
            var outValue = default(TPropertyType);
            if (dataReader.IsDBNull(ordinal))
            {
                // The converter receives null for a null column; without a converter or with a
                // null result on a non-nullable property, nothing is set.
                if( !ConvertColumnToProperty<TPropertyType, object>(ref outValue, null, entityData) )
                {
                    // Direct setting: no null-check
                    if (!PropertyIsNullable)
                    {
                        NullableMismatchWarning(entityData);
                    }
                    return;
                }
            }
            else
            {
                var inValue = _dataReaderGetMethod.Invoke(ordinal);
                if( !ConvertColumnToProperty(ref outValue, inValue, entityData) )
                {
                    // Without a converter the value is converted with invariant culture; a failed
                    // conversion throws.
                    outValue = (TPropertyType)Convert.ChangeType(inValue, typeof(TPropertyType), CultureInfo.InvariantCulture);
                }
            }

            _iDataSetPropertyDirectly(entityData, outValue);
        }

        bool ConvertColumnToProperty<TOut,TIn>(ref TOut outValue, TIn inValue, object entityData)
        {
            if (PropertyColumnTypeConverter != null)
            {
                var convertedValue = PropertyColumnTypeConverter.ConvertColumnToProperty(inValue);

                // A null result is refused for non-nullable properties and reported as a mismatch
                // instead of being assigned.
                if (!PropertyIsNullable && convertedValue == null )
                {
                    // Direct setting: no null-check
                    NullableMismatchWarning(entityData);
                    return false;
                }

                outValue = (TOut)convertedValue;
                return true;
            }
            return false;
        }

        private static void NullableMismatchWarning(object entityData)
        {
            // The message is only built when debug logging is on, so reads with many null
            // mismatches cost nothing otherwise.
            if (!_log.IsDebugEnabled) return;
            _log.Debug(string.Format(CultureInfo.InvariantCulture, ExceptionResources.PropertyNullableMismatch, typeof(TPropertyType), typeof(TDbColumnType), entityData.GetType()));
        }
	}
}
