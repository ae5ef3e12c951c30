using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Xml;

using Valvavel.Core.Common.Properties;
using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Common.Serializer
{
    /// <summary>
    /// Serializes an object into an XML representation using .NET reflection.
    /// </summary>
    public class XmlSerializer : IXmlSerializer
    {
        #region Constructors
        /// <summary>
        /// Initializes a new XmlSerializer instance using the default type converters from the System.ComponentModel namespace and this assembly.
        /// </summary>
        public XmlSerializer() : this(null)
        {
        }
        #endregion

        /// <summary>
        /// A null provider makes GetTypeConverter fall back to TypeDescriptor and
        /// IDataMember.Converter.
        /// </summary>
        private XmlSerializer(ITypeConverterService typeConverterProvider)
        {
            _typeConverterProvider = typeConverterProvider;
        }

        #region Private fields
        private IDictionary<Type, Type> _typeSerializers = new Dictionary<Type, Type>();
        private IDictionary<Type, Type> _superTypeSerializers = new Dictionary<Type, Type>();

        /// <summary>
        /// Instances are compared by reference, so equal but distinct objects are all written;
        /// lookups are linear, so cost grows with the number of objects written.
        /// </summary>
        private List<Object>                  _serializedObjects  = new List<Object>();
        /// <summary>
        /// Stack order: resolvers added later are asked first in GetTypeMapping.
        /// </summary>
        private Stack<IClassResolver> _classResolvers     = new Stack<IClassResolver>();
        private XmlDocument                   _currentDocument;

        private ITypeConverterService _typeConverterProvider;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the document currently being built.
        /// </summary>
        public XmlDocument CurrentDocument { get { return _currentDocument; } }

        /// <summary>
        /// Gets the objects that have been serialized so far.
        /// </summary>
        public ICollection SerializedObjects { get { return _serializedObjects; } }

        /// <summary>
        /// Gets the class resolvers registered with this serializer.
        /// </summary>
        public IEnumerable<IClassResolver> ClassResolvers { get { return _classResolvers; } }
        #endregion

        #region IXmlSerializer members
        /// <summary>
        /// Serializes a given object and returns the resulting document
        /// </summary>
        /// <param name="value">The object to serialize</param>
        /// <returns>The serialized value is returned as an XmlDocument</returns>
        public XmlDocument SerializeObject(Object value)
        {
            XmlElement                node;
            ISerializationContext context;

            if(value == null)
                throw new ArgumentNullException("value");

            PrepareXmlDocument();

            // A null parent context marks the root, so its path starts with the root type name.
            node = Serialize(value, null, out context, false);

            if(node == null)
                throw new XmlSerializerException("The root value must be serialized!");

            _currentDocument.AppendChild(node);

            return _currentDocument;
        }

        /// <summary>
        /// Starts serializing the root value.
        /// </summary>
        /// <param name="value">The root value to be serialized.</param>
        /// <param name="parentContext">The context in which the value is being serialized or null if <paramref name="value"/> is the root value.</param>
        /// <param name="context">The context in which the value has been serialized.</param>
        /// <param name="noConstructor">false, if it is allowed to serialized a type with no explicit or implicit parameterless constructor; otherwise true</param>
        /// <returns>The serialized result as XML</returns>
        /// <exception cref="T:System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
        /// <exception cref="T:Valvavel.Core.Common.XmlMapper.XmlSerializerException">An error occured during serialization.</exception>
        public XmlElement Serialize(Object value, ISerializationContext parentContext, out ISerializationContext context, bool noConstructor)
        {
            Type                       objectType;
            ITypeSerializer            typeSerializer;
            SerializationContext delegateContext;

            delegateContext = null;

            if(value == null)
                throw new ArgumentNullException("value");

            // Serializing an instance twice is an error here, whereas the member overload silently
            // skips repeats.
            if(IsSerialized(value))
                throw new XmlSerializerException(String.Format(
                    CultureInfo.InvariantCulture,
                    "Error at object path '{0}'. The object has already been serialized", GetSerializationPath(parentContext)));

            // The document is created on first use and then reused, so one instance builds one
            // document; a second SerializeObject appends another root element, which XmlDocument
            // rejects.
            PrepareXmlDocument();

            objectType          = value.GetType();
            typeSerializer      = GetSerializer(objectType);
            delegateContext     = new SerializationContext(this, typeSerializer, parentContext, objectType, value);
            context             = delegateContext;

            try
            {
                XmlElement node;

                // A cancelling ObjectSerializing handler makes this return null, which for the
                // root makes SerializeObject throw.
                if(! OnObjectSerializing(context))
                    return null;

                // Only the root is registered, so a member referring back to it is skipped;
                // collection items may repeat.
                if(parentContext == null)
                    RegisterAsSerialized(value);

                node = typeSerializer.Serialize(value, this, context, noConstructor);

                if(node != null)
                    OnObjectSerialized(context);

                return node;
            }
            catch(Exception ex)
            {
                // Exceptions that are already XmlSerializerException pass unchanged; others are
                // wrapped with the path of this context.
                throw WrapException(ex, delegateContext);
            }
        }

        /// <summary>
        /// Starts serializing the value of a given data-member.
        /// </summary>
        /// <param name="dataMemberOwner">The instance which exposes the value of the data-member.</param>
        /// <param name="member">The datamember. The value of this will get serialized.</param>
        /// <param name="parentContext">The context in which the value is being serialized or null if <paramref name="value"/> is the root value.</param>
        /// <param name="context">The context in which the value has been serialized.</param>
        /// <param name="noConstructor">false, if it is allowed to serialized a type with no explicit or implicit parameterless constructor; otherwise true</param>
        /// <returns>The serialized result as XML</returns>
        /// <exception cref="T:System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
        /// <exception cref="T:Valvavel.Core.Common.XmlMapper.XmlSerializerException">An error occured during serialization.</exception>
        public XmlElement Serialize(Object dataMemberOwner, IDataMember member, ISerializationContext parentContext, out ISerializationContext context, bool noConstructor)
        {
            Object                     value;
            Type                       valueType;
            ITypeSerializer            typeSerializer;
            SerializationContext delegateContext;

            delegateContext = null;

            if(dataMemberOwner == null)
                throw new ArgumentNullException("dataMemberOwner");
            if(member == null)
                throw new ArgumentNullException("member");

            value   = member.GetValue(dataMemberOwner);
            context = null;

            // A value already written, so shared references and cycles, is skipped as null. A null
            // member value is skipped as null too.
            if(value == null || IsSerialized(value))
                return null;

            PrepareXmlDocument();

            valueType       = value.GetType();
            typeSerializer  = GetSerializer(valueType);
            delegateContext = new SerializationContext(this, typeSerializer, parentContext, valueType, value);
            delegateContext.DataMember = member;
            context         = delegateContext;

            try
            {
                XmlElement node;

                if(! OnObjectSerializing(context))
                    return null;

                // Registered before its members are serialized, so a cycle back to this value is
                // detected during its own serialization; a value returned null later stays
                // registered.
                RegisterAsSerialized(value);

                node = typeSerializer.Serialize(dataMemberOwner, member, this, context, noConstructor);

                if(node != null)
                    OnObjectSerialized(context);

                return node;
            }
            catch(Exception ex)
            {
                throw WrapException(ex, delegateContext);
            }
        }

        /// <summary>
        /// Arranges for a type serializer of type T to be used when serializing typeToSerialize.
        /// </summary>
        /// <typeparam name="T">The type serializer type to use.</typeparam>
        /// <param name="typeToSerialize">The type to serialize using the type serializer T</param>
        /// <param name="includeDerived">Include types derived from typeToSerialize.</param>
        /// <exception cref="T:ArgumentNullException">Thrown when an argument is null</exception>
        public void RegisterSerializer<T>(Type typeToSerialize, bool includeDerived) where T : ITypeSerializer
        {
            if(typeToSerialize == null)
                throw new ArgumentNullException("typeToSerialize");

            // Exact-type registrations win over derived-type ones; registering twice for one type
            // replaces the earlier serializer.
            if(includeDerived)
                _superTypeSerializers[typeToSerialize] = typeof(T);
            else
                _typeSerializers[typeToSerialize] = typeof(T);
        }

        /// <summary>
        /// Gets the type serializer for this type.
        /// </summary>
        /// <param name="type">The type that a type serializer is required for.</param>
        /// <returns>
        /// Returns a suitable type serializer if one has been registered using RegisterSerializer;
        /// otherwise returns an instance of the DefaultTypeSerializer.
        /// </returns>
        /// <exception cref="T:ArgumentNullException">Thrown if the type argument is null.</exception>
        public ITypeSerializer GetSerializer(Type type)
        {
            Type serializerType;

            if(type == null)
                throw new ArgumentNullException("type");

            if(_typeSerializers.TryGetValue(type, out serializerType))
                return Activator.CreateInstance(serializerType) as ITypeSerializer;

            // If two registered base types both match, the choice is ambiguous and an exception is
            // thrown instead of picking one.
            foreach(Type definedType in _superTypeSerializers.Keys)
            {
                if(definedType.IsAssignableFrom(type))
                {
                    if(serializerType != null)
                        throw new InvalidOperationException("More then one super-type of type " + type.ToString() + " has serializer registered.");
                    serializerType = _superTypeSerializers[definedType];
                }
            }

            if(serializerType != null)
            {
                // The serializer type needs a public parameterless constructor; a fresh instance
                // is made for every value.
                return Activator.CreateInstance(serializerType) as ITypeSerializer;
            }

            return new DefaultTypeSerializer();
        }

        public virtual void GetTypeMapping(Type type, ISerializationContext context, out string xmlNamespace, out string xmlName)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            // Nearest contexts are searched first, from the current value up to the root, then
            // serializer-wide resolvers; the first resolver returning non-null namespace and name
            // wins.
            for(ISerializationContext currentContext = context; currentContext != null; currentContext = currentContext.ParentContext)
            {
                foreach(IClassResolver classResolver in currentContext.ClassResolvers)
                {
                    classResolver.MapType(type, out xmlNamespace, out xmlName);

                    if(xmlNamespace != null && xmlName != null)
                        return;
                }
            }

            foreach(IClassResolver classResolver in _classResolvers)
            {
                classResolver.MapType(type, out xmlNamespace, out xmlName);

                if(xmlNamespace != null && xmlName != null)
                    return;
            }

            // Null results make DefaultTypeSerializer.Serialize throw for values that need a
            // mapped name.
            xmlNamespace = null;
            xmlName = null;
        }

        public virtual TypeConverter GetTypeConverter(Type type, ISerializationContext context)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            if(_typeConverterProvider == null)
                return TypeDescriptor.GetConverter(type);
            else
                return _typeConverterProvider.GetTypeConverter(type);
        }

        public virtual TypeConverter GetTypeConverter(IDataMember dataMember, ISerializationContext context)
        {
            if(dataMember == null)
                throw new ArgumentNullException("dataMember");

            if(_typeConverterProvider == null)
                return dataMember.Converter;
            else
                return _typeConverterProvider.GetTypeConverter(dataMember);
        }

        public void AddClassResolver(IClassResolver clsr)
        {
            _classResolvers.Push(clsr);
        }
        #endregion

        public event EventHandler<ObjectSerializingEventArgs> ObjectSerializing;
        public event EventHandler<ObjectSerializedEventArgs> ObjectSerialized;

        protected virtual bool OnObjectSerializing(ISerializationContext context)
        {
            if(ObjectSerializing != null)
            {
                ObjectSerializingEventArgs args;

                args = new ObjectSerializingEventArgs(context);

                ObjectSerializing(this, args);

                if(args.Cancel)
                    return false;
            }

            return true;
        }

        protected virtual void OnObjectSerialized(ISerializationContext context)
        {
            if(ObjectSerialized != null)
            {
                ObjectSerializedEventArgs args;

                args = new ObjectSerializedEventArgs(context);

                ObjectSerialized(this, args);
            }
        }

        protected virtual void AddDefaultClassResolvers()
        {
            AddClassResolver(new DefaultClassResolver());
        }

        private void PrepareXmlDocument()
        {
            if(_currentDocument == null)
            {
                _currentDocument = new XmlDocument();
                // Declaration first so the root element from SerializeObject follows it.
                _currentDocument.AppendChild(_currentDocument.CreateXmlDeclaration("1.0", "UTF-8", "yes"));

                // Default resolvers are added once, when the document is created, as the fallback
                // below any other resolver.
                IClassResolver[] addedResolvers = _classResolvers.ToArray();
                _classResolvers.Clear();
                AddDefaultClassResolvers();
                for(int i = addedResolvers.Length - 1; i >= 0; i--)
                    _classResolvers.Push(addedResolvers[i]);
            }
        }

        /// <summary>
         /// Marks the value as serialized to prevent a value from getting serialized twice.
         /// </summary>
         /// <param name="value">The value to mark as serialized.</param>
         protected void RegisterAsSerialized(Object value)
        {
            _serializedObjects.Add(value);
        }

        /// <summary>
        /// Determines whether a value has already been serialized.
        /// </summary>
        /// <param name="value">The value to check.</param>
        /// <returns>
        /// 	<c>true</c> if a value has already been serialized; otherwise, <c>false</c>.
        /// </returns>
        protected Boolean IsSerialized(Object value)
        {
            foreach(Object serializedValue in _serializedObjects)
            {
                if(value == serializedValue)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps an exception. The result is intended to be rethrown by the caller.
        /// </summary>
        /// <param name="ex">The exception thrown by a serializer</param>
        /// <param name="context">The context in which the exception ocurred.</param>
        /// <returns>The wrapped exception</returns>
        public static XmlSerializerException WrapException(Exception ex, ISerializationContext context)
        {
            XmlSerializerException serializerEx;

            if(ex == null)
                throw new InvalidOperationException(Resources.InvalidCallToWrapExceptionDescription);

            serializerEx = ex as XmlSerializerException;

            if(serializerEx != null)
                return serializerEx;

            // Without a context the inner exception is dropped and the message carries no path.
            if(context != null)
                return new XmlSerializerException(String.Format(CultureInfo.InvariantCulture, Resources.AnErrorOccuredDuringSerializationAtDescription, GetSerializationPath(context)), ex);
            else
                return new XmlSerializerException(Resources.AnErrorOccuredDuringSerializationDescription);
        }

        public static String GetSerializationPath(ISerializationContext context)
        {
            StringBuilder                path;

            if(context == null)
                throw new ArgumentNullException("context");

            path = new StringBuilder();

            // Walking from leaf to root and inserting at the front yields root-first order, for
            // example "/Order/Items/Price"; member names are used where known, type names
            // otherwise.
            IterateContexts(context, delegate(ISerializationContext delegateContext)
            {
                if(delegateContext.DataMember != null)
                    path.Insert(0, "/" + delegateContext.DataMember.Name);
                else
                    path.Insert(0, "/" + delegateContext.SerializedType.Name);
            });

            return path.ToString();
        }

        public static void IterateContexts(ISerializationContext context, Action<ISerializationContext> action)
        {
            for(ISerializationContext levelContext = context; levelContext != null; levelContext = levelContext.ParentContext)
                action(levelContext);
        }
    }
}
