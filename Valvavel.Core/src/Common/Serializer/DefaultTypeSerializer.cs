using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml;

using Valvavel.Core.Common.XmlMapper;

namespace Valvavel.Core.Common.Serializer
{
    /// <summary>
    /// Default ITypeSerializer: primitives and other IConvertible values become element text,
    /// collections become child elements per item, and other objects get their public readable
    /// members written as attributes or child elements.
    /// </summary>
    public class DefaultTypeSerializer : ITypeSerializer
    {
        /// <summary>
        /// Overwritten by every Serialize call, so one instance follows the last master serializer
        /// that used it; the master creates a new instance per value through GetSerializer.
        /// </summary>
        private IXmlSerializer _serializer;

        /// <summary>
        /// Gets the master xml serializer for the DefaultTypeSerializer.
        /// </summary>
        public IXmlSerializer MasterXmlSerializer { get { return _serializer; } }

        #region ITypeSerializer memebers

        /// <summary>
        /// Serializes the of a certain type specified by the data member.
        /// </summary>
        /// <param name="value">The value to be serialized.</param>
        /// <param name="serializer">A master <see cref="IXmlSerializer"/> that do actual serializing and can serialize child data member.</param>
        /// <param name="context">The context in which a value has been serialized.</param>
        /// <param name="noConstructor">false, if it is allowed to serialized a type with no explicit or implicit parameterless constructor; otherwise true</param>
        /// <returns>The serialized result as XML</returns>
        /// <exception cref="T:System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
        /// <exception cref="T:Valvavel.Core.Common.XmlMapper.XmlSerializerException">An error occured during serialization.</exception>
        public virtual System.Xml.XmlElement Serialize(
            Object value, IXmlSerializer serializer, ISerializationContext context, bool noConstructor)
        {
            String   xmlNamespace;
            String   xmlName;
            Type     valueType;
            XmlElement node;

            if(value == null)
                throw new ArgumentNullException("value");
            if(serializer == null)
                throw new ArgumentNullException("serializer");

            // Must be set before SerializeValue, because collection and member serialization reach
            // back through MasterXmlSerializer.
            _serializer = serializer;
            valueType   = value.GetType();


            // Resolvers declared by the value itself must be in the context before GetTypeMapping
            // walks the context chain, or a type only the value can map fails with the exception
            // below.
            AddClassResolvers(value, context);

            serializer.GetTypeMapping(valueType, context, out xmlNamespace, out xmlName);

            // An empty namespace is accepted here and only a null one rejected, whereas the name
            // must be non-empty.
            if(xmlNamespace == null || String.IsNullOrEmpty(xmlName))
                throw new XmlSerializerException(
                   String.Format(
                     CultureInfo.InvariantCulture,
                    "Error at serialization path '{0}'. Unable to determine Xml namespace or XmlName for type {1}.",
                    XmlSerializer.GetSerializationPath(context), valueType.ToString()));

            node = serializer.CurrentDocument.CreateElement(xmlName, xmlNamespace);

            return SerializeValue(value, valueType, node, context, noConstructor);
        }



        /// <summary>
        /// Member overload: the element is named after the member with no namespace, so no type
        /// mapping is needed; a null member value yields null and nothing is written.
        /// </summary>
        public System.Xml.XmlElement Serialize(
            Object dataMemberOwner, IDataMember member, IXmlSerializer serializer, ISerializationContext context, bool noConstructor)
        {
            Object value;
            Type valueType;
            XmlElement node;

            if(dataMemberOwner == null)
                throw new ArgumentNullException("dataMemberOwner");
            if(member == null)
                throw new ArgumentNullException("member");
            if(serializer == null)
                throw new ArgumentNullException("serializer");

            _serializer = serializer;
            value       = member.GetValue(dataMemberOwner);

            if(value == null)
                return null;
            // Member attributes are added before the value's own resolvers, so in the context list
            // they come first and win in GetTypeMapping's first-match search.
            AddClassResolvers(member, context);
            AddClassResolvers(value, context);

            valueType = value.GetType();
            node      = serializer.CurrentDocument.CreateElement(member.Name, String.Empty);

            return SerializeValue(value, valueType, node, context, noConstructor);
        }

        #endregion

        /// <summary>
        /// Returns null when the type lacks a parameterless constructor and noConstructor is false;
        /// callers treat null as "skip this value".
        /// </summary>
        protected virtual XmlElement SerializeValue(
            Object value,
            Type valueType,
            XmlElement node,
            ISerializationContext context,
            bool noConstructor)
        {
            // Simplest type check first - it is the simplest case
            IConvertible convertible;

            // IConvertible is checked first so strings, numbers, enums and dates become text even
            // though a string is also IEnumerable; invariant culture keeps output identical on
            // every machine.
            if((convertible = value as IConvertible) != null)
            {
                node.InnerText = convertible.ToString(CultureInfo.InvariantCulture);
                return node;
            }

            if(!noConstructor && ! HasDefaultConstructor(valueType))
                return null;

            if(IsCollection(valueType))
                SerializeValueAsCollection(value, node, context);
            else
                SerializeDataMembers(value, context, node);

            return node;
        }

        protected virtual void SerializeValueAsCollection(
            Object value, XmlElement targetNode, ISerializationContext context)
        {
            IEnumerable              collection;

            collection = value as IEnumerable;

            if(collection == null)
                return;

            // Items go through the master serializer with noConstructor true, so items of types
            // without a parameterless constructor are still written; items the master returns null
            // for are skipped.
            foreach(Object item in collection)
            {
                XmlElement              node;
                ISerializationContext   itemContext;

                node = MasterXmlSerializer.Serialize(item, context, out itemContext, true);
                if(node != null)
                    targetNode.AppendChild(node);
            }
        }

        /// <summary>
        /// Serializes the data-members of an object value.
        /// </summary>
        /// <param name="value">The value to be serialized.</param>
        /// <param name="context">The context in which a value has been serialized.</param>
        /// <param name="targetNode">The target node.</param>
        protected virtual void SerializeDataMembers(Object value, ISerializationContext context, XmlElement targetNode)
        {
            // Fields are written before properties, so their attributes and child nodes come first
            // in the element.
            foreach(FieldInfo fieldInfo in value.GetType().GetFields(CreateDataMemberBindingFlags()))
            {
                IDataMember        dataMember;
                SerializationType  serializationType;

                dataMember        = new FieldDataMember(fieldInfo);
                serializationType = DetermineSerializationType(value, dataMember, context);

                if(serializationType != SerializationType.None)
                    SerializeMember(value, dataMember, targetNode, serializationType, context);
            }

            foreach(PropertyInfo propertyInfo in value.GetType().GetProperties(CreateDataMemberBindingFlags()))
            {
                IDataMember        dataMember;
                SerializationType  serializationType;

                dataMember        = new PropertyDataMember(propertyInfo);
                serializationType = DetermineSerializationType(value, dataMember, context);

                if(serializationType != SerializationType.None)
                    SerializeMember(value, dataMember, targetNode, serializationType, context);
            }
        }

        /// <summary>
        /// Decides how a member is written: None skips it, Collection and ReadOnlyComplex become
        /// child nodes, Default goes through SerializeMember's string or converter rules. Null
        /// values and non-public or unreadable members are always None.
        /// </summary>
        protected virtual SerializationType DetermineSerializationType(Object dataMemberOwner, IDataMember member, ISerializationContext context)
        {
            Object   memberValue;
            Type     memberValueType;

            if(! member.CanRead)                  // we require the ability to read the value
                return SerializationType.None;
            if(! member.IsPublic)                 // we only serialize public members
                return SerializationType.None;
            memberValue = member.GetValue(dataMemberOwner);

            if(memberValue == null)
                return SerializationType.None;

            memberValueType = memberValue.GetType();


            if(IsCollection(memberValueType))
                return SerializationType.Collection;
            else
            {
                // complex type serialize as node, no writer required
                if(!member.CanWrite && HasDefaultConstructor(memberValueType))
                        return SerializationType.ReadOnlyComplex;

                if(member.CanWrite)
                    return SerializationType.Default;
            }

            return SerializationType.None;
        }

        /// <summary>
        /// Serializes a given data member owned by a given object.
        /// </summary>
        /// <param name="dataMemberOwner">The data member's owner</param>
        /// <param name="member">The member to be serialized.</param>
        /// <param name="node">The target node.</param>
        /// <param name="serializationType">Type of the serialization.</param>
        /// <param name="context">The context in which a value has been serialized.</param>
        protected virtual void SerializeMember(Object dataMemberOwner, IDataMember member, XmlElement node, SerializationType serializationType, ISerializationContext context)
        {
            AddClassResolvers(member, context);

            if(serializationType == SerializationType.Collection)
            {
                SerializeMemberAsCollection(dataMemberOwner, member, node, context);
                return;
            }

            if(serializationType == SerializationType.ReadOnlyComplex)
            {
                SerializeMemberAsComplexNode(dataMemberOwner, member, node, context, true);
                return;
            }

            // The declared member type is tested, not the runtime value type, so only members
            // declared as String take this path.
            if(member.DataMemberType == typeof(String))
            {
                SerializeMemberAsString(dataMemberOwner, member.Name, (String)member.GetValue(dataMemberOwner), node); // don't use the converters, we need a raw string
                return;
            }

            TypeConverter serializerTypeCoverter = _serializer.GetTypeConverter(member, context);

            // Exact type comparison: subclasses of ReferenceConverter are not skipped here.
            if(serializerTypeCoverter != null && serializerTypeCoverter.GetType() == typeof(ReferenceConverter))
            {
                // if the type converter is Microsoft's ReferenceConverter we will never be able to read the input again so we
                // skip this property...
                return;
            }

            // Only a converter that converts both to and from String is used, so the attribute
            // text can be read back; otherwise the value falls through to a child node.
            if(serializerTypeCoverter != null && serializerTypeCoverter.CanConvertFrom(typeof(String)) && serializerTypeCoverter.CanConvertTo(typeof(String)))
            {
                SerializeMemberAsAttribute(dataMemberOwner, member, node, serializerTypeCoverter);
                return;
            }

            SerializeMemberAsComplexNode(dataMemberOwner, member, node, context, false);
        }

        protected virtual void SerializeMemberAsCollection(Object dataMemberOwner, IDataMember member, XmlElement parentNode, ISerializationContext context)
        {
            XmlElement               node;
            ISerializationContext    memberContext;

            // Passes noConstructor false, so the collection itself needs a parameterless
            // constructor; its items are then written with noConstructor true.
            node = MasterXmlSerializer.Serialize(dataMemberOwner, member, context, out memberContext, false);

            if(node != null)
                parentNode.AppendChild(node);
        }

        protected virtual void SerializeMemberAsString(Object dataMemberOwner, String memberName, String memberValue, XmlElement parentNode)
        {
            XmlAttribute memberAttribute;

            // A null value writes no attribute at all, so absence and null look the same in the
            // output.
            if(memberValue == null)
                return;

            memberAttribute = CreateMemberAttribute(memberName, parentNode);
            memberAttribute.Value = memberValue;

            parentNode.Attributes.Append(memberAttribute);
        }

        protected virtual void SerializeMemberAsAttribute(Object dataMemberOwner, IDataMember member, XmlElement parentNode, TypeConverter converter)
        {
            String convertedValue;

            // Invariant-culture conversion keeps attribute text independent of the current
            // culture.
            convertedValue = converter.ConvertToInvariantString(
                               member.GetValue(dataMemberOwner));

            SerializeMemberAsString(dataMemberOwner, member.Name, convertedValue, parentNode);
        }

        protected virtual void SerializeMemberAsComplexNode(Object dataMemberOwner, IDataMember member, XmlElement parentNode, ISerializationContext context, bool noConstructor)
        {
            XmlElement               node;
            ISerializationContext    memberContext;

            if(member.GetValue(dataMemberOwner) == null)
                return;

            // Returns early when the master skips the value, for example because it was already
            // serialized or an ObjectSerializing handler cancelled it.
            node = MasterXmlSerializer.Serialize(dataMemberOwner, member, context, out memberContext, noConstructor);

            if(node == null)
                return;

            parentNode.AppendChild(node);
        }

        protected virtual XmlAttribute CreateMemberAttribute(String memberName, XmlNode parentNode)
        {
            return MasterXmlSerializer.CurrentDocument.CreateAttribute(memberName);
        }

        /// <summary>
        /// Create the default binding flags used for reflection.
        /// </summary>
        protected virtual BindingFlags CreateDataMemberBindingFlags()
        {
            // NonPublic members are enumerated too, but DetermineSerializationType drops any
            // member that is not public.
            return BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        }

        /// <summary>
        /// Determine whether a certain type has a defualt (parameterless) constructor or not.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> to examine.</param>
        private static Boolean HasDefaultConstructor(Type type)
        {
            // Only public parameterless constructors count, since GetConstructor with an empty
            // type array searches public instance constructors.
            if(type.GetConstructor(new Type[0]) == null)
                return false;

            return true;
        }

        /// <summary>
        /// Searches for XmlClassResolver that should be added to the specified context.
        /// </summary>
        protected static void AddClassResolvers(Object instance, ISerializationContext context)
        {
            IClassResolver             classResolver;
            IClassResolverProvider     classResolverProvider;

            classResolver = instance as IClassResolver;

            if(classResolver != null)
                context.ClassResolvers.Add(classResolver);

            classResolverProvider = instance as IClassResolverProvider;

            if(classResolverProvider != null)
            {
                classResolver = classResolverProvider.ProvideClassResolver(context);

                if(classResolver != null)
                    context.ClassResolvers.Add(classResolver);
            }

            foreach(Attribute attribute in instance.GetType().GetCustomAttributes(typeof(ClassResolverAttribute), true))
            {
                // The resolver type named by the attribute must have a public parameterless
                // constructor and implement IClassResolver, otherwise Activator or the cast
                // throws.
                classResolver = (IClassResolver)Activator.CreateInstance(((ClassResolverAttribute)attribute).ResolverType);
                context.ClassResolvers.Add(classResolver);
            }

            foreach(Attribute attribute in instance.GetType().GetCustomAttributes(typeof(ClassResolverProviderAttribute), true))
            {
                classResolver = ((IClassResolverProvider)Activator.CreateInstance(((ClassResolverProviderAttribute)attribute).ProviderType)).ProvideClassResolver(context);

                if(classResolver != null)
                    context.ClassResolvers.Add(classResolver);
            }
        }

        /// <summary>
        /// Member-level counterpart: only the member's declared attributes count, not the member's
        /// value.
        /// </summary>
        protected static void AddClassResolvers(IDataMember member, ISerializationContext context)
        {
            foreach(Attribute attribute in member.GetAttributes(typeof(ClassResolverAttribute), true))
            {
                IClassResolver classResolver = (IClassResolver)Activator.CreateInstance(((ClassResolverAttribute)attribute).ResolverType);
                context.ClassResolvers.Add(classResolver);
            }

            foreach(Attribute attribute in member.GetAttributes(typeof(ClassResolverProviderAttribute), true))
            {
                IClassResolver classResolver = ((IClassResolverProvider)Activator.CreateInstance(((ClassResolverProviderAttribute)attribute).ProviderType)).ProvideClassResolver(context);

                if(classResolver != null)
                    context.ClassResolvers.Add(classResolver);
            }
        }

        /// <summary>
        /// A collection here is a non-IConvertible IEnumerable with a public method named Add;
        /// arrays have no public Add, so they are not collections and go through member
        /// serialization.
        /// </summary>
        protected static Boolean IsCollection(Type type)
        {
            if(type == null)
                throw new ArgumentNullException("type");

            if(typeof(IConvertible).IsAssignableFrom(type))       // only serialize IEnumerable if not IConvertible
                return false;

            if(type == typeof(String))                            // String is also IEnumerable, but we do not want to serialize it as such
                return false;

            if(!typeof(IEnumerable).IsAssignableFrom(type))
                return false;

            // GetMember is used so that a type with several public Add overloads still counts.
            if(type.GetMember("Add", MemberTypes.Method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Length == 0)
                return false;

            return true;
        }
    }
}
